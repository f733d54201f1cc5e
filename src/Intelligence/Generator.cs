/*
 * Pairs a Point with an on/off flag. The parameterless constructor leaves the point at (0, 0) and
 * isOn false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Intelligence
{
    public class Generator
    {
        public Point point;
        public bool isOn;

        public Generator()
        {
        }

        public Generator(Point p)
        {
            point = p;
        }
    }
}
