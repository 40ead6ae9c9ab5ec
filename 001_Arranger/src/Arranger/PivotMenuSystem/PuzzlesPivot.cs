/*
 * Builds and drives one pivot menu category whose tiles are the puzzles of
 * GameSettings.PuzzleLists[puzzleListIndex]. It works in one of two modes: main menu mode, with
 * trial and chained-lock rules, or earned mode when an earned list is supplied. Tiles are rebuilt
 * lazily inside Draw whenever NeedRefresh is set; Update raises that flag from the static
 * RefreshAsap request or while the parent screen is not active. A tile click reaches ppi_Selected,
 * which acts on the tile's click code: it asks to reset, starts a new game through LoadPuzzle
 * (possibly after a shape picker), or opens an info screen. Each question dialog answer arrives
 * through a handler that detaches itself from GameSettings.Global.DisplayQuestionMessageEH before
 * acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using SharedClasses;

namespace Arranger.PivotMenuSystem
{
    class PuzzlesPivot : PivotCategory
    {

        public List<PivotMenuItem> MenuItems { get { return menuItems; } set { menuItems = value; } }

        /// <summary>
        /// Read by Draw to decide whether to rebuild the tiles; it is cleared only after a
        /// successful rebuild, so a failed or deferred rebuild is retried every frame.
        /// </summary>
        public bool NeedRefresh;
        /// <summary>
        /// True until the first successful rebuild; that rebuild resets contentLoaded, calls
        /// base.LoadContent and leaves alpha untouched.
        /// </summary>
        bool firstLoad;

        /// <summary>
        /// Shared by every instance. The first instance to run Update after RefreshAsap copies it
        /// into its own NeedRefresh and clears it, so other instances do not see that request.
        /// </summary>
        private static bool setNeedRefresh = false;

        /// <summary>
        /// Seconds of fully visible idle time between two runs of the tile idle animation.
        /// </summary>
        private const float nextInactiveTileAnimationTimeMax = 6f;

        /// <summary>
        /// Progress of the idle animation, where 0 means none is running; it advances at half the
        /// elapsed time, so a run lasts about 2 seconds.
        /// </summary>
        public float inactiveTileAnimationTime;
        float nextInactiveTileAnimationTime = nextInactiveTileAnimationTimeMax;

        public static int selectedPuzzleIndex = -1;
        public static int selectedListIndex = -1;
        private int puzzleListIndex;
        private int addonIndex;

        public PivotMenuScreenBase.ScrollDirection ScrollDirection { get { return motherScreen.scrollDirection; } }
        public int MaxRows { get { return maxRows; } }

        public PuzzlesPivot(string _name, int _puzzleListIndex, PivotMenuScreenBase _motherScreen)
            : this(_name, _puzzleListIndex, -1, _motherScreen, null)
        {
        }

        public PuzzlesPivot(string _name, int _puzzleListIndex, int _addonIndex, PivotMenuScreenBase _motherScreen)
            : this(_name, _puzzleListIndex, _addonIndex, _motherScreen, null)
        {
        }

        public PuzzlesPivot(string _name, int _puzzleListIndex, PivotMenuScreenBase _motherScreen, List<EarnPuzzlesScreen.EarnPuzzleInfo> _earnedList)
            : this(_name, _puzzleListIndex, -1, _motherScreen, _earnedList)
        {
        }

        /// <summary>
        /// Null means main menu mode; when set, each tile gets the entry with the same index and no
        /// tile is made beyond its length.
        /// </summary>
        List<EarnPuzzlesScreen.EarnPuzzleInfo> earnedList;

        /// <summary>
        /// Starts with NeedRefresh and firstLoad set, so the first Draw that meets the screen
        /// conditions builds the tiles and loads their content.
        /// </summary>
        public PuzzlesPivot(string _name, int _puzzleListIndex, int _addonIndex, PivotMenuScreenBase _motherScreen, List<EarnPuzzlesScreen.EarnPuzzleInfo> _earnedList)
            : base(_name, _motherScreen)
        {
            earnedList = _earnedList;
            puzzleListIndex = _puzzleListIndex;
            addonIndex = _addonIndex;
            NeedRefresh = true;
            firstLoad = true;
        }

        /// <summary>
        /// Vertical scrolling lays tiles left to right in 2 columns. Horizontal scrolling lays them
        /// top to bottom in 3 rows, or 2 on a phone whose width exceeds its height (800x480 gives
        /// 2). The fields are set before base.ResolutionChanged runs.
        /// </summary>
        public override void ResolutionChanged()
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = ((GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 2 : 3);
            }

            base.ResolutionChanged();
        }

        public override void LoadContent(ContentManager _content)
        {
            // Only the shared PuzzlePivotItem content is loaded here; the category's own
            // base.LoadContent waits for the first rebuild in Draw, once tiles exist.
            PuzzlePivotItem.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Static so any code can request a rebuild without holding a reference to a pivot.
        /// </summary>
        public static void RefreshAsap()
        {
            setNeedRefresh = true;
        }

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
            if (setNeedRefresh)
            {
                NeedRefresh = true;
                setNeedRefresh = false;
            }
            // While the parent screen is not active the flag is kept raised, so tiles are rebuilt
            // with fresh saved data once it becomes active again.
            if (motherScreen.ScreenState != ScreenState.Active)
            {
                NeedRefresh = true;
            }

            // A running animation advances 0.5 per second and is reset to 0 when it passes 1,
            // which ends it.
            if (inactiveTileAnimationTime > 0)
            {
                inactiveTileAnimationTime += _elapsedTime * 0.5f;
                if (inactiveTileAnimationTime > 1.0f)
                {
                    inactiveTileAnimationTime = 0f;
                }
            }

            // The countdown runs only while the pivot is fully visible and no animation is
            // running. When it runs out, it restarts at 6 and nudges the progress above 0, so the
            // branch above continues the animation next frame; one cycle is thus about 8 seconds.
            if (alpha == 1f && inactiveTileAnimationTime == 0f)
            {
                if (nextInactiveTileAnimationTime > 0)
                {
                    nextInactiveTileAnimationTime -= _elapsedTime;
                }
                else
                {
                    nextInactiveTileAnimationTime = nextInactiveTileAnimationTimeMax;
                    inactiveTileAnimationTime += _elapsedTime * 0.5f;
                }
            }

            // In main menu mode the pivot stays invisible while MainMenuScreen.startTime is
            // positive; the cast assumes the parent screen is a MainMenuScreen in that mode.
            if (earnedList == null && ((MainMenuScreen)motherScreen).startTime > 0f)
            {
                alpha = 0f;
            }

        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            // Cleared every frame before the base draw runs.
            MainMenuScreen.selectedPuzzlePosition = Vector2.Zero;
            base.Draw(_spriteBatch, _position, _selected);

            // A rebuild needs an active screen and a screen count of exactly 1, or exactly 2 in
            // earned mode; otherwise NeedRefresh stays set and the check repeats next frame.
            if (NeedRefresh)
            {
                if (motherScreen.ScreenState == ScreenState.Active)
                {
                    if (ArrangerGame.screenManager.NrOfScreens() == 1 ||
                        (earnedList != null && ArrangerGame.screenManager.NrOfScreens() == 2)
                        )
                    {
                        // A missing list, missing items or an empty list draws an error text
                        // instead of tiles. Width is set to two scaled tile widths and NeedRefresh
                        // stays true, so this repeats every frame.
                        if (GameSettings.PuzzleLists[puzzleListIndex] == null || GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems == null ||
                            GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems.Count < 1)
                        {
                            Width = menuItemSize.X * 2.0f * GameSettings.Global.MenuScale;
                            string text = null;
                            if (GameSettings.PuzzleLists[puzzleListIndex] == null)
                            {
                                text = "Failed loading puzzlelist." +
                                        "\nError Code: " + "PLNULL";
                            }
                            else if (GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems == null)
                            {
                                text = "Failed loading puzzlelist." +
                                        "\nError Code: " + "PLPINULL";
                            }
                            else if (GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems.Count < 1)
                            {
                                text = "Failed loading puzzlelist." +
                                        "\nError Code: " + "PLPIEMPTY";
                            }
                            else
                            {
                                text = "Failed loading puzzlelist." +
                                        "\nError Code: " + "PLUNKNOWN";
                            }

                            DrawingManager.DrawOnHudLayer(font, text, _position, Color.White, 0f, Vector2.Zero, GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0.0f, 1);

                        }
                        else
                        {
                            // Resetting contentLoaded on the first build lets base.LoadContent
                            // below load content for the tiles about to be added.
                            if (firstLoad)
                            {
                                contentLoaded = false;
                            }

                            // Old tiles are disposed and removed before new ones are added, so
                            // tiles never accumulate; the cast assumes every item is a
                            // PuzzlePivotItem.
                            foreach (PuzzlePivotItem ppi in menuItems)
                            {
                                ppi.Dispose();
                            }
                            menuItems.Clear();

                            for (int i = 0; i < GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems.Count; ++i)
                            {
                                PuzzlePivotItem ppi;

                                if (earnedList == null)
                                {
                                    ppi = new PuzzlePivotItem(GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems[i], this);
                                    // first 4 are free in trial
                                    if (i > 3)
                                    {
                                        ppi.NotInTrial = true;
                                    }

                                    // all but first are locked
                                    if (i > 0 && GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems[i - 1].SavedPuzzle.BestTimePlayed == 0)
                                    {
                                        ppi.Locked = true;
                                    }
                                }
                                else
                                {
                                    // Tile count is the shorter of the two lists; 10 puzzles and 6
                                    // entries give 6 tiles.
                                    if (i >= earnedList.Count)
                                    {
                                        break;
                                    }
                                    ppi = new PuzzlePivotItem(GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems[i], this, earnedList[i]);
                                }


                                ppi.Selected += new EventHandler<EventArgs>(ppi_Selected);
                                AddMenuItem(ppi);
                            }

                            if (firstLoad)
                            {
                                base.LoadContent(null);
                            }

                            // Later rebuilds force the pivot fully visible, which also lets the
                            // idle animation countdown run.
                            if (!firstLoad)
                            {
                                alpha = 1f;
                            }
                            firstLoad = false;

                            NeedRefresh = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index of the tile selected during the current HandleInput call, or -1; it spares that
        /// tile when the others are unselected.
        /// </summary>
        int justClickedIndex;

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            // Input is ignored under the same condition that keeps the pivot invisible in Update.
            if (earnedList == null && ((MainMenuScreen)motherScreen).startTime > 0f)
            {
                return;
            }

            // Reset before the base handler, because ppi_Selected sets it if a tile's Selected
            // event fires during this call.
            justClickedIndex = -1;
            base.HandleInput(_input, _position);

            // On any new click, every tile except the one just clicked is unselected; with the
            // index still -1 (a click away from any tile), all of them are.
            if (_input.NewClick)
            {
                for (int i = 0; i < menuItems.Count; ++i)
                {
                    if (justClickedIndex != i)
                    {
                        ((PuzzlePivotItem)menuItems[i]).UnSelect();
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in order: the earned-mode wait flag, the trial gate, locked tiles, then the
        /// click code.
        /// </summary>
        private void ppi_Selected(object sender, EventArgs e)
        {
            PuzzlePivotItem ppi = (PuzzlePivotItem)sender;

            // In earned mode, selections are ignored while EarnPuzzlesScreen.pleaseWait is set.
            if (earnedList != null && EarnPuzzlesScreen.pleaseWait)
            {
                return;
            }

            // Under trial, tiles past the fourth open the trial screen, whatever their lock state.
            if (GameSettings.Global.IsTrial && ppi.NotInTrial)
            {
                TrialScreen ts = new TrialScreen();
                ArrangerGame.screenManager.AddScreen(ts);
            }
            else
            {
                // Locked tiles that carry earned info never reach the click handling below.
                if (ppi.Locked && ppi.earnedInfo != null)
                {
                    if (ppi.earnedInfo.achievement == EarnPuzzlesScreen.EarnPuzzleInfo.PearlAchievement.Platinum)
                    {
                        throw new Exception("Not implemented");
                    }
                }
                else
                {
                    // Unless UnlockAllPuzzles is on, a locked tile plays a cancel sound and offers
                    // the settings screen; the handler is attached before the dialog is shown so
                    // it receives the answer.
                    if (ppi.Locked && GameSettings.Global.UnlockAllPuzzles == false)
                    {
                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_cancel);
                        GameSettings.Global.DisplayQuestionMessageEH += GoToOptionsQuestionMessageEH;
                        GameSettings.Global.DisplayQuestionMessage(null, StringsBase.Get("msg_unlockpuzzles_gotosettings"), StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"));
                        return;
                    }

                    // The returned code picks the action below: 0 reset, 1 new game, 2 info; any
                    // other value does nothing further.
                    int clicked = ppi.Clicked();

                    for (int i = 0; i < menuItems.Count; ++i)
                    {
                        PuzzlePivotItem item = (PuzzlePivotItem)menuItems[i];
                        if (item != ppi)
                        {
                            item.UnSelect();
                        }
                        else
                        {
                            justClickedIndex = i;
                        }
                    }

                    // The tile is stored in resetPpi because the confirmation answer arrives later
                    // through its handler.
                    if (clicked == 0)
                    {
                        resetPpi = ppi;
                        GameSettings.Global.DisplayQuestionMessageEH += ResetPuzzleQuestionMessageEH;
                        GameSettings.Global.DisplayQuestionMessage(StringsBase.Get("msg_surewantresetpuzzle_title"), StringsBase.Get("msg_surewantresetpuzzle_text"), StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"));
                    }
                    else if (clicked == 1)
                    {
                        // do normal New
                        if (GameSettings.Global.UseShapedPieces && ppi.puzzleListItem.SavedPuzzle.HasSavedTiles(ppi.puzzleListItem) == false && ppi.puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                        {
                            // The shape picker appears only when shaped pieces are on, the puzzle
                            // has no saved tiles and it has a best time; otherwise the puzzle
                            // loads directly.
                            ShowShapedTileMessage(ppi.puzzleListItem, false);
                        }
                        else
                        {
                            LoadPuzzle(ppi.puzzleListItem, false);
                        }
                    }
                    else if (clicked == 2)
                    {
                        // do info
                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);
                        motherScreen.ScreenManager.AddScreen(new PuzzleInfoScreen(ppi.puzzleListItem, true));
                    }
                }
            }
        }

        /// <summary>
        /// The handler detaches itself first, so one answer runs it once. resetPpi is passed as the
        /// sender because ResetMessageBoxAccepted reads the puzzle from it, and it is cleared
        /// whatever the answer.
        /// </summary>
        void ResetPuzzleQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
        {
            GameSettings.Global.DisplayQuestionMessageEH -= ResetPuzzleQuestionMessageEH;
            if (e.result == GameSettingsBase.DisplayQuestionResult.Yes)
            {
                ResetMessageBoxAccepted(resetPpi, new PlayerIndexEventArgs(GameSettings.Global.Host));
            }
            resetPpi = null;
        }

        /// <summary>
        /// Same self-detaching pattern; only a Yes answer opens the settings screen.
        /// </summary>
        void GoToOptionsQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
        {
            GameSettings.Global.DisplayQuestionMessageEH -= GoToOptionsQuestionMessageEH;
            if (e.result == GameSettingsBase.DisplayQuestionResult.Yes)
            {
                motherScreen.ScreenManager.AddScreen(new SettingsScreen());
            }
        }

        /// <summary>
        /// The picker's Accepted event brings back the puzzle, the chosen shape name and the reset
        /// flag to shapeMessage_Accepted.
        /// </summary>
        void ShowShapedTileMessage(PuzzleListItem _pli, bool _doReset)
        {
            TileShapeMessageScreen shapeMessage;
            
            shapeMessage = new TileShapeMessageScreen(_pli, _doReset, false);
            shapeMessage.Accepted += new EventHandler<TileShapeMessageScreen.TileShapeMessageEventArgs>(shapeMessage_Accepted);
            motherScreen.ScreenManager.AddScreen(shapeMessage);
        }

        void shapeMessage_Accepted(object sender, TileShapeMessageScreen.TileShapeMessageEventArgs e)
        {
            PuzzleListItem pli = e.PuzzleListItem;
            // The chosen shape is stored on the saved puzzle before loading, so the load uses it.
            pli.SavedPuzzle.ShapeTileSet = e.ShapeName;
            LoadPuzzle(pli, e.ResetPuzzle);
        }

        /// <summary>
        /// A reset passes true to LoadingScreen. NeedRefresh is raised so the tiles reflect new
        /// saved data when the menu is active again.
        /// </summary>
        void LoadPuzzle(PuzzleListItem _pli, bool _doReset)
        {
            if (_doReset)
            {
                motherScreen.ScreenManager.AddScreen(new LoadingScreen(_pli, true));
            }
            else
            {
                motherScreen.ScreenManager.AddScreen(new LoadingScreen(_pli));
            }
            NeedRefresh = true;
        }

        /// <summary>
        /// Tile awaiting reset confirmation; null when no confirmation is pending.
        /// </summary>
        PuzzlePivotItem resetPpi = null;

        /// <summary>
        /// Unlike a new game, a reset shows the shape picker whenever shaped pieces are on and a
        /// best time exists, without checking for saved tiles, and passes the reset flag through.
        /// </summary>
        protected void ResetMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            PuzzleListItem pli = ((PuzzlePivotItem)sender).puzzleListItem;
            //remove all and redo
            if (GameSettings.Global.UseShapedPieces && pli.SavedPuzzle.BestTimePlayed > 0)
            {
                ShowShapedTileMessage(pli, true);
            }
            else
            {
                LoadPuzzle(pli, true);
            }
        }
    }
}
