/*
 * Draws one tile-style menu button: a shared back plate, an optional per-entry icon on top, and a
 * label that is shrunk to fit and pinned near the plate's bottom-left corner. Every entry's size
 * comes from the single static back-plate rectangle, so MenuEntry.LoadContent must run before any
 * entry is built or resized. Otherwise widths and heights come out as zero. The owning menu screen
 * supplies the centre position each frame. Draw caches that position into the hit rectangle only
 * when it moves. Colours fade with the screen's transition alpha, and entries flagged
 * unavailiableInTrial are greyed while the game runs as a trial.
 */
using System;
using System.Reflection;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SharedClasses;
using PivotMenuSystem = SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class MenuEntry : MenuEntryBase
    {
        bool unavailiableInTrial;

        /// <summary>
        /// Shared by all entries and set once in LoadContent; every size and offset below is
        /// measured from this rectangle.
        /// </summary>
        static  Rectangle backSourceRectangle;
        Rectangle uniqueButtonSourceRectangle;

        /// <summary>
        /// Entries built without an icon rectangle pass Rectangle.Empty for it.
        /// </summary>
        public MenuEntry(string _text)
            : this(_text, false, Rectangle.Empty)
        {
        }

        public MenuEntry(string _text, bool _unavailiableInTrial)
            : this(_text, _unavailiableInTrial, Rectangle.Empty)
        {
        }
        
        /// <summary>
        /// Last centre used to place the hit rectangle, so Draw only moves it when the menu moves.
        /// </summary>
        Vector2 lastPos = Vector2.Zero;

        public MenuEntry(string _text, bool _unavailiableInTrial, Rectangle _uniqueButtonSourceRectangle)
            : base(_text)
        {
            uniqueButtonSourceRectangle = _uniqueButtonSourceRectangle;
            unavailiableInTrial = _unavailiableInTrial;

            text = _text;

            // Starts far off screen at the scaled plate size, so touches cannot hit it until the
            // first Draw places it.
            rectangle = new Rectangle(-5000, -5000, (int)(backSourceRectangle.Width * GameSettings.Global.MenuScale), (int)(backSourceRectangle.Height * GameSettings.Global.MenuScale));

        }

        /// <summary>
        /// Keeps the hit size in step with a changed MenuScale; its position is refreshed by Draw.
        /// </summary>
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            rectangle.Width = (int)(backSourceRectangle.Width * GameSettings.Global.MenuScale);
            rectangle.Height = (int)(backSourceRectangle.Height * GameSettings.Global.MenuScale);
        }
        
        public static void LoadContent(ContentManager content)
        {
            // Copies the plate rectangle from the running game's screen manager, which therefore
            // must already be loaded.
            backSourceRectangle = ArrangerGame.screenManager.menuItemBack;
        }

        public static void UnloadContent()
        {

        }

        [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
        public override void Draw(MenuScreenBase screen, Vector2 position, bool isSelected, float elapsedTime)
        {
            // Turns the centre position into the top-left of the hit rectangle. For example, a
            // 200-wide plate at MenuScale 1 centred at X 400 gives rectangle.X 300.
            if(lastPos != position)
            {
                rectangle.X = (int)(position.X - backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale);
                rectangle.Y = (int)(position.Y - backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale);
                lastPos = position;
            }

            totalTime += elapsedTime;

            Color color = new Color(45, 35, 23);
            // Greying is chosen first, so trial-locked entries still fade with the transition
            // below.
            if (GameSettings.Global.IsTrial && unavailiableInTrial)
                color = Color.DarkGray;
            // Both branches scale the text colour by the screen's transition alpha; the unselected
            // branch also caps that factor at 1.
            if (!isSelected)
                color *= MathHelper.Min(1, screen.TransitionAlpha);
            else
                color *= screen.TransitionAlpha;

            Color buttonTint = Color.White * screen.TransitionAlpha;
            // Darkens the plate and icon while the entry is being pressed.
            if (TouchDown)
                buttonTint = Color.Black * screen.TransitionAlpha;

            ScreenManager sManager = (ScreenManager)screen.ScreenManager;

            SpriteFont font = sManager.Font;            
            
            // The plate and the icon are each drawn about their own centres, so an icon of any
            // size sits centred on the button.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, position, backSourceRectangle, buttonTint, 0, new Vector2((float)backSourceRectangle.Width * 0.5f, (float)backSourceRectangle.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0, 1);
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, position, uniqueButtonSourceRectangle, buttonTint, 0, new Vector2((float)uniqueButtonSourceRectangle.Width * 0.5f, (float)uniqueButtonSourceRectangle.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0, 1);
            if (text != null)
            {
                Vector2 measured = SharedClasses.PivotMenuSystem.PivotCategory.font.MeasureString(text);
                // Uses the theme's tile font scale unless the text would overflow the plate's
                // width less the side padding. Example: plate 200 wide, padding 10, text 360 wide
                // gives 180/360 = 0.5, chosen over a font scale of 0.8, then multiplied by
                // MenuScale.
                float tileScale = Math.Min(SharedClasses.PivotMenuSystem.PivotCategory.tileFontScale, (backSourceRectangle.Width - SharedClasses.PivotMenuSystem.PivotCategory.tileTextOffset.X * 2) / measured.X) * GameSettings.Global.MenuScale;
                // Origin at the text's bottom-left, so the label grows upward and rightward from
                // the anchor.
                Vector2 origin = measured * new Vector2(0, 1);

                // Anchor measured from the plate centre: left edge plus the X padding, and half
                // the height down less the Y padding, all scaled by MenuScale.
                Vector2 screenPos = new Vector2(SharedClasses.PivotMenuSystem.PivotCategory.tileTextOffset.X - backSourceRectangle.Width * 0.5f,
                                           backSourceRectangle.Height - backSourceRectangle.Height * 0.5f - SharedClasses.PivotMenuSystem.PivotCategory.tileTextOffset.Y) * GameSettings.Global.MenuScale;

                FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(font, text, position + screenPos, color, 0f, origin, tileScale, SpriteEffects.None, 0, 1);
            }
        }

        [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
        public virtual int GetHeight(MenuScreen screen)
        {
            // Height reserved for a row is two font line spacings, independent of the plate size.
            return screen.ScreenManager.Font.LineSpacing * 2;
        }
    }
}
