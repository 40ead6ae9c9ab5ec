using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using SharedClasses;

namespace SharedClasses
{
    /// <summary>
    /// Owns the screen list, whose last entry is treated as the frontmost; a screen named as a
    /// background is kept apart and always updated and drawn first.
    /// </summary>
    public abstract class ScreenManagerBase : DrawableGameComponent
    {
        #region Globals
        protected Color clearColor = Color.Black;
        protected BlendState finalDrawBlendState = BlendState.Opaque;

        protected float rotateFinalRenderTarget = 0f;

        /// <summary>
        /// Static, so it is shared by every manager instance in the process.
        /// </summary>
        public static bool LoadComplete = false;

        #region Contents

        #region Contents fields
        protected ContentManager content;
        protected SpriteBatch spriteBatch;
        protected SpriteFont font;
        #endregion

        #region Contents properties
        public ContentManager Content
        {
            get { return content; }
        }
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }
        public SpriteFont Font
        {
            get { return font; }
        }
        #endregion

        #endregion

        #region Input

        /// <summary>
        /// Index into screens of the first IsTopMost screen found while drawing, or -1; it is set
        /// in DrawContent and used by the next update.
        /// </summary>
        private int topMostScreenIndex;
        protected InputState input;

        #endregion

        #region Screen handles

        #region Screen Fields

        protected List<GameScreenBase> screens = new List<GameScreenBase>();
        private List<GameScreenBase> screensToUpdate = new List<GameScreenBase>();
        
        #endregion

        #region Screen Properties
        

        /// <summary>
        /// The Screen Manager need to handle the background screen in a special way.
        /// </summary>
        public GameScreenBase BackGround
        {
            get { return backGround; }
        }
        private GameScreenBase backGround;
        #endregion

        #endregion

        #endregion

        #region Construction

        public ScreenManagerBase(Game game)
            : base(game)
        {
            input = GameSettings.Global.GetInputState();
        }

        private bool initialized = false;

        public override void Initialize()
        {
            initialized = true;
            base.Initialize();
        }

        /// <summary>
        /// Initializes the component unless the game already did when it was added.
        /// </summary>
        public void InitializeIfNeeded()
        {
            if (!initialized)
                Initialize();
        }

        #endregion

        #region Content

