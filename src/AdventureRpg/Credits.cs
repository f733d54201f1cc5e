/*
 * Scrolls lines of text read from a text file up over a full-screen background. The file
 * constructor loads each line of Data/Credits/<filename>.txt and arms a one-second timer. Update
 * is called once per frame: it counts that timer down, moves the text up half a pixel and sets
 * isDone when the player skips or the text has passed the top. Draw places line i at y = 600 + 32i
 * + pos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using TEA;
using SpaceAdventure;

namespace AdventureRpg
{
    public class Credits
    {
        public string name;
        public Texture2D tex;
        public string texPath;
        public List<string> lines;
        public float pos;
        public bool isDone;

        public int timer;
        public string oldMusic;

        public Credits()
        {
            lines = new List<string>();
        }

        public Credits(string filename, string path)
        {
            name = filename;
            texPath = path;
            // Skipping is locked for 1000 ms. The parameterless constructor leaves timer at 0, so
            // skipping works at once there.
            timer = 1000;

            lines = new List<string>();
            StreamReader sr = new StreamReader("Data/Credits/" + filename + ".txt");

            while (!sr.EndOfStream)
            {
                lines.Add(sr.ReadLine());
            }

            sr.Close();
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState keyState = Keyboard.GetState();
            GamePadState padState = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0) { timer = 0; }

            if (timer == 0)
            {
                if (keyState.IsKeyDown(Keys.Back) || padState.IsButtonDown(Buttons.B))
                {
                    isDone = true;
                }
            }

            // A fixed step per call, not scaled by elapsed time.
            pos -= 0.5f;

            // With 10 lines the limit is -920, which is passed on the 1841st update. At that pos
            // the last line sits at y = -32, fully above the top edge.
            if (pos < -1 * ((32 * lines.Count) + 600))
            {
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Font font, Cursor cursor, SpaceAdventure.System system)
        {
            batch.Draw(tex, new Rectangle(0, 0, 800, 600), Color.White);
            for (int i = 0; i < lines.Count; i++)
            {
                font.Draw(batch, font.large, lines[i], new Vector2(64, 600 + (32 * i) + pos), Color.White);
            }

            batch.Draw(system.buttons["B"], new Rectangle(672, 472, 48, 48), Color.White);
        }
    }
}
