/*
 * Plays the shipped maps and scenes through a fixture that steps the game and reads its private
 * fields by name. PlayTests gives the shared helpers. Fresh must run first: it resets the game,
 * claims the device, wipes saved map data and drops straight into Explore. Use then stands the
 * player on an object and presses P. StoryTests adds helpers that drive a scene, story board or
 * fade until play resumes, and uses them to check map data, object interactions, door rules with
 * save and restore, and a story walkthrough. The tests share one game through the "Game"
 * collection, so each test starts with a reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using StarCrossII;
using TEA;
using Xunit;

namespace Intelligence.Tests;

/// <summary>
/// Play on the shipped maps, starting from the Docks that LoadContent builds. Frames run
/// Update only (Draw is slow under Xvfb); Draw runs where a check or a fade's end needs it.
/// </summary>
public abstract class PlayTests
{
    protected readonly GameFixture f;

    protected PlayTests(GameFixture fixture)
    {
        f = fixture;
    }

    protected static Main.CurrentState State => Main.currentState;
    /// <summary>
    /// Each accessor asks the fixture again on every use. After a map change, L is the new Level
    /// rather than one captured earlier, which the exit test relies on.
    /// </summary>
    protected Player P => f.Get<Player>("player");
    protected Level L => f.Get<Level>("level");
    protected SpaceAdventure.System Sys => f.Get<SpaceAdventure.System>("system");
    protected StorageDeviceManager Devices => f.Get<StorageDeviceManager>("deviceManager");
    protected IEnumerable<string> Sfx => f.Get<Sound>("sound").sfx.Select(c => c.Name);
    /// <summary>
    /// First throws if no achievement has this handle, so a renamed medal fails the test at once.
    /// </summary>
    protected Achievement Medal(string name) => f.Game.achievements.First(a => a.handle == name);

    /// <summary>A fresh game with its storage device and no saved map data, playing the Docks
    /// without enemies.</summary>
    protected void Fresh()
    {
        f.Reset();
        // Escape then Space, as in the start test, pass the logo and claim the storage device that
        // PermEmptyObjectData needs.
        f.Step(1, Keys.Escape);
        f.Step(1, Keys.Space);
        StorageContainer c = null;
        f.Game.levelHandler.PermEmptyObjectData(Devices, ref c);
        // Skips the title menu by setting the state directly. The menu delay is zeroed so the next
        // key press is not held back.
        Main.currentState = Main.CurrentState.Explore;
        Main.menuDelay = 0;
        // Enemies go before the first frame so nothing can hit the player while a test sets up.
        L.enemies.Clear();
        f.Run(1); // the player comes alive at the entry
    }

    /// <summary>Lands on the floor of the object's tile and presses P.</summary>
    protected void Use(Point p, bool inputOnly = false)
    {
        // The player is placed 16 pixels below the given point, then given 10 frames to settle;
        // the ground check fails the test if that did not land. For example, a point of (320, 320)
        // puts the player at (320, 336).
        P.Position = new Vector2(p.X, p.Y + 16);
        f.Run(10);
        Assert.True(P.IsOnGround);
        if (!inputOnly)
            f.Run(1, Keys.P);
        else
        {
            // With inputOnly, only HandleInput sees P. The rest of Update does not run, so effects
            // that a full frame would overwrite stay visible. The held key is cleared so later
            // frames do not see P still down.
            GameFixture.HeldKeys.Add(Keys.P);
            f.Call("HandleInput");
            GameFixture.HeldKeys.Clear();
        }
    }
}

/// <summary>Data/ maps and scenes, interactions, exits, dialogue and the story events.</summary>
[Collection("Game")]
public class StoryTests : PlayTests
{
    public StoryTests(GameFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// The point is 32 pixels above the NPC. Use then adds 16, so an NPC at (400, 512) gives (400,
    /// 480) and the player stands at (400, 496).
    /// </summary>
    private Point Npc(int i) => new Point((int)L.npcs[i].Position.X, (int)L.npcs[i].Position.Y - 32);

    private void AssertAt(string map, int entry)
    {
        Assert.Equal(map, L.name);
        // An arrival puts the player 32 pixels below the entry's exit point.
        Assert.Equal(new Vector2(L.exits[entry].X, L.exits[entry].Y + 32), P.Position);
    }

    /// <summary>Pages through the running scene with Space. The choice is a pad button, which
    /// the keyboard leaves as it is, so it is set as that press would.</summary>
    private void EndScene(string handle, int choice = 0)
    {
        // The scene is held in a local so that a later change to level.scene during paging does
        // not change what is checked.
        Scene s = L.scene;
        Assert.Equal(handle, s.handle);
        s.choice = choice;
        // Each page gets one Space frame, then 19 more frames if the scene has not ended, which is
        // 20 frames a page. After 40 pages the assert below fails.
        for (int i = 0; i < 40 && !s.end; i++)
        {
            f.Run(1, Keys.Space);
            if (!s.end)
                f.Run(19);
        }
        Assert.True(s.end);
    }

    private void EndStoryBoard(string name)
    {
        Assert.Equal(Main.CurrentState.StoryBoard, State);
        // A StoryBoard built from the same name gives the expected first text to compare with the
        // one on screen.
        Assert.Equal(new StoryBoard(name).text_1, f.Get<StoryBoard>("storyBoard").text_1);
        // Up to 20 times, it waits 800 and presses Space until the game leaves the story board.
        for (int i = 0; i < 20 && State == Main.CurrentState.StoryBoard; i++)
        {
            f.Wait(800);
            f.Run(1, Keys.Space);
        }
        Assert.Equal(Main.CurrentState.Explore, State);
    }

    /// <summary>Runs the fade out and in, then the Draw that returns to play.</summary>
    private void EndFade()
    {
        Assert.Equal(Main.CurrentState.Transition, State);
        // Stops once the post-fade transition reports done, or after 300 frames. The Draw that
        // follows is what sets the state back to Explore.
        for (int i = 0; i < 300 && !f.Get<Transition>("afterTransition").isDone; i++)
            f.Run(1);
        f.Call("Draw", GameFixture.Frame);
        Assert.Equal(Main.CurrentState.Explore, State);
        // Enemies of the map just entered are cleared so they cannot disturb the next step.
        L.enemies.Clear();
    }

    /// <summary>A gem's isDone (Gem is internal), set first when a value is given.</summary>
    private static bool Taken(Level level, int i, bool set = false)
    {
        // Reflection is used because the gems list is a private field and Gem is internal. When
        // set is true, isDone is written before it is read back.
        object gem = ((IList)typeof(Level).GetField("gems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level))[i];
        FieldInfo done = gem.GetType().GetField("isDone");
        if (set)
            done.SetValue(gem, true);
        return (bool)done.GetValue(gem);
    }

    [Fact]
    public void EveryMapLoadsAtEveryEntryNamedWithAPathEntryAndScenePerObjectAndEveryNamedSceneParses()
    {
        f.Reset();
        Player player = P;
        // Seeded with scenes that no map file lists, so these are checked for parsing too.
        var scenes = new HashSet<string> { "Start", "Stranded", "Tunnel Boss", "Research", "Captured", "Rescue",
            "The Scout", "Still Waiting", "Free Ride", "Happier Times", "Hostage", "To The Rescue", "Decision",
            "Savior A", "Savior B", "Door Low Power", "Door Locked", "Need To Investigate" };
        // Seeded with entry points that Main uses, not just those named by doors.
        var entries = new List<(string, int)> { ("Century Station - Docks", 1), ("Red Planet - Escape Pod", 0),
            ("Library - Circulation", 0), ("Blue Scar - Hold", 2) }; // Main's own
        // Splitting an empty line gives one empty name, so that case counts as an empty list.
        string[] Names(string[] list) => list.Length == 1 && list[0] == "" ? new string[0] : list;

        foreach (string file in Directory.GetFiles("Data/Maps"))
        {
            Level level = new Level(f.Game.Services, file, 0, ref player);
            // Exits appear twice because every exit needs both a map path and a location, and
            // every object needs one scene.
            int[] counts = { level.exits.Count, level.exits.Count, level.terminals.Count, level.generators.Count, level.npcs.Count };
            string[][] lists = { level.mapPaths, level.mapLocations, Names(level.terminalScenes),
                Names(level.generatorScenes), Names(level.npcScenes) };
            Assert.True(counts.SequenceEqual(lists.Select(l => l.Length)), file);
            // Doors with an empty map path lead nowhere and add no entry to load.
            for (int i = 0; i < level.exits.Count; i++)
                if (level.mapPaths[i] != "")
                    entries.Add((level.mapPaths[i], int.Parse(level.mapLocations[i])));
            // The first two lists are paths and locations, so they are skipped when collecting
            // scene names.
            scenes.UnionWith(lists.Skip(2).SelectMany(l => l));
            level.Dispose();
        }
        foreach (var (map, entry) in entries)
            new Level(f.Game.Services, "Data/Maps/" + map + ".txt", entry, ref player).Dispose();
        foreach (string name in scenes)
        {
            Assert.True(File.Exists("Data/Scenes/" + name + ".txt"), name);
            Scene s = new Scene(name);
            // A fresh scene must have no pending event switch and at least one header line.
            Assert.True(s.event_handle_switch == 0 && s.header.Count > 0, name);
            Assert.DoesNotContain(null, s.header.Concat(s.text_1).Concat(s.text_2));
            Assert.DoesNotContain(s.header, h => h.StartsWith("Move")); // those never end
        }
    }

    [Fact]
    public void GeneratorTerminalAndNpcStartTheirScenesWhichTypeAndPageWhileInputAndEnemiesWait()
    {
        Fresh();
        Level level = L;
        Generator gen = level.generators[0];
        // An enemy 200 pixels to the right of the generator lets the test check that enemies
        // freeze during the scene.
        level.enemies.Add(new Enemy(level, new Vector2(gen.point.X + 200, gen.point.Y + 32), "Husk"));
        f.Call("Draw", GameFixture.Frame);
        // The Docks start fully dark at 255.
        Assert.Equal(255, level.darkness);

        Use(gen.point);
        Assert.True(gen.isOn);
        Assert.Contains("generator", Sfx);
        Scene s = level.scene;
        Assert.Equal(level.generatorScenes[0], s.handle);
        Assert.Equal(1, s.progress_1);
        // A letter every 50 ms while the player's keys and the enemies wait.
        Vector2 player = P.Position, husk = level.enemies[0].Position;
        f.Run(40, Keys.D);
        // Progress goes from 1 to 11, so ten letters were typed over 40 frames. The held D did not
        // move the player.
        Assert.Equal(11, s.progress_1);
        Assert.Equal(player, P.Position);
        Assert.Equal(husk, level.enemies[0].Position);
        // Space completes the page (one letter short, typed next), then pages on.
        f.Run(5, Keys.Space);
        // Both lines may be one letter short, because the last letter is typed on the next frame.
        Assert.InRange(s.progress_1, s.text_1[0].Length - 1, s.text_1[0].Length);
        Assert.InRange(s.progress_2, s.text_2[0].Length - 1, s.text_2[0].Length);
        f.Run(19);
        f.Run(1, Keys.Space);
        Assert.True(s.end && !s.on);
        f.Call("Draw", GameFixture.Frame);
        // After the last generator runs, the darkness drops from 255 to 254.
        Assert.Equal(254, level.darkness); // every generator runs: the lights come on

        Use(level.terminals[0].point);
        Assert.True(level.terminals[0].isOn);
        Assert.Contains("decision", Sfx);
        Assert.Equal(level.terminalScenes[0], level.scene.handle);

        // The scene is cleared so that the NPC check below sees a scene started by the NPC itself.
        level.scene = new Scene();
        Use(Npc(0));
        Assert.True(level.npcs[0].hasSpoken);
        EndScene(level.npcScenes[0]);
        Scene spoken = level.scene;
        // After 30 frames, P is pressed again beside the same NPC, but hasSpoken keeps the ended
        // scene in place.
        f.Run(30);
        f.Run(1, Keys.P);
        Assert.Same(spoken, level.scene); // once only

        // A scene whose last phase has one text line pages to its end like any other.
        string name = "Short " + Guid.NewGuid().ToString("N");
        string file = Path.Combine("Data", "Scenes", name + ".txt");
        File.WriteAllLines(file, new[] { "0", "0", "0", "0", "Terminal", "One", "Two", "Three", "0", "0", "Terminal", "Four" });
        // The finally block deletes the temporary file even when the assert fails.
        try
        {
            level.scene = new Scene(name);
            EndScene(name);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ShutDoorsSayWhyAndAnOpenExitSavesTheLevelFadesToTheEntryItNamesAndComingBackRestoresIt()
    {
        Fresh();
        Level docks = L;
        foreach (var (doors, why) in new[] { (docks.lowPowerExits, "Door Low Power"),
            (docks.lockedExits, "Door Locked"), (docks.npcExits, "Need To Investigate") })
        {
            // The scene is reset before each door, so the handle comes from that door alone.
            docks.scene = new Scene();
            Use(doors[0]);
            Assert.Equal(why, docks.scene.handle);
        }
        docks.scene = new Scene();
        Use(docks.exits[Array.IndexOf(docks.mapPaths, "")]);
        Assert.Null(docks.scene.handle); // a door to no map never opens and says nothing
        Assert.False(docks.ReachedExit);

        // Every object is marked done and only the first gem is marked taken. This makes the saved
        // state distinctive: after the reload the first gem must be taken and the second must not.
        docks.terminals.ForEach(t => t.isOn = true);
        docks.generators.ForEach(g => g.isOn = true);
        docks.npcs.ForEach(n => n.hasSpoken = true);
        Taken(docks, 0, true);
        // With every generator on, a low-power door opens. It leads to another entry of the Docks,
        // which reloads the map from its save.
        int self = docks.exits.IndexOf(docks.lowPowerExits[0]); // to another door of the Docks
        Animation celebrate = P.celebrateAnimation;
        // The P press goes through input only, because a full frame would replace the celebrate
        // animation.
        Use(docks.exits[self], inputOnly: true); // the rest of the frame would replace the animation
        Assert.Same(celebrate, P.sprite.Animation);
        Assert.Contains("decision", Sfx);
        // The player is already at the destination entry before the fade runs.
        AssertAt(docks.name, int.Parse(docks.mapLocations[self]));
        EndFade();
        // The reloaded Docks is a new Level whose state came back from the save.
        Assert.NotSame(docks, L);
        Assert.True(L.generators.All(g => g.isOn) && L.terminals.All(t => t.isOn) && L.npcs.All(n => n.hasSpoken));
        Assert.True(Taken(L, 0));
        Assert.False(Taken(L, 1));

        int locked = docks.exits.IndexOf(docks.lockedExits[0]);
        // The same exit index is used on the reloaded Docks. With everything done the locked door
        // now opens to its named map.
        Use(L.exits[locked]);
        EndFade();
        AssertAt(docks.mapPaths[locked], int.Parse(docks.mapLocations[locked]));
    }

    [Fact]
    public void TheStoryPlaysFromTheDocksTerminalToTheHoldWithEachScenesEvent()
    {
        Fresh();
        Use(L.terminals[0].point);
        EndScene("Stranded");
        AssertAt("Red Planet - Escape Pod", 0);
        // The Stranded scene awards the Sol Survivor medal.
        Assert.Equal(1, Medal("Sol Survivor").variable);
        EndStoryBoard("Chapter I Cleared");

        // EndStoryBoard does not clear enemies, so the new map's enemies are removed here.
        L.enemies.Clear();
        Use(L.generators[0].point);
        EndScene("Tunnel Boss");
        Enemy worm = Assert.Single(L.enemies);
        // The Tunnel Boss scene spawns a single boss at (320, 320) and switches the music.
        Assert.True(worm.isBoss && worm.Position == new Vector2(320, 320));
        Assert.Equal("The Beast", f.Get<Sound>("sound").bgm.Name);
        L.enemies.Clear();

        Use(Npc(0));
        EndScene("Research");
        Assert.Equal(1, Medal("Old Hermit").variable);
        EndStoryBoard("Chapter II Cleared");

        Use(L.npcExits[0]);
        AssertAt("Library - Circulation", 0);
        EndFade();
        EndScene("Captured");
        // The NPC count before the rescue; the Rescue scene appends one more NPC at this index.
        int npcs = L.npcs.Count;

        Use(L.terminals[0].point);
        EndScene("Rescue");
        Assert.Equal(new Vector2(640, 512), L.npcs[npcs].Position); // Miranda comes
        EndFade();
        EndScene("The Scout");
        Assert.Equal(npcs, L.npcs.Count); // and goes
        Assert.Equal(1, Medal("The Scout").variable);
        EndStoryBoard("Chapter III Cleared");

        Weapon beam = P.weapons[0];
        // Weapon and currency values are recorded so the scene choices can be checked as changes.
        int reload = beam.reloadRate, attack = beam.attack, bolts = Sys.bolts, money = Sys.money;
        Use(Npc(0));
        EndScene("Still Waiting");
        // Choice 0 scales the reload rate by 0.75 and truncates it, so a reload of 30 becomes 22;
        // attack stays the same.
        Assert.Equal(((int)(reload * 0.75f), attack), (beam.reloadRate, beam.attack));
        // The NPC has already spoken, so the scene is restarted directly to take the other choice.
        L.scene = new Scene("Still Waiting");
        // Choice 1 raises attack by one; the reload rate is not checked after this second run.
        EndScene("Still Waiting", choice: 1);
        Assert.Equal(attack + 1, beam.attack);

        Use(Npc(1));
        EndScene("Free Ride");
        // Choice 0 of Free Ride adds 5 bolts only. Choice 1 then adds 300 money, and the bolts do
        // not rise again.
        Assert.Equal((bolts + 5, money), (Sys.bolts, Sys.money));
        L.scene = new Scene("Free Ride");
        EndScene("Free Ride", choice: 1);
        Assert.Equal((bolts + 5, money + 300), (Sys.bolts, Sys.money));

        Use(L.terminals[1].point);
        EndScene("Happier Times");
        Assert.Equal(1, Medal("Rescued At Last").variable);
        EndStoryBoard("Chapter IV Cleared");

        // The last NPC in the list starts the Hostage scene, which removes one NPC, stops the
        // music and plays a gunshot.
        Use(Npc(npcs - 1));
        EndScene("Hostage");
        Assert.Equal(npcs - 1, L.npcs.Count);
        Assert.Null(f.Get<Sound>("sound").bgm);
        Assert.Contains("gun1", Sfx);
        EndFade();
        EndScene("To The Rescue");
        AssertAt("Blue Scar - Hold", 2);
        // Arriving in the Hold starts the Decision scene straight away.
        Assert.Equal("Decision", L.scene.handle);
    }
}
