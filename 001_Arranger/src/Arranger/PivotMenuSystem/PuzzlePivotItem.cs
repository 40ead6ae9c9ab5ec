/*
 * Shows one puzzle as a tile two cells wide in a pivot menu. Its front face holds a thumbnail,
 * progress text, shape icons and lock overlays, and its back face holds reset, play and highscore
 * buttons. Selecting or unselecting toggles isSelected and starts a flip: PreRender renders the
 * turning panel into a render target through a 3D BasicEffect, and Draw shows that target until
 * the flip ends, then draws the current face directly. The static PuzzlesPivot.selectedPuzzleIndex
 * and selectedListIndex record the selected tile, and each Draw compares them with this tile's own
 * indices. Clicked hit-tests button centres stored by the previous Draw, and Draw renders nothing
 * until LoadContent has filled the shared atlas rectangles.
 */
using System;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Graphics;
using gkit;

namespace Arranger.PivotMenuSystem
{
    /// <summary>
    /// Implements IDisposable because it owns a render target and an effect that PreRender creates
    /// lazily.
    /// </summary>
    class PuzzlePivotItem : PivotMenuItem, IDisposable
    {
        /// <summary>
        /// The puzzle shown; its SavedPuzzle supplies the progress text, best times and saved-tile
        /// state.
        /// </summary>
        public PuzzleListItem puzzleListItem;
        /// <summary>
        /// When the game runs as a trial, a tile with this flag shows the trial lock instead of its
        /// progress.
        /// </summary>
        public bool NotInTrial = false;
        /// <summary>
        /// A locked tile hides its progress behind a white overlay and a lock icon, unless
        /// UnlockAllPuzzles is on and there is no earn info.
        /// </summary>
        public bool Locked = false;

        private int percentCompleted = 0;
        /// <summary>
        /// Gates both drawing and hit-testing of the reset button.
        /// </summary>
        private bool haseSavedTiles = false;

        /// <summary>
        /// Source rectangles in the MenuMaterial texture atlas, shared by every tile and filled
        /// once by LoadContent.
        /// </summary>
        private static Rectangle puzzleList_LockTexture;
        private static Rectangle puzzleList_BackgroundTexture;
        private static Rectangle blank_Texture;
        private static Rectangle puzzleList_PlayTexture;
        private static Rectangle puzzleList_ResetTexture;
        private static Rectangle puzzleList_HighscoreTexture;
        /// <summary>
        /// One mini icon per tile shape, indexed by shape number.
        /// </summary>
        private static Rectangle[] shape_mini_icoTexture;
        private static Rectangle puzzleList_TrialLockTexture;
        private static Rectangle btn_unlockSrcRec;

        /// <summary>
        /// Set when an unselect is requested mid-flip; Draw runs the unselect once the rotation
        /// finishes.
        /// </summary>
        private bool wantToUnselect = false;

        /// <summary>
        /// Position of the item inside its list and of that list in GameSettings.PuzzleLists,
        /// compared with the static selection in PuzzlesPivot.
        /// </summary>
        private int puzzleListItemIndex = 0;
        private int puzzleListIndex = 0;
        /// <summary>
        /// When present, the tile can be unlocked by an achievement, and Draw shows an unlock
        /// button or a wait message.
        /// </summary>
        public EarnPuzzlesScreen.EarnPuzzleInfo earnedInfo;

        /// <summary>
        /// True when the button face is the resting face; it flips at the start of a rotation, not
        /// at its end.
        /// </summary>
        private bool isSelected = false;
        private BasicEffect effect;
        /// <summary>
        /// Holds the rotating panel while a flip is in progress.
        /// </summary>
        private RenderTarget2D renderTarget;

        /// <summary>
        /// Tint of the box drawn behind the thumbnail, used at 60 percent strength.
        /// </summary>
        private Color tileColor = new Color(4, 100, 167);

        #region Selected Buttons

        /// <summary>
        /// Button centres recorded by Draw; each pressed flag darkens its button for one Draw and
        /// is then cleared.
        /// </summary>
        private Vector2 playBtnPos;
        private bool playBtnPressed = false;

        private Vector2 resetBtnPos;
        private bool resetBtnPressed = false;

        private Vector2 highscoreBtnPos;
        private bool highscoreBtnPressed = false;

        #endregion

