/*
 * A Generator whose only addition is a constructor that sets the inherited point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;

namespace Intelligence
{
    public class Terminal : Generator
    {
        public Terminal()
        {
        }

        public Terminal(Point p)
        {
            point = p;
        }
    }
}
