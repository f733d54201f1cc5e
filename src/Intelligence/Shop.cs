/*
 * Modal shop prompt offering one purchase at a time: a health refill for credits, an ammo refill
 * of the selected weapon for credits, or a suit upgrade for bolts. The caller sets currentState to
 * pick the offer. Update charges and applies the purchase on confirm and moves to Exit on success
 * or cancel, or to Error when funds fall short. Draw shows the matching prompt with prices
 * computed by the same formulas, and a millisecond timer keeps one held press from being read
 * twice.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace Intelligence
{
    public class Shop
    {
        /// <summary>
        /// Chooses which offer Update and Draw handle.
        /// </summary>
        public CurrentState currentState;

        /// <summary>
        /// Input lockout in milliseconds, 500 at construction; buttons are read only once it
        /// reaches 0.
        /// </summary>
        public int timer;

        public Shop()
        {
            timer = 500;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Player player, SpaceAdventure.System system, TEA.Sound sound, StarCrossII.AchievementHandler achievementHandler, List<StarCrossII.Achievement> achievements)
        {
            KeyboardState kb = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            // Clamped at 0 so the timer cannot run negative between presses.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }
            if (timer == 0)
            {
                if (kb.IsKeyDown(Keys.Space) || pad.IsButtonDown(Buttons.A))
                {
                    // These checks are separate ifs, but every success or failure moves the state
                    // to Exit or Error, so at most one purchase runs per press.
                    if (currentState == CurrentState.Item)
                    {
                        // Integer division: with maxHp 100 and hp 63 the price is 37 / 5 = 7
                        // credits, and missing fewer than 5 hp refills for free.
                        if (system.money >= (player.maxHp - player.hp) / 5)
                        {
                            system.money -= (player.maxHp - player.hp) / 5;
                            player.hp = player.maxHp;

                            sound.PlaySfx("decision");
                            currentState = CurrentState.Exit;
                        }
                        else
                        {
                            currentState = CurrentState.Error;
                            sound.PlaySfx("cancel");
                        }
                    }
                    if (currentState == CurrentState.Ammo)
                    {
                        // Price is missing ammo times attack times shots, divided by 10: 20
                        // missing, attack 3 and 2 shots give 20 * 6 / 10 = 12 credits.
                        if (system.money >= (player.weapons[player.selectedWeapon].maxAmmo - player.weapons[player.selectedWeapon].ammo) * (player.weapons[player.selectedWeapon].attack * player.weapons[player.selectedWeapon].numShots) / 10)
                        {
                            system.money -= (player.weapons[player.selectedWeapon].maxAmmo - player.weapons[player.selectedWeapon].ammo) * (player.weapons[player.selectedWeapon].attack * player.weapons[player.selectedWeapon].numShots) / 10;
                            player.weapons[player.selectedWeapon].ammo = player.weapons[player.selectedWeapon].maxAmmo;
                            
                            sound.PlaySfx("decision");
                            currentState = CurrentState.Exit;
                        }
                        else
                        {
                            currentState = CurrentState.Error;
                            sound.PlaySfx("cancel");
                        }
                    }
                    if (currentState == CurrentState.Armor)
                    {
                        // Bolt price grows by 5 per level: level 1 costs 10, level 3 costs 20.
                        if (system.bolts >= 10 + 5 * (player.level - 1))
                        {
                            system.bolts -= 10 + 5 * (player.level - 1);
                            player.level++;

                            sound.PlaySfx("decision");
                            currentState = CurrentState.Exit;
                            // variables[2] goes up by one per upgrade and is copied into both
                            // upgrade achievements when it exceeds their progress; both must be in
                            // the list, since GetAchievement returns null for a missing handle.
                            system.variables[2]++;
                            if (achievementHandler.GetAchievement("Professional", achievements).variable < system.variables[2])
                            {
                                achievementHandler.GetAchievement("Professional", achievements).variable = system.variables[2];
                            }
                            if (achievementHandler.GetAchievement("Military Grade", achievements).variable < system.variables[2])
                            {
                                achievementHandler.GetAchievement("Military Grade", achievements).variable = system.variables[2];
                            }
                        }
                        else
                        {
                            currentState = CurrentState.Error;
                            sound.PlaySfx("cancel");
                        }
                    }

                    // Any confirm press, even one made in Exit or Error, restarts a one-second
                    // lockout.
                    timer = 1000;
                }
                if (kb.IsKeyDown(Keys.Back) || pad.IsButtonDown(Buttons.B))
                {
                    // Cancel works only while an offer is shown, so Error and Exit cannot be left
                    // with either button. Because confirm is checked first, a press that just
                    // completed a purchase is not also read as cancel.
                    if (currentState != CurrentState.Error && currentState != CurrentState.Exit)
                    {
                        currentState = CurrentState.Exit;
                        timer = 1000;
                        sound.PlaySfx("cancel");
                    }
                }
            }
        }

        public void Draw(SpriteBatch batch, SpaceAdventure.Font font, TEA.Cursor cursor, SpaceAdventure.System system, Player player)
        {
            // Translucent blue-tinted panel made by stretching the cursor texture to 608 by 128.
            batch.Draw(cursor.tex, new Rectangle(96, 336, 608, 128), new Color(200, 200, 255, 75));
            // Prompt and button hints appear only while an offer is open; Exit and Error show a
            // single status line instead.
            if (currentState != CurrentState.Exit && currentState != CurrentState.Error)
            {
                if (currentState == CurrentState.Item)
                {
                    font.Draw(batch, font.xLarge, "Refill Health? <" + (player.maxHp - player.hp) / 5 + "> Credits.", new Vector2(160, 352));
                }
                if (currentState == CurrentState.Ammo)
                {
                    font.Draw(batch, font.xLarge, "Refill Weapon? <" + (player.weapons[player.selectedWeapon].maxAmmo - player.weapons[player.selectedWeapon].ammo) * (player.weapons[player.selectedWeapon].attack * player.weapons[player.selectedWeapon].numShots) / 10 + "> Credits.", new Vector2(160, 352));
                }
                if (currentState == CurrentState.Armor)
                {
                    font.Draw(batch, font.xLarge, "Upgrade EV Suit? <" + (10 + 5 * (player.level - 1)) + "> Bolts.", new Vector2(160, 352));
                }

                batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);

                batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
            }
            if (currentState == CurrentState.Exit)
            {
                font.Draw(batch, font.xLarge, "Ending Transaction...", new Vector2(160, 352));
            }
            if (currentState == CurrentState.Error)
            {
                font.Draw(batch, font.xLarge, "Insufficient Funds!", new Vector2(160, 352));
            }
        }

        public enum CurrentState
        {
            Item,
            Ammo,
            Armor,
            Error,
            Exit
        }
    }
}
