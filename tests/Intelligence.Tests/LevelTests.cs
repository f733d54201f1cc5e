using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Intelligence;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StarCrossII;
using Xunit;

namespace Intelligence.Tests
{
    /// <summary>
    /// Playing a level: a small map is written to a temp file, built as Main builds one and put in
    /// Main, which then runs its Explore frames (Update; Draw only where bullets need their hit
    /// boxes, since Draw is slow under Xvfb).
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture f;

        public LevelTests(GameFixture fixture)
        {
            f = fixture;
        }

        private Player P => f.Get<Player>("player");

        /// <summary>A fresh game playing the given grid; the player stands at its 'X'.</summary>
        private Level Build(params string[] grid)
        {
            f.Reset();
            string path = Path.Combine(Path.GetTempPath(), "level-test-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, new[] { "Stars#BlueDepths", "", "", "", "", "", "Wall", "Ledge", "Crate", "Station" }.Concat(grid));
            Player player = P;
            f.Get<Level>("level").Dispose();
            Level level = new Level(f.Game.Services, path, 0, ref player);
            File.Delete(path);
            f.Set("level", level);
            player.Position = level.start;
            f.Call("LoadPlayerContent");
            Main.currentState = Main.CurrentState.Explore;
            Main.menuDelay = 0;
            return level;
        }

        private Achievement Medal(string name) =>
            f.Get<List<Achievement>>("achievements").First(a => a.handle == name);

        [Fact]
        public void PlayerRunsBothWaysJumpsHigherWhileJumpIsHeldAndTheCameraFollows()
        {
            Build("######",
                  "#....#",
                  "#....#",
                  "#X...#",
                  "######");
            f.Run(1);
            Assert.Equal(new Vector2(96, 256), P.Position);
            Assert.True(P.IsOnGround);

            f.Run(15, Keys.D);
            f.Run(10);
            float right = P.Position.X;
            Assert.True(right > 140, "D runs right: " + right);
            Assert.Equal(P.Position - new Vector2(400, 400), f.Get<Camera>("camera").pos);
            f.Run(5, Keys.A);
            f.Run(10);
            Assert.True(P.Position.X < right, "A runs left");

            float TopOfJump(int held)
            {
                float top = P.Position.Y;
                for (int i = 0; i < 60; i++)
                {
                    f.Run(1, i < held ? new[] { Keys.W } : new Keys[0]);
                    top = Math.Min(top, P.Position.Y);
                }
                Assert.Equal(256, P.Position.Y);
                return top;
            }
            float tap = TopOfJump(2), held = TopOfJump(40);
            Assert.True(tap < 256 && held < tap - 20, "tap " + tap + ", held " + held);
        }

        [Fact]
        public void EachTileKindBlocksCarriesOrDropsThePlayerAsHandleCollisionsSays()
        {
            // The kind stands in the player's way (column 3) and under the ledge he walks off
            // (column 4, one row down); he ends against the east wall or stopped at column 3.
            var expected = new Dictionary<char, string>
            {
                { '#', "blocked" }, { '*', "blocked" },
                { '-', "carried" }, { '@', "carried" }, { '$', "carried" },
                { '.', "dropped" }, { '&', "dropped" },
            };
            foreach (var kind in expected)
            {
                Build("######",
                      "#X." + kind.Key + ".#",
                      "####.#",
                      "####" + kind.Key + "#",
                      "#....#",
                      "######");
                f.Run(80, Keys.D);
                f.Run(20);
                Vector2 p = P.Position;
                string got = p.X < 192 && p.Y == 128 ? "blocked" : p.X > 256 && p.Y == 192 ? "carried"
                    : p.X > 256 && p.Y == 320 ? "dropped" : "at " + p;
                Assert.True(kind.Value == got, kind.Key + ": expected " + kind.Value + ", got " + got);
            }
        }

        [Fact]
        public void TempTileGivesWayAfterFourSecondsUnderfootAndComesBackFourSecondsLater()
        {
            Level level = Build("#####",
                                "#X..#",
                                "#$..#",
                                "#...#",
                                "#####");
            f.Run(240);
            Assert.Equal(TileCollision.Temp, level.tiles[1, 2].Collision);
            Assert.Equal(128, P.Position.Y);

            f.Run(40);
            Assert.Equal(TileCollision.TempOut, level.tiles[1, 2].Collision);
            Assert.Equal(256, P.Position.Y);

            f.Run(190);
            Assert.Equal(TileCollision.TempOut, level.tiles[1, 2].Collision);
            f.Run(40);
            Assert.Equal(TileCollision.Temp, level.tiles[1, 2].Collision);
        }

        [Fact]
        public void FadedTilesSwapEveryTwoAndAHalfSecondsLettingThePlayerThroughOnlyWhenFadedOut()
        {
            Level level = Build("#####",
                                "#X..#",
                                "#?..#",
                                "#...#",
                                "#####");
            f.Run(1);
            Assert.Equal(128, P.Position.Y); // FadedIn held him, then faded out
            Assert.Equal(TileCollision.FadedOut, level.tiles[1, 2].Collision);
            f.Run(40);
            Assert.Equal(256, P.Position.Y);
            f.Run(109);
            Assert.Equal(TileCollision.FadedOut, level.tiles[1, 2].Collision);
            f.Run(10);
            Assert.Equal(TileCollision.FadedIn, level.tiles[1, 2].Collision);

            // FadedIn is solid from below: the jump ends at the tile's bottom edge (192).
            float top = 256;
            for (int i = 0; i < 30; i++)
            {
                f.Run(1, Keys.W);
                top = Math.Min(top, P.Position.Y);
            }
            Assert.Equal(192 + 51, top);
        }

        [Fact]
        public void FloorEnemyTurnsAtAWallAndAtALedge()
        {
            // Husk at column 3: wall at column 2, floor missing at column 7; the player is far away.
            Level level = Build("####################",
                                "###a......#......X.#",
                                "#######.############",
                                "####################");
            Enemy husk = level.enemies[0];
            float min = husk.Position.X, max = min;
            for (int i = 0; i < 360; i++)
            {
                f.Run(1);
                min = Math.Min(min, husk.Position.X);
                max = Math.Max(max, husk.Position.X);
            }
            Assert.InRange(min, 192 - 11, 192 + 64 - 11); // leading edge stopped in front of the wall
            Assert.InRange(max, 448 - 11 - 64, 448 - 11 + 1);  // and before the missing floor
            Assert.True(husk.Position.X < max, "turned back at the ledge");

            // One with no voice cue, added as Main adds its own, turns at the wall and a second
            // later chases the player behind it again instead of walking on to the far wall.
            level = Build("##########",
                          "#X#......#",
                          "##########");
            Enemy mute = new Enemy(level, new Vector2(4 * 64 + 32, 128), "Enemies/Husk", null);
            level.enemies.Add(mute);
            max = 0;
            for (int i = 0; i < 300; i++)
            {
                f.Run(1);
                max = Math.Max(max, mute.Position.X);
            }
            Assert.InRange(max, 300, 400);
        }

        [Fact]
        public void SpikesAndEnemyContactCostHpThenGiveASecondOfInvincibility()
        {
            Build("######",
                  "#X%..#",
                  "######");
            for (int i = 0; i < 60 && P.hp == 75; i++)
                f.Run(1, Keys.D);
            Assert.Equal(74, P.hp);
            Assert.Equal(Player.CurrentState.Hit, P.currentState);
            Assert.Equal(1000, P.invincibleTimer);
            f.Run(1);
            Assert.Equal(50, P.flashColor.A);
            f.Run(55);
            Assert.Equal(74, P.hp); // still on the spikes, but invincible
            f.Run(15);
            Assert.Equal(73, P.hp);

            // Contact: the Husk's baseAttack 5 minus suit level 3.
            Build("######",
                  "#X.a.#",
                  "######");
            P.level = 3;
            for (int i = 0; i < 120 && P.hp == 75; i++)
                f.Run(1);
            Assert.Equal(73, P.hp);
            Assert.Equal(Player.CurrentState.Hit, P.currentState);
            Assert.Equal(1000, P.invincibleTimer);
        }

        [Fact]
        public void FallingBelowTheMapOrLosingTheLastHpIsGameOver()
        {
            Build("#####",
                  "#X..#",
                  "#.###");
            for (int i = 0; i < 60 && Main.currentState == Main.CurrentState.Explore; i++)
                f.Run(1);
            Assert.Equal(Main.CurrentState.GameOver, Main.currentState);
            Assert.False(P.IsAlive);

            Build("#####",
                  "#X%.#",
                  "#####");
            P.hp = 1;
            for (int i = 0; i < 60 && Main.currentState == Main.CurrentState.Explore; i++)
                f.Run(1, Keys.D);
            Assert.Equal(Main.CurrentState.GameOver, Main.currentState);
            Assert.Equal(0, P.hp);
            Assert.False(P.IsAlive);
        }

        [Fact]
        public void TwoLightsPushAnEnemyBelowZeroHpItStillDiesDropsAndTheBarrierOpens()
        {
            // Screamer Pup (3 hp) between two lights; they hurt only once every generator runs.
            Level level = Build("#########",
                                "#XVLgL!.#",
                                "#########");
            Enemy pup = level.enemies[0];
            IList drops = (IList)typeof(Level).GetField("drops", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
            f.Run(5);
            Assert.Equal(3, pup.hp);

            level.generators[0].isOn = true;
            f.Run(1);
            Assert.Equal(1, pup.hp);
            Assert.Equal(TileCollision.TillEnemiesGone, level.tiles[6, 1].Collision);
            f.Run(1);
            Assert.Equal(-1, pup.hp);
            Assert.True(pup.isDone);
            Assert.Single(drops);
            Assert.Equal(TileCollision.Passable, level.tiles[6, 1].Collision);
            Assert.True(level.stageCleared);
        }

        [Fact]
        public void BeamSpendsEnergyBreaksACrateStopsAtAWallAndEnergyReturnsAtAGenerator()
        {
            Level level = Build("########",
                                "#XV*#..#",
                                "########");
            Weapon beam = P.weapons[0];
            f.Run(16); // the first reload
            f.Run(8, true, Keys.Space);
            Assert.Equal(74, P.ep); // one shot: the reload holds the second
            Assert.Equal(TileCollision.Destructed, level.tiles[3, 1].Collision);
            Assert.Empty(beam.bullets);

            P.ep = 0;
            f.Run(20, Keys.Space);
            Assert.Empty(beam.bullets); // no energy, no shot

            P.ep = 75;
            f.Run(9, true, Keys.Space);
            Assert.Single(beam.bullets); // in the broken crate's column, flying on
            f.Run(6, true);
            Assert.Empty(beam.bullets); // stopped by the wall long before its 800 ms
            Assert.Equal(TileCollision.Impassable, level.tiles[4, 1].Collision);

            f.Run(40, Keys.D);
            Assert.True(P.Position.X > 220, "walks into the broken crate's column");

            P.ep = 50;
            level.generators[0].isOn = true;
            f.Run(5);
            Assert.Equal(55, P.ep);
        }

        [Fact]
        public void PickedUpShotgunIsSelectedWithRightControlFiresThreeAndSpendsAmmo()
        {
            Build("########",
                  "#XZ....#",
                  "########");
            f.Run(12, Keys.D);
            f.Run(5);
            Assert.Equal("Sonic Shotgun", P.weapons[1].name);
            f.Run(1, true); // the HUD finds no icon, so Main reloads the weapons' textures

            f.Run(1, Keys.RightControl);
            f.Run(20, Keys.RightControl); // held: the new weapon's 500 ms wait stops more switching
            Assert.Equal(1, P.selectedWeapon);
            Weapon shotgun = P.weapons[1];
            f.Run(15);
            f.Run(1, Keys.Space);
            Assert.Equal(3, shotgun.bullets.Count);
            Assert.Equal(29, shotgun.ammo);
            Assert.Equal(73, P.ep);

            shotgun.ammo = 0;
            f.Run(40, Keys.Space);
            Assert.Empty(shotgun.bullets); // no ammo, no shot, and no energy spent
            Assert.Equal(73, P.ep);
            shotgun.ammo = 29;

            f.Get<SpaceAdventure.System>("system").variables[6] = 1;
            f.Run(40);
            f.Run(1, Keys.Space);
            Assert.Equal(3, shotgun.bullets.Count);
            Assert.Equal(29, shotgun.ammo);

            f.Run(40);
            f.Run(1, Keys.RightControl);
            Assert.Equal(0, P.selectedWeapon);
        }

        /// <summary>Picks up the Sonic Shotgun, waits out its reload and fires one blast.</summary>
        private void FireShotgunOnce()
        {
            P.weapons.Add(new Weapon("Sonic Shotgun"));
            P.selectedWeapon = 1;
            f.Call("LoadPlayerContent");
            f.Run(38); // the shotgun's reload
            f.Run(1, true, Keys.Space);
            f.Run(20, true);
        }

        [Fact]
        public void ShotgunBlastPassesAFriendlyNpcAndKillsAnEnemyCountingTheKillMedals()
        {
            Level level = Build("##########",
                                "#X.1.a...#",
                                "##########");
            string[] kills = { "Shade Hunter", "Monster Masher", "Evil Purged", "Galactic Savior" };
            int[] before = kills.Select(k => Medal(k).variable).ToArray();
            Enemy husk = level.enemies[0], clyde = level.npcs[0];
            husk.hp = 4; // wounded: the second pellet kills, the third hits the dead husk

            FireShotgunOnce();

            Assert.Equal(10, clyde.hp);
            Assert.Equal(0, husk.hp);
            Assert.True(husk.isDone);
            Assert.Equal(before.Select(v => v + 1), kills.Select(k => Medal(k).variable));
        }

        [Fact]
        public void EachShotgunPelletHitsOnlyOnce()
        {
            Level level = Build("##########",
                                "#X..c....#",
                                "##########");
            Enemy thrall = level.enemies[0];

            FireShotgunOnce();

            Assert.Equal(10 - 3 * 2, thrall.hp);
        }

        [Fact]
        public void PickupsAddBoltsCreditsHpEpSpeedJumpAndWeaponsAndRaiseTheirMedals()
        {
            Level level = Build("############",
                                "#Xhe.GMJZHE#",
                                "############");
            typeof(Level).GetMethod("LoadDropTile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(level, new object[] { "C", 1, 1 }); // a credit card dropped onto the player
            string[] medals = { "Speedy Shoes", "Rocket Boots", "Scavenger", "Recycler", "The Classic" };
            foreach (string m in medals)
                Medal(m).variable = 0;
            var system = f.Get<SpaceAdventure.System>("system");
            P.hp = 10;
            P.ep = 10;
            f.Run(2); // he comes alive, then picks up
            Assert.Equal(5, system.money); // picked up where it lies, inside his box

            f.Run(30, Keys.D); // over the battery and the fuse: 10, 20 or 30 each
            Assert.Contains(P.hp, new[] { 20, 30, 40 });
            Assert.Contains(P.ep, new[] { 20, 30, 40 });

            f.Run(200, Keys.D);
            Assert.Equal(5, system.money);
            Assert.Equal(1, system.bolts);
            Assert.Equal(250 + 32, P.MaxMoveSpeed);
            Assert.Equal(0.65f + 0.65f, P.MaxJumpTime);
            Assert.Equal("Sonic Shotgun", P.weapons[1].name);
            Assert.Equal(new[] { 80, 80, 80, 80 }, new[] { P.maxHp, P.hp, P.maxEp, P.ep });
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { 0, 1, 3, 4 }.Select(i => system.variables[i]));
            Assert.All(medals, m => Assert.Equal(1, Medal(m).variable));
        }
    }
}
