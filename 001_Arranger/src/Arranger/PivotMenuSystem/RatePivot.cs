/*
 * Builds the menu category of outside links and extra screens: Twitter, Facebook, contact, rate,
 * credits and battles, added in that order. Items are created on a background thread. The category
 * reflows by scroll direction and orientation into 2 columns, or into 2 or 3 rows. While the main
 * menu's startTime is positive, input is ignored and alpha is held at zero. The selection handlers
 * either open a URL, hand off to GameSettings for a store review or feedback email, or push a new
 * screen onto the screen manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Managers;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Graphics2D;
using System.Threading;
using Arranger.GameOptions;

namespace Arranger.PivotMenuSystem
{
    class RatePivot : SharedClasses.PivotMenuSystem.PivotCategory
    {
        public RatePivot(string _name, SharedClasses.PivotMenuSystem.PivotMenuScreenBase _motherScreen):
            base(_name, _motherScreen)
        {
            sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.TopToBottom;
        }
        public override void ResolutionChanged()
        {
            // Vertical scrolling uses up to 2 columns left to right. Otherwise items run top to
            // bottom in 2 rows on a landscape phone and 3 rows everywhere else.
            if (motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.TopToBottom;
                maxRows = (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 2 : 3;
            }
            base.ResolutionChanged();
        }
        public override void LoadContent(ContentManager _content)
        {
            // LoadContent returns immediately. The items, and the base content load, are finished
            // on the new thread.
            new Thread(new ThreadStart(() =>
            {
                Load(_content);
            })).Start();
        }
        private void Load(ContentManager _content)
        {
            SharedClasses.PivotMenuSystem.PivotMenuItem item = null;
            // Shared item content must be ready before the APivotMenuItem and BattlePivotItem
            // entries below are created.
            APivotMenuItem.LoadContent(_content);
            // The order of the AddMenuItem calls is the order the items appear in the category.
            item = new SharedClasses.PivotMenuSystem.PivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_twitter").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            item.Selected += new EventHandler<EventArgs>(twitter_Selected);
            AddMenuItem(item);
            item = new SharedClasses.PivotMenuSystem.PivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_facebook").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            item.Selected += new EventHandler<EventArgs>(facebook_Selected);
            AddMenuItem(item);
            // Any exception while making the contact item is swallowed. The contact entry is then
            // left out, and the remaining items still load.
            try
            {
                item = new SharedClasses.PivotMenuSystem.PivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_contact").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
                item.Selected += new EventHandler<EventArgs>(contact_Selected);
                AddMenuItem(item);
            }
            catch { }
            // The rate and credits entries use APivotMenuItem rather than the plain shared item
            // type.
            item = new APivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_rate").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            item.Selected += new EventHandler<EventArgs>(rategame_Selected);
            AddMenuItem(item);

            item = new APivotMenuItem(null, this, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_credits").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            item.Selected += new EventHandler<EventArgs>(credits_Selected);
            AddMenuItem(item);

            // The battles entry builds its own visuals from the mother screen.
            item = new BattlePivotItem(null, this, motherScreen);
            item.Selected += new EventHandler<EventArgs>(battles_Selected);
            AddMenuItem(item);

            // Called only after all items are added.
            base.LoadContent(_content);
        }
        public override void HandleInput(InputState _input, Vector2 _position)
        {
            // Touches are ignored until the main menu's start delay has run out.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                return;
            }

            base.HandleInput(_input, _position);
        }
        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
            // Checked after base.Update, so the zero alpha wins over the base fade while the delay
            // lasts.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                alpha = 0;
            }
        }
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);
        }

        void battles_Selected(object sender, EventArgs e)
        {
            // Opens the battle screen on top of the current menu.
            motherScreen.ScreenManager.AddScreen(new BattleScreen());
        }
        void rategame_Selected(object sender, EventArgs e)
        {
            // Leaves the store review entirely to GameSettings.
            GameSettings.Global.OpenStoreReview();
        }
        void contact_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.SendFeedBackEmail();
        }
        void facebook_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.OpenUrl("https://www.facebook.com/pages/GameStudio/000000000000");
        }
        void twitter_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.OpenUrl("https://twitter.com/GameStudio");
        }
        void credits_Selected(object sender, EventArgs e)
        {
            // Opens the credits screen on top of the current menu.
            motherScreen.ScreenManager.AddScreen(new CreditsScreen());
        }
        void exit_Selected(object sender, EventArgs e)
        {
            ((MainMenuScreen)motherScreen).ExitGame();
        }
    }
}
