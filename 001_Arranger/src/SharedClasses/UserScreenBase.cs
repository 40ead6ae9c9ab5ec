/*
 * Base for full-screen forms drawn over a solid background, with an optional centered box with
 * border and drop shadow and an optional textured back button in the top-left corner.
 * SetBtnRectangles computes all layout from the screen resolution and MenuScale; it runs from
 * LoadContent and ResolutionChanged, and derived screens override it, calling this version first.
 * Text entry results come back through InputPopupClosed, which trims the value, asks the derived
 * DoesStringContainIlligalCharacters and stores it in inputValues at selectedInputField.
 */
namespace SharedClasses
{
    using FloodedRenderEngine;
    using FloodedRenderEngine.Drawing;
    using FloodedRenderEngine.G2D;
    using FloodedRenderEngine.GameplayServices;
    using MediaLibraryAccess;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using SharedClasses.Helpers;
    using System;

    internal abstract class UserScreenBase : GameScreenBase
    {
        protected Rectangle box_rectangle;
        protected Rectangle boxBorder_rectangle;
        protected Rectangle boxShadow_rectangle;
        protected bool displayBox;
        protected Color background_color = new Color(100, 100, 100);
        protected Color box_color = Color.LightGray;
        protected Color boxBorder_color = new Color(0x80, 0x80, 0x80);
        protected Color boxShadow_color = Color.Black;
        protected Color btnColor = new Color(100, 100, 100);
        protected Color btnTouchColor = Color.LightSlateGray;
        protected Color btnBorderColor = Color.White;
        protected Color btnFont_color = Color.White;
        protected Color btnFontTouch_color = new Color(0x2d, 0x2d, 0x2d);
        protected Color inputBack_color = Color.White;
        protected Color inputBackSelect_color = new Color(0xe1, 0xea, 0xc6);
        protected Color inputBorder_color = Color.White;
        protected Color inputTitle_color = Color.White;
        protected Color inputFont_color = Color.Black;
        protected int inputBorder_width = 1;
        protected int btnBorder_width = 2;
        protected float fontScale;
        protected SpriteFont font;
        protected ButtonsHelper buttons;
        /// <summary>
        /// Must be created by the derived screen; SetFieldValue writes into it without allocating.
        /// </summary>
        protected string[] inputValues;
        protected int selectedInputField;
        /// <summary>
        /// When true this class draws and handles the textured back button; LoginScreenBase adds
        /// its own back buttons only when it is false.
        /// </summary>
        protected bool DisplayBackBtn;
        private Rectangle backBtn_Rectangle;
        /// <summary>
        /// Static, so the tile lookup is shared by all instances; a width of 0 means the tile has
        /// not been found yet.
        /// </summary>
        private static Rectangle backBtnSourceRectangle;
        /// <summary>
        /// True while the back button is held or was just clicked; reset at the start of each input
        /// pass and used to tint the button black in Draw.
        /// </summary>
        private bool backBtnPressed;

        public Rectangle BackBtn_Rectangle
        {
            get
            {
                return this.backBtn_Rectangle;
            }
        }

        protected abstract bool DoesStringContainIlligalCharacters(int fieldIndex, string value);
        public override void LoadContent()
        {
            try
            {
                if (this.DisplayBackBtn)
                {
                    // Looks the tile up once; if the lookup throws, the catch leaves the source at
                    // zero width and the button keeps zero size.
                    if (backBtnSourceRectangle.Width == 0)
                    {
                        backBtnSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_back").SourceRectangle;
                    }
                    this.backBtn_Rectangle.Width = (int) (backBtnSourceRectangle.Width * GameSettings.Global.MenuScale);
                    this.backBtn_Rectangle.Height = (int) (backBtnSourceRectangle.Height * GameSettings.Global.MenuScale);
                }
            }
            catch
            {
            }
            // Layout runs on every load, so a derived LoadContent must create whatever its
            // SetBtnRectangles override touches before calling this.
            this.SetBtnRectangles();
            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
            this.SetBtnRectangles();
        }

