/*
 * Runs a popup form that gathers a username, an email address and a password, checks them locally
 * and passes them to GameSettings.Global.GlobalServices_CreateUser. The typed text lives in the
 * inherited inputValues array, indexed by the inputFields enum. Clicking a field's rectangle opens
 * Input_MessageBox with InputPopupClosed as the callback, and DoesStringContainIlligalCharacters
 * screens a value by the field held in selectedInputField. LoadContent builds the buttons that
 * SetBtnRectangles later positions together with the three input rectangles inside box_rectangle.
 * While a web service user action is pending, buttons and fields are ignored and Draw shows only a
 * loading image; Update closes the screen once a non-auto-created online user exists.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MexondGamesServices.MexondGamesServiceReference;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Providers;

namespace SharedClasses
{
    /** Popup screen used to create a user.
     */
    internal class CreateUserScreenBase : UserScreenBase
    {
        //button indexes:
        enum ButtonIndexes : int
        {
            /// <summary>
            /// These values must match the order in which LoadContent adds the buttons, because
            /// HandleInput casts the returned button index straight to this enum.
            /// </summary>
            createuser = 0,
            back = 1,
        }

        /// <summary>
        /// Indexes both inputValues and input_Rec, so all three must keep this order and length.
        /// </summary>
        enum inputFields : int
        {
            username = 0,
            email = 1,
            password = 2,
        }

        //texts:
        protected string createString = "Create";
        protected string backString = "Back";
        /// <summary>
        /// The {0} slot receives the extra allowed characters: an empty string for the username, or
        /// a comma followed by password_AllowedSpecialCharacters for the password.
        /// </summary>
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";
        protected string maxCharactersString = "{0} cannot be longer than {1} characters.";
        protected string minimumCharactersString = "{0} can not be less than {1} characters.";
        protected string userNameString = "Username";
        protected string emailString = "Email";
        protected string passWordString = "Password";
        protected string incorrectString = "Incorrect {0}";
        protected string requiredString = "required";
        protected string emailInfoString = "We will not share your e-mail with any third party.";
        protected string okString = "Ok";
        protected string cancelString = "Cancel";
        
        /// <summary>
        /// Hit areas and drawing areas of the three fields, rebuilt in SetBtnRectangles;
        /// HandleInput and Draw read them, so they need that method to have run.
        /// </summary>
        Rectangle[] input_Rec;

        public CreateUserScreenBase()
        {
            this.TransitionOnTime = 0.5f;
            this.TransitionOffTime = 0.5f;

            // One empty string per inputFields entry, so the length checks in HandleInput always
            // have a string to measure.
            inputValues = new string[3] { "", "", "" };
            
                        // Username starts selected; the selection changes whenever a field
                        // rectangle is clicked.
                        selectedInputField = (int)inputFields.username;

            IsPopup = true;
        }

        public override void LoadContent()
        {
            buttons = new Helpers.ButtonsHelper();
            // Create is always button 0; its width of 250 and height of 40 are replaced by the
            // layout in SetBtnRectangles.
            buttons.Add(new Helpers.Button(createString, InputState.InputActionName_digital.menu_select, 250, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, this.font));
            buttons[0].FontScale = fontScale;
            
            // Back is added only when DisplayBackBtn is false, so the list holds one or two
            // buttons, and every use of buttons[1] repeats this test.
            if (!DisplayBackBtn)
            {
                buttons.Add(new Helpers.Button(backString, InputState.InputActionName_digital.menu_cancel, 430, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, this.font));
                buttons[1].FontScale = fontScale;
            }
                        
            base.LoadContent();
        }

        protected override void SetBtnRectangles()
        {
            base.SetBtnRectangles();

            // The offsets below are unscaled units multiplied by MenuScale; at a scale of 1.5, the
            // first field sits 75 pixels below the top of the box.
            float scaleFactor = GameSettings.Global.MenuScale;
            
            input_Rec = new Rectangle[3];
            
            // Each field spans 90% of the box width after a 5% left margin and is 40 scaled units
            // tall; the fields start 50, 140 and 230 units down, which leaves a 50-unit gap for
            // each label.
            input_Rec[0] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 50 * scaleFactor), (int)(box_rectangle.Width * 0.9f), (int)(40 * scaleFactor));
            input_Rec[1] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 140 * scaleFactor), (int)(box_rectangle.Width * 0.9f), (int)(40 * scaleFactor));
            input_Rec[2] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 230 * scaleFactor), (int)(box_rectangle.Width * 0.9f), (int)(40 * scaleFactor));
            

            // Create sits under the last field, at 295 units.
            buttons[0].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Y + 295 * scaleFactor);
            // Size is divided by scaleFactor because Scale multiplies it back: with a box width of
            // 400 and a scale of 2, a size of 180 becomes 360 on screen, the same 90% width as the
            // fields.
            buttons[0].Size = new Vector2(box_rectangle.Width * 0.9f / scaleFactor, 40);
            buttons[0].Scale = scaleFactor;

            if (!DisplayBackBtn)
            {
                // Back is anchored 50 scaled units above the bottom of the box, not below Create.
                buttons[1].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Bottom - 50 * scaleFactor);
                buttons[1].Size = new Vector2(box_rectangle.Width * 0.9f / scaleFactor, 40);
                buttons[1].Scale = scaleFactor;
            }
        }
        
        public override void HandleInput(InputState input)
        {
            // Input is dropped while the screen transitions off.
            if (IsExiting)
            {
                return;
            }

            // Cancel starts closing the screen, but this call still goes on to the button and base
            // handling for the current frame.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }

            // Buttons and fields respond only when no web service user action is pending, so a
            // create request cannot be sent while another action runs.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
            {
                // A value above -1 is the index of a pressed button; -1 means no button was
                // pressed.
                int index = buttons.HandleInput(input);

                if (index > -1)
                {
                    //new btn clicked
                    ButtonIndexes selectedBtn = (ButtonIndexes)index;

                    switch (selectedBtn)
                    {
                        // Username and password must both reach username_MinNrOfCharacters. The
                        // later checks then run in order, and the first that fails shows its
                        // message and breaks out of the switch without sending anything.
                        case ButtonIndexes.createuser:

                            // Check if valid input:
                            // valid length, valid email format, illigal characters
                            if (inputValues[(int)inputFields.username].Length >= GameSettings.Global.username_MinNrOfCharacters
                                && inputValues[(int)inputFields.password].Length >= GameSettings.Global.username_MinNrOfCharacters)
                            {
                                // Only the username has a maximum length here.
                                if (inputValues[(int)inputFields.username].Length > GameSettings.Global.username_MaxNrOfCharacters)
                                {
                                    GameSettings.Global.DisplayMessage(string.Format(maxCharactersString, userNameString, GameSettings.Global.username_MaxNrOfCharacters));
                                    break;
                                }

                                if (GameSettingsBase.ContainsIlligalUsernameCharacter(inputValues[(int)inputFields.username]))//check the an illigal value
                                {
                                    // Formatting with an empty argument adds no special characters
                                    // to the allowed list.
                                    GameSettings.Global.DisplayMessage(string.Format(userNameString + ": " + onlyAZ09SpecialString, ""));
                                    break;
                                }

                                if (GameSettingsBase.ContainsIlligalPasswordCharacter(inputValues[(int)inputFields.password]))//check the an illigal value
                                {
                                    // If password_AllowedSpecialCharacters were "!?", the message
                                    // would end in "0-9 ,!?.".
                                    GameSettings.Global.DisplayMessage(string.Format(passWordString + ": " + onlyAZ09SpecialString, "," + GameSettings.Global.password_AllowedSpecialCharacters));
                                    break;
                                }

                                // The test only asks for at least 4 characters, a "." and an "@"
                                // somewhere, plus no disallowed characters; it does not check
                                // where they appear.
                                bool isInvalidEmailAddress = false;

                                // For example, "a@b." has 4 characters and contains both "@" and
                                // ".", so it passes this test.
                                if (inputValues[(int)inputFields.email].Length < 4 || !inputValues[(int)inputFields.email].Contains(".") || !inputValues[(int)inputFields.email].Contains("@"))
                                {
                                    isInvalidEmailAddress = true;
                                }
                                else if (GameSettingsBase.ContainsIlligalEmailCharacter(inputValues[(int)inputFields.email]))
                                {
                                    isInvalidEmailAddress = true;
                                }

                                // Every email failure leads to the same "Incorrect Email" message.
                                if (isInvalidEmailAddress)
                                {
                                    GameSettings.Global.DisplayMessage(string.Format(incorrectString, emailString));
                                    break;
                                }
                                else
                                {                                    
                                    // Reached only when every check has passed. The result of the
                                    // request is not read here; Update closes the screen once the
                                    // online user changes.
                                    GameSettings.Global.GlobalServices_CreateUser(
                                        inputValues[(int)inputFields.username],
                                        inputValues[(int)inputFields.email],
                                        inputValues[(int)inputFields.password]);
                                }
                            }
                            else if (inputValues[(int)inputFields.username].Length < GameSettings.Global.username_MinNrOfCharacters)
                            {
                                // Reached when one of the two lengths is too short. The username
                                // is tested first, so when both are short, only the username
                                // message appears.
                                GameSettings.Global.DisplayMessage(string.Format(minimumCharactersString, userNameString, GameSettings.Global.username_MinNrOfCharacters));
                                break;
                            }
                            else if (inputValues[(int)inputFields.password].Length < GameSettings.Global.username_MinNrOfCharacters)
                            {
                                // The password is measured against the username minimum.
                                GameSettings.Global.DisplayMessage(string.Format(minimumCharactersString, passWordString, GameSettings.Global.username_MinNrOfCharacters));
                                break;
                            }
                        break;
                        case ButtonIndexes.back:
                            ExitScreen();
                        break;
                    }
                }
                else if (index == -1)
                {
                    // When no button was pressed, a new click may select a field. Each field opens
                    // a text popup prefilled with its current value, and InputPopupClosed receives
                    // the result for selectedInputField.
                    if (input.NewClick)
                    {
                        Vector2 aPos = input.ClickPosition;
                        if (InputHelper.ClickedOnObject(aPos, input_Rec[0]))//username field
                        {
                            selectedInputField = (int)inputFields.username;

                            Input_MessageBox.Show(userNameString, "", inputValues[selectedInputField], false, okString, cancelString, new Input_MessageBoxEventHandler(InputPopupClosed));
                        }
                        else if (InputHelper.ClickedOnObject(aPos, input_Rec[1]))//email
                        {
                            selectedInputField = (int)inputFields.email;

                            Input_MessageBox.Show(emailString, "", inputValues[selectedInputField], false, okString, cancelString, new Input_MessageBoxEventHandler(InputPopupClosed));
                        }
                        else if (InputHelper.ClickedOnObject(aPos, input_Rec[2]))//password
                        {
                            selectedInputField = (int)inputFields.password;

                            // Only the password field passes true as the fourth argument to Show.
                            Input_MessageBox.Show(passWordString, "", inputValues[selectedInputField], true, okString, cancelString, new Input_MessageBoxEventHandler(InputPopupClosed));
                        }
                    }
                }
            }

            // Base input handling runs on every path except the early return while IsExiting.
            base.HandleInput(input);
        }

        /// <summary>
        /// Picks the character rule by selectedInputField, shows that rule's message and returns
        /// true when the value breaks it; otherwise returns false.
        /// </summary>
        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            if (selectedInputField == (int)inputFields.email && GameSettingsBase.ContainsIlligalEmailCharacter(value))
            {
                GameSettings.Global.DisplayMessage(string.Format(incorrectString, emailString));
                return true;
            }
            else if (selectedInputField == (int)inputFields.password && GameSettingsBase.ContainsIlligalPasswordCharacter(value))
            {
                // Unlike in HandleInput, these messages carry no field name prefix.
                GameSettings.Global.DisplayMessage(string.Format(onlyAZ09SpecialString, "," + GameSettings.Global.password_AllowedSpecialCharacters));
                return true;
            }
            else if (selectedInputField == (int)inputFields.username && GameSettingsBase.ContainsIlligalUsernameCharacter(value))//check the an illigal value
            {
                GameSettings.Global.DisplayMessage(string.Format(onlyAZ09SpecialString, ""));
                return true;
            }
            
            return false;
        }
        
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Polled every frame: as soon as GetOnlineUser returns a user whose IsAutoCreated is
            // false, the popup closes.
            UserData user = GameSettings.Global.GetOnlineUser();
            if (!IsExiting && user != null && user.IsAutoCreated == false)
            {
                ExitScreen();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            float scaleFactor = GameSettings.Global.MenuScale;
            
            Color titleColor = inputTitle_color * this.TransitionAlpha;

            ///////////////////////
            // Loading
            if (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.none)
            {
                // While a request is pending, only a centred loading image is drawn, growing more
                // opaque as TransitionPosition falls toward 0; the form is skipped.
                DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, new Color(1f, 1f, 1f) * (1f - this.TransitionPosition), 0, new Vector2(GameSettings.Global.LoadingTexture.Width*0.5f, GameSettings.Global.LoadingTexture.Height*0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

                return;
            }

            //////////////////////

            Color boxColor = inputBack_color * this.TransitionAlpha;
            Color borderColor = inputBorder_color * this.TransitionAlpha;
            Color fontColor = inputFont_color * this.TransitionAlpha;
            
            // Each field is drawn as a label 35 scaled units above its rectangle, then a border
            // rectangle, then the box, then the text.
            DrawingManager.DrawOnHudLayer(font, userNameString + ": ", new Vector2(this.input_Rec[0].X, this.input_Rec[0].Y - 35 * scaleFactor), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
            // The border grows the field by inputBorder_width on every side: with a width of 2, a
            // 360 by 40 box gets a 364 by 44 border that starts 2 pixels up and to the left.
            DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[(int)inputFields.username].X - this.inputBorder_width, this.input_Rec[(int)inputFields.username].Y - this.inputBorder_width, this.input_Rec[(int)inputFields.username].Width + this.inputBorder_width * 2, this.input_Rec[(int)inputFields.username].Height + this.inputBorder_width * 2), borderColor, true, screenManager.SpriteBatch);
            DrawingManager.DrawFilledRectangle(1, this.input_Rec[(int)inputFields.username], boxColor, true, screenManager.SpriteBatch);
            DrawingManager.DrawOnHudLayer(font, this.inputValues[(int)inputFields.username], new Vector2(this.input_Rec[(int)inputFields.username].X, this.input_Rec[(int)inputFields.username].Y), fontColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
            DrawingManager.DrawOnHudLayer(font, this.inputValues[(int)inputFields.email], new Vector2(this.input_Rec[(int)inputFields.email].X, this.input_Rec[(int)inputFields.email].Y), fontColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

            DrawingManager.DrawOnHudLayer(font, emailString + ": ", new Vector2(this.input_Rec[(int)inputFields.email].X, this.input_Rec[(int)inputFields.email].Y - 35 * scaleFactor), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
            DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[(int)inputFields.email].X - this.inputBorder_width, this.input_Rec[(int)inputFields.email].Y - this.inputBorder_width, this.input_Rec[(int)inputFields.email].Width + this.inputBorder_width * 2, this.input_Rec[(int)inputFields.email].Height + this.inputBorder_width * 2), borderColor, true, screenManager.SpriteBatch);
            DrawingManager.DrawFilledRectangle(1, this.input_Rec[(int)inputFields.email], Color.White * this.TransitionAlpha, true, screenManager.SpriteBatch);
            DrawingManager.DrawOnHudLayer(font, inputValues[(int)inputFields.email], new Vector2(this.input_Rec[(int)inputFields.email].X, this.input_Rec[(int)inputFields.email].Y), fontColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
           
            DrawingManager.DrawOnHudLayer(font, passWordString + ": ", new Vector2(this.input_Rec[(int)inputFields.password].X, this.input_Rec[(int)inputFields.password].Y - 35 * scaleFactor), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
            DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[(int)inputFields.password].X - this.inputBorder_width, this.input_Rec[(int)inputFields.password].Y - this.inputBorder_width, this.input_Rec[(int)inputFields.password].Width + this.inputBorder_width * 2, this.input_Rec[(int)inputFields.password].Height + this.inputBorder_width * 2), borderColor, true, screenManager.SpriteBatch);
            DrawingManager.DrawFilledRectangle(1, this.input_Rec[(int)inputFields.password], Color.White * this.TransitionAlpha, true, screenManager.SpriteBatch);
            // The password text is never drawn; any non-empty value shows as three asterisks,
            // whatever its length.
            DrawingManager.DrawOnHudLayer(font, inputValues[(int)inputFields.password].Length > 0 ? "***" : "", new Vector2(this.input_Rec[(int)inputFields.password].X, this.input_Rec[(int)inputFields.password].Y), fontColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

            // The buttons fade with the same TransitionAlpha as the fields.
            buttons.Draw(this.TransitionAlpha, screenManager.SpriteBatch);
        }
    }
}
