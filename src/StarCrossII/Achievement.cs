/*
 * Holds one achievement's definition and its progress. The constructor fills the definition from a
 * tab-separated database file, found by handle, and starts progress at zero and locked.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace StarCrossII
{
	/// <summary>
	/// This class is for recording special events in SCII.
	/// </summary>
	public class Achievement
	{
        public string handle;
        public string description;
        
        public Texture2D tex;
        public string texPath;
        public Texture2D mysteryTex;
        public string mysteryTexPath;

        /// <summary>
        /// Progress count toward variableGoal.
        /// </summary>
        public int variable;
        public int variableGoal;
        public bool isUnlocked;
        public int score;

		public Achievement()
		{

		}
        /// <summary>
        /// Scans lines until the first field equals the handle, so the first match wins. The handle
        /// must exist: past the end ReadLine returns null and Split then throws. A matching line
        /// needs at least six fields, and int.Parse requires the third and fourth to be integers.
        /// </summary>
        public Achievement(string achievementHandle)
        {
            StreamReader achievementFile = new StreamReader("Data/Database/Achievement.txt");
            string[] read = achievementFile.ReadLine().Split('\t');
            while(read[0] != achievementHandle)
            {
                read = achievementFile.ReadLine().Split('\t');
            }

            handle = read[0];
            description = read[1];
            variableGoal = int.Parse(read[2]);
            score = int.Parse(read[3]);
            // Only the paths are stored; the textures are left unset here.
            texPath = read[4];
            mysteryTexPath = read[5];
            isUnlocked = false;
            variable = 0;

            achievementFile.Close();
        }
	}
}