        protected virtual void SetBtnRectangles()
        {
            float menuScale = GameSettings.Global.MenuScale;
            if (this.DisplayBackBtn)
            {
                if (GameSettings.Global.IsPhone || GameSettings.Global.TinyTablet)
                {
                    // Phones and small tablets get a 10-unit corner margin, larger screens 50,
                    // both scaled by MenuScale.
                    this.backBtn_Rectangle = new Rectangle((int) (10f * GameSettings.Global.MenuScale), (int) (10f * GameSettings.Global.MenuScale), 0, 0);
                }
                else
                {
                    this.backBtn_Rectangle = new Rectangle((int) (50f * GameSettings.Global.MenuScale), (int) (50f * GameSettings.Global.MenuScale), 0, 0);
                }
                if (backBtnSourceRectangle.Width > 0)
                {
                    this.backBtn_Rectangle.Width = (int) (backBtnSourceRectangle.Width * GameSettings.Global.MenuScale);
                    this.backBtn_Rectangle.Height = (int) (backBtnSourceRectangle.Height * GameSettings.Global.MenuScale);
                }
            }
            // The box is a 450-unit square centered on screen: at 1280x720 with MenuScale 1 it
            // lands at (415, 135).
            float width = 450f * menuScale;
            float height = 450f * menuScale;
            int borderWidth = 1;
            float shadowOffset = 5f * menuScale;
            this.box_rectangle = new Rectangle((int) ((GameSettings.Global.screenResolution.X - width) * 0.5f), (int) ((GameSettings.Global.screenResolution.Y - height) * 0.5f), (int) width, (int) height);
            // Border and shadow are computed only when displayBox is set, and Draw uses them only
            // under the same flag.
            if (this.displayBox)
            {
                // The border grows the box by one pixel per side; the shadow is the border shifted
                // 5 units right and down, drawn beneath it.
                this.boxBorder_rectangle = new Rectangle(this.box_rectangle.X - borderWidth, this.box_rectangle.Y - borderWidth, this.box_rectangle.Width + (borderWidth * 2), this.box_rectangle.Height + (borderWidth * 2));
                this.boxShadow_rectangle = new Rectangle((int) (this.boxBorder_rectangle.X + shadowOffset), (int) (this.boxBorder_rectangle.Y + shadowOffset), this.boxBorder_rectangle.Width, this.boxBorder_rectangle.Height);
            }
        }

        public override void HandleInput(InputState input)
        {
            // Input, including the base handler, is ignored until the screen has fully
            // transitioned on.
            if (base.TransitionPosition == 0f)
            {
                this.backBtnPressed = false;
                if (this.DisplayBackBtn && ((input.NewClick || input.IsMouseDown()) || input.LastMouseDown()))
                {
                    // A new click on the button exits; a held mouse over it only marks it pressed
                    // for drawing.
                    if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, this.backBtn_Rectangle))
                    {
                        base.ExitScreen();
                        this.backBtnPressed = true;
                    }
                    else if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), this.backBtn_Rectangle))
                    {
                        this.backBtnPressed = true;
                    }
                }
                base.HandleInput(input);
            }
        }

        protected void InputPopupClosed(object sender, Input_MessageBoxEventArgs e)
        {
            // The popup result goes to the field selected when the popup opened, so callers set
            // selectedInputField before showing it.
            this.SetFieldValue(this.selectedInputField, e.Result);
        }

        private bool SetFieldValue(int fieldIndex, string value)
        {
            // A null result leaves the field unchanged; otherwise the trimmed text is stored only
            // if the derived check finds no illegal characters.
            if (value != null)
            {
                string str = value.Trim();
                if (this.DoesStringContainIlligalCharacters(fieldIndex, str))
                {
                    return false;
                }
                this.inputValues[fieldIndex] = str;
            }
            return true;
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            // The background covers the whole screen first; shadow, border and box follow in that
            // order so each later layer covers the earlier ones.
            DrawingManager.DrawFilledRectangle(1, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), this.background_color * base.TransitionAlpha, true, DrawingBlendingType.AlphaBlend);
            if (this.displayBox)
            {
                DrawingManager.DrawFilledRectangle(1, this.boxShadow_rectangle, this.boxShadow_color * base.TransitionAlpha, true, base.screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, this.boxBorder_rectangle, this.boxBorder_color * base.TransitionAlpha, true, base.screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, this.box_rectangle, this.box_color * base.TransitionAlpha, true, base.screenManager.SpriteBatch);
            }
            if (this.DisplayBackBtn)
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, this.backBtn_Rectangle, backBtnSourceRectangle, this.backBtnPressed ? (Color.Black * base.TransitionAlpha) : (Color.White * base.TransitionAlpha), 1);
            }
        }
    }
}
