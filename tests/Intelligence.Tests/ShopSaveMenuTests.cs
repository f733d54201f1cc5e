/*
 * Tests the vendors, the save point and its files, the in-game menu and the medals by driving the
 * one shared Main through the GameFixture's frames and reflection. Three helpers pace the input:
 * Tap presses keys one at a time with idle frames between them, Answer holds a key until the shop
 * changes state, and Ink draws a frame and counts pixels of one colour in a rectangle of the back
 * buffer. The fixture is shared by the whole collection, so tests that change process-wide state
 * (the current culture, Main.screenSize, the achievement files) restore it in finally blocks.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using StarCrossII;
using TEA;
using Xunit;

namespace Intelligence.Tests;

/// <summary>Vendors, the save point and its files, the in-game menu and medals.</summary>
[Collection("Game")]
public class ShopSaveMenuTests : PlayTests
{
    public ShopSaveMenuTests(GameFixture fixture) : base(fixture)
    {
    }

    private Shop Shop => f.Get<Shop>("shop");
    private Menu Menu => f.Get<Menu>("menu");
    /// <summary>
    /// The save files are written under the fixture's temporary SaveRoot, so the tests can read and
    /// overwrite them directly here.
    /// </summary>
    private string SaveDir => Path.Combine(f.SaveRoot, "AfterDusk", "AfterDusk", "Data", "SavedGames");

    /// <summary>Presses the keys in turn, each for a frame then waiting out the menu's timer.</summary>
    private void Tap(params Keys[] keys)
    {
        foreach (Keys key in keys)
        {
            // Each key is held for one frame and then released for 20 frames (320 ms at 16 ms a
            // frame), which is enough for the menu's input timer to run out.
            f.Run(1, key);
            f.Run(20);
        }
    }

    /// <summary>
    /// For example, Times(3, Keys.Down) gives three Downs, which Tap presses one after another.
    /// </summary>
    private static Keys[] Times(int n, Keys key) => Enumerable.Repeat(key, n).ToArray();

    /// <summary>Holds the key until the shop answers (its first half second is locked).</summary>
    private void Answer(Keys key = Keys.Space)
    {
        // The state on entry is the one being waited on; the loop ends on the first frame the shop
        // leaves it. The 40-frame cap (640 ms) covers the half-second lock, and a shop that never
        // answers is caught by the caller's next assert.
        Shop.CurrentState offer = Shop.currentState;
        for (int i = 0; i < 40 && Shop.currentState == offer; i++)
            f.Run(1, key);
    }

    /// <summary>Draws a frame and counts the pixels in the font's colour (or the given one)
    /// inside r.</summary>
    private int Ink(Rectangle r, Color? ink = null)
    {
        // Draw is called directly so the back buffer holds a current frame. The buffer is read as
        // 800×600, so pixel (x, y) is at x + 800 * y, and only exact colour matches count.
        f.Call("Draw", GameFixture.Frame);
        Color[] shown = new Color[800 * 600];
        f.Game.GraphicsDevice.GetBackBufferData(shown);
        return Enumerable.Range(r.Top, r.Height).Sum(y => Enumerable.Range(r.Left, r.Width)
            .Count(x => shown[x + 800 * y] == (ink ?? new Color(200, 150, 35))));
    }

    [Fact]
    public void VendorsRefillHealthAndAmmoForCreditsAndUpgradeTheSuitForBolts()
    {
        Fresh();
        // 23 missing hp costs 23 / 5 = 4 credits, so the 4 credits here pay for the refill exactly
        // and leave 0.
        P.hp = P.maxHp - 23; // a credit per 5 missing hp, rounded down
        Sys.money = 4;
        Use(L.healthVendors[0]);
        Assert.Equal(Shop.CurrentState.Item, Shop.currentState);
        Answer();
        Assert.Equal(Shop.CurrentState.Exit, Shop.currentState);
        Assert.Equal((P.maxHp, 0), (P.hp, Sys.money));
        // 70 frames (1120 ms) give the shop time to close and return to Explore before the next
        // vendor is used.
        f.Run(70);

        Use(L.ammoVendors[0]);
        Assert.Equal(Main.CurrentState.Explore, State); // the Beam uses no ammo
        P.weapons.Add(new Weapon("Sonic Shotgun"));
        P.selectedWeapon = 1;
        f.Call("LoadPlayerContent");
        Use(L.ammoVendors[0]);
        Assert.Equal(Main.CurrentState.Explore, State); // full
        Weapon gun = P.weapons[1];
        gun.ammo = 10;
        // Integer arithmetic: the refill cost is the missing ammo times attack times shots,
        // divided by 10, so the purchase leaves the money at exactly 0.
        Sys.money = (gun.maxAmmo - 10) * gun.attack * gun.numShots / 10; // the price shown
        Use(L.ammoVendors[0]);
        Assert.Equal(Shop.CurrentState.Ammo, Shop.currentState);
        Answer();
        Assert.Equal((gun.maxAmmo, 0), (gun.ammo, Sys.money));
        f.Run(70);

        Sys.bolts = 25; // 10 bolts at suit level 1, then 15
        // Both medals are zeroed so that after two upgrades their counts are exactly 2.
        Medal("Professional").variable = Medal("Military Grade").variable = 0;
        for (int level = 2; level <= 3; level++)
        {
            Use(L.armorVendors[0]);
            Assert.Equal(Shop.CurrentState.Armor, Shop.currentState);
            Answer();
            Assert.Equal(level, P.level);
            f.Run(70);
        }
        Assert.Equal((0, 2, 2, 2), (Sys.bolts, Sys.variables[2], Medal("Professional").variable, Medal("Military Grade").variable));
    }

    [Fact]
    public void ShortFundsShowInsufficientFundsBackCancelsAndEitherClosesWhenItsTimerRunsOut()
    {
        Fresh();
        P.hp = P.maxHp - 10;
        Sys.money = 1;
        Use(L.healthVendors[0]);
        Answer();
        Assert.Equal(Shop.CurrentState.Error, Shop.currentState); // "Insufficient Funds!"
        Assert.Contains("cancel", Sfx);
        Assert.Equal((P.maxHp - 10, 1), (P.hp, Sys.money));
        // The error screen is still up after 60 frames and gone 5 frames later, so its timer runs
        // out between 960 and 1040 ms.
        f.Run(60);
        Assert.Equal(Main.CurrentState.Shop, State);
        f.Run(5);
        Assert.Equal(Main.CurrentState.Explore, State);

        Sys.bolts = 10;
        Use(L.armorVendors[0]);
        // Back refuses the upgrade, and the last assert checks that neither the suit level nor the
        // bolts changed.
        Answer(Keys.Back);
        Assert.Equal(Shop.CurrentState.Exit, Shop.currentState);
        f.Run(65);
        Assert.Equal(Main.CurrentState.Explore, State);
        Assert.Equal((1, 10), (P.level, Sys.bolts));
    }

    [Fact]
    public void SaveListsTheSlotWithLevelAndTimeAndItsFilesReadBackEveryFieldUnderACommaCulture()
    {
        Fresh();
        Rectangle screen = Main.screenSize;
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // German formatting uses a decimal comma, so 282.5 and the quarter-pixel position only
            // read back correctly if the files write and parse numbers without depending on the
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            L.generators[0].isOn = true;
            Use(L.saves[0]);
            Assert.Equal(Menu.MenuState.Save, Menu.current_state);
            P.name = "Ada";
            (P.hp, P.maxHp, P.ep, P.maxEp, P.level, P.MaxMoveSpeed, P.MaxJumpTime) = (40, 80, 30, 85, 3, 282.5f, 0.65f);
            P.weapons.Add(new Weapon("Auto Rifle") { ammo = 7, reloadRate = 75, attack = 4 });
            (Sys.bolts, Sys.money, Sys.variables[5], Sys.variables[99]) = (12, 345, 1, 7);
            Menu.playerColor = new Color(10, 20, 30);
            // An unusual screen rectangle is saved here; it is cleared before loading so the later
            // assert shows that Load put it back.
            Main.screenSize = new Rectangle(30, 28, 740, 545);
            P.Position += new Vector2(0.25f, 0); // between pixels, as running can leave him
            // Down moves to slot 1 and Enter saves there, which is why saveFiles[1] is checked.
            Tap(Keys.Down);
            f.Run(1, Keys.Enter);
            var slot = Sys.saveFiles[1];
            Assert.Equal(("Century Station - Docks", P.Position, Menu.hours_played, Menu.seconds_played),
                (slot.levelName, slot.playerPos, slot.hoursSaved, slot.secondsSaved));

            // New System, Menu and Player objects load the slot, so every compared value has to
            // come from the files and not from the shared game.
            var back = new SpaceAdventure.System();
            var menu = new Menu("");
            Player p = new Player();
            Main.screenSize = Rectangle.Empty;
            StorageContainer c = null;
            back.Load(1, menu, ref p, ref c, Devices);
            Assert.Equal(("Ada", "Century Station - Docks", P.Position, 40, 80, 30, 85, 3, 282.5f, 0.65f),
                (p.name, back.saveFiles[1].levelName, p.Position, p.hp, p.maxHp, p.ep, p.maxEp, p.level, p.MaxMoveSpeed, p.MaxJumpTime));
            Assert.Equal(P.weapons.Select(w => (w.name, w.ammo, w.reloadRate, w.attack)),
                p.weapons.Select(w => (w.name, w.ammo, w.reloadRate, w.attack)));
            Assert.Equal((Menu.seconds_played, Menu.minutes_played, Menu.hours_played, 12, 345, new Color(10, 20, 30)),
                (menu.seconds_played, menu.minutes_played, menu.hours_played, back.bolts, back.money, menu.playerColor));
            Assert.Equal(new Rectangle(30, 28, 740, 545), Main.screenSize);
            Assert.Equal(Sys.variables, back.variables);

            // The level's object data went into the slot's map data and comes back from it.
            string gen = Path.Combine(SaveDir, "MapData{0}", "Century Station - Docks_Gen.tea");
            // The {0} in the path is "_1" for slot 1's copy and empty for the live map data. The
            // live file is set to "False" and loading slot 1 must turn it back to "True".
            Assert.StartsWith("True", File.ReadAllText(string.Format(gen, "_1")));
            File.WriteAllText(string.Format(gen, ""), "False");
            f.Game.levelHandler.PermLoadObjectData(1, Devices, ref c);
            Assert.StartsWith("True", File.ReadAllText(string.Format(gen, "")));

            // A save that fails part way (no weapon to write) leaves the slot as it was and
            // closes the menu.
            string file = Path.Combine(SaveDir, "system_1.tea");
            // The slot's file is kept so it can be compared after the failed save.
            string kept = File.ReadAllText(file);
            var weapons = P.weapons;
            P.weapons = new System.Collections.Generic.List<Weapon>();
            f.Run(20);
            f.Run(1, Keys.Enter);
            // The weapons are put back before the asserts, so a failing assert cannot leave the
            // shared player without them.
            P.weapons = weapons;
            Assert.Equal(kept, File.ReadAllText(file));
            Assert.Equal(Main.CurrentState.Explore, State);
        }
        finally
        {
            // Restored even when an assert fails, because later tests run in the same process.
            CultureInfo.CurrentCulture = culture;
            Main.screenSize = screen;
        }
    }

    [Fact]
    public void MenuOpensOutsideScenesItsPagesAnswerTheirKeysAndLogOffAndTitleAskFirst()
    {
        Fresh();
        Rectangle screen = Main.screenSize;
        try
        {
            // While a scene is set (here "Start"), M does not open the menu; once the scene is
            // replaced with an empty one, it does.
            L.scene = new Scene("Start");
            f.Run(1, Keys.M);
            Assert.Equal(Main.CurrentState.Explore, State);
            L.scene = new Scene();
            Tap(Keys.M, Keys.Enter);
            Assert.Equal(Menu.MenuState.Status, Menu.current_state);
            Assert.True(Ink(new Rectangle(416, 193, 300, 11)) > 0); // the Beam's second line, 16 px down

            int last = f.Game.achievements.Count - 1;
            Tap(Keys.Back, Keys.Down, Keys.Enter);
            Tap(Times(last + 2, Keys.Down));
            // last + 2 Downs from the top leave the cursor on the last medal, so it stops at the
            // end of the list.
            Assert.Equal((Menu.MenuState.Achievements, last), (Menu.current_state, (int)Menu.pos[0].Y));
            // The first row of that last page shows its progress in gray: "0%", then more.
            Achievement m = f.Game.achievements[last - last % 8];
            (m.variable, m.isUnlocked) = (0, false);
            // The medal checked is the first one on the last page of 8: with 30 medals, last is 29
            // and 29 - 29 % 8 = 24. A value just over half its goal must show more gray ink than
            // 0% does.
            Rectangle status = new Rectangle(416, 160, 80, 14);
            Color gray = new Color(150, 150, 150);
            int none = Ink(status, gray);
            m.variable = m.variableGoal / 2 + 1;
            Assert.True(Ink(status, gray) > none);
            m.variable = 0;

            // On the Debug page, Right and then Down shift the screen origin by one pixel on each
            // axis.
            Point at = Main.screenSize.Location;
            Tap(Keys.Back, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter, Keys.Right, Keys.Down);
            Assert.Equal(at + new Point(1, 1), Main.screenSize.Location); // Debug: screen position
            Tap(Keys.Back, Keys.Right, Keys.Right, Keys.Right, Keys.Enter, Keys.Left, Keys.Down, Keys.Left, Keys.Left);
            Assert.Equal(new Color(250, 245, 255), Menu.playerColor); // colour bars
            Tap(Keys.Back, Keys.Back, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(Main.CurrentState.Explore, State); // Return

            // The player is kept so that the test can check that going back to the title replaces
            // him.
            Player player = P;
            Tap(Keys.M);
            Tap(Times(5, Keys.Down));
            Tap(Keys.Enter);
            Assert.Equal(Menu.MenuState.Exit, Menu.current_state); // Log Off: "Are you Sure?"
            Tap(Keys.Back);
            // Backing out of the Log Off question returns to the hub with the cursor on its first
            // row.
            Assert.Equal((Menu.MenuState.Hub, 0f), (Menu.current_state, Menu.pos[0].Y));
            Tap(Times(5, Keys.Down));
            Tap(Keys.Enter, Keys.Enter);
            // Game.Exit only sets the flag Game.Tick acts on; cleared to keep the game.
            FieldInfo exit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)exit.GetValue(f.Game));
            exit.SetValue(f.Game, false);
            // The draw-suppression flag is reset as well, so the shared game goes on drawing in
            // later tests.
            typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f.Game, false);
            Tap(Keys.Back, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(Menu.MenuState.Exit, Menu.current_state); // Title asks too
            f.Run(1, Keys.Enter);
            Assert.Equal(Main.CurrentState.Start, State);
            // The media player's state is read through dynamic and cast to MediaState.
            Assert.Equal(MediaState.Stopped, (MediaState)f.Get<dynamic>("vPlayer").State); // no logo left playing
            Assert.NotSame(player, P);
            Assert.Equal("Forgotten Land", f.Get<Sound>("sound").bgm.Name);
        }
        finally
        {
            Main.screenSize = screen;
        }
    }

    [Fact]
    public void AMedalAtItsGoalShowsItsBannerForThreeSecondsIsSavedAndANewGameLoadsIt()
    {
        Fresh();
        string dir = Path.Combine(SaveDir, "Achievements");
        // Old achievement files are deleted and the medals reloaded, so the medal starts from its
        // defaults and not from an earlier run.
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        f.Call("LoadAchievements");
        f.Call("LoadAchievementGraphics");
        try
        {
            Achievement medal = Medal("Military Grade");
            FieldInfo banner = typeof(AchievementHandler).GetField("counter", BindingFlags.NonPublic | BindingFlags.Instance);
            Counter Banner() => (Counter)banner.GetValue(f.Game.achievementHandler);
            // One below the goal does not unlock the medal, and reaching the goal unlocks it
            // within a single frame.
            medal.variable = medal.variableGoal - 1;
            f.Run(1);
            Assert.False(medal.isUnlocked);
            medal.variable = medal.variableGoal;
            f.Run(1);
            Assert.True(medal.isUnlocked);
            Assert.Contains("laser2", Sfx);
            Assert.Equal(("Military Grade Unlocked!", medal.tex), (Banner().value, Banner().tex));
            // The banner is still shown after 186 frames (2976 ms) and gone after 189 (3024 ms),
            // which matches three seconds.
            f.Run(185);
            Assert.NotNull(Banner());
            f.Run(3);
            Assert.Null(Banner());

            Use(L.saves[0]);
            f.Run(1, Keys.Enter);
            // Saving writes one file per medal: its unlocked flag, then its count.
            Assert.Equal(new[] { "True", "" + medal.variableGoal }, File.ReadAllLines(Path.Combine(dir, "Military Grade.tea")));

            f.Call("LoadAchievements"); // forgotten, as after a restart
            f.Reset();
            f.Step(1, Keys.Escape);
            f.Step(1, Keys.Space);
            // A single 350 ms update gets past the title's input delay, so Enter starts a new
            // game, which must load the saved medal.
            f.Wait(350);
            f.Run(1, Keys.Enter);
            Assert.Equal(Main.CurrentState.StoryBoard, State); // a new game
            Assert.Equal((true, medal.variableGoal), (Medal("Military Grade").isUnlocked, Medal("Military Grade").variable));
        }
        finally
        {
            // The medal files are deleted and the medals reloaded so that other tests in the
            // collection start from the defaults.
            Directory.Delete(dir, true);
            f.Call("LoadAchievements");
            f.Call("LoadAchievementGraphics");
        }
    }
}
