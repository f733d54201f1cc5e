/*
 * Moves a projectile by a fixed step per update, flags it done once its accumulated lifetime
 * reaches maxLife, and draws it relative to the camera. Each Draw refreshes the collision
 * rectangle, so that rectangle holds the position from the last draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCrossII;
using TEA;

namespace Intelligence
{
    public class Bullet
    {
        public Vector2 pos;
        public Rectangle collision;

        /// <summary>
        /// Milliseconds lived so far; isDone is set once this reaches maxLife.
        /// </summary>
        public int life;
        public int maxLife;

        public bool isDone;

        public Vector2 speed;
        public int attack;
        /// <summary>
        /// The sign selects facing: a positive value flips the sprite horizontally, and zero or
        /// negative draws it unflipped. The four-argument constructor uses 1.
        /// </summary>
        public int direction;
        public Bullet(Vector2 position, Vector2 newSpeed, int mLife, int newAttack)
        {
            pos = position;
            life = 0;
            maxLife = mLife;
            speed = newSpeed;
            attack = newAttack;
            direction = 1;
        }
        public Bullet(Vector2 position, Vector2 newSpeed, int mLife, int newAttack, int dir)
        {
            pos = position;
            life = 0;
            maxLife = mLife;
            speed = newSpeed;
            attack = newAttack;
            direction = dir;
        }

        public void Update(GameTime gametime)
        {

            // With 16 ms frames and maxLife 500, isDone is set on the 32nd update (512). Update
            // still moves the bullet after that.
            life = life + gametime.ElapsedGameTime.Milliseconds;
            if (life >= maxLife)
            {
                isDone = true;
            }

            // Speed is added once per call and is not scaled by elapsed time.
            pos += speed;
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            // Built from the world position and the texture size, before the camera shift, so the
            // rectangle stays in world space.
            collision = new Rectangle((int)pos.X, (int)pos.Y, tex.Width, tex.Height);

            SpriteEffects effects = SpriteEffects.None;
            if (direction > 0)
            {
                effects = SpriteEffects.FlipHorizontally;
            }
            else if (direction < 0)
            {
                effects = SpriteEffects.None;
            }

            // Subtracting camera.pos turns world coordinates into screen coordinates.
            batch.Draw(tex, pos - camera.pos, new Rectangle(0, 0, tex.Width, tex.Height), Color.White, 0, Vector2.Zero, 1f, effects, 0);
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex, Color color)
        {
            collision = new Rectangle((int)pos.X, (int)pos.Y, tex.Width, tex.Height);

            SpriteEffects effects = SpriteEffects.None;
            if (direction > 0)
            {
                effects = SpriteEffects.FlipHorizontally;
            }
            else if (direction < 0)
            {
                effects = SpriteEffects.None;
            }

            batch.Draw(tex, pos - camera.pos, new Rectangle(0, 0, tex.Width, tex.Height), color, 0, Vector2.Zero, 1f, effects, 0);
        }
    }
}
