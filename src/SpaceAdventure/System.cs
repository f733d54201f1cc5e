/*
 * Saves and restores game state in five numbered slots on an XNA storage device, each slot being a
 * plain-text file with one value per line. Save writes player, weapon, play-time, currency, color,
 * screen and variable values in a fixed order. Load reads them back in that same order into the
 * player, the menu and this object. LoadSaveFiles reads only the level name, position and play
 * time of each slot to build a slot list. Each call opens the storage container itself, blocks
 * until it is ready and disposes it before returning, so no open container is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using TEA;
using StarCross;
using Intelligence;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace SpaceAdventure
{
    public class System
    {
        /// <summary>
        /// Bolts and money are written and read as the 19th and 20th values of a slot file.
        /// </summary>
        public int bolts;
        public int money;
        /// <summary>
        /// Set up by the constructor with 100 zeros; Save writes them all on one '#'-joined line,
        /// and Load copies the fields back by index.
        /// </summary>
        public int[] variables;
        /// <summary>
        /// Slot summaries indexed by slot number 0 to 4, filled by LoadSaveFiles; Load also sets
        /// the level name of the slot it reads.
        /// </summary>
        public List<SaveFile> saveFiles;

        public Dictionary<string, Texture2D> buttons;
        public Texture2D titleTex;
        public Texture2D windowTex;
        public Texture2D cursorTex;

        public int seconds, minutes, hours;

        /// <summary>
        /// Starts with five blank slot entries so saveFiles[pos] can be indexed before
        /// LoadSaveFiles has run.
        /// </summary>
        public System()
        {
            saveFiles = new List<SaveFile>();
            for (int s = 0; s < 5; s++)
                saveFiles.Add(new SaveFile());
            variables = new int[100];
        }

        /// <summary>
        /// Stretches the cursor texture over the given rectangle with a tint whose alpha byte is
        /// 150; cursorTex is not assigned in this class, so it must be set before this is called.
        /// </summary>
        public void DrawCursor(SpriteBatch batch, Microsoft.Xna.Framework.Rectangle size)
        {
            batch.Draw(cursorTex, size, new Color(255, 255, 255, 150));
        }

        /// <summary>
        /// Writes slot pos to its file, replacing any earlier one; the caller's container reference
        /// is set to the opened container, which is disposed again before the method ends.
        /// </summary>
        public void Save(int pos, Menu menu, Player player, string levelName, ref Microsoft.Xna.Framework.Storage.StorageContainer container, StarCross.StorageDeviceManager deviceManager)
        {
            try
            {
                // Opening the container is asynchronous; waiting on the handle makes the whole
                // save run synchronously on the calling thread.
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();
                container = deviceManager.Device.EndOpenContainer(result);

                result.AsyncWaitHandle.Close();

                // The folder is created if absent so that CreateFile below has a place to write.
                string savegameDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");
                if (!container.DirectoryExists(savegameDirectory))
                {
                    container.CreateDirectory(savegameDirectory);
                }
                // For pos 2 the name ends in Data/SavedGames/system_2.tea, the same name Load and
                // LoadSaveFiles build.
                string filename = savegameDirectory + "system_" + (pos) + ".tea";
                // The lines are gathered first and the slot file is only overwritten once all of
                // them are there, so a save that fails part way leaves the old one whole.
                StringWriter sw = new StringWriter();
                // The order of these writes is the file format: Load reads the values back in
                // exactly this order, and LoadSaveFiles skips them by count, so adding or moving a
                // value here must be matched in both.
                sw.WriteLine(player.name);
                sw.WriteLine(levelName);
                // Floats use the invariant culture so the decimal separator is '.' on any locale,
                // matching the invariant parse in Load.
                sw.WriteLine(player.Position.X.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(player.Position.Y.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(player.hp);
                sw.WriteLine(player.maxHp);
                sw.WriteLine(player.ep);
                sw.WriteLine(player.maxEp);
                sw.WriteLine(player.level);
                sw.WriteLine(player.MaxMoveSpeed.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(player.MaxJumpTime.ToString(CultureInfo.InvariantCulture));
                string weaponString = "";
                foreach (Weapon w in player.weapons)
                {
                    weaponString += w.name + "#";
                }
                // Dropping the trailing '#': for two weapons with ammo 12 and 30 the ammo loop
                // builds "12#30#", and this cut leaves "12#30".
                weaponString = weaponString.Substring(0, weaponString.Length - 1);
                sw.WriteLine(weaponString);
                weaponString = "";
                // The ammo, reload-rate and attack lines list weapons in the same order as the
                // names line, because Load matches them by position.
                foreach (Weapon w in player.weapons)
                {
                    weaponString += w.ammo + "#";
                }
                weaponString = weaponString.Substring(0, weaponString.Length - 1);
                sw.WriteLine(weaponString);
                weaponString = "";
                foreach (Weapon w in player.weapons)
                {
                    weaponString += w.reloadRate + "#";
                }
                weaponString = weaponString.Substring(0, weaponString.Length - 1);
                sw.WriteLine(weaponString);
                weaponString = "";
                foreach (Weapon w in player.weapons)
                {
                    weaponString += w.attack + "#";
                }
                weaponString = weaponString.Substring(0, weaponString.Length - 1);
                sw.WriteLine(weaponString);
                // Play time comes from the menu's counters, not from this class's own seconds,
                // minutes and hours fields.
                sw.WriteLine(menu.seconds_played);
                sw.WriteLine(menu.minutes_played);
                sw.WriteLine(menu.hours_played);
                sw.WriteLine(bolts);
                sw.WriteLine(money);
                sw.WriteLine(menu.playerColor.R);
                sw.WriteLine(menu.playerColor.G);
                sw.WriteLine(menu.playerColor.B);
                // The screen rectangle is stored with each save and is written back to
                // Main.screenSize by Load.
                sw.WriteLine(Main.screenSize.X);
                sw.WriteLine(Main.screenSize.Y);
                sw.WriteLine(Main.screenSize.Width);
                sw.WriteLine(Main.screenSize.Height);
                // All 100 variables are joined the same way, so the last line holds 100
                // '#'-separated numbers.
                string varString = "";
                foreach (int v in variables)
                {
                    varString += v + "#";
                }
                varString = varString.Substring(0, varString.Length - 1);
                sw.WriteLine(varString);
                sw.Close();

                // The file is created only now, from the finished text; its writer and stream are
                // closed before the container is disposed.
                Stream stream = container.CreateFile(filename);
                StreamWriter file = new StreamWriter(stream);
                file.Write(sw.ToString());
                file.Close();

                stream.Close();

                // The container is disposed on both paths so the next open of the storage device
                // does not find it still open. A failure goes on to the caller, which leaves the
                // save menu.
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Reads slot pos back into the player, the menu, this object's bolts, money and variables,
        /// saveFiles[pos].levelName and Main.screenSize. An exception while reading is caught here
        /// and not passed on, so values read before it keep their new values, later ones keep their
        /// old values, and the container is still disposed.
        /// </summary>
        public void Load(int pos, Menu menu, ref Player player, ref Microsoft.Xna.Framework.Storage.StorageContainer container, StarCross.StorageDeviceManager deviceManager)
        {
            try
            {
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();
                container = deviceManager.Device.EndOpenContainer(result);

                result.AsyncWaitHandle.Close();

                string savegameDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                container.CreateDirectory(savegameDirectory);

                string filename = savegameDirectory + "system_" + (pos) + ".tea";

                Stream stream = container.OpenFile(filename, FileMode.Open);
                using StreamReader sr = new StreamReader(stream);

                player.name = sr.ReadLine();
                // The level name is not returned; it goes into the slot's summary entry for the
                // caller to read.
                saveFiles[pos].levelName = sr.ReadLine();
                player.Position = new Vector2(
                    float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture),
                    float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture));
                player.hp = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.maxHp = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.ep = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.maxEp = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.level = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.MaxMoveSpeed = float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                player.MaxJumpTime = float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                // Weapons are rebuilt from their names alone, and the next three lines then set
                // ammo, reload rate and attack by position, so entry i of each line belongs to the
                // i-th name.
                player.weapons = new List<Weapon>();
                string[] weaponList = sr.ReadLine().Split(new char[] { '#' });
                foreach (string s in weaponList)
                    if (s != null && s != "")
                        player.weapons.Add(new Weapon(s));
                weaponList = sr.ReadLine().Split(new char[] { '#' });
                for (int i = 0; i < weaponList.Length; i++)
                { player.weapons[i].ammo = int.Parse(weaponList[i], CultureInfo.InvariantCulture); }
                weaponList = sr.ReadLine().Split(new char[] { '#' });
                for (int i = 0; i < weaponList.Length; i++)
                { player.weapons[i].reloadRate = int.Parse(weaponList[i], CultureInfo.InvariantCulture); }
                weaponList = sr.ReadLine().Split(new char[] { '#' });
                for (int i = 0; i < weaponList.Length; i++)
                { player.weapons[i].attack = int.Parse(weaponList[i], CultureInfo.InvariantCulture); }

                menu.seconds_played = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                menu.minutes_played = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                menu.hours_played = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                bolts = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                money = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                // Red, green and blue are read as bytes, so each must be 0 to 255; alpha is left
                // at full.
                menu.playerColor = new Color(byte.Parse(sr.ReadLine()), byte.Parse(sr.ReadLine()), byte.Parse(sr.ReadLine()));
                Main.screenSize.X = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Y = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Width = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                Main.screenSize.Height = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);

                // Fields are copied by index: for a line "5#0#7" only variables 0 to 2 change, and
                // the rest keep their values.
                string[] varList = sr.ReadLine().Split(new char[] { '#' });
                for (int i = 0; i < varList.Length; i++)
                { variables[i] = int.Parse(varList[i], CultureInfo.InvariantCulture); }
                sr.Close();

                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }
        /// <summary>
        /// Rebuilds the five-entry slot list, opening and disposing the container once per slot;
        /// each readable slot gets its level name, player position, saved play time and a gameTime
        /// of the saved hours.
        /// </summary>
        public void LoadSaveFiles(ref Microsoft.Xna.Framework.Storage.StorageContainer container, StarCross.StorageDeviceManager deviceManager)
        {
            int pos = 0;
            saveFiles = new List<SaveFile>();
            for (pos = 0; pos < 5; pos++)
            {
                try
                {
                    // The entry is added before anything can fail, so saveFiles[pos] exists in the
                    // catch and the list keeps five entries even when slot files are missing.
                    saveFiles.Add(new SaveFile());
                    IAsyncResult result = deviceManager.Device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);
                    result.AsyncWaitHandle.WaitOne();
                    container = deviceManager.Device.EndOpenContainer(result);

                    result.AsyncWaitHandle.Close();

                    string savegameDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                    if (!container.DirectoryExists(savegameDirectory))
                    {
                        container.CreateDirectory(savegameDirectory);
                    }

                    string filename = savegameDirectory + "system_" + pos + ".tea";

                    Stream stream = container.OpenFile(filename, FileMode.Open);
                    using StreamReader sr = new StreamReader(stream);

                    // The player name is skipped; only the level name, X and Y are kept.
                    sr.ReadLine();
                    saveFiles[pos].levelName = sr.ReadLine();
                    saveFiles[pos].playerPos = new Vector2(
                        float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture),
                        float.Parse(sr.ReadLine(), CultureInfo.InvariantCulture));
                    // These eleven reads skip hp through the attack line (values 5 to 15 in Save's
                    // order) to reach the play-time values, so the count must change whenever
                    // Save's layout does.
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    saveFiles[pos].secondsSaved = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                    saveFiles[pos].minutesSaved = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                    saveFiles[pos].hoursSaved = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                    // gameTime holds whole hours only; a save at 2 hours 45 minutes gives 2.
                    saveFiles[pos].gameTime = saveFiles[pos].hoursSaved;
                    sr.Close();

                    stream.Close();

                    container.Dispose();

                }
                catch
                {
                    // A slot whose file is missing or fails to parse gets gameTime 0, even if some
                    // of its fields were already filled.
                    saveFiles[pos].gameTime = 0;
                    container.Dispose();
                }
            }
        }
    }
}
