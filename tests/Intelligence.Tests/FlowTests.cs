/*
 * Drives the whole game through the fixture shared by the Game collection: each step runs frames
 * with keys held, then the test reads Main's static state and the objects fetched from the game by
 * field name. The helpers build on each other. Tap and TapUntil press a key for one frame and
 * wait. ToTitle resets and reaches the title, NewGame goes on to the Docks, and ToSaveMenu stands
 * on its save point. Tests that block StorageDevice.StorageRoot, fill the save folder or change
 * Guide put things back in finally blocks, because later tests use the same game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using TEA;
using Xunit;
using SysData = SpaceAdventure.System;

namespace Intelligence.Tests
{
    /// <summary>Main's flow: logo, title, new game, credits, storage device, trial, game over,
    /// game finished, fullscreen and music.</summary>
    [Collection("Game")]
    public class FlowTests
    {
        private readonly GameFixture f;

        public FlowTests(GameFixture fixture)
        {
            f = fixture;
        }

        private static Main.CurrentState State => Main.currentState;
        /// <summary>
        /// Each of these calls f.Get on every use, so a test sees objects the game has replaced,
        /// such as the new Player after a restart.
        /// </summary>
        private Player Player => f.Get<Player>("player");
        private Level Level => f.Get<Level>("level");
        private Title Title => f.Get<Title>("title");
        private Menu Menu => f.Get<Menu>("menu");
        private SysData Sys => f.Get<SysData>("system");
        private string Music => f.Get<Sound>("sound").bgm.Name;
        private StorageDeviceManager Devices => f.Get<StorageDeviceManager>("deviceManager");
        /// <summary>
        /// The save files and MapData folders these tests check sit under this folder inside the
        /// storage root.
        /// </summary>
        private string SaveDir => Path.Combine(f.SaveRoot, "AfterDusk", "AfterDusk", "Data", "SavedGames");

        /// <summary>
        /// Game's private exit flag, read and cleared by TakeExitRequest.
        /// </summary>
        private static readonly FieldInfo shouldExit =
            typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Lets time pass: one Update of that many ms on menus, 16 ms frames in a level
        /// (its physics needs short steps).</summary>
        private void Wait(int ms)
        {
            // ms / 16 drops the remainder, so Wait(350) in a level runs 21 frames, 336 ms in all.
            if (State == Main.CurrentState.Explore)
                f.Step(ms / 16);
            else
                f.Wait(ms);
        }

        /// <summary>Holds the key for one frame, then waits out the screens' input delays.</summary>
        private void Tap(Keys key, int ms = 350)
        {
            // The default 350 ms outlasts the 250 ms and 300 ms cooldowns of NameSelector and
            // Title, so the next press is read.
            f.Step(1, key);
            Wait(ms);
        }

        private void TapUntil(Keys key, Func<bool> done, int tries = 10)
        {
            // done is checked right after the press and before the wait, so the frame that changes
            // the state ends the loop. After tries presses (10 by default), the test fails and
            // reports the state it is stuck in.
            for (int i = 0; i < tries; i++)
            {
                f.Step(1, key);
                if (done())
                    return;
                Wait(350);
            }
            Assert.Fail("still " + State + " after pressing " + key);
        }

        /// <summary>A fresh game: the logo skipped and Space pressed on the Start screen.</summary>
        private void ToTitle()
        {
            f.Reset();
            // Each of these presses lasts one frame, and the title is expected right after the
            // second.
            f.Step(1, Keys.Escape);
            f.Step(1, Keys.Space);
            Assert.Equal(Main.CurrentState.Title, State);
            Wait(350); // the title's own delay may still run from an earlier visit
        }

        /// <summary>Calls Main.LoadNextLevel(string, int), the overload exits use.</summary>
        private void EnterLevel(string name, int entry)
        {
            // LoadNextLevel is private and overloaded, so the call looks it up by its (string,
            // int) parameter types.
            typeof(Main).GetMethod("LoadNextLevel", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(string), typeof(int) }, null).Invoke(f.Game, new object[] { name, entry });
        }

        /// <summary>New Game, the "Start" story board, the name entry confirmed as it is.</summary>
        private void NewGame()
        {
            ToTitle();
            Tap(Keys.Enter, 700);
            TapUntil(Keys.Space, () => State == Main.CurrentState.NameSelection);
            // 600 ms outlasts the 500 ms cooldown NameSelector starts with, so the next Space is
            // read.
            Wait(600);
            TapUntil(Keys.Space, () => State == Main.CurrentState.Explore);
        }

        /// <summary>A new game, standing on the Docks' save point and pressing P.</summary>
        private void ToSaveMenu()
        {
            NewGame();
            // This puts the player on the Docks' save point. IsOnGround confirms it has landed
            // within ten frames, before P opens the menu on its Save page.
            Player.Position = new Vector2(800, 560);
            f.Step(10);
            Assert.True(Player.IsOnGround);
            Tap(Keys.P);
            Assert.Equal(Main.CurrentState.Menu, State);
            Assert.Equal(Menu.MenuState.Save, Menu.current_state);
        }

        private bool TakeExitRequest()
        {
            // Clearing _suppressDraw as well lets later frames of the shared game be drawn again.
            bool requested = (bool)shouldExit.GetValue(f.Game);
            shouldExit.SetValue(f.Game, false);
            typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f.Game, false);
            return requested;
        }

        [Fact]
        public void LogoEndsByItselfAfterItsDurationOnTheTrialStartScreen()
        {
            // This test needs real time, because VideoPlayer times playback with a Stopwatch, not
            // game time. Each frame therefore sleeps 100 ms, and the loop gives up after 6 s.
            f.Reset();
            Stopwatch clock = Stopwatch.StartNew();
            while (State == Main.CurrentState.Movie && clock.ElapsedMilliseconds < 6000)
            {
                f.Step(1);
                Thread.Sleep(100);
            }
            Assert.Equal(Main.CurrentState.Start, State);
            Assert.InRange(clock.ElapsedMilliseconds, 2900, 6000);
            // Guide.IsTrialMode is true by default, so the game starts in trial mode.
            Assert.True(Main.trialMode);
        }

        [Fact]
        public void TitleCursorClampsLoadListsFiveSlotsBackReturnsAndExitAsksToQuit()
        {
            ToTitle();
            // Up on row 0 stays at 0, and five Downs stop at row 3, Credits, the last row of the
            // main list.
            Tap(Keys.Up, 200);
            Assert.Equal(0f, Title.pos.Y);
            for (int i = 0; i < 5; i++)
                Tap(Keys.Down, 200);
            Assert.Equal(3f, Title.pos.Y);
            // Two Ups from row 3 reach row 1, Load Game, so Title handles the Enter itself and
            // opens the slot list.
            Tap(Keys.Up, 200);
            Tap(Keys.Up, 200);

            Tap(Keys.Enter);
            Assert.Equal(Title.TitleState.Load, Title.titlestate);
            Assert.Equal(Main.CurrentState.Title, State);
            Assert.Equal(5, Sys.saveFiles.Count);
            // Six Downs on the five-slot list stop at row 4.
            for (int i = 0; i < 6; i++)
                Tap(Keys.Down, 200);
            Assert.Equal(4f, Title.pos.Y);

            // Back returns to the main list with the cursor on Load Game.
            Tap(Keys.Back);
            Assert.Equal(Title.TitleState.Main, Title.titlestate);
            Assert.Equal(1f, Title.pos.Y);

            // Game.Exit only sets a flag that Game.Tick acts on; the tests never tick, and the
            // flag is cleared so the shared game stays open.
            Tap(Keys.Down);
            // Down from row 1 reaches Exit on row 2, and Main acts on Enter there in the same
            // frame.
            f.Step(1, Keys.Enter);
            Assert.True(TakeExitRequest());
        }

        [Fact]
        public void NewGameEmptiesMapDataThenStoryBoardNameEntryAndTheDocksStartScene()
        {
            ToTitle();
            // The file is written before New Game, and the check after Enter shows that New Game
            // deletes it.
            string mapData = Path.Combine(SaveDir, "MapData");
            Directory.CreateDirectory(mapData);
            File.WriteAllText(Path.Combine(mapData, "Blue Scar - Hold_G.tea"), "True");

            Tap(Keys.Enter, 700);
            Assert.Equal(Main.CurrentState.StoryBoard, State);
            Assert.False(File.Exists(Path.Combine(mapData, "Blue Scar - Hold_G.tea")));
            TapUntil(Keys.Space, () => State == Main.CurrentState.NameSelection);
            Wait(600);

            // Space right after five Backs leaves the state at NameSelection. NameSelector refuses
            // an empty name, so this shows the name is now empty.
            for (int i = 0; i < 5; i++)
                Tap(Keys.Back, 300);
            Tap(Keys.Space, 300);
            Assert.Equal(Main.CurrentState.NameSelection, State);
            // Enter adds A at (0, 0), Right moves to B and Enter adds it, giving "AB". Each tap
            // waits 300 ms, which passes the 250 ms and 150 ms cooldowns.
            Tap(Keys.Enter, 300);
            Tap(Keys.Right, 300);
            Tap(Keys.Enter, 300);
            // The confirming Space lasts one frame, and the state is checked at once.
            f.Step(1, Keys.Space);

            Assert.Equal(Main.CurrentState.Explore, State);
            Assert.Equal("AB", Player.name);
            Assert.Equal("Century Station - Docks", Level.name);
            Assert.Equal("Start", Level.scene.handle);
            Assert.True(Level.scene.on);
            // The story board gave back the music that played before it: the level's.
            Assert.Equal(Level.music, Music);

            // A board whose last page has one caption pages to its end like any other.
            string name = "Short " + Guid.NewGuid().ToString("N");
            string file = Path.Combine("Data", "StoryBoards", name + ".txt");
            File.WriteAllLines(file, new[] { "Intro", "One", "Two", "Three", "Intro", "Four" });
            try
            {
                f.Call("LoadStoryBoard", name, "Station");
                TapUntil(Keys.Space, () => State != Main.CurrentState.StoryBoard);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CreditsSkipOnlyAfterTheFirstSecondAndReturnToTheTitleWithItsMusic()
        {
            ToTitle();
            // Playing Station first lets the end of the test show that leaving the credits brings
            // back the music that played before them.
            f.Get<Sound>("sound").PlayMusic("Station");
            // Three Downs reach Credits on row 3, and Main handles Enter there in the same frame.
            for (int i = 0; i < 3; i++)
                Tap(Keys.Down, 200);
            f.Step(1, Keys.Enter);
            Assert.Equal(Main.CurrentState.Credits, State);
            Assert.Equal("End Credits", f.Get<Credits>("credits").name);
            Assert.Equal("Forgotten Land", Music);

            // At 900 ms Back is still ignored. After 100 ms more, past the first second, Back ends
            // the credits.
            Wait(900);
            f.Step(1, Keys.Back);
            Assert.Equal(Main.CurrentState.Credits, State);
            Wait(100);
            f.Step(1, Keys.Back);

            Assert.Equal(Main.CurrentState.Title, State);
            Assert.Equal("Station", Music);
        }

        [Fact]
        public void EnteringALevelPlaysItsMusicAndFadesFromTheLastFrameShown()
        {
            NewGame();
            // 800 by 600 is the back buffer size that the last test of this class checks.
            Color[] shown = new Color[800 * 600];
            f.Game.GraphicsDevice.GetBackBufferData(shown);
            Assert.Contains(shown, c => c != shown[0]); // the level was drawn, not a blank screen

            // The fade must start from the frame last shown, pixel for pixel, and the level's
            // music must already be playing.
            EnterLevel("Blue Scar - Chamber A", 0);

            Assert.Equal(Main.CurrentState.Transition, State);
            Color[] fadeStart = new Color[800 * 600];
            f.Get<Transition>("transition").screen.GetData(fadeStart);
            Assert.Equal(shown, fadeStart);
            Assert.Equal("Caverns", Level.music);
            Assert.Equal(Level.music, Music);

            // The texture is kept to check that entering another level disposes the previous
            // fade's screen.
            Texture2D snapshot = f.Get<Transition>("transition").screen;
            EnterLevel("Century Station - Docks", 0);
            Assert.True(snapshot.IsDisposed); // the next fade lets the last one's go
        }

        [Fact]
        public void TrialModeLoadsNothingFromAUsedSlotAndAPaidGameLoadsIt()
        {
            ToSaveMenu();
            // Enter on the save menu writes slot 0. The position is kept to compare with the one
            // after loading.
            Tap(Keys.Enter);
            Assert.True(File.Exists(Path.Combine(SaveDir, "system_0.tea")));
            Vector2 saved = Player.Position;

            ToTitle();
            // Down and Enter open the slot list. Slot 0 now has a non-zero hoursSaved, so it
            // counts as used.
            Tap(Keys.Down);
            Tap(Keys.Enter);
            Assert.NotEqual(0, Sys.saveFiles[0].hoursSaved);
            // In trial mode, Enter on the used slot leaves the title on its slot list.
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Title, State);
            Assert.Equal(Title.TitleState.Load, Title.titlestate);

            try
            {
                // Main.trialMode turns false on the next Enter, so Main reads Guide again when a
                // slot is chosen. The finally block restores the default for later tests.
                Guide.SimulateTrialMode = false;
                f.Step(1, Keys.Enter);
                Assert.False(Main.trialMode);
                Assert.Equal(Main.CurrentState.Explore, State);
                Assert.Equal(saved, Player.Position);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void CancelledSelectorClosesTheTitleLoadScreenAndPromptsAgain()
        {
            ToTitle();
            Tap(Keys.Down);
            Tap(Keys.Enter);
            Assert.Equal(Title.TitleState.Load, Title.titlestate);

            // A regular file in the path stops CreateDirectory in BeginShowSelector, so the
            // selector returns no device.
            string blocker = f.SaveRoot + "-file";
            File.WriteAllText(blocker, "");
            try
            {
                // A root under a regular file cannot be made: the selector gives no device.
                StorageDevice.StorageRoot = Path.Combine(blocker, "root");
                Devices.PromptForDevice();
                // The selector finishes inside Update, so every frame with a pending prompt tries
                // again and fails while the root is blocked.
                f.Step(3);
                Assert.Null(Devices.Device);
                Assert.Equal(Title.TitleState.Main, Title.titlestate);
                Assert.Equal(Main.CurrentState.Title, State);
            }
            finally
            {
                // With the root restored, the next prompt succeeds.
                StorageDevice.StorageRoot = f.SaveRoot;
                File.Delete(blocker);
            }
            // Main answered Force, so the manager keeps prompting and now gets the device.
            f.Step(1);
            Assert.NotNull(Devices.Device);
        }

        [Fact]
        public void DisconnectClosesTheSaveMenuAndPromptsUntilTheFolderCanBeMadeAgain()
        {
            ToSaveMenu();
            // Deleting the folder makes IsConnected false. The file put in its place makes each
            // new prompt fail, so Device stays null.
            Directory.Delete(f.SaveRoot, true);
            // A file where the folder was: the device is gone and cannot be made again.
            File.WriteAllText(f.SaveRoot, "");
            try
            {
                f.Step(3);
                Assert.Null(Devices.Device);
                // Losing the device closes the save menu: the game is back in Explore, and the
                // menu is on its Hub page.
                Assert.Equal(Main.CurrentState.Explore, State);
                Assert.Equal(Menu.MenuState.Hub, Menu.current_state);
            }
            finally
            {
                File.Delete(f.SaveRoot);
            }
            // Once the file is gone, the next prompt creates the folder again.
            f.Step(1);
            Assert.NotNull(Devices.Device);
            Assert.True(Directory.Exists(f.SaveRoot));
        }

        [Fact]
        public void FallingOffTheMapShowsGameOverThenBackQuitsAndEnterStartsAFreshGame()
        {
            NewGame();
            // A y position this far past Level.Height * 64 counts as off the map, and one frame is
            // enough for Game Over.
            Player.Position = new Vector2(800, Level.Height * 64 + 200);
            f.Step(1);
            Assert.Equal(Main.CurrentState.GameOver, State);

            // An Enter right away is ignored. The 700 ms wait passes Game Over's input delay
            // before Back is pressed.
            f.Step(1, Keys.Enter);
            Assert.Equal(Main.CurrentState.GameOver, State);
            Wait(700);
            f.Step(1, Keys.Back);
            Assert.True(TakeExitRequest());

            // Enter restarts at the logo movie with a new Player object, which the Player property
            // picks up because it fetches the field again.
            Player dead = Player;
            f.Step(1, Keys.Enter);
            Assert.Equal(Main.CurrentState.Movie, State);
            Assert.NotSame(dead, Player);
        }

        [Fact]
        public void SaviorAEndsThroughCreditsAndStoryBoardToVictoryThenTheEndingSave()
        {
            NewGame();
            EnterLevel("Blue Scar - Chamber A", 0);
            Main.currentState = Main.CurrentState.Explore; // the fade is not awaited
            // The bolts are set to 50 and the scene to a finished "Savior A". The later checks
            // show that the ending changes bolts to 200 and money to 0.
            Sys.bolts = 50;
            Level.scene = new Scene("Savior A") { on = false, end = true };
            f.Step(1);

            Assert.Equal(Main.CurrentState.StoryBoard, State);
            Assert.Equal("Forgotten Land", Music);
            TapUntil(Keys.Space, () => State == Main.CurrentState.Credits);
            // The two waits, 1099 ms in all, pass the credits' first second, so Back ends them.
            Wait(999);
            Wait(100);
            f.Step(1, Keys.Back);
            Assert.Equal(Main.CurrentState.GameFinished, State);
            Assert.Equal("Caverns", Music);

            // This file is written before the ending save, which must not copy it into MapData_0.
            string mapData = Path.Combine(SaveDir, "MapData");
            Directory.CreateDirectory(mapData);
            File.WriteAllText(Path.Combine(mapData, "Blue Scar - Hold_G.tea"), "True");
            TapUntil(Keys.Space, () => State == Main.CurrentState.Menu);
            Assert.Equal(Menu.MenuState.EndingSave, Menu.current_state);
            // vPlayer is fetched as dynamic, and its State is cast back to MediaState.
            Assert.Equal(MediaState.Stopped, (MediaState)f.Get<dynamic>("vPlayer").State); // the reset's logo
            Assert.Equal(1, Sys.variables[5]);
            Assert.Equal(200, Sys.bolts);
            Assert.Equal(0, Sys.money);

            // Enter saves to slot 0, and Back afterwards leaves the ending save for a fresh start
            // at the logo movie.
            Tap(Keys.Enter);
            Assert.True(File.Exists(Path.Combine(SaveDir, "system_0.tea")));
            Assert.False(File.Exists(Path.Combine(SaveDir, "MapData_0", "Blue Scar - Hold_G.tea")));

            f.Step(1, Keys.Back);
            Assert.Equal(Main.CurrentState.Movie, State);
        }

        [Fact]
        public void F1TurnsFullscreenOnAndALaterPressOff()
        {
            ToTitle();
            GraphicsDeviceManager graphics = f.Get<GraphicsDeviceManager>("graphics");
            try
            {
                // Fullscreen ends up on although F1 is held for five frames, so a held key toggles
                // it once. After 400 ms, a new press turns it off.
                f.Step(5, Keys.F1);
                Assert.True(graphics.IsFullScreen);
                Wait(400);
                f.Step(1, Keys.F1);
                Assert.False(graphics.IsFullScreen);
            }
            finally
            {
                // Restoring the window in finally keeps a failed check from leaving the shared
                // game fullscreen.
                graphics.IsFullScreen = false;
                graphics.ApplyChanges();
            }
            Assert.Equal(800, f.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        }
    }
}
