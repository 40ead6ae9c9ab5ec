/*
 * Shows a popup asking the user to confirm a new battle. It draws the chosen puzzle's thumbnail, a
 * sword icon between a player icon and the opponent's name, and cancel and confirm buttons.
 * LoadContent looks up the tile source rectangles once by name from the shared menu material,
 * while Draw rebuilds the button hit rectangles every frame from the screen size and MenuScale.
 * HandleInput tests the pointer against the rectangles from the last drawn frame and sets pressed
 * flags that Draw uses to darken a held button. On a new click it either raises ConfirmEH and
 * closes, or just closes. Like the other battle screens, it closes itself when no signed-in,
 * non-auto-created user is present.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;
using FloodedRenderEngine.Containers;
using FloodedRenderEngine.Drawing;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class BattlesScreen_new_confirm : PivotMenuScreen
    {
        /// <summary>
        /// Hit areas in screen pixels, written by Draw and read by HandleInput; they stay empty
        /// until the first Draw.
        /// </summary>
        Rectangle cancelBtnRectangle;
        Rectangle confirmBtnRectangle;

        /// <summary>
        /// True only while the pointer is held over that button in the current frame; both flags
        /// are cleared at the start of each HandleInput.
        /// </summary>
        bool confirmBtn_pressed;
        bool cancelBtn_pressed;

        Rectangle menuitem_battleman_srcRec;
        Rectangle menuitem_battlesword_srcRec;
        Rectangle menuitem_exit_srcRec;
        Rectangle ico_directionarrow_srcRec;

        Rectangle buyBtn_srcRec;
        Rectangle blank_srcRec;

        string opponentName;
        Rectangle puzzleThumb_srcRec;

        /// <summary>
        /// Raised with PlayerIndex.One when confirm is clicked. The screen closes on confirm only
        /// when a handler is attached.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> ConfirmEH;

        public BattlesScreen_new_confirm(GameSettingsBase.OnlineFriend _selectedFriend, Point _selectedPuzzle)
            : base()
        {
            opponentName = _selectedFriend.DisplayName;
            // The puzzle Point must hold a valid list index in X and item index in Y; the unset
            // value (-1, -1) would throw here.
            puzzleThumb_srcRec = GameSettings.PuzzleLists[_selectedPuzzle.X].PuzzleItems[_selectedPuzzle.Y].ThumbTexture;

            // Marked as a popup; Draw dims whatever lies behind it with FadeBackBufferToColor.
            IsPopup = true;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap;
        }
        public override void LoadContent()
        {
            menuitem_battleman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battleman").SourceRectangle;
            menuitem_battlesword_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battlesword").SourceRectangle;
            menuitem_exit_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_exit").SourceRectangle;
            ico_directionarrow_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_directionarrow").SourceRectangle;
            buyBtn_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("btn_long").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

            base.LoadContent();
        }
        protected override void OnCancel()
        {
            ExitScreen();

            base.OnCancel();
        }
        public override void HandleInput(InputState input)
        {
            if (IsExiting)
            {
                return;
            }
            // Input is ignored until the transition-on has fully finished (TransitionPosition 0),
            // so taps during the opening animation do nothing.
            if (TransitionPosition != 0)
            {
                return;
            }

            // The pressed flags are set again below only while the pointer is held over a button.
            confirmBtn_pressed = false;
            cancelBtn_pressed = false;

            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }
            else if (input.NewClick || input.IsMouseDown())
            {
                // IsMouseDown alone only gives a button its pressed look; an action needs
                // NewClick.
                Vector2 clickPos = input.GetMousePosition();
                if (InputHelper.ClickedOnObject(clickPos, confirmBtnRectangle))
                {
                    confirmBtn_pressed = true;
                    if (input.NewClick)
                    {
                        if (ConfirmEH != null)
                        {
                            ConfirmEH(this, new PlayerIndexEventArgs((int)PlayerIndex.One));
                            ExitScreen();
                        }
                    }
                }
                else if (InputHelper.ClickedOnObject(clickPos, cancelBtnRectangle))
                {
                    cancelBtn_pressed = true;
                    if (input.NewClick)
                    {
                        ExitScreen();
                    }
                }
            }

            base.HandleInput(input);
        }
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!IsExiting)
            {
                if (GameSettings.Global.OnlineUser == null || GameSettings.Global.OnlineUser.IsAutoCreated)
                {
                    ExitScreen();
                }
            }
        }
        public override void Draw(float elapsedTime)
        {
            // Fade opacity rises from 0 to 0.9 as TransitionPosition goes from 1 to 0, so the blue
            // backdrop fades in with the popup.
            ScreenManager.FadeBackBufferToColor((1f - TransitionPosition) * 0.9f, new Color(29, 112, 180), 1);

            base.Draw(elapsedTime);

            Color btnColor = Color.White * TransitionAlpha;

            float width = 500;
            float height = 400;
            // Centres a 500x400 panel scaled by MenuScale. At 1280x720 with MenuScale 1, the panel
            // starts at (390, 160).
            Vector2 backgroundPos = new Vector2((GameSettings.Global.screenResolution.X - width * GameSettings.Global.MenuScale) * 0.5f, (GameSettings.Global.screenResolution.Y - height * GameSettings.Global.MenuScale) * 0.5f);

            ScreenManager.DrawBigBackSplit(1, backgroundPos, GameSettings.Global.MenuScale, btnColor, true, false, (int)height, 80, true, width);

            // The thumbnail is centred horizontally, 100 scaled units below the panel top, with
            // its origin at the middle of its source rectangle.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                new Vector2(GameSettings.Global.screenResolution.X * 0.5f, backgroundPos.Y + 100 * GameSettings.Global.MenuScale), puzzleThumb_srcRec, btnColor,
                0, new Vector2(puzzleThumb_srcRec.Width * 0.5f, puzzleThumb_srcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);


            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                new Vector2(GameSettings.Global.screenResolution.X * 0.5f, backgroundPos.Y + 240 * GameSettings.Global.MenuScale), menuitem_battlesword_srcRec, btnColor,
                0, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);

            // The player icon sits 120 scaled units left of centre at 0.8 of MenuScale. The
            // opponent name sits 120 units right, on the sword's row 240 units down.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                new Vector2(GameSettings.Global.screenResolution.X * 0.5f - 120 * GameSettings.Global.MenuScale, backgroundPos.Y + 240 * GameSettings.Global.MenuScale), menuitem_battleman_srcRec, btnColor,
                0, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f), GameSettings.Global.MenuScale * 0.8f, SpriteEffects.None, 0f, 1);

            // The name is centred on its point using MeasureString for the origin and is drawn at
            // half MenuScale.
            DrawingManager.DrawOnHudLayer(
                screenManager.Font, opponentName,
                new Vector2(GameSettings.Global.screenResolution.X * 0.5f + 120 * GameSettings.Global.MenuScale, backgroundPos.Y + 240 * GameSettings.Global.MenuScale),
                PivotCategory.tileFontColor * TransitionAlpha, 0, screenManager.Font.MeasureString(opponentName) * 0.5f, GameSettings.Global.MenuScale * 0.5f, SpriteEffects.None, 0f, 1);

            float buttonYToAdd = 50f;
            // Cancel spans 47% of the panel width starting 3% in, sits 60 scaled units above the
            // panel bottom, and is 50 tall. In the example above it is (405, 500, 235, 50).
            cancelBtnRectangle = new Rectangle((int)(backgroundPos.X + (width * 0.03f) * GameSettings.Global.MenuScale), (int)(backgroundPos.Y + (height - buttonYToAdd * 1.2f) * GameSettings.Global.MenuScale),
                                    (int)(width * 0.47f * GameSettings.Global.MenuScale), (int)(buttonYToAdd * GameSettings.Global.MenuScale));

            Rectangle btnbounds = cancelBtnRectangle;
            // Each button is drawn as two halves of the btn_long tile with the right half
            // mirrored. A 235-wide button gives halves 117 wide, placed at X 405 and 522.
            btnbounds.Width = (int)(btnbounds.Width * 0.5f);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, btnbounds, buyBtn_srcRec,
                cancelBtn_pressed ? new Color(100, 100, 100) : btnColor, 0, Vector2.Zero, SpriteEffects.None, 0f, 1);
            btnbounds.X = (int)(backgroundPos.X + (width * (0.03f + 0.47f * 0.5f)) * GameSettings.Global.MenuScale);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, btnbounds, buyBtn_srcRec,
                cancelBtn_pressed ? new Color(100, 100, 100) : btnColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f, 1);

            // The exit icon is centred in the cancel rectangle at half MenuScale.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
               new Vector2((cancelBtnRectangle.X + cancelBtnRectangle.Width * 0.5f), (cancelBtnRectangle.Y + cancelBtnRectangle.Height * 0.5f)), menuitem_exit_srcRec,
               cancelBtn_pressed ? new Color(100, 100, 100) : btnColor, 0, new Vector2(menuitem_exit_srcRec.Width * 0.5f, menuitem_exit_srcRec.Height * 0.5f), GameSettings.Global.MenuScale * 0.5f, SpriteEffects.None, 0f, 1);

            // Confirm starts at the panel's midpoint. In the same example it is (640, 500, 235,
            // 50), beginning exactly at cancel's right edge.
            confirmBtnRectangle = new Rectangle((int)(backgroundPos.X + (width * 0.5f) * GameSettings.Global.MenuScale), (int)(backgroundPos.Y + (height - buttonYToAdd * 1.2f) * GameSettings.Global.MenuScale),
                                    (int)(width * 0.47f * GameSettings.Global.MenuScale), (int)(buttonYToAdd * GameSettings.Global.MenuScale));

            btnbounds = confirmBtnRectangle;
            btnbounds.Width = (int)(confirmBtnRectangle.Width * 0.5f);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, btnbounds, buyBtn_srcRec,
                confirmBtn_pressed ? new Color(100, 100, 100) : btnColor, 0, Vector2.Zero, SpriteEffects.None, 0f, 1);
            btnbounds.X = (int)(backgroundPos.X + (width * (0.5f + 0.47f * 0.5f)) * GameSettings.Global.MenuScale);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, btnbounds, buyBtn_srcRec,
                confirmBtn_pressed ? new Color(100, 100, 100) : btnColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f, 1);

            // The confirm arrow is tinted green and drawn mirrored; while pressed it turns dark
            // green rather than grey.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
               new Vector2((confirmBtnRectangle.X + confirmBtnRectangle.Width * 0.5f), (confirmBtnRectangle.Y + confirmBtnRectangle.Height * 0.5f)), ico_directionarrow_srcRec,
              confirmBtn_pressed ? new Color(0, 50, 0) * TransitionAlpha : new Color(100, 200, 100) * TransitionAlpha, 0, new Vector2(ico_directionarrow_srcRec.Width * 0.5f, ico_directionarrow_srcRec.Height * 0.5f), GameSettings.Global.MenuScale * 0.7f, SpriteEffects.FlipHorizontally, 0f, 1);
        }
    }
}
