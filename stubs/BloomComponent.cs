// Stand-in for the bloom post-process renderer (BloomPostprocess): its shaders cannot be compiled
// here. BeginDraw sends drawing into sceneRenderTarget, and Draw puts that scene on the back
// buffer unchanged.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    public class BloomSettings
    {
        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
        };
    }

    public class BloomComponent : DrawableGameComponent
    {
        public RenderTarget2D sceneRenderTarget;
        private SpriteBatch spriteBatch;

        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game) : base(game)
        {
            Settings = BloomSettings.PresetSettings[0];
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight,
                false, SurfaceFormat.Color, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
        }

        public void BeginDraw()
        {
            if (Visible)
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        /// <summary>
        /// The bloom sample's Draw extracts bright areas, blurs them and combines them with the
        /// scene using Settings. This Draw copies the scene unchanged and never reads Settings.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            spriteBatch.Draw(sceneRenderTarget, GraphicsDevice.Viewport.Bounds, Color.White);
            spriteBatch.End();
        }
    }
}
