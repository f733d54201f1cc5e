/*
 * Floating text popup that rises from where it is spawned and fades out near the end of its life.
 * A constructor fixes the text, colour, drift per update and lifetime. The owner calls Update each
 * frame, compares lifetime with maxLifeTime to decide when to drop it, and calls one of the draw
 * methods, which put an optional 64-pixel icon to the left of the text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Counter
    {
        public string value;
        public Color valColor;
        public Vector2 pos;
        public int timer;
        public int lifetime;
        public int maxLifeTime;
        public Texture2D tex;
        public Vector2 speed;

        /// <summary>
        /// Numeric popups live 1000 ms and both string constructors use 3000 ms; all start 32
        /// pixels above the given position.
        /// </summary>
        public Counter(int val, Vector2 position, Color color)
        {
            valColor = color;
            this.lifetime = 0;
            this.value = "" + val;
            pos = position + new Vector2(0, -32);
            maxLifeTime = 1000;
            speed = new Vector2(0, -1);
        }

        public Counter(string val, Vector2 position, Color color)
        {
            valColor = color;
            this.lifetime = 0;
            this.value = "" + val;
            pos = position + new Vector2(0, -32);
            maxLifeTime = 3000;
            speed = new Vector2(0, -1);
        }

        public Counter(string val, Vector2 position, Color color, Vector2 spd)
        {
            valColor = color;
            this.lifetime = 0;
            this.value = "" + val;
            pos = position + new Vector2(0, -32);
            maxLifeTime = 3000;
            speed = spd;
        }

        public void Update(GameTime gametime)
        {
            timer += gametime.ElapsedGameTime.Milliseconds;
            lifetime = timer;
            // Speed is added once per call, not scaled by elapsed time, so the default (0, -1)
            // rises one pixel per update.
            pos += speed;
            // Alpha tracks the remaining time only in the last 255 ms: with maxLifeTime 3000 and
            // lifetime 2900 it becomes 100.
            if (maxLifeTime - lifetime <= 255)
            {
                valColor.A = (byte)(maxLifeTime - lifetime);
            }
        }

        public void DrawLarge(SpriteBatch batch, SpaceAdventure.Font font, Color color)
        {
            if (tex != null)
            {
                // The icon spans x from pos.X - 80 to pos.X - 16, leaving a 16-pixel gap before
                // the text, and fades with it.
                batch.Draw(tex, new Rectangle((int)pos.X - 64 - 16, (int)pos.Y - 16, 64, 64), new Color(255, 255, 255, (int)valColor.A));
            }
            font.DrawColor(batch, font.large, "" + value, new Vector2((int)pos.X, (int)pos.Y), new Color(color.R, color.G, color.B, (int)valColor.A));
        }
        
        public void DrawXLarge(SpriteBatch batch, SpaceAdventure.Font font, Color color)
        {
            if (tex != null)
            {
                batch.Draw(tex, new Rectangle((int)pos.X - 64 - 16, (int)pos.Y - 16, 64, 64), new Color(255, 255, 255, (int)valColor.A));
            }
            font.DrawColor(batch, font.xLarge, "" + value, new Vector2((int)pos.X, (int)pos.Y), new Color(color.R, color.G, color.B, (int)valColor.A));
        }
    }
}
