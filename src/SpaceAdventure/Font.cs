/*
 * Draws text with a drop shadow. Each method first draws the string in black at alpha 150, shifted
 * 2 px right and down, then draws it at the requested position on top. The order matters: a
 * SpriteBatch with default sorting draws in call order, so the text covers its shadow. The methods
 * differ in how the position is passed and in the text color. The Draw family uses the color
 * field, DrawGray uses a fixed gray of 150, 150, 150, and DrawColor uses its color argument.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceAdventure
{
    public class Font
    {
        /// <summary>
        /// Four SpriteFonts that the caller chooses among for the font argument. None of them is
        /// loaded here.
        /// </summary>
        public SpriteFont small;
        public SpriteFont medium;
        public SpriteFont large;
        public SpriteFont xLarge;
        /// <summary>
        /// The text color for every Draw overload. With the parameterless constructor it stays
        /// default(Color), which is transparent black, so Draw shows only the shadow until the
        /// color is set.
        /// </summary>
        public Color color;

        public Font()
        {
        }

        public Font(Color newColor)
        {
            color = newColor;
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos)
        {
            // Alpha 150 of 255 makes the shadow partly transparent.
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever, int cutoff)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }

        /// <summary>
        /// x and y are integer pixel coordinates converted to a Vector2.
        /// </summary>
        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y, string input, Color whatever)
        {
            batch.DrawString(font, input, new Vector2(x, y) + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, new Vector2(x, y), color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y, string input)
        {
            batch.DrawString(font, input, new Vector2(x, y) + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, new Vector2(x, y), color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, int cutoff)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, int cutoff)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150, 150, 150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150, 150, 150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever, int cutoff)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150, 150, 150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150, 150, 150));
        }

        /// <summary>
        /// The only method whose text color comes from an argument.
        /// </summary>
        public void DrawColor(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color textColor)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, textColor);
        }
    }
}