        /// <summary>
        /// Builds a tile without earn info, so this constructor never marks it Locked.
        /// </summary>
        public PuzzlePivotItem(PuzzleListItem _pli, PuzzlesPivot _motherPivot)
            : this(_pli, _motherPivot, null)
        { }
        /// <summary>
        /// Passes no texture or source rectangle to the base; all artwork comes from the static
        /// atlas rectangles.
        /// </summary>
        public PuzzlePivotItem(PuzzleListItem _pli, PuzzlesPivot _motherPivot, EarnPuzzlesScreen.EarnPuzzleInfo _earnedInfo)
            : base(null, _motherPivot, null, Rectangle.Empty)
        {
            puzzleListItem = _pli;
            percentCompleted = (int)_pli.SavedPuzzle.PercentComplete(_pli);
            haseSavedTiles = _pli.SavedPuzzle.HasSavedTiles(_pli);

            // The first list that contains the item wins. If no list contains it, both indices
            // stay 0, which matches item 0 of list 0.
            for (int i = 0; i < GameSettings.PuzzleLists.Length; ++i)
            {
                if(GameSettings.PuzzleLists[i] != null && GameSettings.PuzzleLists[i].PuzzleItems.Contains(puzzleListItem))
                {
                    puzzleListItemIndex = GameSettings.PuzzleLists[i].PuzzleItems.IndexOf(puzzleListItem);
                    puzzleListIndex = i;
                    break;
                }
            }

            // Restores the selection when the menu is rebuilt while this item is recorded as
            // selected. No flip starts, so it appears already turned.
            if (PuzzlesPivot.selectedPuzzleIndex == puzzleListItemIndex && PuzzlesPivot.selectedListIndex == puzzleListIndex)
            {
                isSelected = true;
            }

            // Locked is set only when earn info is given and its achievement is missing.
            if(_earnedInfo != null)
            {
                earnedInfo = _earnedInfo;
                if(!ScreenManager.AchievementManager.HasAchievement(earnedInfo.achievement))
                {
                    Locked = true;
                }
            }

            ResolutionChanged();
        }

