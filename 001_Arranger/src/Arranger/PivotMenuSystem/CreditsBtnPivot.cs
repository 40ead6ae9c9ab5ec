/*
 * Credits category holding two buttons: one opens a web page and the other starts a feedback
 * e-mail. LoadContent fills the list on a new thread, where Load clears menuItems, adds both items
 * with their Selected handlers, and then runs the base LoadContent. ResolutionChanged picks the
 * grid shape from the parent screen's scroll direction and then lets the base lay the items out.
 */
using System;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using System.Threading;
using SharedClasses;

namespace Arranger.PivotMenuSystem
{
    class CreditsBtnPivot : PivotCategory
    {
        #region Initialization & Destruction

        public CreditsBtnPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            sortDirection = SortDirection.TopToBottom;
        }
        #endregion

        #region Resolution Changed

        public override void ResolutionChanged()
        {
            // Vertical scrolling lays the items left to right in two columns. Otherwise they run
            // top to bottom: two rows on a landscape phone (width above height) and three rows
            // elsewhere. These values are set before the base call runs.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 2 : 3;
            }
            base.ResolutionChanged();
        }

        #endregion

        #region Content Load & Unload

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            new Thread(delegate()
            {
                Load(_content);
            }).Start();
        }

        private void Load(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            PivotMenuItem menuItem = null;
            APivotMenuItem.LoadContent(_content);
            // Clearing first means a repeated load replaces the two buttons instead of adding them
            // a second time.
            menuItems.Clear();

            menuItem = new APivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_infoweb").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            menuItem.Selected += new EventHandler<EventArgs>(about_Selected);
            AddMenuItem(menuItem);

            // Unlike the first button, this one is a plain PivotMenuItem rather than an
            // APivotMenuItem.
            menuItem = new PivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_contact").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            menuItem.Selected += new EventHandler<EventArgs>(contact_Selected);
            AddMenuItem(menuItem);

            base.LoadContent(_content);
        }
        #endregion


        void about_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.OpenUrl("http://www.studio.example/PuzzleGame");
        }

        void contact_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.SendFeedBackEmail();
        }


    }
}
