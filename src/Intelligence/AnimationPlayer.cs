/*
 * Plays a sprite-strip animation: PlayAnimation selects an Animation, and every draw call advances
 * the frame clock by the elapsed game time before drawing the current frame. Frames are read as
 * squares whose side is the texture height, laid left to right. The draw variants differ only in
 * where the sprite lands and how it is tinted. Being a struct, its frame index and clock persist
 * only when the caller keeps it in a field or local and calls methods on that, not on a copy.
 * Drawing twice in one frame advances the clock twice.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
    public struct AnimationPlayer
    {
        Animation animation;

        int frameIndex;

        float time;

        public Animation Animation
        {
            get { return animation; }
        }

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public Vector2 Origin
        {
            get { return new Vector2(Animation.FrameWidth / 2f, Animation.FrameHeight); }
        }

        /// <summary>
        /// Passing the animation already playing returns early, so calling this every frame keeps
        /// the current frame instead of restarting at 0.
        /// </summary>
        public void PlayAnimation(Animation animation)
        {
            if (Animation == animation)
                return;

            this.animation = animation;
            this.frameIndex = 0;
            this.time = 0.0f;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Camera camera)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Several frames may pass in one call: with FrameTime 0.1 and 0.25 s accumulated, two
            // frames advance and 0.05 s remains. Looping strips wrap to frame 0; others stop on
            // the last frame.
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }

            // Frame n starts at x = n * height, so frame 2 of a 32-pixel-high strip begins at x
            // 64.
            Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height, Animation.Texture.Height);

            // The sprite is placed at camera.offset, with the origin at the bottom centre of the
            // frame.
            spriteBatch.Draw(Animation.Texture, camera.offset, source, Color.White, 0.0f, Origin, 1.0f, spriteEffects, 0.0f);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Camera camera, Color flash, Color mainColor)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }

            Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height, Animation.Texture.Height);
            // RGB comes from mainColor and alpha from flash, so changing flash.A makes the sprite
            // blink.
            spriteBatch.Draw(Animation.Texture, camera.offset, source, new Color(mainColor.R, mainColor.G, mainColor.B, flash.A), 0.0f, Origin, 1.0f, spriteEffects, 0.0f);
        }

        public void DrawNonPlayer(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Camera camera)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }

            Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height, Animation.Texture.Height);
            // Other actors are placed at their world position minus camera.pos.
            spriteBatch.Draw(Animation.Texture, position - camera.pos, source, Color.White, 0.0f, Origin, 1.0f, spriteEffects, 0.0f);
        }
    }
}
