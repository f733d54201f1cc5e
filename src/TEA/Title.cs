using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Intelligence;

namespace TEA
{
    /// <summary>
    /// Title screen: the main list (New Game, Load Game, Exit, Credits) and the five save slots.
    /// Main acts on Enter/A itself for New Game, Exit, Credits and the chosen slot, and only while
    /// timer is zero; this class moves the cursor and opens and closes the slot list.
    /// </summary>
    public class Title
    {
        public enum TitleState
        {
            Main = 0,
            Load
        };

        public TitleState titlestate;

        // The row is pos.Y: 0 to 3 on the main list, 0 to 4 on the slot list.
        public Vector2 pos;

        // Cooldown in milliseconds; input is read only while it is zero.
        public int timer;

        // Set after opening the slot list, and by Main after a slot is chosen, so a held Enter/A
        // does not act again at once.
        public int clickDelay = 300;

        public string sound_cursor = "cursor";
        public string sound_yes = "decision";
        public string sound_no = "cancel";

        private static readonly string[] rows = { "New Game", "Load Game", "Exit", "Credits" };

        public Title()
        {
            titlestate = TitleState.Main;
            pos = Vector2.Zero;
        }

        /// <summary>
        /// Main calls this before its own Enter/A check, which runs only while timer is zero. So
        /// Enter on rows 0, 2 and 3 leaves timer at zero for Main to act on, and opening the slot
        /// list sets it, so the same press does not also load a slot.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Player player, Sound sound, SpaceAdventure.System system, GraphicsDevice device, StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            KeyboardState current_keys = Keyboard.GetState();
            GamePadState current_buttons = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if ( timer <= 0 )
                timer = 0;

            // Main can switch back to the main list while a slot below row 3 is chosen, for
            // example when the storage device is removed.
            if ( titlestate == TitleState.Main && pos.Y > 3 )
                pos.Y = 3;

            if ( timer != 0 )
                return;

            #region Cursor
            if ( current_keys.IsKeyDown( Keys.Down ) || current_buttons.DPad.Down == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y < -0.5f )
            {
                sound.PlaySfx( sound_cursor );
                pos.Y += 1;
                timer = 150;

                if ( titlestate == TitleState.Main && pos.Y > 3 )
                    pos.Y = 3;
                if ( titlestate == TitleState.Load && pos.Y > 4 )
                    pos.Y = 4;
            }
            else if ( current_keys.IsKeyDown( Keys.Up ) || current_buttons.DPad.Up == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y > 0.5f )
            {
                sound.PlaySfx( sound_cursor );
                pos.Y -= 1;
                timer = 150;

                if ( pos.Y < 0 )
                    pos.Y = 0;
            }
            #endregion

            // A move this frame holds the selection, so Main does not act on a row the player was
            // leaving.
            if ( timer != 0 )
                return;

            #region Selection
            if ( current_keys.IsKeyDown( Keys.Enter ) || current_buttons.Buttons.A == ButtonState.Pressed )
            {
                if ( titlestate == TitleState.Main && pos.Y == 1 )
                {
                    try
                    {
                        system.LoadSaveFiles( ref container, deviceManager );
                        titlestate = TitleState.Load;
                        pos.Y = 0;
                        sound.PlaySfx( sound_yes );
                    }
                    catch
                    {
                        // Without a storage device the slots cannot be read, so the title stays
                        // on the main list.
                        sound.PlaySfx( sound_no );
                    }
                    timer = clickDelay;
                }
                else
                {
                    // Main acts on this press in the same frame and sets the timer afterwards
                    // where it needs one.
                    sound.PlaySfx( sound_yes );
                }
            }
            else if ( current_keys.IsKeyDown( Keys.Back ) || current_buttons.Buttons.B == ButtonState.Pressed )
            {
                if ( titlestate == TitleState.Load )
                {
                    sound.PlaySfx( sound_no );
                    titlestate = TitleState.Main;
                    pos.Y = 1;
                    timer = clickDelay;
                }
            }
            #endregion
        }

        public void Draw(SpriteBatch batch, SpaceAdventure.Font font, Cursor cursor, Window window, SpaceAdventure.System system)
        {
            batch.Draw( system.titleTex, new Rectangle( 0, 0, 800, 600 ), Color.White );

            #region Main
            if ( titlestate == TitleState.Main )
            {
                // Rows are 40 px apart, starting at y 336; the cursor bar starts 4 px above each
                // row, so the text sits inside it.
                for ( int i = 0; i < rows.Length; i++ )
                {
                    font.Draw( batch, font.large, rows[i], new Vector2( 320, 336 + 40 * i ) );
                }
                cursor.Draw( batch, 176, 32, new Vector2( 312, 332 + 40 * pos.Y ) );
            }
            #endregion

            #region Load
            if ( titlestate == TitleState.Load )
            {
                batch.Draw( window.menuTex, Vector2.Zero, Color.White );
                // The same layout as the menu's save screen: slots 96 px apart, and a slot counts
                // as used only when hoursSaved is non-zero.
                for ( int i = 0; i <= 4; i++ )
                {
                    if ( system.saveFiles[i].hoursSaved != 0 )
                    {
                        font.Draw( batch, font.large, "--" + system.saveFiles[i].levelName + "--", new Vector2( 64, 64 + 96 * i ) );
                        font.Draw( batch, font.large, 448, 64 + 96 * i, ( system.saveFiles[i].hoursSaved / 3600000 ) + ":" + ( system.saveFiles[i].minutesSaved / 60000 ) +
                                ":" + ( system.saveFiles[i].secondsSaved / 1000 ) );
                    }
                    else
                    {
                        font.Draw( batch, font.large, "--Empty File--", new Vector2( 64, 64 + 96 * i ) );
                        font.Draw( batch, font.large, 448, 64 + 96 * i, "00:00:00" );
                    }
                }
                cursor.Draw( batch, 400, 64, new Vector2( 56, 64 + 96 * pos.Y ) );
            }
            #endregion
        }
    }
}
