/*
 * Runs a popup with one field that takes a username or email address and asks
 * GameSettings.Global.GlobalServices to send a forgotten password for GameSettings.Global.GameId.
 * The request is asynchronous: HandleInput sets processingRequest, subscribes to
 * ForgotPasswordCompletedEvent and calls ForgotPassword, and the handler unsubscribes, clears the
 * flag and shows any error. While the flag is set or a web service user action is pending, buttons
 * and fields are ignored and Draw shows only a loading image. The field is edited through
 * Input_MessageBox and the inherited InputPopupClosed, and Update closes the screen once a
 * non-auto-created online user exists.
 */
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MexondGamesServices;
using MexondGamesServices.MexondGamesServiceReference;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Providers;


namespace SharedClasses
{
    internal class ForgotPasswordScreenBase : UserScreenBase
    {
        //button indexes:
        enum ButtonIndexes : int
        {
            /// <summary>
            /// These values must match the order in which LoadContent adds the buttons, because
            /// HandleInput casts the button index straight to this enum.
            /// </summary>
            sendpassword = 0,
            back = 1,
        }

        enum inputFields : int
        {
            /// <summary>
            /// There is a single field, so inputValues and input_Rec each hold one entry.
            /// </summary>
            username = 0,
        }

        //texts:
        protected string backString = "Back";
        protected string sendString = "Send";
        /// <summary>
        /// One field accepts either a username or an email address.
        /// </summary>
        protected string userNameString = "Username/Email";
        protected string incorrectString = "Incorrect {0}";
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";
        protected string okString = "Ok";
        protected string cancelString = "Cancel";
        
        /// <summary>
        /// Set when a request is sent and cleared by its completion handler. While it is set, all
        /// input except cancel is dropped and Draw shows the loading image.
        /// </summary>
        bool processingRequest;
        
        Rectangle[] input_Rec;

        public ForgotPasswordScreenBase()
        {
            this.TransitionOnTime = 0.5f;
            this.TransitionOffTime = 0.5f;

            // Starts empty so that the length check in HandleInput always has a string to measure.
            inputValues = new string[1] { "" };
            
            processingRequest = false;
                        selectedInputField = (int)inputFields.username;

            IsPopup = true;
        }

        public override void LoadContent()
        {
            buttons = new Helpers.ButtonsHelper();
            // Send is always button 0.
            buttons.Add(new Helpers.Button(sendString, InputState.InputActionName_digital.menu_select, 250, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, this.font));
            buttons[0].FontScale = fontScale;
            
            // Back exists only when DisplayBackBtn is false, so buttons[1] is used only behind the
            // same test.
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

            float scaleFactor = GameSettings.Global.MenuScale;
            
            input_Rec = new Rectangle[1];

            // The field is 90% of the box width after a 5% margin, starting 50 scaled units down
            // and 40 tall.
            input_Rec[0] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 50 * scaleFactor), (int)(box_rectangle.Width * 0.9f), (int)(40 * scaleFactor));
            
