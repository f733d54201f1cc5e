/*
 * Declares fields for a saved game: a player list, hour, minute and second counters, a gameTime
 * count, a level name and a position.
 */
using System.Collections.Generic;
using TEA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SpaceAdventure;
using Intelligence;

namespace StarCross
{
    public class SaveFile
    {
        /// <summary>
        /// Stays null unless something else assigns it, since neither constructor creates the list.
        /// </summary>
        public List<Player> players;
        public int secondsSaved;
        public int minutesSaved;
        public int hoursSaved;
        public int gameTime;
        public string levelName;
        public Vector2 playerPos;

        public SaveFile()
        {
        }

        public SaveFile(int slot, Player player, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
        }

        public void Save(int slot, StorageDeviceManager deviceManager, Menu menu, Player player, ref StorageContainer container)
        {
        }
    }
}
