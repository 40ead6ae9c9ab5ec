/*
 * Popup for a signed-in online user, offering sign-out, close, and a button that opens the battle
 * screen with a news-count badge. LoadContent adds three buttons in ButtonIndexes order, and
 * HandleInput and Draw look them up by those indexes. SetBtnRectangles places the buttons relative
 * to a centred back panel scaled to the screen width. Update closes the popup when no user is
 * signed in or the user was auto-created. While a web-service action is in progress, button input
 * is ignored and a please-wait message is drawn instead of the panel.
 */
using Arranger;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.GameScreenSystem;
using SharedClasses.Helpers;
using System;

namespace Arranger
{
    class UserHomeScreen : GameScreen
    {
        #region Declaration Section ###########################
        /// <summary>
        /// Buttons are looked up by position, so the add order in LoadContent must match
        /// ButtonIndexes.
        /// </summary>
        SharedClasses.Helpers.ButtonsHelper buttons = new SharedClasses.Helpers.ButtonsHelper();
        Rectangle ico_alert_srcRec;
        Rectangle menuitem_battlesword_srcRec;
        Rectangle menuitem_battleman_srcRec;
        Rectangle ico_newSrcRec;

        /// <summary>
        /// Shrinks the layout on screens narrower than the back panel and never enlarges it; for
        /// example, 480 wide with a 600-wide panel gives 0.8. Draw uses the same value.
        /// </summary>
        float screenScale;

        /// <summary>
        /// Positions of the buttons in the buttons list.
        /// </summary>
        enum ButtonIndexes
        {
            signout,
            back,
            turn
        }
        #endregion

