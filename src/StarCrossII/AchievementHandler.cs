/*
 * Keeps achievement progress. Save and Load store each achievement's unlocked flag and progress
 * variable in its own file inside a storage container, GetAchievement finds one by handle, and
 * Update unlocks any whose variable has reached its goal. An unlock plays a sound and starts a
 * Counter popup with the achievement's icon, which Update ages and Draw renders until it expires.
 * Only one popup exists at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using StarCross;
using Microsoft.Xna.Framework;
using AdventureRpg;
using SpaceAdventure;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using TEA;

namespace StarCrossII
{
    public class AchievementHandler
    {
        /// <summary>
        /// The current unlock popup, or null when none is showing.
        /// </summary>
        private Counter counter;

        public AchievementHandler()
        {
        }

        public void Save(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            try
            {
                // The asynchronous open is waited on, so Save blocks until the container is
                // available.
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();

                container = deviceManager.Device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string dir = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                container.CreateDirectory(dir);

                // Each file is named after the handle plus .tea and has two lines: the unlocked
                // flag as True or False, then the progress number.
                foreach (Achievement achievement in achievements)
                {
                    Stream file = container.OpenFile(dir + achievement.handle + ".tea", FileMode.OpenOrCreate);
                    StreamWriter sw = new StreamWriter(file);
                    sw.WriteLine(achievement.isUnlocked);
                    sw.WriteLine(achievement.variable);
                    sw.Close();
                }

                container.Dispose();
            }
            catch
            {
                // Any failure is swallowed, so the caller sees no error.
                container.Dispose();
            }
        }

        public List<Achievement> Load(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            try
            {
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Intelligence.Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();

                container = deviceManager.Device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string dir = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                container.CreateDirectory(dir);

                foreach (Achievement achievement in achievements)
                {
                    // Achievements without a file keep whatever values they already had.
                    if (container.FileExists(dir + achievement.handle + ".tea"))
                    {
                        Stream file = container.OpenFile(dir + achievement.handle + ".tea", FileMode.OpenOrCreate);
                        StreamReader sr = new StreamReader(file);
                        achievement.isUnlocked = bool.Parse(sr.ReadLine());
                        achievement.variable = int.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
                        sr.Close();
                    }
                }

                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }

            // The same list is returned, updated in place; after a failure it holds whatever was
            // loaded before the error.
            return achievements;
        }

        public void Unlock(Achievement achievement)
        {
            achievement.isUnlocked = true;
        }

        public Achievement GetAchievement(string name, List<Achievement> achievements)
        {
            // Scans the whole list, so with duplicate handles the last match wins; returns null if
            // none matches.
            Achievement toReturn = null;
            foreach (Achievement achievement in achievements)
            {
                if (achievement.handle == name)
                {
                    toReturn = achievement;
                }
            }

            return toReturn;
        }

        public void Update(GameTime gametime, List<Achievement> achievements, Sound sound)
        {
            foreach (Achievement achievement in achievements)
            {
                // If several goals are reached in one update, all unlock and play the sound, but
                // each new popup replaces the previous one, so only the last is shown.
                if (achievement.variable >= achievement.variableGoal && !achievement.isUnlocked)
                {
                    sound.PlaySfx("laser2");
                    achievement.isUnlocked = true;
                    // The string constructor gives a 3000 ms life, and the 32-pixel lift starts
                    // the popup at (320, 384).
                    counter = new Counter(achievement.handle + " Unlocked!", new Vector2(320, 416), Color.White);
                    counter.tex = achievement.tex;
                }
            }

            if (counter != null)
            {
                counter.Update(gametime);

                // Cleared once the popup has outlived maxLifeTime, which stops Draw from rendering
                // it.
                if (counter.lifetime > counter.maxLifeTime)
                {
                    counter = null;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            if (counter != null)
            {
                counter.DrawLarge(batch, font, font.color);
            }
        }
    }
}
