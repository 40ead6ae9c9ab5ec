/*
 * Main-menu category holding one large support item that opens a web page when selected.
 * LoadContent builds that item on a new thread and adds it straight to menuItems before running
 * the base LoadContent. While the parent MainMenuScreen's startTime is above zero, input is
 * ignored and alpha is forced to 0, so the category stays hidden and inert. ResolutionChanged uses
 * the same grid rules as the credits pivot.
 */
using System;
using SharedClasses.PivotMenuSystem;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Arranger.PivotMenuSystem
{
    class KickstarterPivot : PivotCategory
    {
        #region Initialization & Destruction

        public KickstarterPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            sortDirection = SortDirection.TopToBottom;
        }
        #endregion

        #region Resolution Changed

        public override void ResolutionChanged()
        {
            // Vertical scrolling gives two columns. Otherwise there are two rows on a landscape
            // phone and three elsewhere, matching the 2-by-2 or 2-by-3 size the item picks for
            // itself.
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
            menuItem = new KickstarterPivotItem(null, this, motherScreen);
            menuItem.Selected += new EventHandler<EventArgs>(kickstarter_Selected);
            this.menuItems.Add(menuItem);
            base.LoadContent(_content);
        }
        #endregion

        #region Input

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            // The cast requires the parent screen to be a MainMenuScreen; the same holds in
            // Update.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                return;
            }
            base.HandleInput(_input, _position);
        }
        #endregion

        #region Update and Draw

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
            // This check runs after base.Update, so the zero alpha overrides whatever the base
            // set.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                alpha = 0;
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);
        }
        #endregion

        void kickstarter_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.OpenUrl("https://crowdfunding.example/projects/puzzle-game");
        }
    }
}
