using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Intelligence;

namespace TEA
{
    /// <summary>
    /// Name entry shown after the opening story board of a new game. The cursor moves over a grid
    /// of letters; Enter/A adds the letter under it, Back/B removes the last one and Space/Start
    /// confirms. Confirming ends the NameSelection state itself.
    /// </summary>
    public class NameSelector
    {
        private const int MaxLength = 10;

        // Four rows of thirteen letters: upper case, then lower case.
        private static readonly string[] letters = { "ABCDEFGHIJKLM", "NOPQRSTUVWXYZ", "abcdefghijklm", "nopqrstuvwxyz" };

        private string name;

        // The cell under the cursor: X is the column and Y the row of letters.
        private Vector2 pos;

        // Cooldown in milliseconds; input is read only while it is zero.
        private int timer;

        public NameSelector(string startName)
        {
            name = startName;
            pos = Vector2.Zero;
            // Update only runs in the NameSelection state, so this counts down from when the
            // screen opens, and the press that closed the story board does not act here.
            timer = 500;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, ref string playerName)
        {
            KeyboardState current_keys = Keyboard.GetState();
            GamePadState current_buttons = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if ( timer <= 0 )
                timer = 0;

            if ( timer != 0 )
                return;

            #region Cursor
            if ( current_keys.IsKeyDown( Keys.Down ) || current_buttons.DPad.Down == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y < -0.5f )
            {
                pos.Y += 1;
                timer = 150;
                if ( pos.Y > letters.Length - 1 )
                    pos.Y = letters.Length - 1;
            }
            else if ( current_keys.IsKeyDown( Keys.Up ) || current_buttons.DPad.Up == ButtonState.Pressed || current_buttons.ThumbSticks.Left.Y > 0.5f )
            {
                pos.Y -= 1;
                timer = 150;
                if ( pos.Y < 0 )
                    pos.Y = 0;
            }

            if ( current_keys.IsKeyDown( Keys.Right ) || current_buttons.DPad.Right == ButtonState.Pressed || current_buttons.ThumbSticks.Left.X > 0.5f )
            {
                pos.X += 1;
                timer = 150;
                if ( pos.X > letters[0].Length - 1 )
                    pos.X = letters[0].Length - 1;
            }
            else if ( current_keys.IsKeyDown( Keys.Left ) || current_buttons.DPad.Left == ButtonState.Pressed || current_buttons.ThumbSticks.Left.X < -0.5f )
            {
                pos.X -= 1;
                timer = 150;
                if ( pos.X < 0 )
                    pos.X = 0;
            }
            #endregion

            // A move this frame holds the other input until the next read.
            if ( timer != 0 )
                return;

            #region Selection
            if ( current_keys.IsKeyDown( Keys.Enter ) || current_buttons.Buttons.A == ButtonState.Pressed )
            {
                if ( name.Length < MaxLength )
                    name += letters[(int)pos.Y][(int)pos.X];
                timer = 250;
            }
            else if ( current_keys.IsKeyDown( Keys.Back ) || current_buttons.Buttons.B == ButtonState.Pressed )
            {
                if ( name.Length > 0 )
                    name = name.Substring( 0, name.Length - 1 );
                timer = 250;
            }
            else if ( current_keys.IsKeyDown( Keys.Space ) || current_buttons.Buttons.Start == ButtonState.Pressed )
            {
                // An empty name cannot be confirmed.
                if ( name.Length > 0 )
                {
                    playerName = name;
                    Main.currentState = Main.CurrentState.Explore;
                    // Holds off input in the level, so the confirming press does not also act on
                    // its opening scene or open the menu.
                    Main.menuDelay = 500;
                }
                timer = 250;
            }
            #endregion
        }

        public void Draw(SpriteBatch batch, Window window, Cursor cursor, SpaceAdventure.Font font)
        {
            batch.Draw( window.menuTex, Vector2.Zero, Color.White );

            font.Draw( batch, font.large, "Enter your name", new Vector2( 96, 64 ) );
            // A trailing underscore marks where the next letter goes while there is room.
            if ( name.Length < MaxLength )
                font.Draw( batch, font.xLarge, name + "_", new Vector2( 96, 112 ) );
            else
                font.Draw( batch, font.xLarge, name, new Vector2( 96, 112 ) );

            // Cells are 48 px apart, starting at (112, 224); the cursor box is 36 px square and
            // starts 12 px above and left of the letter.
            for ( int row = 0; row < letters.Length; row++ )
            {
                for ( int col = 0; col < letters[row].Length; col++ )
                {
                    font.Draw( batch, font.large, letters[row][col].ToString(), new Vector2( 112 + 48 * col, 224 + 48 * row ) );
                }
            }
            cursor.Draw( batch, 36, 36, new Vector2( 100 + 48 * pos.X, 212 + 48 * pos.Y ) );

            font.Draw( batch, font.medium, "Enter/A: Add   Back/B: Delete   Space/Start: Done", new Vector2( 96, 448 ) );
        }
    }
}
