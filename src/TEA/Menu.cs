/*
 * Runs an in-game pause menu as a small state machine. Update reads the keyboard and one player's
 * gamepad each frame, moves a cursor per layer, changes current_state, and on the save screens
 * writes level, slot, system and achievement data through the storage container. Draw then renders
 * the screen that current_state names, using the same pos, layer, playerColor and current_state
 * fields, so it shows the cursor Update last clamped. The timer field debounces input: a handled
 * press sets it, and no input is read again until elapsed game time brings it back to zero.
 * UpdateTimer keeps the play-time counters that Draw formats, and LoadSaveFiles rebuilds a list of
 * save-slot objects in place.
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
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Intelligence;
using StarCrossII;

namespace TEA
{
    /// <summary>
    /// Holds menu state across frames; one instance is meant to be updated and drawn each frame
    /// with the same arguments the game keeps elsewhere.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Screens the menu can show. Update only moves between Hub, Status, Achievements, Config,
        /// Exit and the two save states; the other values are only checked when going back with B.
        /// </summary>
        public enum MenuState
        {
            Hub = 0,
            Status,
            Items,
            Equip,
            Techs,
            Magicks,
            Special,
            Party,
            Save,
            EndingSave,
            Config,
            Achievements,
            Exit
        };
        /// <summary>
        /// Index into pos for the cursor being moved: 0 is the top-level cursor, and 1 is the
        /// sub-cursor used once a Config page has been activated.
        /// </summary>
        public int layer;
        /// <summary>
        /// Milliseconds left before input is read again; 150 after a cursor move and 250 after a
        /// selection or back press.
        /// </summary>
        public int timer;
        public int gold;
        public int guildRank;
        /// <summary>
        /// The four play-time counters all hold raw milliseconds, and Draw divides each one by its
        /// own unit when printing.
        /// </summary>
        public int hours_played;
        public int minutes_played;
        public int seconds_played;
        public int milliseconds_played;
        /// <summary>
        /// One cursor per layer; X and Y are whole-number steps stored as floats. Index 2 is only
        /// ever reset to zero here.
        /// </summary>
        public Vector2[] pos = new Vector2[3];
        /// <summary>
        /// Tint chosen on Config page 3; each channel moves in steps of 5 within 0 to 255.
        /// </summary>
        public Color playerColor = Color.White;

        public string tex_path;
        public Texture2D tex;

        public string sound_cursor = "cursor";
        public string sound_yes = "decision";
        public string sound_no = "cancel";

        public bool saveFailed;

        public MenuState current_state;

        /// <summary>
        /// The path names the menu background texture, which is loaded elsewhere into tex. The menu
        /// always opens on Hub.
        /// </summary>
        public Menu(string path)
        {
            tex_path = path;
            current_state = MenuState.Hub;
        }

        /// <summary>
        /// Adds the frame's elapsed milliseconds to all three counters. The seconds counter resets
        /// to 0 once it passes 60000 and the minutes counter once it passes 3600000, so Draw's
        /// divisions by 1000 and 60000 stay below 60. The hours counter is never reset. Example: 30
        /// frames of 16 ms add 480 to each counter.
        /// </summary>
        public void UpdateTimer(GameTime gametime)
        {
            seconds_played += gametime.ElapsedGameTime.Milliseconds;
            if ( seconds_played > 60000 )
               seconds_played = 0;

            minutes_played += gametime.ElapsedGameTime.Milliseconds;
            if ( minutes_played > 3600000 )
               minutes_played = 0;

            hours_played += gametime.ElapsedGameTime.Milliseconds;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Level level, Player player, List<Achievement> achievements, AchievementHandler achievementHandler, LevelHandler levelHandler, StarCross.StorageDeviceManager deviceManager, GraphicsDevice device, ref SpaceAdventure.System system, ref Rectangle screen, ref StorageContainer container, Sound sound)
        {
            // Keyboard and gamepad are read once and shared by every handler below, so several
            // handlers can fire in the same frame, such as a diagonal stick moving both X and Y.
            KeyboardState current_keys = Keyboard.GetState();
            GamePadState current_buttons = GamePad.GetState(pIndex);

            // Clamping at zero lets the equality test below act as the gate for all input this
            // frame.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if ( timer <= 0 )
                timer = 0;

            if ( timer == 0 )
            {
                #region Cursor
                #region Down
                // Down moves the cursor first and then pulls it back to the limit of the current
                // screen: row 5 on Hub, row 2 on the Config colour page, slot 4 on the save
                // screens, and the last achievement on Achievements.
                if ( current_keys.IsKeyDown( Keys.Down ) || current_buttons.DPad.Down == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y < -0.5f )
                {
                    sound.PlaySfx( sound_cursor );

                    pos[layer].Y += 1;

                    timer = 150;

                    if ( current_state == MenuState.Hub && pos[layer].Y > 5 )
                        pos[layer].Y -= 1;

                    if ( current_state == MenuState.Config && pos[0].X == 3 && pos[layer].Y > 2 )
                        pos[layer].Y = 2;

                    if ( current_state == MenuState.Save || current_state == MenuState.EndingSave )
                    {
                        if ( pos[layer].Y > 4 )
                            pos[layer].Y -= 1;
                    }

                    // On Config page 0 after activation, vertical input moves the screen
                    // rectangle's Y, and on page 1 it changes Height. The bound is checked before
                    // the step, so Y can reach 301 and Height 601. pos[1] still moves too; Draw
                    // does not read it on these pages.
                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y <= 300 )
                        screen.Y += 1;

                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height <= 600 )
                        screen.Height += 1;

                    if ( current_state == MenuState.Achievements && pos[layer].Y > achievements.Count - 1 )
                        pos[layer].Y = achievements.Count - 1;
                }
                #endregion

                #region Up
                // Up only needs a floor of 0 for every screen, because rows count down from the
                // top.
                if ( current_keys.IsKeyDown( Keys.Up ) || current_buttons.DPad.Up == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y > 0.5f )
                {
                    sound.PlaySfx( sound_cursor );

                    pos[layer].Y -= 1;

                    timer = 150;

                    if ( pos[layer].Y < 0 )
                        pos[layer].Y = 0;

                    // Mirror of the Down adjustments. The bound is checked before the step, so Y
                    // can go to -1 and Height to 299.
                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y >= 0 )
                        screen.Y -= 1;

                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height >= 300 )
                        screen.Height -= 1;
                }
                #endregion

                #region Right
                // Right moves X. On Hub it is kept at 0, and on Config layer 0 it picks page 0 to
                // 3. Within an activated page it drives the screen X, the Width or a colour
                // channel.
                if ( current_keys.IsKeyDown( Keys.Right ) || current_buttons.DPad.Right == ButtonState.Pressed || current_buttons.ThumbSticks.Left.X > 0.5f )
                {
                    sound.PlaySfx( sound_cursor );

                    pos[layer].X += 1;

                    timer = 150;

                    if ( current_state == MenuState.Hub && pos[layer].X > 0 )
                        pos[layer].X = 0;

                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X <= 400 )
                        screen.X += 1;

                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width <= 800 )
                        screen.Width += 1; 
                                
                    if ( current_state == MenuState.Config && layer == 0 && pos[layer].X > 3 )
                        pos[layer].X = 3;

                    // The colour row comes from the layer-1 Y cursor: 0 is red, 1 green, 2 blue.
                    // Math.Min is applied before the byte cast, so 253 + 5 gives 255 rather than
                    // wrapping.
                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 3 )
                    {
                        if ( pos[layer].Y == 0 )
                        {
                            playerColor.R = (byte)Math.Min( playerColor.R + 5, 255 );
                        }
                        if ( pos[layer].Y == 1 )
                        {
                            playerColor.G = (byte)Math.Min( playerColor.G + 5, 255 );
                        }
                        if ( pos[layer].Y == 2 )
                        {
                            playerColor.B = (byte)Math.Min( playerColor.B + 5, 255 );
                        }
                    }
                }
                #endregion

                #region Left
                // Left clamps X at 0 for every screen. On activated Config pages it undoes what
                // Right does.
                if ( current_keys.IsKeyDown( Keys.Left ) || current_buttons.DPad.Left == ButtonState.Pressed || current_buttons.ThumbSticks.Left.X < -0.5f )
                {
                    sound.PlaySfx( sound_cursor );

                    pos[layer].X -= 1;

                    timer = 150;

                    if ( pos[layer].X < 0 )
                        pos[layer].X = 0;

                    // The bound is checked before the step, so X can reach -1 and Width 399.
                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X >= 0 )
                        screen.X -= 1; 
                                
                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width >= 400 )
                        screen.Width -= 1;

                    if ( current_state == MenuState.Config && layer == 1 && pos[0].X == 3 )
                    {
                        if ( pos[layer].Y == 0 )
                        {
                            // Math.Max works on the int result before the cast, so 3 - 5 gives 0
                            // instead of wrapping to a large byte.
                            playerColor.R = (byte)Math.Max( playerColor.R - 5, 0 );
                        }
                        if ( pos[layer].Y == 1 )
                        {
                            playerColor.G = (byte)Math.Max( playerColor.G - 5, 0 );
                        }
                        if ( pos[layer].Y == 2 )
                        {
                            playerColor.B = (byte)Math.Max( playerColor.B - 5, 0 );
                        }
                    }
                }
                #endregion
                #endregion

                #region Selection
                #region Enter
                if ( current_keys.IsKeyDown( Keys.Enter ) || current_buttons.Buttons.A == ButtonState.Pressed )
                {
                    sound.PlaySfx( sound_yes );

                    // Activating a Config page moves the cursor to layer 1. Page 2 only shows the
                    // control list, so it has no layer 1.
                    if ( current_state == MenuState.Config && layer == 0 && pos[0].X != 2 )
                        layer = 1;

                    // timer is still 0 here only if no direction was handled this frame, so
                    // pressing a direction and A together does not choose a Hub entry.
                    if ( current_state == MenuState.Hub && timer == 0 )
                    {
                        // Hub rows map to screens as follows: 0 Status, 1 Achievements, 2 Config,
                        // 4 and 5 Exit. Row 3 keeps the Hub state and only resets the cursors.
                        if ( pos[layer].Y == 0 ) current_state = MenuState.Status;
                        if ( pos[layer].Y == 1 ) current_state = MenuState.Achievements;
                        if ( pos[layer].Y == 2 ) current_state = MenuState.Config;
                        if ( pos[layer].Y == 4 || pos[layer].Y == 5 ) current_state = MenuState.Exit;
                        // Every choice except Exit resets all three cursors and the layer, so the
                        // new screen starts at its first entry. Exit keeps the Hub cursor, so the
                        // confirm overlay is drawn over the row that was picked.
                        if ( pos[layer].Y != 4 && pos[layer].Y != 5 )
                        {
                            for ( int i = 0; i <= 2; i++ )
                            {
                                pos[i].Y = 0;
                                pos[i].X = 0;
                            }
                            layer = 0;
                        }
                    }

                    // The save slot is the top-level Y cursor, 0 to 4. Level data is saved first.
                    // EndingSave then clears the permanent object data before saving the slot. The
                    // system save and the achievement save are each followed by a reload, so the
                    // displayed slots and progress match what was written.
                    if ( current_state == MenuState.Save || current_state == MenuState.EndingSave )
                    {
                        try
                        {
                            level.SaveObjectData( deviceManager, ref container );
                            if ( current_state == MenuState.EndingSave )
                            {
                                levelHandler.PermEmptyObjectData( deviceManager, ref container );
                            }
                            levelHandler.PermSaveObjectData( (int)pos[0].Y, deviceManager, ref container );
                            system.Save( (int)pos[0].Y, this, player, level.name, ref container, deviceManager );
                            system.LoadSaveFiles( ref container, deviceManager );
                            achievementHandler.Save( deviceManager, ref container, achievements );
                            achievementHandler.Load( deviceManager, ref container, achievements );
                            // On success the state stays Save or EndingSave, so the slot list is
                            // redrawn with the new entry.
                            saveFailed = false;
                            timer = 250;
                        }
                        catch
                        {
                            // Any exception in the chain above leaves the menu, returns the game
                            // to exploring and raises saveFailed for other code to read. Steps
                            // that finished before the failure are not undone.
                            saveFailed = true;
                            current_state = MenuState.Hub;
                            Main.currentState = Main.CurrentState.Explore;
                            timer = 250;
                        }
                    }

                    // Runs after the save attempt either way, so a held A cannot repeat a save
                    // within 250 ms.
                    timer = 250;
                }
                #endregion

                #region Backspace
                if ( current_keys.IsKeyDown( Keys.Back ) || current_buttons.Buttons.B == ButtonState.Pressed )
                {
                    // The cursor of the current layer is reset before the state checks, so
                    // re-entering that screen or layer starts at the first entry.
                    sound.PlaySfx( sound_no );
                    pos[layer].Y = 0;
                    pos[layer].X = 0;


                    timer = 250;
                    
                    // The checks run top to bottom. On each layered screen the layer == 0 test
                    // comes before the line that sets layer to 0, so one press from layer 1 goes
                    // back only to layer 0, and a second press returns to Hub. EndingSave has no
                    // exit here.
                    if ( current_state == MenuState.Status || current_state == MenuState.Exit ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Config && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Config && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Items && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Items && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Equip && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Equip && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Techs && layer == 0 || current_state == MenuState.Special && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Techs && layer == 1 || current_state == MenuState.Special && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Magicks && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Magicks && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Party && layer == 0 ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Party && layer == 1 ) layer = 0;

                    if ( current_state == MenuState.Save ) current_state = MenuState.Hub;
                    if ( current_state == MenuState.Achievements ) current_state = MenuState.Hub;
                }
                #endregion
                #endregion
            }
        }

        /// <summary>
        /// Replaces each element by index, so the list keeps its length and an empty list is left
        /// unchanged. Each new SaveFile gets its slot number i.
        /// </summary>
        public void LoadSaveFiles(List<StarCross.SaveFile> files, Player player, GraphicsDevice device, StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            for ( int i = 0; i < files.Count; i++ )
            {
                files[i] = new StarCross.SaveFile( i, player, device, deviceManager, ref container );
            }
        }

        public void Draw(SpriteBatch batch, Window window, SpaceAdventure.Font font, Cursor cursor, Player player, List<Achievement> achievements, AchievementHandler achievementHandler, SpaceAdventure.System system, int[] event_handle)
        {
            // Covers the whole 800x600 screen with the player's bar texture tinted black before
            // the menu background is drawn on top.
            if ( current_state == MenuState.EndingSave )
            {
                batch.Draw( player.hpBar, new Rectangle( 0, 0, 800, 600 ), Color.Black );
            }

            #region Title
            batch.Draw( tex, Vector2.Zero, Color.White );

            if ( current_state == MenuState.Hub || current_state == MenuState.Exit )
            {
                font.Draw( batch, font.large, "PROFILE", new Vector2( 96, 64 ) );
                font.Draw( batch, font.large, "MEDALS", new Vector2( 96, 96 ) );
                font.Draw( batch, font.large, "DEBUG", new Vector2( 96, 128 ) );
                font.Draw( batch, font.large, "RETURN", new Vector2( 96, 160) );
                font.Draw( batch, font.large, "TITLE", new Vector2( 96, 192 ) );
                font.Draw( batch, font.large, "LOGOFF", new Vector2( 96, 224 ) );

                // Each counter is printed in its own unit, for example hours_played = 7200000
                // shows as 2 and seconds_played = 45000 shows as 45. The parts are not
                // zero-padded.
                font.Draw( batch, font.medium, "Time: " + ( hours_played / 3600000 ) + ":" + ( minutes_played / 60000 ) + ":" + ( seconds_played / 1000 ), new Vector2( 128, 384 ) );
                font.Draw( batch, font.medium, "Bolts: " + system.bolts, new Vector2( 128, 416 ) );
                font.Draw( batch, font.medium, "Credits: " + system.money, new Vector2( 128, 448 ) );

                // Hub rows are 32 px apart starting at y = 64, and the cursor is drawn 4 px below
                // the row at 68 + 32 * Y.
                cursor.Draw( batch, 128, 32, new Vector2( 88, 68 + 32 * pos[layer].Y ) );
                if ( current_state == MenuState.Exit )
                {
                    // A translucent box is drawn with the cursor texture as the Exit confirmation
                    // panel. It overlays the Time, Bolts and Credits lines, which are drawn first.
                    batch.Draw( cursor.tex, new Rectangle( 96, 336, 608, 128 ), new Color( 200, 200, 255, 75 ) );
                    font.Draw( batch, font.xLarge, "Are you Sure?", new Vector2( 160, 352 ) );

                    batch.Draw( system.buttons["A"], new Rectangle( 128, 448, 32, 32 ), Color.White );
                    font.Draw( batch, font.small, "Confirm", new Vector2( 176, 448 ), Color.White );
                    batch.Draw( system.buttons["B"], new Rectangle( 576, 448, 32, 32 ), Color.White );
                    font.Draw( batch, font.small, "Cancel", new Vector2( 624, 448 ), Color.White );
                }
            }
            #endregion

            #region Status
            if ( current_state == MenuState.Status )
            {
                font.Draw( batch, font.xLarge, 96, 96, player.name, font.color );
                font.Draw( batch, font.large, 96, 160, "Life (Lp): " + player.hp + " / " + player.maxHp, font.color );
                font.Draw( batch, font.large, 96, 192, "Energy (Ep): " + player.ep + " / " + player.maxEp, font.color );
                font.Draw( batch, font.large, 96, 224, "EV Suit Lv: " + player.level, font.color );

                int currentWeapon = 0;
                foreach ( Weapon w in player.weapons )
                {
                    // Each weapon gets a 60 px band. The description lines are drawn 16 px under
                    // the name and 16 px under each other.
                    font.Draw( batch, font.xLarge, 416, 96, "Weapons", font.color );

                    // A maxAmmo of 0 marks a weapon without ammo, so no count is shown. The
                    // Weapons header is drawn inside the loop, so it appears only when the player
                    // has at least one weapon.
                    if ( w.maxAmmo == 0 )
                        font.Draw( batch, font.medium, w.name, new Vector2( 416, 160 + 60 * currentWeapon ) );
                    else
                        font.Draw( batch, font.medium, w.name + ", Ammo: " + w.ammo + " / " + w.maxAmmo, new Vector2( 416, 160 + 60 * currentWeapon ) );

                    int currentLine = 0;
                    foreach ( string s in w.lines )
                    {
                        font.Draw( batch, font.medium, "   " + s, new Vector2( 416, 176 + 60 * currentWeapon + 16 * currentLine ) );
                        currentLine++;
                    }
                    currentWeapon++;
                }
            }
            #endregion

            #region Save
            if ( current_state == MenuState.Save || current_state == MenuState.EndingSave )
            {
                if ( current_state == MenuState.EndingSave )
                {
                    // Flags at indexes 5 and 6 of system.variables, when equal to 1, add the two
                    // bonus labels on the ending save screen.
                    if ( system.variables[5] == 1 )
                        font.Draw( batch, font.large, "+Bolts", new Vector2( 608, 96 ) );
                    if ( system.variables[6] == 1 )
                        font.Draw( batch, font.large, "+Ammo", new Vector2( 608, 128 ) );
                }
                // All five slots are drawn 96 px apart. A slot whose hoursSaved is 0 is shown as
                // empty.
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
                // The slot cursor uses pos[0].Y, the same index Update passes as the slot number
                // when saving.
                cursor.Draw( batch, 400, 64, new Vector2( 56, 64 + 96 * pos[0].Y ) );
            }
            #endregion

            #region Config
            if ( current_state == MenuState.Config )
            {
                // pos[0].X selects the page and layer selects the prompt. Pages 0, 1 and 3 change
                // their prompt once activated, while page 2 draws content only on layer 0.
                if ( pos[0].X == 0 )
                {
                    if ( layer == 0 )
                    {
                        font.Draw( batch, font.xLarge, "Screen Pos", new Vector2( 128, 160 ) );
                        font.Draw( batch, font.large, "Press A to Activate", new Vector2( 192, 256 ) );
                    }
                    if ( layer == 1 )
                    {
                        font.Draw( batch, font.xLarge, "Screen Pos", new Vector2( 128, 160 ) );
                        font.Draw( batch, font.large, "Adjust With Directionals", new Vector2( 192, 256 ) );
                    }
                }
                if ( pos[0].X == 1 )
                {
                    if ( layer == 0 )
                    {
                        font.Draw( batch, font.xLarge, "Screen Size", new Vector2( 128, 160 ) );
                        font.Draw( batch, font.large, "Press A to Activate", new Vector2( 192, 256 ) );
                    }
                    if ( layer == 1 )
                    {
                        font.Draw( batch, font.xLarge, "Screen Size", new Vector2( 128, 160 ) );
                        font.Draw( batch, font.large, "Adjust With Directionals", new Vector2( 192, 256 ) );
                    }
                }
                if ( pos[0].X == 2 && layer == 0 )
                {
                    font.Draw( batch, font.xLarge, "Controls", new Vector2( 128, 160 ) );
                    batch.Draw( system.buttons["A"], new Rectangle( 160, 256, 32, 32 ), Color.White );
                    font.Draw( batch, font.large, "Jump", new Vector2( 192, 256 ) );

                    batch.Draw( system.buttons["X"], new Rectangle( 160, 288, 32, 32 ), Color.White );
                    font.Draw( batch, font.large, "Fire", new Vector2( 192, 288 ) );

                    batch.Draw( system.buttons["Y"], new Rectangle( 160, 320, 32, 32 ), Color.White );
                    font.Draw( batch, font.large, "Action", new Vector2( 192, 320 ) );

                    batch.Draw( system.buttons["RightShoulder"], new Rectangle( 160, 352, 32, 32 ), Color.White );
                    font.Draw( batch, font.large, "Cycle Weapons", new Vector2( 192, 352 ) );
                }
                if ( pos[0].X == 3 )
                {
                    if ( layer == 0 )
                    {
                        font.Draw( batch, font.xLarge, "Color", new Vector2( 128, 160 ) );
                        font.Draw( batch, font.large, "Press A to Activate", new Vector2( 192, 256 ) );
                    }
                    if ( layer == 1 )
                    {
                        font.Draw( batch, font.xLarge, "Color", new Vector2( 128, 160 ) );

                        // The swatch shows the current tint. Each channel bar's width equals its
                        // value, so the bars run from 0 to 255 px.
                        batch.Draw( player.hpBar, new Rectangle( 544, 256, 64, 96 ), playerColor );

                        font.Draw( batch, font.large, ":R:", new Vector2( 192, 256 ) );
                        batch.Draw( player.hpBar, new Rectangle( 256, 256, playerColor.R, 28 ), Color.Red );

                        font.Draw( batch, font.large, ":G:", new Vector2( 192, 288 ) );
                        batch.Draw( player.hpBar, new Rectangle( 256, 288, playerColor.G, 28 ), Color.Green );

                        font.Draw( batch, font.large, ":B:", new Vector2( 192, 320 ) );
                        batch.Draw( player.hpBar, new Rectangle( 256, 320, playerColor.B, 28 ), Color.Blue );

                        font.Draw( batch, font.large, "Change values with Left and Right", new Vector2( 192, 384 ) );

                        // The colour-row cursor follows pos[1].Y, the same row Update uses to
                        // choose the channel.
                        cursor.Draw( batch, 64, 40, new Vector2( 184, 256 + 32 * pos[1].Y ) );
                    }
                }
                // Pages are shown counting from 1, so page 0 reads as Screen #1.
                font.Draw( batch, font.large, "Screen #" + ( (int)pos[0].X + 1 ), new Vector2( 64, 504 ) );
            }
            #endregion

            #region Achievements
            if ( current_state == MenuState.Achievements )
            {
                font.Draw( batch, font.medium, "ID", new Vector2( 128, 128 ), font.color );
                font.Draw( batch, font.medium, "Status", new Vector2( 416, 128 ), font.color );

                int drawCount;
                Color achievementColor = new Color( 100, 100, 100 );

                int pageMultiplier = 0;

                // Eight achievements make up a page. Cursor rows 0 to 7 are page 0, 8 to 15 page
                // 1, 16 to 23 page 2, and anything above 23 uses page 3. start is the first index
                // on that page.
                if ( pos[0].Y > 7 )
                    pageMultiplier = 1;
                if ( pos[0].Y > 15 )
                    pageMultiplier = 2;
                if ( pos[0].Y > 23 )
                    pageMultiplier = 3;
                if ( pos[0].Y > 31 )
                    pageMultiplier = 3;

                int start = 8 * pageMultiplier;

                // Only indexes below the list count are drawn, so a short last page just stops.
                // Rows are 36 px apart from y = 160, and each row is moved up a further 384 px for
                // every full 8 steps of pos[1].Y.
                for ( drawCount = start; drawCount <= start + 7; drawCount++ )
                {
                    if ( drawCount < achievements.Count )
                    {
                        achievementColor = font.color;
                        font.Draw( batch, font.medium, achievements[drawCount].handle, new Vector2( 128, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)(pos[1].Y / 8) ), achievementColor, 13 );

                        if ( achievements[drawCount].isUnlocked )
                        {
                            batch.Draw( achievements[drawCount].tex, new Vector2( 64, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)( pos[1].Y / 8 ) ), Color.White );
                            font.Draw( batch, font.medium, "Unlocked!", new Vector2( 416, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)( pos[1].Y / 8 ) ), achievementColor );
                        }
                        else
                        {
                            batch.Draw( achievements[drawCount].mysteryTex, new Vector2( 64, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)( pos[1].Y / 8 ) ), Color.White );
                            // Progress is scaled to a whole percent, for example a goal of 40 with
                            // 10 done shows 25%. A locked achievement with no progress shows 0%
                            // directly.
                            if ( achievements[drawCount].variable > 0 )
                                font.DrawGray( batch, font.medium, "" + (int)( ( 100f / achievements[drawCount].variableGoal ) * achievements[drawCount].variable ) + "%", new Vector2( 416, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)( pos[1].Y / 8 ) ), achievementColor );
                            else
                                font.DrawGray( batch, font.medium, "0%", new Vector2( 416, 160 + 36 * ( drawCount - 8 * pageMultiplier ) - 384 * (int)( pos[1].Y / 8 ) ), achievementColor );
                        }
                    }
                }
                // The description is that of the achievement under the top-level cursor, which
                // Update keeps at or below the last index.
                font.Draw( batch, font.medium, achievements[(int)pos[0].Y].description, new Vector2( 96, 64 ), font.color );
                // Uses the same row formula as the list, so the cursor stays on the highlighted
                // entry after the page changes.
                cursor.Draw( batch, 256, 32, new Vector2( 120, 160 + 36 * ( pos[0].Y - 8 * pageMultiplier ) - 384 * ((int)( pos[1].Y / 8 ) ) ) );
            }
            #endregion
            
        }
    }
}
