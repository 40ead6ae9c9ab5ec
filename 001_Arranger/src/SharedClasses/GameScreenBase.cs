using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace SharedClasses
{
    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which can be combined with
    /// other layers to build up a complex menu system. Times are in seconds. TransitionPosition
    /// runs from 1 (fully off) to 0 (fully on) and is clamped to exactly those ends.
    /// </summary>
    public abstract class GameScreenBase
    {
        #region Properties

        /// <summary>
        /// A popup does not cover the screens below it, so they stay visible and updated.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }
        bool isPopup = false;

        /// <summary>
        /// Seconds the screen takes to transition on when it is activated.
        /// </summary>
        public float TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        float transitionOnTime = 0f;

        /// <summary>
        /// Seconds the screen takes to transition off; 0 makes ExitScreen remove it at once.
        /// </summary>
        public float TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        float transitionOffTime = 0f;

        /// <summary>
        /// The current position of the screen transition, ranging from 0 (fully active, no
        /// transition) to 1 (transitioned fully off to nothing).
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        float transitionPosition = 1f;

        /// <summary>
        /// The alpha value of the screen transition, from 1 (fully active) to 0.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - transitionPosition; }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }
        ScreenState screenState = ScreenState.TransitionOn;

        /// <summary>
        /// True once the screen is going away for good: it transitions off and then removes
        /// itself, instead of waiting to come back when the screen above it leaves.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            set { isExiting = value; }
        }
        bool isExiting = false;

        /// <summary>
        /// True while the screen is transitioning on or active and no other screen has the focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }
        bool otherScreenHasFocus;

        /// <summary>
        /// True until the screen has been fully active for the first time.
        /// </summary>
        public bool IsNew
        {
            get { return isNew; }
        }
        bool isNew = true;

        /// <summary>
        /// The manager draws the first topmost screen last and gives it input first.
        /// </summary>
        public virtual bool IsTopMost
        {
            get { return false; }
        }

        /// <summary>
        /// The manager updates and draws a screen only once this is true; base.LoadContent sets it.
        /// </summary>
        public bool LoadComplete
        {
            get { return loadComplete; }
        }
        protected bool loadComplete = false;

        /// <summary>
        /// The manager that this screen belongs to.
        /// </summary>
        public ScreenManagerBase ScreenManager
        {
            get { return screenManager; }
            set { screenManager = value; }
        }
        protected ScreenManagerBase screenManager;

        /// <summary>
        /// The gestures this screen is interested in; the manager passes them to the TouchPanel.
        /// </summary>
        public GestureType EnabledGestures
        {
            get { return enabledGestures; }
            protected set
            {
                enabledGestures = value;

                // the screen manager handles this during screen changes, but
                // if this screen is active and the gesture types are changing,
                // we have to update the TouchPanel ourself.
                if (ScreenState == ScreenState.Active)
                {
                    TouchPanel.EnabledGestures = value;
                }
            }
        }
        GestureType enabledGestures = GestureType.None;

        #endregion

        #region Initialization

        public virtual void Initialize() { }

        /// <summary>
        /// Load graphics content for the screen. Overrides call this last.
        /// </summary>
        public virtual void LoadContent()
        {
            loadComplete = true;
        }

        /// <summary>
        /// Unload content for the screen.
        /// </summary>
        public virtual void UnloadContent()
        {
            loadComplete = false;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Runs the transition: an exiting screen transitions off and then removes itself, a
        /// covered one transitions off to hidden, any other transitions on to active.
        /// </summary>
        public virtual void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(elapsedTime, transitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(elapsedTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(elapsedTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                    isNew = false;
                }
            }
        }

        /// <summary>
        /// Moves the transition position one step; returns false once it has reached its end,
        /// where it is clamped to exactly 0 or 1.
        /// </summary>
        bool UpdateTransition(float elapsedTime, float time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            if (time <= 0f)
                transitionDelta = 1f;
            else
                transitionDelta = elapsedTime / time;

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if (((direction < 0) && (transitionPosition <= 0f)) ||
                ((direction > 0) && (transitionPosition >= 1f)))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }

        /// <summary>
        /// Allows the screen to handle user input. Only called when the screen is active.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(float elapsedTime) { }

        /// <summary>
        /// Drawn instead of Draw while the screen has not finished loading.
        /// </summary>
        public virtual void DrawLoading(float elapsedTime) { }

        /// <summary>
        /// Called for visible, loaded screens after the draw queue is built, before rendering.
        /// </summary>
        public virtual void PreRender(float elapsedTime) { }

        #endregion

        #region Public Methods

        public virtual void ResolutionChanged() { }

        public virtual void GraphicsDevice_DeviceReset() { }

        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which instantly kills
        /// the screen, this lets it transition off first; with a TransitionOffTime of 0 it is
        /// removed at once.
        /// </summary>
        public virtual void ExitScreen()
        {
            if (transitionOffTime <= 0f && screenManager != null)
            {
                // If the screen has a zero transition time, remove it immediately.
                screenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }

        public virtual void applicationWillSave() { }

        public virtual void applicationWillTerminate() { }

        public virtual void applicationDeactivated() { }

        public virtual void applicationIsTombstoning() { }

        #endregion
    }
}
