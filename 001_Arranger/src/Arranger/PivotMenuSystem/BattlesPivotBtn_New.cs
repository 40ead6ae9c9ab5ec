/*
 * Draws the "new battle" menu tile: a translucent blue backdrop, two battle figures with a sword
 * between them, a plus icon and an optional title. The constructor looks up every tile source
 * rectangle and measures the title once; Draw only places sprites relative to the tile's back
 * rectangle and the menu scale.
 */
using SharedClasses.PivotMenuSystem;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

namespace Arranger.PivotMenuSystem
{
    class BattlesPivotBtn_New : APivotMenuItem
    {
        Rectangle menuitem_battleman_srcRec;
        Rectangle menuitem_battlesword_srcRec;
        Rectangle ico_plus_srcRec;
        Rectangle blank_srcRec;

        /// <summary>
        /// Optional; null or empty skips both the text measurement and its drawing.
        /// </summary>
        string title;

        public BattlesPivotBtn_New(string _title, PivotCategory _motherPivot)
            : base(null, _motherPivot, null, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_big").SourceRectangle)
        {
            title = _title;

            menuitem_battleman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battleman").SourceRectangle;
            menuitem_battlesword_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battlesword").SourceRectangle;
            ico_plus_srcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_plus").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;


            if (title != null && title.Length > 0)
            {
                // Multiplying by (0, 1) keeps only the text height, so the title is anchored at
                // its bottom-left corner.
                textPivot = ArrangerGame.screenManager.Font.MeasureString(title) * new Vector2(0, 1);
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            float scale = GameSettings.Global.MenuScale;
            Color newColor = Color.White * _alpha;
            // Fixed blue backdrop, faded with the item; drawn at 60% of that alpha.
            Color bgColor = new Color(4, 100, 167) * _alpha;

            // Backside
            if (menuitem_battleman_srcRec.Width != 0)
            {
                // The blank tile is centered on the back rectangle and stretched to 28 units
                // smaller than it on each axis; both axes divide by the blank width, so a 200 wide
                // back and a 4 wide blank at scale 1 give a factor of 43 and a 172 unit width.
                Vector2 backsideSrcPivot = new Vector2( blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, backSourceRectangle.Height * 0.5f * scale),
                    blank_srcRec, bgColor * 0.6f, 0f, backsideSrcPivot, new Vector2((backSourceRectangle.Width - 28) * scale, (backSourceRectangle.Height - 28) * scale) / (float)blank_srcRec.Width,
                    SpriteEffects.None, 0f);

                // Left Man
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.3f * scale, backSourceRectangle.Height * 0.4f * scale),
                    menuitem_battleman_srcRec, newColor,
                    0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f), scale,
                    SpriteEffects.None, 0f);

                // Right Man
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.7f * scale, backSourceRectangle.Height * 0.4f * scale),
                    menuitem_battleman_srcRec, newColor,
                    0f, new Vector2(menuitem_battleman_srcRec.Width * 0.5f, menuitem_battleman_srcRec.Height * 0.5f), scale,
                    SpriteEffects.None, 0f);

                // Sword
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, backSourceRectangle.Height * 0.4f * scale),
                    menuitem_battlesword_srcRec, newColor,
                    0f, new Vector2(menuitem_battlesword_srcRec.Width * 0.5f, menuitem_battlesword_srcRec.Height * 0.5f), scale,
                    SpriteEffects.None, 0f);

                // Plus
                DrawingManager.DrawOnHudLayer(BattleScreen.BattleMenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, backSourceRectangle.Height * 0.7f * scale),
                    ico_plus_srcRec, newColor,
                    0f, new Vector2(ico_plus_srcRec.Width * 0.5f, ico_plus_srcRec.Height * 0.5f), scale,
                    SpriteEffects.None, 0f);

            }

            // Text
            if (title != null && title.Length > 0)
            {
                // Placed 15 units from the left edge; with the bottom-left pivot the text's
                // baseline sits 10 units above the bottom of the back rectangle, drawn at half the
                // menu scale.
                DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, title, _position + new Vector2(15f * GameSettings.Global.MenuScale, (backSourceRectangle.Height - 10) * GameSettings.Global.MenuScale),
                    newColor, 0, textPivot,
                    GameSettings.Global.MenuScale * 0.5f, SpriteEffects.None, 0f);
            }
        }
    }
}
