/*
 * Defines a tile-walking enemy that patrols, chases the player, shoots and takes damage according
 * to one of six behaviors. A constructor sets stats, weapon and behavior, either directly or from
 * a tab-separated row in the enemy database, and then calls LoadContent, which loads the sprites
 * and weapon textures and sizes the collision box. Each frame, Update runs the on-screen timers,
 * then the movement and firing branch for the current behavior, and then damage from the bullets
 * of the passed weapons. The branches share the waitTime/turnTimer pair: a blocked step starts a
 * short wait, and the turn that ends the wait holds off chasing for a while. Draw picks the idle
 * or run animation and a horizontal flip. The weapon and blood effects keep updating and drawing
 * after isDone is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using TEA;

namespace Intelligence
{
    /// <summary>
    /// Facing direction as a sign: it is negated to turn and multiplied into movement.
    /// </summary>
    enum FaceDirection
    {
        /// <summary>
        /// For Wall enemies, which move vertically, Left (-1) moves up (negative Y) and Right (1)
        /// moves down.
        /// </summary>
        Left = -1,
        Right = 1
    }

    /// <summary>
    /// A monster who is impeding the player's progress.
    /// </summary>
    public class Enemy
    {
        /// <summary>
        /// The animation played when the enemy is running
        /// </summary>
        public Animation runAnimation;
        /// <summary>
        /// Set to 5 by the first constructor and to column 1 of the database row by the second; hit
        /// handling clamps it at 0 rather than letting it go negative.
        /// </summary>
        public int hp;
        /// <summary>
        /// While true, Update skips timers, movement and hit checks, and Draw skips the sprite, but
        /// the weapon and blood effects still update and draw.
        /// </summary>
        public bool isDone = false;
        public bool isBoss = false;
        /// <summary>
        /// Update sets this to true when the enemy enters the camera window but does not clear it,
        /// so the voice and turn timers keep running once the enemy has been seen.
        /// </summary>
        public bool isOnScreen = false;
        public bool foundPlayer = false;
        public Weapon weapon;
        /// <summary>
        /// Sound effect name passed to sound.PlaySfx; a null or empty value switches off the timed
        /// voice.
        /// </summary>
        public string voice;
        public string dieVoice;
        /// <summary>
        /// Milliseconds until the voice is next played; reloaded with rand.Next(15000), a value
        /// from 0 to 14999.
        /// </summary>
        public int voiceTimer;
        /// <summary>
        /// The database constructor maps behavior codes 0, 1, 2, 3, 4 and 10 to Floor, Wall, Roof,
        /// Flying, FloorDestruct and Floor_Friendly.
        /// </summary>
        public enum Behavior { Floor, FloorDestruct, Wall, Flying, Roof, Floor_Friendly }
        public Behavior behavior = Behavior.Floor;
        /// <summary>
        /// The enemy starts facing Left; the sign of this value is multiplied into velocity, bullet
        /// speed and tile probes.
        /// </summary>
        FaceDirection direction = FaceDirection.Left;
        /// <summary>
        /// Used as a particle effect and not for attacking: Explode is called at the enemy's
        /// position on each bullet hit.
        /// </summary>
        public Weapon blood;

        /// <summary>
        /// Gets the level this enemy is in.
        /// </summary>
        public Level Level
        {
            get { return level; }
        }
        Level level;

        /// <summary>
        /// Gets the position in the world.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
        }
        Vector2 position;

        /// <summary>
        /// Read from column 3 of the database row; the first constructor leaves it at 0.
        /// </summary>
        public int baseAttack;
        public bool hasSpoken = false;
        /// <summary>
        /// Milliseconds left before chasing is allowed again; the chase tests compare it with
        /// exactly 0, which is why the countdown clamps it there.
        /// </summary>
        public int turnTimer;
        /// <summary>
        /// Value given to turnTimer, in milliseconds, when a wait ends in a turn.
        /// </summary>
        public int turnTime = 1000;
        /// <summary>
        /// Collision box offset from the top-left of the animation frame; LoadContent sets it from
        /// the idle frame size.
        /// </summary>
        private Rectangle localBounds;
        /// <summary>
        /// Shifts Position back by the sprite origin to find the frame's top-left corner, then adds
        /// the local offset. Example: a 64x64 frame with origin (32,64) at position (100,200), with
        /// localBounds (21,7,22,57), gives left = 68+21 = 89 and top = 136+7 = 143, a 22x57 box
        /// whose bottom edge is at y 200.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }
        /// <summary>
        /// Units per second: movement multiplies it by the elapsed seconds and by runSpeed.
        /// </summary>
        public float MoveSpeed = (128.0f);

        /// <summary>
        /// Speed multiplier: a chase sets it to 2 for a single frame, and it is put back to 1 after
        /// the move.
        /// </summary>
        public float runSpeed = 1f;

        public Animation idleAnimation;

        /// <summary>
        /// Plays the idle or run animation; its Origin is also used by BoundingRectangle.
        /// </summary>
        public AnimationPlayer sprite;

        /// <summary>
        /// How long this enemy has been waiting before turning around.
        /// </summary>
        private float waitTime;

        /// <summary>
        /// Seconds the enemy stands still at an obstacle or drop before turning around.
        /// </summary>
        private const float MaxWaitTime = 0.5f;

        /// <summary>
        /// Builds an enemy from explicit values. The behavior stays at its Floor default and voice
        /// stays null, so no timed voice plays. weapon and blood must be assigned before
        /// LoadContent, because LoadContent loads their textures.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet, Weapon eWeapon)
        {
            this.level = level;
            this.position = position;
            hp = 5;
            weapon = eWeapon;
            blood = new Weapon("Blood");
            LoadContent(spriteSet);
        }

        /// <summary>
        /// Builds an enemy from the line of Data/Database/Enemies.txt whose first tab-separated
        /// column equals spriteSet. Column 7, not spriteSet, names the sprite folder that gets
        /// loaded.
        /// </summary>
        public Enemy(Level level, Vector2 position,string spriteSet)
        {
            this.level = level;
            this.position = position;
            // The file is read line by line from the start, and the reader is closed once the
            // matching line is found.
            StreamReader r = new StreamReader("Data/Database/Enemies.txt");
            string text = r.ReadLine();
            string[] s = text.Split('\t');
            // Skips lines until the key matches. If no line matches, ReadLine returns null at end
            // of file and the Split call throws.
            while (s[0] != spriteSet)
            {
                text = r.ReadLine();
                s = text.Split('\t');
            }
            r.Close();
            // Parsed with the invariant culture so that a value such as "1.5" for MoveSpeed reads
            // the same whatever the machine's locale.
            hp = Int32.Parse(s[1], CultureInfo.InvariantCulture);
            MoveSpeed = float.Parse(s[2], CultureInfo.InvariantCulture);
            baseAttack = Int32.Parse(s[3], CultureInfo.InvariantCulture);
            // An empty column 4 means the enemy has no weapon; the weapon != null checks elsewhere
            // then skip firing and weapon updates.
            if (s[4] != "")
            {
                weapon = new Weapon(s[4]);
            }
            else { weapon = null; }
            // Any code other than 0, 1, 2, 3, 4 or 10 leaves behavior at its Floor default.
            int n = Int32.Parse(s[5], CultureInfo.InvariantCulture);

            if (n == 0)
            {
                behavior = Behavior.Floor;
            }
            if (n==1)
            {
                behavior = Behavior.Wall;
            }
            if (n == 2)
            {
                behavior = Behavior.Roof;
            }
            if (n == 3)
            {
                behavior = Behavior.Flying;
            }
            if (n == 4)
            {
                behavior = Behavior.FloorDestruct;
            }
            if (n == 10)
            {
                behavior = Behavior.Floor_Friendly;
            }
            // Boolean.Parse accepts "True" or "False" in any letter case and throws for other
            // text.
            isBoss = Boolean.Parse(s[6]);
            blood = new Weapon("Blood");
            // Called after behavior and weapon are set, because LoadContent picks the collision
            // box by behavior and loads the weapon's textures.
            LoadContent(s[7]);
            voice = s[8];
            // Random first delay of 0 to 14999 ms, so enemies of the same type do not speak in
            // step.
            voiceTimer = level.random.Next(15000);
        }

        /// <summary>
        /// Loads the enemy sprite sheet and sounds.
        /// </summary>
        public void LoadContent(string spriteSet)
        {
            // Load animations.
            spriteSet =  "Sprites/" + spriteSet + "/";
            // Textures are loaded as Sprites/<set>/Run and Sprites/<set>/Idle; the idle animation
            // starts playing at once.
            runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.15f, true);
            sprite.PlayAnimation(idleAnimation);
            // A weapon's bullet and explosion textures come from the same bulletTexPath name,
            // under Particles and Particles/Explosions.
            if (weapon != null)
            {
                weapon.bulletTex = level.Content.Load<Texture2D>("Sprites/Particles/" + weapon.bulletTexPath);
                weapon.explosionTex = level.Content.Load<Texture2D>("Sprites/Particles/Explosions/" + weapon.bulletTexPath);
            }
            // Loaded for every enemy, because blood is created in both constructors before
            // LoadContent runs.
            blood.bulletTex = level.Content.Load<Texture2D>("Sprites/Particles/" + blood.bulletTexPath);
            blood.explosionTex = level.Content.Load<Texture2D>("Sprites/Particles/Explosions/" + blood.bulletTexPath);
            //Boundcheck for this one
            if (behavior == Behavior.Floor || behavior == Behavior.FloorDestruct || behavior == Behavior.Floor_Friendly)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int xLocal = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int yLocal = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(xLocal, yLocal, width, height);
            }

            // Wall, Roof and Flying use the same formula, so every Behavior value ends up with a
            // box.
            if (behavior == Behavior.Wall)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int xLocal = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int yLocal = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(xLocal, yLocal, width, height);
            }
            if (behavior == Behavior.Roof)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int xLocal = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int yLocal = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(xLocal, yLocal, width, height);
            }
            if (behavior == Behavior.Flying)
            {
                int width = (int)(idleAnimation.FrameWidth * 0.35);
                int xLocal = (idleAnimation.FrameWidth - width) / 2;
                int height = (int)(idleAnimation.FrameWidth * 0.9);
                int yLocal = idleAnimation.FrameHeight - height;
                localBounds = new Rectangle(xLocal, yLocal, width, height);
            }
        }


        /// <summary>
        /// Paces back and forth along a platform, waiting at either end.
        /// </summary>
        public void Update(GameTime gameTime, List<Weapon> weapons, Random rand, Sound sound, Camera camera, Vector2 playerPos, StarCrossII.  AchievementHandler achievementHandler, List<StarCrossII.Achievement> achievements)
        {
            // Runs in order: on-screen and timer upkeep, then one behavior branch for movement and
            // firing, then bullet hits. Weapon and blood updates sit outside the isDone test.
            if (!isDone)
            {
                // The window runs from 800 left to 1600 right and from 600 above to 1200 below
                // camera.pos; being inside it starts the voice and turn timers.
                if (position.X > camera.pos.X - 800 && position.X < camera.pos.X + 1600 &&
                   position.Y > camera.pos.Y - 600 && position.Y < camera.pos.Y + 1200)
                {
                    isOnScreen = true;
                }

                // The countdown uses whole milliseconds of the frame time. When it reaches 0 the
                // voice plays and a new random delay of 0 to 14999 ms begins.
                if (isOnScreen && voice != "" && voice != null)
                {
                    voiceTimer -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (voiceTimer <= 0)
                    {
                        voiceTimer = rand.Next(15000);
                        sound.PlaySfx(voice);
                    }
                }

                // turnTimer counts down while the enemy is on screen, with or without a voice cue.
                if (isOnScreen)
                {
                    // The turn countdown runs only while on screen. Clamping at 0 lets the chase
                    // tests use == 0.
                    turnTimer -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (turnTimer <= 0)
                    {
                        turnTimer = 0;
                    }
                }
                //Check to see if enemy is floor rider
                #region floor
                if (behavior == Behavior.Floor)
                {
                    // Floor patrol: it walks until the tile ahead blocks or drops away, waits,
                    // turns, and may turn to chase the player when the player is near.
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Finds the tile column of the leading edge. Example with Tile.Width 40, X =
                    // 100 and box width 22: facing Right, posX = 111 and xTile = 2-1 = 1, so
                    // column xTile+direction = 2 is probed; facing Left, posX = 89 and xTile = 2+1
                    // = 3, which probes column 2 again.
                    float posX = Position.X + localBounds.Width / 2 * (int)direction;

                    int xTile = (int)Math.Floor(posX / Tile.Width) - (int)direction;
                    int yTile = (int)Math.Floor(Position.Y / Tile.Height);

                    // While waiting the enemy does not move. The wait is decremented in seconds
                    // and clamped at 0, so only the frame that brings it to 0 turns the enemy.
                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            // Turning negates the sign, so Left becomes Right and Right becomes
                            // Left.
                            direction = (FaceDirection)(-(int)direction);
                            // Starting turnTimer here stops the chase test from turning the enemy
                            // straight back toward the side it just found blocked.
                            turnTimer = turnTime;
                        }
                    }
                    else
                    {
                        // Chases when the player is within 256 units and more than 64 units away
                        // horizontally; the 64-unit gap keeps it from flipping back and forth
                        // while standing under or over the player.
                        if (turnTimer == 0 && Vector2.Distance(position, playerPos) < 256 && Math.Abs(position.X - playerPos.X) > 64)
                        {
                            if (position.X - playerPos.X < 0) { direction = FaceDirection.Right; }
                            if (position.X - playerPos.X > 0) { direction = FaceDirection.Left; }
                            runSpeed = 2f;
                        }

                        // Blocks when the tile ahead one row up is solid, destructible, a
                        // TillEnemiesGone or FadedIn tile, or when the tile ahead in Position's
                        // own row is Empty, which stops the enemy at a drop.
                        if (Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Impassable || (Level.GetCollision(xTile + (int)direction, yTile) == TileCollision.Empty) ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Destruct ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.TillEnemiesGone ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.FadedIn)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            // Example: MoveSpeed 128, a chase runSpeed of 2 and a 1/60 s frame
                            // move the enemy about 4.27 units along x.
                            Vector2 velocity = new Vector2((int)direction * (MoveSpeed*runSpeed) * elapsed, 0.0f);
                            position = position + velocity;
                        }
                        // Reset after every movement check, so the double speed lasts only for the
                        // frame in which the chase test passed.
                        runSpeed = 1f;
                    }

                    // Fires straight ahead in the facing direction once reloadTimer is 0; the
                    // bullet starts 24 units above Position, less half the bullet texture height.
                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        weapon.bullets.Add(new Bullet(position + new Vector2(0, -24 - weapon.bulletTex.Height / 2),
                            new Vector2(weapon.speed * (int)direction, 0), weapon.maxLife, weapon.attack, (int)direction));
                        // The next reload lasts from reloadRate to 2*reloadRate-1; for example, a
                        // reloadRate of 500 gives 500 to 999.
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);
                        // The fire sound uses a tighter window than the on-screen test: 400 left
                        // to 800 right and 300 above to 600 below camera.pos.
                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 &&
                position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }
                // Same patrol as Floor, but with no chase, no weapon and no bullet hits, since the
                // hit section skips this behavior.
                if (behavior == Behavior.Floor_Friendly)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    float posX = Position.X + localBounds.Width / 2 * (int)direction;

                    int xTile = (int)Math.Floor(posX / Tile.Width) - (int)direction;
                    int yTile = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            // No turnTimer is set here, because this branch never reads it.
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else
                    {
                        if (Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Impassable ||
                           (Level.GetCollision(xTile + (int)direction, yTile) == TileCollision.Empty) ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Destruct ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.TillEnemiesGone ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.FadedIn)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            Vector2 velocity = new Vector2((int)direction * (MoveSpeed * runSpeed) * elapsed, 0.0f);
                            position = position + velocity;
                        }
                        runSpeed = 1f;
                    }
                }
                // Like Floor, but it chases whenever turnTimer is 0, with no distance limit, and
                // it breaks Destruct tiles in its way instead of stopping at them.
                if (behavior == Behavior.FloorDestruct)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    float posX = Position.X + localBounds.Width / 2 * (int)direction;

                    int xTile = (int)Math.Floor(posX / Tile.Width) - (int)direction;
                    int yTile = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                            turnTimer = turnTime;
                        }
                    }
                    else
                    {
                        if (turnTimer == 0)
                        {
                            if (position.X - playerPos.X < 0) { direction = FaceDirection.Right; }
                            if (position.X - playerPos.X > 0) { direction = FaceDirection.Left; }
                            runSpeed = 2f;
                        }

                        // Destruct is left out of the blocking test, so the enemy walks into those
                        // tiles and breaks them.
                        if (Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Impassable ||
                           (Level.GetCollision(xTile + (int)direction, yTile) == TileCollision.Empty) ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.TillEnemiesGone ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.FadedIn)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            // Marks Destruct tiles in the column ahead as Destructed, from row
                            // yTile-1 upward through Height/Tile.Height more rows. Example: a box
                            // height of 57 with Tile.Height 40 gives 57/40 = 1, so rows yTile-1
                            // and yTile-2 are checked.
                            for (int i = 0; i <= BoundingRectangle.Height / Tile.Height; i++)
                             {
                                if (Level.GetCollision(xTile + (int)direction, yTile - (1+i)) == TileCollision.Destruct)
                                {
                                    level.tiles[xTile + (int)direction, yTile - (1 + i)].Collision = TileCollision.Destructed;
                                }
                            }
                            Vector2 velocity = new Vector2((int)direction * (MoveSpeed*runSpeed) * elapsed, 0.0f);
                            position = position + velocity;

                        }
                        runSpeed = 1f;
                    }

                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // Fires from 48 units above Position instead of Floor's 24.
                        weapon.bullets.Add(new Bullet(position + new Vector2(0, -48 - weapon.bulletTex.Height / 2),
                            new Vector2(weapon.speed * (int)direction, 0), weapon.maxLife, weapon.attack, (int)direction));
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);
                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 &&
                position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }
                #endregion floor
                
                #region roof
                // Roof enemies move horizontally like Floor enemies, but the drop test looks at
                // row yTile-2 instead of the row at Position, and they fire downward.
                if (behavior == Behavior.Roof)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    float posX = Position.X + localBounds.Width / 2 * (int)direction;

                    int xTile = (int)Math.Floor(posX / Tile.Width) - (int)direction;
                    int yTile = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                            turnTimer = turnTime;
                        }
                    }
                    else
                    {
                        if (turnTimer == 0 && Vector2.Distance(position, playerPos) < 256 && Math.Abs(position.X - playerPos.X) > 64)
                        {
                            if (position.X - playerPos.X < 0) { direction = FaceDirection.Right;}
                            if (position.X - playerPos.X > 0) { direction = FaceDirection.Left;}
                            runSpeed = 2f;
                        }

                        // Row yTile-2 being Empty ahead counts as running out of surface; the
                        // other tests match Floor's.
                        if (Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Impassable ||
                           Level.GetCollision(xTile + (int)direction, yTile - 2) == TileCollision.Empty ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Destruct ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.TillEnemiesGone ||
                           Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.FadedIn)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            Vector2 velocity = new Vector2((int)direction * (MoveSpeed * runSpeed) * elapsed, 0.0f);
                            position = position + velocity;
                        }
                        runSpeed = 1f;
                    }

                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // The velocity has no x part and a positive y part, so in screen
                        // coordinates the bullet travels down.
                        weapon.bullets.Add(new Bullet(position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(0, weapon.speed), weapon.maxLife, weapon.attack, (int)direction));
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);
                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 &&
                position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }
                #endregion roof

                #region wall
                // Wall enemies climb up and down a column, comparing Y instead of X for their turn
                // and chase decisions, and fire sideways into open space.
                if (behavior == Behavior.Wall)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // The same leading-edge probe as Floor, taken along Y with half the box
                    // height; xTile is simply the column holding Position.X.
                    float posY = Position.Y + localBounds.Height / 2 * (int)direction;

                    int xTile = (int)Math.Floor(Position.X / Tile.Width);
                    int yTile = (int)Math.Floor(posY / Tile.Height) - (int)direction;

                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                            turnTimer = turnTime;
                        }
                    }
                    else
                    {
                        // Chases vertically when the player is within 256 units and more than 64
                        // units away in Y; Right means down toward a player below.
                        if (turnTimer == 0 && Vector2.Distance(position, playerPos) < 256 && Math.Abs(position.Y - playerPos.Y) > 64)
                        {
                            if (position.Y - playerPos.Y < 0) { direction = FaceDirection.Right; }
                            if (position.Y - playerPos.Y > 0) { direction = FaceDirection.Left; }
                            runSpeed = 2f;
                        }

                        // Stops when the next row has Empty tiles on both sides, which leaves
                        // nothing to cling to, or when its own column in that row is solid,
                        // destructible, TillEnemiesGone or FadedIn.
                        if ((Level.GetCollision(xTile - 1, yTile - 1 + (int)direction) == TileCollision.Empty &&
                            Level.GetCollision(xTile + 1, yTile - 1 + (int)direction) == TileCollision.Empty) ||
                            Level.GetCollision(xTile, yTile - 1 + (int)direction) == TileCollision.Impassable ||
                            Level.GetCollision(xTile, yTile - 1 + (int)direction) == TileCollision.Destruct ||
                            Level.GetCollision(xTile, yTile - 1 + (int)direction) == TileCollision.TillEnemiesGone ||
                            Level.GetCollision(xTile, yTile - 1 + (int)direction) == TileCollision.FadedIn)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            Vector2 velocity = new Vector2(0.0f, (int)direction * (MoveSpeed * runSpeed) * elapsed);
                            position = position + velocity;

                        }
                        runSpeed = 1f;
                    }

                    // Fires right, left or both, depending on which neighboring column is Empty in
                    // row yTile-1; the bullet starts 32 units to that side.
                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        if (Level.GetCollision(xTile + 1, yTile - 1) == TileCollision.Empty)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(32, -32 - weapon.bulletTex.Height / 2),
                            new Vector2(weapon.speed * 1, 0), weapon.maxLife, weapon.attack, 1));
                        }
                        if (Level.GetCollision(xTile - 1, yTile - 1) == TileCollision.Empty)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(-32, -32 - weapon.bulletTex.Height / 2),
                            new Vector2(weapon.speed * -1, 0), weapon.maxLife, weapon.attack, -1));
                        }
                        // The reload restarts even when neither side is open and nothing was
                        // fired.
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);
                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 &&
                position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }
                #endregion wall

                #region flying
                // Flying enemies move back and forth horizontally, ignore drops and chasing, and
                // fire in a random axis direction.
                if (behavior == Behavior.Flying)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                    float posX = Position.X + localBounds.Width / 2 * (int)direction;

                    int xTile = (int)Math.Floor(posX / Tile.Width) - (int)direction;
                    int yTile = (int)Math.Floor(Position.Y / Tile.Height);

                    if (waitTime > 0)
                    {// Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else
                    {
                        // Only an Impassable tile ahead stops a flying enemy.
                        if (Level.GetCollision(xTile + (int)direction, yTile - 1) == TileCollision.Impassable)
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            // runSpeed is not applied, so flying enemies move at MoveSpeed alone.
                            Vector2 velocity = new Vector2((int)direction * (MoveSpeed) * elapsed, 0.0f);
                            position = position + velocity;
                        }
                    }

                    if (weapon != null && weapon.reloadTimer == 0)
                    {
                        // rand.Next(4) gives 0 to 3, choosing right, left, down or up; the
                        // direction value passed to Bullet stays the facing sign whichever way it
                        // flies.
                        int n = rand.Next(4);
                        if (n == 0)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(weapon.speed, 0), weapon.maxLife, weapon.attack, (int)direction));
                        }
                        if (n == 1)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(-weapon.speed, 0), weapon.maxLife, weapon.attack, (int)direction));
                        }
                        if (n == 2)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(0 ,-48 - weapon.bulletTex.Height / 2), new Vector2(0, weapon.speed), weapon.maxLife, weapon.attack, (int)direction));
                        }
                        if (n == 3)
                        {
                            weapon.bullets.Add(new Bullet(position + new Vector2(0, -48 - weapon.bulletTex.Height / 2), new Vector2(0, -weapon.speed), weapon.maxLife, weapon.attack, (int)direction));
                        }
                        weapon.reloadTimer = weapon.reloadRate + rand.Next(weapon.reloadRate);

                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 &&
                position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            sound.PlaySfx(weapon.fireSound);
                        }
                    }
                }
                #endregion flying

                #region weaponhits
                // Checks the bullets of every passed weapon against the box, even when the enemy
                // is not on screen.
                if (behavior != Behavior.Floor_Friendly)
                {
                    foreach (Weapon w in weapons)
                    {
                        foreach (Bullet b in w.bullets)
                        {
                            if (b.collision.Intersects(BoundingRectangle))
                            {
                                hp -= w.attack;
                                // hp is clamped at 0. The kill counters are bumped once, by the
                                // hit that takes hp from above 0 to 0 or below; later hits of the
                                // dead enemy count nothing. This block does not set isDone.
                                if (hp <= 0) { 
                                    if (hp + w.attack > 0)
                                    {
                                        achievementHandler.GetAchievement("Shade Hunter", achievements).variable++;
                                        achievementHandler.GetAchievement("Monster Masher", achievements).variable++;
                                        achievementHandler.GetAchievement("Evil Purged", achievements).variable++;
                                        achievementHandler.GetAchievement("Galactic Savior", achievements).variable++;
                                    }
                                    hp = 0;
                                }
                                // The blood burst, marking the bullet done and exploding it run
                                // for every hit, including hits after hp has reached 0.
                                blood.Explode(Position, rand);
                                b.isDone = true;
                                w.Explode(b, rand);
                            }
                        }
                    }
                }
                #endregion
            }
            // Updated even after isDone, so bullets and effects already in flight keep moving.
            if (weapon != null)
            {
                weapon.Update(gameTime);
            }
            blood.Update(gameTime);

        }
        

        /// <summary>
        /// Draws the animated enemy.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera, ref Player player)
        {
            // Shows idle while the player is dead, the exit has been reached or the enemy is
            // waiting; otherwise it shows run.
            if (!isDone)
            {
                // Stop running when the game is paused or before turning around.
                if (!player.IsAlive ||
                    this.Level.ReachedExit ||
                    waitTime > 0)
                {
                    sprite.PlayAnimation(idleAnimation);
                }
                else
                {
                    sprite.PlayAnimation(runAnimation);
                }

                // Draw facing the way the enemy is moving.
                if (behavior == Behavior.Floor || behavior == Behavior.FloorDestruct || behavior == Behavior.Floor_Friendly)
                {
                    // A sprite facing Right is drawn flipped horizontally; facing Left it is drawn
                    // as stored.
                    SpriteEffects flip = direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }

                if (behavior == Behavior.Roof)
                {
                    SpriteEffects flip = direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }

                if (behavior == Behavior.Wall)
                {
                    // The flip comes from which neighboring columns of the three rows around yTile
                    // are Empty. If neither side is, it stays at None.
                    float posY = Position.Y + localBounds.Height / 2 * (int)direction;
                    int xTile = (int)Math.Floor(Position.X / Tile.Width);
                    int yTile = (int)Math.Floor(posY / Tile.Height) - (int)direction;
                    SpriteEffects flipR = SpriteEffects.None;
                    if(Level.GetCollision(xTile - 1, yTile - 1) == TileCollision.Empty ||
                            Level.GetCollision(xTile -1 , yTile) == TileCollision.Empty ||
                            Level.GetCollision(xTile - 1, yTile + 1) == TileCollision.Empty)
                    {
                        flipR = SpriteEffects.None;
                    }
                    // This test runs second, so when both sides are open the sprite is drawn
                    // flipped.
                    if(Level.GetCollision(xTile + 1, yTile - 1) == TileCollision.Empty ||
                            Level.GetCollision(xTile + 1, yTile) == TileCollision.Empty ||
                            Level.GetCollision(xTile + 1, yTile + 1) == TileCollision.Empty)
                    {
                        flipR = SpriteEffects.FlipHorizontally;
                    }
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flipR, camera);
                }

                if (behavior == Behavior.Flying)
                {
                    SpriteEffects flip = direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    sprite.DrawNonPlayer(gameTime, spriteBatch, Position, flip, camera);
                }
            }
            // Drawn after the enemy is done as well, so the remaining bullets and blood particles
            // stay visible.
            if (weapon != null)
            {
                weapon.Draw(spriteBatch, camera);
            }
            blood.Draw(spriteBatch, camera);
        }
    }
}
