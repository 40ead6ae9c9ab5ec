/*
 * Pivot menu category that sets its item order and a three-per-row or three-per-column limit from
 * the owning screen's scroll direction, before the base class loads or re-lays out.
 */
using Microsoft.Xna.Framework.Content;
using SharedClasses.PivotMenuSystem;
using System;


namespace Arranger.PivotMenuSystem
{
    class InAppPurchaseBtnPivot:PivotCategory
    {
        

        public InAppPurchaseBtnPivot(PivotMenuScreen _motherScreen)
            :base(null, _motherScreen)
        {
            
        }

        public override void LoadContent(ContentManager _content)
        {
            Load(_content);
        }

        void Load(ContentManager _content)
        {
            // Layout settings are set first so the base load sees them.
            ResolutionChanged();

            base.LoadContent(_content);
        }

        public override void ResolutionChanged()
        {
            // Vertical scrolling fills rows three across; any other direction fills columns three
            // down.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                this.sortDirection = PivotCategory.SortDirection.LeftToRight;
                maxColumns = 3;
            }
            else
            {
                this.sortDirection = PivotCategory.SortDirection.TopToBottom;
                maxRows = 3;
            }
            base.ResolutionChanged();
        }

        private void back_Selected(object sender, EventArgs e)
        {
            // Closes the owning pivot screen.
            motherScreen.ExitScreen();
        }
     }
}
