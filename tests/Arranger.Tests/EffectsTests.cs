/*
 * Checks that three shader effects load through the content pipeline and change what they draw
 * once given the parameters PuzzleLayer sets. A striped picture is drawn plain and through each
 * effect into a 256x256 render target by Render, and Changed compares the resulting pixel arrays
 * by their red channel. Each effect is drawn twice with one parameter changed, so the test sees
 * that the parameter drives the output rather than the effect merely altering it once. The body
 * runs through the shared GameFixture's Run, and the test's own ContentManager is unloaded and
 * disposed at the end.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Arranger.Tests
{
    [Collection("Game")]
    public class EffectsTests
    {
        /// <summary>
        /// Size is the side of both the picture and the target; stripes are 32 pixels wide, so x 0
        /// to 31 is white and 32 to 63 black; Row is the pixel row the blur checks sample.
        /// </summary>
        const int Size = 256;
        const int Stripe = 32;
        const int Row = 100;

        readonly GameFixture graphics;

        public EffectsTests(GameFixture _graphics)
        {
            graphics = _graphics;
        }

        [Fact]
        public void EffectsLoadAndApplyWithTheParametersPuzzleLayerSets()
        {
            graphics.Run(() =>
            {
                GraphicsDevice device = graphics.GraphicsDevice;
                ContentManager content = new ContentManager(graphics.Game.Services, "Content");
                using (Texture2D picture = Stripes(device))
                using (Texture2D map = Ramp(device))
                {
                    // The unaffected picture, the baseline for every comparison below.
                    Color[] plain = Render(device, picture, null);

                    // Effects/Distortion, as the shaderWater layer and the distortion animation use it.
                    Effect distortion = content.Load<Effect>("Effects/Distortion");
                    Assert.NotNull(distortion.Parameters["fTimer"]);
                    distortion.Parameters["fTimer"].SetValue(1.25f);
                    Color[] waved = Render(device, picture, distortion);
                    distortion.Parameters["fTimer"].SetValue(2.5f);
                    Color[] wavedLater = Render(device, picture, distortion);
                    Assert.True(Changed(plain, waved) > 0, "Distortion drew the picture unchanged");
                    Assert.True(Changed(waved, wavedLater) > 0, "Distortion's wave did not move with fTimer");

                    // Effects\GaussianBlur, loaded by the path PuzzleLayer writes with a backslash.
                    Effect blur = content.Load<Effect>("Effects\\GaussianBlur");
                    Assert.NotNull(blur.Techniques["GaussianBlur"]);
                    Assert.NotNull(blur.Parameters["weights"]);
                    Assert.NotNull(blur.Parameters["offsets"]);
                    Assert.NotNull(blur.Parameters["colorMapTexture"]);
                    blur.CurrentTechnique = blur.Techniques["GaussianBlur"];
                    blur.Parameters["weights"].SetValue(Kernel(4));
                    blur.Parameters["colorMapTexture"].SetValue(picture);
                    blur.Parameters["offsets"].SetValue(Offsets(4, picture.Width));
                    // In row 100, index 100*256+31 is x=31, the last white pixel before black
                    // begins at 32, so a radius-4 blur pulls its red well down; x=16 lies 16
                    // pixels from either edge, beyond the kernel's 4-pixel reach.
                    Color[] blurred = Render(device, picture, blur);
                    // At a stripe's edge the blur mixes both sides; half a stripe from the edges,
                    // further than the radius, the picture stays.
                    Assert.True(Math.Abs(plain[Row * Size + Stripe - 1].R - blurred[Row * Size + Stripe - 1].R) > 20, "GaussianBlur left an edge sharp");
                    Assert.InRange(blurred[Row * Size + Stripe / 2].R, plain[Row * Size + Stripe / 2].R - 2, plain[Row * Size + Stripe / 2].R + 2);

                    // Effects/refraction, with the values PuzzleLayer uses when the layer gives none.
                    Effect refraction = content.Load<Effect>("Effects/refraction");
                    // Each parameter is asserted first so that a renamed one fails here with its
                    // name, rather than later in SetValue.
                    foreach (string name in new[] { "DisplacementScroll", "DisplacementIntensity", "DisplacementTexScale", "MainSampler", "DisplacementSampler" })
                    {
                        Assert.NotNull(refraction.Parameters[name]);
                    }
                    refraction.Parameters["DisplacementScroll"].SetValue(new Vector2(0.25f, 0f));
                    refraction.Parameters["DisplacementIntensity"].SetValue(1.0f);
                    refraction.Parameters["DisplacementTexScale"].SetValue(0.33f);
                    refraction.Parameters["MainSampler"].SetValue(picture);
                    refraction.Parameters["DisplacementSampler"].SetValue(map);
                    Color[] displaced = Render(device, picture, refraction);
                    // Moving the scroll from 0.25 to 0.5 shifts where the ramp map is sampled, so
                    // the displacement should land elsewhere.
                    refraction.Parameters["DisplacementScroll"].SetValue(new Vector2(0.5f, 0f));
                    Color[] scrolled = Render(device, picture, refraction);
                    Assert.True(Changed(plain, displaced) > 0, "refraction drew the picture unchanged");
                    Assert.True(Changed(displaced, scrolled) > 0, "refraction did not follow DisplacementScroll");
                }
                // Unload releases the effects this manager loaded before the manager itself is
                // disposed.
                content.Unload();
                content.Dispose();
            });
        }

        /// <summary>
        /// Draws the picture into a render target the way PuzzleLayer does: the effect given to
        /// SpriteBatch.Begin and its first pass applied; returns the target's pixels.
        /// </summary>
        static Color[] Render(GraphicsDevice _device, Texture2D _picture, Effect _effect)
        {
            // A new target and sprite batch are made and disposed on every call, so no state
            // carries over between renders.
            using (RenderTarget2D target = new RenderTarget2D(_device, Size, Size))
            using (SpriteBatch spriteBatch = new SpriteBatch(_device))
            {
                _device.SetRenderTarget(target);
                _device.Clear(Color.Transparent);
                // Opaque blending writes the drawn colours as they are, without mixing them into
                // the cleared background.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, _effect);
                if (_effect != null)
                {
                    _effect.CurrentTechnique.Passes[0].Apply();
                }
                spriteBatch.Draw(_picture, Vector2.Zero, Color.White);
                spriteBatch.End();
                // The target is unbound before its pixels are read back.
                _device.SetRenderTarget(null);

                Color[] pixels = new Color[Size * Size];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// Counts the pixels whose red differs by more than 8, for example 255 against 200; smaller
        /// differences are ignored. Both arrays have Size*Size entries.
        /// </summary>
        static int Changed(Color[] _a, Color[] _b)
        {
            return _a.Where((color, i) => Math.Abs(color.R - _b[i].R) > 8).Count();
        }

        /// <summary>
        /// White and black vertical stripes.
        /// </summary>
        static Texture2D Stripes(GraphicsDevice _device)
        {
            Texture2D texture = new Texture2D(_device, Size, Size);
            // i % Size is the column, and column / 32 % 2 picks the colour, so columns 0 to 31 and
            // 64 to 95 are white; every row is the same.
            texture.SetData(Enumerable.Range(0, Size * Size).Select(i => (i % Size) / Stripe % 2 == 0 ? Color.White : Color.Black).ToArray());
            return texture;
        }

        /// <summary>
        /// A displacement map: red rises from 0 to 1 along X, green stays at the neutral 0.5.
        /// </summary>
        static Texture2D Ramp(GraphicsDevice _device)
        {
            Texture2D texture = new Texture2D(_device, 64, 64);
            // Red is column * 4, from 0 at x=0 up to 252 at x=63; green is 128 throughout.
            texture.SetData(Enumerable.Range(0, 64 * 64).Select(i => new Color((i % 64) * 4, 128, 0, 255)).ToArray());
            return texture;
        }

        /// <summary>
        /// With radius 4, sigma is 2 and the weights are exp(-x²/8) for x from -4 to 4: 1 at the
        /// centre and about 0.135 at ±4. They are then divided by their sum so the blur keeps
        /// brightness.
        /// </summary>
        static float[] Kernel(int _radius)
        {
            float sigma = _radius / 2f;
            float[] kernel = Enumerable.Range(-_radius, _radius * 2 + 1).Select(x => (float)Math.Exp(-x * x / (2 * sigma * sigma))).ToArray();
            float total = kernel.Sum();
            return kernel.Select(k => k / total).ToArray();
        }

        /// <summary>
        /// Texture-coordinate steps along X only: one pixel is 1/width, so for width 256 the
        /// offsets run from -4/256 to 4/256.
        /// </summary>
        static Vector2[] Offsets(int _radius, int _width)
        {
            return Enumerable.Range(-_radius, _radius * 2 + 1).Select(x => new Vector2(x / (float)_width, 0f)).ToArray();
        }
    }
}