            // Send sits at 115 units, 25 units below the field's bottom edge at 90.
            buttons[0].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Y + 115 * scaleFactor);
            buttons[0].Size = new Vector2(box_rectangle.Width * 0.9f / scaleFactor, 40);
            buttons[0].Scale = scaleFactor;

            if (!DisplayBackBtn)
            {
                buttons[1].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Bottom - 50 * scaleFactor);
                buttons[1].Size = new Vector2(box_rectangle.Width * 0.9f / scaleFactor, 40);
                buttons[1].Scale = scaleFactor;
            }
        }
        
        public override void HandleInput(InputState input)
        {
            if (IsExiting)
            {
                return;
            }

            // Cancel still closes the screen while a request is pending, because the
            // processingRequest test comes after it.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }

            // This return also skips base.HandleInput until the request completes.
            if (processingRequest)
            {
                return;
            }

            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
            {
                int index = buttons.HandleInput(input);

                if (index > -1)
                {
                    //new btn clicked
                    ButtonIndexes selectedBtn = (ButtonIndexes)index;

                    switch (selectedBtn)
                    {
                        case ButtonIndexes.sendpassword:

                            // Only the length is checked here, against username_MinNrOfCharacters.
                            if (inputValues[(int)inputFields.username].Length >= GameSettings.Global.username_MinNrOfCharacters)
                            {
                                // The flag is set before the service call, so the loading image
                                // and the input block take effect at once.
                                processingRequest = true;
                                
                                GlobalServices serv = GameSettings.Global.GlobalServices;
                                
                                // The handler is attached before ForgotPassword runs, so the
                                // completion event cannot be missed.
                                serv.ForgotPasswordCompletedEvent += new ForgotPasswordEventHandler(GlobalServices_ForgotPasswordCompletedEvent);
                                serv.ForgotPassword(inputValues[(int)inputFields.username], GameSettings.Global.GameId);
                            }
                            else
                            {
                                GameSettings.Global.DisplayMessage(string.Format(incorrectString, userNameString));
                            } 
                        break;
                        case ButtonIndexes.back:
                            ExitScreen();
                        break;
                    }
                }
                else if (index == -1 && input.NewClick)
                {
                    Vector2 aPos = input.ClickPosition;

                     // Clicking the field opens a text popup prefilled with the current value;
                     // InputPopupClosed receives the result.
                     if (InputHelper.ClickedOnObject(aPos, input_Rec[0]))//username field
                    {
                        selectedInputField = (int)inputFields.username;

                        Input_MessageBox.Show(userNameString, "", inputValues[selectedInputField], false, okString, cancelString, new Input_MessageBoxEventHandler(InputPopupClosed));
                    }
                }
            }

            base.HandleInput(input);
        }

        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            // The field is screened with the email character rule, since the value may be an email
            // address.
            if (selectedInputField == (int)inputFields.username && GameSettingsBase.ContainsIlligalEmailCharacter(value))
            {
                GameSettings.Global.DisplayMessage(string.Format(incorrectString, userNameString));
                return true;
            }
            
            return false;
        }

        void GlobalServices_ForgotPasswordCompletedEvent(object sender, ForgotPasswordEventArgs e)
        {
            // Removing a new delegate for the same method and target detaches the one added in
            // HandleInput, because C# delegates compare by target and method; each request
            // therefore gets one handler call.
            GameSettings.Global.GlobalServices.ForgotPasswordCompletedEvent -= new ForgotPasswordEventHandler(GlobalServices_ForgotPasswordCompletedEvent);
            processingRequest = false;

            // A null argument or a null error counts as success: nothing is shown and the screen
            // stays open.
            if (e != null && e.error != null)
            {
                GameSettings.Global.DisplayMessage(e.error);
                return;
            }
        }
                
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            
            // Polled every frame: the popup closes once GetOnlineUser returns a user whose
            // IsAutoCreated is false.
            UserData user = GameSettings.Global.GetOnlineUser();
            if (!IsExiting && user != null && user.IsAutoCreated == false)
            {
                ExitScreen();
            }
        }

        public override void Draw(float elapsedTime)
        {
            float scaleFactor = GameSettings.Global.MenuScale;
            
            base.Draw(elapsedTime);

            Color titleColor = inputTitle_color * this.TransitionAlpha;

            ///////////////////////
            // Loading
            if (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.none || processingRequest)
            {
                // The loading image also covers the time while this screen's own request is
                // pending.
                DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, new Color(1f, 1f, 1f) * (1f - this.TransitionPosition), 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

                return;
            }

            //////////////////////

            Color boxColor = inputBack_color * this.TransitionAlpha;
            Color borderColor = inputBorder_color * this.TransitionAlpha;
            Color fontColor = inputFont_color * this.TransitionAlpha;
            
            DrawingManager.DrawOnHudLayer(font, userNameString + ": ", new Vector2(this.input_Rec[0].X, this.input_Rec[0].Y - 35 * scaleFactor), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

            // Border and box are drawn with alpha blending, the border grown by inputBorder_width
            // on every side of the field.
            DrawingManager.DrawFilledRectangle(1, new Rectangle(this.input_Rec[(int)inputFields.username].X - this.inputBorder_width, this.input_Rec[(int)inputFields.username].Y - this.inputBorder_width, this.input_Rec[(int)inputFields.username].Width + this.inputBorder_width * 2, this.input_Rec[(int)inputFields.username].Height + this.inputBorder_width * 2), borderColor, true, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawFilledRectangle(1, this.input_Rec[(int)inputFields.username], Color.White * this.TransitionAlpha, true, DrawingBlendingType.AlphaBlend);
            
            // The field text is drawn unmasked at the top-left corner of its box.
            DrawingManager.DrawOnHudLayer(font, this.inputValues[(int)inputFields.username], new Vector2(this.input_Rec[(int)inputFields.username].X, this.input_Rec[(int)inputFields.username].Y), fontColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

            buttons.Draw(this.TransitionAlpha);
        }
    }
}
