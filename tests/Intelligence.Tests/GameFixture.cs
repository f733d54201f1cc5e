using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Intelligence;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Intelligence.Tests
{
    /// <summary>
    /// One Main for every test in the collection: MonoGame allows a single Game per process.
    /// Frames are stepped by calling Main's Update and Draw with a fixed 16 ms GameTime, and keys
    /// are pressed by filling MonoGame's keyboard key list.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly Main Game;
        public readonly string SaveRoot;
        /// <summary>The keys MonoGame reports as held.</summary>
        public static readonly List<Keys> HeldKeys = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            SaveRoot = Path.Combine(Path.GetTempPath(), "intelligence-tests-" + Guid.NewGuid().ToString("N"));
            StorageDevice.StorageRoot = SaveRoot;
            Game = new Main();
            Game.RunOneFrame();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Game);
        }

        public void Set(string field, object value)
        {
            typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).SetValue(Game, value);
        }

        public void Call(string method, params object[] args)
        {
            foreach (MethodInfo m in typeof(Main).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    m.Invoke(Game, args);
                    return;
                }
            }
            throw new MissingMethodException(method);
        }

        /// <summary>Runs frames (Update, and Draw when asked: it is slow under Xvfb) with the
        /// given keys held.</summary>
        public void Run(int frames, bool draw, params Keys[] keys)
        {
            HeldKeys.Clear();
            HeldKeys.AddRange(keys);
            for (int i = 0; i < frames; i++)
            {
                Call("Update", Frame);
                if (draw)
                    Call("Draw", Frame);
            }
            HeldKeys.Clear();
        }

        public void Run(int frames, params Keys[] keys) => Run(frames, false, keys);

        /// <summary>Drawn frames.</summary>
        public void Step(int frames, params Keys[] keys) => Run(frames, true, keys);

        /// <summary>One Update of that many ms (under 1000): screens count time, not frames.</summary>
        public void Wait(int ms)
        {
            Call("Update", new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
        }

        /// <summary>Holds a key for one frame, then lets it go for long enough to pass the
        /// screens' input delays.</summary>
        public void Press(Keys key, int idleFrames = 40)
        {
            Step(1, key);
            Step(idleFrames);
        }

        /// <summary>A fresh game, as LoadContent leaves it: the logo playing.</summary>
        public void Reset()
        {
            Call("LoadContent");
        }

        /// <summary>A fresh game on the title: the logo skipped and Space pressed.</summary>
        public void ToTitle()
        {
            Reset();
            Press(Keys.Escape, 2);
            Press(Keys.Space);
        }

        public void Dispose()
        {
            Game.Dispose();
            if (Directory.Exists(SaveRoot))
                Directory.Delete(SaveRoot, true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
