/*
 * Builds and runs one playable map. LoadTiles reads a text file with ten header lines
 * (backgrounds, scene lists, block textures and music) followed by a character grid. Each grid
 * character becomes a Tile, and marker characters also add positions, enemies, NPCs, pickups,
 * generators or terminals to this object's lists. Update is called each frame to advance timers,
 * the player, pickups, enemies, spikes and tile states, and Draw then renders backgrounds, tiles,
 * entities, a darkness grid cut open by lights, prompts and the HUD. SaveObjectData and
 * LoadObjectData match saved lines to these lists by position alone, so the grid scan order must
 * not change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using AdventureRpg;
using SpaceAdventure;
using StarCrossII;
using TEA;

namespace Intelligence
{
    /// <summary>
    /// Holds every runtime object of one map. The lists filled while loading are read by Update,
    /// Draw and the save methods, and Dispose releases the textures loaded through this level's own
    /// content manager.
    /// </summary>
    public class Level : IDisposable
    {
        // Tile size in pixels, read by the player's collision code.
        public const int tileWidth = Tile.Width;
        public const int tileHeight = Tile.Height;

        // Entity layer is used for gems and the Player.
        private const int EntityLayer = 2;

        // the number of points to award for each second remaining.
        private const int PointsPerSecond = 5;
        
        // STATIC
        // Level content.        
        public string name;
        public string music;
        /// <summary>
        /// Background texture names from the first header line, split on '#'. Entries 0 and 1
        /// become layers 0 and 1, so the line must name at least two.
        /// </summary>
        public string[] bkgTexPath;
        /// <summary>
        /// Header lines two to six, each split on '#'. LoadTiles stores them as read and this class
        /// does not interpret them.
        /// </summary>
        public string[] mapPaths;
        public string[] mapLocations;
        public string[] terminalScenes;
        public string[] generatorScenes;
        public string[] npcScenes;
        public int mapEntry;
        public string mapExit;
        /// <summary>
        /// Tile texture names from header lines seven to nine. blockA backs the '#', '?', '@' and
        /// '&amp;' tiles, blockB the '-' and '$' tiles, and blockC the '!' and '*' tiles.
        /// </summary>
        public string blockA;
        public string blockB;
        public string blockC;
        /// <summary>
        /// Milliseconds until FadedIn and FadedOut tiles swap. Update counts it down to 0 and
        /// reloads it with 2500 after a swap.
        /// </summary>
        public int fadeTimer = 0;
        /// <summary>
        /// Direction (+1 or -1) and current value of the background pulse. Draw steps phase by one
        /// each call and reverses at 0 or 255, and phase is used as the alpha of background layer
        /// 1.
        /// </summary>
        public int changeDirection = -1;
        public byte phase = 255;

        /// <summary>
        /// Indexed [column, row]. Width and Height read dimensions 0 and 1 of this array.
        /// </summary>
        public Tile[,] tiles;
        /// <summary>
        /// Three background textures: two named by bkgTexPath and a black one in the last slot.
        /// </summary>
        private Texture2D[] layers;
        /// <summary>
        /// A 25 by 19 grid of darkness alphas, one per fadeSize-pixel screen cell, rebuilt on every
        /// Draw: 255 is fully black and 0 fully lit. At 32 px per cell the grid spans 800 by 608
        /// screen pixels.
        /// </summary>
        public short[,] fades;
        public int fadeSize;
        /// <summary>
        /// Respawn position handed to player.Reset by StartNewLife.
        /// </summary>
        public Vector2 start;
        /// <summary>
        /// Pickups placed by the map, including weapon pickups. The drops list holds the 'h' and
        /// 'e' map pickups plus loot spawned when enemies die. Both lists are updated, collected
        /// and drawn the same way.
        /// </summary>
        private List<Gem> gems = new List<Gem>();
        private List<Gem> drops = new List<Gem>();
        public List<Enemy> enemies = new List<Enemy>();
        /// <summary>
        /// Centres of every exit tile of any kind, in grid scan order. The first constructor's
        /// startPos indexes this list, and the locked, low-power and NPC lists hold subsets of the
        /// same points.
        /// </summary>
        public List<Point> exits = new List<Point>();
        public List<Point> lockedExits = new List<Point>();
        public List<Point> lowPowerExits = new List<Point>();
        public List<Point> npcExits = new List<Point>();
        /// <summary>
        /// Tile centres in world pixels. Update and Draw test them for containment in the player's
        /// bounding or event rectangle.
        /// </summary>
        public List<Point> saves = new List<Point>();
        public List<Point> spikes = new List<Point>();
        public List<Point> tips = new List<Point>();
        /// <summary>
        /// Lights only clear darkness in Draw and drain enemies in UpdateEnemies while every
        /// generator is on.
        /// </summary>
        public List<Point> lights = new List<Point>();
        public List<Point> ammoVendors = new List<Point>();
        public List<Point> healthVendors = new List<Point>();
        public List<Point> armorVendors = new List<Point>();
        /// <summary>
        /// Generators and terminals keep their tile centre as their point. Their on flags drive
        /// lighting, prompts and saving.
        /// </summary>
        public List<Generator> generators = new List<Generator>();
        public List<Terminal> terminals = new List<Terminal>();
        /// <summary>
        /// NPCs share the Enemy type but live in their own list. They deal no contact damage, are
        /// not counted when checking whether enemies are gone, and are drawn behind the player.
        /// </summary>
        public List<Enemy> npcs = new List<Enemy>();
        public List<Point> weaponUps = new List<Point>();
        /// <summary>
        /// While scene.on is true, UpdateEnemies skips all enemy and NPC updates, NPCs hold their
        /// idle animation, and Draw hides interaction prompts and draws the scene last.
        /// </summary>
        public Scene scene = new Scene();
        /// <summary>
        /// Optional caption that is updated and drawn until its lifetime reaches maxLifeTime.
        /// </summary>
        public Counter title;
        /// <summary>
        /// Milliseconds until the next glow step. Update moves glow once each time this reaches 0
        /// and reloads it with 25.
        /// </summary>
        public int glowTimer = 0;
        /// <summary>
        /// Limits the 'decision' sound to one play, the first time TillEnemiesGone tiles open.
        /// </summary>
        public bool stageCleared = false;

        /// <summary>
        /// Alpha of every tile's glow overlay. Starting at 255 it falls in steps of 5 to exactly 0,
        /// then climbs back to 255. A full cycle is 102 steps, about 2.55 seconds at 25 ms per
        /// step.
        /// </summary>
        public byte glow = 255;
        /// <summary>
        /// 1 while glow is falling, -1 while it is rising.
        /// </summary>
        public int glowChange = 1;
        /// <summary>
        /// Moves one step per Draw call toward 0 while every generator is on, and toward 255
        /// otherwise, clamped to that range.
        /// </summary>
        public int darkness = 255;

        // DYNAMIC
        public Random random = new Random(354668);

        private int score;
        /// <summary>
        /// Set by OnExitReached. Once true, Update skips all gameplay for this level.
        /// </summary>
        bool reachedExit;
        private TimeSpan timeRemaining;
        ContentManager content;

        /// <summary>
        /// Gets the current score.
        /// </summary>
        public int Score
        {
            get { return score; }
        }

        /// <summary>
        /// Gets a value indicating whether the level has reached its exit.
        /// </summary>
        public bool ReachedExit
        {
            get { return reachedExit; }
        }

        /// <summary>
        /// Gets the amount of time remaining for this level.
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get { return timeRemaining; }
        }

        /// <summary>
        /// Gets the level content manager.
        /// </summary>
        public ContentManager Content
        {
            get{ return content; }
        }

        // CONSTUCTOR & CONTENT LOADER

        public Level(IServiceProvider serviceProvider, string path, int startPos, ref Player player)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            // LoadTiles must run first. It fills exits, which the next line indexes, and
            // bkgTexPath, which the layer loop reads. A startPos outside exits throws.
            LoadTiles(path);
            // The player starts 32 px below the chosen exit's centre. Example: an exit centred at
            // (48, 80) gives start (48, 112).
            start = new Vector2(exits[startPos].X, exits[startPos].Y + 32);
            
            // Three slots: indexes 0 and 1 come from the header, and the last slot gets the black
            // layer after the loop.
            this.layers = new Texture2D[3];
            // Load background layers and textures.
            for (int i = 0; i < layers.Length - 1; ++i)
            {
                this.layers[i] = Content.Load<Texture2D>("Backgrounds/" + bkgTexPath[i]);
            }
            
            layers[layers.Length - 1] = Content.Load<Texture2D>("Backgrounds/Black");
            fades = new short[25, 19];
            fadeSize = 32;
        }

        /// <summary>
        /// Loads exactly as the other constructor does, but takes the start as a pixel position
        /// instead of an exit index, so a map without exits is accepted here.
        /// </summary>
        public Level(IServiceProvider serviceProvider, string path, Vector2 position, ref Player player)
        {
            content = new ContentManager(serviceProvider, "Content");
            LoadTiles(path);
            start = position;

            this.layers = new Texture2D[3];
            // Load background layers and textures.
            for (int i = 0; i < layers.Length - 1; ++i)
            {
                this.layers[i] = Content.Load<Texture2D>("Backgrounds/" + bkgTexPath[i]);
            }

            layers[layers.Length - 1] = Content.Load<Texture2D>("Backgrounds/Black");
            fades = new short[25, 19];
            fadeSize = 32;
        }

        /// <summary>
        /// (-1, -1) lies outside every grid, because cell coordinates start at 0.
        /// </summary>
        private static readonly Point InvalidPosition = new Point(-1, -1);

        /// <summary>
        /// Reads the level file in a fixed order: ten header lines, then grid rows with one
        /// character per tile. Every grid row must match the first row's length. At least one grid
        /// row must follow the header, because width is taken from the first one.
        /// </summary>
        private void LoadTiles(string path)
        {
            // Load the level and ensure all of the lines are the same length.
            int width;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(path))
            {
                // Each header line is read without checking for end of file. If the file runs out
                // early, ReadLine returns null and the Split call or the width read throws.
                bkgTexPath = reader.ReadLine().Split('#');
                mapPaths = reader.ReadLine().Split('#');
                mapLocations = reader.ReadLine().Split('#');
                terminalScenes = reader.ReadLine().Split('#');
                generatorScenes = reader.ReadLine().Split('#');
                npcScenes = reader.ReadLine().Split('#');
                blockA = reader.ReadLine();
                blockB = reader.ReadLine();
                blockC = reader.ReadLine();
                music = reader.ReadLine();
                
                string line = reader.ReadLine();
                // Width is fixed by the first grid row, and every later row is compared against
                // it.
                width = line.Length;
                while (line != null)
                {
                    lines.Add(line);
                    if (line.Length != width)
                        throw new Exception(String.Format("The length of line {0} is different " +
                            "from all preceeding lines.", lines.Count));
                    line = reader.ReadLine();
                }
            }
            
            // Allocate the tile grid.

            tiles = new Tile[width, lines.Count];

            // Loop over every tile position,
            for (int y = 0; y < Height; ++y)
            {
                // Rows outer, columns inner: tiles are created left to right, top row first. This
                // fixes the order of every list the Load*Tile helpers fill, which the saved map
                // data depends on.
                for (int x = 0; x < Width; ++x)
                {
                    // to load each tile.
                    char tileType = lines[y][x];
                    // LoadTile may also append to the object lists as a side effect, so each cell
                    // must be loaded exactly once.
                    tiles[x, y] = LoadTile(tileType, x, y);
                    // Every tile, blank ones included, gets a world-space box at its cell. Update
                    // tests bullets against this box.
                    tiles[x, y].collisionBox = new Rectangle(x * Tile.Width, y * Tile.Height,
                        Tile.Width, Tile.Height);
                }
            }
        }
        /// <summary>
        /// Turns one grid character into a tile. Marker characters record the cell centre and
        /// return a textured passable tile. Entity characters spawn an enemy, NPC or pickup and
        /// return a blank passable tile. Block characters take their texture from blockA, blockB or
        /// blockC with their own collision rule. Matching is case-sensitive, and any other
        /// character throws NotSupportedException naming it and its cell.
        /// </summary>
        private Tile LoadTile(char tileType, int x, int y)
        {
            switch (tileType)
            {
                // Blank space
                case '.':
                    return new Tile(null, null, TileCollision.Passable);
                case 'X': 
                    return LoadExitTile(x, y);
                case 'V':
                    return LoadGeneratorTile(x, y);
                case 'L':
                    return LoadLightRadialTile(x, y);
                case 'Y':
                    return LoadLowPowerExitTile(x, y);
                case 'N':
                    return LoadNpcExitTile(x, y);
                case 'T':
                    return LoadTerminalTile(x, y);
                case 't':
                    return LoadLockedExitTile(x, y);
                case 'W':
                    return LoadVendingTile(x, y);
                case 'U':
                    return LoadVendingGunTile(x, y);
                case 'R':
                    return LoadVendingSuitTile(x, y);
                case 'S':
                    return LoadSaveTile(x, y);
                case 'G':
                    // 'G', 'H', 'E', 'J' and 'M' go to the gems list. Lowercase 'h' and 'e' go to
                    // the drops list instead.
                    return LoadGemTile("G", x, y);
                case 'H':
                    return LoadGemTile("H", x, y);
                case 'E':
                    return LoadGemTile("E", x, y);
                case 'h':
                    return LoadDropTile("h", x, y);
                case 'e':
                    return LoadDropTile("e", x, y);
                case 'J':
                    return LoadGemTile("J", x, y);
                case 'M':
                    return LoadGemTile("M", x, y);
                case 'O':
                    // Uses a fixed texture name instead of a header block.
                    return LoadTile("StarShip", TileCollision.Passable);
                case '-':
                    return LoadTile(this.blockB, TileCollision.Platform);
                case 'a':
                    // Each letter selects an Enemy sprite-set name, passed to Enemy as-is.
                    return LoadEnemyTile(x, y, "Husk");
                case 'b':
                    return LoadEnemyTile(x, y, "Spitter");

                case 'c':
                    return LoadEnemyTile(x, y, "Thrall");
                case 'd':
                    return LoadEnemyTile(x, y, "Leecher");
                case 'f':
                    return LoadEnemyTile(x, y, "Soldier");
                case 'g':
                    return LoadEnemyTile(x, y, "Screamer Pup");
                case 'z':
                    return LoadEnemyTile(x, y, "Tunnel Worm");
                case 'y':
                    return LoadEnemyTile(x, y, "Screamer");
                case 'x':
                    return LoadEnemyTile(x, y, "Tunnel Worm 2");
                case 'w':
                    return LoadEnemyTile(x, y, "Fallen Clyde");
                case '#':
                    return LoadTile(blockA, TileCollision.Impassable);
                case '!':
                    return LoadTile(blockC, TileCollision.TillEnemiesGone);
                case '?':
                    return LoadTile(blockA, TileCollision.FadedIn);
                case '@':
                    return LoadTile(blockA, TileCollision.Hidden);
                case '&':
                    return LoadTile(blockA, TileCollision.Illusion);
                case '$':
                    return LoadTile(blockB, TileCollision.Temp);
                case '*':
                    return LoadTile(blockC, TileCollision.Destruct);
                case '%':
                    return LoadSpikeTile(x, y);
                case '1':
                    // Digits place named NPCs, which are created as Enemy objects but stored in
                    // npcs.
                    return LoadNpcTile("Clyde", x, y);
                case '2':
                    return LoadNpcTile("Claire", x, y);
                case '3':
                    return LoadNpcTile("Miranda", x, y);
                case 'Z':
                    // Weapon pickups are Gems whose type string is the weapon's name.
                    // OnGemCollected compares these same three strings when it sets achievement
                    // flags.
                    return LoadWeaponTile("Sonic Shotgun", x, y);
                case 'Q':
                    return LoadWeaponTile("Auto Rifle", x, y);
                case 'P':
                    return LoadWeaponTile("Mega Blaster", x, y);

                default:
                    throw new NotSupportedException(String.Format(
                        "Unsupported tile type character '{0}' at position {1}, {2}.",
                        tileType, x, y));
            }
        }
        /// <summary>
        /// Loads both "Tiles/" + name and the same name with "_Glow" appended. Both assets must
        /// exist or Content.Load throws.
        /// </summary>
        private Tile LoadTile(string name, TileCollision collision)
        {
            return new Tile(Content.Load<Texture2D>("Tiles/" + name),
                Content.Load<Texture2D>("Tiles/" + name + "_Glow"), collision);
        }
        /// <summary>
        /// Picks a suffix in [0, variationCount). Example: baseName "Rock" with count 3 loads
        /// Rock0, Rock1 or Rock2. Each call consumes one value from random.
        /// </summary>
        private Tile LoadVarietyTile(string baseName, int variationCount, TileCollision collision)
        {
            int index = random.Next(variationCount);
            return LoadTile(baseName + index, collision);
        }
        /// <summary>
        /// Returns a plain blank tile; x and y are not used.
        /// </summary>
        private Tile LoadStartTile(int x, int y)
        {
            return new Tile(null, null, TileCollision.Passable);
        }
        /// <summary>
        /// Every exit variant also adds its centre here, so startPos counts plain, locked,
        /// low-power and NPC exits together.
        /// </summary>
        private Tile LoadExitTile(int x, int y)
        {
            exits.Add(GetBounds(x, y).Center);
            return LoadTile("Exit", TileCollision.Passable);
        }
        /// <summary>
        /// Recorded in both exits and lockedExits, and drawn with the same Exit texture as a plain
        /// exit.
        /// </summary>
        private Tile LoadLockedExitTile(int x, int y)
        {
            exits.Add(GetBounds(x, y).Center);
            lockedExits.Add(GetBounds(x, y).Center);
            return LoadTile("Exit", TileCollision.Passable);
        }
        private Tile LoadLowPowerExitTile(int x, int y)
        {
            exits.Add(GetBounds(x, y).Center);
            lowPowerExits.Add(GetBounds(x, y).Center);
            return LoadTile("Exit", TileCollision.Passable);
        }
        private Tile LoadNpcExitTile(int x, int y)
        {
            exits.Add(GetBounds(x, y).Center);
            npcExits.Add(GetBounds(x, y).Center);
            return LoadTile("Exit", TileCollision.Passable);
        }
        /// <summary>
        /// The Terminal is keyed by the cell centre, which Draw tests against the player's
        /// EventRectangle to show its prompt.
        /// </summary>
        private Tile LoadTerminalTile(int x, int y)
        {
            terminals.Add(new Terminal(GetBounds(x, y).Center));
            return LoadTile("Terminal", TileCollision.Passable);
        }
        private Tile LoadGeneratorTile(int x, int y)
        {
            generators.Add(new Generator(GetBounds(x, y).Center));
            return LoadTile("Generator", TileCollision.Passable);
        }
        private Tile LoadSaveTile(int x, int y)
        {
            saves.Add(GetBounds(x, y).Center);
            return LoadTile("Save", TileCollision.Passable);
        }
        /// <summary>
        /// Health vendors use texture C, ammo vendors B and armor vendors A. All three only record
        /// their centre, for prompts.
        /// </summary>
        private Tile LoadVendingTile(int x, int y)
        {
            healthVendors.Add(GetBounds(x, y).Center);
            return LoadTile("VendingMachineC", TileCollision.Passable);
        }
        private Tile LoadVendingGunTile(int x, int y)
        {
            ammoVendors.Add(GetBounds(x, y).Center);
            return LoadTile("VendingMachineB", TileCollision.Passable);
        }
        private Tile LoadVendingSuitTile(int x, int y)
        {
            armorVendors.Add(GetBounds(x, y).Center);
            return LoadTile("VendingMachineA", TileCollision.Passable);
        }
        /// <summary>
        /// Spike tiles are passable. Damage comes from Update checking whether the player's box
        /// contains this centre.
        /// </summary>
        private Tile LoadSpikeTile(int x, int y)
        {
            spikes.Add(GetBounds(x, y).Center);
            return LoadTile("Spikes", TileCollision.Passable);
        }
        private Tile LoadLightRadialTile(int x, int y)
        {
            lights.Add(GetBounds(x, y).Center);
            return LoadTile("Light", TileCollision.Passable);
        }
        private Tile LoadTipTile(int x, int y)
        {
            tips.Add(GetBounds(x, y).Center);
            return LoadTile("Tip", TileCollision.Passable);
        }
        /// <summary>
        /// Enemies stand on the bottom centre of their cell, while pickups sit at the centre. The
        /// cell itself stays blank and passable.
        /// </summary>
        private Tile LoadEnemyTile(int x, int y, string spriteSet)
        {
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            enemies.Add(new Enemy(this, position, spriteSet));
            return new Tile(null, null, TileCollision.Passable);
        }
        private Tile LoadNpcTile(string spriteSet, int x, int y)
        {
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            npcs.Add(new Enemy(this, position, spriteSet));

            return new Tile(null, null, TileCollision.Passable);
        }
        /// <summary>
        /// The pickup is given this level and the cell centre converted to a Vector2.
        /// </summary>
        private Tile LoadGemTile(string gemType, int x, int y)
        {
            Point p = GetBounds(x, y).Center;
            gems.Add(new Gem(gemType, this, new Vector2(p.X, p.Y)));

            return new Tile(null, null, TileCollision.Passable);
        }
        /// <summary>
        /// Same as LoadGemTile, with gemType carrying the weapon name.
        /// </summary>
        private Tile LoadWeaponTile(string gemType, int x, int y)
        {
            Point p = GetBounds(x, y).Center;
            gems.Add(new Gem(gemType, this, new Vector2(p.X, p.Y)));

            return new Tile(null, null, TileCollision.Passable);
        }
        /// <summary>
        /// Also called from UpdateEnemies when an enemy dies. There the returned Tile is discarded,
        /// and only the new entry in drops matters. GetBounds does no range check, so the cell may
        /// lie outside the grid.
        /// </summary>
        private Tile LoadDropTile(string gemType, int x, int y)
        {
            Point p = GetBounds(x, y).Center;
            drops.Add(new Gem(gemType, this, new Vector2(p.X, p.Y)));

            return new Tile(null, null, TileCollision.Passable);
        }
        /// <summary>
        /// Unloads every asset this level's manager loaded, including textures still referenced by
        /// tiles, so the level must not be drawn afterwards.
        /// </summary>
        public void Dispose()
        {
            Content.Unload();
        }

        /// <summary>
        /// Columns outside the grid count as walls, so the player cannot leave sideways. Rows
        /// outside count as passable, so the player can rise above the top or drop below the
        /// bottom, where Update kills them.
        /// </summary>
        public TileCollision GetCollision(int x, int y)
        {
            if (x < 0 || x >= Width)
                return TileCollision.Impassable;
            if (y < 0 || y >= Height)
                return TileCollision.Passable;

            return tiles[x, y].Collision;
        }
        /// <summary>
        /// Pure arithmetic with no range check. Example: with tiles W by H pixels, cell (2, 3)
        /// spans x from 2W to 3W and y from 3H to 4H. Its Center is the point the marker helpers
        /// store.
        /// </summary>
        public Rectangle GetBounds(int x, int y)
        {
            return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);
        }
        public int Width
        {
            get { return tiles.GetLength(0); }
        }
        public int Height
        {
            get { return tiles.GetLength(1); }
        }

        // LOGIC

        public void Update(
            GameTime gameTime, 
            Sound sound,
            SpaceAdventure.System system,
            PlayerIndex pIndex,
            ref Player player, 
            Camera camera,
            AchievementHandler achievementHandler,
            List<Achievement> achievements)
        {
            // Each timer is only counted down and clamped at zero here. The block that reacts when
            // a timer reaches zero reloads it.
            fadeTimer -= gameTime.ElapsedGameTime.Milliseconds;
            if (fadeTimer <= 0)
            {
                fadeTimer = 0;
            }

            glowTimer -= gameTime.ElapsedGameTime.Milliseconds;
            if (glowTimer <= 0)
            {
                glowTimer = 0;
            }

            // Example: from glow 255 with glowChange 1, one step gives 250. After 51 steps glow is
            // 0, glowChange flips to -1, and the next step gives 5.
            if (glowTimer == 0)
            {
                glowTimer = 25;
                #region Light Changing
                if (glowChange == 1)
                {
                    glow -= 5;
                }
                else
                {
                    glow += 5;
                }

                if (glow <= 0 || glow >= 255)
                {
                    glowChange *= -1;
                }
                #endregion
            }

            // The title keeps updating while the player is dead or at the exit.
            if(title != null && title.lifetime < title.maxLifeTime)
            {
                title.Update(gameTime);
            }

            // Pause while the player is dead or time is expired.
            if (!player.IsAlive)
            {
                // Still want to perform physics on the player.
                player.ApplyPhysics(gameTime, this);
            }
            else if (!ReachedExit)
            {
                // The player moves first, so pickups, the fall check, enemy contact and spikes
                // below all see this frame's position.
                player.Update(gameTime, sound, pIndex, this, achievements, system);
                // The scene only advances once the global menu delay is 0. The one-element array
                // passed in is a new array each frame.
                if (Main.menuDelay == 0)
                {
                    scene.Update(gameTime, pIndex, new int[1], sound);
                }
                
                UpdateGems(gameTime, sound, system, ref player, achievementHandler, achievements);

                // Falling off the bottom of the level kills the player.
                Rectangle bounds = player.BoundingRectangle;
                // True once the box's top is at or past the grid's bottom edge, meaning the whole
                // player is below the last row.
                if (bounds.Top >= Height * Tile.Height)
                {
                    OnPlayerKilled(ref player);
                }

                UpdateEnemies(gameTime, ref player, sound, camera, achievementHandler, achievements);
                // A spike hits when the player's box contains the spike tile's centre. Damage
                // lands on every frame the player is not in Hit. Only a Normal player is switched
                // to Hit and given 1000 ms of invincibility.
                foreach (var s in spikes)
                {
                    if (player.BoundingRectangle.Contains(s))
                    {
                        if (player.currentState != Player.CurrentState.Hit)
                        {
                            player.hp--;
                            if (player.hp <= 0)
                            {
                                player.hp = 0;
                            }
                            if (player.hp == 0)
                            {
                                OnPlayerKilled(ref player);
                            }
                        }
                        if (player.currentState == Player.CurrentState.Normal)
                        {
                            player.currentState = Player.CurrentState.Hit;
                            player.invincibleTimer = 1000;
                        }
                    }
                }
                // Order matters. The first pass turns every FadedIn tile into FadedOut and reloads
                // fadeTimer, so the second pass cannot undo it in the same frame. When fadeTimer
                // next reaches 0 no FadedIn tile is left, so the second pass flips them all back,
                // giving a shared 2500 ms cycle. With no fade tiles, both scans run every frame.
                if(fadeTimer == 0)
                {
                    for(int i = 0; i < Width; i++)
                    {
                        for (int j = 0; j < Height; j++)
                        {
                            if(tiles[i,j].Collision == TileCollision.FadedIn)
                            {
                                tiles[i, j].Collision = TileCollision.FadedOut;
                                fadeTimer = 2500;
                            }
                        }
                    }
                }
                if (fadeTimer == 0)
                {
                    for (int i = 0; i < Width; i++)
                    {
                        for (int j = 0; j < Height; j++)
                        {
                            if (tiles[i, j].Collision == TileCollision.FadedOut)
                            {
                                tiles[i, j].Collision = TileCollision.FadedIn;
                                fadeTimer = 2500;
                            }
                        }
                    }
                }

                // True when every enemy has hp of 0 or less, including when the level has no
                // enemies. In that case TillEnemiesGone tiles open as soon as they come into
                // range. Enemies at 0 hp count as gone even before they are marked done.
                bool enemiesGone = true;
                foreach (var e in enemies)
                {
                    if (e.hp > 0)
                    {
                        enemiesGone = false;
                    }
                }

                // Only cells whose top-left corner lies between 400 px left and 800 px right of
                // camera.pos, and between 300 px above and 600 px below it, are processed. TempOut
                // timers, gate opening and bullet stops pause for cells outside that window.
                for (int i = 0; i < Width; i++)
                {
                    for (int j = 0; j < Height; j++)
                    {
                        Vector2 coord = new Vector2(i, j) * Tile.Size;
                        if (coord.X > camera.pos.X - 400 && coord.X < camera.pos.X + 800 && coord.Y > camera.pos.Y - 300 && coord.Y < camera.pos.Y + 600)
                        {
                            if (tiles[i, j].Collision == TileCollision.TempOut)
                            {
                                // Example: a TempOut tile with 300 ms left and a 16 ms frame drops
                                // to 284. When it reaches 0 it turns back into Temp with its timer
                                // reloaded from maxTimer.
                                tiles[i, j].timer -= gameTime.ElapsedGameTime.Milliseconds;
                                if (tiles[i, j].timer <= 0)
                                {
                                    tiles[i, j].timer = 0;
                                }
                                if (tiles[i, j].timer == 0)
                                {
                                    tiles[i, j].Collision = TileCollision.Temp;
                                    tiles[i, j].timer = tiles[i, j].maxTimer;
                                }
                            }
                            if (tiles[i, j].Collision == TileCollision.TillEnemiesGone)
                            {
                                if (enemiesGone)
                                {
                                    // The texture is cleared so DrawTiles stops drawing the opened
                                    // gate.
                                    tiles[i, j].Collision = TileCollision.Passable;
                                    tiles[i, j].Texture = null;
                                    if (!stageCleared)
                                    {
                                        sound.PlaySfx("decision");
                                        stageCleared = true;
                                    }
                                }
                            }
                            // Every collision except Passable and Destructed stops bullets, so
                            // platform, faded, hidden, illusion and temp tiles all absorb them.
                            if (tiles[i, j].Collision != TileCollision.Passable && tiles[i, j].Collision != TileCollision.Destructed)
                            {
                                // Only the selected weapon's bullets are tested. Piercing weapons
                                // skip the test and pass through tiles.
                                if (!player.weapons[player.selectedWeapon].piercing)
                                {
                                    foreach (Bullet b in player.weapons[player.selectedWeapon].bullets)
                                    {
                                        if (b.collision.Intersects(tiles[i, j].collisionBox))
                                        {
                                            b.isDone = true;
                                            player.weapons[player.selectedWeapon].Explode(b, random);
                                            // A Destruct tile becomes Destructed on its first
                                            // non-piercing hit. DrawTiles then stops drawing it
                                            // and this loop no longer stops bullets there.
                                            if (tiles[i, j].Collision == TileCollision.Destruct)
                                            {
                                                tiles[i, j].Collision = TileCollision.Destructed;
                                            }
                                        }
                                    }
                                }
                                for (int k = 0; k < enemies.Count; k++)
                                {
                                    // Tiles only stop bullets of enemies currently flagged on
                                    // screen.
                                    if (enemies[k].isOnScreen)
                                    {
                                        if (enemies[k].weapon != null && !enemies[k].weapon.piercing)
                                        {
                                            foreach (Bullet b in enemies[k].weapon.bullets)
                                            {
                                                #region Block EnemyWeapon
                                                // While the player's selected weapon blocks, any of
                                                // its bullets overlapping an enemy bullet destroys
                                                // that bullet. The isDone test stops one enemy
                                                // bullet from exploding twice in this pass.
                                                if (player.weapons[player.selectedWeapon].blocking)
                                                {
                                                    foreach (Bullet a in player.weapons[player.selectedWeapon].bullets)
                                                    {
                                                        if (!b.isDone)
                                                        {
                                                            if (a.collision.Intersects(b.collision))
                                                            {
                                                                b.isDone = true;
                                                                enemies[k].weapon.Explode(b, random);
                                                            }
                                                        }
                                                    }
                                                }
                                                #endregion
                                                if (b.collision.Intersects(tiles[i, j].collisionBox))
                                                {
                                                    b.isDone = true;
                                                    enemies[k].weapon.Explode(b, random);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Clamp the time remaining at zero.
            if (timeRemaining < TimeSpan.Zero)
                timeRemaining = TimeSpan.Zero;
        }
        /// <summary>
        /// Every pickup is updated each frame, done or not. Only one that is not done and whose
        /// bounding circle meets the player's rectangle is collected. The same Player is passed to
        /// OnGemCollected both as collectedBy and by reference.
        /// </summary>
        private void UpdateGems(
            GameTime gameTime, 
            Sound sound, 
            SpaceAdventure.System system,
            ref Player player, 
            AchievementHandler achievementHandler,
            List<Achievement> achievements)
        {
            for (int i = 0; i < gems.Count; ++i)
            {
                Gem gem = gems[i];

                gem.Update(gameTime);

                if (!gem.isDone)
                {
                    if (gem.BoundingCircle.Intersects(player.BoundingRectangle))
                    {
                        OnGemCollected(gem, player, sound, system, ref player, achievementHandler, achievements);
                    }
                }
            }
            for (int i = 0; i < drops.Count; ++i)
            {
                Gem gem = drops[i];

                gem.Update(gameTime);

                if (!gem.isDone)
                {
                    if (gem.BoundingCircle.Intersects(player.BoundingRectangle))
                    {
                        OnGemCollected(gem, player, sound, system, ref player, achievementHandler, achievements);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while no scene is playing. NPCs are updated first and get no further checks.
        /// For each enemy not yet done, on-screen enemies can be drained by lights, deal contact
        /// damage and die. Every armed enemy's bullets are tested against the player whether or not
        /// it is on screen.
        /// </summary>
        private void UpdateEnemies(GameTime gameTime, 
            ref Player player, 
            Sound sound, 
            Camera camera,
            AchievementHandler achievementHandler,
            List<Achievement> achievements)
        {
            if (scene.on == false)
            {
                foreach (Enemy n in npcs)
                {
                    n.Update(gameTime, player.weapons, random, sound, camera, player.Position,
                        achievementHandler, achievements);
                }
                foreach (Enemy e in enemies)
                {
                    e.Update(gameTime, player.weapons, random, sound, camera, player.Position,
                        achievementHandler, achievements);
                    if (!e.isDone)
                    {
                        if (e.isOnScreen)
                        {
                            // The generator count is redone for every enemy.
                            int generatorsOn = 0;
                            foreach (var g in generators)
                            {
                                if (g.isOn)
                                {
                                    generatorsOn++;
                                }
                            }
                            // True only when there is at least one generator and all of them are
                            // on. Each light within 100 px of the enemy's mid-height point takes 1
                            // hp per frame, so two lights in range take 2.
                            if (generatorsOn >= generators.Count && generators.Count > 0)
                            {
                                foreach (var l in lights)
                                {
                                    float distance = Vector2.Distance(new Vector2(l.X, l.Y), e.Position + new Vector2(0, -(e.BoundingRectangle.Height / 2)));
                                    if (distance <= 100)
                                    {
                                        e.hp--;
                                    }
                                }
                            }

                            if (e.BoundingRectangle.Intersects(player.BoundingRectangle))
                            {
                                if (player.currentState != Player.CurrentState.Hit)
                                {
                                    // Player level cuts contact damage. Example: baseAttack 5
                                    // against level 2 deals 3; against level 7 the result is -2,
                                    // raised to 0, so only the blood and bite sound happen.
                                    int contactDamage = e.baseAttack - player.level;
                                    if (contactDamage < 0)
                                    {
                                        contactDamage = 0;
                                    }
                                    player.hp -= contactDamage;
                                    if (player.hp <= 0)
                                    {
                                        player.hp = 0;
                                    }
                                    if (player.hp == 0)
                                    {
                                        OnPlayerKilled(ref player);
                                    }
                                    e.blood.Explode(player.Position, random);
                                    sound.PlaySfx("bite");
                                }

                                // Only a Normal player is switched to Hit with 1000 ms of
                                // invincibility. The damage above is skipped while the player is
                                // in Hit.
                                if (player.currentState == Player.CurrentState.Normal)
                                {
                                    player.currentState = Player.CurrentState.Hit;
                                    player.invincibleTimer = 1000;
                                }
                            }
                            // hp is only checked while the enemy is on screen, so an off-screen
                            // enemy at 0 hp or below is not marked done until it comes into view.
                            if(e.hp <= 0)
                            {
                                e.isDone = true;
                                // Roll 0 to 99: 0 to 49 (50%) drops a "C" pickup, 50 to 74 (25%)
                                // an "h", 75 to 98 (24%) an "e", and 99 drops nothing.
                                int rand = random.Next(100);
                                if(rand >= 0 && rand < 50)
                                {
                                    // The drop goes in the cell one row above the cell holding the
                                    // enemy's position, which is at its feet. Example: with 32 px
                                    // tall tiles, an enemy at y 320 is in row 10, so the drop
                                    // lands in row 9.
                                    LoadDropTile("C", (int)(e.Position.X / Tile.Size.X), (int)(e.Position.Y / Tile.Size.Y) - 1);
                                }
                                if (rand >= 50 && rand < 75)
                                {
                                    LoadDropTile("h", (int)(e.Position.X / Tile.Size.X), (int)(e.Position.Y / Tile.Size.Y) - 1);
                                }
                                if (rand >= 75 && rand < 99)
                                {
                                    LoadDropTile("e", (int)(e.Position.X / Tile.Size.X), (int)(e.Position.Y / Tile.Size.Y) - 1);
                                }
                                // Three bursts of the same blood effect at the death position.
                                e.blood.Explode(e.Position, random);
                                e.blood.Explode(e.Position, random);
                                e.blood.Explode(e.Position, random);
                                // The voice clip plays only when a non-empty name is set.
                                if(e.voice != "" && e.voice != null)
                                {
                                    sound.PlaySfx(e.voice);
                                }
                            }
                        }
                        if (e.weapon != null)
                        {
                            // A bullet touching the player is finished and exploded every time,
                            // even during Hit when no damage is dealt.
                            foreach (Bullet b in e.weapon.bullets)
                            {
                                if (b.collision.Intersects(player.BoundingRectangle))
                                {
                                    if (player.currentState != Player.CurrentState.Hit)
                                    {
                                        // Example: weapon attack 4 against player level 1 deals 3
                                        // hp.
                                        int attack = e.weapon.attack - player.level;
                                        if (attack < 0)
                                        {
                                            attack = 0;
                                        }
                                        player.hp -= attack;
                                        if (player.hp <= 0)
                                        {
                                            player.hp = 0;
                                        }
                                        if (player.hp == 0)
                                        {
                                            OnPlayerKilled(ref player);
                                        }
                                    }
                                    if (player.currentState == Player.CurrentState.Normal)
                                    {
                                        player.currentState = Player.CurrentState.Hit;
                                        player.invincibleTimer = 1000;
                                    }

                                    b.isDone = true;
                                    e.weapon.Explode(b, random);
                                    e.blood.Explode(player.Position, random);
                                }
                            }
                        }
                    }
                }
            }
            // During a scene, NPCs are put into their idle animation each frame.
            if (scene.on == true)
            {
                foreach (var n in npcs)
                {
                    n.sprite.PlayAnimation(n.idleAnimation);
                }
            }
        }
        /// <summary>
        /// Adds the pickup's bolts and money to system, then its stat bonuses to the player. A max
        /// hp or max ep rise first refills that stat to the new maximum, then the ordinary restore
        /// is added and clamped. Example: hp 3 of 10 with hpUp 5 gives 8, and with hpUp 9 gives 12,
        /// clamped to 10.
        /// </summary>
        private void OnGemCollected(Gem gem, Player collectedBy, Sound sound, SpaceAdventure.System system, ref Player player,
            AchievementHandler achievementHandler,
            List<Achievement> achievements)
        {
            system.bolts += gem.PointValue;
            system.money += gem.MoneyValue;
            player.maxHp += gem.maxHpUp;
            if(gem.maxHpUp > 0)
            {
                player.hp = player.maxHp;
            }
            player.hp += gem.hpUp;
            if(player.hp > player.maxHp)
            {
                player.hp = player.maxHp;
            }
            player.maxEp += gem.maxEpUp;
            if (gem.maxEpUp > 0)
            {
                player.ep = player.maxEp;
            }
            player.ep += gem.epUp;
            if (player.ep > player.maxEp)
            {
                player.ep = player.maxEp;
            }
            player.MaxMoveSpeed += gem.MoveUp;
            player.MaxJumpTime += gem.JumpUp;

            // system.variables slots 0, 1, 3 and 4 count pickups that raised move speed, jump
            // time, max hp and max ep. Each achievement's variable is only raised to match its
            // counter, never lowered.
            if(gem.MoveUp > 0)
            {
                system.variables[0]++;
                if(achievementHandler.GetAchievement("Speedy Shoes", achievements).variable < 
                    system.variables[0])
                {
                    achievementHandler.GetAchievement("Speedy Shoes", achievements).variable =
                    system.variables[0];
                }
            }
            if (gem.JumpUp > 0)
            {
                system.variables[1]++;
                if (achievementHandler.GetAchievement("Rocket Boots", achievements).variable < 
                    system.variables[1])
                {
                    achievementHandler.GetAchievement("Rocket Boots", achievements).variable =
                    system.variables[1];
                }
            }
            // Scavenger and Survivalist both track the same counter.
            if (gem.maxHpUp > 0)
            {
                system.variables[3]++;
                if (achievementHandler.GetAchievement("Scavenger", achievements).variable <
                    system.variables[3])
                {
                    achievementHandler.GetAchievement("Scavenger", achievements).variable =
                    system.variables[3];
                }
                if (achievementHandler.GetAchievement("Survivalist", achievements).variable <
                    system.variables[3])
                {
                    achievementHandler.GetAchievement("Survivalist", achievements).variable =
                    system.variables[3];
                }
            }
            if (gem.maxEpUp > 0)
            {
                system.variables[4]++;
                if (achievementHandler.GetAchievement("Recycler", achievements).variable <
                    system.variables[4])
                {
                    achievementHandler.GetAchievement("Recycler", achievements).variable =
                    system.variables[4];
                }
                if (achievementHandler.GetAchievement("Eco-Friendly", achievements).variable <
                    system.variables[4])
                {
                    achievementHandler.GetAchievement("Eco-Friendly", achievements).variable =
                    system.variables[4];
                }
            }
            // Any named weapon is appended to the player's weapons. Only these three names also
            // set an achievement variable to 1.
            if(gem.weaponName != "" && gem.weaponName != null)
            {
                player.weapons.Add(new Weapon(gem.weaponName));

                if (gem.weaponName == "Sonic Shotgun")
                {
                    achievementHandler.GetAchievement("The Classic", achievements).variable = 1;
                }
                if (gem.weaponName == "Auto Rifle")
                {
                    achievementHandler.GetAchievement("Trigger Fingers", achievements).variable = 1;
                }
                if (gem.weaponName == "Mega Blaster")
                {
                    achievementHandler.GetAchievement("Heavy Hitter", achievements).variable = 1;
                }
            }

            // Called last, after every effect of the pickup has been applied.
            gem.OnCollected(collectedBy, sound);
        }
        /// <summary>
        /// Switches the global state to GameOver and sets Main.menuDelay to 700. Scene updates in
        /// this class wait for that delay to return to 0.
        /// </summary>
        private void OnPlayerKilled(ref Player player)
        {
            player.OnKilled();
            Main.menuDelay = 700;
            Main.currentState = Main.CurrentState.GameOver;
        }
        /// <summary>
        /// Setting reachedExit stops the gameplay branch of Update from the next frame on.
        /// </summary>
        public void OnExitReached(Sound sound, ref Player player)
        {
            player.OnReachedExit();
            sound.PlaySfx("decision");
            reachedExit = true;
        }
        /// <summary>
        /// Respawns at start, either the exit-based point or the exact position given to the
        /// constructor.
        /// </summary>
        public void StartNewLife(ref Player player)
        {
            player.Reset(start);
        }
        /// <summary>
        /// Draws back to front: two background layers, tiles, pickups, NPCs, the player, enemies,
        /// the darkness grid, Y-button prompts, the title, the HUD and any active scene. It also
        /// advances the background pulse and the darkness value, so it changes state once per call.
        /// World positions are turned into screen positions by subtracting camera.pos.
        /// </summary>
        public void Draw(
            GameTime gameTime,
            SpriteBatch spriteBatch,
            Camera camera,
            Font font,
            Window window,
            ref Player player,
            Cursor cursor,
            Color menuColor,
            SpaceAdventure.System system)
        {
            // Example: phase 255 with direction -1 steps to 254 and keeps falling to 0, where the
            // direction flips to +1 and it climbs back to 255. One full pulse takes 510 calls.
            if (changeDirection == 1)
            {
                //Increasing into the window
                phase++;
            }
            else
            {
                //Decreasing into the screen
                phase--;
            }

            if (phase <= 0 || phase >= 255)
            {
                changeDirection *= -1;
            }

            // Draw the 1st and 2nd backgrounds first
            for (int i = 0; i < 2; i++)
            {
                // Layer 0 is drawn opaque; layer 1 fades in and out over it using phase as alpha.
                if (i != 1)
                {
                    // Statics
                    spriteBatch.Draw(layers[i], Vector2.Zero, Color.White);
                }
                else
                {
                    // Dynamic
                    spriteBatch.Draw(layers[1], Vector2.Zero, new Color(255, 255, 255, (int)phase));
                }
            }
            // Draw the tiles in the middle
            DrawTiles(gameTime, spriteBatch, camera, player);
            // Pickups and NPCs are drawn before the player and enemies after, so enemies appear in
            // front of the player.
            foreach (var gem in gems)
            {
                gem.Draw(gameTime, spriteBatch, camera);
            }
            foreach (var gem in drops)
            {
                gem.Draw(gameTime, spriteBatch, camera);
            }
            foreach(var n in npcs)
            {
                n.Draw(gameTime, spriteBatch, camera, ref player);
            }
            player.Draw(gameTime, spriteBatch, camera, cursor, menuColor);
            foreach (var enemy in enemies)
            {
                enemy.Draw(gameTime, spriteBatch, camera, ref player);
            }
            for (int i = 3; i < layers.Length; i++)
            {
                // Statics lower layers in the function
                spriteBatch.Draw(layers[i], Vector2.Zero, Color.White);
            }


            // Performance may suffer with this being on every tile.
            bool power = true;
            // power is true when every generator is on, and also when the level has no generators.
            foreach (var g in generators)
            {
                if (g.isOn == false)
                {
                    power = false;
                }
            }

            if (power == true)
            {
                darkness--;
                if (darkness < 0)
                {
                    darkness = 0;
                }
            }
            if (power == false)
            {
                darkness++;
                if (darkness > 255)
                {
                    darkness = 255;
                }
            }
            // Every cell starts fully dark on each call, so light from a previous frame never
            // lingers.
            for (short z = 0; z < fades.GetLength(0); z++)
            {
                for (short j = 0; j < fades.GetLength(1); j++)
                {
                    fades[z,j] = 255;
                }
            }
            // Each cell's top-left corner, in screen pixels, is tested against placed lights,
            // player bullets and the player's own light. Each source lowers the cell's value.
            for (short x = 0; x < fades.GetLength(0); x++)
            {
                for (short y = 0; y < fades.GetLength(1); y++)
                {
                    #region Generator/Entity Lights
                    if (power == true)
                    {
                        foreach (var l in lights)
                        {
                            // The light is moved into screen space by subtracting camera.pos.
                            // Example: distance 105 is cleared to 0; 120 falls in both bands and
                            // gets 255 - 64 - 64 = 127; 140 falls only in the wider band and gets
                            // 191. Beyond 164 px there is no effect.
                            float distance = Vector2.Distance(new Vector2(x * fadeSize, y * fadeSize), new Vector2(l.X, l.Y) - camera.pos);
                            if (distance <= 450)
                            {
                                if (distance < 110)
                                {
                                    fades[x, y] = 0;
                                }
                                for (int i = 0; i < 3; i++)
                                {
                                    if (distance > 100 && distance < 100 + (fadeSize * i))
                                    {
                                        fades[x, y] -= 64;
                                    }
                                }
                                // Overlapping sources keep subtracting, so a cell can drop below
                                // zero before this clamp. fades holds shorts, so the negative
                                // value fits.
                                if (fades[x, y] <= 0)
                                {
                                    fades[x, y] = 0;
                                }
                            }
                        }
                    }
                    #endregion
                    #region Player Weapon Bullets
                    foreach(var w in player.weapons)
                    {
                        foreach (var b in w.bullets)
                        {
                            // Each bullet of every player weapon lights its own area, with
                            // fadeSize 32: cleared within 74 px, 128 taken off between 64 and 96
                            // px, and 64 off between 96 and 128 px.
                            float distance = Vector2.Distance(new Vector2(x * fadeSize, y * fadeSize), b.pos - camera.pos);
                            if (distance < fadeSize*2+10)
                            {
                                fades[x, y] = 0;
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                if (distance > fadeSize* 2 && distance < fadeSize*2 + (fadeSize * i))
                                {
                                    fades[x, y] -= 64;
                                }
                            }
                            if (fades[x, y] <= 0)
                            {
                                fades[x, y] = 0;
                            }
                        }
                    }
                    #endregion
                    // The player's light radius follows energy. Example: ep 50 clears cells within
                    // 110 px, takes 128 off between 100 and 132 px, and 64 off up to 164 px; ep 0
                    // leaves a 10 px radius. The cell corner is moved to world space by adding
                    // camera.pos. The light sits at the player's position plus lightPos, 32 px
                    // higher.
                    float lightDistance = Vector2.Distance((new Vector2(x * fadeSize, y * fadeSize)) + camera.pos, player.Position + new Vector2(player.lightPos.X, player.lightPos.Y - 32));
                    if (lightDistance < player.ep * 2+10)
                    {
                        fades[x, y] = 0;
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        if (lightDistance > player.ep * 2 && lightDistance < player.ep * 2 + (fadeSize * i))
                        {
                            fades[x, y] -= 64;
                        }
                    }
                    if (fades[x, y] <= 0)
                    {
                        fades[x, y] = 0;
                    }
                }
            }

            // Each cell is covered by the player's hpBar texture, stretched to the cell and tinted
            // black with the cell's value as alpha.
            for (int x = 0; x < fades.GetLength(0); x++)
            {
                for (int y = 0; y < fades.GetLength(1); y++)
                {
                    spriteBatch.Draw(player.hpBar, 
                        new Rectangle(x * fadeSize, y * fadeSize, fadeSize, fadeSize), 
                        new Color(0, 0, 0, fades[x,y]));
                }
            }

            #region Drawing Enter Button Over Interactive Objects
            // Prompts appear only while no scene is playing and the player's EventRectangle
            // contains the object's point, or for NPCs overlaps its box. Generators and terminals
            // already on, and NPCs that have spoken, get none. The 32 px icon is centred over the
            // point, 96 px above it, or 128 px above for vending machines.
            if (scene.on == false)
            {
                foreach (var g in generators)
                {
                    if (g.isOn == false)
                    {
                        if (player.EventRectangle.Contains(g.point))
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    g.point.X - 16 - (int)camera.pos.X,
                                    g.point.Y - 96 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var t in terminals)
                {
                    if (t.isOn == false)
                    {
                        if (player.EventRectangle.Contains(t.point))
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    t.point.X - 16 - (int)camera.pos.X,
                                    t.point.Y - 96 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var e in exits)
                {
                    if (player.EventRectangle.Contains(e))
                    {
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    e.X - 16 - (int)camera.pos.X,
                                    e.Y - 96 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var e in saves)
                {
                    if (player.EventRectangle.Contains(e))
                    {
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    e.X - 16 - (int)camera.pos.X,
                                    e.Y - 96 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var e in healthVendors)
                {
                    if (player.EventRectangle.Contains(e))
                    {
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    e.X - 16 - (int)camera.pos.X,
                                    e.Y - 128 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var e in ammoVendors)
                {
                    if (player.EventRectangle.Contains(e))
                    {
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    e.X - 16 - (int)camera.pos.X,
                                    e.Y - 128 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach (var e in armorVendors)
                {
                    if (player.EventRectangle.Contains(e))
                    {
                        {
                            spriteBatch.Draw(system.buttons["Y"],
                                new Rectangle(
                                    e.X - 16 - (int)camera.pos.X,
                                    e.Y - 128 - (int)camera.pos.Y,
                                    32, 32),
                                Color.White);
                        }
                    }
                }
                foreach(var n in npcs)
                {
                    if (!n.hasSpoken)
                    {
                        if (player.EventRectangle.Intersects(n.BoundingRectangle))
                        {
                            {
                                spriteBatch.Draw(system.buttons["Y"],
                                    new Rectangle(
                                        (int)n.Position.X - 16 - (int)camera.pos.X,
                                        (int)n.Position.Y - 96 - (int)camera.pos.Y,
                                        32, 32),
                                    Color.White);
                            }
                        }
                    }
                }
            }
            #endregion
            // Drawn after the darkness grid, so the title is never dimmed.
            if (title != null && title.lifetime < title.maxLifeTime)
            {
                title.DrawXLarge(spriteBatch, font, font.color);
            }

            // The HUD comes after the darkness and prompts so it stays fully visible.
            player.DrawHud(spriteBatch, cursor, system);

            if (scene.on == true)
            {
                // The scene is drawn last so it covers everything else.
                scene.Draw(spriteBatch, font, window, system, player.name);
            }
        }
        /// <summary>
        /// Draws only tiles with a texture that fall inside the same camera window Update uses.
        /// FadedOut and TempOut tiles draw at alpha 100, and Hidden and Destructed tiles are
        /// skipped. Illusion tiles draw at alpha 100 while the player overlaps them and normally
        /// otherwise. Every normally drawn tile gets its glow overlay at the current glow alpha.
        /// </summary>
        private void DrawTiles(GameTime gametime, SpriteBatch spriteBatch, Camera camera, Player player)
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    Texture2D texture = tiles[x, y].Texture;
                    Texture2D glowTexture = tiles[x, y].Glow;
                    if (texture != null)
                    {
                        if (tiles[x, y].Collision == TileCollision.FadedOut || tiles[x, y].Collision == TileCollision.TempOut)
                        {
                            Vector2 pos = new Vector2(x, y) * Tile.Size;
                            if (pos.X > camera.pos.X - 400 && pos.X < camera.pos.X + 800 && pos.Y > camera.pos.Y - 300 && pos.Y < camera.pos.Y + 600)
                            {
                                spriteBatch.Draw(texture, pos - camera.pos, new Color(255, 255, 255, 100));
                            }
                        }
                        else if (tiles[x, y].Collision != TileCollision.Hidden && tiles[x, y].Collision != TileCollision.Destructed)
                        {
                            if (tiles[x, y].Collision == TileCollision.Illusion)
                            {
                                if(player.BoundingRectangle.Intersects(tiles[x, y].collisionBox))
                                {
                                    Vector2 pos = new Vector2(x, y) * Tile.Size;
                                    if (pos.X > camera.pos.X - 400 && pos.X < camera.pos.X + 800 && pos.Y > camera.pos.Y - 300 && pos.Y < camera.pos.Y + 600)
                                    {
                                        spriteBatch.Draw(texture, pos - camera.pos, new Color(255, 255, 255, 100));
                                    }
                                }
                                else
                                {
                                    Vector2 pos = new Vector2(x, y) * Tile.Size;
                                    if (pos.X > camera.pos.X - 400 && pos.X < camera.pos.X + 800 && pos.Y > camera.pos.Y - 300 && pos.Y < camera.pos.Y + 600)
                                    {
                                        spriteBatch.Draw(texture, pos - camera.pos, Color.White);
                                        spriteBatch.Draw(glowTexture, pos - camera.pos, new Color(255, 255, 255, (int)glow));
                                    }
                                }
                            }
                            else
                            {
                                Vector2 pos = new Vector2(x, y) * Tile.Size;
                                if (tiles[x, y].Texture != null)
                                {
                                    // Raises textures taller than a tile so their bottom edge
                                    // stays on the cell's bottom edge: a texture two tiles tall is
                                    // drawn one tile higher. The culling test below uses this
                                    // raised position.
                                    pos.Y -= tiles[x, y].Texture.Height - Tile.Size.Y;
                                }
                                if (pos.X > camera.pos.X - 400 && pos.X < camera.pos.X + 800 && pos.Y > camera.pos.Y - 300 && pos.Y < camera.pos.Y + 600)
                                {
                                    spriteBatch.Draw(texture, pos - camera.pos, Color.White);
                                    spriteBatch.Draw(glowTexture, pos - camera.pos, new Color(255, 255, 255, (int)glow));
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes one text file per object kind, named after the level name with the suffix _G, _E,
        /// _Gen, _Term or _Npc. Each file has one line per object in list order: pickup done flags,
        /// enemy hp, generator and terminal on flags, and NPC spoken flags. Lines are matched back
        /// to objects by position alone, so loading needs the same map to rebuild the same lists.
        /// </summary>
        public void SaveObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Waits until the storage container is open. The container is also returned through
            // the ref parameter and is disposed at the end of this method.
            IAsyncResult asyncResult = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
            asyncResult.AsyncWaitHandle.WaitOne();
            container = deviceManager.Device.EndOpenContainer(asyncResult);

            asyncResult.AsyncWaitHandle.Close();

            string path = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            container.CreateDirectory(path);
            Stream file = container.OpenFile(path + name + "_G.tea", FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(file);
            foreach(var g in gems)
            {
                sw.WriteLine(g.isDone);
            }
            sw.Close();
            file = container.OpenFile(path + name + "_E.tea", FileMode.OpenOrCreate);
            sw = new StreamWriter(file);
            foreach (var e in enemies)
            {
                sw.WriteLine(e.hp);
            }
            sw.Close();
            file = container.OpenFile(path + name + "_Gen.tea", FileMode.OpenOrCreate);
            sw = new StreamWriter(file);
            foreach (var g in generators)
            {
                sw.WriteLine(g.isOn);
            }
            sw.Close();
            file = container.OpenFile(path + name + "_Term.tea", FileMode.OpenOrCreate);
            sw = new StreamWriter(file); 
            foreach (var t in terminals)
            {
                sw.WriteLine(t.isOn);
            }
            sw.Close();
            file = container.OpenFile(path + name + "_Npc.tea", FileMode.OpenOrCreate);
            sw = new StreamWriter(file);
            foreach (var n in npcs)
            {
                sw.WriteLine(n.hasSpoken);
            }
            sw.Close();
            container.Dispose();
        }
        /// <summary>
        /// Reads the files SaveObjectData writes, in the same order. A file shorter than its list
        /// leaves the remaining objects as loaded, and a missing file is created empty, which
        /// changes nothing. A line that is not a valid bool or int makes Parse throw.
        /// </summary>
        public void LoadObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult asyncResult = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
            asyncResult.AsyncWaitHandle.WaitOne();
            container = deviceManager.Device.EndOpenContainer(asyncResult);

            asyncResult.AsyncWaitHandle.Close();

            string path = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            container.CreateDirectory(path);
            Stream file = container.OpenFile(path + name + "_G.tea", FileMode.OpenOrCreate);
            StreamReader sr = new StreamReader(file);
            foreach (var g in gems)
            {
                if(!sr.EndOfStream)
                {
                    g.isDone = bool.Parse(sr.ReadLine());
                }
            }
            sr.Close();
            file = container.OpenFile(path + name + "_E.tea", FileMode.OpenOrCreate);
            sr = new StreamReader(file);
            foreach (var e in enemies)
            {
                if (!sr.EndOfStream)
                {
                    // Every enemy line is read to keep later lines aligned, but only bosses get
                    // their saved hp back. Other enemies keep the hp they were created with.
                    if (e.isBoss)
                    {
                        e.hp = int.Parse(sr.ReadLine());
                    }
                    else
                    {
                        sr.ReadLine();
                    }
                }
            }
            sr.Close();
            file = container.OpenFile(path + name + "_Gen.tea", FileMode.OpenOrCreate);
            sr = new StreamReader(file);
            foreach (var g in generators)
            {
                if (!sr.EndOfStream)
                {
                    g.isOn = bool.Parse(sr.ReadLine());
                }
            }
            sr.Close();
            file = container.OpenFile(path + name + "_Term.tea", FileMode.OpenOrCreate);
            sr = new StreamReader(file);
            foreach (var t in terminals)
            {
                if (!sr.EndOfStream)
                {
                    t.isOn = bool.Parse(sr.ReadLine());
                }
            }
            sr.Close();
            file = container.OpenFile(path + name + "_Npc.tea", FileMode.OpenOrCreate);
            sr = new StreamReader(file);
            foreach (var n in npcs)
            {
                if (!sr.EndOfStream)
                {
                    n.hasSpoken = bool.Parse(sr.ReadLine());
                }
            }
            sr.Close();
            container.Dispose();
        }
    }
}
