// Stands in for the maker's render engine (namespace FloodedRenderEngine.Drawing.RenderTarget):
// switches between the scene's render target, the back buffer and the game's own targets.
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.Drawing
{
    public enum RenderTargetInstance
    {
        Screen,
        FinalPostProcess
    }
}

namespace FloodedRenderEngine.Drawing.RenderTarget
{
    public class RenderTargetManager
    {
        private readonly GraphicsDevice graphicsDevice;
        private RenderTarget2D screen;

        public RenderTargetManager(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            PresentationParameters pp = graphicsDevice.PresentationParameters;
            BackbufferResized(pp.BackBufferWidth, pp.BackBufferHeight);
        }

        /// <summary>
        /// Screen is the scene's target; FinalPostProcess is the back buffer.
        /// </summary>
        public void SwitchTo(RenderTargetInstance target)
        {
            graphicsDevice.SetRenderTarget(target == RenderTargetInstance.Screen ? screen : null);
        }

        public void SwitchTo(RenderTarget2D target)
        {
            graphicsDevice.SetRenderTarget(target);
        }

        /// <summary>
        /// A target can be read as a texture once it is no longer bound, so nothing is left to do.
        /// </summary>
        public void ResolveToTexture(RenderTargetInstance target)
        {
        }

        public Texture2D GetTexture(RenderTargetInstance target)
        {
            return target == RenderTargetInstance.Screen ? screen : null;
        }

        /// <summary>
        /// Makes the scene's target the new back buffer size.
        /// </summary>
        public void BackbufferResized(int width, int height)
        {
            if (screen != null && !screen.IsDisposed && screen.Width == width && screen.Height == height)
            {
                return;
            }
            Recreate(width, height);
        }

        internal void Recreate(int width, int height)
        {
            if (screen != null)
            {
                screen.Dispose();
            }
            screen = new RenderTarget2D(graphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
        }
    }
}
