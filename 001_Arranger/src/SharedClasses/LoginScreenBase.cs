/*
 * Shows a popup sign-in form over the shared user-screen layout, with username and password
 * fields, buttons to sign in, create an account, reset a password and go back, and a second button
 * set for retrying a user fetch. LoadContent builds both button sets before the base load lays
 * them out through SetBtnRectangles, and starts a user fetch if none is cached or running. Update
 * steps the two sets' opacity from the global web-service action and leaves once a
 * non-auto-created online user exists. HandleInput acts only while no web-service action runs.
 * Field taps open a text popup whose result returns through the base InputPopupClosed and
 * DoesStringContainIlligalCharacters.
 */
namespace SharedClasses
{
    using FloodedRenderEngine;
    using FloodedRenderEngine.Drawing;
    using FloodedRenderEngine.G2D;
    using FloodedRenderEngine.GameplayServices;
    using MediaLibraryAccess;
    using MinetixGamesServiceReference = MexondGamesServices.MexondGamesServiceReference;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using SharedClasses.Helpers;
    using System;

    /// <summary>
    /// Shared sign-in screen. Two button sets share one layout: the login set fades in unless the
    /// user is being fetched (loginMode_alpha) and the retry set fades out; input is accepted
    /// only when a set's alpha is exactly 1.
    /// </summary>
    internal abstract class LoginScreenBase : UserScreenBase
    {
        /// <summary>
        /// Tap and draw areas of the username and password fields, indexed by inputFields; rebuilt
        /// on every SetBtnRectangles call, so it stays null until the base LoadContent has run.
        /// </summary>
        private Rectangle[] input_Rec;
        /// <summary>
        /// Opacity of the retry set and the sign-in failed heading, held in 0..1 by the clamps in
        /// Update.
        /// </summary>
        private float retryMode_alpha;
        /// <summary>
        /// Opacity of the login set, brought to exactly 1 by Math.Min in Update; HandleInput
        /// compares with 1f, so that clamp is what makes the set usable.
        /// </summary>
        private float loginMode_alpha;
        /// <summary>
        /// Retry, change-user and optional back buttons, indexed by ButtonIndexes_retry and placed
        /// over the matching login buttons.
        /// </summary>
        private ButtonsHelper buttons_retry;
        /// <summary>
        /// Labels are protected so a derived screen can replace them; button labels are passed once
        /// in LoadContent, so a later reassignment reaches only text drawn or formatted at run
        /// time.
        /// </summary>
        protected string signInString = "Sign In";
        protected string createAccountString = "Create Account";
        protected string forgotPasswordString = "Forgot Password";
        protected string backString = "Back";
        protected string userNameString = "Username/Email";
        protected string passWordString = "Password";
        /// <summary>
        /// {0} takes a field label, so passWordString gives "Incorrect Password".
        /// </summary>
        protected string incorrectString = "Incorrect {0}";
        /// <summary>
        /// {0} takes a comma plus the allowed special characters, appended after 0-9.
        /// </summary>
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";
        protected string retryString = "Retry";
        protected string changeuserString = "Change user";
        protected string signinfailedString = "Sign in failed!";
        protected string okString = "Ok";
        protected string cancelString = "Cancel";

        /// <summary>
        /// Starts with both fields empty (inputValues index 0 is the username, 1 the password),
        /// both button sets fully transparent and the username field selected.
        /// </summary>
        public LoginScreenBase()
        {
            this.inputValues = new string[] { "", "" };
            base.TransitionOnTime = 0.5f;
            base.TransitionOffTime = 0.5f;
            this.retryMode_alpha = 0f;
            this.loginMode_alpha = 0f;
            this.selectedInputField = (int)inputFields.username;
            base.IsPopup = true;
        }

