// Stand-in for XNA's Microsoft.Xna.Framework.Media.VideoPlayer: MonoGame DesktopGL's throws
// NotImplementedException. It plays a video for its duration and hands out a blank frame.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class VideoPlayer : IDisposable
    {
        private Video video;
        private readonly Stopwatch clock = new Stopwatch();
        private Texture2D frame;

        public MediaState State
        {
            get
            {
                if (video == null || clock.Elapsed >= video.Duration)
                    return MediaState.Stopped;
                return MediaState.Playing;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        /// <summary>
        /// XNA's VideoPlayer returns the video's current frame. This one returns a single black
        /// texture, made on the first call and then reused.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] pixels = new Color[video.Width * video.Height];
                Array.Fill(pixels, Color.Black);
                frame.SetData(pixels);
            }
            return frame;
        }

        public void Dispose()
        {
            clock.Stop();
            video = null;
            if (frame != null)
                frame.Dispose();
            frame = null;
        }
    }
}
