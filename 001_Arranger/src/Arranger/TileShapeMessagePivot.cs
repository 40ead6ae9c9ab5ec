/*
 * Fills a pivot menu category with one item per tile shape, each showing the shape icon and the
 * best time saved for that shape. A selection is forwarded to the owning TileShapeMessageScreen.
 * LoadContent rebuilds the list from scratch in shape order, and pmi_Selected relies on that order
 * to turn an item into a shape index. ResolutionChanged picks the grid layout from the parent
 * screen's scroll direction.
 */
using System;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Arranger
{
    class TileShapeMessagePivot : PivotCategory
    {
        #region Fields ####################################
        PuzzleListItem puzzleItem;
        #endregion

        #region Initialization ################################
        public TileShapeMessagePivot(PivotMenuScreen _motherScreen, PuzzleListItem _puzzleItem)
            : base(null, _motherScreen)
        {
            puzzleItem = _puzzleItem;
        }

        public override void LoadContent(ContentManager _content)
        {
            menuItems.Clear();

            // Icons are looked up as shape_<index>_ico, so the menu material needs one for every
            // index below the enum's length member.
            for (int i = 0; i < (int)GameSettings.TileShapesEnum.length; i++)
            {
                Rectangle SourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("shape_" + i.ToString() + "_ico").SourceRectangle;

                PivotMenuItem pmi = null;

                // Placeholder shown when there is no save or the stored time is not positive.
                string StrBestTime = "--:--:--";
                if (puzzleItem.SavedPuzzle != null)
                    if (puzzleItem.SavedPuzzle.Shape_BestTimePlayed[i] > 0)
                    {
                        // Saved times are in ticks, and the TimeSpan text is cut to 8 characters,
                        // so 00:01:23.4500000 becomes 00:01:23.
                        StrBestTime = TimeSpan.FromTicks(puzzleItem.SavedPuzzle.Shape_BestTimePlayed[i]).ToString();

                        if (StrBestTime.Length > 8)
                        {
                            StrBestTime = StrBestTime.Substring(0, 8);
                        }
                    }


                pmi = new PivotMenuSystem.APivotMenuItem(StrBestTime, this, SourceRectangle, ArrangerGame.screenManager.menuItemBack);

                pmi.Selected += new EventHandler<EventArgs>(pmi_Selected);
                AddMenuItem(pmi);
            }

            base.LoadContent(_content);
        }

        void pmi_Selected(object sender, EventArgs e)
        {
            // The item's position in the list is used as the shape index.
            int index = this.menuItems.IndexOf((PivotMenuSystem.APivotMenuItem)sender);

            ((TileShapeMessageScreen)motherScreen).SelectShape(index);
        }

        public override void ResolutionChanged()
        {
            // Vertical scrolling lays items out in one column. Horizontal scrolling uses 2 rows on
            // a phone in landscape and 3 rows otherwise.
            if (motherScreen.scrollDirection == PivotMenuScreen.ScrollDirection.Vertical)
            {
                sortDirection = PivotCategory.SortDirection.LeftToRight;
                maxColumns = 1;
            }
            else
            {
                sortDirection = PivotCategory.SortDirection.TopToBottom;
                maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 2 : 3;
            }

            base.ResolutionChanged();
        }
        #endregion
    }
}
