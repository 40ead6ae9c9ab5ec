/*
 * Draws the battle menu tile, whose size follows the scroll direction, with two figures around a
 * central sword over a tinted panel. The tile's size lives in backSourceRectangle, which
 * ResolutionChanged sets from the pivot's item size and spacing. Draw reads that rectangle to
 * place a framed backing, a blue panel, the figures and sword, and a news icon when turns have
 * news. Sprite source rectangles are looked up once in the constructor from the shared menu
 * material.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Content;
using Microsoft.Xna.Framework.Content;
using SharedClasses.PivotMenuSystem;
using Arranger;
using Arranger.PivotMenuSystem;

namespace Arranger.PivotMenuSystem
{
    class BattlePivotItem : APivotMenuItem
    {
        private Rectangle menuitem_battleman_srcRec;
        private Rectangle menuitem_battlesword_srcRec;
        private Rectangle ico_newSrcRec;

        private Rectangle blank_srcRec;

        private PivotMenuScreenBase motherScreen;

        /// <summary>
        /// The base gets an initial size of one item wide and two items tall; the ResolutionChanged
        /// call at the end of the constructor replaces it.
        /// </summary>
        public BattlePivotItem(string _name, PivotCategory _motherPivot, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherPivot, null, new Rectangle(0, 0, (int)_motherPivot.MenuItemSize.X, (int)(_motherPivot.MenuItemSize.Y * 2)))
        {
            motherScreen = _motherScreen;
            menuitem_battleman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battleman").SourceRectangle;
            menuitem_battlesword_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battlesword").SourceRectangle;
            ico_newSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            ResolutionChanged();
        }

        public static void LoadContent(ContentManager _content)
        {

        }

        public override void ResolutionChanged()
        {
            // With no mother screen yet, the rectangle keeps its current size and only the base
            // update runs.
            if (motherScreen != null)
            {                
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    // Vertical scroll gives a wide tile covering two items and their spacing: item
                    // 200x100 with spacing 10x10 gives 420x100.
                    backSourceRectangle = new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)motherPivot.MenuItemSize.Y);
                }
                else
                {
                    // Horizontal scroll gives a tall tile covering three rows: item height 100 and
                    // spacing 10 give 330, or 220 on a phone in landscape.
                    backSourceRectangle = new Rectangle(0, 0, (int)motherPivot.MenuItemSize.X, (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 3));
                    if (GameSettings.Global.IsPhone)
                    {
                        if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
                            backSourceRectangle = new Rectangle(0, 0, (int)motherPivot.MenuItemSize.X, (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 2));
                    }
                }
            }
            base.ResolutionChanged();
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            // The position is stored before drawing so later code in the base can use where the
            // tile was last drawn.
            lastDrawPosition = _position;
            Color spriteColor = Color.White * _alpha;
            Color backSpriteColor = new Color(4, 100, 167) * _alpha;
            // A press turns the sprites black for one frame and clears the flag.
            if (isPressed)
            {
                isPressed = false;
                spriteColor = Color.Black * _alpha;
            }

            // The backing is drawn two pixels shorter than the tile's rectangle.
            int height = backSourceRectangle.Height - 2;
            int width = backSourceRectangle.Width;

            ArrangerGame.screenManager.DrawBigBackSplit(1, _position, GameSettings.Global.MenuScale, spriteColor, false, false, height, 40, false, (float)width);

            // The blank tile is centred on the backing and stretched to 28 pixels less than its
            // width and height, both scaled by the menu scale and divided by the blank tile's
            // width. It is tinted blue at 60 percent of the item's alpha.
            Vector2 blankOrigin = new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                _position + new Vector2(width * 0.5f * GameSettings.Global.MenuScale, height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec,
                backSpriteColor * 0.6f, 0f, blankOrigin,
                new Vector2(width - 28, height - 28) * GameSettings.Global.MenuScale / (float)(blank_srcRec.Width), SpriteEffects.None, 0f, 1);

            // A tall tile stacks the figures vertically; a wide tile places them side by side.
            if (height > width)
            {
                // A short tall tile (218 high from the 220 case, under 3 × 100) puts the figures
                // at 22 and 78 percent of its height; a 330 tile uses 30 and 70 percent.
                if (height < motherPivot.MenuItemSize.Y * 3)
                {
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.22f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.78f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), menuitem_battlesword_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);

                }
                else
                {
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.3f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.7f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                        _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), menuitem_battlesword_srcRec,
                        spriteColor, 0f, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f),
                        GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                }
            }
            else
            {
                // In the wide layout the figures sit at 30 and 70 percent of the width, with the
                // sword centred between them.
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                    _position + new Vector2(backSourceRectangle.Width * 0.3f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                    spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                    GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                    _position + new Vector2(backSourceRectangle.Width * 0.7f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), menuitem_battleman_srcRec,
                    spriteColor, 0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f),
                    GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);

                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                    _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), menuitem_battlesword_srcRec,
                    spriteColor, 0f, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f),
                    GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
            }

            // The news icon is drawn centred one icon size in from the bottom-right corner, since
            // the position subtracts the icon size and the origin is the icon's centre.
            if (GameSettings.Global.Turn_HasNews > 0)
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                    _position + new Vector2((backSourceRectangle.Width - ico_newSrcRec.Width) * GameSettings.Global.MenuScale, (backSourceRectangle.Height - ico_newSrcRec.Height) * GameSettings.Global.MenuScale), ico_newSrcRec,
                    spriteColor, 0f, new Vector2(ico_newSrcRec.Width * 0.5f, ico_newSrcRec.Height * 0.5f),
                    GameSettings.Global.MenuScale, SpriteEffects.None, 0f, 1);
            }
            
        }
    }
}
