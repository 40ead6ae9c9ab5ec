/*
 * Draws the menu backdrop: a sky image stretched over the whole screen, three cloud bands that
 * scroll sideways, and a white fade driven by a transition value from 0 to 1. The constructor and
 * ResolutionChanged both set camera slot 0 to cover the full screen at zoom 1. Update moves
 * transitionTime toward 1 while the static Hidden flag is false and toward 0 while it is true. It
 * also advances the cloud scroll and fades the clouds out at low performance levels. Draw reads
 * these values, selects camera 0 for its layer-10 requests, and selects camera 4 before the base
 * draw.
 */
using System;
using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using SharedClasses;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Arranger
{
    class BackgroundScreen : GameScreen
    {

        #region Fields ###########################
        /// <summary>
        /// Static, so other code can hide or show the background without holding this screen; the
        /// constructor resets it to false.
        /// </summary>
        public static bool Hidden;
        /// <summary>
        /// Visibility from 0, where Draw does nothing, to 1, fully shown; it moves by elapsedTime,
        /// so a full change takes one unit of elapsed time.
        /// </summary>
        float transitionTime;

        /// <summary>
        /// Shared scroll distance that grows by 10 per unit of elapsed time; each band multiplies
        /// it by its own speed.
        /// </summary>
        float cloudX;

        /// <summary>
        /// The per-band arrays and sky_cloudsRectangle are indexed by band up to
        /// cloudWidths.Length, so each needs at least that many entries; a width is one band's
        /// repeat period in unscaled pixels.
        /// </summary>
        int[] cloudWidths = new int[] { 1024, 950, 1024 };
        /// <summary>
        /// Unscaled vertical gaps: entry 0 offsets the first band, and entry i+1 is the gap after
        /// band i.
        /// </summary>
        float[] cloudYSpacing = new float[] { 0, 160 * 0.25f, 80 * 0.25f };
        float[] cloudXOffset = new float[] { 150, 0, 100 };
        float[] cloudXSpeed = new float[] { 0.6f, 1.2f, 0.8f };

        /// <summary>
        /// Cloud opacity from 0 to 1, kept apart from transitionTime so the clouds can fade out on
        /// their own.
        /// </summary>
        float cloudTransitionAlpha;
        #endregion
        
        #region Initialization ###########################
        /// <summary>
        /// Starts fully hidden with clouds at full opacity, so the backdrop fades in from the first
        /// Update.
        /// </summary>
        public BackgroundScreen()
        {
            Hidden = false;
            transitionTime = 0;
            cloudTransitionAlpha = 1;

            Camera cam = new Camera();
            cam.ViewPortPosition = new Point(0, 0);
            cam.ViewPortSize = GameSettings.Global.screenResolution;
            cam.ZoomTarget = new Vector2(1f);
            cam.ViewPortIndex = 0;
            cam.Enabled = true;
            ((SceneItem)cam).Position = cam.ScreenCenter;

            // Overwrites camera slot 0, which Draw selects before sending its requests.
            DrawingManager.Cameras[0] = cam;
        }

        public override void ResolutionChanged()
        {
            Camera cam = DrawingManager.Cameras[0];

            cam.ViewPortPosition = new Point(0, 0);
            cam.ViewPortSize = GameSettings.Global.screenResolution;
            cam.ZoomTarget = new Vector2(1f);
            cam.ViewPortIndex = 0;
            cam.Enabled = true;
            ((SceneItem)cam).Position = cam.ScreenCenter;

            ((SceneItem)cam).Update(0);

            DrawingManager.Cameras[0] = cam;
            base.ResolutionChanged();
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        #endregion

        #region Update ###########################
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Once hidden time reaches 0, Update returns early, which freezes the clouds and skips
            // the base update.
            if (Hidden)
            {
                if (transitionTime == 0f)
                {
                    return;
                }
                transitionTime = Math.Max(0f, transitionTime - elapsedTime);
            }
            else
            {
                transitionTime = Math.Min(1f, transitionTime + elapsedTime);
            }


            cloudX += elapsedTime * 10f;


            // Below performance level -1 the clouds fade out over one unit of time; otherwise they
            // fade back in at the same rate.
            if (GameSettings.PerformanceLevel < -1)
            {
                if (cloudTransitionAlpha > 0f)
                    cloudTransitionAlpha = Math.Max(0f, cloudTransitionAlpha - elapsedTime);
            }
            else if (cloudTransitionAlpha < 1f)
            {
                cloudTransitionAlpha = Math.Min(1f, cloudTransitionAlpha + elapsedTime);
            }
            

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region Rendering ###########################
        public override void Draw(float elapsedTime)
        {
            // Nothing is drawn while fully hidden, and that includes the fade.
            if (transitionTime == 0f)
            {
                return;
            }
            
            DrawingManager.ActiveDrawingCamera = 0;

            // Clouds use 1.5 times the global scale, while the sky image stretches to the exact
            // screen size.
            float skyScale = GameSettings.Global.Scale * 1.5f;

            // Per-axis stretch that makes the sky rectangle fill the screen; for example, a
            // 1280-wide screen and a 640-wide rectangle give an X scale of 2.
            Vector2 TempVec = new Vector2((float)GameSettings.Global.screenResolution.X / this.ScreenManager.skyRectangle.Width
                , (float)GameSettings.Global.screenResolution.Y / this.ScreenManager.skyRectangle.Height);

            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, Vector2.Zero, true,
                this.ScreenManager.skyRectangle, 0, TempVec, Vector2.Zero, false, Color.White, false), 10,
                DrawingBlendingType.AlphaBlend);

            if (cloudTransitionAlpha > 0f)
            {
                Color cloudColor = Color.White * cloudTransitionAlpha;
                // The starting y centres the stack: half the screen height minus band 0's height,
                // the gap before band 1 and half of band 1's height, all scaled. The band-0 offset
                // is added after that.
                float y = GameSettings.Global.screenResolution.Y * 0.5f - ((this.ScreenManager.sky_cloudsRectangle[0].Height + cloudYSpacing[1] + this.ScreenManager.sky_cloudsRectangle[1].Height * 0.5f) * skyScale);
                y += cloudYSpacing[0] * skyScale;
                for (int i = 0; i < cloudWidths.Length; i++)
                {
                    int x = cloudWidths[i];
                    // Left edge of the first tile: the scrolled offset wrapped into one scaled
                    // period, then moved one period left so the left screen edge is covered. For
                    // example, with scale 1, width 1024 and scrolled value 1500, 1500 % 1024 =
                    // 476, and 476 - 1024 = -548.
                    float CloudsX_temp = (cloudX * cloudXSpeed[i] + cloudXOffset[i]) * skyScale % (x * skyScale) - x * skyScale;

                    // A wrap result of 0 puts the tile a whole period off screen, so drawing
                    // starts at 0 instead.
                    if (CloudsX_temp <= -x * skyScale)
                    {
                        CloudsX_temp = 0f;
                    }

                    // Tiles are laid side by side until the right edge of the screen is passed.
                    while (CloudsX_temp < GameSettings.Global.screenResolution.X)
                    {
                        Rectangle TempRec = this.ScreenManager.sky_cloudsRectangle[i];
                        // Crops the source width so the tile stops at the right screen edge.
                        TempRec.Width = Math.Min(TempRec.Width, (int)((GameSettings.Global.screenResolution.X + 1 - CloudsX_temp) / skyScale));

                        float TempCloudsX = CloudsX_temp;
                        // For a tile starting left of the screen, addedWidth2 is negative. That
                        // shrinks the source width, shifts its X right and moves the draw position
                        // right by the same scaled amount. For example, -548 at scale 1 gives
                        // -547, so the tile is drawn at -1 with 547 columns trimmed.
                        if (CloudsX_temp < 1)
                        {
                            int addedWidth2 = (int)((CloudsX_temp + 1) / skyScale);
                            TempRec.Width += addedWidth2;
                            TempRec.X -= addedWidth2;
                            TempCloudsX -= addedWidth2 * skyScale;
                        }

                        DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2(TempCloudsX, y), true,
                            TempRec, 0, new Vector2(skyScale), Vector2.Zero, false, cloudColor, false), 10,
                            DrawingBlendingType.AlphaBlend);

                        // Advances by one scaled period, truncated to whole pixels.
                        CloudsX_temp += (int)((x) * skyScale);
                    }
                    
                    // Moves down by this band's scaled height plus the gap before the next band.
                    if (i + 1 < cloudYSpacing.Length)
                        y += (cloudYSpacing[i + 1] + this.ScreenManager.sky_cloudsRectangle[i].Height) * skyScale;
                }
            }
            
            // Fades toward white by 1 - transitionTime, so a half-shown backdrop is half white.
            screenManager.FadeBackBufferToColor(1f - transitionTime, Color.White, 10);

            // Selects camera 4 before the base draw runs.
            DrawingManager.ActiveDrawingCamera = 4;

            base.Draw(elapsedTime);
        }
        #endregion

    }
}