        /// <summary>
        /// Runs once for all tiles: a zero-width lock rectangle marks content as not loaded, so
        /// later calls do nothing and Draw returns early until this has run.
        /// </summary>
        public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            if (puzzleList_LockTexture.Width == 0)
            {
                puzzleList_LockTexture = GameSettings.Global.MenuMaterial.GetTileByName("Locked").SourceRectangle;
                if (GameSettings.Global.IsTrial)
                {
                    // Looked up only in trial mode; otherwise it stays Rectangle.Empty, and Draw
                    // uses it only when IsTrial is set.
                    puzzleList_TrialLockTexture = GameSettings.Global.MenuMaterial.GetTileByName("Locked_trial").SourceRectangle;
                }
                puzzleList_BackgroundTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
                blank_Texture = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

                puzzleList_PlayTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_playnow").SourceRectangle;
                puzzleList_ResetTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_resetmain").SourceRectangle;
                puzzleList_HighscoreTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_highscoremain").SourceRectangle;

                // Names follow shape_<i>_mini_ico, so shape 0 reads shape_0_mini_ico, shape 1
                // reads shape_1_mini_ico, and so on up to TileShapesEnum.length - 1.
                shape_mini_icoTexture = new Rectangle[(int)GameSettings.TileShapesEnum.length];
                for (int i = 0; i < (int)GameSettings.TileShapesEnum.length; ++i)
                {
                    shape_mini_icoTexture[i] = GameSettings.Global.MenuMaterial.GetTileByName("shape_" + i + "_mini_ico").SourceRectangle;
                }
                // A failed lookup is swallowed, leaving btn_unlockSrcRec as Rectangle.Empty while
                // the rest of the content stays loaded.
                try
                {
                    btn_unlockSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("btn_unlock").SourceRectangle;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// After release the fields are nulled, so a later PreRender would create fresh resources
        /// instead of touching disposed ones.
        /// </summary>
        public override void Dispose()
        {
            if (renderTarget != null && !renderTarget.IsDisposed)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
            if (effect != null && !effect.IsDisposed)
            {
                effect.Dispose();
                effect = null;
            }

            base.Dispose();
        }

        public override void ResolutionChanged()
        {
            // Size in grid cells: two columns by one row. Draw multiplies these by MenuItemSize
            // plus MenuItemSpacing when sizing the box behind the thumbnail.
            Width = 2;
            Height = 1;
        }

        public override void HandleInput(InputState _input, bool _selected)
        {
            base.HandleInput(_input, _selected);

            // Here Clicked runs only while NewClick is false, so it can only mark a held button as
            // pressed and its result is ignored. Selection and the 0, 1 and 2 results need a call
            // made while NewClick is true.
            if (isPressed && !_input.NewClick)
            {
                Clicked();
            }
        }

        /// <summary>
        /// Returns 0 for reset, 1 for play, 2 for highscore and -1 otherwise. A new click over a
        /// button of a selected tile returns that button's code, while a held pointer only sets its
        /// pressed flag. A new click on an unselected tile selects it and starts a flip.
        /// </summary>
        public int Clicked()
        {
            // Input is ignored during a flip, so a tile cannot be reversed halfway.
            if (isRotating) { return -1; }

            if (isSelected)
            {                
                // While a deferred unselect is pending, button hits are ignored.
                if (!wantToUnselect)
                {
                    // A new click uses the recorded click position; a held pointer uses the
                    // current mouse position.
                    Vector2 mousePos = ArrangerGame.screenManager.Input.NewClick ? ArrangerGame.screenManager.Input.ClickPosition : ArrangerGame.screenManager.Input.GetMousePosition();
                    // Each hit box is centred on the position stored by the last Draw and sized as
                    // texture times MenuScale. For example, a 100x50 texture at MenuScale 1.5
                    // gives a 150x75 box whose top-left is the centre minus (75, 37.5). Reset is
                    // tested only with saved tiles, and the tests run reset, play, highscore, with
                    // the first hit winning.
                    if (haseSavedTiles && SharedClasses.InputHelper.ClickedOnObject(mousePos,
                        new Vector2(resetBtnPos.X - puzzleList_ResetTexture.Width * GameSettings.Global.MenuScale * 0.5f,
                                    resetBtnPos.Y - puzzleList_ResetTexture.Height * GameSettings.Global.MenuScale * 0.5f),
                        (int)(puzzleList_ResetTexture.Width * GameSettings.Global.MenuScale),
                        (int)(puzzleList_ResetTexture.Height * GameSettings.Global.MenuScale)))
                    {
                        if (ArrangerGame.screenManager.Input.NewClick)
                            return 0;
                        resetBtnPressed = true;
                    }
                    else if (SharedClasses.InputHelper.ClickedOnObject(mousePos,
                        new Vector2(playBtnPos.X - puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale * 0.5f,
                                    playBtnPos.Y - puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale * 0.5f),
                        (int)(puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale),
                        (int)(puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale)))
                    {
                        if (ArrangerGame.screenManager.Input.NewClick)
                            return 1;
                        playBtnPressed = true;
                    }
                    else if (SharedClasses.InputHelper.ClickedOnObject(mousePos,
                        new Vector2(highscoreBtnPos.X - puzzleList_HighscoreTexture.Width * GameSettings.Global.MenuScale * 0.5f,
                                    highscoreBtnPos.Y - puzzleList_HighscoreTexture.Height * GameSettings.Global.MenuScale * 0.5f),
                        (int)(puzzleList_HighscoreTexture.Width * GameSettings.Global.MenuScale),
                        (int)(puzzleList_HighscoreTexture.Height * GameSettings.Global.MenuScale)))
                    {
                        if (ArrangerGame.screenManager.Input.NewClick)
                            return 2;
                        highscoreBtnPressed = true;
                    }
                }
            }
            else if (ArrangerGame.screenManager.Input.NewClick)
            {
                // Claims the global selection. Any other selected tile sees the mismatch in its
                // next Draw and flips back.
                PuzzlesPivot.selectedPuzzleIndex = puzzleListItemIndex;
                PuzzlesPivot.selectedListIndex = puzzleListIndex;
                isSelected = !isSelected;
                isRotating = true;
            }
            return -1;
        }

        /// <summary>
        /// Mid-flip it cannot reverse the rotation: a selected tile records wantToUnselect so Draw
        /// calls this again when the flip ends, and an unselected tile just returns.
        /// </summary>
        public void UnSelect()
        {
            if (isRotating)
            {
                if (isSelected)
                {
                    wantToUnselect = true;
                }
                return;
            }

            if (isSelected)
            {
                // Clears the global selection only if it still names this tile, so a newer
                // selection of another tile survives.
                if (PuzzlesPivot.selectedPuzzleIndex == puzzleListItemIndex && PuzzlesPivot.selectedListIndex == puzzleListIndex)
                {
                    PuzzlesPivot.selectedPuzzleIndex = -1;
                    PuzzlesPivot.selectedListIndex = -1;
                }
                isSelected = !isSelected;
                isRotating = true;
            }
        }

        /// <summary>
        /// Dropping the target makes the next PreRender create a new one on the reset device; the
        /// effect is kept.
        /// </summary>
        public void GraphicsDevice_DeviceReset()
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
        }

        /// <summary>
        /// rotationTime runs from 0 to Pi over one flip.
        /// </summary>
        private bool isRotating = false;
        private float rotationTime = 0f;

        /// <summary>
        /// Renders the turning panel into renderTarget only while rotating. It must run before Draw
        /// each frame, since Draw shows this texture during the flip.
        /// </summary>
        public override void PreRender(SpriteBatch _spriteBatch, float _elapsedTime, bool _selected)
        {
            if (!isRotating) { return; }

            // Advances at 6 radians per second, so a flip takes Pi/6, about 0.52 s or 31 frames at
            // 60 fps. The clamp lands the last step exactly on Pi so the equality test below
            // fires.
            rotationTime = Math.Min(rotationTime + _elapsedTime * 6f, MathHelper.Pi);
            // The final frame is still rendered, with rotationTime back at 0 so the panel lies
            // flat. Draw in the same frame sees isRotating false and draws the face itself.
            if (rotationTime == MathHelper.Pi)
            {
                rotationTime = 0f;
                isRotating = false;
            }

            if (renderTarget == null)
            {
                // Sized from the background tile plus 20 pixels of width.
                renderTarget = new RenderTarget2D(_spriteBatch.GraphicsDevice, puzzleList_BackgroundTexture.Width + 20, puzzleList_BackgroundTexture.Height);
            }

            if (effect == null)
            {
                effect = new BasicEffect(_spriteBatch.GraphicsDevice);
                effect.TextureEnabled = true;
                effect.VertexColorEnabled = true;
            }

            _spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
            Viewport viewport = _spriteBatch.GraphicsDevice.Viewport;

            // The camera sits 1000 units back and 50 up, looking along -Z. The narrow Pi/20 field
            // of view, 9 degrees, keeps the perspective mild.
            Vector3 eyePosition = new Vector3(0, 50, 1000);
            Vector3 lookAt = new Vector3(0, 0, -1);
            Matrix viewMatrix = Matrix.CreateLookAt(eyePosition,
                                                    eyePosition + lookAt,
                                                    Vector3.Up);
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                                        (float)Math.PI / 20,
                                        viewport.AspectRatio,
                                        1.0f, 10000.0f);
            // X centres the panel horizontally with a 20-pixel shift, and Y is the background
            // height, halved below for the pivot.
            Vector3 panelPosition = new Vector3(-puzzleList_BackgroundTexture.Width * 0.5f + 20, puzzleList_BackgroundTexture.Height, 1);

            // In the first half the angle goes from 0 to 90 degrees. In the second half it maps to
            // t minus Pi, going from -90 degrees back to 0, so the new face rises unmirrored. For
            // example, t = 2.0 gives rot ≈ -1.14.
            float rot = MathHelper.WrapAngle(rotationTime > MathHelper.PiOver2 ? -MathHelper.Pi + rotationTime : rotationTime);
            // The -1 Y scale turns SpriteBatch's y-down pixels into the effect's y-up space.
            // Shifting by half the height centres the panel on the X axis so it pivots about its
            // horizontal midline, and the last translation places it in front of the camera.
            effect.World = Matrix.CreateScale(1.0f, -1f, 1.0f) * Matrix.CreateTranslation(new Vector3(0, panelPosition.Y * 0.5f, 0)) * Matrix.CreateRotationX(rot) * Matrix.CreateTranslation(new Vector3(panelPosition.X, panelPosition.Y * 0.5f, panelPosition.Z));
            effect.Projection = projectionMatrix;
            effect.View = viewMatrix;

            // A transparent clear keeps the area outside the tilted panel see-through when Draw
            // composites the target.
            _spriteBatch.GraphicsDevice.Clear(Color.Transparent);
            // Passing the effect makes SpriteBatch use its World, View and Projection instead of
            // the default flat screen projection.
            _spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, effect);