        public UserHomeScreen()
        {
            TransitionOnTime = .5f;
            TransitionOffTime = .5f;

            IsPopup = true;
            this.EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            Color BackColor = new Color(29, 112, 180);
            Color BackInColor = new Color(15, 103, 169);
            Color BackOutColor = new Color(197, 181, 149);
            Color TextColor = SharedClasses.PivotMenuSystem.PivotCategory.tileFontColor;
            Rectangle BackRec = GameSettings.Global.MenuMaterial.GetTileByName("btn_long").SourceRectangle;

            menuitem_battleman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battleman").SourceRectangle;
            menuitem_battlesword_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battlesword").SourceRectangle;
            ico_newSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;

            // Sign-out button: twice the width of the long button image, with the localized label
            // in upper case.
            Button b = new Button(StringsBase.Get("btn_signout").ToUpper(), InputState.InputActionName_digital.menu_settings, GameSettings.Global.MenuMaterial.Texture, BackRec, BackRec.Width * 2, BackRec.Height, BackInColor, TextColor, BackInColor, ScreenManager.Font);
            buttons.Add(b);
            // Close button: 40 by 40 using the exit icon, mapped to the cancel action.
            buttons.Add(new Button(null, InputState.InputActionName_digital.menu_cancel, GameSettings.Global.MenuMaterial.Texture, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_exit").SourceRectangle, 40, 40, BackInColor, TextColor, BackInColor, ScreenManager.Font));
            // Battle button, built from the colour overload and 14 pixels narrower than the
            // sign-out button; Draw adds its icons over it.
            buttons.Add(new Button(null, InputState.InputActionName_digital.menu_signin, BackRec.Width * 2 - 14, BackRec.Height, 0, BackOutColor, BackColor, BackInColor, TextColor, BackInColor, ScreenManager.Font));

            ico_alert_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_alert").SourceRectangle;
            
            // Positions are computed from each button's Size, so this runs after all three buttons
            // exist.
            SetBtnRectangles();

            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            SetBtnRectangles();
        }

        void SetBtnRectangles()
        {
            screenScale = Math.Min(1, (float)GameSettings.Global.screenResolution.X / (float)ArrangerGame.screenManager.BackWidth);
            
            // Corner of the panel with the smallest X and Y: the screen centre minus half the
            // scaled panel size. All button positions are offsets from it.
            Vector2 BackBL = this.ScreenManager.CameraMain.ScreenCenter - new Vector2(ArrangerGame.screenManager.BackWidth * 0.5f, ArrangerGame.screenManager.BackHeight * 0.5f) * screenScale;

            // Scales are set before the positions below are computed from each button's Size.
            buttons[(int)ButtonIndexes.signout].Scale = screenScale;
            buttons[(int)ButtonIndexes.signout].FontScale = screenScale * 0.6f;
            buttons[(int)ButtonIndexes.back].Scale = screenScale;
            
            // Sign-out is centred horizontally, with its bottom 10 scaled pixels above the panel's
            // bottom edge; coordinates are truncated to whole pixels.
            buttons[(int)ButtonIndexes.signout].Position = new Vector2((int)(BackBL.X + ArrangerGame.screenManager.BackWidth * 0.5f * screenScale - buttons[(int)ButtonIndexes.signout].Size.X * 0.5f)
                , (int)(BackBL.Y + (ArrangerGame.screenManager.BackHeight - 10) * screenScale - buttons[(int)ButtonIndexes.signout].Size.Y));

            // Close sits 15 scaled pixels in from the panel's right and top edges.
            buttons[(int)ButtonIndexes.back].Position = new Vector2((int)(BackBL.X + (ArrangerGame.screenManager.BackWidth - 15) * screenScale - buttons[(int)ButtonIndexes.back].Size.X)
                , (int)(BackBL.Y + 15 * screenScale));

            buttons[(int)ButtonIndexes.turn].Scale = screenScale;
            // The battle button is centred horizontally, 68 scaled pixels below the panel top.
            buttons[(int)ButtonIndexes.turn].Position = new Vector2((int)(BackBL.X + ArrangerGame.screenManager.BackWidth * 0.5f * screenScale - buttons[(int)ButtonIndexes.turn].Size.X * 0.5f)
                , (int)(BackBL.Y + screenScale * 68));
        }

        public override void HandleInput(InputState input)
        {
            if (IsExiting) return;

            // A cancel closes the screen, but button handling below still runs in the same call.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                this.ExitScreen();
            }

            // While a web-service action runs, the buttons do not react at all.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none) // is not working with webservices
            {
                int active = buttons.HandleInput(input);
                if (active == (int)ButtonIndexes.signout)
                {
                    // The screen stays open here; Update closes it once OnlineUser is null.
                    GameSettings.Global.GlobalServices_SignOut();
                }
                else if (active == (int)ButtonIndexes.back)
                {
                    this.ExitScreen();
                }
                else if (active == (int)ButtonIndexes.turn)
                {
                    // Opens the battle screen only if none is open. With more than one screen it
                    // first exits the main menu screens, then closes itself and adds a new
                    // BattleScreen.
                    if (!this.screenManager.ContainsScreen(typeof(BattleScreen)))
                    {
                        if (this.screenManager.NrOfScreens() > 1)
                        {
                            screenManager.ExitScreens(typeof(MainMenuScreen));
                        }

                        ExitScreen();
                        screenManager.AddScreen(new BattleScreen());
                    }
                }
            }

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Closes when no user is signed in and the screen is not already exiting, or when the
            // signed-in user is auto-created.
            if ((!IsExiting && GameSettings.Global.OnlineUser == null)
                ||
                (GameSettings.Global.OnlineUser != null && GameSettings.Global.OnlineUser.IsAutoCreated)) // auto created users should not be here
            {
                this.ExitScreen();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            // Full-screen blue veil at 90% opacity, scaled by the transition, drawn before
            // everything else on this screen.
            Color BackColorForegroud = new Color(29, 112, 180) * 0.9f;
            
            DrawingManager.DrawFilledRectangle(DrawingManager.RenderLayers.HUDLayer
                , new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y)
                , BackColorForegroud * TransitionAlpha
                , true, DrawingBlendingType.AlphaBlend);

            // The please-wait text shows during a web-service action (except while transitioning
            // off) or when no user is signed in. Otherwise the panel and buttons are drawn.
            if (
                (ScreenState != SharedClasses.ScreenState.TransitionOff && (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.none))
                || (GameSettings.Global.OnlineUser == null)) // Please wait... messages for global services 
            {
                Color TitleColor = new Color(69, 53, 34) * TransitionAlpha;

                // Placed at a fixed (150,150) scaled by screenScale, not relative to the panel.
                DrawingManager.DrawOnHudLayer(ScreenManager.Font, StringsBase.Get("msg_pleasewait")
                       , new Vector2(150, 150) * screenScale
                       , TitleColor, 0, Vector2.Zero, screenScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);
            }
            else if (GameSettings.Global.OnlineUser != null)
            {
                Color TitleColor = new Color(232, 213, 175) * TransitionAlpha;

                Color TitleColor2 = new Color(197, 181, 149) * TransitionAlpha;

                // Draws the panel background centred on screen, at the same scale the buttons use.
                ArrangerGame.screenManager.DrawBigBackSplit(DrawingManager.RenderLayers.HUDLayer, this.ScreenManager.CameraMain.ScreenCenter
                    , screenScale
                    , Color.White * TransitionAlpha
                    , false, true, this.ScreenManager.BackHeight, 30
                    , false, this.ScreenManager.BackWidth);

                // Inner paper area: centred 2 scaled pixels above the screen centre, 28 narrower
                // and 135 shorter than the panel, and half-transparent white.
                Vector2 paperCenter = this.ScreenManager.CameraMain.ScreenCenter + new Vector2(0f, -2f * screenScale);
                Vector2 paperSize = new Vector2(this.ScreenManager.BackWidth - 28, this.ScreenManager.BackHeight - 135f) * screenScale;

                DrawingManager.DrawFilledRectangle(DrawingManager.RenderLayers.HUDLayer, paperCenter, 
                    paperSize, Color.White * TransitionAlpha * .5f, new Vector2(.5f), true, true, DrawingBlendingType.AlphaBlend);

                // Alert icon centred horizontally, with its centre 0.9 of its own height below the
                // panel top.
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, this.ScreenManager.CameraMain.ScreenCenter + new Vector2(0, -(this.ScreenManager.BackHeight * 0.5f - ico_alert_srcRec.Height * .9f) * screenScale),
                    ico_alert_srcRec, Color.White * TransitionAlpha, 0, new Vector2(ico_alert_srcRec.Width * 0.5f, ico_alert_srcRec.Height * 0.5f), screenScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);
            
                buttons.Draw(TransitionAlpha);

                // Three small icons sit 20, 55 and 90 scaled pixels from the battle button's left
                // edge, vertically centred and at half scale.
                Button BtnTurn = buttons[(int)UserHomeScreen.ButtonIndexes.turn];

                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, BtnTurn.Position + new Vector2(20 * screenScale, BtnTurn.Size.Y * 0.5f),
                            menuitem_battleman_srcRec, Color.White * TransitionAlpha, 0, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f), screenScale * .5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, BtnTurn.Position + new Vector2(55 * screenScale, BtnTurn.Size.Y * 0.5f),
                            menuitem_battlesword_srcRec, Color.White * TransitionAlpha, 0, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f), screenScale * .5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, BtnTurn.Position + new Vector2(90 * screenScale, BtnTurn.Size.Y * 0.5f),
                            menuitem_battleman_srcRec, Color.White * TransitionAlpha, 0, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f), screenScale * .5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);

                // The badge appears only when the news count is positive; the text is measured so
                // the icon can sit to its left.
                if (GameSettings.Global.Turn_HasNews > 0)
                {
                    string str = GameSettings.Global.Turn_HasNews.ToString();

                    Vector2 TempVecStr = ScreenManager.Font.MeasureString(str) * 0.5f;
                    float txtScale = 0.7f;

                    // The icon's origin is its right-middle, so its right edge lands one full
                    // scaled text width left of the number's centre. For example, text 20 wide at
                    // scale 1 puts it 14 pixels left of that centre.
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, BtnTurn.Position + new Vector2(BtnTurn.Size.X - (25 + TempVecStr.X * 2 * txtScale) * screenScale, BtnTurn.Size.Y * 0.5f),
                                ico_newSrcRec, Color.White * TransitionAlpha, 0, new Vector2(ico_newSrcRec.Width * 1f, ico_newSrcRec.Height * 0.5f), screenScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);

                    // The number is centred 25 scaled pixels in from the button's right edge, 3
                    // scaled pixels below the middle, at 0.7 of screenScale.
                    DrawingManager.DrawOnHudLayer(ScreenManager.Font, str, BtnTurn.Position + new Vector2(BtnTurn.Size.X - 25f * screenScale, BtnTurn.Size.Y * 0.5f + 3 * screenScale), Color.White * TransitionAlpha, 0, new Vector2(TempVecStr.X, TempVecStr.Y), screenScale * txtScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, 1);
                }
            }
        }
    }
}
