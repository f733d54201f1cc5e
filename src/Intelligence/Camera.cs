/*
 * Keeps a followed world point at a fixed screen spot by setting pos to that point minus offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCrossII;

namespace Intelligence
{
    public class Camera
    {
        public Vector2 pos;

        public Vector2 offset;

        public Camera()
        {
            offset = new Vector2(400, 400);
        }
        public void Update(Vector2 newPos)
        {
            // Example: following (1000, 700) gives pos (600, 300), so that point draws at (400,
            // 400).
            pos = newPos - offset;
        }
    }
}