            float lockAndFade = 1f;
            Vector2 position = Vector2.Zero;
            Color col = Color.White;
            float scale = 1f;
            // Centres the thumbnail in the left half of the background. For example, a 400x100
            // background and a 120x80 thumbnail at scale 1 give margins of (40, 10).
            Point pieceMargin = new Point((int)((puzzleList_BackgroundTexture.Width * 0.5f - puzzleListItem.ThumbTexture.Width) * 0.5f * scale), (int)((puzzleList_BackgroundTexture.Height - puzzleListItem.ThumbTexture.Height) * 0.5f * scale));
            // The tinted box behind the thumbnail, in the render target's own coordinates,
            // starting at the margin.
            Rectangle rec = new Rectangle((int)(position.X + pieceMargin.X), (int)(position.Y + pieceMargin.Y), Width * (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * scale) - pieceMargin.X * 2, Height * (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * scale) - (pieceMargin.Y * 2 + 2));

            position.X = (puzzleList_BackgroundTexture.Width * 0.5f) * scale;
            position.Y = (puzzleList_BackgroundTexture.Height * 0.5f) * scale;

            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position, puzzleList_BackgroundTexture, col, 0f, new Vector2(puzzleList_BackgroundTexture.Width * 0.5f, puzzleList_BackgroundTexture.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
            // When selecting, the buttons appear only in the second half. When unselecting, they
            // show in the first half and the front face takes over after 90 degrees.
            if ((!isSelected && rotationTime <= MathHelper.PiOver2 && isRotating) ||
                (isSelected && (rotationTime > MathHelper.PiOver2 || !isRotating)))
            {
                // Buttons sit at -0.35, 0 and +0.35 background widths from the centre, the same
                // layout Draw uses for hit-testing.
                position.X = position.X + puzzleList_BackgroundTexture.Width * -0.35f * scale;
                if (haseSavedTiles)
                    _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position, puzzleList_ResetTexture, col, 0f, new Vector2(puzzleList_ResetTexture.Width * 0.5f, puzzleList_ResetTexture.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
                position.X = position.X + puzzleList_BackgroundTexture.Width * 0.35f * scale;
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position, puzzleList_PlayTexture, col, 0f, new Vector2(puzzleList_PlayTexture.Width * 0.5f, puzzleList_PlayTexture.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
                position.X = position.X + puzzleList_BackgroundTexture.Width * 0.35f * scale;
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position, puzzleList_HighscoreTexture, col, 0f, new Vector2(puzzleList_HighscoreTexture.Width * 0.5f, puzzleList_HighscoreTexture.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
            }
            else
            {
                // The thumbnail sits a quarter width left of centre, and the text sits 0.2 widths
                // right of centre after the 0.45 step.
                position.X = position.X + puzzleList_BackgroundTexture.Width * -0.25f * scale;
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, rec, blank_Texture, tileColor * 0.6f);
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position, puzzleListItem.ThumbTexture, col, 0f, new Vector2(puzzleListItem.ThumbTexture.Width * 0.5f, puzzleListItem.ThumbTexture.Height * 0.5f), scale, SpriteEffects.None, 0.0f);
                position.X = position.X + puzzleList_BackgroundTexture.Width * 0.45f * scale;
                // With a recorded best time the tile shows ElapsedTime; otherwise it shows the
                // Completed string.
                if(puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                {
                    String completed_string = puzzleListItem.SavedPuzzle.ElapsedTime;
                    _spriteBatch.DrawString(ArrangerGame.screenManager.Font, completed_string, position, col, 0f, (ArrangerGame.screenManager.Font.MeasureString(completed_string) * 0.5f), new Vector2(0.7f * scale), SpriteEffects.None, 0.0f);
                }
                else
                {
                    String completed_string = puzzleListItem.SavedPuzzle.Completed;
                    _spriteBatch.DrawString(ArrangerGame.screenManager.Font, completed_string, position, col, 0f, (ArrangerGame.screenManager.Font.MeasureString(completed_string) * 0.5f), new Vector2(0.7f * scale), SpriteEffects.None, 0.0f);
                }
                // Shape icons appear only with shaped pieces and a best time; in this pass each
                // shape without its own best time is dimmed.
                if (GameSettings.Global.UseShapedPieces && puzzleListItem.SavedPuzzle != null && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                {
                    for (int i = 0; i < shape_mini_icoTexture.Length; ++i)
                    {
                        Color subCol = col;
                        if (puzzleListItem.SavedPuzzle == null || puzzleListItem.SavedPuzzle.Shape_BestTimePlayed[i] <= 0)
                        {
                            subCol = Color.Black * 0.2f * lockAndFade;
                        }
                        // The icon row starts 0.23 background widths left of the text position and
                        // steps 1.2 icon widths per shape. With the origin at each icon's bottom,
                        // the bottoms line up 18 pixels above the background's lower edge.
                        _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position + new Vector2((-puzzleList_BackgroundTexture.Width * 0.23f + shape_mini_icoTexture[i].Width * 1.2f * i) * scale, ((float)puzzleList_BackgroundTexture.Height * 0.5f - 18) * scale), shape_mini_icoTexture[i], subCol, 0f, new Vector2(0, shape_mini_icoTexture[i].Height * 1f), scale, SpriteEffects.None, 0.0f);
                    }
                }
            }            

            _spriteBatch.End();
            // Restores the back buffer so later drawing in the frame does not land in this target.
            _spriteBatch.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Reconciles selection, applies the wave-scale animation, then draws either the flip
        /// texture, the button face or the front face, and records button positions for Clicked.
        /// </summary>
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            if (puzzleList_LockTexture.Width == 0)
            {
                //problems when earning puzzles and regaining focus
                return;
            }

            //unselect, if quick menu was in front
            if (!isRotating)
            {
                // Selection is reconciled only between flips. A deferred unselect runs first, then
                // a selected tile whose recorded selection moved elsewhere flips back, and an
                // unselected tile still named by the globals clears them to -1.
                if (wantToUnselect)
                {
                    wantToUnselect = false;
                    UnSelect();
                }
                else
                {
                    if (isSelected && (PuzzlesPivot.selectedPuzzleIndex != puzzleListItemIndex || PuzzlesPivot.selectedListIndex != puzzleListIndex))
                    {
                        UnSelect();
                    }
                    else
                    {
                        if (!isSelected && PuzzlesPivot.selectedPuzzleIndex == puzzleListItemIndex && PuzzlesPivot.selectedListIndex == puzzleListIndex)
                        {
                            PuzzlesPivot.selectedPuzzleIndex = -1;
                            PuzzlesPivot.selectedListIndex = -1;
                        }
                    }
                }
            }

            lastDrawPosition = _position;
            Color col = Color.White * _alpha;
            Color _secondCol = col;

            // isPressed is consumed on every Draw, and the darker background shows only on a front
            // face at rest.
            if (isPressed)
            {
                isPressed = false;
                if (!isSelected && !isRotating)
                {
                    _secondCol = Color.Black * _alpha;
                }
            }



            float scale = GameSettings.Global.MenuScale;

            PuzzlesPivot puzzlesPivot = (PuzzlesPivot)motherPivot;
            // Plays a wave across the tiles: each grows and shrinks in turn while the pivot's
            // inactiveTileAnimationTime is positive.
            if (puzzlesPivot.inactiveTileAnimationTime > 0f)
            {
                // In horizontal layout the wave runs per column. For example, 10 items with
                // MaxRows 3 give (10+2)/3 = 4 columns, and item 7 is in column 2.
                int itemCount = puzzlesPivot.ScrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical ? puzzlesPivot.MenuItems.Count : (puzzlesPivot.MenuItems.Count + 2) / puzzlesPivot.MaxRows;
                int itemIndex = puzzlesPivot.ScrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical ? puzzleListItemIndex : puzzleListItemIndex / puzzlesPivot.MaxRows;
                //add 1 for initial delay and minus 1 for last item
                float itemAnimationTime = 1f / (itemCount + 1);
                // Each tile gets a window of two slots starting at its own slot and rises then
                // falls within it. With 4 items the slot is 0.2; for item 1 at time 0.3 animTime
                // is 0.1, and at 0.55 it folds back to 0.05.
                float animTime = MathHelper.Clamp((puzzlesPivot.inactiveTileAnimationTime) - itemAnimationTime * (itemIndex), 0f, itemAnimationTime * 2);
                if (animTime > itemAnimationTime)
                {
                    animTime = itemAnimationTime - (animTime - itemAnimationTime);
                }
                if (animTime > 0)
                {
                    // Peak growth is 4 percent per item count per slot. For example, animTime 0.1
                    // with 4 items gives 1.016 times MenuScale.
                    scale = (1f + (animTime) * 0.04f * (itemCount)) * GameSettings.Global.MenuScale;
                    // Shifts left and up by half the extra size so the tile grows about its
                    // centre. For example, width 400, MenuScale 1 and scale 1.016 shift by -3.2,
                    // and the later +203.2 still lands the centre at +200.
                    _position.X += puzzleList_BackgroundTexture.Width - puzzleList_BackgroundTexture.Width * (1 + (scale - GameSettings.Global.MenuScale) * 0.5f);
                    _position.Y += puzzleList_BackgroundTexture.Height - puzzleList_BackgroundTexture.Height * (1 + (scale - GameSettings.Global.MenuScale) * 0.5f);
                }
            }
            // Same margin rule as in PreRender, but using the animated scale and screen position.
            Point pieceMargin = new Point((int)((puzzleList_BackgroundTexture.Width * 0.5f - puzzleListItem.ThumbTexture.Width) * 0.5f * scale), (int)((puzzleList_BackgroundTexture.Height - puzzleListItem.ThumbTexture.Height) * 0.5f * scale));
            Rectangle rec = new Rectangle((int)(_position.X + pieceMargin.X), (int)(_position.Y + pieceMargin.Y), Width * (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * scale) - pieceMargin.X * 2, Height * (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * scale) - (pieceMargin.Y * 2 + 1));



            _position.X += puzzleList_BackgroundTexture.Width * 0.5f * scale;
            _position.Y += puzzleList_BackgroundTexture.Height * 0.5f * scale;

            // During a flip with a usable target, the target is shown and Draw stops. A missing or
            // lost target falls through to drawing a static face.
            if (isRotating && renderTarget != null && !renderTarget.IsContentLost && !renderTarget.IsDisposed)
            {
                DrawingManager.DrawOnHudLayer(
                    new DrawRequest(renderTarget, _position, true, null, 0, new Vector2(scale), new Vector2(0.5f), true, col),
                    1, DrawingBlendingType.AlphaBlend);

                return;
            }

            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleList_BackgroundTexture, 0, new Vector2(scale), new Vector2(0.5f), true, _secondCol),
                1, DrawingBlendingType.AlphaBlend);

            // Rotating while unselected reaches this only when the flip texture was unusable, and
            // then shows the button face being left.
            if ((isSelected && !isRotating) ||
                (!isSelected && isRotating))
            {
                Color col1 = resetBtnPressed ? Color.Black * _alpha : col;
                Color col2 = playBtnPressed ? Color.Black * _alpha : col;
                Color col3 = highscoreBtnPressed ? Color.Black * _alpha : col;
                // The flags are cleared each Draw, so a button stays dark only while Clicked keeps
                // setting its flag.
                resetBtnPressed = playBtnPressed = highscoreBtnPressed = false;

                _position.X += puzzleList_BackgroundTexture.Width * -0.35f * scale;
                // Stored positions are unscaled centres that Clicked uses on the next input pass.
                resetBtnPos = _position;
                if (haseSavedTiles)
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position, puzzleList_ResetTexture, col1, 0, new Vector2(puzzleList_ResetTexture.Width * 0.5f, puzzleList_ResetTexture.Height * 0.5f), scale);
                _position.X += puzzleList_BackgroundTexture.Width * 0.35f * scale;
                playBtnPos = _position;
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position, puzzleList_PlayTexture, col2, 0, new Vector2(puzzleList_PlayTexture.Width * 0.5f, puzzleList_PlayTexture.Height * 0.5f), scale);
                _position.X += puzzleList_BackgroundTexture.Width * 0.35f * scale;
                highscoreBtnPos = _position;
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position, puzzleList_HighscoreTexture, col3, 0, new Vector2(puzzleList_HighscoreTexture.Width * 0.5f, puzzleList_HighscoreTexture.Height * 0.5f), scale);
            }
            else
            {
                _position.X += puzzleList_BackgroundTexture.Width * -0.25f * scale;
                DrawingManager.DrawFilledRectangle(1, rec, tileColor * 0.6f * _alpha, true);
                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleListItem.ThumbTexture, 0, new Vector2(scale), new Vector2(0.5f), true, col),
                    1, DrawingBlendingType.AlphaBlend);
                // The trial lock replaces the progress text, lock overlay and shape icons.
                if(GameSettings.Global.IsTrial && NotInTrial)
                {
                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleList_TrialLockTexture, 0, new Vector2(scale), new Vector2(0.5f), true, col),
                    1, DrawingBlendingType.AlphaBlend);
                }
                else
                {
                    _position.X += puzzleList_BackgroundTexture.Width * 0.45f * scale;

                    if (Locked)
                    {
                        // With UnlockAllPuzzles on, a locked tile without earn info is shown like
                        // an unlocked one.
                        if (!GameSettings.Global.UnlockAllPuzzles || earnedInfo != null)
                        {
                            DrawingManager.DrawFilledRectangle(1, rec, Color.White * 0.7f * _alpha, true);
                            if (earnedInfo != null)
                            {
                                // Steps back 0.45 widths so the lock sits over the thumbnail,
                                // while the message or unlock button goes at the text position.
                                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X - puzzleList_BackgroundTexture.Width * 0.45f * scale, _position.Y), true, puzzleList_LockTexture, 0, new Vector2(scale), new Vector2(0.5f), true, col),
                                    1, DrawingBlendingType.AlphaBlend);

                                // While the earn screen reports it is busy, a wait message
                                // replaces the unlock button.
                                if (EarnPuzzlesScreen.pleaseWait)
                                {
                                    String percentString = "Please wait..";
                                    DrawingManager.DrawOnHudLayer(new DrawRequest(ArrangerGame.screenManager.Font, percentString, _position,
                                                ArrangerGame.screenManager.Font.MeasureString(percentString) * 0.5f,
                                                false, true, 0f, new Vector2(0.7f * scale), col),
                                                1, DrawingBlendingType.AlphaBlend);
                                }
                                else
                                {
                                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, btn_unlockSrcRec, 0, new Vector2(scale), new Vector2(0.5f), true, col),
                                        1, DrawingBlendingType.AlphaBlend);

                                    String percentString = "UNLOCK";
                                    DrawingManager.DrawOnHudLayer(new DrawRequest(ArrangerGame.screenManager.Font, percentString, _position,
                                                ArrangerGame.screenManager.Font.MeasureString(percentString) * 0.5f,
                                                false, true, 0f, new Vector2(0.7f * scale), col),
                                                1, DrawingBlendingType.AlphaBlend);
                                }
                            }
                            else
                            {
                                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true,
                                        puzzleList_LockTexture, 0, new Vector2(scale), new Vector2(0.5f), true, col), 1, DrawingBlendingType.AlphaBlend);
                            }
                            // Locked tiles end here, skipping progress text and shape icons.
                            return;
                        }
                    }
                    // With a recorded best time the tile shows ElapsedTime; otherwise it shows
                    // Completed.
                    if (puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                    {
                        String completed_string = puzzleListItem.SavedPuzzle.ElapsedTime;
                        DrawingManager.DrawOnHudLayer(new DrawRequest(ArrangerGame.screenManager.Font, completed_string, _position,
                                            ArrangerGame.screenManager.Font.MeasureString(completed_string) * 0.5f,
                                            false, true, 0f, new Vector2(0.7f * scale), col),
                                            1, DrawingBlendingType.AlphaBlend);
                    }
                    else
                    {
                        String completed_string = puzzleListItem.SavedPuzzle.Completed;
                        DrawingManager.DrawOnHudLayer(new DrawRequest(ArrangerGame.screenManager.Font, completed_string, _position,
                                            ArrangerGame.screenManager.Font.MeasureString(completed_string) * 0.5f,
                                            false, true, 0f, new Vector2(0.7f * scale), col),
                                            1, DrawingBlendingType.AlphaBlend);
                    }
                    if (GameSettings.Global.UseShapedPieces && puzzleListItem.SavedPuzzle != null && puzzleListItem.SavedPuzzle.BestTimePlayed > 0)
                    {
                        for (int i = 0; i < shape_mini_icoTexture.Length; ++i)
                        {
                            Color subCol = col;
                            // Icon 0 is never dimmed here, because this block requires an overall
                            // best time. Other icons dim when their shape has no best time.
                            if (puzzleListItem.SavedPuzzle == null || (puzzleListItem.SavedPuzzle.Shape_BestTimePlayed[i] <= 0 && (i > 0 || puzzleListItem.SavedPuzzle.BestTimePlayed <= 0)))
                            {
                                subCol = Color.Black * 0.2f * _alpha;
                            }

                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2((-puzzleList_BackgroundTexture.Width * 0.23f + shape_mini_icoTexture[i].Width * 1.2f * i) * scale,
                                            ((float)puzzleList_BackgroundTexture.Height * 0.5f - 18) * scale), true,
                                                    shape_mini_icoTexture[i], 0f, new Vector2(scale), new Vector2(0, 1),
                                                    true, subCol), 1, DrawingBlendingType.AlphaBlend);
                        }
                    }
                }
            }
        }
    }
}
