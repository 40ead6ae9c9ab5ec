/*
 * Shows the puzzle pieces that are not yet on the board as a scrollable grid of thumbnails in a
 * collapsible side or bottom tool panel. The player can drag a piece out of the panel, reorder
 * pieces by dropping one onto another slot, and place a piece into the selected board cell. The
 * constructor builds a shuffled list of unplaced piece indices. HandleInput records which
 * thumbnail was pressed and hands it to GameplayScreen's placing-image state once the pointer
 * leaves the panel or holds. Update runs momentum scrolling and clamps the offset, and Draw lays
 * the thumbnails out through GetTilePos, the same layout ClickedOnTile hit-tests. AddImage and
 * RemoveImage keep tileList and SavedPuzzle.Tiles in step, and outside multiplayer AddImage checks
 * for a finished puzzle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.TouchHandlers;
using Microsoft.Xna.Framework.Input;
using Arranger;

namespace Arranger
{
    /// <summary>
    /// Tool panel for browsing the game content.
    /// </summary>
    class TilesToolPanel : ToolPanel
    {
        /// <summary>
        /// Upper scroll limit, half a row, so the first row's centre sits half a row in from the
        /// panel edge and the whole thumbnail shows.
        /// </summary>
        float minScroll;
        /// <summary>
        /// Source rectangle of the "ImgBox" frame; its size sets the thumbnail frame, the hit box
        /// in ClickedOnTile and, through rowHeight, the grid spacing.
        /// </summary>
        static Rectangle btnTexture;
        /// <summary>
        /// Turn-button images, loaded by LoadContent only when multiplayer_ID is at least 0 at load
        /// time.
        /// </summary>
        static Rectangle menuitem_wait_srcRec;
        static Rectangle menuitem_playnow_srcRec;
        /// <summary>
        /// True for a frame when the multiplayer turn button in slot 0 is held; HandleInput sets it
        /// and DrawPuzzleTile clears it after drawing the darkened button.
        /// </summary>
        bool turn_playButton_pressed = false;
        /// <summary>
        /// Unscaled cell size taken from the frame height plus 20%; colWidth equals it, so cells
        /// are square before toolBarScale is applied.
        /// </summary>
        static float rowHeight;
        static float colWidth;

        #region Fields
        /// <summary>
        /// Momentum along the list axis (Y for side panels, X for a bottom panel); Update subtracts
        /// it from scrollYOffset each frame and decays it.
        /// </summary>
        float scrollYSpeed = 0;
        /// <summary>
        /// Position of the first row's centre along the list axis; Update clamps it between
        /// maxScroll and minScroll * toolBarScale.
        /// </summary>
        float scrollYOffset;

        /// <summary>
        /// Only PicType.Pictures fills tileList; any other value leaves the list empty.
        /// </summary>
        PicType contentType;

        /// <summary>
        /// Indices into GameplayScreen.PictureTiles for pieces not on the board; list order is
        /// display order.
        /// </summary>
        List<int> tileList;

        public List<int> TileList
        {
            get { return tileList; }
        }

        /// <summary>
        /// Recomputed in Update from the current panel width, never below 1, so GetTilePos never
        /// divides by zero.
        /// </summary>
        int tilesPerRow = 1;
        /// <summary>
        /// Set when a wheel scroll already moved the offset this frame so Update skips momentum;
        /// cleared at the start of every HandleInput.
        /// </summary>
        bool skipAutoScroll;
        /// <summary>
        /// PictureTiles index of the thumbnail under the last new touch, or -1 when the touch hit
        /// no thumbnail or was consumed.
        /// </summary>
        int mouseDownImage = -1;
        #endregion

        #region Methods

        /// <summary>
        /// Starts at the narrowest medium width and makes this panel the selected tool button.
        /// </summary>
        public TilesToolPanel(Rectangle _buttonTexture, int _buttonPositionY, ToolBarSide _toolBarDirection, int _index, PicType _contentType)
            : base(_buttonTexture, _buttonPositionY, _toolBarDirection, _index)
        {
            // The panel can expand to one of four medium widths, multiples of 105, or to maxWidth;
            // wantedWidth is the target and width the current animated value.
            maxWidth = 525f;
            medWidth = new float[4];
            medWidth[0] = 105f;
            medWidth[1] = 210f;
            medWidth[2] = 315f;
            medWidth[3] = 420f;

            wantedWidth = medWidth[0] * toolBarScale;
            width = medWidth[0] * toolBarScale;

            GameplayScreen.SelectedToolButtonIndex = _index;

            contentType = _contentType;
            tileList = new List<int>();
            // In the multiplayer edition the list starts empty.
            if (!GameSettings.MultiplayerEdition)
            {
                switch (contentType)
                {
                    case PicType.Pictures:

                        // Collects every piece index already stored on the board, so those pieces
                        // are left out of the panel.
                        List<int> existingPieces = new List<int>();
                        for (int i = 0; i < GameSettings.GridSize.X; i++)
                        {
                            for (int j = 0; j < GameSettings.GridSize.Y; j++)
                            {
                                if (GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] >= 0)
                                    existingPieces.Add(GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j]);
                            }
                        }
                        // GetRange returns a separate list, so removing entries from it leaves
                        // PictureTiles untouched.
                        List<PuzzleTile> shuffledTiles = GameplayScreen.PictureTiles.GetRange(0, GameplayScreen.PictureTiles.Count);
                        // Picks random entries until the copy is empty, so tileList comes out
                        // shuffled. Each board occurrence cancels one matching tile. Example:
                        // pieces 0 to 3 with piece 2 on the board give 0, 1 and 3 in random order.
                        while (shuffledTiles.Count > 0)
                        {
                            int tileIndex = RandomMath.Random.Next(shuffledTiles.Count);
                            if (existingPieces.Contains(shuffledTiles[tileIndex].Index)) existingPieces.Remove(shuffledTiles[tileIndex].Index);
                            else tileList.Add(shuffledTiles[tileIndex].Index);
                            shuffledTiles.RemoveAt(tileIndex);
                        }
                        break;
                }

            }
            turn_playButton_pressed = false;
            // Uses rowHeight from LoadContent; if LoadContent has not run yet, rowHeight and
            // therefore minScroll are still 0.
            minScroll = rowHeight * 0.5f;

            scrollYOffset = minScroll;
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        static public void LoadContent(ContentManager content)
        {
            // Load button content.
            btnTexture = GameSettings.Global.MenuMaterial.GetTileByName("ImgBox").SourceRectangle;

            // The extra 20% leaves a gap between neighbouring frames.
            rowHeight = btnTexture.Height * 1.2f;
            colWidth = rowHeight;

            // The turn-button images are needed only when a multiplayer game is active.
            if (GameplayScreen.multiplayer_ID >= 0)
            {
                menuitem_wait_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_wait").SourceRectangle;
                menuitem_playnow_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_playnow").SourceRectangle;
            }
        }

        static public void UnloadContent()
        {
        }

        /// <summary>
        /// Returns the base result when the base reports one off the play field, -1 while touching
        /// the play field or dragging a piece, and 0 otherwise.
        /// </summary>
        public override int HandleInput(InputState input, bool isTouchingPlayField, bool waitingForTurn)
        {
            // Cleared every frame so a wheel scroll only suppresses momentum for the frame it
            // happened in.
            skipAutoScroll = false;
            int baseResult = base.HandleInput(input, isTouchingPlayField, waitingForTurn);

            // A nonzero base result off the play field ends any pending press; if the pointer has
            // moved past the panel, the pressed thumbnail becomes the dragged piece.
            if (baseResult != 0 && isTouchingPlayField == false)
            {
                Vector2 mousePos = input.GetMousePosition();
                if (mouseDownImage != -1 && waitingForTurn == false)
                {
                    // Measures the pointer's distance from the panel's screen edge against width.
                    // Example: a right panel 210 wide on a 1280-wide screen with the pointer at X
                    // 1000 gives 280, which is beyond the panel, so the drag starts.
                    if (GameplayScreen.SelectedToolButtonIndex == index &&
                        ((toolBarSide == ToolBarSide.Left && mousePos.X > width) ||
                        (toolBarSide == ToolBarSide.Right && GameSettings.Global.screenResolution.X - mousePos.X > width) ||
                        (toolBarSide == ToolBarSide.Bottom && GameSettings.Global.screenResolution.Y - mousePos.Y > width)))
                    {
                        if (contentType == PicType.Pictures)
                        {
                            GameplayScreen.PlacingImageIndex = mouseDownImage;
                            GameplayScreen.IsPlacingImage = true;
                            GameplayScreen.PlacingImageMovedATile = true;
                            GameplayScreen.PlacingImageDragedEnough = false;

                            // Bounds check before indexing PictureTiles, since mouseDownImage
                            // comes from tileList.
                            if (mouseDownImage >= 0 && mouseDownImage < GameplayScreen.PictureTiles.Count)
                                GameplayScreen.PictureTiles[mouseDownImage].AnimToPosition(Vector2.One, true);
                        }
                    }
                    // The press is consumed and momentum stopped, whether or not a drag began.
                    mouseDownImage = -1;
                    scrollYSpeed = 0;
                }
                return baseResult;
            }
            else if (baseResult != -1 && waitingForTurn == false)
            {
                // Collapses the panel to its narrowest width once the dragged piece has moved
                // enough and covers the panel, so it does not hide the board.
                if (GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex >= 0 && GameplayScreen.PlacingImageDragedEnough && IsCoveringCard())
                {
                    wantedWidth = medWidth[0] * toolBarScale;
                }


                // Reorders while dragging: if the pointer is over another visible slot, the
                // dragged index moves into that slot. Example: [5, 2, 7] with 7 dropped on 2's
                // slot becomes [5, 2], then 7 is inserted at index 1, giving [5, 7, 2]. If the
                // dragged index is not in the list, Remove leaves it unchanged and Insert adds it.
                if (GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex >= 0 && GameplayScreen.PlacingImageIndex < GameplayScreen.PictureTiles.Count)
                {
                    Vector2 mousePos = input.GetMousePosition();
                    int i = 0;
                    // In multiplayer, slot 0 holds the turn button, so pieces start at slot 1.
                    // Only pieces in the turn list advance the counter, which matches Draw's
                    // layout.
                    if (GameplayScreen.multiplayer_ID >= 0) i++;
                    foreach (int s in tileList)
                    {
                        if ((GameplayScreen.multiplayer_ID < 0) || (GameplayScreen.multiplayer_ID >= 0 && GameplayScreen.IsInTurnTileList(s)))
                        {
                            if (ClickedOnTile(i, mousePos)
                && s != GameplayScreen.PlacingImageIndex
                )
                            {
                                tileList.Remove(GameplayScreen.PlacingImageIndex);
                                tileList.Insert(tileList.IndexOf(s), GameplayScreen.PlacingImageIndex);
                                // The list was just modified, so enumeration must stop here or the
                                // foreach would throw on its next step.
                                break;
                            }
                            i++;
                        }
                    }
                }
            }
            // While the play field or a dragged piece owns the input, -1 is returned and no
            // scrolling or pressing happens in the panel.
            if (isTouchingPlayField) return -1;
            if (GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex >= 0) return -1;

            if (input.NewFlick)
            {
                // A flick sets momentum along the list axis, which is screen X for a bottom panel.
                scrollYSpeed = (toolBarSide == ToolBarSide.Bottom) ? input.FlickAmount.X : input.FlickAmount.Y;
            }
            else
            {
                if (GameplayScreen.multiplayer_ID >= 0)
                {
                    turn_playButton_pressed = false;
                    // The turn button only reacts when one of its images is fully faded in. A new
                    // click reports the click to GameplayScreen, while holding only darkens the
                    // button.
                    if (GameplayScreen.turn_playButton_alpha == 1 || GameplayScreen.turn_waitButton_alpha == 1)
                    {
                        if (input.NewClick || input.IsMouseDown())
                        {
                            Vector2 mousePos = input.GetMousePosition();
                            int i = 0;
                            // Slot 0 is always the turn button's slot.
                            bool clicked = ClickedOnTile(i, mousePos);
                            if (clicked)
                            {
                                if (input.NewClick) GameplayScreen.turn_playBtnClicked = true;
                                turn_playButton_pressed = true;
                            }
                        }
                    }
                }
                if (waitingForTurn == false)
                {
                    if (InputStateBase.TouchStates[0].TouchDown)
                    {
                        // LastDown false means the touch began this frame. Every thumbnail is
                        // hit-tested without a break, so the last matching slot wins; a miss
                        // leaves -1.
                        if (InputStateBase.TouchStates[0].LastDown == false)
                        {
                            Vector2 mousePos = input.GetMousePosition();
                            mouseDownImage = -1;
                            int i = 0;
                            if (GameplayScreen.multiplayer_ID >= 0) i++;
                            foreach (int s in tileList)
                            {
                                if ((GameplayScreen.multiplayer_ID < 0) || (GameplayScreen.multiplayer_ID >= 0 && GameplayScreen.IsInTurnTileList(s)))
                                {
                                    if (ClickedOnTile(i, mousePos)) mouseDownImage = s;
                                    i++;
                                }
                            }
                        }
                        // Any held touch stops momentum so the list stays under the finger.
                        scrollYSpeed = 0;
                    }
                    if (input.NewScroll)
                    {
                        float scrollUnit = (toolBarSide == ToolBarSide.Bottom) ? input.ScrollAmount.X : input.ScrollAmount.Y;
                        scrollYSpeed = scrollUnit;
                        // The wheel moves the list immediately, opposite to the scroll amount. The
                        // stored speed then continues as momentum from the next frame, once
                        // skipAutoScroll is cleared.
                        scrollYOffset += (-scrollUnit);
                        skipAutoScroll = true;
                    }
                    else if (input.IsMouseDown())
                    {
                        scrollYSpeed = 0;
                    }
                }
            }

            // While waiting for the other player's turn, hold-to-drag is disabled.
            if (waitingForTurn) return 0;

            // A long hold on a pressed thumbnail starts a drag, but only while the panel is wider
            // than its narrowest medium width; the panel then collapses to that width.
            if (input.NewHold && GameplayScreen.SelectedToolButtonIndex == index && width > medWidth[0] * toolBarScale && mouseDownImage != -1)
            {
                GameplayScreen.PlacingImageIndex = mouseDownImage;
                GameplayScreen.IsPlacingImage = true;
                GameplayScreen.PlacingImageMovedATile = true;
                GameplayScreen.PlacingImageDragedEnough = false;
                if (width > medWidth[0] * toolBarScale)
                {
                    wantedWidth = medWidth[0] * toolBarScale;
                }
                if (mouseDownImage >= 0 && mouseDownImage < GameplayScreen.PictureTiles.Count) GameplayScreen.PictureTiles[mouseDownImage].AnimToPosition(Vector2.One, true);
            }
            return 0;
        }

        /// <summary>
        /// Hit-tests a frame-sized box centred on slot i's position with no transition offset;
        /// slots that GetTilePos reports as off-screen never match.
        /// </summary>
        private bool ClickedOnTile(int i, Vector2 mousePos)
        {
            float x, y;
            Vector2 pos = Vector2.Zero;
            if (GetTilePos(i, out x, out y, out pos, 0))
            {
                if (InputHelper.ClickedOnObject(mousePos, new Vector2(pos.X - btnTexture.Width * toolBarScale * 0.5f, pos.Y - btnTexture.Height * toolBarScale * 0.5f), (int)(btnTexture.Width * toolBarScale), (int)(btnTexture.Height * toolBarScale))) { return true; }
            }
            return false;
        }

        /// <summary>
        /// y runs along the list and x across it. Example: tilesPerRow 2, i 3, scaled row and
        /// column size 100, offset 50 gives y = 1*100+50 = 150 and x = 1*100 = 100. Returns false
        /// when the slot's centre lies more than half a row beyond either end of the screen.
        /// </summary>
        private bool GetTilePos(int i, out float x, out float y, out Vector2 pos, float transitionOffsetY)
        {
            y = (i / tilesPerRow) * (rowHeight * toolBarScale) + scrollYOffset;
            x = 0;
            pos = Vector2.Zero;
            if (y > -(rowHeight * toolBarScale) * 0.5f)
            {
                if ((toolBarSide == ToolBarSide.Bottom && y < GameSettings.Global.screenResolution.X + (rowHeight * toolBarScale) * 0.5f) ||
                    (toolBarSide != ToolBarSide.Bottom && y < GameSettings.Global.screenResolution.Y + (rowHeight * toolBarScale) * 0.5f))
                {
                    x = (i % tilesPerRow) * (colWidth * toolBarScale);
                    // pos is the slot centre. A bottom panel maps y to screen X and x to Y,
                    // measured up from the bottom edge by width. For other sides, x is measured
                    // from the screen width minus the panel width.
                    pos = (toolBarSide == ToolBarSide.Bottom) ? new Vector2(0, (GameSettings.Global.screenResolution.Y - width + ((colWidth * toolBarScale) * 0.5f))) + new Vector2(y, x + transitionOffsetY) :
                        new Vector2(GameSettings.Global.screenResolution.X - width + ((colWidth * toolBarScale) * 0.5f), 0) + new Vector2(x, y + transitionOffsetY);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Places a listed piece into the selected cell. Any piece already there goes back to the
        /// list, and the new piece tries to join groups with its orthogonal neighbours. Nothing
        /// happens if the selected cell is off the grid.
        /// </summary>
        public void AddImage(int ptIndex)
        {
            if (GameplayScreen.SelectedCordinates.X >= 0 && GameplayScreen.SelectedCordinates.X < GameSettings.GridSize.X && GameplayScreen.SelectedCordinates.Y >= 0 && GameplayScreen.SelectedCordinates.Y < GameSettings.GridSize.Y)
            {
                if (ptIndex >= 0)
                {
                    if (tileList.Contains(ptIndex))
                    {
                        // In multiplayer, an occupied cell whose piece is not in the current turn
                        // list blocks the move; that return also skips the sound and the
                        // completion check.
                        int currentIndex = GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y];
                        if (currentIndex >= 0)
                        {
                            if (GameplayScreen.multiplayer_ID >= 0 && GameplayScreen.IsInTurnTileList(currentIndex) == false) return;
                            RemoveImage(currentIndex);
                        }

                        // Walks the 3x3 block around the cell, clipped to the grid. The two checks
                        // below keep only the four edge neighbours that share a row or column with
                        // the cell, excluding the cell itself.
                        for (int x = Math.Max(0, GameplayScreen.SelectedCordinates.X - 1); x <= Math.Min(GameSettings.GridSize.X - 1, GameplayScreen.SelectedCordinates.X + 1); x++)
                        {
                            for (int y = Math.Max(0, GameplayScreen.SelectedCordinates.Y - 1); y <= Math.Min(GameSettings.GridSize.Y - 1, GameplayScreen.SelectedCordinates.Y + 1); y++)
                            {
                                if (x == GameplayScreen.SelectedCordinates.X || y == GameplayScreen.SelectedCordinates.Y)
                                {
                                    if (x != GameplayScreen.SelectedCordinates.X || y != GameplayScreen.SelectedCordinates.Y)
                                    {
                                        if (GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[x][y] >= 0 && GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[x][y] < GameplayScreen.PictureTiles.Count)
                                        {
                                            GameplayScreen.PictureTiles[ptIndex].TryJoinGroup(GameplayScreen.PictureTiles[GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[x][y]], new Point(x, y), GameplayScreen.SelectedCordinates);
                                        }
                                    }
                                }
                            }
                        }



                        // The board entry is written only after the neighbour joins, then the
                        // piece leaves the panel list.
                        GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y] = ptIndex;

                        tileList.Remove(ptIndex);
                    }
                }

                // The completion check and the sound run whenever the selected cell is on the
                // grid, even if ptIndex was not in the list.
                if (GameplayScreen.multiplayer_ID < 0)
                {
                    DoWeHaveAWinner();
                }
                SharedClasses.AudioManagerBase.PlayCue(SoundType.SFX, SoundName.select_yes);
            }
        }
        public void DoWeHaveAWinner()
        {
            // Fires once the board is complete and either no message is showing or the puzzle is
            // already flagged complete.
            if (IsPuzzleComplete() && (GameplayScreen.stringMessageOn == false || GameplayScreen.IsPuzzleComplete))
            {
                // The shaped-pieces notice only shows when the puzzle's BestTimePlayed is not
                // positive. Each named puzzle grants its achievement only if it is not already
                // held.
                if (GameSettings.Global.UseShapedPieces && GameplayScreen.CurrentPuzzle.SavedPuzzle.BestTimePlayed <= 0) SharedClasses.NotificationManagerBase.Global.Add(SharedClasses.StringsBase.Get("msg_shapedpieces_unlocked"));
                if (GameplayScreen.CurrentPuzzle.Name == "anim_1_180" && !ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle1_anim_1_180)) ScreenManager.AchievementManager.Add(AchievementType.Puzzle1_anim_1_180);
                else if (GameplayScreen.CurrentPuzzle.Name == "anim_2_162" && !ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle2_anim_2_162)) ScreenManager.AchievementManager.Add(AchievementType.Puzzle2_anim_2_162);
                else if (GameplayScreen.CurrentPuzzle.Name == "anim_3_150" && !ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle3_anim_3_150)) ScreenManager.AchievementManager.Add(AchievementType.Puzzle3_anim_3_150);
                else if (GameplayScreen.CurrentPuzzle.Name == "anim_15_140" && !ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle10_anim_15_140)) ScreenManager.AchievementManager.Add(AchievementType.Puzzle10_anim_15_140);
                else if (GameplayScreen.CurrentPuzzle.Name == "anim_21_120" && !ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle15_anim_21_120)) ScreenManager.AchievementManager.Add(AchievementType.Puzzle15_anim_21_120);

                GameplayScreen.IsPuzzleComplete = true;
                GameplayScreen.stringMessageOn = true;
                // Clearing the message text while stringMessageOn stays set leaves GameplayScreen
                // showing its completion state, with a wait value of 5.
                GameplayScreen.stringMessageWait = 5;
                GameplayScreen.stringMessage = null;
                SharedClasses.AudioManagerBase.PlayCue(SoundType.SFX, SoundName.capture_flag);

                GameSettings.Global.SubmitScore(GameplayScreen.CurrentPuzzle);
            }
        }
        /// <summary>
        /// Clears the currently selected cell, not the cell ptIndex occupies, so callers must point
        /// SelectedCordinates at that piece first. The piece is appended to the end of the list.
        /// </summary>
        public void RemoveImage(int ptIndex)
        {
            GameplayScreen.PictureTiles[ptIndex].TryExitGroup();
            tileList.Add(ptIndex);
            GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y] = -1;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            // Nothing scrolls or lays out while the panel is collapsed to its minimum width.
            if (width <= minWidth * toolBarScale) return;
            if (skipAutoScroll == false)
            {
                float deadZone = 0.1f;
                float scrollYK = 1;
                // Momentum decays in proportion to elapsed time and snaps to zero inside the 0.1
                // dead zone. Example: speed 10 with a frame of 0.016 moves the offset by 10, and
                // the speed drops to 9.84.
                if (scrollYSpeed > deadZone || scrollYSpeed < -deadZone)
                {
                    scrollYOffset -= scrollYSpeed * (scrollYK);
                    scrollYSpeed -= scrollYSpeed * elapsedTime;
                }
                else
                {
                    scrollYSpeed = 0;
                }
            }

            // Fits as many columns as the width allows. Example: width 315 with scaled columns 100
            // gives 3.
            tilesPerRow = (int)Math.Max(1, width / (colWidth * toolBarScale));
            int count = tileList.Count;
            // In multiplayer the scroll range is computed for two slots, whatever tileList holds.
            if (GameplayScreen.multiplayer_ID >= 0) count = 2;
            // maxScroll is the screen length minus the height of all rows. Example: 30 tiles at 3
            // per row with 100-pixel rows on a 720 screen give 720-1000 = -280.
            float maxScroll = (toolBarSide == ToolBarSide.Bottom) ?
                -((float)Math.Ceiling((double)count / tilesPerRow) * (rowHeight * toolBarScale)) + GameSettings.Global.screenResolution.X :
                -((float)Math.Ceiling((double)count / tilesPerRow) * (rowHeight * toolBarScale)) + GameSettings.Global.screenResolution.Y;

            // When all rows fit, the list is pinned to the top; otherwise the offset is clamped
            // into [maxScroll, minScroll * toolBarScale].
            if (maxScroll >= 0)
            {
                scrollYOffset = minScroll * toolBarScale;
            }
            else
            {
                if (scrollYOffset > minScroll * toolBarScale)
                    scrollYOffset = minScroll * toolBarScale;
                else if (scrollYOffset < maxScroll)
                    scrollYOffset = maxScroll;
            }
        }

        /// <summary>
        /// An empty or out-of-range cell counts as wrong. A piece counts as placed only if its
        /// rotation is within 0.1 radians of the target and its TilePosition equals the cell.
        /// </summary>
        public bool IsPieceInPosition(int x, int y)
        {
            int tileIndex = GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[x][y];
            if (tileIndex < 0 || tileIndex >= GameplayScreen.PictureTiles.Count) return false;
            float rotationOffset = 0;
            // rotate90 puzzles expect pieces to rest at a quarter turn rather than at 0.
            if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90) rotationOffset = MathHelper.PiOver2;
            if (GameplayScreen.PictureTiles[tileIndex].Rotation > rotationOffset + 0.1f
                || GameplayScreen.PictureTiles[tileIndex].Rotation < rotationOffset - 0.1f
                || GameplayScreen.PictureTiles[tileIndex].TilePosition.X != x
                || GameplayScreen.PictureTiles[tileIndex].TilePosition.Y != y)
            {
                return false;
            }

            return true;
        }

        public bool IsPuzzleComplete()
        {
            // Any piece still in the panel means the puzzle is not finished, before the board is
            // even checked.
            if (tileList.Count > 0) return false;

            for (int x = 0; x < GameSettings.GridSize.X; x++)
            {
                for (int y = 0; y < GameSettings.GridSize.Y; y++)
                {
                    if (IsPieceInPosition(x, y) == false) return false;
                }
            }

            return true;

        }

        public override void Draw(float _transitionPosition)
        {
            base.Draw(_transitionPosition);

            // As the transition position rises, thumbnails fade and shift along the list by the
            // raw transition value.
            float transitionAlpha = 1.0f - _transitionPosition;
            float transitionOffsetY = _transitionPosition;
            if (width <= minWidth * toolBarScale) return;
            Color tintColor = Color.White * transitionAlpha;

            int i = 0;
            if (GameplayScreen.multiplayer_ID >= 0)
            {
                // The turn button is drawn in slot 0 with a null tile. The pieces are drawn only
                // when it is this user's turn.
                DrawPuzzleTile(null, i, transitionAlpha, transitionOffsetY, tintColor);
                i++;
            }
            if (GameplayScreen.multiplayer_ID >= 0)
            {
                if (GameSettings.Global.Turn_CurrentData == null || GameSettings.Global.OnlineUserID != GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID) return;
            }
            foreach (int s in tileList)
            {
                if ((GameplayScreen.multiplayer_ID < 0) || (GameplayScreen.multiplayer_ID >= 0 && GameplayScreen.IsInTurnTileList(s)))
                {
                    // The piece being dragged is not drawn, but its slot is still counted, so the
                    // gap stays where it was and matches HandleInput's slot numbering.
                    if (GameplayScreen.PlacingImageIndex != s)
                    {
                        PuzzleTile pt = GameplayScreen.PictureTiles[s];
                        DrawPuzzleTile(pt, i, transitionAlpha, transitionOffsetY, tintColor);
                    }
                    i++;
                }
            }
        }

        private void DrawPuzzleTile(PuzzleTile pt, int i, float transitionAlpha, float transitionOffsetY, Color tintColor)
        {
            float x, y;
            Vector2 pos = Vector2.Zero;
            if (GetTilePos(i, out x, out y, out pos, transitionOffsetY))
            {
                if (pt != null)
                {
                    // The frame is drawn unless shaped pieces with a tile shape set are in use.
                    if (GameSettings.Global.UseShapedPieces == false || GameplayScreen.CurrentPuzzle == null || GameplayScreen.CurrentPuzzle.SavedPuzzle == null || GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet == 0)
                    {
                        DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, pos, true, btnTexture, 0f, Vector2.One * toolBarScale, new Vector2(0.5f, 0.5f), true, tintColor), DrawLayer, DrawingBlendingType.Normal);
                    }
                    float _scale;
                    // Fits the piece's larger side into 92% of the frame width; shaped pieces add
                    // JigSize.Y twice to each side for the tabs. Example: frame width 100 and a
                    // 200x150 plain tile give 100/200*0.92 = 0.46.
                    if (GameSettings.Global.UseShapedPieces) _scale = (float)btnTexture.Width / (float)Math.Max(GameplayScreen.CurrentPuzzle.TileSize[0] + GameplayScreen.JigSize.Y * 2, GameplayScreen.CurrentPuzzle.TileSize[1] + GameplayScreen.JigSize.Y * 2) * 0.92f;
                    else _scale = (float)btnTexture.Width / (float)Math.Max(GameplayScreen.CurrentPuzzle.TileSize[0], GameplayScreen.CurrentPuzzle.TileSize[1]) * 0.92f;
                    pt.Draw(pos, _scale * toolBarScale, transitionAlpha, DrawLayerTiles, true, 0f);
                }
                else
                {
                    // A null tile is the multiplayer turn button. The wait and play-now images
                    // fade by their alphas and turn grey while pressed.
                    if (GameplayScreen.multiplayer_ID >= 0)
                    {
                        if (GameplayScreen.turn_waitButton_alpha > 0)
                        {
                            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, pos, true, menuitem_wait_srcRec, 0f, Vector2.One * toolBarScale * 0.8f, new Vector2(0.5f, 0.5f), true, turn_playButton_pressed ? new Color(100, 100, 100) * GameplayScreen.turn_waitButton_alpha : tintColor * GameplayScreen.turn_waitButton_alpha), DrawLayer, DrawingBlendingType.Normal);
                        }
                        if (GameplayScreen.turn_playButton_alpha > 0)
                        {
                            // sin(t*6)+1 ranges from 0 to 2, so the play-now image pulses between
                            // 1 and 1.1 times its size.
                            float butSin = (float)Math.Sin(GameSettings.Global.TotalElapsedTime * 6) + 1;
                            float butScale = 1 + (butSin * 0.05f);
                            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, pos, true, menuitem_playnow_srcRec, 0f, Vector2.One * toolBarScale * butScale * 0.8f, new Vector2(0.5f, 0.5f), true, turn_playButton_pressed ? new Color(100, 100, 100) * GameplayScreen.turn_playButton_alpha : tintColor * GameplayScreen.turn_playButton_alpha), DrawLayer, DrawingBlendingType.Normal);
                        }
                        // Clearing the flag after drawing means the button only stays dark while
                        // HandleInput keeps setting the flag each frame.
                        turn_playButton_pressed = false;
                    }
                }
            }
        }

        #endregion
    }
}
