/*
 * Holds shared Texture2D references in public fields, two single textures plus a string-keyed
 * collection, with no logic of its own.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Window
    {
        public Texture2D messageTex;
        public Texture2D menuTex;

        /// <summary>
        /// Starts empty; Add throws on a duplicate key, while assigning through the indexer
        /// replaces the existing texture.
        /// </summary>
        public Dictionary<string, Texture2D> faceSource = new Dictionary<string, Texture2D>();
    }
}
