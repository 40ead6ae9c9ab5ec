/*
 * Declares the analog and digital input actions on top of the shared input base, which is built
 * with touch and input limits.
 */
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

public class InputState : InputStateBase
{
    public InputState()
        : base(MaxTouchInputs, MaxInputs)
    {

    }
    public enum InputActionName_analog
    {
        cursor_move,
        length
    }
    public enum InputActionName_digital
    {
        menu_up,
        menu_down,
        menu_left,
        menu_right,
        menu_leftskip,
        menu_rightskip,
        menu_select,
        menu_cancel,
        cursor_select,
        menu_pagenext,
        menu_pageprevious,
        menu_signin,
        menu_settings,
        /// <summary>
        /// The trailing length equals the action count, 13 here, so it must stay last.
        /// </summary>
        length
    }
}