        public override void LoadContent()
        {
            // Add order fixes the indexes ButtonIndexes_login relies on: sign in 0, create account
            // 1, forgot password 2, back 3.
            this.buttons = new ButtonsHelper();
            this.buttons.Add(new Button(this.signInString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
            this.buttons[0].FontScale = this.fontScale;
            this.buttons.Add(new Button(this.createAccountString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
            this.buttons[1].FontScale = this.fontScale;
            this.buttons.Add(new Button(this.forgotPasswordString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
            this.buttons[2].FontScale = this.fontScale;
            this.buttons_retry = new ButtonsHelper();
            this.buttons_retry.Add(new Button(this.retryString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
            this.buttons_retry[0].FontScale = this.fontScale;
            this.buttons_retry.Add(new Button(this.changeuserString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
            this.buttons_retry[1].FontScale = this.fontScale;
            // The screen's own back buttons are added only when the base textured back button is
            // off, so buttons[3] and buttons_retry[2] exist only then; SetBtnRectangles tests the
            // same flag before touching them.
            if (!base.DisplayBackBtn)
            {
                this.buttons.Add(new Button(this.backString, InputState.InputActionName_digital.menu_cancel, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
                this.buttons[3].FontScale = this.fontScale;
                this.buttons_retry.Add(new Button(this.backString, InputState.InputActionName_digital.length, 405, 40, this.btnBorder_width, this.btnBorderColor, this.btnColor, this.btnTouchColor, this.btnFont_color, this.btnFontTouch_color, this.font));
                this.buttons_retry[2].FontScale = this.fontScale;
            }
            MinetixGamesServiceReference.UserData onlineUser = GameSettings.Global.GetOnlineUser();
            // Fetches the user only when no user fetch is running and no
            // online user is cached, so opening the screen does not fire a second request.
            if ((GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.getuser) && (onlineUser == null))
            {
                GameSettings.Global.GlobalServices_GetUser();
            }
            // Runs last because the base LoadContent calls SetBtnRectangles, which positions the
            // buttons created above.
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            if (!base.IsExiting)
            {
                // A cancel press starts the exit; the checks below still run for this frame.
                if (input.MenuCancel(GameSettings.Global.Host, true))
                {
                    base.ExitScreen();
                }
                // While any web-service user action runs, neither set reacts; Draw shows the
                // loading texture in that state.
                if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
                {
                    // Hit-tests the login buttons first; the index is acted on only when the login
                    // set is fully shown, otherwise the retry set gets its own hit test below.
                    int index = this.buttons.HandleInput(input);
                    if (this.loginMode_alpha == 1f)
                    {
                        if (index > -1)
                        {
                            switch (index)
                            {
                                case (int)ButtonIndexes_login.signin:
                                    // Rejects a username shorter than the global minimum or an
                                    // empty password before any request; with a minimum of 3, "ab"
                                    // fails whatever the password is.
                                    if ((this.inputValues[0].Length < GameSettings.Global.username_MinNrOfCharacters) || (this.inputValues[1].Length <= 0))
                                    {
                                        string message = string.Empty;
                                        // A too-short username is reported first; only when it
                                        // passes can the empty password be the cause.
                                        if (this.inputValues[0].Length >= GameSettings.Global.username_MinNrOfCharacters)
                                        {
                                            message = string.Format(this.incorrectString, this.passWordString);
                                        }
                                        else
                                        {
                                            message = string.Format(this.incorrectString, this.userNameString);
                                        }
                                        GameSettings.Global.DisplayMessage(message);
                                    }
                                    else
                                    {
                                        // Sends the credentials; the outcome arrives later through
                                        // the global state, and Update closes the screen once a
                                        // non-auto-created online user is available.
                                        GameSettings.Global.GlobalServices_SignIn(this.inputValues[0], this.inputValues[1]);
                                    }
                                    break;

                                case (int)ButtonIndexes_login.createuser:
                                    this.OpenCreateUserScreen();
                                    break;

                                case (int)ButtonIndexes_login.forgotpassword:
                                    this.OpenForgotPassowordScreen();
                                    break;

                                case (int)ButtonIndexes_login.back:
                                    base.ExitScreen();
                                    break;
                            }
                        }
                        else if ((index == -1) && input.NewClick)
                        {
                            // A new click that hit no button is tested against the two field
                            // rectangles.
                            Vector2 clickPosition = input.ClickPosition;
                            if (InputHelper.ClickedOnObject(clickPosition, this.input_Rec[0]))
                            {
                                // selectedInputField is set before Show because InputPopupClosed
                                // writes the popup result into whichever field is selected when it
                                // closes.
                                this.selectedInputField = (int)inputFields.username;
                                Input_MessageBox.Show(this.userNameString, "", this.inputValues[this.selectedInputField], false, this.okString, this.cancelString, new Input_MessageBoxEventHandler(this.InputPopupClosed));
                            }
                            else if (InputHelper.ClickedOnObject(clickPosition, this.input_Rec[1]))
                            {
                                this.selectedInputField = (int)inputFields.password;
                                // The fourth argument is true only for the password field.
                                Input_MessageBox.Show(this.passWordString, "", this.inputValues[this.selectedInputField], true, this.okString, this.cancelString, new Input_MessageBoxEventHandler(this.InputPopupClosed));
                            }
                        }
                    }
                    else if ((this.retryMode_alpha == 1f) && ((index = this.buttons_retry.HandleInput(input)) > -1))
                    {
                        switch (index)
                        {
                            case (int)ButtonIndexes_retry.retry:
                                // Starts another user fetch; Update then fades both sets while it
                                // runs.
                                GameSettings.Global.GlobalServices_GetUser();
                                break;

                            case (int)ButtonIndexes_retry.changeuser:
                                GameSettings.Global.GlobalServices_SignOut();
                                // Dropping just below 1 stops further retry-set input at once, and
                                // Update keeps fading it from there.
                                this.retryMode_alpha -= 0.01f;
                                break;

                            case (int)ButtonIndexes_retry.back:
                                base.ExitScreen();
                                break;
                        }
                    }
                }
            }
            base.HandleInput(input);
        }

        protected override void SetBtnRectangles()
        {
            // The base call recomputes box_rectangle, which every rectangle below is placed
            // relative to.
            base.SetBtnRectangles();
            float menuScale = GameSettings.Global.MenuScale;
            this.input_Rec = new Rectangle[2];
            // Fields span the middle 90% of the box width, 40 units tall, at 50 and 140 units
            // below the box top; with menuScale 1 and a 450-wide box, each is 405 wide and starts
            // 22 pixels in.
            this.input_Rec[0] = new Rectangle((int) (this.box_rectangle.X + (this.box_rectangle.Width * 0.05f)), (int) (this.box_rectangle.Y + (50f * menuScale)), (int) (this.box_rectangle.Width * 0.9f), (int) (40f * menuScale));
            this.input_Rec[1] = new Rectangle((int) (this.box_rectangle.X + (this.box_rectangle.Width * 0.05f)), (int) (this.box_rectangle.Y + (140f * menuScale)), (int) (this.box_rectangle.Width * 0.9f), (int) (40f * menuScale));
            this.buttons[0].Position = new Vector2(this.box_rectangle.X + (this.box_rectangle.Width * 0.05f), this.box_rectangle.Y + (205f * menuScale));
            // Width is divided by menuScale while Scale carries menuScale; the height stays 40
            // unscaled units.
            this.buttons[0].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
            this.buttons[0].Scale = menuScale;
            // Retry buttons reuse the login buttons' slots, so the two sets overlap while they
            // cross-fade.
            this.buttons_retry[0].Position = this.buttons[0].Position;
            this.buttons_retry[0].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
            this.buttons_retry[0].Scale = menuScale;
            // Lower buttons stack upward from the box bottom by this growing offset: with
            // menuScale 1 and the back button, back sits at Bottom-50, create account at
            // Bottom-120 and forgot password at Bottom-180; without it, create account at
            // Bottom-50 and forgot password at Bottom-110.
            float bottomOffset = 50f * menuScale;
            if (!base.DisplayBackBtn)
            {
                this.buttons[3].Position = new Vector2(this.box_rectangle.X + (this.box_rectangle.Width * 0.05f), this.box_rectangle.Bottom - bottomOffset);
                this.buttons[3].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
                this.buttons[3].Scale = menuScale;
                this.buttons_retry[2].Position = this.buttons[3].Position;
                this.buttons_retry[2].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
                this.buttons_retry[2].Scale = menuScale;
                bottomOffset += 70f * menuScale;
            }
            this.buttons[1].Position = new Vector2(this.box_rectangle.X + (this.box_rectangle.Width * 0.05f), this.box_rectangle.Bottom - bottomOffset);
            this.buttons[1].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
            this.buttons[1].Scale = menuScale;
            this.buttons_retry[1].Position = this.buttons[1].Position;
            this.buttons_retry[1].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
            this.buttons_retry[1].Scale = menuScale;
            bottomOffset += 60f * menuScale;
            this.buttons[2].Position = new Vector2(this.box_rectangle.X + (this.box_rectangle.Width * 0.05f), this.box_rectangle.Bottom - bottomOffset);
            this.buttons[2].Size = new Vector2((this.box_rectangle.Width * 0.9f) / menuScale, 40f);
            this.buttons[2].Scale = menuScale;
        }

        /// <summary>
        /// Base update runs first, then the opacities step by elapsedTime, and the exit check uses
        /// the online user read at the top.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            MinetixGamesServiceReference.UserData onlineUser = GameSettings.Global.GetOnlineUser();
            // While the user is fetched (the default value) both panels fade out at one unit per
            // second, so neither set takes input then.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.getuser)
            {
                this.loginMode_alpha = Math.Max(0f, this.loginMode_alpha - elapsedTime);
                this.retryMode_alpha = Math.Max(0f, this.retryMode_alpha - elapsedTime);
            }
            else
            {
                // Otherwise the retry panel fades out and the login panel fades in over one second.
                if (this.retryMode_alpha > 0f)
                {
                    this.retryMode_alpha = Math.Max(0f, this.retryMode_alpha - elapsedTime);
                }
                if (this.loginMode_alpha < 1f)
                {
                    this.loginMode_alpha = Math.Min(1f, this.loginMode_alpha + elapsedTime);
                }
            }
            // An auto-created user does not close the screen; the IsExiting test keeps ExitScreen
            // from being requested again on each frame of the transition off.
            if (!base.IsExiting && ((onlineUser != null) && !onlineUser.IsAutoCreated))
            {
                base.ExitScreen();
            }
        }

        /// <summary>
        /// Called from the base SetFieldValue after a popup closes; it tests selectedInputField
        /// rather than fieldIndex, which match because InputPopupClosed passes selectedInputField.
        /// A true result shows a message and keeps the old field value.
        /// </summary>
        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            if ((this.selectedInputField == (int)inputFields.username) && GameSettingsBase.ContainsIlligalEmailCharacter(value))
            {
                GameSettings.Global.DisplayMessage(string.Format(this.incorrectString, this.userNameString));
                return true;
            }
            if ((this.selectedInputField == (int)inputFields.password) && GameSettingsBase.ContainsIlligalPasswordCharacter(value))
            {
                // The comma prefix makes an allowed set of "!" end the message as "0-9 ,!.".
                GameSettings.Global.DisplayMessage(string.Format(this.onlyAZ09SpecialString, "," + GameSettings.Global.password_AllowedSpecialCharacters));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Base draw paints the background and box first; the form goes on top.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            float menuScale = GameSettings.Global.MenuScale;
            Color titleColor = this.inputTitle_color * base.TransitionAlpha;
            // Any running web-service action replaces the whole form with the loading texture,
            // centered on screen through a center origin and faded by the screen transition.
            if (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.none)
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, Color.White * (1f - base.TransitionPosition), 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f, 1);
            }
            else
            {
                Color boxColor = this.inputBack_color * base.TransitionAlpha;
                Color borderColor = this.inputBorder_color * base.TransitionAlpha;
                Color fontColor = this.inputFont_color * base.TransitionAlpha;
                // The failure heading sits 75 units above the username field at 1.2 times the
                // field font scale.
                if (this.retryMode_alpha > 0f)
                {
                    base.screenManager.SpriteBatch.DrawString(this.font, this.signinfailedString, new Vector2(this.input_Rec[0].X, this.input_Rec[0].Y - (75f * menuScale)), titleColor * this.retryMode_alpha, 0f, Vector2.Zero, ((GameSettings.Global.MenuScale * this.fontScale) * 1.2f), SpriteEffects.None, 0f);
                }
                DrawingManager.DrawOnHudLayer(this.font, this.userNameString + ": ", new Vector2(this.input_Rec[0].X, this.input_Rec[0].Y - (35f * menuScale)), titleColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * this.fontScale, SpriteEffects.None, 0f, 1);
                // The border is the field rectangle grown by inputBorder_width on each side, drawn
                // before the fill so only its edge shows.
                DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[0].X - this.inputBorder_width, this.input_Rec[0].Y - this.inputBorder_width, this.input_Rec[0].Width + (this.inputBorder_width * 2), this.input_Rec[0].Height + (this.inputBorder_width * 2)), borderColor, true, base.screenManager.SpriteBatch);
                // While the retry set is visible the field blends toward light gray by its alpha;
                // at 0 the plain colours are used.
                DrawingManager.DrawFilledRectangle(1, this.input_Rec[0], (this.retryMode_alpha > 0f) ? Color.Lerp(this.inputBackSelect_color, Color.LightGray * base.TransitionAlpha, this.retryMode_alpha) : boxColor, true, base.screenManager.SpriteBatch);
                DrawingManager.DrawOnHudLayer(this.font, this.inputValues[0], new Vector2(this.input_Rec[0].X, this.input_Rec[0].Y), (this.retryMode_alpha > 0f) ? Color.Lerp(fontColor, Color.DarkGray * base.TransitionAlpha, this.retryMode_alpha) : fontColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * this.fontScale, SpriteEffects.None, 0f, 1);
                DrawingManager.DrawOnHudLayer(this.font, this.passWordString + ": ", new Vector2(this.input_Rec[1].X, this.input_Rec[1].Y - (35f * menuScale)), titleColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * this.fontScale, SpriteEffects.None, 0f, 1);
                DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[1].X - this.inputBorder_width, this.input_Rec[1].Y - this.inputBorder_width, this.input_Rec[1].Width + (this.inputBorder_width * 2), this.input_Rec[1].Height + (this.inputBorder_width * 2)), borderColor, true, base.screenManager.SpriteBatch);
                // Unlike the username field, the password box fills with white scaled by the
                // transition rather than inputBack_color.
                DrawingManager.DrawFilledRectangle(1, this.input_Rec[1], (this.retryMode_alpha > 0f) ? Color.Lerp(this.inputBackSelect_color, Color.LightGray * base.TransitionAlpha, this.retryMode_alpha) : (Color.White * base.TransitionAlpha), true, base.screenManager.SpriteBatch);
                // The password itself is never drawn; a fixed "***" appears whenever it is
                // non-empty or the retry set is visible, so its length is not shown.
                string str = (this.retryMode_alpha > 0f) ? "***" : ((this.inputValues[1].Length <= 0) ? "" : "***");
                DrawingManager.DrawOnHudLayer(this.font, str, new Vector2(this.input_Rec[1].X, this.input_Rec[1].Y), (this.retryMode_alpha > 0f) ? Color.Lerp(fontColor, Color.DarkGray * base.TransitionAlpha, this.retryMode_alpha) : fontColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * this.fontScale, SpriteEffects.None, 0f, 1);
                // Each set is drawn only while visible, its opacity multiplied by the screen
                // transition.
                if (this.loginMode_alpha > 0f)
                {
                    this.buttons.Draw(base.TransitionAlpha * this.loginMode_alpha, base.screenManager.SpriteBatch);
                }
                if (this.retryMode_alpha > 0f)
                {
                    this.buttons_retry.Draw(base.TransitionAlpha * this.retryMode_alpha, base.screenManager.SpriteBatch);
                }
            }
        }

        /// <summary>
        /// Derived screens supply the screens opened by the forgot-password and create-account
        /// buttons.
        /// </summary>
        protected abstract void OpenForgotPassowordScreen();
        protected abstract void OpenCreateUserScreen();

        /// <summary>
        /// Values must match the Add order in LoadContent; back exists only when DisplayBackBtn is
        /// false.
        /// </summary>
        private enum ButtonIndexes_login
        {
            signin,
            createuser,
            forgotpassword,
            back
        }

        /// <summary>
        /// Indexes into buttons_retry, matching its Add order.
        /// </summary>
        private enum ButtonIndexes_retry
        {
            retry,
            changeuser,
            back
        }

        /// <summary>
        /// Indexes into both inputValues and input_Rec.
        /// </summary>
        private enum inputFields
        {
            username,
            password
        }
    }
}
