/*
 * Shows the credits as a pivot menu with two pages: a button page with an empty title and a
 * credits page with a localized title. It lays them out vertically on a phone held in portrait or
 * when vertical menus are forced, and horizontally otherwise. Cancel input leaves the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SharedClasses;
using SharedClasses.Helpers;
using SharedClasses.PivotMenuSystem;
using SharedClasses.Sprites;

using Arranger.PivotMenuSystem;

namespace Arranger
{
    class CreditsScreen : PivotMenuScreen
    {
        public Vector2 BasePosition
        {
            get
            {
                return basePosition_tl;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsScreen()
        {
            IsPopup = false;
            DisplayBackBtn = true;
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            //fill pivot order
            categories.Add(new CreditsBtnPivot("", this));
            // The order of the Add calls is the order the pivots appear in.
            categories.Add(new CreditsPivot(StringsBase.Get("title_credits"), this));
        }


        public override void LoadContent()
        {
            // The scroll direction and base position are set before the base content load runs.
            this.ResolutionChanged();
            base.LoadContent();
        }


        public override void UnloadContent()
        {
            base.UnloadContent();
        }


        public override void ResolutionChanged()
        {
            // Example: a 480×800 phone resolution has width ≤ height, so it scrolls vertically. A
            // 800×480 phone falls through to the UseVerticalMenu setting.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if(GameSettings.UseVerticalMenu)
                {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }
            base.ResolutionChanged();
            // Runs after the base call, so in vertical mode it overrides whatever X the base
            // computed for the top-left position.
            if (scrollDirection == ScrollDirection.Vertical)
            {
                basePosition_tl.X = 0;
            }
        }


        protected override void OnCancel()
        {
            ExitScreen();
            base.OnCancel();
        }
        public override void HandleInput(InputState input)
        {
            // Cancel input exits directly, and the base still handles the same input afterwards.
            if (input.MenuCancel(GameSettings.Global.Host, true))
                this.ExitScreen();

            base.HandleInput(input);
        }


        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }
}