        protected override void LoadContent()
        {
            // Screens added before this point load here; later ones load as they are added once
            // content is set.
            LoadComplete = true;
            foreach (GameScreenBase screen in screens)
            {
                if (!screen.LoadComplete)
                    screen.LoadContent();
            }
                
            // The handler is attached on every LoadContent call, so repeated loads would run
            // resets more than once.
            GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);
        }

        protected override void UnloadContent()
        {
            font = null;
            foreach (GameScreenBase screen in screens)
            {
                screen.UnloadContent();
            }
            // Screens unload first since they may still reference assets of this content manager.
            content.Unload();
        }

        protected void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            DrawingManager.ResetGraphics();

            // The background is reset only once loaded, while screens in the list are reset
            // regardless.
            if (backGround != null && backGround.LoadComplete)
                backGround.GraphicsDevice_DeviceReset();

            foreach (GameScreenBase screen in screens)
            {
                screen.GraphicsDevice_DeviceReset();
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            GameSettings.Global.GameIsRunningSlow = gameTime.IsRunningSlowly;
            float theElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.Update(theElapsedTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            // Losing app focus below makes every screen see another screen as having focus, so
            // none handles input.
            GameSettings.Global.HasFocus = Game.IsActive;

            input.Update(elapsedTime);

            UpdateContent(elapsedTime);
        }

        protected virtual void UpdateContent(float elapsedTime)
        {
            // The background is updated as if covered and unfocused, so it never takes input.
            if (backGround != null && backGround.LoadComplete)
                backGround.Update(elapsedTime, true, true);

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreenBase screen in screens)
                screensToUpdate.Add(screen);

            bool otherScreenHasFocus = !GameSettings.Global.HasFocus;
            bool coveredByOtherScreen = false;
            // Loop as long as there are screens waiting to be updated.
            
            if (topMostScreenIndex != -1 && !otherScreenHasFocus)
            {
                // The cached index can be stale after screens are removed; out-of-range or
                // non-topmost entries reset it to -1 for the next draw to recompute.
                if (topMostScreenIndex < screensToUpdate.Count)
                {
                    if(screensToUpdate[topMostScreenIndex].IsTopMost)
                    {
                        GameScreenBase screen = screensToUpdate[topMostScreenIndex];
                        if (screen.LoadComplete)
                            screen.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

                        // If this is the first active screen we came across,
                        // give it a chance to handle input.

                        // Here we assume that the GameScreenIsTopMost property is false
                        // for all input screens overlayed on the topmost screen
                        if (screen.TransitionPosition == 0 && !screen.IsExiting)
                            screen.HandleInput(input);
                            

                        // Removed from the working copy so the loop below does not update it a
                        // second time.
                        screensToUpdate.Remove(screen);

                        otherScreenHasFocus = true;

                        if (!screen.IsPopup)
                            coveredByOtherScreen = true;
                    }
                    else
                    {
                        topMostScreenIndex = -1;
                    }
                }
                else
                {
                    topMostScreenIndex = -1;
                }
            }
            // Walks from the end of the list, so the frontmost screen gets the first chance at
            // input and covers those behind it.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreenBase screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                
                // Unloaded screens are skipped, yet still count toward focus and covering below.
                if (screen.LoadComplete)
                    screen.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus && !coveredByOtherScreen && screen.TransitionPosition == 0)
                    {
                        if (screen.LoadComplete && !screen.IsExiting)
                            screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            // Runs after all screens so changes they make this frame are seen by the core update.
            FloodedCore.Update(elapsedTime);
        }

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float theElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.Draw(theElapsedTime);

            base.Draw(gameTime);
        }

        public virtual void Draw(float elapsedTime)
        {
            // Order matters: screens queue their drawing, then pre-render, then the scene renders
            // into the Screen target before it is copied out.
            DrawContent(elapsedTime);

            DrawEnd();

            // Pre Prendering
            foreach (GameScreenBase screen in screens)
            {
                if (screen.ScreenState != ScreenState.Hidden && screen.LoadComplete)
                        screen.PreRender(elapsedTime);
            }

            DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Screen);
            DrawingManager.GraphicsDevice.Clear(clearColor);
            // The target was just cleared with clearColor, so the core render must not clear it
            // again.
            DrawingManager.IgnoreClearBeforeRendering = true;

            FloodedCore.Render();

            // The Screen target is switched away from before being resolved, so its contents can
            // be read as a texture.
            DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.FinalPostProcess);

            DrawingManager.RenderTargetManager.ResolveToTexture(RenderTargetInstance.Screen);

            SpriteBatch.Begin(SpriteSortMode.Immediate, finalDrawBlendState);


            Texture2D renderTargetTexture = DrawingManager.RenderTargetManager.GetTexture(RenderTargetInstance.Screen);

            if (renderTargetTexture != null)
            {
                // For a rotated draw the position swaps width and height, so a quarter-turn
                // rotation about the centre fits a target whose sides are swapped.
                if (rotateFinalRenderTarget != 0)
                {
                    SpriteBatch.Draw(renderTargetTexture, new Vector2(renderTargetTexture.Height * 0.5f, renderTargetTexture.Width * 0.5f), null, Color.White,
                        rotateFinalRenderTarget, new Vector2(renderTargetTexture.Width * 0.5f, renderTargetTexture.Height * 0.5f), 1, SpriteEffects.None, 0f);
                }
                else
                {
                    SpriteBatch.Draw(renderTargetTexture, Vector2.Zero, Color.White);
                }

            }

            SpriteBatch.End();
        }

        protected virtual void DrawContent(float elapsedTime)
        {
            FloodedCore.DrawScene(DrawingManager.GraphicsDevice, elapsedTime, SceneManager.ActiveScene);

            // Draw the backgroundscreen
            if (backGround != null && backGround.LoadComplete)
                backGround.Draw(elapsedTime);

            // Found anew each draw, as an update may have removed screens since the last one;
            // only the first topmost screen is kept.
            topMostScreenIndex = -1;
            for (int i = 0; i < screens.Count; i++)
            {
                GameScreenBase screen = screens[i];
                if(topMostScreenIndex == -1 && screen.IsTopMost)
                {
                    topMostScreenIndex = i;
                }
                if (screen.ScreenState != ScreenState.Hidden)
                { 
                    if (screen.LoadComplete)
                    {
                        // The topmost screen is skipped in the loop and drawn after all others so
                        // it ends up in front.
                        if (!screen.IsTopMost)
                        {
                            screen.Draw(elapsedTime);
                        }
                    }
                    else
                        screen.DrawLoading(elapsedTime);
                }
            }

            if (topMostScreenIndex != -1 && topMostScreenIndex < screens.Count)
            {
                GameScreenBase screen = screens[topMostScreenIndex];
                
                if (screen.LoadComplete)
                {
                    screen.Draw(elapsedTime);
                }
            }
        }
        protected virtual void DrawEnd(){}
        #endregion

        #region Localization

        /// <summary>
        /// Used to get the right asset name for Localized sprites and animations
        /// </summary>
        public string GetLocalizedAssetName(string assetName, string fileExtension, string Culture, string Language)
        {
            // Culture is tried before Language, so the more specific folder wins.
            List<string> searchFolders = new List<string> 
                                {
                                    Culture,
                                    Language
                                };

            foreach (string subFolder in searchFolders)
            {
                // Localized assets share the base name plus a suffix, for example "logo" becomes
                // "logo.fr" with the file "logo.fr.xnb".
                string testAssetName = assetName + "." + subFolder;

                if (System.IO.File.Exists(Path.Combine(Content.RootDirectory + GameSettings.Global.texturesFolder, testAssetName + ".xnb")))
                {
                    return testAssetName;
                }
            }

            // We could not find a localized version of the file. fallback to the default asset name
            return assetName;
        }
        #endregion


        #region Screen Management

        public void FadeBackBufferToBlack(float alpha, int layer)
        {
            FadeBackBufferToColor(alpha, Color.Black, layer);
        }

        /// <summary>
        /// Fades the current framebuffer to a color
        /// </summary>
        /// <param name="alpha">Amount of color to blend</param>
        public void FadeBackBufferToColor(float alpha, Microsoft.Xna.Framework.Color color, int layer)
        {
            // Zero or negative alpha would draw nothing visible, so it returns early.
            if (alpha <= 0f)
                return;

            Viewport viewport = GraphicsDevice.Viewport;
            Point point = new Point(viewport.Width, viewport.Height);
            // The colour is scaled by alpha and alpha-blended over the screen.
            DrawingManager.DrawFilledRectangle(layer, Vector2.Zero, new Vector2(point.X, point.Y), color * alpha, true, DrawingBlendingType.AlphaBlend);
        }
        #endregion

        #region Screen management

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public virtual void AddScreen(GameScreenBase screen)
        {
            
            // The manager is set before loading because LoadContent can reach the manager and its
            // content.
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (content != null)
            {
                screen.LoadContent();
            }

            // A background is recognised by its type name text, so any screen whose ToString
            // contains that word replaces the background rather than joining the list.
            if (screen.ToString().Contains("BackgroundScreen"))
            {
                backGround = screen;
            }
            else
            {
                screens.Add(screen);
            }
            // update the TouchPanel to respond to gestures this screen is interested in
            TouchPanel.EnabledGestures = screen.EnabledGestures;
            
        }
        public void AddScreenFirst(GameScreenBase screen)
        {

            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (content != null)
            {
                screen.LoadContent();
            }

            // Inserted at the back of the stack; gestures are left unchanged.
            screens.Insert(0, screen);

        }

        public virtual void AddScreenBelowTop(GameScreenBase screen)
        {

            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (content != null)
            {
                screen.LoadContent();
            }

            // Goes just below the current last screen; with zero or one screens it goes to the
            // front of the list, under an existing single screen.
            screens.Insert(screens.Count > 1 ? screens.Count - 1 : 0, screen);

        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public virtual void RemoveScreen(GameScreenBase screen)
        {
            // Content is unloaded before removal, whether or not the screen is in the list.
            screen.UnloadContent();

            if (screen.ToString().Contains("BackgroundScreen"))
            {
                backGround = null;
            }
            else
            {
                screens.Remove(screen);
                // Also removed from the working copy so a removal during an update does not update
                // it later in that pass.
                screensToUpdate.Remove(screen);
            }

            // if theres a screen still in the manager, update TouchPanel
            // to respond to gestures that screen is interested in.
            if (screens.Count > 0)
            {
                // Gestures fall back to the new frontmost screen; with no screens left they stay
                // unchanged.
                TouchPanel.EnabledGestures = screens[screens.Count - 1].EnabledGestures;
            }

        }

        public void ExitScreens()
        {
            ExitScreens(false, null);
        }
        

        public void ExitScreens(bool immediately)
        {
            ExitScreens(immediately, null);
        }

        /// <summary>
        /// Exit all screens but the one that have the specified type passed as argument.
        /// </summary>
        public void ExitScreens(Type doNotExitScreenType)
        {
            ExitScreens(false, doNotExitScreenType);
        }

        public void ExitScreens(bool immediately, Type doNotExitScreenType)
        {
            if (immediately)
            {
                // Iterates a copy because RemoveScreen changes the list.
                foreach (GameScreenBase screen in GetScreens())
                {
                    // Screens whose exact type matches are kept; subclasses of that type are still
                    // exited.
                    if (doNotExitScreenType != null && screen.GetType() == doNotExitScreenType)
                        continue;

                    screen.ExitScreen();

                    // Only screens that entered exiting state are removed now; others stay and
                    // finish on their own.
                    if (screen.IsExiting)
                    {
                        RemoveScreen(screen);
                    }
                }
            }
            else
            {
                foreach (GameScreenBase screen in GetScreens())
                {
                    if (doNotExitScreenType != null && screen.GetType() == doNotExitScreenType)
                        continue;

                    screen.ExitScreen();
                }
            }
        }


        /// <summary>
        /// Expose an array holding all the screens.  We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreenBase[] GetScreens()
        {
            return screens.ToArray();
        }

        public int NrOfScreens()
        {
            return screens.Count;
        }


        public bool ContainsScreen(Type screenType)
        {
            foreach (GameScreenBase currentScreen in screens)
            {
                if (currentScreen.GetType() == screenType)
                    return true;
            }
            return false;
        }
        #endregion

        #region Events

        #region Application Delegates
        public void applicationWillTerminate()
        {
            // Front screens are notified first.
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationWillTerminate();
            }
        }

        public void applicationWillSave()
        {
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationWillSave();
            }
        }
        #endregion

        public virtual void ResolutionChanged()
        {
            if (DrawingManager.RenderTargetManager != null)
                DrawingManager.RenderTargetManager.BackbufferResized(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y);

            if (backGround != null)
                backGround.ResolutionChanged();

            if (screens != null)
            {
                // Walks backwards from the front; screens only refresh themselves here and are not
                // removed.
                for (int i = screens.Count - 1; i >= 0; i--)
                {
                    GameScreenBase screen = screens[i];
                    if(screen != null)
                        screen.ResolutionChanged();
                }
            }
        }
        #endregion
    }
}
