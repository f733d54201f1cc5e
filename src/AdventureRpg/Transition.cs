/*
 * Runs a one-shot full-screen transition over an 800×600 screen. The constructor picks a mode from
 * an integer code and seeds its state, Update advances it by tranSpeed per call until isDone is
 * set, and Draw renders the current state. The fade modes tint one full-screen texture with a
 * changing alpha. The dissolve modes split the screen into a 100×75 grid of 8×8 cells, each with
 * its own countdown in fades, and draw only the cells still above a threshold. screenTex must be
 * assigned before Draw, because the constructor records only content paths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AdventureRpg
{
    public class Transition
    {
        public enum TranType {FadeIn, FadeOut, WipeRight, WipeLeft, Dissolve, PicDissolve}

        public Texture2D screen;

        public Texture2D screenTex;
        public Texture2D fadeTex;

        public string screenTexPath;
        public string fadeTexPath;

        /// <summary>
        /// Per-cell countdown for the dissolve modes, one byte for each 8×8 cell of the screen (800
        /// / 8 = 100 columns, 600 / 8 = 75 rows).
        /// </summary>
        public byte[,] fades;

        public Color color;
        public Color currentColor;
        /// <summary>
        /// Per-cell thresholds for PicDissolve: Draw reads only the red channel, and a cell stays
        /// drawn while its countdown is above that value. The constructor leaves it null, so it
        /// must be set before a PicDissolve Draw.
        /// </summary>
        public Color[,] tranColors;

        /// <summary>
        /// Progress counter: it rises toward maxTran for FadeOut and falls toward 0 for the other
        /// modes, and reaching the end sets isDone.
        /// </summary>
        public int screenAlpha;

        public string sound;

        public int tranSpeed;

        /// <summary>
        /// End value used only by FadeOut; only code 0 sets it, to 255.
        /// </summary>
        public int maxTran;

        public bool isDone;

        public TranType tranType;

        /// <summary>
        /// tran selects the mode: 0 is FadeOut, 1 FadeIn, 2 Dissolve and 3 PicDissolve. Any other
        /// value leaves tranType at its default, FadeIn, with screenAlpha 0. rand is used only for
        /// Dissolve.
        /// </summary>
        public Transition(int tran, Color col, int speed, Random rand)
        {
            fades = new byte[100, 75];

            tranSpeed = speed;

            if (tran == 0)
            {
                tranType = TranType.FadeOut;
                screenAlpha = 0;
                color = col;

                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
                
                maxTran = 255;
            }
            if (tran == 1)
            {
                tranType = TranType.FadeIn;
                // Starts at 254, so with speed 10 the fade reaches 4 after 25 updates and clamps
                // to 0 with isDone on the 26th.
                screenAlpha = 254;
                color = col;

                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";

            }
            if (tran == 2)
            {
                tranType = TranType.Dissolve;
                // Dissolve lasts until this value reaches 0. With speed 5 that takes 31 updates,
                // the same count after which the slowest cell (254) falls to 99 and stops drawing.
                screenAlpha = 155;
                color = col;
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
                
                for (int i = 0; i < 100; i++)
                {
                    for (int j = 0; j < 75; j++)
                    {
                        // Start values range from 155 to 254, so cells drop below Draw's cutoff of
                        // 100 at different times and the screen breaks up unevenly.
                        fades[i, j] = (byte)(254 - rand.Next(100));
                    }
                }
                
                // Opaque copy of the chosen color; the dissolve modes hide cells by not drawing
                // them rather than by lowering alpha.
                currentColor = new Color(color.R, color.G, color.B);
            }
            if (tran == 3)
            {
                tranType = TranType.PicDissolve;
                screenAlpha = 255;
                color = col;
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";

                for (int i = 0; i < 100; i++)
                {
                    for (int j = 0; j < 75; j++)
                    {
                        // Every cell starts equal, so the order in which cells vanish comes only
                        // from tranColors.
                        fades[i, j] = 254;
                    }
                }
                currentColor = new Color(color.R, color.G, color.B);
            }


            isDone = false;
        }

        public void Update()
        {
                    if (tranType == TranType.FadeOut)
                    {
                        // The color takes the alpha from before this step, so what Draw shows
                        // trails screenAlpha by one update.
                        currentColor = new Color(color.R, color.G, color.B, (byte)screenAlpha);
                        screenAlpha += tranSpeed;

                        if (screenAlpha >= maxTran)
                        {
                            screenAlpha = maxTran;
                            isDone = true;
                        }
                    }
                    if (tranType == TranType.FadeIn)
                    {
                        currentColor = new Color(color.R, color.G, color.B, (byte)screenAlpha);
                        screenAlpha -= tranSpeed;
                        if (screenAlpha <= 0)
                        {
                            screenAlpha = 0;
                            isDone = true;
                        }
                    }
                    if (tranType == TranType.Dissolve || tranType == TranType.PicDissolve)
                    {
                        
                        for (int x = 0; x < 100; x++)
                        {
                            for (int y = 0; y < 75; y++)
                            {
                                // Clamps at 0 instead of subtracting past it: a byte would wrap to
                                // a large value and the cell would be drawn again.
                                if (fades[x, y] >= tranSpeed)
                                {
                                    fades[x, y] = (byte)(fades[x, y] - tranSpeed);
                                }
                                else
                                {
                                    fades[x, y] = 0;
                                }
                            }
                        }
                        // Here screenAlpha serves only as the duration counter; Draw does not read
                        // it for the dissolve modes.
                        screenAlpha -= tranSpeed;
                        if (screenAlpha <= 0)
                        {
                            screenAlpha = 0;
                            isDone = true;
                        }
                    }
        }
        public void Draw(SpriteBatch batch)
        {
            if (screen != null)
            {
                // The underlying screen image is drawn untinted beneath the effect whenever one is
                // set.
                batch.Draw(screen, new Rectangle(0, 0, 800, 600), Color.White);
            }
            if (tranType == TranType.FadeIn || tranType == TranType.FadeOut)
            {
                batch.Draw(screenTex, new Rectangle(0, 0, 800, 600), currentColor);
            }
            if (tranType == TranType.Dissolve)
            {
                for (int x = 0; x < 100; x++)
                {
                    for (int y = 0; y < 75; y++)
                    {
                        // A cell covers its 8×8 square while its countdown is above 100.
                        if (fades[x, y] > 100)
                        {
                            batch.Draw(screenTex, new Rectangle(8 * x, 8 * y, 8, 8), currentColor);
                        }
                    }
                }
            }
            if (tranType == TranType.PicDissolve)
            {
                for (int x = 0; x < 100; x++)
                {
                    for (int y = 0; y < 75; y++)
                    {
                        // Example with speed 10: a cell with threshold red 200 goes 254, 244 … 204
                        // and stops drawing on the 6th update (194). A threshold of 0 keeps the
                        // cell until its countdown reaches 0.
                        if (fades[x, y] > tranColors[x, y].R)
                        {
                            batch.Draw(screenTex, new Rectangle(8 * x, 8 * y, 8, 8), currentColor);
                        }
                    }
                }
            }
        }
    }
}
