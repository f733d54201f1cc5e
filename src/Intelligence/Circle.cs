/*
 * Circle used for overlap tests against rectangles.
 */
using Microsoft.Xna.Framework;

namespace Intelligence
{
    struct Circle
    {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 position, float radius)
        {
            Center = position;
            Radius = radius;
        }

        public bool Intersects(Rectangle rectangle)
        {
            // Clamping the centre into the rectangle gives its nearest point; squared distances
            // avoid a square root, and touching at exactly the radius is not a hit.
            Vector2 v = new Vector2(MathHelper.Clamp(Center.X, rectangle.Left, rectangle.Right),
                                    MathHelper.Clamp(Center.Y, rectangle.Top, rectangle.Bottom));
            Vector2 direction = Center - v;
            float distanceSquared = direction.LengthSquared();

            // Zero distance means the centre is inside the rectangle, which is a hit too.
            return (distanceSquared < Radius * Radius);
        }
    }
}
