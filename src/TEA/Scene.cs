/*
 * Plays a scripted cutscene made of phases read from a text file under Data/Scenes. The
 * constructor fills parallel per-phase lists, all indexed by phase. Update runs each frame while
 * on is set: it reveals dialogue one character per 50 ms tick, and it advances phases on a button
 * press, or, for move phases, once done_moving is set. When the scene finishes, Update clears on
 * and sets end, and choice is left for whoever reads it. Draw renders the current phase's box,
 * portrait and revealed text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using SpaceAdventure;

namespace TEA
{
    public class Scene
    {
        /// <summary>
        /// on means Update still drives the scene; end is set at the same moment on is cleared, by
        /// each of the four finishing paths below.
        /// </summary>
        public bool on, end;
        /// <summary>
        /// instant 1 makes the scene end on its first update; event_handle_switch indexes
        /// event_handles, and the scene ends whenever that entry is 1.
        /// </summary>
        public int instant, event_handle_switch;

        public string handle;

        /// <summary>
        /// These five lists are parallel, so index phase must be valid in all of them; the
        /// constructor always adds to each together.
        /// </summary>
        public List<Vector2> pos = new List<Vector2>();
        public List<string> header = new List<string>();
        public List<string> text_1 = new List<string>();
        public List<string> text_2 = new List<string>();
        public List<string> text_3 = new List<string>();

        /// <summary>
        /// Update only reads and clears this flag; a move phase stalls until it is set elsewhere.
        /// </summary>
        public bool done_moving;

        public int choice;

        /// <summary>
        /// Counts of characters of each text line currently revealed; Draw uses progress_1 and
        /// progress_2 as Substring lengths, so they must stay within 0 and the line length.
        /// </summary>
        public int progress_1, progress_2, progress_3;
        /// <summary>
        /// timer is the input cooldown in milliseconds, and displayTimer the typewriter tick; both
        /// count down and clamp at zero.
        /// </summary>
        public int phase, timer, displayTimer;

        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles, Sound sound)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds; if (timer < 0) { timer = 0; }
            displayTimer -= gametime.ElapsedGameTime.Milliseconds; if (displayTimer < 0) { displayTimer = 0; }
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);

            if (on)
            {
                if (instant == 0)
                {
                    // Phases whose header is one of these three move commands show no text and
                    // wait on done_moving instead.
                    if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera")
                    {
                        if (displayTimer == 0)
                        {
                            // text_2 starts revealing only once text_1 is complete. For a
                            // 5-character text_1 that takes five ticks, about 250 ms, plus one
                            // click per character.
                            if (progress_1 < text_1[phase].Length)
                            { progress_1++; sound.PlaySfx("click"); }
                            else if (progress_2 < text_2[phase].Length)
                            { progress_2++; sound.PlaySfx("click"); }
                            
                            displayTimer = 50;
                        }

                        if (timer == 0 && keyboard.IsKeyDown(Keys.Space) || 
                            timer == 0 && gamepad.Buttons.A == ButtonState.Pressed ||
                            timer == 0 && gamepad.Buttons.B == ButtonState.Pressed ||
                            timer == 0 && gamepad.Buttons.Y == ButtonState.Pressed ||
                            timer == 0 && gamepad.Buttons.X == ButtonState.Pressed)
                        {
                            
                            // A line counts as done one character short of its end, so a press
                            // while the last character is pending still advances rather than
                            // skipping.
                            if (progress_1 >= text_1[phase].Length - 1 && progress_2 >= text_2[phase].Length - 1)
                            {
                                timer = 300;
                                phase++;
                                // Stepping past the last phase ends the scene and rewinds phase to
                                // 0 so Draw's indexing stays valid.
                                if (phase == header.Count)
                                {
                                    phase = 0;
                                    on = false;
                                    end = true;

                                    // Later checks override earlier ones, so with several buttons
                                    // held B wins; a Space press alone leaves choice at its
                                    // previous value.
                                    if (gamepad.Buttons.A == ButtonState.Pressed) { choice = 0; }
                                    if (gamepad.Buttons.X == ButtonState.Pressed) { choice = 1; }
                                    if (gamepad.Buttons.Y == ButtonState.Pressed) { choice = 2; }
                                    if (gamepad.Buttons.B == ButtonState.Pressed) { choice = 3; }

                                    Intelligence.Main.menuDelay = 500;
                                }

                                progress_1 = 0;
                                progress_2 = 0;
                                progress_3 = 0;
                            }
                            else
                            {
                                timer = 300;
                                // Skips the typewriter to one short of each line's end; the next
                                // tick then reveals the final character.
                                progress_1 = text_1[phase].Length - 1;
                                progress_2 = text_2[phase].Length - 1;
                                progress_3 = text_3[phase].Length - 1;
                            }
                        }
                    }
                    else
                    {
                        // Move phases advance with the same 300 ms cooldown, but end without
                        // setting choice or menuDelay.
                        if (done_moving)
                        {
                            timer = 300;
                            phase++;
                            if (phase == header.Count)
                            {
                                phase = 0;
                                on = false;
                                end = true;
                            }

                            done_moving = false;
                        }
                    }
                }

                if (instant == 1)
                {
                    phase = 0;
                    on = false;
                    end = true;
                }

                // Checked on every update even mid-phase, so an outside event can cut the scene
                // short at any point.
                if (event_handles[event_handle_switch] == 1)
                {
                    phase = 0;
                    on = false;
                    end = true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window, SpaceAdventure.System system, string playerName)
        {
            // An empty header hides everything, which is how the one-phase placeholder scenes
            // below draw nothing.
            if (header[phase] != "" && header[phase] != null)
            {
                if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera")
                {
                    batch.Draw(window.messageTex, new Rectangle((int)pos[phase].X, (int)pos[phase].Y, 720, 160), Color.White);

                    // The portrait is keyed by the header text and drawn 320 px tall directly
                    // above the message box.
                    if (window.faceSource.ContainsKey(header[phase]))
                    { batch.Draw(window.faceSource[header[phase]], new Rectangle((int)pos[phase].X + 16, (int)pos[phase].Y - 320, 192, 320), new Rectangle(0, 0, 192, 320), Color.White); }

                    font.Draw(batch, font.large, header[phase].Replace("<player>", playerName), new Vector2(pos[phase].X + 64, pos[phase].Y + 8));
                    if (text_1[phase].Length > 0)
                    { font.Draw(batch, font.large, text_1[phase].Substring(0, progress_1), new Vector2(pos[phase].X + 96, pos[phase].Y + 32)); }
                    if (text_2[phase].Length > 0)
                    { font.Draw(batch, font.large, text_2[phase].Substring(0, progress_2), new Vector2(pos[phase].X + 96, pos[phase].Y + 48)); }
                }

                // The prompt is outside the move check, so it also shows during move phases with a
                // non-empty header.
                batch.Draw(system.buttons["A"], new Rectangle((int)pos[phase].X + 650, (int)pos[phase].Y + 80, 32, 32), Color.White);
            }
        }

        public Scene()
        {
            
        }

        public Scene(string filename)
        {
            if (filename != null)
            {
                handle = filename;
                if (File.Exists("Data/Scenes/" + filename + ".txt"))
                {
                    using StreamReader streamReader = File.OpenText("Data/Scenes/" + filename + ".txt");
                    // The first two lines are instant and the event_handles index; a missing or
                    // non-numeric line makes Parse throw.
                    instant = Int32.Parse(streamReader.ReadLine());
                    event_handle_switch = Int32.Parse(streamReader.ReadLine());

                    // Each phase is six lines: two integers that are parsed but not kept, then the
                    // header and three text lines.
                    while (!streamReader.EndOfStream)
                    {
                        Int32.Parse(streamReader.ReadLine(), CultureInfo.InvariantCulture);
                        Int32.Parse(streamReader.ReadLine(), CultureInfo.InvariantCulture);

                        // Every loaded phase uses the same box position regardless of the two
                        // integers just read.
                        pos.Add(new Vector2(40, 400));

                        header.Add(streamReader.ReadLine() ?? "");
                        text_1.Add(streamReader.ReadLine() ?? "");
                        text_2.Add(streamReader.ReadLine() ?? "");
                        text_3.Add(streamReader.ReadLine());

                        // A file ending early yields null from ReadLine, so the missing lines of
                        // a short last phase are defaulted to empty ones.
                        if (text_3[text_3.Count - 1] == null)
                        { text_3[text_3.Count - 1] = ""; }
                    }
                    streamReader.Close();
                }
                else
                {
                    // A missing file gives a single empty phase that ends on the first update.
                    instant = 1;
                    event_handle_switch = 0;

                    pos.Add(new Vector2(64, 400));

                    header.Add("");
                    text_1.Add("");
                    text_2.Add("");
                    text_3.Add("");
                }

                on = true;
                end = false;
                timer = 300;
            }
            else
            {
                pos.Add(new Vector2(32, 32));

                header.Add("");
                text_1.Add("");
                text_2.Add("");
                text_3.Add("");
                
                instant = 1;
                on = true;
                end = false;
                timer = 300;
            }

            // Whichever branch ran, the scene starts with a 700 ms cooldown before any press is
            // accepted.
            timer = 700;
        }
    }
}
