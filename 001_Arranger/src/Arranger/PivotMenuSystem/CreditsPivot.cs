/*
 * Shows the game's credits as names scrolling upward over a background panel, fading in near the
 * panel's top and out near its bottom. The layout scale is computed in the constructor and again
 * in ResolutionChanged. Update moves the shared scroll offset and wraps it once every name has
 * passed. Draw turns that offset into one screen position per name.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.TileEngine;
using SharedClasses;
using FloodedRenderEngine.Drawing;

namespace Arranger.PivotMenuSystem
{
    class CreditsPivot:PivotCategory
    {
        /// <summary>
        /// Static, so all credits pivots share one scroll offset. The constructor resets it, so
        /// each new pivot starts the scroll again from the panel's bottom edge.
        /// </summary>
        static float scrollPosY = GameSettings.Global.screenResolution.Y;
        private float scale = 1;
        
        public CreditsPivot(string _name,PivotMenuScreenBase _motherScreen):base( _name, _motherScreen)
        {
            // Caps MenuScale so the panel fits the screen width. For example, a 480-pixel-wide
            // screen with BackWidth 600 and MenuScale 1 gives 0.8.
            scale = Math.Min((float)GameSettings.Global.screenResolution.X / (float)ArrangerGame.screenManager.BackWidth, GameSettings.Global.MenuScale);
            scrollPosY = ArrangerGame.screenManager.BackHeight * scale;
        }

        public override void ResolutionChanged()
        {
            scale = Math.Min((float)GameSettings.Global.screenResolution.X / (float)ArrangerGame.screenManager.BackWidth, GameSettings.Global.MenuScale);
            base.ResolutionChanged();
        }

        public override void Update(float _elapsedTime)
        {
            // Scrolls 0.15 of the scaled panel height per unit of _elapsedTime, so crossing one
            // panel height takes about 6.7 units.
            scrollPosY -= _elapsedTime * (ArrangerGame.screenManager.BackHeight * scale * 0.15f);

            int names = ProjectSettings.CreditedNames.Length;


            // Wraps only after the last line has gone above the top. With 20 names at scale 1,
            // rows are 40 apart, so the reset happens once the offset drops below -800.
            if (scrollPosY < (-(names * (40 * scale))))
            {
                scrollPosY = ArrangerGame.screenManager.BackHeight * scale;
            }
            base.Update(_elapsedTime);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // In vertical scrolling the pivot's extent along the scroll axis is the panel
                // height, not its width.
                this.Width = ArrangerGame.screenManager.BackHeight * scale;
            }else{
                this.Width = ArrangerGame.screenManager.BackWidth * scale;
            }

            Color tintColor = Color.White * alpha * motherScreen.TransitionAlpha;
            if (drawTitle)
            {
                _position.Y = _position.Y + 80 * scale;
            }
        
            ArrangerGame.screenManager.DrawBigBack(1, _position,scale, tintColor, true, false);

            float _textScale = 0.55f * scale;

            Vector2 _drawStringpos = new Vector2(_position.X + 20*scale,_position.Y + scrollPosY);
            for (int i = 0; i < ProjectSettings.CreditedNames.Length; i++)
            {
                // Lines outside the screen's height are skipped, but the row step still runs so
                // every later line keeps its place.
                if (_drawStringpos.Y < -40*scale || _drawStringpos.Y > GameSettings.Global.screenResolution.Y)
                {
                    _drawStringpos.Y = _drawStringpos.Y + 40 * scale;
                    continue;
                }

                float alphaScale;
                float fadeinPos = _position.Y + 60 * scale;
                float fadeoutPos = _position.Y + ((ArrangerGame.screenManager.BackHeight-120)) * scale;
                float fadedistance = 40 * scale;

                // Fade-in ramp: alpha rises from 0 at fadeinPos - fadedistance to 1 at fadeinPos.
                // At scale 1 with _position.Y 100, fadeinPos is 160, so a line at Y 140 gets (140
                // - 120) / 40 = 0.5.
                if (_drawStringpos.Y < fadeinPos)
                {
                    float cuPos = _drawStringpos.Y - (fadeinPos - fadedistance);

                    alphaScale = Math.Max(0, cuPos / fadedistance);
                }
                else
                    if (_drawStringpos.Y > fadeoutPos)
                    {
                        // Mirror of the fade-in ramp, 40 * scale below fadeoutPos, which sits 120
                        // unscaled pixels above the panel's bottom.
                        float cuPos = fadeoutPos + fadedistance - _drawStringpos.Y;

                        alphaScale = Math.Max(0, cuPos / fadedistance);
                    }
                    else
                    {
                        alphaScale = 1;
                    }
                string s = ProjectSettings.CreditedNames[i];
                // An empty entry draws nothing but still takes up a row, so it works as a spacer.
                if (s != "")
                {
                    DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, s, _drawStringpos, new Color(0, 0, 0) * alphaScale * motherScreen.TransitionAlpha * alpha, 0, Vector2.Zero, _textScale, SpriteEffects.None, 0f);
                }
                _drawStringpos.Y = _drawStringpos.Y + 40 * scale;
            }

        }
    }
}
