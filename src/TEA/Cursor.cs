/*
 * Extends Sprite with paths and textures for a cursor image, a bar and a crosshair. The
 * constructor stores only the paths, so the textures must be assigned before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Cursor : Sprite
    {
        public string tex_path;
        public Texture2D tex;

        public string crosshairPath;
        public Texture2D crosshair;

        public string barPath;
        public Texture2D bar;

        public void Draw(SpriteBatch batch, int width, int height, Vector2 pos)
        {
            // Stretches tex to width by height at pos, tinted with alpha 100.
            batch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, width, height), new Color(255, 255, 255, 100));
        }

        public Cursor(string path, string beamPath, string crossPath)
        {
            tex_path = path;
            barPath = beamPath;
            crosshairPath = crossPath;
        }
    }
}
