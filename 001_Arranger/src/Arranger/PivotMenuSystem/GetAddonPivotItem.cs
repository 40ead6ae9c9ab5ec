/*
 * Builds a pivot-menu tile that previews an add-on purchase. The constructor chooses a subtitle
 * and a set of icon source rectangles from the menu material, based on the purchase type's name.
 * Draw then lays the icons out inside the inherited back tile. A listed pack gets six icons: two
 * full-size icons, four half-size icons sharing one cell, and a cart badge. Any other type gets
 * two icons and an "EARN / FREE PUZZLES" caption, arranged as a two-by-two grid with blue filler
 * squares. All positions come from the back rectangle, the size of the first icon and the global
 * menu scale.
 */
using SharedClasses;
using SharedClasses.Input;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace Arranger.PivotMenuSystem
{
    class GetAddonPivotItem : APivotMenuItem
    {
        /// <summary>
        /// Icon source rectangles in drawing order. The default case replaces the array with a
        /// two-element one, and Draw chooses its layout from the array's length.
        /// </summary>
        private Rectangle[] tile_srcRecs = new Rectangle[6];
        private Rectangle cart_srcRec = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// The "blank" tile is stretched into tinted panels by dividing the wanted size by its
        /// width, so it works as a plain fill.
        /// </summary>
        private Rectangle blank_srcRec = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// The subtitle is drawn below the bottom-right cell. Every case sets it; a null value
        /// skips it.
        /// </summary>
        private string title_sub = null;
        /// <summary>
        /// Large caption, set only in the default case; while it stays null, Draw skips it.
        /// </summary>
        private string title_main = null;
        private InAppPurchaseType inAppPurchaseType;

        /// <summary>
        /// Gives the base no name and no texture, and passes the "menuitem_big" tile as the back
        /// rectangle that every position in Draw is measured against.
        /// </summary>
        public GetAddonPivotItem(InAppPurchaseType _inAppPurchaseType, PivotCategory _motherPivot)
            : base(null, _motherPivot, null, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_big").SourceRectangle)
        {
            cart_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_buy").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            inAppPurchaseType = _inAppPurchaseType;
            // Switches on the enum member's name, so each case label must match a member name
            // exactly; any other name falls through to default.
            switch (_inAppPurchaseType.ToString())
            {
                case "ap_winterpack":
                // "normoreads" shares the winter pack's subtitle and icons.
                case "normoreads":
                    title_sub = "WINTER PACK";
                    tile_srcRecs[0] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_straw_120_ico").SourceRectangle;
                    tile_srcRecs[1] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_cone_120_ico").SourceRectangle;
                    tile_srcRecs[2] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_barrow_120_ico").SourceRectangle;
                    tile_srcRecs[3] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_ice_120_ico").SourceRectangle;
                    tile_srcRecs[4] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_tree_120_ico").SourceRectangle;
                    tile_srcRecs[5] = GameSettings.Global.MenuMaterial.GetTileByName("wanim_sunset_120_ico").SourceRectangle;
                    break;

                case "ap_springpack":
                    title_sub = "SPRING PACK";
                    tile_srcRecs[0] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_spinningsun_120_ico").SourceRectangle;
                    tile_srcRecs[1] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_snowdrop_120_ico").SourceRectangle;
                    tile_srcRecs[2] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_smile_120_ico").SourceRectangle;
                    tile_srcRecs[3] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_pinkflow_120_ico").SourceRectangle;
                    tile_srcRecs[4] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_trunk_120_ico").SourceRectangle;
                    tile_srcRecs[5] = GameSettings.Global.MenuMaterial.GetTileByName("sanim_purpflow_120_ico").SourceRectangle;
                    break;

                case "ap_coastpack":
                    title_sub = "COAST PACK";
                    tile_srcRecs[0] = GameSettings.Global.MenuMaterial.GetTileByName("canim_ball_120_ico").SourceRectangle;
                    tile_srcRecs[1] = GameSettings.Global.MenuMaterial.GetTileByName("canim_hut_120_ico").SourceRectangle;
                    tile_srcRecs[2] = GameSettings.Global.MenuMaterial.GetTileByName("canim_beach_120_ico").SourceRectangle;
                    tile_srcRecs[3] = GameSettings.Global.MenuMaterial.GetTileByName("canim_boat_120_ico").SourceRectangle;
                    tile_srcRecs[4] = GameSettings.Global.MenuMaterial.GetTileByName("canim_fireplace_120_ico").SourceRectangle;
                    tile_srcRecs[5] = GameSettings.Global.MenuMaterial.GetTileByName("canim_mill_120_ico").SourceRectangle;
                    break;

                case "ap_mixpack":
                    title_sub = "MIX PACK";
                    tile_srcRecs[0] = GameSettings.Global.MenuMaterial.GetTileByName("manim_stream_120_ico").SourceRectangle;
                    tile_srcRecs[1] = GameSettings.Global.MenuMaterial.GetTileByName("manim_dove_120_ico").SourceRectangle;
                    tile_srcRecs[2] = GameSettings.Global.MenuMaterial.GetTileByName("manim_fishinghut_120_ico").SourceRectangle;
                    tile_srcRecs[3] = GameSettings.Global.MenuMaterial.GetTileByName("manim_spinflower_120_ico").SourceRectangle;
                    tile_srcRecs[4] = GameSettings.Global.MenuMaterial.GetTileByName("manim_bricktree_120_ico").SourceRectangle;
                    tile_srcRecs[5] = GameSettings.Global.MenuMaterial.GetTileByName("manim_blaeld_120_ico").SourceRectangle;
                    break;

                default:
                    title_main = "EARN";
                    title_sub = "FREE PUZZLES";
                    // Replacing the six-slot array with a two-slot one is what sends Draw into its
                    // two-by-two layout.
                    tile_srcRecs = new Rectangle[2];
                    tile_srcRecs[0] = GameSettings.Global.MenuMaterial.GetTileByName("xanim_treehearts_120_ico").SourceRectangle;
                    tile_srcRecs[1] = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_earnpuzz").SourceRectangle;
                    break;
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
            float scale = GameSettings.Global.MenuScale;
            int tile_width = tile_srcRecs[0].Width;
            int tile_height = tile_srcRecs[0].Height;
            float gap = 4.0f;
            // posY0 and posY1 are the centres of the upper and lower cells, each half a tile plus
            // half the gap away from the back tile's middle. For example, with back height 260,
            // tile height 120, gap 4 and scale 1, they are 68 and 192, so the cells span 8..128
            // and 132..252.
            float posY0 = ((float)backSourceRectangle.Height * 0.5f - ((float)tile_height + gap) * 0.5f) * scale;
            float posY1 = ((float)backSourceRectangle.Height * 0.5f + ((float)tile_height + gap) * 0.5f) * scale;

            // Same split along the width: posX0 is the left column centre and posX1 the right.
            float posX0 = ((float)backSourceRectangle.Width * 0.5f - ((float)tile_width + gap) * 0.5f) * scale;
            float posX1 = ((float)backSourceRectangle.Width * 0.5f + ((float)tile_width + gap) * 0.5f) * scale;
            Color color_main = Color.White * _alpha;
            bool cart_displayed = false;

            if (tile_srcRecs != null)
            {
                //Draw the background's stuff:
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, backSourceRectangle.Height * 0.5f * scale), blank_srcRec,
                   Color.White * 0.4f * _alpha, 0.0f, new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f), new Vector2((backSourceRectangle.Width - 28) * scale, (backSourceRectangle.Height - 28) * scale) / blank_srcRec.Width, SpriteEffects.None, 0.0f);
                
                //Draw the actual images:
                Vector2 halfTile = new Vector2((float)tile_width * 0.5f, (float)tile_height * 0.5f);
                // mul is the size factor that fits two small icons and one gap in a single cell.
                // For a 120-wide tile it is 116/240, about 0.483, which gives 58-pixel icons
                // before the menu scale is applied.
                float mul = (tile_width - gap) / (float)(tile_width * 2);
                mul *= scale;
                // Six-icon layout: icon 0 at full size top-left, icons 1 to 4 as a small
                // two-by-two group in the top-right cell, icon 5 at full size bottom-right, and
                // the cart badge bottom-left, nudged 5 units left.
                if (tile_srcRecs.Length >= 6)
                {
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX0, posY0), tile_srcRecs[0], color_main, 0.0f, halfTile, scale, SpriteEffects.None, 0.0f);
                    // Each small icon sits half a small icon plus half a gap from the top-right
                    // cell's centre. With tile 120 and scale 1 that is 29 + 2 = 31 pixels, so the
                    // left icon spans -60..-2 and the right one 2..60 around the centre.
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1 - (tile_width * mul * 0.5f + gap * 0.5f * scale), posY0 - (tile_height * mul * 0.5f + gap * 0.5f * scale)), tile_srcRecs[1], color_main, 0.0f, halfTile, mul, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1 - (tile_width * mul * 0.5f + gap * 0.5f * scale), posY0 + (tile_height * mul * 0.5f + gap * 0.5f * scale)), tile_srcRecs[2], color_main, 0.0f, halfTile, mul, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1 + (tile_width * mul * 0.5f + gap * 0.5f * scale), posY0 - (tile_height * mul * 0.5f + gap * 0.5f * scale)), tile_srcRecs[3], color_main, 0.0f, halfTile, mul, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1 + (tile_width * mul * 0.5f + gap * 0.5f * scale), posY0 + (tile_height * mul * 0.5f + gap * 0.5f * scale)), tile_srcRecs[4], color_main, 0.0f, halfTile, mul, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1, posY1), tile_srcRecs[5], color_main, 0.0f, halfTile, scale, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX0 - 5 * scale, posY1), cart_srcRec, color_main, 0.0f, new Vector2(cart_srcRec.Width * 0.5f, cart_srcRec.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
                    // Records that the six-icon layout was drawn; only then does the subtitle get
                    // its dark backing strip.
                    cart_displayed = true;
                }
                else if (tile_srcRecs.Length >= 2)
                {
                    Color col = new Color(85, 138, 241) * _alpha;
                    Vector2 halfblank = new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);
                    // Scaling by tile width over blank width makes the filler square exactly one
                    // icon wide.
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX0, posY0), blank_srcRec, col, 0.0f, halfblank, (float)tile_width / (float)blank_srcRec.Width * scale, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1, posY0), tile_srcRecs[0], color_main, 0.0f, halfTile, scale, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX0, posY1), tile_srcRecs[1], color_main, 0.0f, new Vector2(cart_srcRec.Width * 0.5f, cart_srcRec.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1, posY1), blank_srcRec, col, 0.0f, halfblank, (float)tile_width / (float)blank_srcRec.Width * scale, SpriteEffects.None, 0.0f);
                }
            }
            if (title_sub != null)
            {
                if (cart_displayed)
                {
                    // Dark translucent strip with its origin at its bottom-centre. It ends on the
                    // bottom edge of the lower-right cell, is one tile wide and is 20% of a tile
                    // tall, so the subtitle reads over icon 5.
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(posX1, posY1 + tile_height * 0.5f * scale), blank_srcRec,
                       Color.Black * 0.4f * _alpha, 0.0f, new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 1f), new Vector2(tile_width * scale, tile_height * scale * 0.2f) / blank_srcRec.Width, SpriteEffects.None, 0.0f);
                }
                float titleScale = 0.55f * scale;
                // The origin is the measured string's bottom-centre, so the text is centred on the
                // right column. Its bottom sits 0.52 tile below the lower cell's centre, which
                // puts it just past the cell's edge.
                DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, title_sub, _position + new Vector2(posX1, posY1 + tile_height * 0.52f * scale), color_main, 0.0f, ArrangerGame.screenManager.Font.MeasureString(title_sub) * new Vector2(0.5f, 1f), titleScale, SpriteEffects.None, 0.0f);
            }

            if (title_main != null)
            {
                float titleScale = 0.55f * scale;
                // Centred 0.12 tile below the lower-right cell's centre, at 1.6 times the
                // subtitle's scale, so it reads as the larger line above "FREE PUZZLES".
                DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, title_main, _position + new Vector2(posX1, posY1 + tile_height * 0.12f * scale), color_main, 0.0f, ArrangerGame.screenManager.Font.MeasureString(title_main) * new Vector2(0.5f, 0.5f), titleScale * 1.6f, SpriteEffects.None, 0.0f);
            }
        }
    }
}
