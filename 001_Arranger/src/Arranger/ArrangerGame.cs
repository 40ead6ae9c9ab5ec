/*
 * Hosts the game on Android and stages its startup across frames. The constructor reads display
 * density and size, marks the device as phone, tablet or tiny tablet, and sets up a full-screen
 * 16-bit backbuffer at 30 updates per second. Draw clears to white and sets hasDrawn until content
 * is loaded. Update then loads the loading image, Draw fades it to full opacity and sets
 * hasDrawnLoading, and only after that does Update call Load. Update also polls the display
 * rotation and reapplies the resolution when it changes. Deactivating and exiting both request a
 * save.
 */
using System;
using Android.Views;
using Android.App;
using System.Linq;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine.Drawing;
using Arranger.Helpers.Ads;
using SharedClasses;
using SharedClasses.Profiles;
using SharedClasses.Helpers.Ads;

namespace Arranger
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class ArrangerGame
        : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Created in the constructor; SetDisplayMode later rewrites its backbuffer size and
        /// applies it.
        /// </summary>
        GraphicsDeviceManager graphics;

        /// <summary>
        /// Static and null until Load runs, so the lifecycle and orientation handlers check it
        /// before use.
        /// </summary>
        public static ScreenManager screenManager;

        #region More load members
        /// <summary>
        /// Set by LoadLoadingTexture; once true, Update waits for the image to be fully drawn
        /// before calling Load.
        /// </summary>
        bool loadingTextureLoaded;
        /// <summary>
        /// Guards LoadLoadingTexture so it is called at most once.
        /// </summary>
        bool loadingTextureLoadStarted;

        /// <summary>
        /// Turns on the loading overlay in Draw; it is cleared again once the fade-out reaches
        /// zero.
        /// </summary>
        bool drawLoading;
        /// <summary>
        /// Overlay opacity from 0 to 1, moved by 4 per second, so a full fade in or out takes about
        /// a quarter second.
        /// </summary>
        float drawLoadingAlpha;

        /// <summary>
        /// Grows by half the elapsed seconds on every Update and is never reset; at 30 updates per
        /// second each frame adds about 0.0167.
        /// </summary>
        public static float WindMillRotationTime;
        #endregion

        public ArrangerGame()
        {

            // Set before GameSettings is constructed.
            GameSettingsBase.saveFileVersion = 1500;

            // The instance is not kept here; the lines below read GameSettings.Global, so they
            // depend on this construction having set it.
            new GameSettings(this);

            // Android's display density factor, used below to turn pixels into density-independent
            // units.
            GameSettings.Global.DPIScale = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics.Density;
            GameSettings.Global.IsPhone = !GameSettingsBase.IsTabletDevice(Microsoft.Xna.Framework.Game.Activity);

            // Only tablets are checked for the tiny-tablet flag.
            if (!GameSettings.Global.IsPhone)
            {
                var longerSide = Math.Max(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y);
                // Example: a longer side of 1280 at density 1.5 gives about 853, which is under
                // 900, so TinyTablet is set.
                if (longerSide / GameSettings.Global.DPIScale < 900)
                {
                    GameSettings.Global.TinyTablet = true;

                }
            }

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            var displayHeightPixel = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics.HeightPixels;
            var displayWidthPixel = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics.WidthPixels;
            
            // The backbuffer below is sized from screenResolution as SetResolution leaves it, not
            // from the raw pixel counts.
            GameSettings.Global.SetResolution(displayWidthPixel, displayHeightPixel);

            graphics.PreferredBackBufferWidth = GameSettings.Global.screenResolution.X;
            graphics.PreferredBackBufferHeight = GameSettings.Global.screenResolution.Y;
            graphics.IsFullScreen = true;

            graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.None;
            // No depth buffer and a 16-bit colour format keep the backbuffer small.
            graphics.PreferredBackBufferFormat = Microsoft.Xna.Framework.Graphics.SurfaceFormat.Bgr565;

            graphics.PreferMultiSampling = false;
            graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.None;
            graphics.PreferMultiSampling = false;
            // 10,000,000 ticks per second divided by 30 is 333,333 ticks, about 33.3 ms per
            // update.
            TargetElapsedTime = TimeSpan.FromTicks(10000000 / 30);

            // Limit battery consumption when app not in focus:
            InactiveSleepTime = TimeSpan.FromSeconds(1);

            // If the game does not have control of the media player, or the check throws,
            // CustomMusic is set either way.
            try
            {
                if (!MediaPlayer.GameHasControl)
                {
                    GameSettings.Global.CustomMusic = true;
                }
            }
            catch
            {
                GameSettings.Global.CustomMusic = true;
            }

            // These staging flags drive the loading sequence in Update and Draw; all start false
            // or zero.
            contentLoaded = false;

            loadingTextureLoaded = false;
            loadingTextureLoadStarted = false;

            hasDrawn = false;
            hasDrawnLoading = false;
            loadStarted = false;

            clearAnimTime = 0;

            // Stored so Update can detect a rotation change by comparing against the current
            // display rotation.
            lastDisplayOrientation = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.Rotation;
            // All four orientations are allowed; size changes after a rotation are handled by
            // Window_OrientationChanged.
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight |
                                          DisplayOrientation.Portrait | DisplayOrientation.PortraitDown;
        }

        /// <summary>
        /// Set only at the end of Load; it switches Draw from the white clear to fading out the
        /// loading image.
        /// </summary>
        bool contentLoaded;
        /// <summary>
        /// Runs once, from Update, after the loading image has been shown at full opacity. It adds
        /// and initializes settings, audio, the screen manager and the ad helper in that order,
        /// then creates the purchase manager.
        /// </summary>
        void Load()
        {
            Components.Add(GameSettings.Global);
            GameSettings.Global.InitializeIfNeeded();

            GameSettings.Global.useTouchScreen = true;
            GameSettings.Global.useMouseTouchScreen = false;

            AudioManager.Initialize("Content/Audio/Arranger.xgs", Content);
            
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            screenManager.InitializeIfNeeded();

            AdHelper.Initialize(this);

            // Set before the component is added; in XNA, components with a higher DrawOrder are
            // drawn later.
            AdHelperBase.Current.DrawOrder = 190;
            Components.Add(AdHelperBase.Current);

            AdHelperBase.Current.InitializeIfNeeded();

            GameSettings.Global.InAppPurchaseManager = new InAppPurchaseManager();

            contentLoaded = true;
            //Global had to load during content load, since the gamecomponent will only start loading on fully back in main thread!
        }

        /// <summary>
        /// Last seen display rotation; compared on every Update.
        /// </summary>
        SurfaceOrientation lastDisplayOrientation;
        /// <summary>
        /// Not attached to an event here; Update calls it with a null sender when the rotation
        /// differs. It reads the new display size, reapplies the resolution, then brings the
        /// gameplay camera and the main menu camera in line with it.
        /// </summary>
        void Window_OrientationChanged(object sender, EventArgs e)
        {
            lastDisplayOrientation = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.Rotation;
            
            Android.Graphics.Point size = new Android.Graphics.Point();
            // API levels 12 and above use GetSize; older ones read the display's Width and Height.
            if ((int)Build.VERSION.SdkInt > 11)
            {
                Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.GetSize(size);
            }
            else
            {
                size.X = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.Width;
                size.Y = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.Height;
            }
            int displayWidth = size.X;
            int displayHeight = size.Y;
            SetDisplayMode(displayWidth, displayHeight);

            // The gameplay camera is static and may be null when no gameplay has set it up.
            if (GameplayScreen.Camera != null)
            {
                GameplayScreen.Camera.ViewPortSize = GameSettings.Global.screenResolution;
                GameplayScreen.Camera.Update(0);
            }

            if (screenManager != null)
            {
                screenManager.CameraMain.ViewPortSize = GameSettings.Global.screenResolution;
                // Zoom matches the global scale, so world units are scaled to screen pixels.
                screenManager.CameraMain.Zoom = new Vector2(GameSettings.Global.Scale);
                screenManager.CameraMain.Update(0);

                // Example: a screen centre of (640, 360) with Scale 2 puts the camera at (320,
                // 180).
                screenManager.CameraMain.Position = screenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale;
                screenManager.CameraMain.Update(0);

                screenManager.CameraMain.GetMatrix(Vector3.One);

                screenManager.ResolutionChanged();
            }
        }


        /// <summary>
        /// Ignores a width of zero or less. Otherwise it updates the settings resolution and the
        /// backbuffer size and informs the ads, then applies the graphics changes and resizes
        /// render targets to match.
        /// </summary>
        private void SetDisplayMode(int width, int height)
        {
            if (width <= 0)
            {
                return;
            }
            GameSettings.Global.SetResolution(width, height);

            graphics.PreferredBackBufferWidth = GameSettings.Global.screenResolution.X;
            graphics.PreferredBackBufferHeight = GameSettings.Global.screenResolution.Y;

            if (AdHelperBase.Current != null)
            {
                AdHelperBase.Current.UpdateVisibleAds();
                AdHelperBase.Current.ResolutionChanged();
            }

            graphics.ApplyChanges();

            if (DrawingManager.RenderTargetManager != null)
            {
                // Called after ApplyChanges so render targets are resized to the backbuffer size
                // just applied.
                DrawingManager.RenderTargetManager.BackbufferResized(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y);
            }
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Unless the game is already exiting, the screen manager is told to terminate and save,
        /// and a save is requested. Any exception is swallowed, so the base call always runs.
        /// </summary>
        protected override void OnDeactivated(object sender, System.EventArgs args)
        {
            try
            {
                if (!SharedClasses.GameSettingsBase.GameIsExiting)
                {
                    if (screenManager != null)
                    {
                        screenManager.applicationWillTerminate();
                    }
                    if (screenManager != null)
                    {
                        screenManager.applicationWillSave();
                    }
                    if (GameSettings.Global != null)
                    {
                        GameSettings.Global.SaveRequest(true, SharedClasses.GameSettingsBase.SaveTypeEnum.Normal);
                    }
                }
            }
            catch
            {
            }
            base.OnDeactivated(sender, args);
        }

        /// <summary>
        /// Sets GameIsExiting before saving, so a later OnDeactivated skips its own save. Nothing
        /// is saved if GameSettings.Global is null.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            if (GameSettings.Global != null)
            {
                if (screenManager != null)
                {
                    screenManager.applicationWillSave();
                }
                SharedClasses.GameSettingsBase.GameIsExiting = true;
                GameSettings.Global.SaveRequest(true, SharedClasses.GameSettingsBase.SaveTypeEnum.Normal);
            }
           
            base.OnExiting(sender, args);
        }

       
        /// <summary>
        /// Registers a ResumeManager on the Android window with a new sprite batch, the loading
        /// texture path and the DPI scale, then runs the base initialization.
        /// </summary>
        protected override void Initialize()
        {
            SpriteBatch spriteBatch = new SpriteBatch(GraphicsDevice);

            ((Microsoft.Xna.Framework.AndroidGameWindow)Window).SetResumer(new Microsoft.Xna.Framework.ResumeManager(Services, spriteBatch,
                "Textures/Menu/loading", GameSettings.Global.DPIScale, 0));

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {

        }

        /// <summary>
        /// Loads the image shown during startup and starts its fade-in from zero opacity.
        /// </summary>
        void LoadLoadingTexture()
        {
            GameSettings.Global.LoadingTexture = Content.Load<Texture2D>("Textures/Menu/loading");
            drawLoading = true;
            drawLoadingAlpha = 0;
            loadingTextureLoaded = true;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Empty handler; it does nothing when called.
        /// </summary>
        void Current_DefaultHouseAdClick()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        float clearAnimTime;
        /// <summary>
        /// Checks for rotation first, then advances the windmill timer. While content is not loaded
        /// and a frame has been drawn, it either starts loading the loading image or, once that
        /// image has reached full opacity, calls Load a single time.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Rotation is polled every update instead of relying on an event.
            if (lastDisplayOrientation != Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.Rotation)
            {
                Window_OrientationChanged(null, EventArgs.Empty);
            }

            WindMillRotationTime += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;
            if (!contentLoaded && hasDrawn)
            {
                if (loadingTextureLoaded)
                {
                    // hasDrawnLoading waits for the fade-in to finish, so Load starts only after
                    // the image has appeared fully.
                    if (!loadStarted && hasDrawnLoading)
                    {
                        loadStarted = true;
                        Load();
                    }
                }
                else
                {
                    if (!loadingTextureLoaded && !loadingTextureLoadStarted)
                    {
                        loadingTextureLoadStarted = true;
                        LoadLoadingTexture();
                    }
                }
            }

            base.Update(gameTime);
        }


        /// <summary>
        /// Set by Draw on its first frame before content loads; Update does nothing toward loading
        /// until it is true.
        /// </summary>
        bool hasDrawn;
        /// <summary>
        /// Set by Draw once the loading image has been drawn at full opacity.
        /// </summary>
        bool hasDrawnLoading;
        /// <summary>
        /// Ensures Load runs only once.
        /// </summary>
        bool loadStarted;
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Until Load finishes, each frame is cleared to white. clearAnimTime is advanced here
            // and capped at 1.
            if (!contentLoaded)
            {
                clearAnimTime = Math.Min(1f, clearAnimTime + (float)gameTime.ElapsedGameTime.TotalSeconds);

                Color backgroundColor = Color.White;
                this.GraphicsDevice.Clear(backgroundColor);
                hasDrawn = true;
            }

            // Components draw first, so the loading image is drawn on top of them.
            base.Draw(gameTime);



            if (drawLoading)
            {
                // The check comes before the alpha step, so hasDrawnLoading is set on the frame
                // after full opacity was first drawn. Math.Min makes alpha land exactly on 1.
                if (drawLoadingAlpha == 1)
                {
                    hasDrawnLoading = true;
                }
                if (!contentLoaded)
                {
                    // At 30 frames per second each frame adds about 0.133, so full opacity is
                    // reached after 8 frames.
                    drawLoadingAlpha = Math.Min(1f, drawLoadingAlpha + ((float)gameTime.ElapsedGameTime.TotalSeconds * 4));
                }
                else
                {
                    // After Load, the image fades out at the same rate and the overlay turns off
                    // once alpha is 0.
                    drawLoadingAlpha = Math.Max(0f, drawLoadingAlpha - ((float)gameTime.ElapsedGameTime.TotalSeconds * 4));
                    if (drawLoadingAlpha == 0)
                    {
                        drawLoading = false;
                    }
                }
                if (GameSettings.Global.LoadingTexture != null)
                {
                    // Multiplying White by alpha scales all channels, which fades the image.
                    Color color = Color.White * drawLoadingAlpha;

                    // A SpriteBatch is created and freed each frame while the loading image is shown.
                    var spriteBatch = new SpriteBatch(this.GraphicsDevice);
                    spriteBatch.Begin(SpriteSortMode.Deferred);
                    // The image is centred on the screen, using the texture centre as origin, and
                    // scaled by the global scale.
                    spriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, color,
                                    0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
                                    GameSettings.Global.Scale, SpriteEffects.None, 0);

                    spriteBatch.End();
                    spriteBatch.Dispose();
                }
            }
        }

    }
}
