/*
 * Models a collectible placed in a level. The constructor turns a type code into a texture and a
 * reward value, Update bobs the gem along a sine wave, OnCollected plays a sound and marks it
 * done, and Draw shows it until then. Each listed type sets only its own reward field, so the
 * others stay at zero or null. After isDone is set, Update and Draw do nothing, so a collected gem
 * stays in memory but is frozen and invisible.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace Intelligence
{
    /// <summary>
    /// A valuable item that the player must collect.
    /// </summary>
    class Gem
    {
        /// <summary>
        /// Owning level; it supplies the content manager and the random source the constructor
        /// uses.
        /// </summary>
        private Level level;

        public readonly Color Color = Color.Yellow;
        Texture2D texture;
        /// <summary>
        /// Texture center, set for each type so that Position marks the middle of the sprite.
        /// </summary>
        Vector2 origin;
        /// <summary>
        /// 1 for type "G" and 0 for every other code.
        /// </summary>
        public int PointValue;

        public int MoneyValue;

        /// <summary>
        /// Gets a circle which bounds this gem in world space.
        /// </summary>
        public Circle BoundingCircle
        {
            get
            {
                // The radius is a third of a tile: 64 / 3 ≈ 21.3 pixels.
                return new Circle(Position, Tile.Width / 3.0f);
            }
        }
        public Level Level
        {
            get { return level; }
        }

        // Physics state
        public Vector2 Position
        {
            // Bounce shifts only Y, so X always equals the placed position.
            get { return basePosition + new Vector2(0.0f, bounce); }
        }
        Vector2 basePosition;
        float bounce;

        // Stats
        public bool isDone;

        /// <summary>
        /// maxHpUp and maxEpUp are fixed raises of 5 from "H" and "E"; hpUp and epUp are refills of
        /// 10, 20 or 30 from "h" and "e".
        /// </summary>
        public int maxHpUp;
        public int hpUp;
        public int maxEpUp;
        public int epUp;
        public string weaponName;

        /// <summary>
        /// JumpUp is 0.65 from "J" and MoveUp is 32 from "M"; every other code leaves both at 0.
        /// </summary>
        public float JumpUp;
        public float MoveUp;

        /// <summary>
        /// Constructs a new gem.
        /// </summary>
        public Gem(string gemType, Level level, Vector2 position)
        {
            this.level = level;
            basePosition = position;
            
            // Codes match by exact, case-sensitive string equality. Only the listed codes load a
            // texture, which Update and Draw both read.
            if (gemType == "G")
            {
                texture = Level.Content.Load<Texture2D>("Sprites/Gem");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                PointValue = 1;
            }
            if (gemType == "C")
            {
                texture = Level.Content.Load<Texture2D>("Sprites/CreditCard");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                PointValue = 0;
                MoneyValue = 5;
            }

            if (gemType == "H")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Battery3");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                maxHpUp = 5;
                PointValue = 0;
            }
            if (gemType == "E")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Fuse3");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                maxEpUp = 5;
                PointValue = 0;
            }

            if (gemType == "h")
            {
                // Next(3) gives 0, 1 or 2 and picks sprites Battery0 to Battery2; for example, i =
                // 2 loads Battery2 and gives hpUp 30.
                int i = level.random.Next(3);
                texture = Level.Content.Load<Texture2D>("Tiles/Battery" + i);
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                hpUp = 10 *(i+1);
                PointValue = 0;
            }
            if (gemType == "e")
            {
                int i = level.random.Next(3);
                texture = Level.Content.Load<Texture2D>("Tiles/Fuse" + i);
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                epUp = 10 * (i+1);
                PointValue = 0;
            }
            if (gemType == "M")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Move");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                MoveUp = 32;
                PointValue = 0;
            }
            if (gemType == "J")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Jump");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                JumpUp = 0.65f;
                PointValue = 0;
            }

            // Weapon gems use the full weapon name as their code, and that name is copied into
            // weaponName.
            if (gemType == "Sonic Shotgun")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Bullet");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponName = "Sonic Shotgun";
                PointValue = 0;
            }
            if (gemType == "Auto Rifle")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/Bullet2");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponName = "Auto Rifle";
                PointValue = 0;
            }
            if(gemType == "Mega Blaster")
            {
                texture = Level.Content.Load<Texture2D>("Tiles/MegaBeam");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponName = "Mega Blaster";
                PointValue = 0;
            }
        }

        public void LoadContent()
        {
        }

        /// <summary>
        /// Bounces up and down in the air to entice players to collect them.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Bounce control constants
            if (isDone == false)
            {
                const float BounceHeight = 0.18f;
                const float BounceRate = 3.0f;
                const float BounceSync = -0.75f;

                // Bounce along a sine curve over time.
                // Include the X coordinate so that neighboring gems bounce in a nice wave pattern.            
                double t = gameTime.TotalGameTime.TotalSeconds * BounceRate + Position.X * BounceSync;
                // The amplitude scales with the sprite: a 32-pixel-tall texture moves up to 0.18 ×
                // 32 ≈ 5.8 pixels either way. The X term adds a phase shift of −0.75 radians per
                // pixel.
                bounce = (float)Math.Sin(t) * BounceHeight * texture.Height;
            }
        }

        /// <summary>
        /// Called when this gem has been collected by a player and removed from the level.
        /// </summary>
        /// <param name="collectedBy">The player who collected this gem.</param>
        public void OnCollected(Player collectedBy, Sound sound)
        {
            sound.PlaySfx("decision");
            // This only sets the flag; Update and Draw both check isDone, so the gem stops moving
            // and drawing.
            isDone = true;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera)
        {
            // The origin is the texture center, so the sprite is centered on Position.
            if (isDone == false)
                spriteBatch.Draw(texture, Position - camera.pos, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
        }
    }
}
