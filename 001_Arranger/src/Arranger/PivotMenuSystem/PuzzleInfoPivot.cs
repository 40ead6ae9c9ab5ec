/*
 * Offers the action buttons for one puzzle and routes a choice into loading that puzzle. Load
 * builds the buttons from the saved state: continue and reset when tiles are saved, otherwise
 * resume, and none when only the menu button is wanted. A choice goes through a tile-shape prompt
 * when shaped pieces are on, and otherwise straight to LoadPuzzle. LoadPuzzle pushes a
 * LoadingScreen and sets NeedRefresh, and Update then rebuilds the buttons. btnsScale stands in
 * for the global MenuScale during layout, input and drawing, so hit areas match what is drawn.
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
using SharedClasses;
using SharedClasses.ScreenSystem;

namespace Arranger.PivotMenuSystem
{
    class PuzzleInfoPivot : PivotCategory
    {
        PuzzleListItem puzzleListItem;
       
        bool NeedRefresh;
        bool onlyMenuBtn;
        /// <summary>
        /// Scale used for these buttons. It is set in ResolutionChanged and swapped into MenuScale
        /// by HandleInput and Draw.
        /// </summary>
        float btnsScale = 1;


        public PuzzleInfoPivot(PuzzleListItem _puzzleListItem,  string _name, PivotMenuScreenBase _motherScreen, bool _onlyMenuBtn):base( _name,  _motherScreen)
        {
           
            onlyMenuBtn = _onlyMenuBtn;
            puzzleListItem = _puzzleListItem;
            NeedRefresh = false;
        }

        public override void ResolutionChanged()
        {

            float oldscale = GameSettings.Global.MenuScale;
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    this.sortDirection = PivotCategory.SortDirection.LeftToRight;
                    maxColumns = 3;


                    // Total width of all buttons in one row. For example, 3 buttons at 200 each on
                    // a 480-pixel screen with MenuScale 1 give btnsScale 0.8. With no buttons yet
                    // this is 0, the float division gives infinity, and btnsScale stays at
                    // MenuScale.
                    float fullWidth = this.menuItems.Count * (menuItemSize.X + menuItemSpacing.X);
                    btnsScale = Math.Min(GameSettings.Global.MenuScale, ((float)GameSettings.Global.screenResolution.X) / fullWidth);
                    GameSettings.Global.MenuScale = btnsScale;
                }
                else
                {
                    this.sortDirection = PivotCategory.SortDirection.TopToBottom;
                    // Horizontal scrolling stacks the buttons in columns: two rows on a landscape
                    // phone, three otherwise.
                    maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 2 : 3;
                    btnsScale = GameSettings.Global.MenuScale;
                }
            base.ResolutionChanged();
            GameSettings.Global.MenuScale = oldscale;
        }
        public override void LoadContent(ContentManager _content)
        {

            // The first load runs on a new thread. Later reloads from Update run Load directly.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Load(_content);

            })).Start();
        }

        private void Load(ContentManager _content)
        {
            PivotMenuItem _pmi = null;
            APivotMenuItem.LoadContent(_content);

            // Cleared so that a reload replaces the buttons instead of adding to them.
            this.menuItems.Clear();
            if (!onlyMenuBtn)
            {
                if (puzzleListItem.SavedPuzzle.HasSavedTiles(puzzleListItem))
                {
                    PuzzleListItem next = null;

                    // Finds the first puzzle list that contains this puzzle: i is the list and j
                    // the puzzle's index in it.
                    int j = -1;
                    int i = -1;                            
                    for (int k = 0; k < GameSettings.PuzzleLists.Length; k++)
                    {
                        if (GameSettings.PuzzleLists[k] != null && GameSettings.PuzzleLists[k].PuzzleItems.Contains(puzzleListItem))
                        {
                            j = GameSettings.PuzzleLists[k].PuzzleItems.IndexOf(puzzleListItem);
                            i = k;
                            break;
                        }
                    }

                    // Continue is offered only when a later puzzle exists in the same list and
                    // this puzzle has a best time above zero.
                    if (i >= 0 && GameSettings.PuzzleLists[i].PuzzleItems.Count > j + 1 && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                    {
                        next = GameSettings.PuzzleLists[i].PuzzleItems[j + 1];
                    }

                    if (next != null)
                    {
                        _pmi = new APivotMenuItem(null, this,  GameSettings.Global.MenuMaterial.GetTileByName("menuitem_continue").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
                        _pmi.Selected += new EventHandler<EventArgs>(next_Selected);
                        AddMenuItem(_pmi);
                    }



                    _pmi = new APivotMenuItem(null, this,  GameSettings.Global.MenuMaterial.GetTileByName("menuitem_reset").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
                    _pmi.Selected += new EventHandler<EventArgs>(reset_Selected);
                    AddMenuItem(_pmi);
                }
                else
                {
                    _pmi = new APivotMenuItem(null, this,  GameSettings.Global.MenuMaterial.GetTileByName("menuitem_resume").SourceRectangle, ArrangerGame.screenManager.menuItemBack);
                    _pmi.Selected += new EventHandler<EventArgs>(play_Selected);
                    AddMenuItem(_pmi);
                }
            }
            
            base.LoadContent(_content);
            // Run again so the layout and btnsScale match the new button count, on the game
            // thread, as Draw there swaps the global MenuScale too.
            GameSettings.Global.RunOnGameThread(ResolutionChanged);
        }


        void play_Selected(object sender, EventArgs e)
        {
            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);

            // The shape prompt is shown only when starting fresh, with no saved tiles, on a puzzle
            // that already has a best time.
            if (GameSettings.Global.UseShapedPieces && !puzzleListItem.SavedPuzzle.HasSavedTiles(puzzleListItem) && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
            {
                ShowShapedTileMessage(puzzleListItem, false, false);
            }
            else
            {
                LoadPuzzle(puzzleListItem, false, false);
            }


        }

        void next_Selected(object sender, EventArgs e)
        {

            // Looks up the next puzzle again at the moment of selection, with the same rules as
            // Load, rather than keeping the one found there.
            PuzzleListItem next = null;
            int j = -1;
            int i = -1;
            for (int k = 0; k < GameSettings.PuzzleLists.Length; k++)
            {
                if (GameSettings.PuzzleLists[k] != null && GameSettings.PuzzleLists[k].PuzzleItems.Contains(puzzleListItem))
                {
                    j = GameSettings.PuzzleLists[k].PuzzleItems.IndexOf(puzzleListItem);
                    i = k;
                    break;
                }
            }

            if (i >= 0 && GameSettings.PuzzleLists[i].PuzzleItems.Count > j + 1 && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
            {
                next = GameSettings.PuzzleLists[i].PuzzleItems[j + 1];
            }

            if (next != null)
            {
                AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);

                if (GameSettings.Global.UseShapedPieces && !next.SavedPuzzle.HasSavedTiles(next) && next.SavedPuzzle.BestTimePlayed > 0)
                {
                    ShowShapedTileMessage(next, false, true);
                }
                else
                {
                    LoadPuzzle(next, false, true);
                }

            }
        }

        void back_Selected(object sender, EventArgs e)
        {
            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);
            motherScreen.ExitScreen();
        }

        void reset_Selected(object sender, EventArgs e)
        {
            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);
            // The reset goes ahead only if the player confirms with OK; Cancel does nothing.
            SharedClasses.MessageBox.Show(SharedClasses.StringsBase.Get("msg_surewantresetpuzzle_text"), SharedClasses.StringsBase.Get("msg_surewantresetpuzzle_title"), (object s,MessageBoxEventArgs args) => { if (args.Result == MessageBoxResult.OK) { ResetMessageBoxAccepted ( this, new PlayerIndexEventArgs(GameSettings.Global.Host)); } }, MessageBoxButton.OKCancel);
        }

        protected void ResetMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {

            // A reset with a best time above zero asks for the tile shape again before loading.
            if (GameSettings.Global.UseShapedPieces && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
            {
                ShowShapedTileMessage(puzzleListItem, true, true);
            }
            else
            {
                LoadPuzzle(puzzleListItem, true, true);
            }

        }

        private void ShowShapedTileMessage(PuzzleListItem _pli, bool _doReset, bool _exitScreen)
        {
            TileShapeMessageScreen tsms = new TileShapeMessageScreen(_pli, _doReset, _exitScreen);
            tsms.Accepted += new EventHandler<TileShapeMessageScreen.TileShapeMessageEventArgs>(shapeMessage_Accepted);
            motherScreen.ScreenManager.AddScreen(tsms);
        }

        private void shapeMessage_Accepted(object sender, TileShapeMessageScreen.TileShapeMessageEventArgs e)
        {
            PuzzleListItem pli = e.PuzzleListItem;
            // Saves the chosen shape on the puzzle's saved state before loading it.
            pli.SavedPuzzle.ShapeTileSet = e.ShapeName;
            LoadPuzzle(pli, e.ResetPuzzle, e.ExitScreen);
        }

        private void LoadPuzzle(PuzzleListItem _pli, bool _doReset, bool _exitScreen)
        {
            if (_doReset)
            {
                // The second argument tells the loading screen to start the puzzle from reset.
                motherScreen.ScreenManager.AddScreen( new LoadingScreen(_pli,true));
            }
            else
            {
                motherScreen.ScreenManager.AddScreen(new LoadingScreen(_pli));

            }

            if (_exitScreen)
            {
                motherScreen.ExitScreen();
            }
            // Makes the next Update rebuild the buttons, so they match the saved state once the
            // player comes back.
            NeedRefresh = true;
        }

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            float oldscale = GameSettings.Global.MenuScale;
            // Hit testing in the base class uses the global scale, so it is set to the scale the
            // buttons are drawn at.
            GameSettings.Global.MenuScale = btnsScale;
            base.HandleInput(_input, _position);
            GameSettings.Global.MenuScale = oldscale;
        }

        public override void Update(float _elapsedTime)
        {

            base.Update(_elapsedTime);

            if (this.NeedRefresh)
            {
                NeedRefresh = false;
                // Clearing contentLoaded marks the pivot as not loaded while Load runs the base
                // content load again.
                contentLoaded = false;
                Load(motherScreen.ScreenManager.Content);

            }

        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // Vertical layout offsets by the screen's base position, which requires the mother
                // screen to be a PuzzleInfoScreen.
                _position.X = _position.X - ((PuzzleInfoScreen)motherScreen).BasePosition.X;
            }

            float oldscale = GameSettings.Global.MenuScale;
            GameSettings.Global.MenuScale = btnsScale;
            base.Draw(_spriteBatch, _position, _selected);
            GameSettings.Global.MenuScale = oldscale;
        }
    }
}
