/*
 * Shows the game logo as a menu category with no items. Its wing graphic spins, and direction
 * arrows fade in after the logo. LoadContent picks the logo tile once, using a Chinese variant
 * when the UI culture name contains "zh". Update fades the logo in over one second, then fades the
 * arrows over two more seconds. Draw works out the logo scale and the area the logo covers for the
 * current scroll direction and device. It reports that area's extent through Width before drawing
 * the logo, the shade, the wings and the arrows.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Managers;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Graphics2D;

namespace Arranger.PivotMenuSystem
{
    class LogoPivot : SharedClasses.PivotMenuSystem.PivotCategory
    {
        /// <summary>
        /// These hold source rectangles in the menu material, not separate textures.
        /// </summary>
        Rectangle backTexture;
        Rectangle wingsTexture;
        Rectangle wingsshadeTexture;
        Rectangle arrowTexture;
        /// <summary>
        /// Set in ResolutionChanged but recomputed on every Draw, so the Draw value is what is
        /// actually used.
        /// </summary>
        float logoScale;
        float logoAlpha;
        float arrowAlpha;
        bool useChineseLogo;
        public LogoPivot(SharedClasses.PivotMenuSystem.PivotMenuScreenBase _motherScreen):
            base("", _motherScreen)
        {
            logoAlpha = 0;
            arrowAlpha = 0;
        }
        public override void LoadContent(ContentManager _content)
        {
            // A zero width means the tiles have not been looked up yet. Repeat calls skip the
            // lookups, and Draw uses the same test to skip drawing.
            if (backTexture.Width == 0)
            {
                useChineseLogo = false;
                // Culture names such as "zh-CN" or "zh-TW" contain "zh" and select the Chinese
                // logo.
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower().Contains("zh"))
                {
                    useChineseLogo = true;
                }
                if (useChineseLogo)
                {
                    backTexture = GameSettings.Global.MenuMaterial.GetTileByName("logo_ch").SourceRectangle;
                }
                else
                {
                    backTexture = GameSettings.Global.MenuMaterial.GetTileByName("logo").SourceRectangle;
                }
                wingsTexture = GameSettings.Global.MenuMaterial.GetTileByName("logo_wings").SourceRectangle;
                wingsshadeTexture = GameSettings.Global.MenuMaterial.GetTileByName("logo_wingsshade").SourceRectangle;
                arrowTexture = GameSettings.Global.MenuMaterial.GetTileByName("ico_directionarrow").SourceRectangle;
            }
            base.LoadContent(_content);
        }
        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
            logoScale = GameSettings.Global.MenuScale;
        }
        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
            // The logo fades in at 1 per second, so it reaches 0.5 after half a second, and it is
            // capped at 1.
            logoAlpha += _elapsedTime;
            logoAlpha = Math.Min(1, logoAlpha);
            // The exact comparison holds because Math.Min returns 1 itself once the cap is
            // reached. The arrows start only then and need two seconds at 0.5 per second.
            if (logoAlpha == 1)
            {
                arrowAlpha += _elapsedTime * 0.5f;
                arrowAlpha = Math.Min(1, arrowAlpha);
            }
        }
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            float width = 0;
            float height = 0;
            bool drawArrows = true;
            float scale = GameSettings.Global.MenuScale;
            if (motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // The logo is scaled to fit the screen width without exceeding the menu scale. For
                // example, a menu scale of 1.5, a 720-pixel screen and a 600-wide logo give
                // min(1.5, 1.2) = 1.2.
                logoScale = Math.Min(GameSettings.Global.MenuScale, GameSettings.Global.screenResolution.X / (float)backTexture.Width);
                width = logoScale * backTexture.Width;
                // The height adds two arrow lengths plus 80 units, because the arrows are stacked
                // above and below the logo in this mode.
                height = backTexture.Height * logoScale + (arrowTexture.Width * 2 + 80) * GameSettings.Global.MenuScale;
                drawArrows = false;

                // Forced to 0 so the logo spans from the left edge of the screen.
                _position.X = 0;
            }
            else
            {
                if (GameSettings.Global.IsPhone)
                {
                    // The scale is chosen so the logo plus two arrows fits the width. For example,
                    // a 600-wide logo, 50-wide arrows, a 1280 screen and a menu scale of 1 give a
                    // scale of 1 and a width of 600 + (100 + 80) = 780.
                    float totalWidth = backTexture.Width + arrowTexture.Width * 2;
                    logoScale = Math.Min(GameSettings.Global.MenuScale, GameSettings.Global.screenResolution.X / totalWidth);
                    width = backTexture.Width * logoScale + (arrowTexture.Width * 2 + 80) * GameSettings.Global.MenuScale;
                    // The height covers 2 menu rows on phones and 3 rows on other devices,
                    // matching the rows used by the other categories.
                    height = (menuItemSize.Y + menuItemSpacing.Y) * 2 * GameSettings.Global.MenuScale;
                }
                else
                {
                    float totalWidth = backTexture.Width + arrowTexture.Width * 2;
                    logoScale = Math.Min(GameSettings.Global.MenuScale, GameSettings.Global.screenResolution.X / totalWidth);
                    width = backTexture.Width * logoScale + (arrowTexture.Width * 2 + 80) * GameSettings.Global.MenuScale;
                    height = (menuItemSize.Y + menuItemSpacing.Y) * 3 * GameSettings.Global.MenuScale;
                }
            }
            // Set before base.Draw. With vertical scrolling, Width takes the computed height, the
            // size along that scroll direction.
            Width = width;
            if (motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                Width = height;
            }

            base.Draw(_spriteBatch, _position, _selected);
            if (backTexture.Width == 0)
            {
                return;
            }
            Vector2 itemPos = _position;

            // The logo fade, the category's alpha and the screen transition alpha are multiplied
            // together.
            Color clr = Color.White * logoAlpha * alpha * motherScreen.TransitionAlpha;
            
            Vector2 position = new Vector2(itemPos.X + width * 0.5f, itemPos.Y + height * 0.5f);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, position, backTexture, clr, 0, new Vector2(backTexture.Width * 0.5f, backTexture.Height * 0.5f), logoScale, SpriteEffects.None, 0, 1);
            // Moves from the logo centre to the wings' pivot. The offsets are in logo-texture
            // units scaled by logoScale and differ between the two logos.
            if (useChineseLogo)
            {
                position.X = position.X - 179 * logoScale;
                position.Y = position.Y - 66 * logoScale;
            }
            else
            {
                position.X = position.X - 75 * logoScale;
                position.Y = position.Y - 85 * logoScale;
            }
            // The wings rotate with the total elapsed time, wrapped into −π..π.
            float angle = MathHelper.WrapAngle(GameSettings.Global.TotalElapsedTime);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, position, wingsshadeTexture, clr,
                angle, new Vector2(wingsshadeTexture.Width * 0.5f, wingsshadeTexture.Height * 0.5f), logoScale, SpriteEffects.None, 0, 1);
            
            // The shade is drawn first. The wings are drawn 3 units higher on top of it, so the
            // shade shows beneath them.
            position.Y = position.Y - 3 * logoScale;
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, position, wingsTexture, clr,
                angle, new Vector2(wingsTexture.Width * 0.5f, wingsTexture.Height * 0.5f), logoScale, SpriteEffects.None, 0, 1);

            // Horizontal layouts put the arrows at the left and right edges, vertically centred.
            // The right arrow is flipped, and its origin is its far edge so it ends exactly at the
            // area's right edge. The arrows use the menu scale, not logoScale.
            if (drawArrows)
            {
                clr = Color.White * arrowAlpha * alpha * motherScreen.TransitionAlpha;

                Vector2 arrowPos = new Vector2(itemPos.X, itemPos.Y + height * 0.5f);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, arrowPos, arrowTexture, clr, 0, new Vector2(0f, arrowTexture.Height * 0.5f), scale, SpriteEffects.None, 0, 1);
                arrowPos.X = itemPos.X + width;
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, arrowPos, arrowTexture, clr, 0, new Vector2(arrowTexture.Width, arrowTexture.Height * 0.5f), scale, SpriteEffects.FlipHorizontally, 0, 1);
            }
            else 
            {
                // Vertical layouts rotate both arrows by a quarter turn and place them at the top
                // and bottom centre of the area.
                clr = Color.White * arrowAlpha * alpha * motherScreen.TransitionAlpha;

                Vector2 arrowPos = new Vector2(itemPos.X + width*0.5f, itemPos.Y);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, arrowPos, arrowTexture, clr,
                    MathHelper.PiOver2, new Vector2(0, arrowTexture.Height * 0.5f), scale, SpriteEffects.None, 0, 1);
                arrowPos.Y = itemPos.Y + height;
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, arrowPos, arrowTexture, clr,
                    MathHelper.PiOver2, new Vector2(arrowTexture.Width, arrowTexture.Height * 0.5f), scale, SpriteEffects.FlipHorizontally, 0, 1);
            }
        }
    }
}
