/*
 * A platform-game player with movement, jumping, tile collision, weapons, hit-flash and a HUD.
 * Each frame Update ticks the flash timers and reads input (unless a scene is playing), updates
 * the weapons, runs ApplyPhysics and then HandleCollisions, refills ep near active generators and
 * hp near save points, and picks an animation. GetInput writes the movement and isJumping fields,
 * ApplyPhysics and DoJump read them, and Update clears them at the end, so input only lasts for
 * the frame it was read in. HandleCollisions also changes the level's tile timers and can turn
 * Temp tiles into TempOut. Update, GetInput and DrawHud all index weapons by selectedWeapon, so
 * the list must hold at least one weapon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceAdventure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TEA;

namespace Intelligence
{
    public class Player
    {
        //WEAPON VARIABLES

        public int weaponDirection = 1;
        /// <summary>
        /// Must hold at least one entry before the first Update or DrawHud, because both read
        /// weapons[selectedWeapon] without a check.
        /// </summary>
        public List<Weapon> weapons = new List<Weapon>();

        public Texture2D hpBar;



        /// <summary>
        /// Reset sets this to true and OnKilled sets it to false. In Update it only gates the
        /// choice between run and idle animations; physics still runs when it is false.
        /// </summary>
        bool isAlive;
        public bool IsAlive
        {
            get { return isAlive; }
        }

        /// <summary>
        /// Set when fire is pressed while the weapon is ready, even if ep is too low to shoot. It
        /// is cleared only once the selected weapon's reloadTimer is 0, so the attack animations
        /// last through the reload.
        /// </summary>
        bool isAttacking;

        // Physics state
        Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Bottom edge of the bounds after the last collision pass. HandleCollisions compares it
        /// with a tile's top to tell a landing from above apart from a side or underside hit.
        /// </summary>
        float previousBottom;
        Vector2 velocity;
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// Recomputed from false on every HandleCollisions pass, and set only by a tile contact
        /// from above.
        /// </summary>
        bool isOnGround;
        public bool IsOnGround
        {
            get { return isOnGround; }
        }

        //Constants
        public const float MoveAcceleration = 14000.0f;
        /// <summary>
        /// Both drag factors are equal, so air and ground handling match. Worked example at 60 fps
        /// with full input: 14000/60 ≈ 233 is added, then ×0.7 gives 163 in the first frame. The
        /// second frame gives (163+233)×0.7 ≈ 277, which is clamped to MaxMoveSpeed 250.
        /// </summary>
        public const float GroundDragFactor = 0.7f;
        public const float AirDragFactor = 0.7f;

        // Jumping state
        private bool isJumping;
        private bool wasJumping;
        private float jumpTime;

        /// <summary>
        /// Gravity is added each frame, and the result is clamped to ±MaxFallSpeed before DoJump
        /// may replace it.
        /// </summary>
        public const float GravityAcceleration = 3500.0f;
        public const float MaxFallSpeed = 700.0f;
        public const float JumpControlPower = 0.14f;

        /// <summary>
        /// Each button has a keyboard twin in GetInput: X or W jumps, Space fires, RightControl
        /// switches weapons.
        /// </summary>
        public const Buttons JumpButton = Buttons.A;
        public const Buttons FireButton = Buttons.X;
        public const Buttons ActionButton = Buttons.Y;
        public const Buttons SwitchButton = Buttons.RightShoulder;

        /// <summary>
        /// Current user movement input.
        /// </summary>
        private float movement;

        /// <summary>
        /// Player hp.
        /// </summary>
        public int hp;
        /// <summary>
        /// DrawHud draws one bar segment per 5 points of maxHp and maxEp, so values that are not
        /// multiples of 5 are rounded down on screen.
        /// </summary>
        public int maxHp;
        public int ep;
        public int maxEp;
        public int level;

        /// <summary>
        /// These are instance fields rather than constants, so they can be tuned for each player.
        /// </summary>
        public float MaxMoveSpeed = 250.0f;
        public float MaxJumpTime = 0.65f;
        public float JumpLaunchVelocity = -1000.0f;

        /// <summary>
        /// Collision box offset from the sprite's top-left corner, which is Position minus
        /// sprite.Origin.
        /// </summary>
        public Rectangle localBounds;

        /// <summary>
        /// Gets a rectangle which bounds this player in world space.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                // Example: Position (100,200), Origin (32,64) and localBounds (10,5,40,59) give
                // left 68+10=78 and top 136+5=141, for a 40×59 box.
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }
        /// <summary>
        /// A 256-pixel-wide band centred horizontally on Position, with the same vertical span as
        /// BoundingRectangle. Update uses it to find nearby generators and save points.
        /// </summary>
        public Rectangle EventRectangle
        {
            get
            {
                int left = (int)Math.Round(Position.X - 128);
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, 256, localBounds.Height);
            }
        }
        private const float MoveStickScale = 1.0f;
        public string name;

        /// <summary>
        /// Does not call Reset, so isAlive stays false and Position stays zero until Reset is
        /// called.
        /// </summary>
        public Player()
        {
            name = "Jacob";
            maxHp = 75;
            hp = maxHp;
            maxEp = 75;
            ep = maxEp;
            level = 1;
        }

        /// <summary>
        /// Stats are set first, then Reset places the player, clears velocity and marks them alive.
        /// </summary>
        public Player(Vector2 position)
        {
            name = "Jacob";
            maxHp = 75;
            hp = maxHp;
            maxEp = 75;
            ep = maxEp;
            level = 1;

            Reset(position);
        }
        #region loadAssets

        public Animation idleAnimation;
        public Animation runAnimation;
        public Animation jumpAnimation;
        public Animation celebrateAnimation;
        public Animation dieAnimation;
        public Animation attackAnimation;
        public Animation attackRunAnimation;

        public SpriteEffects flip;

        public AnimationPlayer sprite;
        #endregion

        /// <summary>
        /// Only touches position, velocity, life and animation. hp, ep, timers, jump state and
        /// weapons keep their values.
        /// </summary>
        public void Reset(Vector2 position)
        {
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            sprite.PlayAnimation(idleAnimation);
        }

        /// <summary>
        /// invincibleTimer and flashTimer count down in milliseconds and stop at 0.
        /// TimeSpan.Milliseconds is only the 0 to 999 component of the elapsed time.
        /// </summary>
        public void UpdateFlash(GameTime gametime)
        {
            if (invincibleTimer > 0)
                invincibleTimer -= gametime.ElapsedGameTime.Milliseconds;

            if (invincibleTimer <= 0)
                invincibleTimer = 0;

            // Leaving invincibility ends the Hit state and restores an untinted sprite.
            if (invincibleTimer == 0 && currentState == CurrentState.Hit)
            {
                currentState = CurrentState.Normal;

                flashColor = Color.White;
            }

            // While invincible, the tint alternates every 100 ms between opaque white and white
            // with alpha 50.
            if (invincibleTimer != 0)
            {
                if (flashTimer > 0)
                    flashTimer -= gametime.ElapsedGameTime.Milliseconds;

                if (flashTimer <= 0)
                    flashTimer = 0;

                if (flashTimer == 0)
                {
                    // The flashTimer <= 0 checks stop both branches from firing in one call. After
                    // the first branch sets the timer to 100, the second branch is skipped, so the
                    // colour toggles only once per 100 ms.
                    if (flashColor == Color.White && flashTimer <= 0)
                    {
                        flashTimer = 100;

                        flashColor = new Color(255,255,255,50);
                    }

                    if (flashColor == new Color(255, 255, 255, 50) && flashTimer <= 0)
                    {
                        flashTimer = 100;

                        flashColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Passed to sprite.Draw as the sprite tint; the Hit flash is shown through it.
        /// </summary>
        public Color flashColor = Color.White;
        public int invincibleTimer;
        public int flashTimer;
        /// <summary>
        /// Only UpdateFlash changes this here, and only from Hit back to Normal.
        /// </summary>
        public CurrentState currentState;

        public enum CurrentState
        {
            Normal, Hit
        }
        /// <summary>
        /// Updates the player's velocity and position based on input, gravity, etc.
        /// </summary>
        public void Update(GameTime gameTime, Sound sound, PlayerIndex pIndex, Level level, List<StarCrossII.Achievement> achievements, SpaceAdventure.System system)
        {
            // Order matters: input must be read before ApplyPhysics uses movement and isJumping,
            // and the animation is chosen after physics so it matches the new velocity and ground
            // state.
            UpdateFlash(gameTime);

            // While a scene runs, input is skipped, and movement and isJumping stay at the zero
            // set at the end of the previous Update, so the player coasts to a stop.
            if (!level.scene.on)
                GetInput(sound, pIndex, achievements, system);

            foreach (Weapon weapon in weapons)
            {
                weapon.Update(gameTime);
            }
            // Apply physics to the player.
            ApplyPhysics(gameTime, level);

            // ep rises by 1 per frame for each active generator in range, so two nearby generators
            // give +2 per frame, capped at maxEp.
            foreach (Generator generator in level.generators)
            {
                if (generator.isOn)
                {
                    if (EventRectangle.Contains(generator.point))
                    {
                        ep++;

                        if (ep > maxEp)
                            ep = maxEp;
                    }
                }
            }

            // hp rises by 1 per frame for each save point inside EventRectangle, capped at maxHp.
            foreach (Point savePoint in level.saves)
            {
                if (EventRectangle.Contains(savePoint))
                {
                    hp++;

                    if (hp > maxHp)
                        hp = maxHp;
                }
            }

            // Running animation
            if (IsAlive && IsOnGround)
            {
                if (!level.scene.on)
                {
                    // Speeds at or below 0.02 count as standing still.
                    if (Math.Abs(Velocity.X) - 0.02f > 0)
                    {
                        if (!isAttacking)
                            sprite.PlayAnimation(runAnimation);
                        else
                            sprite.PlayAnimation(attackRunAnimation);
                    }
                    else
                    {
                        if (!isAttacking)
                            sprite.PlayAnimation(idleAnimation);
                        else
                            sprite.PlayAnimation(attackAnimation);
                    }
                }
                else
                    sprite.PlayAnimation(idleAnimation);
            }

            // Clear input.
            movement = 0.0f;
            // Cleared so that a frame without input, or with a scene playing, applies no movement
            // or jump.
            isJumping = false;
            // isAttacking survives the reload and ends only once the current weapon is ready
            // again.
            if (weapons[selectedWeapon].reloadTimer == 0)
                isAttacking = false;
        }

        /// <summary>
        /// Index into weapons. GetInput wraps it to 0 past the end, so it stays in range only while
        /// the list does not shrink.
        /// </summary>
        public int selectedWeapon;

        /// <summary>
        /// Gets player horizontal movement and jump commands from input.
        /// </summary>
        private void GetInput(Sound sound, PlayerIndex pIndex, List<StarCrossII.Achievement> achievements, SpaceAdventure.System system)
        {
            // Get input state.
            GamePadState gamePadState = GamePad.GetState(pIndex);
            KeyboardState keyState = Keyboard.GetState();

            // Move the player with left thumbstick.
            movement = gamePadState.ThumbSticks.Left.X * MoveStickScale;
            // Dead zone: stick values under 0.5 count as zero. Values at or beyond ±0.5 are
            // replaced by ±1 below, so movement is always -1, 0 or 1.
            if (Math.Abs(movement) < 0.5f)
                movement = 0.0f;

            // If any digital horizontal movement input is found, override the analog movement.
            if (gamePadState.IsButtonDown(Buttons.DPadLeft) ||
                gamePadState.ThumbSticks.Left.X <= -0.5f ||
                keyState.IsKeyDown(Keys.A))
            {
                // Left is tested first, so pressing left and right together moves left.
                movement = -1.0f;
                weaponDirection = -1;
            }
            else if (gamePadState.IsButtonDown(Buttons.DPadRight) ||
                gamePadState.ThumbSticks.Left.X >= 0.5f ||
                keyState.IsKeyDown(Keys.D))
            {
                movement = 1.0f;
                weaponDirection = 1;
            }
            // The right stick or arrow keys move lightPos 8 pixels per frame on each axis. It is
            // then clamped to ±100; for example, 96 plus 8 gives 104, which becomes 100.
            if (keyState.IsKeyDown(Keys.Right) || gamePadState.ThumbSticks.Right.X > 0.5f)
            {
                lightPos.X += 8;
            }
            if (keyState.IsKeyDown(Keys.Left) || gamePadState.ThumbSticks.Right.X < -0.5f)
            {
                lightPos.X -= 8;
            }
            if (keyState.IsKeyDown(Keys.Down) || gamePadState.ThumbSticks.Right.Y < -0.5f)
            {
                lightPos.Y += 8;
            }
            if (keyState.IsKeyDown(Keys.Up) || gamePadState.ThumbSticks.Right.Y > 0.5f)
            {
                lightPos.Y -= 8;
            }

            if (lightPos.X > 100)
                lightPos.X = 100;
            if (lightPos.Y > 100)
                lightPos.Y = 100;

            if (lightPos.X < -100)
                lightPos.X = -100;
            if (lightPos.Y < -100)
                lightPos.Y = -100;

            // Firing and switching are both blocked until the selected weapon's reloadTimer
            // reaches 0.
            if (weapons[selectedWeapon].reloadTimer == 0)
            {
                if (gamePadState.IsButtonDown(FireButton) || keyState.IsKeyDown(Keys.Space))
                {
                    isAttacking = true;

                    if (ep >= weapons[selectedWeapon].energy)
                    {
                        if (ep >= weapons[selectedWeapon].energy)
                        {
                            // A weapon with maxAmmo 0 costs only energy. One with maxAmmo above 0
                            // also needs ammo above 0 to fire.
                            if (weapons[selectedWeapon].maxAmmo == 0)
                            {
                                weapons[selectedWeapon].Fire(Position, weaponDirection, sound);
                                ep -= weapons[selectedWeapon].energy;
                            }
                            if (weapons[selectedWeapon].maxAmmo > 0)
                            {
                                if (weapons[selectedWeapon].ammo > 0)
                                {
                                    weapons[selectedWeapon].Fire(Position, weaponDirection, sound);
                                    ep -= weapons[selectedWeapon].energy;

                                    // Ammo is used up only while system.variables[6] is 0.
                                    if (system.variables[6] == 0)
                                    {
                                        weapons[selectedWeapon].ammo--;
                                    }
                                }
                            }
                        }
                    }
                }
                // Holding the switch button cycles once each time the new weapon's 500 reloadTimer
                // runs back to 0. With a single weapon nothing happens.
                if (gamePadState.IsButtonDown(SwitchButton) || keyState.IsKeyDown(Keys.RightControl))
                {
                    if (weapons.Count > 1)
                    {
                        selectedWeapon++;

                        if (selectedWeapon >= weapons.Count)
                            selectedWeapon = 0;

                        // The newly selected weapon starts its reload, which blocks firing and
                        // switching again right away.
                        weapons[selectedWeapon].reloadTimer = 500;
                        sound.PlaySfx("equip");
                    }
                }
            }
            // Check if the player wants to jump.
            if (jumpTime >= 0)
                isJumping = gamePadState.IsButtonDown(JumpButton) || keyState.IsKeyDown(Keys.X) || keyState.IsKeyDown(Keys.W);
        }

        /// <summary>
        /// Offset kept within -100 to 100 on each axis by GetInput.
        /// </summary>
        public Vector2 lightPos;
        public Texture2D lightStatic;
        public Texture2D lightStaticBig;
        /// <summary>
        /// Updates the player's velocity and position based on input, gravity, etc.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime, Level level)
        {
            // All velocities are in pixels per second and are scaled by the frame time in seconds.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 previousPosition = Position;

            // Base velocity is a combination of horizontal movement control and
            // acceleration downward due to gravity.
            velocity.X += movement * MoveAcceleration * elapsed;
            // The clamp limits upward speed too, but DoJump may then replace the value outright.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);

            // During the ascent of a jump this replaces the gravity result entirely.
            velocity.Y = DoJump(velocity.Y, gameTime);

            // Apply pseudo-drag horizontally.
            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else
                velocity.X *= AirDragFactor;

            // Prevent the player from running faster than his top speed.            
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // Apply velocity.
            Position += velocity * elapsed;
            // Rounding to whole pixels keeps the exact equality tests against previousPosition
            // below meaningful.
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // If the player is now colliding with the level, separate them.
            HandleCollisions(level, gameTime);

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            // A Y position that did not change means a floor or ceiling stopped the player. This
            // also resets jumpTime, which ends a jump early on hitting a ceiling.
            if (Position.Y == previousPosition.Y)
            {
                velocity.Y = 0;
                jumpTime = 0.0f;
            }
        }

        /// <summary>
        /// Calculates the Y velocity accounting for jumping and
        /// animates accordingly.
        /// </summary>
        /// <remarks>
        /// During the accent of a jump, the Y velocity is completely
        /// overridden by a power curve. During the decent, gravity takes
        /// over. The jump velocity is controlled by the jumpTime field
        /// which measures time into the accent of the current jump.
        /// </remarks>
        /// <param name="velocityY">
        /// The player's current velocity along the Y axis.
        /// </param>
        /// <returns>
        /// A new Y velocity if beginning or continuing a jump.
        /// Otherwise, the existing Y velocity.
        /// </returns>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // If the player wants to jump
            if (isJumping)
            {
                // Begin or continue a jump
                if ((!wasJumping && IsOnGround) || jumpTime > 0.0f)
                {
                    // A jump starts only on a fresh press while on the ground. It continues only
                    // while jumpTime is already running, so holding the button after landing does
                    // not jump again.
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    sprite.PlayAnimation(jumpAnimation);
                }

                // If we are in the ascent of the jump
                if (0.0f < jumpTime && jumpTime <= MaxJumpTime)
                {
                    // Fully override the vertical velocity with a power curve that gives players more control over the top of the jump
                    velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime, JumpControlPower));
                }
                else
                {
                    // Reached the apex of the jump
                    jumpTime = 0.0f;
                }
            }
            else
            {
                // Continues not jumping or cancels a jump in progress
                jumpTime = 0.0f;
            }
            // Remembering the held state forces a release before the next jump can begin.
            wasJumping = isJumping;

            return velocityY;
        }
        /// <summary>
        /// Detects and resolves all collisions between the player and his neighboring
        /// tiles. When a collision is detected, the player is pushed away along one
        /// axis to prevent overlapping. There is some special logic for the Y axis to
        /// handle platforms which behave differently depending on direction of movement.
        /// </summary>
        private void HandleCollisions(Level level, GameTime gametime)
        {
            // Get the player's bounding rectangle and find neighboring tiles.
            Rectangle bounds = BoundingRectangle;
            // Example with a tile width of 32: Left 70 and Right 110 give tiles 2 to ceil(3.44)-1
            // = 3. A right edge of exactly 96 gives ceil(3)-1 = 2, so a box edge on a tile
            // boundary does not include the next tile.
            int leftTile = (int)Math.Floor((float)bounds.Left / Level.tileWidth);
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Level.tileWidth)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Level.tileHeight);
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Level.tileHeight)) - 1;

            // Reset flag to search for ground collision.
            isOnGround = false;

            // For each potentially colliding tile,
            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    // If this tile is collidable,
                    TileCollision collision = level.GetCollision(x, y);
                    // These tile states are ignored completely.
                    if (collision == TileCollision.Passable || collision == TileCollision.FadedOut || collision == TileCollision.Illusion || collision == TileCollision.TempOut || collision == TileCollision.Destructed)
                    {
                        // Ignore if tile is passable
                    }
                    else if (collision == TileCollision.TillEnemiesGone)
                    {
                        // TillEnemiesGone tiles push the player out along the shallower axis, the
                        // same way as solid walls and floors.
                        Rectangle tileBounds = level.GetBounds(x, y);
                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);

                            if (absDepthY < absDepthX || collision == TileCollision.Platform)
                            {
                                if (previousBottom <= tileBounds.Top)
                                    isOnGround = true;

                                if (collision == TileCollision.TillEnemiesGone || IsOnGround)
                                {
                                    Position = new Vector2(Position.X, Position.Y + depth.Y);
                                    bounds = BoundingRectangle;
                                }
                            }
                            else
                            {
                                if (collision == TileCollision.TillEnemiesGone)
                                {
                                    Position = new Vector2(Position.X + depth.X, Position.Y);
                                    bounds = BoundingRectangle;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Determine collision depth (with direction) and magnitude.
                        Rectangle tileBounds = level.GetBounds(x, y);
                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);

                            // Resolve the collision along the shallow axis.
                            if (absDepthY < absDepthX || collision == TileCollision.Platform || collision == TileCollision.Hidden || collision == TileCollision.Temp)
                            {
                                // Every tile resolved on the vertical axis loses frame time from
                                // its timer, with a floor of 0. A Temp tile reaching 0 turns into
                                // TempOut, which the passable check skips on later frames, and its
                                // timer is refilled from maxTimer.
                                level.tiles[x, y].timer -= gametime.ElapsedGameTime.Milliseconds;

                                if (level.tiles[x, y].timer <= 0)
                                    level.tiles[x, y].timer = 0;

                                if (level.tiles[x, y].timer == 0 && level.tiles[x, y].Collision == TileCollision.Temp)
                                {
                                    level.tiles[x, y].Collision = TileCollision.TempOut;
                                    level.tiles[x, y].timer = level.tiles[x, y].maxTimer;
                                }
                                // If we crossed the top of a tile, we are on the ground.
                                if (previousBottom <= tileBounds.Top)
                                    isOnGround = true;

                                // Ignore platforms, unless we are on the ground.
                                if (collision == TileCollision.Impassable || collision == TileCollision.FadedIn || collision == TileCollision.Destruct || IsOnGround)
                                {
                                    // Resolve the collision along the Y axis.
                                    Position = new Vector2(Position.X, Position.Y + depth.Y);

                                    // Perform further collisions with the new bounds.
                                    bounds = BoundingRectangle;
                                }
                            }
                            else
                            {
                                // Resolve the collision along the X axis.
                                if (collision == TileCollision.Impassable || collision == TileCollision.Temp || collision == TileCollision.Destruct || collision == TileCollision.FadedIn)
                                    Position = new Vector2(Position.X + depth.X, Position.Y);

                                // Perform further collisions with the new bounds.
                                bounds = BoundingRectangle;
                            }
                        }
                    }
                }
            }

            // Save the new bounds bottom.
            previousBottom = bounds.Bottom;
        }
        #region Player Functions
        /// <summary>
        /// Called when the player has been killed.
        /// </summary>
        public void OnKilled()
        {
            // After this, Update stops switching to run or idle animations, but physics and input
            // still run.
            isAlive = false;
            sprite.PlayAnimation(dieAnimation);
        }

        public void OnReachedExit()
        {
            // Only changes the animation. The player's state and physics are unchanged.
            sprite.PlayAnimation(celebrateAnimation);
        }
        #endregion
        #region Player Draw
        /// <summary>
        /// Draws the animated player.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera, Cursor cursor, Color color)
        {
            // Moving right draws the sprite mirrored. Zero velocity keeps the last facing.
            if (Velocity.X > 0)
                flip = SpriteEffects.FlipHorizontally;
            else if(Velocity.X<0)
                flip = SpriteEffects.None;
            // The color parameter is used only for the weapons; the sprite is tinted by
            // flashColor.
            sprite.Draw(gameTime, spriteBatch, Position, flip, camera, flashColor, Color.White);

            // Every weapon is drawn, not only the selected one.
            for (int i = 0; i < weapons.Count; i++)
            {
                if (i == 0)
                {
                    weapons[i].Draw(spriteBatch, camera, color);
                }
                else
                {
                    weapons[i].Draw(spriteBatch, camera, color);
                }
            }

        }
        public void DrawHud(SpriteBatch spriteBatch, Cursor cursor, SpaceAdventure.System system)
        {
            // With maxHp 75 there are 15 segments 4 pixels wide, starting at x 64 and spaced 6
            // apart. hp/5 uses integer division, so hp 74 fills 14 green segments. The grey frame
            // is 75/5×6+6 = 96 pixels wide, starting at x 60.
            for (int i = 0; i < maxHp / 5; i++)
            {
                if (i < hp / 5)
                    spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128, 4, 20), new Color(50, 180, 50));
                else
                    spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128, 4, 20), new Color(180, 50, 50));

                //Top
                spriteBatch.Draw(hpBar, new Rectangle(60, 128, maxHp / 5 * 6 + 6, 4), new Color(180, 180, 180));
                //Bottom
                spriteBatch.Draw(hpBar, new Rectangle(60, 128 + 16, maxHp / 5 * 6 + 6, 4), new Color(180, 180, 180));
            }
            // The ep bar uses the same layout 25 pixels lower, with yellow for filled segments and
            // blue for empty ones.
            for (int i = 0; i < maxEp / 5; i++)
            {
                if (i < ep / 5)
                    spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128 + 25, 4, 20), new Color(180, 180, 50));
                else
                    spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128 + 25, 4, 20), new Color(50, 50, 180));

                //Top
                spriteBatch.Draw(hpBar, new Rectangle(60, 128 + 25, maxEp / 5 * 6 + 6, 4), new Color(180, 180, 180));
                //Bottom
                spriteBatch.Draw(hpBar, new Rectangle(60, 128 + 16+25, maxEp / 5 * 6 + 6, 4), new Color(180, 180, 180));
            }
            // The ammo bar appears only for weapons with limited ammo, 50 pixels below the hp bar,
            // with one segment per 2 rounds.
            if (weapons[selectedWeapon].maxAmmo > 0)
            {
                for (int i = 0; i < weapons[selectedWeapon].maxAmmo / 2; i++)
                {
                    if (i < weapons[selectedWeapon].ammo / 2)
                        spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128 + 50, 4, 20), new Color(180, 140, 50));
                    else
                        spriteBatch.Draw(hpBar, new Rectangle(64 + 6 * i, 128 + 50, 4, 20), new Color(50, 140, 140));

                    //Top
                    spriteBatch.Draw(hpBar, new Rectangle(60, 128 + 50, weapons[selectedWeapon].maxAmmo / 2 * 6 + 6, 4), new Color(180, 180, 180));
                    //Bottom
                    spriteBatch.Draw(hpBar, new Rectangle(60, 128 + 16 + 50, weapons[selectedWeapon].maxAmmo / 2 * 6 + 6, 4), new Color(180, 180, 180));
                }
            }

            // Icons are placed 48 pixels apart from x 128. The selected one is drawn opaque with
            // the "X" button glyph under it; the others are drawn with alpha 150.
            int j = 0;
            foreach (var weapon in weapons)
            {
                if (j == selectedWeapon)
                {
                    spriteBatch.Draw(weapon.iconTex, new Vector2(128 + 48 * j, 64), Color.White);
                    spriteBatch.Draw(system.buttons["X"], new Rectangle(128 + 48 * j, 64 + 32, 32, 32), Color.White);
                }
                else
                    spriteBatch.Draw(weapon.iconTex, new Vector2(128 + 48 * j, 64), new Color(255, 255, 255, 150));
                j++;
            }

            // The RightShoulder glyph marks the weapon-switch control.
            spriteBatch.Draw(system.buttons["RightShoulder"], new Rectangle(64,64,48,32), Color.White);
        }
        #endregion
    }
}
