/*
 * A menu item with text, a hit rectangle and a selection fade. The owning screen's HandleInput
 * sets TouchDown or raises Selected through OnSelectEntry, Update advances the fade and clears
 * TouchDown, and Draw renders the text centred on a given position.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SharedClasses
{
    internal abstract class MenuEntryBase
    {
        protected string text;
        protected Rectangle rectangle = Rectangle.Empty;
        protected float selectionFade = 0;

        /// <summary>
        /// Shared by every entry; while false, selectionFade stays at its current value, so the
        /// pulse in Draw never starts.
        /// </summary>
        public static bool fadeButtons = false;

        /// <summary>
        /// Cleared on each Update, so it only shows a press that the screen set after the entry's
        /// last Update.
        /// </summary>
        public bool TouchDown;

        public string Text { get { return text; } set { text = value; } }
        public Rectangle Rectangle { get { return rectangle; } set { rectangle = value; } }

        protected float totalTime;

        public event EventHandler<PlayerIndexEventArgs> Selected;

        protected internal virtual void OnSelectEntry(int playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        public MenuEntryBase(string text)
        {
            if (text != null)
            {
                // Puts a line break wherever the text holds {0}, so "Play{0}Again" becomes
                // "Play\nAgain"; text with unmatched braces makes String.Format throw.
                this.text = String.Format(text, "\n");
            }
        }
        public MenuEntryBase(string text, Rectangle rectangle)
        {
            this.rectangle = rectangle;
            if (text != null)
            {
                this.text = String.Format(text, "\n");
            }
        }
        public virtual void ResolutionChanged()
        {
        }
        public virtual void Update(MenuScreenBase screen, bool isSelected, float elapsedTime)
        {
            if (fadeButtons)
            {
                // At four units per second, the fade goes from 0 to 1 in a quarter of a second.
                float fadeSpeed = elapsedTime * 4f;
                if (isSelected)
                    selectionFade = Math.Min(selectionFade + fadeSpeed, 1f);
                else
                    selectionFade = Math.Max(selectionFade - fadeSpeed, 0f);
            }

            TouchDown = false;

        }
        public virtual void Draw(MenuScreenBase screen, Vector2 position, bool isSelected, float elapsedTime)
        {
            totalTime += elapsedTime;
            Color color = isSelected ? Color.Red : Color.Black;
            // Entries with no Selected handler are treated as labels, but both branches scale the
            // colour by the screen's transition alpha.
            if (Selected == null) //Fade out non-buttons
                color *= Math.Min(1f, screen.TransitionAlpha);
            else
                color *= screen.TransitionAlpha;

            // sinCurve runs from 0 to 2 with a period of about 1.05 seconds, so at full fade the
            // scale swings between 0.7 and 0.77.
            float sinCurve = (float)Math.Sin(totalTime * 6f) + 1;
            float pulsate = 1f + sinCurve * 0.05f * selectionFade;

            ScreenManagerBase sm = screen.ScreenManager;
            SpriteFont font = sm.Font;

            float _scale = 0.7f * pulsate;
            if (text != null)
            {
                // Half the measured size as origin centres the text on position rather than
                // placing its top-left corner there.
                Vector2 origin = font.MeasureString(text) * 0.5f;
                FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(font, text, position, color, 0, origin, _scale, SpriteEffects.None, 0, 1);
            }
        }
        public virtual Vector2 GetSize()
        {
            // An entry built without a rectangle reports a zero size.
            return new Vector2(rectangle.Width, rectangle.Height);
        }
    }
}
