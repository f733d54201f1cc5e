// Stand-in for XNA's Microsoft.Xna.Framework.Media.Video and its content reader: MonoGame
// DesktopGL's Video throws NotImplementedException. A video here is only its length and frame size,
// read from a hand-made .xnb (Content/System/Logo.xnb): Int32 duration in milliseconds, Int32
// width, Int32 height.
using System;
using Microsoft.Xna.Framework.Content;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        internal Graphics.GraphicsDevice GraphicsDevice;
    }

    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = existingInstance ?? new Video();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.GraphicsDevice = ((Graphics.IGraphicsDeviceService)input.ContentManager.ServiceProvider
                .GetService(typeof(Graphics.IGraphicsDeviceService))).GraphicsDevice;
            return video;
        }
    }
}
