using TEA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCrossII;

namespace Intelligence
{
    /// <summary>
    /// How a tile reacts to the player, the enemies and bullets. Empty is what the enemies read
    /// for "nothing there", the same as a Passable '.' tile.
    /// </summary>
    public enum TileCollision
    {
        Passable = 0,
        Empty = Passable,
        Impassable,
        Platform,
        TillEnemiesGone,
        FadedIn,
        FadedOut,
        Hidden,
        Illusion,
        Temp,
        TempOut,
        Destruct,
        Destructed
    }

    /// <summary>
    /// Stores the appearance and collision behavior of a tile.
    /// </summary>
    public struct Tile
    {
        public Texture2D Texture;
        public Texture2D Glow;
        public TileCollision Collision;
        public Rectangle collisionBox;

        public const int Width = 64;
        public const int Height = 64;
        /// <summary>
        /// Starting value for timer and maxTimer on every constructed tile.
        /// </summary>
        public const int maxTime = 4000;

        /// <summary>
        /// Tile width and height in pixels.
        /// </summary>
        public static readonly Vector2 Size = new Vector2(Width, Height);

        public int timer;
        public int maxTimer;

        public Tile(Texture2D texture, Texture2D glowTex, TileCollision collision)
        {
            timer = maxTime;
            maxTimer = maxTime;
            // Empty until set by the code that places the tile.
            collisionBox = Rectangle.Empty;
            Texture = texture;
            Collision = collision;
            Glow = glowTex;
        }
    }
}
