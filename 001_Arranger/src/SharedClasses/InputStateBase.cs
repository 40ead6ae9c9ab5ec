using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace SharedClasses
{
    /// <summary>
    /// Tracked state of one touch slot. Slots are matched to touch Ids from frame to frame so a
    /// finger keeps its slot.
    /// </summary>
    public class CurrentInputState
    {
        /// <summary>
        /// Only -1 marks a slot as free for a new touch. A fresh slot holds 0 until a touch has
        /// been assigned to it and then lifted.
        /// </summary>
        public int TouchID;
        public Vector2 Movement;
        public Vector2 Position;
        public TouchLocationState TouchState;
        public bool NewTouch;
        public bool NewRelease;
        public bool TouchDown;
        public float TouchDownTime;
        public bool LastDown;
    }

    public abstract class InputStateBase
    {
        /// <summary>
        /// length is the count of directions, not a direction.
        /// </summary>
        public enum ThumbDir
        {
            left,
            right,
            up,
            down,
            length
        }

        public readonly List<GestureSample> Gestures = new List<GestureSample>();

        private Vector2 MouseDownPosition;
        private float MouseDownTime;

        //Stores the time since the last mousedown, used to see if it was double clicked.
        public float LastMouseDownTime = 0;

        private int defaultTouchIndex;
        /// <summary>
        /// Static, so every instance shares the slots. Each constructor replaces the array, so the
        /// last instance built wins.
        /// </summary>
        public static CurrentInputState[] TouchStates;

        public float MaxTapJitterTolerance { get { return maxTapJitterTolerance; } }
        float maxTapJitterTolerance;

        //Input
        public bool NewTap;
        public bool NewDoubleTap;
        public Vector2 TapPosition;
        public bool NewHold;
        public Vector2 HoldPosition;
        float thumbStickSensetivity = 0.3f;

        bool IsHolding;
        public bool NewFlick;
        public Vector2 FlickAmount;
        public bool NewClick;
        public Vector2 ClickPosition;
        public bool NewScroll;
        public float NewScroll_time = 0;
        public Vector2 ScrollAmount;

        /// <summary>
        /// Static defaults that the constructors overwrite. The parameterless constructor passes in
        /// whatever values they hold at that time.
        /// </summary>
        public static int MaxTouchInputs = 3;
        public static int MaxInputs = 1;
        public enum ActionSetName : int
        {
            MenuControls,
            InGameControls,
            length
        };

        public TouchCollection CurrentTouchStates;

        public KeyboardState CurrentKeyboardStates;
        public KeyboardState LastKeyboardStates; //1 frame before, needed to detect changes

        public readonly GamePadState[] CurrentGamePadStates;
        public readonly GamePadState[] LastGamePadStates;
        public readonly bool[] GamePadWasConnected;
        public InputStateBase() : this(MaxTouchInputs, MaxInputs)
        {


        }
        public InputStateBase(int maxTouchInputs, int maxGamepadInputs)
        {
            MaxTouchInputs = maxTouchInputs;
            MaxInputs = maxGamepadInputs;

            // Building an input state resets these global device flags.
            GameSettings.Global.useMouse = false;
            GameSettings.Global.useGamePad = false;
            GameSettings.Global.useSteamController = false;

            defaultTouchIndex = 0;
            // One slot per touch the game will track. Any touches beyond MaxTouchInputs are
            // dropped in Update.
            TouchStates = new CurrentInputState[MaxTouchInputs];

            for (int i = 0; i < MaxTouchInputs; i++)
            {
                TouchStates[i] = new CurrentInputState();
            }

            NewTap = false;
            NewDoubleTap = false;
            NewHold = false;
            IsHolding = false;
            NewFlick = false;
            NewClick = false;

            CurrentKeyboardStates = new KeyboardState();
            LastKeyboardStates = new KeyboardState();
            // Gamepad arrays are sized once here. Player indexes from 0 to MaxInputs - 1 are valid
            // in the lookups below.
            CurrentGamePadStates = new GamePadState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
        }

        /// <summary>
        /// Call once per frame. The edge checks (new press or release) compare against the state
        /// saved here, so calling this twice in a frame wipes out those edges.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            LastMouseDownTime += elapsedTime;

            // Save the old state before reading the new one, or a key press never shows as new.
            LastKeyboardStates = CurrentKeyboardStates;
            CurrentKeyboardStates = Keyboard.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }

            // These flags only hold for the frame they were raised in.
            NewFlick = false;
            NewHold = false;
            NewTap = false;
            NewDoubleTap = false;
            NewScroll = false;
            NewClick = false;

            CurrentTouchStates = TouchPanel.GetState();
            Gestures.Clear();

            // All queued gestures are drained, so none carry over into a later frame. When several
            // of one kind arrive in one frame, the last one sets the position.
            if (TouchPanel.EnabledGestures != 0)
            {
                while (TouchPanel.IsGestureAvailable)
                {
                    GestureSample gs = TouchPanel.ReadGesture();
                    Gestures.Add(gs);

                    switch (gs.GestureType)
                    {
                        case GestureType.Flick:
                            // Delta is in pixels per second. Scaling by frame time and negating
                            // gives a per-frame step that points against the finger: (600,0) at
                            // 1/60 s gives (-10,0).
                            FlickAmount = -gs.Delta * elapsedTime;
                            NewFlick = true;
                            break;
                        case GestureType.Tap:
                            NewTap = true;
                            ClickPosition = gs.Position;
                            TapPosition = ClickPosition;
                            break;
                        case GestureType.DoubleTap:
                            NewDoubleTap = true;
                            TapPosition = gs.Position;
                            break;
                        case GestureType.Hold:
                            NewHold = true;
                            HoldPosition = gs.Position;
                            break;
                    }
                }
            }

            if (GameSettings.Global.useTouchScreen)
            {
                //Reset this input required by any controls used in the game
                GameSettings.Global.useMouse = false;
                //Now go though all the touches and position them into the XNA controller system.
                TouchLocation?[] tStates = new TouchLocation?[MaxTouchInputs];
                // First keep touches whose Id is already in a slot, so each finger stays put.
                foreach (TouchLocation t in CurrentTouchStates)
                {
                    bool found = false;
                    for (int i = 0; i < MaxTouchInputs; i++)
                    { //Try to find the same Id we had from the last way.
                        if (t.Id == TouchStates[i].TouchID)
                        {
                            tStates[i] = t;
                            found = true;
                            break;
                        }
                    }
                    // A new touch takes the first free slot, starting from its previous location
                    // if one exists. With no free slot it is ignored this frame.
                    if (!found)
                    {
                        TouchLocation previousLocation;
                        if (!t.TryGetPreviousLocation(out previousLocation))
                        {
                            previousLocation = t;
                        }
                        for (int i = 0; i < MaxTouchInputs; i++)
                        {
                            if (TouchStates[i].TouchID == -1 && !tStates[i].HasValue)
                            {
                                tStates[i] = previousLocation;
                                break;
                            }
                        }
                    }
                }
                //Then loop thought our existing and assign+offset out new stuff
                for (int i = 0; i < MaxTouchInputs; i++)
                {
                    // Read before the flags are reset below, since the press and release edges
                    // depend on it.
                    bool wasDown = TouchStates[i].TouchDown;

                    TouchStates[i].Movement = Vector2.Zero;
                    TouchStates[i].NewTouch = false;
                    TouchStates[i].NewRelease = false;
                    TouchStates[i].TouchDown = false;
                    TouchStates[i].LastDown = false;

                    if (tStates[i].HasValue)
                    {
                        if (tStates[i].Value.State == TouchLocationState.Pressed || tStates[i].Value.State == TouchLocationState.Moved)
                        {
                            TouchStates[i].TouchDown = true;
                            TouchStates[i].TouchDownTime += elapsedTime;
                        }

                        if (TouchStates[i].TouchDown)
                        {
                            LastMouseDownTime = 0;
                            if (tStates[i].Value.State == TouchLocationState.Moved)
                            {
                                // Old minus new, so the value points against the drag. Moving from
                                // X 100 to 110 gives -10.
                                TouchStates[i].Movement = TouchStates[i].Position - tStates[i].Value.Position;
                            }
                            if (wasDown)
                            {
                                TouchStates[i].LastDown = true;
                            }
                            // A touch that was not down last frame counts as new, and its down
                            // time starts again from zero.
                            if (!TouchStates[i].LastDown && TouchStates[i].TouchDown)
                            {
                                TouchStates[i].NewTouch = true;
                                TouchStates[i].TouchDownTime = 0f;
                            }
                        }
                        else if (wasDown)
                        {
                            TouchStates[i].NewRelease = true;
                        }

                        // The newest press becomes the default slot, which all mouse-style queries
                        // read.
                        if (TouchStates[i].NewTouch) defaultTouchIndex = i;
                        TouchStates[i].Position = tStates[i].Value.Position;
                        TouchStates[i].TouchState = tStates[i].Value.State;
                        TouchStates[i].TouchID = tStates[i].Value.Id;
                    }
                    else if (TouchStates[i].TouchID != -1)
                    {
                        if (TouchStates[i].TouchState == TouchLocationState.Moved || TouchStates[i].TouchState == TouchLocationState.Pressed) TouchStates[i].NewRelease = true;
                        TouchStates[i].TouchState = TouchLocationState.Released;
                        TouchStates[i].TouchID = -1;
                    }
                }

            }

            // Nothing shown ever makes defaultTouchIndex negative, so in practice this branch
            // always runs.
            if (defaultTouchIndex >= 0)
            {
                //If anything is actually pressed
                if (NewScroll_time < 2f) NewScroll_time += elapsedTime;
                float tapMax = 1.024f;  //How fast before it is a hold instead of a tap?

                // Scaled by screen density. At DPIScale 2 a finger may drift 70 pixels and a mouse
                // 40 before a tap turns into a drag.
                maxTapJitterTolerance = 35 * GameSettings.Global.DPIScale;
                if (!GameSettings.Global.useTouchScreen)
                {
                    maxTapJitterTolerance = 20 * GameSettings.Global.DPIScale;
                }
                //If we just pressed down... remember the position.. and the time we started the press.
                if (TouchStates[defaultTouchIndex].NewTouch)
                {
                    MouseDownPosition = TouchStates[defaultTouchIndex].Position;
                    MouseDownTime = 0;
                    ClickPosition = MouseDownPosition;
                    IsHolding = true;
                }
                else if (TouchStates[defaultTouchIndex].NewRelease) //And we released...  
                {
                    if (!NewClick)
                    {
                        // A release near the start point moves ClickPosition to the release point.
                        // A release farther away keeps the press point.
                        if (Vector2.Distance(MouseDownPosition, TouchStates[defaultTouchIndex].Position) < maxTapJitterTolerance)  //And release is close to the location of the original click.
                        {
                            NewClick = false;
                            ClickPosition = TouchStates[defaultTouchIndex].Position;
                        }

                        // Only a press shorter than tapMax that never drifted past the tolerance
                        // counts as a click.
                        if (IsHolding && MouseDownTime < tapMax)  //If it was short we count it as a click
                        {
                            NewClick = true;
                        }
                    }
                    if (!GameSettings.Global.useTouchScreen)
                    {
                        //A click was aborted, but maybe it was a flick
                        if (!IsHolding && GestureIsEnabled(GestureType.Flick))
                        {
                            // Distance over hold time, scaled to one frame. 300 pixels over 0.5 s
                            // at 1/60 s gives 10, which is under the 20 needed for a flick.
                            Vector2 velocity = ((MouseDownPosition - TouchStates[defaultTouchIndex].Position) / MouseDownTime) * elapsedTime;
                            float velLength = velocity.Length();
                            if (velLength > 20f) //And with a high velocity..?
                            {
                                NewFlick = true;
                                FlickAmount = velocity;                                
                            }
                        }
                    }
                }
                else if (TouchStates[defaultTouchIndex].TouchDown && TouchStates[defaultTouchIndex].Movement.Length() > 0)  //Otherwise it is a scroll with someting to move.
                {
                    NewScroll = true; //Touch Screen dragging
                    NewScroll_time = 0;
                    ScrollAmount = TouchStates[defaultTouchIndex].Movement;
                }

                //Track how long out mouse has been held down.
                if (TouchStates[defaultTouchIndex].TouchDown)
                {
                    MouseDownTime += elapsedTime;
                }
                else
                {
                    IsHolding = false;
                }

                //Then determine if a hold has happened only if we're on a desktop and still holding and haven't moved passed the jitter tolerance.
                if (IsHolding)
                {
                    if (Vector2.Distance(TouchStates[defaultTouchIndex].Position, MouseDownPosition) > maxTapJitterTolerance)
                    {
                        IsHolding = false;
                    }
                    else if (MouseDownTime > tapMax && !GameSettings.Global.useTouchScreen)//Otherwise we could have a hold
                    {
                        //Gesture code for hold... we dont supper touch hold, only mouse hold
                        if (GestureIsEnabled(GestureType.Hold))
                        {
                            NewHold = true;
                        }

                        IsHolding = false; //Stop checking for a hold
                    }
                }

                //Call left mouse down events into the standard tap gestures.
                if (!GameSettings.Global.useTouchScreen)
                {
                    if (GestureIsEnabled(GestureType.Tap))
                    {
                        NewTap = NewClick;
                        TapPosition = ClickPosition;
                    }
                }
            }
            else
            {
                MouseDownTime = 0;
                IsHolding = false;
            }
        }
        /// <summary>
        /// Lets a screen use up this frame's click so a screen below it does not react to it too.
        /// </summary>
        public void ClearCurrentClickState()
        {
            NewClick = false;  //This removes the fact that we just clicked, used by screens that pop up over the top of other screens.
            NewTap = false;
            NewDoubleTap = false;
        }

        static bool GestureIsEnabled(GestureType gestureType)
        {
            return ((TouchPanel.EnabledGestures & gestureType) != 0);
        }

        /// <summary>
        /// The mouse-style queries all read the default touch slot, the most recently pressed one.
        /// </summary>
        public bool IsMouseDown()
        {
            return TouchStates[defaultTouchIndex].TouchDown;
        }
        public bool IsMouseMiddleDown()
        {
            return false;
        }
        public bool IsMouseRightDown()
        {
            return false;
        }
        public bool LastMouseDown()
        {
            return TouchStates[defaultTouchIndex].LastDown;
        }
        public bool IsNewMousePress()
        {
            return TouchStates[defaultTouchIndex].NewTouch;
        }

        public bool IsNewMouseRelease()
        {
            return TouchStates[defaultTouchIndex].NewRelease;
        }
        public bool IsNewMouseRelease(bool _rightbtn)
        {
            if (!_rightbtn)
            {
                return IsNewMouseRelease();
            }
            else
            {
                return false;
            }
        }

        public Vector2 GetMousePosition()
        {
            return TouchStates[defaultTouchIndex].Position;
        }

        /// <summary>
        /// playerIndex comes back as 0 when no pad pressed the button, so check the return value
        /// first.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, out int playerIndex)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewButtonPress(button, i))
                {
                    playerIndex = i;
                    return true;
                }
            }

            playerIndex = 0;
            return false;
        }
        public bool IsNewButtonPress(Buttons button, int playerIndex)
        {

            // A negative index means any connected pad.
            if (playerIndex < 0)
            {
                return IsNewButtonPress(button);
            }

            // Look up inputs for the active player profile.
            GamePadState input = CurrentGamePadStates[playerIndex];

            if (input.IsButtonDown(button) &&
                !LastGamePadStates[playerIndex].IsButtonDown(button))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Tracks whether a new button press has occured this frame on any gamepad.
        /// No direct equivelent on mouse keyboard, but can use other New commands for these.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewButtonPress(button, i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Gets whether or not a specific direction on the left thumbstick
        /// is new in the current gamepad state. If the thumbstick in the
        /// given direction is pressed in the last gamepad state, then this
        /// will return false.
        /// </summary>
        /// <param name="dir">Direction to check for new state.</param>
        public bool IsNewLeftThumbStickPressed(ThumbDir dir, int _playerIndex)
        {

            // Negative means any pad. A direction fires only on the frame the stick crosses past
            // 0.3, not while it stays there. Pushing from 0.1 to 0.5 fires once.
            if (_playerIndex < 0)
            {
                return IsNewLeftThumbStickPressed(dir);
            }
            // Gives nothing unless gamepad use is turned on.
            if (GameSettings.Global.useGamePad)
            {
                switch (dir)
                {
                    case ThumbDir.left:
                        if ((LastGamePadStates[_playerIndex].ThumbSticks.Left.X) > -thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.X < -thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.right: //stick moved right?
                        if ((LastGamePadStates[_playerIndex].ThumbSticks.Left.X) < thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.X > thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.up:
                        if (((LastGamePadStates[_playerIndex].ThumbSticks.Left.Y)) < thumbStickSensetivity)
                        {
                            if ((CurrentGamePadStates[_playerIndex].ThumbSticks.Left.Y) > thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.down:
                        if ((LastGamePadStates[_playerIndex].ThumbSticks.Left.Y) > -thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.Y < -thumbStickSensetivity)
                                return true;
                        }
                        break;
                }

            }
            return false;
        }
        /// <summary>
        /// The reverse of the press test: fires on the frame the stick falls back inside 0.3 from
        /// beyond it.
        /// </summary>
        public bool IsNewLeftThumbStickReleased(ThumbDir dir, int _playerIndex)
        {

            if (_playerIndex < 0)
            {
                return IsNewLeftThumbStickReleased(dir);
            }
            if (GameSettings.Global.useGamePad)
            {
                switch (dir)
                {
                    case ThumbDir.left:
                        if (LastGamePadStates[_playerIndex].ThumbSticks.Left.X < -thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.X > -thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.right: //stick moved right?
                        if (LastGamePadStates[_playerIndex].ThumbSticks.Left.X > thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.X < thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.up:
                        if (LastGamePadStates[_playerIndex].ThumbSticks.Left.Y > thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.Y < thumbStickSensetivity)
                                return true;
                        }
                        break;
                    case ThumbDir.down:
                        if (LastGamePadStates[_playerIndex].ThumbSticks.Left.Y < -thumbStickSensetivity)
                        {
                            if (CurrentGamePadStates[_playerIndex].ThumbSticks.Left.Y > -thumbStickSensetivity)
                                return true;
                        }
                        break;
                }

            }
            return false;
        }
        /// <summary>
        /// Gets whether or not a specific direction on the left thumbstick
        /// is new in the current gamepad state. If the thumbstick in the
        /// given direction is pressed in the last gamepad state, then this
        /// will return false.
        /// </summary>
        /// <param name="dir">Direction to check for new state.</param>
        public bool IsNewLeftThumbStickPressed(ThumbDir dir)
        {

            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewLeftThumbStickPressed(dir, i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Gets whether or not the left thumbstick was newly released
        /// from a specific direction on any gamepad.
        /// </summary>
        /// <param name="dir">Direction to check for new state.</param>
        public bool IsNewLeftThumbStickReleased(ThumbDir dir)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewLeftThumbStickReleased(dir, i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Gets whether or not a specific direction on the right thumbstick
        /// is new in the current gamepad state. If the thumbstick in the
        /// given direction is pressed in the last gamepad state, then this
        /// will return false.
        /// </summary>
        /// <param name="dir">Direction to check for new state.</param>
        public bool IsNewRightThumbStickPressed(ThumbDir dir, int playerIndex)
        {
            if (playerIndex < 0)
            {
                return IsNewRightThumbStickPressed(dir);
            }
            switch (dir)
            {
                case ThumbDir.left:
                    if ((LastGamePadStates[playerIndex].ThumbSticks.Right.X) > -thumbStickSensetivity)
                    {
                        if ((CurrentGamePadStates[playerIndex].ThumbSticks.Right.X) < -thumbStickSensetivity)
                            return true;
                    }
                    break;
                case ThumbDir.right: //stick moved right?
                    if ((LastGamePadStates[playerIndex].ThumbSticks.Right.X) < thumbStickSensetivity)
                    {
                        if ((CurrentGamePadStates[playerIndex].ThumbSticks.Right.X) > thumbStickSensetivity)
                            return true;
                    }
                    break;
                case ThumbDir.up:
                    if (((LastGamePadStates[playerIndex].ThumbSticks.Right.Y)) < thumbStickSensetivity)
                    {
                        if ((CurrentGamePadStates[playerIndex].ThumbSticks.Right.Y) > thumbStickSensetivity)
                            return true;
                    }
                    break;
                case ThumbDir.down:
                    if ((LastGamePadStates[playerIndex].ThumbSticks.Right.Y) > -thumbStickSensetivity)
                    {
                        if ((CurrentGamePadStates[playerIndex].ThumbSticks.Right.Y) < -thumbStickSensetivity)
                            return true;
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Gets whether or not a specific direction on the right thumbstick
        /// is new in the current gamepad state. If the thumbstick in the
        /// given direction is pressed in the last gamepad state, then this
        /// will return false.
        /// </summary>
        /// <param name="dir">Direction to check for new state.</param>
        public bool IsNewRightThumbStickPressed(ThumbDir dir)
        {

            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewRightThumbStickPressed(dir, i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Helper for checking if a button on the given player's gamepad is held down.
        /// </summary>
        public bool IsButtonPress(Buttons button, int playerIndex)
        {
            if (CurrentGamePadStates[playerIndex].IsButtonDown(button))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Helper for checking if a button on the given player's gamepad was released during
        /// this update.
        /// </summary>
        public bool IsNewButtonRelease(Buttons button, int playerIndex)
        {
            if (playerIndex < 0)
            {
                return IsNewButtonRelease(button);
            }

            if (CurrentGamePadStates[playerIndex].IsButtonUp(button))
            {
                if (LastGamePadStates[playerIndex].IsButtonDown(button))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Tracks whether a new button release has occured this frame on any gamepad.
        /// No direct equivelent on mouse keyboard, but can use other New commands for these.
        /// </summary>
        public bool IsNewButtonRelease(Buttons button)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewButtonRelease(button, i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Helper for checking if a key was newly pressed during this update.
        /// </summary>
        public bool IsNewKeyPress(Keys key)
        {
            // Consider keyboard support as well.
            if (CurrentKeyboardStates.IsKeyDown(key) && LastKeyboardStates.IsKeyUp(key))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Helper for checking if a key was released during this update.
        /// </summary>
        public bool IsNewKeyRelease(Keys key)
        {
            // Consider keyboard support as well.
            if (CurrentKeyboardStates.IsKeyUp(key) && LastKeyboardStates.IsKeyDown(key))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Held keys are not tracked, so this always returns false.
        /// For checking for a single key press, use IsNewKeyPress.
        /// </summary>
        public bool IsKeyPress(Keys key)
        {
            return false;
        }
        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// </summary>
        public virtual bool MenuCancel(int playerIndex, bool onrelease)
        {
            if (onrelease)
            {
                return IsNewButtonRelease(Buttons.Back, playerIndex);
            }
            else
            {
                return IsNewButtonPress(Buttons.Back, playerIndex);
            }
        }
    }
}
