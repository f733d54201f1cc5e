/*
 * Plays a paged slideshow loaded from a text file, where each page is an image path plus three
 * caption lines. Update types out the captions one character every 50 ms, line by line with a
 * click sound. A Space or A press either jumps the page to nearly fully shown or moves to the next
 * page, and timer debounces those presses. Draw shows the page image twice, dimmed full screen and
 * framed, with the captions typed so far. textures must hold one texture per entry of texturePaths
 * before Draw, because the constructor loads only paths.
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
using StarCrossII;
using TEA;
using System.IO;

namespace Intelligence
{
    public class StoryBoard
    {
        public List<Texture2D> textures;
        public List<string> texturePaths;
        public List<string> text_1;
        public List<string> text_2;
        public List<string> text_3;

        /// <summary>
        /// Characters shown so far on each caption line of the current page.
        /// </summary>
        public int progress_1;
        public int progress_2;
        public int progress_3;

        public string oldMusic;

        /// <summary>
        /// Current page index. It equals texturePaths.Count once isDone is set, so the lists must
        /// not be indexed after that.
        /// </summary>
        public int phase;

        /// <summary>
        /// Input cool-down in ms; presses count only once it reaches 0.
        /// </summary>
        public int timer;
        /// <summary>
        /// Countdown in ms to the next typed character.
        /// </summary>
        public int displayTimer;

        public bool isDone;

        public StoryBoard()
        {
        }
        public StoryBoard(string filename)
        {
            textures = new List<Texture2D>();
            texturePaths = new List<string>();
            text_1 = new List<string>();
            text_2 = new List<string>();
            text_3 = new List<string>();

            // The file holds groups of four lines, an image path followed by three captions,
            // repeated until end of file.
            StreamReader load = new StreamReader("Data/StoryBoards/" + filename + ".txt");
            while (!load.EndOfStream)
            {
                texturePaths.Add(load.ReadLine());
                // ReadLine returns null past the end, so a final group that is cut short gets
                // empty captions.
                text_1.Add(load.ReadLine() ?? "");
                text_2.Add(load.ReadLine() ?? "");
                text_3.Add(load.ReadLine());
                // A short final page gets empty captions where its lines are missing.
                if (text_3[text_3.Count - 1] == null)
                {
                    text_3[text_3.Count - 1] = "";
                }
            }

            load.Close();

            // The first press is accepted only after 700 ms.
            timer = 700;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound)
        {
            // Both timers count down by elapsed ms and clamp at 0, and the checks below compare
            // against that 0.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
            {
                timer = 0;
            }
            displayTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (displayTimer < 0)
            {
                displayTimer = 0;
            }

            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);

            if (isDone == false)
            {
                if (displayTimer == 0)
                {
                    if (progress_1 < text_1[phase].Length)
                    {
                        progress_1++;
                        sound.PlaySfx("click");
                    }
                    else if (progress_2 < text_2[phase].Length)
                    {
                        progress_2++;
                        sound.PlaySfx("click");
                    }
                    else if (progress_3 < text_3[phase].Length)
                    {
                        progress_3++;
                        sound.PlaySfx("click");
                    }
                    displayTimer = 50;
                }

                if ((timer == 0 && keyboard.IsKeyDown(Keys.Space)) ||
                    (timer == 0 && gamepad.Buttons.A == ButtonState.Pressed))
                {
                    if (timer == 0)
                    {
                        // Comparing with Length − 1 lets a press advance while the last character
                        // of each line is still untyped. An empty caption gives −1, which any
                        // progress meets.
                        if (progress_1 >= text_1[phase].Length - 1 &&
                            progress_2 >= text_2[phase].Length - 1 &&
                            progress_3 >= text_3[phase].Length - 1)
                        {
                            phase++;
                            progress_1 = 0;
                            progress_2 = 0;
                            progress_3 = 0;
                            timer = 300;
                            // Past the last page the storyboard finishes, and isDone keeps Update
                            // and Draw from indexing with the out-of-range phase.
                            if (phase >= texturePaths.Count)
                            {
                                isDone = true;
                                progress_1 = 0;
                                progress_2 = 0;
                                progress_3 = 0;
                            }
                        }
                        else
                        {
                            timer = 300;
                            // The skip shows all but the last character, and typing then finishes
                            // each line in one tick. For an empty caption this sets −1, which the
                            // next tick brings back to 0; Draw never takes a Substring of an empty
                            // caption.
                            progress_1 = text_1[phase].Length-1;
                            progress_2 = text_2[phase].Length-1;
                            progress_3 = text_3[phase].Length-1;
                        }
                    }
                }
            }
       }

       public void Draw(SpriteBatch batch, SpaceAdventure.Font font)
       {
           if (isDone == false)
           {
               // A dimmed full-screen copy serves as backdrop, and the same image is then drawn at
               // full brightness in a 544×280 frame.
               batch.Draw(textures[phase], new Rectangle(0, 0, 800, 600), new Color(40, 40, 40));
               batch.Draw(textures[phase], new Rectangle(128, 160, 544, 280), Color.White);

               // Captions sit 32 pixels apart below the frame.
               if (text_1[phase].Length > 0)
               {
                   font.Draw(batch, font.large, text_1[phase].Substring(0, progress_1), new Vector2(128, 440));
               }
               if (text_2[phase].Length > 0)
               {
                   font.Draw(batch, font.large, text_2[phase].Substring(0, progress_2), new Vector2(128, 472));
               }
               if (text_3[phase].Length > 0)
               {
                   font.Draw(batch, font.large, text_3[phase].Substring(0, progress_3), new Vector2(128, 504));
               }
           }
       }
    }
}
