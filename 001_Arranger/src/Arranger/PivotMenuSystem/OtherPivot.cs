/*
 * Builds a menu category that holds one credits button, laid out top to bottom. It uses two rows
 * on a phone in landscape and three otherwise. LoadContent hands item creation to a new thread
 * running Load, which adds the button and then runs the base content load. Picking the button
 * pushes a CreditsScreen onto the screen stack.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.TileEngine;
using SharedClasses;
using System.Threading;
using MexondGamesServices;

namespace Arranger.PivotMenuSystem
{
    class OtherPivot:PivotCategory
    {
        public OtherPivot(string _name, PivotMenuScreenBase _motherScreen):base( _name, _motherScreen)
        {
            this.sortDirection = PivotCategory.SortDirection.TopToBottom;
            // Same rule as in ResolutionChanged, so the row count is correct before the first
            // resize.
            maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 2 : 3;
        }

        public override void ResolutionChanged()
        {
            maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 2 : 3;
            
            base.ResolutionChanged();
        }

        public override void LoadContent(ContentManager _content)
        {

            // LoadContent returns at once; the button and the base content load finish later on
            // the new thread.
            new Thread(new ThreadStart(() =>
            {
                Load(_content);

            })).Start();
        }

        private void Load(ContentManager _content)
        {
            PivotMenuItem _pmi = null;
            // Item resources are loaded before the first item is built from them.
            APivotMenuItem.LoadContent(_content);
            _pmi = new APivotMenuItem(null, this,  GameSettings.Global.MenuMaterial.GetTileByName("menuitem_credits").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
            _pmi.Selected += new EventHandler<EventArgs>(credits_Selected);
            AddMenuItem(_pmi);

            base.LoadContent(_content);
            
        }

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
        }

        /// <summary>
        /// Opens the credits as a new screen on top of the menu stack.
        /// </summary>
        void credits_Selected(object sender, EventArgs e)
        {
            motherScreen.ScreenManager.AddScreen(new CreditsScreen());
        }

        void exit_Selected(object sender, EventArgs e)
        {
            ((MainMenuScreen)motherScreen).ExitGame();
        }

    }
}
