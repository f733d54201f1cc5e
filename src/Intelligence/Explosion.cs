/*
 * Moves one particle in a straight line by a fixed step each update and marks it finished once its
 * accumulated age in milliseconds reaches maxLife. Draw subtracts the camera position to get
 * screen coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Intelligence
{
    public class Explosion
    {
        public int life;
        public int maxLife;
        public Vector2 pos;
        public Vector2 speed;
        public bool isDone;

        public Explosion(Vector2 position, Vector2 vel)
        {
            pos = position;
            speed = vel;
            // The default lifetime is 300 ms. A lifetime of 0 finishes on the first update.
            maxLife = 300;
        }

        public Explosion(Vector2 position, Vector2 vel, int lifetime)
        {
            pos = position;
            speed = vel;
            maxLife = lifetime;
        }

        public void Update(GameTime gametime)
        {
            life += gametime.ElapsedGameTime.Milliseconds;

            // The step below still applies on the update that sets isDone.
            if (life >= maxLife) { isDone = true; }
            pos += speed;
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            batch.Draw(tex, pos - camera.pos, Color.White);
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex, Color color)
        {
            batch.Draw(tex, pos - camera.pos, color);
        }
    }
}
