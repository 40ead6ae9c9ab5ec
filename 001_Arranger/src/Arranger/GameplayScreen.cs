/*
 * Runs one session of a tile-arranging picture puzzle as a screen. The picture is cut into a grid
 * of tiles, the player drags tiles between a tool panel and grid cells, taps a selected tile to
 * rotate it, and pans or pinches the camera. The constructor resets the many static fields that
 * panels, tiles and dialogs read and write. LoadContent then loads textures, fits the camera and
 * builds tiles and panels, after which HandleInput, Update and Draw work each frame against the
 * grid of tile indices in CurrentPuzzle.SavedPuzzle.Tiles. A non-negative multiplayer_ID switches
 * to a turn-based mode: only the player whose turn it is may move the few pieces in
 * turn_puzzlePieceIndex, the play button scores and sends them, and Update polls the service for
 * the other player's move.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.Helpers.Ads;
using SharedClasses.PivotMenuSystem;
using SharedClasses.Serialization;
using Microsoft.Xna.Framework.Input;
using System.Threading;
using System.Xml.Serialization;
using Android.Net;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Android.Provider;
using Microsoft.Xna.Framework.Content;
using Android.Views.InputMethods;
using Microsoft.Xna.Framework.GamerServices;

namespace Arranger
{
    /// <summary>
    /// Screen for one puzzle session. Much of its state is static, so panels and other screens can
    /// read and set it without a reference to this instance, and each new instance resets that
    /// state in its constructor.
    /// </summary>
    class GameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Index of the chosen tool-panel button; -1 means none, and the constructor puts it back
        /// to -1 for every new session.
        /// </summary>
        public static int SelectedToolButtonIndex = -1;

        /// <summary>
        /// True while a tile is being dragged. PlacingImageIndex then holds the tile's index into
        /// PictureTiles, and both are cleared together when the drag ends on release in
        /// HandleInput.
        /// </summary>
        public static bool IsPlacingImage = false;
        /// <summary>
        /// Set when the drag's target cell differs from SelectedCordinates, so that a tap which
        /// lifts a tile without moving it to another cell can still count as a rotate tap.
        /// </summary>
        public static bool PlacingImageMovedATile = false;
        /// <summary>
        /// Checked on release before the tile panel is asked to add the dragged tile; every place
        /// in this screen that starts or updates a drag sets it to true.
        /// </summary>
        public static bool PlacingImageDragedEnough = false;
        /// <summary>
        /// Index into PictureTiles of the dragged tile, or -1 when nothing is being dragged.
        /// </summary>
        public static int PlacingImageIndex = -1;
        /// <summary>
        /// Grid cell (column, row) under the last tap or drag. It is (-1,-1) when the touch mapped
        /// to a negative world position, so every use checks it against 0 and GridSize before
        /// indexing the saved grid.
        /// </summary>
        public static Point SelectedCordinates;
        /// <summary>
        /// Turn-based game id; -1 means a single-player session, and every "&gt;= 0" test in this
        /// screen selects the turn-based path.
        /// </summary>
        public static int multiplayer_ID = -1;
        /// <summary>
        /// Seconds until the next poll of the turn service; counted down in Update and set back to
        /// 30 after each poll and after a turn is sent.
        /// </summary>
        private float multiplayer_getOnlineInfoTime = 0f;
        private const float multiplayer_getOnlineInfoTimeMax = 30f;
        /// <summary>
        /// Nothing in this screen sets it to true; when Update sees it while the screen has focus,
        /// it rebuilds tiles and panel from CurrentPuzzle, clears GetGameFailed and clears itself.
        /// </summary>
        public static bool RefreshToolPanel = false;
        /// <summary>
        /// In a turn-based session Update reloads shape content for the current ShapeTileSet when
        /// this is set and then clears it; Draw skips frames while it is set.
        /// </summary>
        public static bool ReloadWithCurrentShapeTileSet = false;
        /// <summary>
        /// When Update sees it true in a turn-based session with no pending refresh, the screen
        /// exits at once and the flag is cleared.
        /// </summary>
        public static bool GetGameFailed = false;
        /// <summary>
        /// Tile indices the current player must place this turn. It is null in single-player, so
        /// IsInTurnTileList may only run after a multiplayer_ID check, as each call here does
        /// through short-circuit evaluation.
        /// </summary>
        public static List<int> turn_puzzlePieceIndex = null;
        /// <summary>
        /// Set when the turn play button is pressed; HandleInput acts on it once per press and
        /// clears it.
        /// </summary>
        public static bool turn_playBtnClicked = false;
        /// <summary>
        /// Cells, tile indices and rotations of pieces that failed the turn check. The three lists
        /// stay index-aligned so Draw can redraw each rejected tile where it lay; they exist only
        /// in turn-based sessions.
        /// </summary>
        private List<Point> incorrectPieceCordinates = null;
        /// <summary>
        /// Seconds left in the rejected-piece animation: set to 2 when a piece fails, counted down
        /// in Update, and read by Draw for the shrink and red pulse.
        /// </summary>
        private float incorrectPieceAnimTime = 0f;
        private const float incorrectPieceAnimTimeMax = 2f;
        private List<int> incorrectPieceIndex = null;
        private List<float> incorrectPieceRotation = null;
        /// <summary>
        /// Fade values from 0 to 1 for the turn play and wait buttons, driven in Update.
        /// HandleInput only accepts a turn press once one of them is exactly 1.
        /// </summary>
        public static float turn_playButton_alpha = 0f;
        public static float turn_waitButton_alpha = 0f;
        /// <summary>
        /// Source rectangles in the menu texture for the turn-result overlay; they are looked up
        /// only for turn-based sessions in LoadContent.
        /// </summary>
        Rectangle cloud_greenman_srcRec;
        Rectangle cloud_redman_srcRec;
        Rectangle cloud_scoreplate_srcRec;
        Rectangle effect_beam_srcRec;
        Rectangle menuitem_battlesword_srcRec;
        Rectangle ico_crown_srcRec;
        /// <summary>
        /// Progress of the turn overlay animation, counting from 1 down to 0; Draw uses it to move
        /// the highlight between the two players.
        /// </summary>
        private float nextPlayerUpAnimTime = 0f;
        private bool isNextPlayerUpAnim = false;
        /// <summary>
        /// This player's score before the last sent turn; compared with the current score to decide
        /// whether the score-gain animation plays.
        /// </summary>
        private int turn_lastScore = 0;

        /// <summary>
        /// Fade of the grid lines that appear while a tile is dragged.
        /// </summary>
        float gridAlpha = 0.0f;

        /// <summary>
        /// Set after any pan or pinch so that Update clamps the camera to the playfield once and
        /// then clears it.
        /// </summary>
        bool fixCameraPosition = false;

        /// <summary>
        /// Which area owns the current press. Both are cleared whenever the mouse or touch is up,
        /// so a press that starts on the panel never acts on the field and the reverse.
        /// </summary>
        bool isTouchingPlayField = false;
        bool isTouchingMenu = false;

        /// <summary>
        /// minZoom bounds gamepad zoom-out on the completed puzzle, and the Xtra pair bounds pinch
        /// zoom; each is multiplied by DPIScale where it is used.
        /// </summary>
        const float minZoom = 0.2f;
        const float maxZoom = 1f;

        const float minXtraZoom = 0.18f;
        const float maxXtraZoom = 1.1f;
        /// <summary>
        /// Screen position of the latest new press on the field; a drag only lifts a tile once the
        /// pointer is more than Scale pixels from here, and it is zeroed while the panel owns the
        /// press.
        /// </summary>
        Vector2 mouseDownPosition = Vector2.Zero;

        /// <summary>
        /// Whether the pause button image has already been swapped for the continue image after
        /// completion.
        /// </summary>
        bool usingContinueBtn;

        /// <summary>
        /// Pause button sprite and its hit rectangle; PositionToolBarAndButtons rebuilds both from
        /// the sprite's source size and the current scale.
        /// </summary>
        DrawRequest pauseButtonDrawRequest;
        Rectangle pauseButton_rectangle;
        float pauseButton_alpha;
        bool pauseButton_isPressed;

        /// <summary>
        /// Camera offset in world units gathered from a one-finger or mouse-button drag this frame;
        /// Update adds it to the camera position and zeroes it.
        /// </summary>
        Vector2 scrollSpeed = Vector2.Zero;

        /// <summary>
        /// The screen's camera, also installed as DrawingManager camera 0, so the world-space draw
        /// requests in Draw go through it.
        /// </summary>
        public static Camera Camera;

        /// <summary>
        /// One PuzzleTile per grid cell in column-major order: the tile for column i, row j sits at
        /// i * GridSize.Y + j, which PreRenderTileShapes relies on when it looks up the tile above.
        /// </summary>
        public static List<PuzzleTile> PictureTiles;

        /// <summary>
        /// Per tile, the shape value on each side (0 left, 1 right, 2 up, 3 down). 0 is a flat
        /// edge, the sign selects added or cut-out drawing in DrawJig, and the two sides of a
        /// shared edge hold opposite values.
        /// </summary>
        int[,] tile_shapedParts;
        /// <summary>
        /// Per-tile horizontal flip flag handed to DrawJig for every edge of that tile.
        /// </summary>
        bool[] tile_shapedPartsFlipped;
        /// <summary>
        /// One pre-drawn piece mask per tile, indexed like PictureTiles; being static, it is
        /// disposed explicitly in UnloadTileShapeContent and on device reset.
        /// </summary>
        public static RenderTarget2D[] tile_shape_renderTarget = null;
        /// <summary>
        /// Effect for shaped pieces, loaded in LoadTileShapeContent and nulled on unload.
        /// </summary>
        public static Effect shapedPiece_effect;

        /// <summary>
        /// Atlas of edge shapes whose tiles are named by number; its tile count bounds the random
        /// shape values chosen in PreRenderTileShapes.
        /// </summary>
        Material shapes_material;

        /// <summary>
        /// Size of one edge shape on a tile: width equals the tile width and height follows the
        /// aspect of shape "1". It is Point.Zero when shaped pieces are off or their content failed
        /// to load.
        /// </summary>
        public static Point JigSize = new Point(20);
        /// <summary>
        /// Index into PictureTiles of the tile selected on the grid, or -1 when none is selected.
        /// </summary>
        public static int SelectedTile = -1;

        /// <summary>
        /// Centred text shown while stringMessageOn; null shows no plain text, which the turn
        /// overlay and win overlay paths use.
        /// </summary>
        public static string stringMessage = null;
        /// <summary>
        /// Set from the tool panel check and from the turn code. Once true, play time and tile
        /// input stop, fireworks and the win overlay run, and the continue button fades in.
        /// </summary>
        public static bool IsPuzzleComplete = false;

        /// <summary>
        /// Current game players
        /// </summary>
        public static Dictionary<int, PlayerData> Players;
        /// <summary>
        /// Puzzle being played, including its SavedPuzzle grid of tile indices (-1 for an empty
        /// cell) and rotations; UnloadContent sets it to null, so nothing may read it after unload.
        /// </summary>
        public static PuzzleListItem CurrentPuzzle;

        /// <summary>
        /// Copy of the reset constructor argument; LoadContent applies it only after the tiles and
        /// panel exist.
        /// </summary>
        private bool resetWanted = false;
        Rectangle puzzleCompleteTexture;
        string winmsg_gratulationsString,
            winmsg_puzzlecompleteString,
            winmsg_newtimeString,
            winmsg_besttimeString;
        /// <summary>
        /// Highlight pulse on a fresh selection, starting at 1 and falling at 2 per second inside
        /// Draw; it reddens and enlarges the selection marker.
        /// </summary>
        private float selectedTileAnim = 0f;

        /// <summary>
        /// Texture the grid size and playfield size are taken from; with layered pictures it is the
        /// pre-render target itself.
        /// </summary>
        public static Texture2D puzzleTexture;

        Rectangle cardEdge_CornerTexture;
        Rectangle cardEdge_LineTexture;
        Rectangle puzzleList_SelectionTexture;

        ToolPanels toolPanels;

        public static Avatar avatar;

        // special for picture switching
        RenderTarget2D preRenderedPuzzle;
        /// <summary>
        /// True when the puzzle has layered textures; the layers are then composited into
        /// preRenderedPuzzle in PreRender.
        /// </summary>
        bool useMultiTextures;
        PuzzleLayers puzzleLayers;

        /// <summary>
        /// Fade of the centred message, raised and lowered in Update according to stringMessageOn.
        /// </summary>
        float stringMessageAlpha = 0f;
        public static bool stringMessageOn = false;
        /// <summary>
        /// Seconds the message stays at full opacity before Update clears stringMessageOn.
        /// </summary>
        public static float stringMessageWait = 0f;

        /// <summary>
        /// Drive the red outline of misplaced tiles, which fades in while the grid is full in
        /// single-player.
        /// </summary>
        float displayIncorrectPeicesTime = 0f;
        float displayIncorrectPeicesAlpha = 0f;

        /// <summary>
        /// Seconds to hold after a manual pan or zoom on the completed puzzle before the camera
        /// eases back to its centred fit.
        /// </summary>
        private float zoomPanWaitTime = 0f;
        private const float zoomPanWaitTimeMax = 2f;

        /// <summary>
        /// Firework effect for the completed puzzle; Update adds two particles every second.
        /// </summary>
        FireWorks fireWorks;
        float explosionWait = 0f;

        /// <summary>
        /// Help overlay flag; while true, tile input is skipped and the message does not auto-close
        /// unless the puzzle is complete.
        /// </summary>
        bool displayControls = false;

        /// <summary>
        /// Tutorial overlay; while it exists and is not done, it takes all input before anything
        /// else sees it.
        /// </summary>
        Arranger.Helpers.HelpVideo helpVideo;
                
        /// <summary>
        /// Request to open the tutorial from elsewhere; Update creates one only when no tutorial is
        /// running.
        /// </summary>
        public static bool OpenHelpVideo = false;
        #endregion

        /// <summary>
        /// Per-screen content manager for the puzzle and shape assets; unloaded and dropped in
        /// UnloadContent.
        /// </summary>
        private FloodedRenderEngine.Helpers.ThreadSafeContentManager content;

        /// <summary>
        /// Plain area of the menu texture used to fill the body of each shaped tile mask.
        /// </summary>
        Rectangle blank_srcRec;

        /// <summary>
        /// Guards LoadAvatar so Update starts at most one avatar loader thread at a time.
        /// </summary>
        bool isRunningAvatarLoadThread;

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(PuzzleListItem _savedPuzzle)
            : this(_savedPuzzle, false, -1, 0)
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(PuzzleListItem _savedPuzzle, bool _reset)
            : this(_savedPuzzle, _reset, -1, 0)
        { }

        /// <summary>
        /// Main constructor; the shorter ones pass -1 and 0. For a turn game it plays on a clone of
        /// the puzzle holding a new empty SavedPuzzle of the same grid size and the given shape
        /// set, so _savedPuzzle's own SavedPuzzle is not written. It then resets the shared
        /// statics, creates the host's PlayerData, the camera and the gestures.
        /// </summary>
        public GameplayScreen(PuzzleListItem _savedPuzzle, bool _reset, int _turnid, int _turnShapeTileSet)
        {
            multiplayer_ID = _turnid;
            RefreshToolPanel = false;
            ReloadWithCurrentShapeTileSet = false;
            GetGameFailed = false;
            turn_playBtnClicked = false;
            nextPlayerUpAnimTime = 0f;
            isNextPlayerUpAnim = false;
            turn_playButton_alpha = 0f;
            turn_waitButton_alpha = 0f;
            turn_puzzlePieceIndex = null;
            incorrectPieceCordinates = null;
            incorrectPieceIndex = null;
            incorrectPieceRotation = null;
            // Only turn-based sessions get the turn list and the rejected-piece lists;
            // single-player leaves them null.
            if (multiplayer_ID >= 0)
            {
                turn_puzzlePieceIndex = new List<int>();
                incorrectPieceCordinates = new List<Point>();
                incorrectPieceIndex = new List<int>();
                incorrectPieceRotation = new List<float>();
                PuzzleListItem clo = (PuzzleListItem)_savedPuzzle.Clone();
                // The new grid copies the saved grid's shape: Tiles.Length columns and
                // Tiles[0].Length rows.
                clo.SavedPuzzle = new SavedPuzzle(clo.Name, new Point(_savedPuzzle.SavedPuzzle.Tiles.Length, _savedPuzzle.SavedPuzzle.Tiles[0].Length));
                clo.SavedPuzzle.ShapeTileSet = _turnShapeTileSet;
                _savedPuzzle = clo;
            }
            SelectedToolButtonIndex = -1;
            SelectedTile = -1;
            // Players restarts with only the host in it.
            Players = new Dictionary<int, PlayerData>();
            Players.Add(GameSettings.Global.Host, new PlayerData((PlayerIndex)GameSettings.Global.Host));

            resetWanted = _reset;
            GameplayScreen.IsPuzzleComplete = false;
            displayControls = false;
            CurrentPuzzle = _savedPuzzle;
            GameplayScreen.stringMessageOn = false;
            stringMessageAlpha = 0f;
            displayIncorrectPeicesAlpha = 0f;
            // The tutorial opens only in single-player on the first puzzle of the first list, when
            // there is no best time and the puzzle is being reset or is 0 percent done.
            if (multiplayer_ID < 0)
            {
                if (_savedPuzzle == null || _savedPuzzle.SavedPuzzle == null || _savedPuzzle.SavedPuzzle.BestTimePlayed == 0)
                {
                    if (GameSettings.PuzzleLists[0].PuzzleItems.Contains(_savedPuzzle) && GameSettings.PuzzleLists[0].PuzzleItems.IndexOf(_savedPuzzle) == 0)
                    {
                        if (_reset || _savedPuzzle.SavedPuzzle.PercentComplete(_savedPuzzle) == 0f)
                            helpVideo = new Arranger.Helpers.HelpVideo();
                    }
                }
            }
            
            zoomPanWaitTime = 0f;
            // Tile size comes from the puzzle and is shared through GameSettings with the tiles,
            // the grid maths and the drawing code.
            GameSettings.TileSize.X = CurrentPuzzle.TileSize[0];
            GameSettings.TileSize.Y = CurrentPuzzle.TileSize[1];

            isTouchingPlayField = false;
            isTouchingMenu = false;

            if (fireWorks == null)
                fireWorks = new FireWorks();

            SelectedTile = -1;
            GameplayScreen.PlacingImageIndex = -1;
            GameplayScreen.IsPlacingImage = false;

            // Camera starts at zoom 1 on the screen centre; LoadContent replaces zoom and position
            // once the texture size is known.
            Camera = new Camera();
            Camera.ViewPortPosition = new Point(0, 0);
            Camera.ViewPortSize = GameSettings.Global.screenResolution;
            Camera.ZoomTarget = new Vector2(1f, 1f);
            Camera.ViewPortIndex = 0;
            Camera.Enabled = true;
            Camera.Position = Camera.ScreenCenter;

            DrawingManager.Cameras[0] = Camera;

            // Only tap, hold and pinch gestures are enabled; dragging is read from raw touch state
            // in HandleInput instead.
            EnabledGestures = GestureType.Tap
                | GestureType.Hold
                | GestureType.Pinch;

            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;
        }

        #endregion

        #region Load & Unload

        /// <summary>
        /// Runs only after the screen manager finished loading. The order matters: the texture must
        /// exist before the camera fit and ResetToolbarAndTiles, which derives GridSize from its
        /// size, and the reset and pause button setup come after the tiles and panel are built.
        /// </summary>
        public override void LoadContent()
        {
            if (!ScreenManagerBase.LoadComplete)
                return;

            content = new FloodedRenderEngine.Helpers.ThreadSafeContentManager(ScreenManager.Game.Services, "Content");

            puzzleCompleteTexture = GameSettings.Global.MenuMaterial.GetTileByName("puzzleComplete").SourceRectangle;
            winmsg_gratulationsString = SharedClasses.StringsBase.Get("winmsg_gratulations");
            winmsg_puzzlecompleteString = SharedClasses.StringsBase.Get("winmsg_puzzlecomplete");
            winmsg_newtimeString = SharedClasses.StringsBase.Get("winmsg_newtime");
            winmsg_besttimeString = SharedClasses.StringsBase.Get("winmsg_besttime");

            cardEdge_CornerTexture = GameSettings.Global.MenuMaterial.GetTileByName("cardEdge_Corner").SourceRectangle;
            cardEdge_LineTexture = GameSettings.Global.MenuMaterial.GetTileByName("cardEdge_Line").SourceRectangle;

            puzzleList_SelectionTexture = GameSettings.Global.MenuMaterial.GetTileByName("CardLibrary_Mark").SourceRectangle;

            // Shape content is loaded before the tiles are built, because ResetToolbarAndTiles
            // pre-renders the masks using JigSize and the shape atlas.
            if (GameSettings.Global.UseShapedPieces)
                LoadTileShapeContent();

            // Layered puzzles take their texture from the pre-render target; single images are
            // loaded by puzzle name.
            if (CurrentPuzzle.Textures != null && CurrentPuzzle.Textures.Length > 0)
                useMultiTextures = true;
            else
                puzzleTexture = content.Load<Texture2D>("Textures/Puzzles/" + CurrentPuzzle.Name);

            if (useMultiTextures)
            {
                puzzleLayers = new PuzzleLayers(CurrentPuzzle.Textures, content);
                // An avatar is created only when one of the layers needs it.
                if (puzzleLayers.ContainsAvatarLayer)
                {
                    avatar = new Avatar((PlayerIndex)GameSettings.Global.Host, new Point(525, 682), true);
                }

                // This also points puzzleTexture at the new target, so the playfield size used
                // below is PuzzleLayers.MaxSize.
                CreatePreRenderRenderTarget();
            }

            // fix cam
            float PuzzleTexturePadding = (float)cardEdge_LineTexture.Height * 0.5f;
            // Fit the whole playfield beside the toolbar; with rotate90 the field's width and
            // height swap. Example: a 1000x600 field, 20 padding, a 1280x720 screen and a
            // 105-pixel toolbar on the right give zoom X = 1175/1020 ≈ 1.15 and zoom Y = 720/620 ≈
            // 1.16; the smaller, 1.15, is then capped at DPIScale, so 1 at DPIScale 1.
            float playFieldWidth = puzzleTexture.Width;
            float playFieldHeight = puzzleTexture.Height;
            if (CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
            {
                playFieldWidth = puzzleTexture.Height;
                playFieldHeight = puzzleTexture.Width;
            }

            float screenUpInPadding = 0f;
            float screenDownInPadding = 0f;
            float screenLeftInPadding = 0f;
            float screenRightInPadding = 0f;

            // Toolbar thickness in screen pixels is 105 times the panel scale, added as padding on
            // the side GetWantedToolBarSide picks.
            float toolbarSize = ToolPanel.GetToolBarScale() * 105f;
            ToolBarSide side = GetWantedToolBarSide();
            if (side == ToolBarSide.Bottom)
                screenDownInPadding += toolbarSize;
            else if (side == ToolBarSide.Left)
                screenLeftInPadding += toolbarSize;
            else if (side == ToolBarSide.Right)
                screenRightInPadding += toolbarSize;

            float wantedZoomX = (GameSettings.Global.screenResolution.X - (screenLeftInPadding + screenRightInPadding)) / (playFieldWidth + PuzzleTexturePadding);
            float wantedZoomY = (GameSettings.Global.screenResolution.Y - (screenUpInPadding + screenDownInPadding)) / (playFieldHeight + PuzzleTexturePadding);
            float wantedZoom = Math.Min(1f * GameSettings.Global.DPIScale, Math.Min(wantedZoomX, wantedZoomY));
            Camera.Zoom = new Vector2(wantedZoom);
            // The centre is the field centre moved back half a tile, since tile i is drawn centred
            // at i * TileSize; half the toolbar padding is then added, turned into world units by
            // dividing by zoom. With the example above and 100-pixel tiles, X = 500 - 50 + 52.5 =
            // 502.5.
            Camera.Position = new Vector2(playFieldWidth * 0.5f - GameSettings.TileSize.X * 0.5f + (screenRightInPadding - screenLeftInPadding) * 0.5f / wantedZoom,
                playFieldHeight * 0.5f - GameSettings.TileSize.Y * 0.5f + (screenDownInPadding - screenUpInPadding) * 0.5f / wantedZoom);

            // Builds tiles, shape masks and the tool panel, and sets IsPuzzleComplete from the
            // restored grid.
            ResetToolbarAndTiles();

            // A reset request is applied only now because ResetPuzzle needs GridSize, the tiles
            // and the panel.
            if (resetWanted)
            {
                resetWanted = false;
                IsPuzzleComplete = false;
                ResetPuzzle();
            }

            // Turn-based sessions ask the service for the game state right away; Update then
            // watches RefreshToolPanel and GetGameFailed for the outcome.
            if (multiplayer_ID >= 0)
            {
                GameSettings.Global.GlobalServices_Turn_GetGame(multiplayer_ID, false, false);
                cloud_greenman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("cloud_greenman").SourceRectangle;
                cloud_redman_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("cloud_redman").SourceRectangle;
                cloud_scoreplate_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("cloud_scoreplate").SourceRectangle;
                effect_beam_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("effect_beam").SourceRectangle;
                menuitem_battlesword_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_battlesword").SourceRectangle;
                ico_crown_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_crown").SourceRectangle;
            }

            // First pause button placement; PositionToolBarAndButtons at the end of this method
            // recomputes it, including the smaller phone scale.
            Rectangle rec_pause = GameSettings.Global.MenuMaterial.GetTileByName("hud_pause").SourceRectangle;
            pauseButton_rectangle = new Rectangle((int)((float)rec_pause.Width * 0.5f * GameSettings.Global.Scale),
                    (int)(30f * GameSettings.Global.Scale + (float)rec_pause.Height * 0.5f * GameSettings.Global.Scale),
                    (int)((float)rec_pause.Width * GameSettings.Global.Scale),
                    (int)((float)rec_pause.Height * GameSettings.Global.Scale));
            usingContinueBtn = false;
            pauseButtonDrawRequest = new DrawRequest()
            {
                position = new Vector2((float)pauseButton_rectangle.X + (float)rec_pause.Width * 0.5f * GameSettings.Global.Scale,
                    (float)pauseButton_rectangle.Y + (float)rec_pause.Height * 0.5f * GameSettings.Global.Scale),
                pivot = new Vector2((float)rec_pause.Width, (float)rec_pause.Height) * 0.5f,
                isPivotRelative = false,
                IgnoreCamera = true,
                scaleRatio = Vector2.One * GameSettings.Global.Scale,
                sourceRectangle = rec_pause,
                texture = GameSettings.Global.MenuMaterial.Texture,
                tint = Color.White
            };

            PositionToolBarAndButtons();
            base.LoadContent();
        }

        /// <summary>
        /// Drops old shape content, then loads the numbered shape atlas and the effect for the
        /// current ShapeTileSet. JigSize takes the tile width and the aspect of shape "1": with
        /// 100-pixel tiles and a 200x50 shape it becomes 100x25. Any load failure sets ShapeTileSet
        /// to 0, so the later ShapeTileSet &gt; 0 checks treat the puzzle as square-pieced.
        /// </summary>
        void LoadTileShapeContent()
        {
            UnloadTileShapeContent();
            // Shape set 0 means plain square pieces, so no shape content is loaded.
            if (GameSettings.Global.UseShapedPieces && CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0)
            {

                try
                {
                    shapes_material = Material.LoadMaterial(content, Path.Combine(@"Textures\Tiles\pieceshapes", CurrentPuzzle.SavedPuzzle.ShapeTileSet.ToString()));

                    shapedPiece_effect = content.Load<Effect>("Effects/ShapedPiece");

                    Rectangle rec = shapes_material.GetTileByName("1").SourceRectangle;
                    JigSize = new Point(GameSettings.TileSize.X, (int)(GameSettings.TileSize.X * ((float)rec.Height / (float)rec.Width)));
                }
                catch
                {
                    CurrentPuzzle.SavedPuzzle.ShapeTileSet = 0;
                    JigSize = Point.Zero;
                }
            }
            else
            {
                JigSize = Point.Zero;
            }
        }

        /// <summary>
        /// Lets go of the shape effect, which the content manager owns and hands out again, frees
        /// every per-tile render target, then nulls them so a later load starts clean.
        /// </summary>
        void UnloadTileShapeContent()
        {
            shapes_material = null;

            shapedPiece_effect = null;

            if (tile_shape_renderTarget != null)
            {
                for (int i = 0; i < tile_shape_renderTarget.Length; i++)
                {
                    if (tile_shape_renderTarget[i] != null && !tile_shape_renderTarget[i].IsDisposed)
                        tile_shape_renderTarget[i].Dispose();

                    tile_shape_renderTarget[i] = null;
                }

                tile_shape_renderTarget = null;
            }
        }

        /// <summary>
        /// Releases per-session resources in this order: avatar, layers, pre-render target, static
        /// panel content, the content manager followed by three forced garbage collections, and
        /// finally the shape masks.
        /// </summary>
        public override void UnloadContent()
        {
            puzzleTexture = null;
            if (avatar != null)
            {
                avatar.RemoveAvatarDescription();
                avatar = null;
            }
            if (puzzleLayers != null && puzzleLayers.Count > 0)
                foreach (PuzzleLayer puzzleLayer in puzzleLayers)
                    puzzleLayer.Dispose();

            puzzleLayers = null;

            CurrentPuzzle = null;

            if (preRenderedPuzzle != null)
            {
                preRenderedPuzzle.Dispose();
                preRenderedPuzzle = null;
            }

            ToolPanel.UnloadContent();

            if (content != null)
                content.Unload();
            content = null;
            for (int i = 0; i < 3; i++)
                System.GC.Collect();

            if (GameSettings.Global.UseShapedPieces)
                UnloadTileShapeContent();

            base.UnloadContent();
        }

        /// <summary>
        /// Target sized to the largest layer, in the back-buffer format, with no depth and contents
        /// discarded, so PreRender must redraw every layer each time it composites; puzzleTexture
        /// then refers to the same object.
        /// </summary>
        void CreatePreRenderRenderTarget()
        {
            preRenderedPuzzle = new RenderTarget2D(ScreenManager.GraphicsDevice,
                            PuzzleLayers.MaxSize.X,
                            PuzzleLayers.MaxSize.Y,
                            false,
                            ScreenManager.GraphicsDevice.PresentationParameters.BackBufferFormat,
                            DepthFormat.None,
                            0,
                            RenderTargetUsage.DiscardContents);

            puzzleTexture = preRenderedPuzzle;
        }

        /// <summary>
        /// resets the target and gets the pixel manipulation data
        /// </summary>
        public override void GraphicsDevice_DeviceReset()
        {
            // Skipped until loading finished, because the layers, targets and tiles do not exist
            // yet.
            if (!loadComplete)
                return;

            if (puzzleLayers != null && puzzleLayers.Count > 0)
                foreach (PuzzleLayer puzzleLayer in puzzleLayers)
                    puzzleLayer.ResetGraphics();

            // puzzleTexture refers to the same target, so both references are released before a
            // new target is made.
            if (preRenderedPuzzle != null)
            {
                preRenderedPuzzle.Dispose();
                preRenderedPuzzle = null;
                puzzleTexture.Dispose();
                puzzleTexture = null;
                
                CreatePreRenderRenderTarget();
            }

            // Shape masks live on the GPU too, so they are freed and drawn again;
            // PreRenderTileShapes reseeds its generator from the puzzle, so the redrawn shapes
            // match the earlier ones.
            if (GameSettings.Global.UseShapedPieces && CurrentPuzzle != null && CurrentPuzzle.SavedPuzzle != null && CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0
            && tile_shape_renderTarget != null && tile_shape_renderTarget.Length > 0)
            {
                for (int i = 0; i < tile_shape_renderTarget.Length; i++)
                {
                    if (tile_shape_renderTarget[i] != null && !tile_shape_renderTarget[i].IsDisposed)
                        tile_shape_renderTarget[i].Dispose();

                    tile_shape_renderTarget[i] = null;
                }

                PreRenderTileShapes();
            }

            // Tiles reset last, after the layer, pre-render and shape targets have been rebuilt.
            foreach (PuzzleTile pt in PictureTiles)
                pt.ResetGraphics();

            base.GraphicsDevice_DeviceReset();
        }

        /// <summary>
        /// Only the toolbar side and the pause button follow a resolution change; camera zoom and
        /// position are kept.
        /// </summary>
        public override void ResolutionChanged()
        {
            PositionToolBarAndButtons();
            base.ResolutionChanged();
        }

        /// <summary>
        /// Landscape screens put the toolbar on the right; portrait and square screens put it at
        /// the bottom.
        /// </summary>
        private ToolBarSide GetWantedToolBarSide()
        {
            ToolBarSide toolBarSide;
            if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
                toolBarSide = ToolBarSide.Right;
            else
                toolBarSide = ToolBarSide.Bottom;
            return toolBarSide;
        }

        /// <summary>
        /// Toolbar position along the screen, taken from the DragBtn_Img height times DPIScale. In
        /// landscape it is measured from the screen height, with 5 extra pixels off devices that
        /// are not phones; in portrait from the screen width. Example: landscape tablet, height
        /// 720, image height 60, DPIScale 1 gives 720 - 65 = 655.
        /// </summary>
        private float GetWantedToolBarPositionY()
        {
            float positionY;
            Rectangle source = GameSettings.Global.MenuMaterial.GetTileByName("DragBtn_Img").SourceRectangle;
            if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
                if (GameSettings.Global.IsPhone)
                    positionY = (float)GameSettings.Global.screenResolution.Y - ((float)source.Height * GameSettings.Global.DPIScale);
                else
                    positionY = (float)GameSettings.Global.screenResolution.Y - ((float)(source.Height + 5) * GameSettings.Global.DPIScale);
            else
                positionY = (float)GameSettings.Global.screenResolution.X - ((float)source.Height * GameSettings.Global.DPIScale);

            return positionY;
        }

        /// <summary>
        /// Applies side and position to the first tool panel and rescales the pause button, 0.7 of
        /// Scale on phones. The hit rectangle starts at half the scaled size and the draw position
        /// adds another half, so the sprite's centre sits one scaled size in from the top-left
        /// corner; both use the X scale for the height as well.
        /// </summary>
        private void PositionToolBarAndButtons()
        {
            toolPanels[0].toolBarSide = GetWantedToolBarSide();
            toolPanels[0].buttonPositionY = GetWantedToolBarPositionY();

            if (GameSettings.Global.IsPhone)
                pauseButtonDrawRequest.scaleRatio = new Vector2(GameSettings.Global.Scale * 0.7f, GameSettings.Global.Scale * 0.7f);
            else
                pauseButtonDrawRequest.scaleRatio = new Vector2(GameSettings.Global.Scale, GameSettings.Global.Scale);
            pauseButton_rectangle = new Rectangle((int)((float)pauseButtonDrawRequest.sourceRectangle.Value.Width * 0.5f * pauseButtonDrawRequest.scaleRatio.X),
                    (int)((float)pauseButtonDrawRequest.sourceRectangle.Value.Height * 0.5f * pauseButtonDrawRequest.scaleRatio.X),
                    (int)((float)pauseButtonDrawRequest.sourceRectangle.Value.Width * pauseButtonDrawRequest.scaleRatio.X),
                    (int)((float)pauseButtonDrawRequest.sourceRectangle.Value.Height * pauseButtonDrawRequest.scaleRatio.X));
            pauseButtonDrawRequest.position = new Vector2((float)pauseButton_rectangle.X + (float)pauseButtonDrawRequest.sourceRectangle.Value.Width * 0.5f * pauseButtonDrawRequest.scaleRatio.X,
                    (float)pauseButton_rectangle.Y + (float)pauseButtonDrawRequest.sourceRectangle.Value.Height * 0.5f * pauseButtonDrawRequest.scaleRatio.X);
        }

        /// <summary>
        /// Writes rotations and best times into SavedPuzzle whenever the application is about to
        /// save.
        /// </summary>
        public override void applicationWillSave()
        {
            base.applicationWillSave();

            UpdateSavedValues();
        }
        #endregion

        #region Handle Input
        // One blend state for every negative shape, made once.
        static readonly BlendState negativeJigBlendState = new BlendState()
        {
            ColorSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.InverseSourceColor,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.InverseSourceColor,
        };
        /// <summary>
        /// Draws one edge shape into the tile mask that PreRenderTileShapes is building. The atlas
        /// tile is picked by the absolute value of jigIndex, and 0 draws nothing. Positive values
        /// use alpha blending, so the shape adds to the mask; negative values use the state above,
        /// where the result is destination times one minus source, so the shape erases the mask
        /// wherever it is opaque. dirIndex is 0 left, 1 right, 2 up, 3 down, and for each side the
        /// sign also changes the offset and the vertical flip.
        /// </summary>
        void DrawJig(SpriteBatch spriteBatch, int jigIndex, Vector2 basePos, int dirIndex, Point jigsize, bool flip)
        {
            if (jigIndex == 0) return;

            Rectangle jigsource = shapes_material.GetTileByName(Math.Abs(jigIndex) + "").SourceRectangle;
            // Scales the atlas image to JigSize, so each shape spans the tile width and the shape
            // height.
            Vector2 scale = new Vector2((float)jigsize.X / (float)jigsource.Width, (float)jigsize.Y / (float)jigsource.Height);
            float rotation = 0;
            Color tint = Color.White;
            Vector2 pivot = new Vector2(0.5f, .5f);
            SpriteEffects effect = SpriteEffects.None;

            bool invert = false;
            bool flipH = false;

            // The caller begins the batch in Immediate mode, so this device blend state applies to
            // the draw at the end of this method.
            if (jigIndex < 0)
            {
                spriteBatch.GraphicsDevice.BlendState = negativeJigBlendState;
            }
            else
            {
                spriteBatch.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            }

            // Left and right edges are turned a quarter turn counter-clockwise; with the pivot at
            // the top centre of the source, the X offsets decide on which side of the edge the
            // shape lies.
            if (dirIndex == 0)
            {
                pivot.Y = .0f;
                if (jigIndex < 0) basePos.X -= jigsize.X - jigsize.Y;
                else
                {
                    invert = true;
                    basePos.X -= jigsize.X;
                }
                if (flip) flipH = true;
                rotation = -(float)Math.PI * .5f;
            }
            else if (dirIndex == 1)
            {
                pivot.Y = .0f;
                if (jigIndex < 0)
                {
                    basePos.X += jigsize.X - jigsize.Y * 2;
                    invert = true;
                }
                else basePos.X += jigsize.X - jigsize.Y;
                if (flip) flipH = true;
                rotation = -(float)Math.PI * .5f;
            }
            else if (dirIndex == 2)
            {
                // Top edge: drawn unrotated from the top centre; positive shapes move up one shape
                // height and flip vertically.
                pivot.Y = .0f;
                if (jigIndex >= 0)
                {
                    invert = true;
                    basePos.Y -= jigsize.Y;
                }
                if (flip) flipH = true;
            }
            else if (dirIndex == 3)
            {
                // Bottom edge: negative shapes move up one shape height and flip vertically;
                // positive ones sit at the given base position.
                pivot.Y = .0f;
                if (jigIndex < 0)
                {
                    basePos.Y -= jigsize.Y;
                    invert = true;
                }
                if (flip) flipH = true;
            }
            // Combines the flags into SpriteEffects; when both are set the image flips on both
            // axes.
            if (flipH && invert) effect = SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally;
            else if (flipH) effect = SpriteEffects.FlipHorizontally;
            else if (invert) effect = SpriteEffects.FlipVertically;

            // Draws through the screen manager's batch, which is the batch the caller passes in as
            // spriteBatch.
            screenManager.SpriteBatch.Draw(shapes_material.Texture, basePos, jigsource, tint, rotation, new Vector2(jigsource.Width, jigsource.Height) * pivot,
                scale, effect, 0f);
        }

        /// <summary>
        /// Builds one mask per tile: each target is cleared, an inner rectangle inset by JigSize.Y
        /// is filled, and the four edges are drawn through DrawJig. Tiles are visited in the same
        /// column-major order as PictureTiles. Right and bottom edges get new random shapes, while
        /// left and top copy the negated value already stored on the neighbour, so every shared
        /// edge pairs an added shape with the same shape cut out. The generator is seeded with the
        /// puzzle's LeaderboardID, so each build of a puzzle produces the same layout.
        /// </summary>
        void PreRenderTileShapes()
        {
            tile_shapedParts = new int[PictureTiles.Count, 4];
            tile_shapedPartsFlipped = new bool[PictureTiles.Count];
            // The targets of an earlier build are freed before new ones are made.
            if (tile_shape_renderTarget != null)
                foreach (RenderTarget2D target in tile_shape_renderTarget)
                    if (target != null && !target.IsDisposed)
                        target.Dispose();
            tile_shape_renderTarget = new RenderTarget2D[PictureTiles.Count];
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            // Number of shapes in the atlas; the random values below stay under it.
            int shapeset = shapes_material.Tiles.Count;
            int index = 0;
            Random r = new Random(CurrentPuzzle.LeaderboardID);
            for (int i = 0; i < GameSettings.GridSize.X; i++)
                for (int j = 0; j < GameSettings.GridSize.Y; j++)
                {
                    PuzzleTile tile = PictureTiles[index];

                    int width = tile.SourceRectangle.Width;
                    int height = tile.SourceRectangle.Height;
                    tile_shape_renderTarget[index] = new RenderTarget2D(screenManager.SpriteBatch.GraphicsDevice, width, height);
                    screenManager.SpriteBatch.GraphicsDevice.SetRenderTarget(tile_shape_renderTarget[index]);
                    screenManager.SpriteBatch.GraphicsDevice.Clear(Color.Transparent);

                    screenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                    // Body of the piece: a rectangle inset by the shape height on every side, so
                    // edges can add into the margin or cut into the body. With a 100x100 tile and
                    // JigSize.Y of 25 it covers 25 to 75 on both axes.
                    screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Rectangle(JigSize.Y, JigSize.Y, tile.SourceRectangle.Width - JigSize.Y * 2, tile.SourceRectangle.Height - JigSize.Y * 2), blank_srcRec, Color.White);


                    // left jig
                    if (i > 0)
                    {
                        // Finds the tile at column i-1, row j by its position; its index is where
                        // its right-edge value was stored.
                        int leftSide = -1;
                        foreach (PuzzleTile t in PictureTiles)
                        {
                            if (t.TilePosition.X == i - 1 && t.TilePosition.Y == j)
                            {
                                leftSide = t.Index;
                                break;
                            }
                        }
                        if (leftSide >= 0)
                        {
                            // Negating the neighbour's right edge turns an added shape into a
                            // cut-out of the same image, and the reverse.
                            tile_shapedParts[index, 0] = -tile_shapedParts[leftSide, 1];
                            tile_shapedPartsFlipped[index] = tile_shapedPartsFlipped[leftSide];
                        }
                        DrawJig(screenManager.SpriteBatch, tile_shapedParts[index, 0], new Vector2(JigSize.X, (float)height * .5f), 0, JigSize, tile_shapedPartsFlipped[index]);
                    }

                    // right jig
                    if (i < (GameSettings.GridSize.X - 1))
                    {
                        // Chooses added or cut-out with equal odds. Random.Next excludes its upper
                        // bound, so cut-outs run from -shapeset to -2 and added shapes from 1 to
                        // shapeset-1; with 5 atlas tiles that is -5..-2 or 1..4.
                        tile_shapedParts[index, 1] = (r.Next(0, 2) == 0) ? r.Next(-shapeset, -1) : r.Next(1, shapeset);
                        tile_shapedPartsFlipped[index] = Convert.ToBoolean(r.Next(0, 1));
                        DrawJig(screenManager.SpriteBatch, tile_shapedParts[index, 1], new Vector2(width - (float)JigSize.X, (float)height * .5f), 1, JigSize, tile_shapedPartsFlipped[index]);
                    }

                    // up jig
                    if (j > 0)
                    {
                        // In column-major order the previous index is the tile directly above
                        // whenever j > 0, so no search is needed, and index - 1 is then at least
                        // 0.
                        int upSide = index - 1;
                        if (upSide >= 0)
                        {
                            tile_shapedParts[index, 2] = -tile_shapedParts[upSide, 3];
                            tile_shapedPartsFlipped[index] = tile_shapedPartsFlipped[upSide];
                        }
                        DrawJig(screenManager.SpriteBatch, tile_shapedParts[index, 2], new Vector2((float)width * .5f, JigSize.Y), 2, JigSize, tile_shapedPartsFlipped[index]);
                    }

                    // down jig
                    if (j < (GameSettings.GridSize.Y - 1))
                    {
                        tile_shapedParts[index, 3] = (r.Next(0, 2) == 0) ? r.Next(-shapeset, -1) : r.Next(1, shapeset);
                        tile_shapedPartsFlipped[index] = Convert.ToBoolean(r.Next(0, 1));
                        DrawJig(screenManager.SpriteBatch, tile_shapedParts[index, 3], new Vector2((float)width * .5f, (float)(height - JigSize.Y)), 3, JigSize, tile_shapedPartsFlipped[index]);
                    }


                    // Ends this tile's Immediate batch before the next target is set.
                    screenManager.SpriteBatch.End();

                    index++;
                }
        }

        /// <summary>
        /// Resets the tool bar.
        /// </summary>
        void ResetToolbarAndTiles()
        {

            // handle the pictureList
            PictureTiles = new List<PuzzleTile>();
            // Grid size is the texture size in whole tiles, with the axes swapped for rotate90;
            // integer division drops any remainder pixels. Example: a 1000x600 texture with
            // 100x100 tiles gives 10x6, or 6x10 when rotated.
            GameSettings.GridSize = new Point(puzzleTexture.Width / GameSettings.TileSize.X, puzzleTexture.Height / GameSettings.TileSize.Y);
            if (CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                GameSettings.GridSize = new Point(puzzleTexture.Height / GameSettings.TileSize.Y, puzzleTexture.Width / GameSettings.TileSize.X);

            // Every rebuild makes new tiles with ids 0..n-1 in column-major order, each holding
            // its own cell as TilePosition.
            int id = 0;
            for (int i = 0; i < GameSettings.GridSize.X; i++)
                for (int j = 0; j < GameSettings.GridSize.Y; j++)
                {
                    PuzzleTile pt = new PuzzleTile(id, new Point(i, j));
                    PictureTiles.Add(pt);
                    id++;
                }

            // Masks are drawn only when shaped pieces are on and the puzzle still has a shape set
            // after loading.
            if (GameSettings.Global.UseShapedPieces && CurrentPuzzle != null && CurrentPuzzle.SavedPuzzle != null && CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0)
            {
                PreRenderTileShapes();
            }

            // adjust
            if (GameSettings.GridSize.X == CurrentPuzzle.SavedPuzzle.Tiles.Length
            && GameSettings.GridSize.Y == CurrentPuzzle.SavedPuzzle.Tiles[0].Length)
            {
                // When the saved grid matches the new size, each placed tile gets its saved
                // rotation and snaps to its resting rotation, position and scale. In turn-based
                // mode, tiles that the tool panel from before this rebuild still lists grow from
                // zero scale.
                for (int i = 0; i < GameSettings.GridSize.X; i++)
                    for (int j = 0; j < GameSettings.GridSize.Y; j++)
                    {
                        int PictureTilesIndex = CurrentPuzzle.SavedPuzzle.Tiles[i][j];
                        if (PictureTilesIndex >= 0 && PictureTilesIndex < PictureTiles.Count)
                        {
                            PuzzleTile pt = PictureTiles[PictureTilesIndex];
                            pt.Rotation = CurrentPuzzle.SavedPuzzle.TileRotations[i][j];
                            pt.ResetRotation();

                            pt.ResetPosition();
                            pt.ResetScale();

                            if (multiplayer_ID >= 0 && toolPanels != null && toolPanels.Count > 0 && ((TilesToolPanel)toolPanels[0]).TileList.Contains(PictureTilesIndex))
                                pt.AnimFromScale(0f);
                        }
                    }
            }
            else
            {
                // On a size mismatch the saved grid is replaced by an empty one of the right size,
                // carrying over only the best times.
                SavedPuzzle sp = new SavedPuzzle(CurrentPuzzle.SavedPuzzle.Name, GameSettings.GridSize);
                sp.BestTimePlayed = CurrentPuzzle.SavedPuzzle.BestTimePlayed;
                sp.Shape_BestTimePlayed = (long[])CurrentPuzzle.SavedPuzzle.Shape_BestTimePlayed.Clone();

                CurrentPuzzle.SavedPuzzle = sp;
                CurrentPuzzle.UpdateValues();
            }

            // loadc
            toolPanels = new ToolPanels();

            // The panel is rebuilt after the tiles and grid it reads; it is panel 0, the one the
            // rest of this screen casts to TilesToolPanel.
            ToolPanel.LoadContent(ScreenManager.Content, ScreenManager.Font, ScreenManager);
            toolPanels.Add(new TilesToolPanel(
                GameSettings.Global.MenuMaterial.GetTileByName("DragBtn_Img").SourceRectangle,
                (int)GetWantedToolBarPositionY(),
                GetWantedToolBarSide(),
                5,
                PicType.Pictures));


            // Completion is read from the rebuilt panel, so restoring a finished grid counts as
            // complete at once.
            GameplayScreen.IsPuzzleComplete = toolPanels.IsPuzzleComplete();
        }

        public override void ExitScreen()
        {
            base.ExitScreen();
        }

        /// <summary>
        /// Per-frame input. The tutorial takes input until it is done. Otherwise, unless the help
        /// overlay is up, the tool panel gets the input first; if it returns a negative value and
        /// the pause button is not pressed, touches on the field drag, drop, select or rotate
        /// tiles. Pinches and one-finger drags move the camera, back or escape pauses, and a
        /// pending turn press is resolved. In turn-based mode field edits are allowed only on this
        /// player's turn and only for tiles in turn_puzzlePieceIndex.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (helpVideo != null)
            {
                helpVideo.HandleInput(input);
                if (!helpVideo.IsDone)
                    return;
            }

            pauseButton_isPressed = false;
            // The pause button registers only when fully transitioned in, when the press did not
            // start on the field, and once the button has begun to fade in.
            if (TransitionAlpha == 1f && !isTouchingPlayField && pauseButton_alpha > 0f)
                if (input.IsMouseDown() || input.NewClick || input.NewTap)
                    if (InputHelper.ClickedOnObject(input.GetMousePosition(), pauseButton_rectangle))
                    {
                        pauseButton_isPressed = true;
                    }

            // In case mouse was reset while in puzzle play field
            if (!input.IsMouseDown())
            {
                isTouchingPlayField = false;
                isTouchingMenu = false;
            }

            if (!displayControls)
            {
                bool toolBarHandledInput = false;
                bool dontAllowControlOfToolBar = false;
                // Outside this player's turn, or before turn data arrives, the panel may not be
                // controlled and field edits are skipped.
                if (multiplayer_ID >= 0)
                {
                    if (GameSettings.Global.Turn_CurrentData == null
                        || GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID != GameSettings.Global.OnlineUserID)
                        dontAllowControlOfToolBar = true;
                }

                if (!GameplayScreen.IsPuzzleComplete)
                {
                    // toolbar input
                    Vector2 mousePos = input.GetMousePosition();
                    if (toolPanels.HandleInput(input, isTouchingPlayField, dontAllowControlOfToolBar) < 0 && !pauseButton_isPressed)
                    {
                        if (!dontAllowControlOfToolBar)
                        {
                            // While dragging, the target cell follows the pointer. Screen to grid:
                            // subtract the screen centre, divide by zoom, add the camera position
                            // and half a tile, then divide by tile size. Example: 100-pixel tiles,
                            // zoom 0.5, camera (450,250), centre (640,360), pointer (740,360): X =
                            // 200 + 450 + 50 = 700, column 7; Y = 0 + 250 + 50 = 300, row 3.
                            if (GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex != -1 && input.IsMouseDown())
                            {
                                Point placeIm;
                                Vector2 mP = (mousePos - Camera.ScreenCenter) / Camera.Zoom.X
                                                        + Camera.Position
                                                        + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                                // Negative world positions map to (-1,-1), because the integer
                                // cast truncates toward zero and would otherwise put -0.5 into
                                // column 0.
                                if (mP.X < 0f || mP.Y < 0f)
                                {
                                    placeIm = new Point(-1, -1);
                                }
                                else
                                {
                                    placeIm = new Point((int)(mP.X / CurrentPuzzle.TileSize[0]), (int)(mP.Y / CurrentPuzzle.TileSize[1]));
                                    if (placeIm != GameplayScreen.SelectedCordinates) GameplayScreen.PlacingImageMovedATile = true;
                                    PlacingImageDragedEnough = true;
                                }
                                GameplayScreen.SelectedCordinates = placeIm;
                            }

                            // Field handling runs only when the current press did not begin on the
                            // panel.
                            if (!isTouchingMenu)
                            {
                                if (input.IsNewMousePress())
                                    isTouchingPlayField = true;

                                // A single tap counts as a fresh field tap only when the last new
                                // press landed on the grid; lastNewTouchOnGrid is updated further
                                // down, after this test.
                                bool insideNewerOnScreen = ((input.NewTap && !input.NewDoubleTap));
                                if (!lastNewTouchOnGrid)
                                    insideNewerOnScreen = false;   // when doing an immitate event, only continue when its a new event

                                // Release of a drag. The tile panel is asked to add the dragged
                                // tile only when the release cell lies inside the grid and the
                                // pointer is not over the panel; the tile then animates toward the
                                // release point, the drag state is cleared, and the release cell
                                // becomes the selection when its tile may be moved.
                                if (!insideNewerOnScreen && GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex != -1)
                                {
                                    if (!input.IsMouseDown())
                                    {
                                        // place it and stay placing
                                        if (PlacingImageDragedEnough && GameplayScreen.SelectedCordinates.X >= 0 && GameSettings.GridSize.X > GameplayScreen.SelectedCordinates.X
                                            && GameplayScreen.SelectedCordinates.Y >= 0 && GameSettings.GridSize.Y > GameplayScreen.SelectedCordinates.Y)
                                        {
                                            bool onOverPanel = false;
                                            if (toolPanels != null && toolPanels.Count > 0)
                                            {
                                                Vector2 correctVec2 = input.GetMousePosition();
                                                // The pointer is moved 5 DPI-scaled pixels away from
                                                // the toolbar side before the over-panel test, which
                                                // leaves a small margin at the panel's edge.
                                                if (toolPanels[0].toolBarSide == ToolBarSide.Bottom)
                                                    correctVec2.Y = correctVec2.Y - 5 * GameSettings.Global.DPIScale;
                                                else if (toolPanels[0].toolBarSide == ToolBarSide.Left)
                                                    correctVec2.X = correctVec2.X + 5 * GameSettings.Global.DPIScale;
                                                else if (toolPanels[0].toolBarSide == ToolBarSide.Right)
                                                    correctVec2.X = correctVec2.X - 5 * GameSettings.Global.DPIScale;

                                                onOverPanel = toolPanels[0].IsOverPanel(correctVec2);
                                            }

                                            if (!onOverPanel)
                                                ((TilesToolPanel)toolPanels[0]).AddImage(GameplayScreen.PlacingImageIndex);
                                        }

                                        // Every release clears the selection first; it is set
                                        // again below only for a valid cell.
                                        SelectedTile = -1;

                                        if (PictureTiles != null && PlacingImageIndex >= 0 && PictureTiles.Count > PlacingImageIndex)
                                        {
                                            PictureTiles[PlacingImageIndex].AnimToPosition((mousePos - Camera.ScreenCenter) / Camera.Zoom.X + Camera.Position, false);
                                        }

                                        PlacingImageIndex = -1;
                                        IsPlacingImage = false;

                                        // set in new cordinate
                                        if (GameplayScreen.SelectedCordinates.X >= 0 && GameSettings.GridSize.X > GameplayScreen.SelectedCordinates.X
                                            && GameplayScreen.SelectedCordinates.Y >= 0 && GameSettings.GridSize.Y > GameplayScreen.SelectedCordinates.Y
                                            && (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null
                                            && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID
                                            && IsInTurnTileList(CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y])))
                                            SelectedTile = CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y];
                                    }
                                }
                                else if (insideNewerOnScreen)
                                {
                                    // Tap handling: a tap on the cell already selected rotates its
                                    // tile; any other tap moves the selection to the tapped cell.
                                    bool selectedTilePressed = false;
                                    // only if allready selected, and still selecting the same one, nap it
                                    if (SelectedTile != -1)
                                    {
                                        Vector2 mP = (input.TapPosition - Camera.ScreenCenter) / Camera.Zoom.X
                                                                + Camera.Position
                                                                + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                                        if (mP.X >= 0f && mP.Y >= 0f)
                                        {
                                            if ((int)(mP.X / CurrentPuzzle.TileSize[0]) == SelectedCordinates.X
                                                && (int)(mP.Y / CurrentPuzzle.TileSize[1]) == SelectedCordinates.Y)
                                            {
                                                selectedTilePressed = true;
                                            }
                                        }
                                    }

                                    // Rotation needs a selected tile under the tap and no drag
                                    // that changed cell.
                                    if (insideNewerOnScreen && SelectedTile != -1 && (!PlacingImageMovedATile || !IsPlacingImage)
                                        && selectedTilePressed)
                                    {  // rotate a tile, but not if drag and drop
                                        if (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null
                                            && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID
                                            && IsInTurnTileList(SelectedTile))
                                        {
                                            // Each tap adds a quarter turn; once the angle reaches
                                            // about pi it wraps to -pi, so the tile cycles 0,
                                            // pi/2, -pi, -pi/2, 0 and the value stays within [-pi,
                                            // pi/2]. The 0.1 margin lets the test hold despite
                                            // float rounding in the sums.
                                            PictureTiles[SelectedTile].Rotation += (float)Math.PI * .5f;
                                            if (PictureTiles[SelectedTile].Rotation >= (float)(Math.PI - 0.1))
                                                PictureTiles[SelectedTile].Rotation = -(float)Math.PI;

                                            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.krock);

                                            // Single-player checks for a win after every rotation;
                                            // turn-based scoring waits for the play button.
                                            if (multiplayer_ID < 0 && toolPanels != null && toolPanels.Count > 0 && toolPanels[0] is TilesToolPanel)
                                                ((TilesToolPanel)toolPanels[0]).DoWeHaveAWinner();
                                        }
                                    }
                                    else if (insideNewerOnScreen)
                                    {
                                        // Moving the selection: the tapped cell's tile is selected
                                        // only when the cell is inside the grid and, in turn-based
                                        // mode, its tile is on this turn's list. An empty cell
                                        // stores -1, so tapping it leaves nothing selected.
                                        Point newCo;
                                        Vector2 mPo = (mousePos - Camera.ScreenCenter) / Camera.Zoom.X
                                                                + Camera.Position
                                                                + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                                        if (mPo.X < 0f || mPo.Y < 0f)
                                        {
                                            newCo = new Point(-1, -1);
                                        }
                                        else
                                        {
                                            newCo = new Point((int)(mPo.X / CurrentPuzzle.TileSize[0]), (int)(mPo.Y / CurrentPuzzle.TileSize[1]));
                                        }

                                        SelectedCordinates = newCo;
                                        SelectedTile = -1;

                                        // set in new cordinate
                                        if (GameplayScreen.SelectedCordinates.X >= 0 && GameSettings.GridSize.X > GameplayScreen.SelectedCordinates.X
                                            && GameplayScreen.SelectedCordinates.Y >= 0 && GameSettings.GridSize.Y > GameplayScreen.SelectedCordinates.Y
                                            && (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null
                                            && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID
                                            && IsInTurnTileList(CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y])))
                                        {
                                            SelectedTile = CurrentPuzzle.SavedPuzzle.Tiles[GameplayScreen.SelectedCordinates.X][GameplayScreen.SelectedCordinates.Y];
                                            selectedTileAnim = 1f;
                                        }
                                    }
                                }
                                else if (SelectedTile != -1 && input.IsNewMousePress()) // pick up the tile
                                {
                                    // A new press on the selected cell, which still holds the
                                    // selected tile, starts dragging that tile: it leaves the tile
                                    // panel's list and animates to the cell's screen position,
                                    // computed as the inverse of the screen-to-grid mapping above.
                                    Vector2 mP = (mousePos - Camera.ScreenCenter) / Camera.Zoom.X
                                                            + Camera.Position
                                                            + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                                    Point newCo = new Point(-1, -1);
                                    if (mP.X >= 0f && mP.Y >= 0f)
                                        newCo = new Point((int)(mP.X / CurrentPuzzle.TileSize[0]), (int)(mP.Y / CurrentPuzzle.TileSize[1]));

                                    if (newCo.X >= 0 && GameSettings.GridSize.X > newCo.X && newCo.Y >= 0 && GameSettings.GridSize.Y > newCo.Y
                                        && newCo == SelectedCordinates
                                        && SelectedTile == CurrentPuzzle.SavedPuzzle.Tiles[newCo.X][newCo.Y]
                                        && (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null
                                        && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID
                                        && IsInTurnTileList(SelectedTile)))
                                    {
                                        PlacingImageIndex = SelectedTile;
                                        PlacingImageMovedATile = false;
                                        IsPlacingImage = true;
                                        PlacingImageDragedEnough = true;
                                        ((TilesToolPanel)toolPanels[0]).RemoveImage(GameplayScreen.PlacingImageIndex);
                                        if (PictureTiles != null && PictureTiles.Count > PlacingImageIndex)
                                        {
                                            PictureTiles[PlacingImageIndex].AnimToPosition(
                                                new Vector2(newCo.X * GameSettings.TileSize.X, newCo.Y * GameSettings.TileSize.Y) * Camera.Zoom + Camera.ScreenCenter - Camera.Position * Camera.Zoom, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The panel used the input, so the press belongs to the menu and the field
                        // press origin is cleared.
                        toolBarHandledInput = true;
                        isTouchingMenu = true;
                        mouseDownPosition = Vector2.Zero;
                    }

                    // Records where each new press began, for the fresh-tap test on later frames.
                    if (input.IsNewMousePress())
                    {
                        if (isTouchingMenu)
                            lastNewTouchOnGrid = false;
                        else
                            lastNewTouchOnGrid = true;
                    }
                }
                else if (!dontAllowControlOfToolBar)
                {
                    // After completion a click closes the message.
                    if (GameplayScreen.stringMessageOn && input.NewClick)
                        GameplayScreen.stringMessageOn = false;
                }

                // toucharea2
                if (!isTouchingMenu || pauseButton_isPressed)
                {
                    // Camera and drag handling runs unless the panel owns the press; a press on
                    // the pause button still reaches it.
                    bool doNotAllowTapSelect = false;

                    if (input.IsNewMousePress())
                    {
                        mouseDownPosition = input.GetMousePosition();
                    }

                    bool hasZoomIn = false;

                    // Pinch: a helper gives a scale factor and pan delta, and zoom is clamped to
                    // [0.18, 1.1] times DPIScale. The pan is skipped when zoom already sits at a
                    // bound and the pinch pushes past it. Example at DPIScale 1: zoom 1.05 with
                    // factor 1.1 gives 1.155, clamped to 1.1, and the pan applies because the old
                    // zoom was below 1.1; next frame at 1.1 the pan is skipped.
                    foreach (GestureSample gestureSample in input.Gestures)
                    {
                        switch (gestureSample.GestureType)
                        {
                            case GestureType.Pinch:
                                Vector2 delta1 = gestureSample.Delta;
                                Vector2 delta2 = gestureSample.Delta2;
                                Vector2 newPos1 = gestureSample.Position;
                                Vector2 newPos2 = gestureSample.Position2;

                                float scaleFactor = PinchZoom.GetScaleFactor(newPos1, newPos2, delta1, delta2, 0.5f);
                                Vector2 translationDelta = PinchZoom.GetTranslationDelta(newPos1, newPos2,
                                    delta1, delta2, Camera.Position, Camera.Zoom,
                                    scaleFactor, Camera);

                                // A pinch also delays the eased return to centre on the completed
                                // puzzle.
                                zoomPanWaitTime = zoomPanWaitTimeMax;

                                float wantedZoom = 0f;
                                wantedZoom = MathHelper.Clamp(Camera.Zoom.X * scaleFactor,
                                    (minXtraZoom * GameSettings.Global.DPIScale),
                                    (maxXtraZoom * GameSettings.Global.DPIScale));

                                float wantedZoomMin = (minXtraZoom * GameSettings.Global.DPIScale);
                                float wantedZoomMax = (maxXtraZoom * GameSettings.Global.DPIScale);
                                if (!(wantedZoom <= wantedZoomMin && Camera.Zoom.X <= wantedZoomMin)
                                    && !(wantedZoom >= wantedZoomMax && Camera.Zoom.X >= wantedZoomMax))
                                {
                                    // only if we are not past the limit
                                    Camera.PositionX += translationDelta.X;
                                    Camera.PositionY += translationDelta.Y;
                                }

                                if (wantedZoom != Camera.Zoom.X)
                                    Camera.Zoom = new Vector2(wantedZoom);


                                // The camera is clamped to the field on the next Update, and any
                                // pending drag scroll is dropped.
                                fixCameraPosition = true;

                                if (scaleFactor < 1.02f && scaleFactor > 0.98f && translationDelta.Length() > 5)
                                    doNotAllowTapSelect = false;

                                scrollSpeed = Vector2.Zero;

                                hasZoomIn = true;
                                break;
                        }
                    }

                    // Drag-lift and one-finger pan run only when neither the panel nor a pinch
                    // used this frame.
                    if (!toolBarHandledInput && !doNotAllowTapSelect && !hasZoomIn)
                    {
                        // check if we are allready selecting this piece, in which case allow drag and drop picking up
                        bool cursorOnSameTileAsSelected = false;

                        // Tests whether the pointer is on the cell already selected; if so, the
                        // drag-lift and the pan below leave it alone.
                        if (SelectedTile != -1)
                        {
                            Vector2 mP = (input.GetMousePosition() - Camera.ScreenCenter) / Camera.Zoom.X
                                                    + Camera.Position
                                                    + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                            if (mP.X >= 0f && mP.Y >= 0f)
                            {
                                if ((int)(mP.X / CurrentPuzzle.TileSize[0]) == SelectedCordinates.X
                                    && (int)(mP.Y / CurrentPuzzle.TileSize[1]) == SelectedCordinates.Y)
                                {
                                    cursorOnSameTileAsSelected = true;
                                }
                            }
                        }

                        // Without the select-first setting, dragging more than Scale pixels from
                        // the press point over a movable tile lifts it directly: it becomes
                        // selected and dragged and leaves the panel's list.
                        if (!GameSettings.Global.Controls_RequireTilesToBeSelected && !GameplayScreen.IsPuzzleComplete)
                        {
                            if (!cursorOnSameTileAsSelected || SelectedTile == -1)
                            {
                                if (!IsPlacingImage && input.IsMouseDown() && Vector2.Distance(input.GetMousePosition(), mouseDownPosition) > 1f * GameSettings.Global.Scale)
                                {
                                    Point newCo;
                                    Vector2 mP = (input.GetMousePosition() - Camera.ScreenCenter) / Camera.Zoom.X
                                                            + Camera.Position
                                                            + new Vector2(CurrentPuzzle.TileSize[0] * .5f, CurrentPuzzle.TileSize[1] * .5f);
                                    if (mP.X < 0f || mP.Y < 0f)
                                    {
                                        newCo = new Point(-1, -1);
                                    }
                                    else
                                    {
                                        newCo = new Point((int)(mP.X / CurrentPuzzle.TileSize[0]), (int)(mP.Y / CurrentPuzzle.TileSize[1]));
                                    }

                                    if (newCo.X >= 0 && GameSettings.GridSize.X > newCo.X && newCo.Y >= 0 && GameSettings.GridSize.Y > newCo.Y
                                        && CurrentPuzzle.SavedPuzzle.Tiles[newCo.X][newCo.Y] >= 0
                                        && (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null
                                        && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID
                                        && IsInTurnTileList(CurrentPuzzle.SavedPuzzle.Tiles[newCo.X][newCo.Y])))
                                    {
                                        SelectedCordinates = newCo;
                                        SelectedTile = CurrentPuzzle.SavedPuzzle.Tiles[SelectedCordinates.X][SelectedCordinates.Y];
                                        selectedTileAnim = 1f;
                                        cursorOnSameTileAsSelected = true;

                                        PlacingImageIndex = CurrentPuzzle.SavedPuzzle.Tiles[newCo.X][newCo.Y];
                                        PlacingImageMovedATile = true;
                                        IsPlacingImage = true;
                                        PlacingImageDragedEnough = true;
                                        ((TilesToolPanel)toolPanels[0]).RemoveImage(GameplayScreen.PlacingImageIndex);
                                    }
                                }
                            }
                        }

                        // Operator precedence groups this as (no selected tile under the pointer
                        // and not dragging and select-first on) or middle button or right button;
                        // only then does a drag pan the camera.
                        if ((SelectedTile == -1 || !cursorOnSameTileAsSelected)
                            && (!IsPlacingImage && GameSettings.Global.Controls_RequireTilesToBeSelected)
                            || input.IsMouseMiddleDown()
                            || input.IsMouseRightDown())
                        {
                            // Movement counts only while touch is down this frame and the previous
                            // one; dividing by zoom turns screen pixels into world units, so 10
                            // pixels at zoom 0.5 scrolls 20 units.
                            if (SharedClasses.InputStateBase.TouchStates[0].TouchDown && SharedClasses.InputStateBase.TouchStates[0].LastDown
                                || input.IsMouseMiddleDown()
                                || input.IsMouseRightDown())
                            {
                                // move camera
                                zoomPanWaitTime = zoomPanWaitTimeMax;
                                scrollSpeed = new Vector2(InputStateBase.TouchStates[0].Movement.X / Camera.Zoom.X, InputStateBase.TouchStates[0].Movement.Y / Camera.Zoom.Y);
                            }
                        }
                    }

                    // Back or escape pauses unless a message is showing; otherwise the on-screen
                    // button, start or escape pause once the button has begun to show.
                    if (!IsExiting)
                    {
                        if (!GameplayScreen.stringMessageOn && (input.IsNewButtonPress(Buttons.Back) || input.IsNewKeyPress(Keys.Escape)))
                        {
                            PressedPause();
                        }
                        else
                        {
                            if (pauseButton_alpha > 0f)
                            {
                                bool doClick = false;
                                if (TransitionAlpha == 1f && input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, pauseButton_rectangle))
                                {
                                    doClick = true;
                                }

                                if (doClick
                                    || input.IsNewButtonPress(Buttons.Start, GameSettings.Global.Host)
                                    || input.IsNewKeyPress(Keys.Escape))
                                {
                                    // The button pauses only when the screen manager holds two or
                                    // three screens.
                                    bool isOpeningLastMenu = ScreenManager.NrOfScreens() == 3 || ScreenManager.NrOfScreens() == 2;

                                    if (isOpeningLastMenu)
                                        PressedPause();
                                }
                            }
                        }


                        // Turn press, handled only when fully transitioned in. If the wait button
                        // is fully shown, the score overlay replays; if the play button is fully
                        // shown and it is this player's turn, the placed turn pieces are checked,
                        // scored and sent.
                        if (turn_playBtnClicked)
                        {
                            if (TransitionAlpha == 1f)
                            {
                                if (turn_waitButton_alpha == 1f)
                                {
                                    nextPlayerUpAnimTime = 0f;
                                    isNextPlayerUpAnim = true;
                                    GameplayScreen.stringMessageOn = true;
                                    GameplayScreen.stringMessageWait = 2f;
                                    GameplayScreen.stringMessage = null;
                                }
                                else if (turn_playButton_alpha == 1f && GameSettings.Global.Turn_CurrentData != null &&
                                    GameSettings.Global.Turn_CurrentData.turnInfo != null &&
                                    GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID)
                                {
                                    // send it
                                    int nextPlayerUp = GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[0];
                                    // The next player is the ID after this one; the loop stops
                                    // before the last entry, so when this player is last or not
                                    // found the first ID is used. With two players, the first
                                    // sends to the second and the second to the first.
                                    for (int i = 0; i < GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs.Length - 1; i++)
                                        if (GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[i] == GameSettings.Global.OnlineUserID)
                                            nextPlayerUp = GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[i + 1];

                                    int wasScore = 0;
                                    // Scores are kept per player slot: slot 0 when this player is
                                    // the first ID, otherwise slot 1.
                                    int myScoreIndex = GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.OnlineUserID ? 0 : 1;
                                    turn_lastScore = GameSettings.Global.Turn_CurrentData.turnInfo.scores[myScoreIndex];

                                    // check piece really
                                    UpdateSavedValues();

                                    // Each turn piece is tested against its correct cell. A wrong
                                    // one is removed from the grid and recorded with its cell and
                                    // rotation for the red fade in Draw; a right one scores a
                                    // point and leaves the turn list. Iterating an array copy lets
                                    // the loop remove from the list.
                                    incorrectPieceIndex.Clear();
                                    incorrectPieceCordinates.Clear();
                                    incorrectPieceRotation.Clear();
                                    foreach (int tileIndex in turn_puzzlePieceIndex.ToArray())
                                    {
                                        if (!((TilesToolPanel)toolPanels[0]).IsPieceInPosition(PictureTiles[tileIndex].TilePosition.X, PictureTiles[tileIndex].TilePosition.Y))
                                        {
                                            // remove all incorrect tiles on the grid
                                            for (int i = 0; i < CurrentPuzzle.SavedPuzzle.Tiles.Length; i++)
                                                for (int j = 0; j < CurrentPuzzle.SavedPuzzle.Tiles[0].Length; j++)
                                                {
                                                    if (CurrentPuzzle.SavedPuzzle.Tiles[i][j] == tileIndex)
                                                    {
                                                        CurrentPuzzle.SavedPuzzle.Tiles[i][j] = -1;

                                                        incorrectPieceCordinates.Add(new Point(i, j));
                                                        incorrectPieceRotation.Add(PictureTiles[tileIndex].Rotation);
                                                        incorrectPieceAnimTime = incorrectPieceAnimTimeMax;
                                                        incorrectPieceIndex.Add(tileIndex);
                                                        // break ends only the row loop; later columns are
                                                        // still scanned.
                                                        break;
                                                    }
                                                }

                                            CurrentPuzzle.SavedPuzzle.Tiles[PictureTiles[tileIndex].TilePosition.X][PictureTiles[tileIndex].TilePosition.Y] = -1;


                                        }
                                        else
                                        {
                                            // points
                                            wasScore++;
                                            turn_puzzlePieceIndex.Remove(tileIndex);
                                            GameSettings.Global.Turn_CurrentData.turnInfo.scores[myScoreIndex]++;
                                        }
                                    }

                                    // Refills the turn list for the next turn before the state is
                                    // serialised and sent.
                                    TrySetRandomMultiplayerTiles(true);

                                    // Sends the points gained, whether the grid is full, the next
                                    // player and the serialised state. nextupUserID is then set to
                                    // -1 locally, which locks this player's controls until the
                                    // next poll.
                                    GameSettings.Global.GlobalServices_Turn_Played(
                                        multiplayer_ID, wasScore, 0, CurrentPuzzle.SavedPuzzle.PercentComplete(CurrentPuzzle) == 100f,
                                        nextPlayerUp, GameSettings.Global.Turn_WriteValuesToDataString());
                                    multiplayer_getOnlineInfoTime = multiplayer_getOnlineInfoTimeMax;
                                    GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID = -1;

                                    // Rebuilds tiles and panel from the grid as changed by the
                                    // check above.
                                    ResetToolbarAndTiles();

                                    nextPlayerUpAnimTime = 1f;
                                    isNextPlayerUpAnim = true;
                                    GameplayScreen.stringMessageOn = true;
                                    GameplayScreen.stringMessageWait = 2.5f;
                                    GameplayScreen.stringMessage = null;
                                    SelectedTile = -1;

                                    // A full grid ends the game: the win overlay replaces the turn
                                    // overlay and stays for 5 seconds.
                                    if (CurrentPuzzle.SavedPuzzle.PercentComplete(CurrentPuzzle) == 100f)
                                    {
                                        isNextPlayerUpAnim = false;
                                        GameplayScreen.IsPuzzleComplete = true;
                                        stringMessageWait = 5f;
                                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.capture_flag);
                                    }
                                }
                            }
                            turn_playBtnClicked = false;
                        }
                    }
                }
                else
                {
                    if ((input.IsNewButtonPress(Buttons.Back, GameSettings.Global.Host)
                        || input.IsNewButtonPress(Buttons.B, GameSettings.Global.Host)
                        || input.IsNewButtonPress(Buttons.A, GameSettings.Global.Host)
                        || input.IsNewKeyPress(Keys.Escape))
                        && stringMessageOn)
                        stringMessageOn = false;
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Back or pause action. After completion it may add a full-screen ad on Android API levels
        /// below 11, may ask once for a rating, and then leaves as if Exit had been chosen. Before
        /// completion it opens a pause menu wired to exit and reset, unless one is already open.
        /// </summary>
        private void PressedPause()
        {
            if (IsPuzzleComplete)
            {
                if ((int)Build.VERSION.SdkInt < 11
                            && !ScreenManager.ContainsScreen(typeof(FullAdScreen)))
                    ScreenManager.AddScreen(new FullAdScreen());

                // The rating request appears only in single-player on the puzzle whose name
                // matches the third item of the first list, and only once, since a
                // shared-preference flag is stored right after the box is shown. Errors in this
                // path are swallowed, so leaving still follows.
                if (multiplayer_ID < 0 && CurrentPuzzle != null && CurrentPuzzle.Name != null
                    && GameSettings.PuzzleLists[0].PuzzleItems[2].Name == CurrentPuzzle.Name)
                {// ask the user to rate it
                    try
                    {
                        ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(
                                                            Microsoft.Xna.Framework.Game.Activity.ApplicationContext);
                        if (!prefs.GetBoolean("Rating_hasReminded", false))
                        {
                            string title = string.Format(SharedClasses.StringsBase.Get("rate_title"), ProjectSettings.GameTitle);

                            SharedClasses.MessageBox.Show(SharedClasses.StringsBase.Get("rate_text"),
                                title,
                                new EventHandler<SharedClasses.MessageBoxEventArgs>(
                                (object s, SharedClasses.MessageBoxEventArgs args) =>
                                {

                                    // OK opens a view intent for a store link built from the app's
                                    // package name.
                                    if (args.Result == SharedClasses.MessageBoxResult.OK)
                                    {
                                        string link = "https://play.google.com/store/apps/details?id=" + Microsoft.Xna.Framework.Game.Activity.PackageName;
                                        Microsoft.Xna.Framework.Game.Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(link)));
                                    }
                                }), SharedClasses.MessageBoxButton.OKCancel);

                            // Get the SharedPreferences editor
                            ISharedPreferencesEditor editor = prefs.Edit();

                            editor.PutBoolean("Rating_hasReminded", true);

                            // Commit the changes
                            editor.Commit();
                        }
                    }
                    catch { }
                }

                pms_ExitGameEH(this, new SharedClasses.PlayerIndexEventArgs(GameSettings.Global.Host));
            }
            else
            {
                if (!ScreenManager.ContainsScreen(typeof(PauseMenuScreen)))
                {
                    PauseMenuScreen pauseScreen = new PauseMenuScreen(GameSettings.Global.Host);
                    pauseScreen.ExitGameEH += new EventHandler<PlayerIndexEventArgs>(pms_ExitGameEH);
                    pauseScreen.ResetGameEH += new EventHandler<PlayerIndexEventArgs>(pms_ResetGameEH);

                    this.ScreenManager.AddScreen(pauseScreen);
                }
            }
        }
        #endregion
        #region Private Play Methods

        /// <summary>
        /// Copies each tile's live rotation into TileRotations, with 0 for empty or out-of-range
        /// cells. On completion it records the best time overall and for the current shape set,
        /// where 0 means no time yet. Example: TimePlayed 900 with a best of 1200 stores 900, and
        /// with a best of 0 it also stores 900.
        /// </summary>
        private void UpdateSavedValues()
        {
            if (CurrentPuzzle.SavedPuzzle == null || CurrentPuzzle.SavedPuzzle.Tiles == null)
                return;

            for (int i = 0; i < GameSettings.GridSize.X; i++)
                for (int j = 0; j < GameSettings.GridSize.Y; j++)
                {
                    if (CurrentPuzzle.SavedPuzzle.Tiles[i][j] >= 0 && CurrentPuzzle.SavedPuzzle.Tiles[i][j] < PictureTiles.Count)
                        CurrentPuzzle.SavedPuzzle.TileRotations[i][j] = PictureTiles[CurrentPuzzle.SavedPuzzle.Tiles[i][j]].Rotation;
                    else
                        CurrentPuzzle.SavedPuzzle.TileRotations[i][j] = 0f;
                }

            if (IsPuzzleComplete)
            {
                if (CurrentPuzzle.SavedPuzzle.BestTimePlayed == 0 || CurrentPuzzle.SavedPuzzle.TimePlayed < CurrentPuzzle.SavedPuzzle.BestTimePlayed)
                    CurrentPuzzle.SavedPuzzle.BestTimePlayed = CurrentPuzzle.SavedPuzzle.TimePlayed;

                // Per-shape best times are kept only for shape sets that have a slot in the array.
                if (CurrentPuzzle.SavedPuzzle.Shape_BestTimePlayed.Length > CurrentPuzzle.SavedPuzzle.ShapeTileSet)
                    if (CurrentPuzzle.SavedPuzzle.Shape_BestTimePlayed[CurrentPuzzle.SavedPuzzle.ShapeTileSet] == 0 || CurrentPuzzle.SavedPuzzle.TimePlayed < CurrentPuzzle.SavedPuzzle.Shape_BestTimePlayed[CurrentPuzzle.SavedPuzzle.ShapeTileSet])
                        CurrentPuzzle.SavedPuzzle.Shape_BestTimePlayed[CurrentPuzzle.SavedPuzzle.ShapeTileSet] = CurrentPuzzle.SavedPuzzle.TimePlayed;
            }
        }

        /// <summary>
        /// Saves rotations and best times first so the reset keeps them, then clears the grid,
        /// rebuilds tiles and panel, and shows a reset message for 2 seconds.
        /// </summary>
        private void ResetPuzzle()
        {
            UpdateSavedValues();
            CurrentPuzzle.SavedPuzzle.Reset(GameSettings.GridSize);
            CurrentPuzzle.UpdateValues();

            ResetToolbarAndTiles();

            GameplayScreen.stringMessageOn = true;
            GameplayScreen.stringMessageWait = 2f;
            GameplayScreen.stringMessage = SharedClasses.StringsBase.Get("msg_puzzlereset");
        }

        /// <summary>
        /// Reset chosen in the pause menu: with shaped pieces on a puzzle already solved once, the
        /// player first picks a shape set; otherwise the puzzle resets at once.
        /// </summary>
        void pms_ResetGameEH(object sender, PlayerIndexEventArgs e)
        {
            if (GameSettings.Global.UseShapedPieces && CurrentPuzzle.SavedPuzzle.BestTimePlayed > 0)
            {
                TileShapeMessageScreen shapeMessage = new TileShapeMessageScreen(
                                            GameplayScreen.CurrentPuzzle, true, false);
                shapeMessage.Accepted += new EventHandler<TileShapeMessageScreen.TileShapeMessageEventArgs>(shapeMessage_Accepted);
                this.ScreenManager.AddScreen(shapeMessage);
            }
            else
            {
                ResetPuzzle();
            }
        }

        /// <summary>
        /// A different shape set restarts the session through a loading screen with reset
        /// requested, because the masks and JigSize depend on the set; the same set just resets in
        /// place.
        /// </summary>
        void shapeMessage_Accepted(object sender, TileShapeMessageScreen.TileShapeMessageEventArgs e)
        {
            int wantedTileShapeIndex = e.ShapeName;
            int currentTileShapeIndex = CurrentPuzzle.SavedPuzzle.ShapeTileSet;

            if (wantedTileShapeIndex != currentTileShapeIndex)
            {// change shapes
                // Zero transition time makes this screen leave at once, before the loading screen
                // is added.
                this.TransitionOffTime = 0f;
                ExitScreen();


                PuzzleListItem puzzle = e.PuzzleListItem;
                puzzle.SavedPuzzle.ShapeTileSet = e.ShapeName;

                this.ScreenManager.AddScreen(new LoadingScreen(puzzle, true));

            }
            else
                ResetPuzzle();
        }

        // Exit Game event on the pause menu screen
        void pms_ExitGameEH(object sender, PlayerIndexEventArgs e)
        {

            // update values
            UpdateSavedValues();

            // Single-player progress is saved locally with a backup and to the cloud when needed;
            // turn-based sessions skip that and refresh the game list instead.
            CurrentPuzzle.UpdateValues();

            // save
            if (multiplayer_ID < 0)
            {
                GameSettings.Global.SaveRequest(true, GameSettingsBase.SaveTypeEnum.Normal_Backup);
                GameSettings.Global.SaveInCloudIfNeeded();
            }

            fireWorks.Reset();
            ExitScreen();

            if (multiplayer_ID < 0)
            {
                // A completed single-player puzzle opens its info screen after leaving, unless one
                // is already open.
                if (GameplayScreen.IsPuzzleComplete && !ScreenManager.ContainsScreen(typeof(PuzzleInfoScreen)))
                    ScreenManager.AddScreen(new PuzzleInfoScreen(GameplayScreen.CurrentPuzzle, false));
            }
            else
            {
                GameSettings.Global.GlobalServices_Turn_GetGames(true, true);
            }

            // A full-screen ad follows when ads are enabled and none is already open.
            if (AdHelperBase.Current != null
                && AdHelperBase.Current.DisplayAds
                    && !ScreenManager.ContainsScreen(typeof(FullAdScreen)))
                ScreenManager.AddScreen(new FullAdScreen());
        }

        /// <summary>
        /// Fills turn_puzzlePieceIndex toward a target count from the front of the tile panel's
        /// list. Outside sending it first drops entries the panel no longer lists. The target is
        /// min(6, max(1, min(n, n/5))), where n is the panel count plus, when sending, the turn
        /// list: n = 23 gives 4, n = 3 gives 1, n = 40 gives 6. New entries come from panel
        /// positions starting at the current list length and already listed ones are skipped, so
        /// the list can end shorter than the target.
        /// </summary>
        private void TrySetRandomMultiplayerTiles(bool _onSend)
        {
            // Nothing changes when the panel list is empty.
            if (((TilesToolPanel)toolPanels[0]).TileList.Count > 0) // just to kind of make sure
            {
                if (!_onSend)
                {
                    for (int i = turn_puzzlePieceIndex.Count - 1; i >= 0; i--)
                    {
                        if (!((TilesToolPanel)toolPanels[0]).TileList.Contains(turn_puzzlePieceIndex[i]))
                            turn_puzzlePieceIndex.Remove(turn_puzzlePieceIndex[i]);
                    }
                }

                int localTileListCount = _onSend ? ((TilesToolPanel)toolPanels[0]).TileList.Count + turn_puzzlePieceIndex.Count : ((TilesToolPanel)toolPanels[0]).TileList.Count;

                // handle tiles
                int wantedCandidatesAtOneGame = Math.Min(6, Math.Max(1, Math.Min(localTileListCount, (localTileListCount / 5))));
                for (int i = turn_puzzlePieceIndex.Count; i < wantedCandidatesAtOneGame; i++)
                {
                    int tile = ((TilesToolPanel)toolPanels[0]).TileList[i];
                    if (!turn_puzzlePieceIndex.Contains(tile))
                        turn_puzzlePieceIndex.Add(tile);
                }
            }
        }

        /// <summary>
        /// Linear search of the turn list; the list is null in single-player, so callers test
        /// multiplayer_ID first.
        /// </summary>
        public static bool IsInTurnTileList(int tileIndex)
        {
            for (int i = 0; i < turn_puzzlePieceIndex.Count; i++)
                if (turn_puzzlePieceIndex[i] == tileIndex)
                    return true;

            return false;
        }
        #endregion

        #region Multi-Pictures
        /// <summary>
        /// Starts a background thread that finishes the avatar's content load and asks for a new
        /// avatar description when needed. The flag is set before the thread starts and cleared at
        /// its end, errors included, so Update never starts a second loader while one runs.
        /// </summary>
        private void LoadAvatar()
        {
            isRunningAvatarLoadThread = true;
            new Thread(new ThreadStart(delegate
            {
                try
                {
                    if (avatar != null)
                    {
                        if (!avatar.IsLoadComplete || avatar.NeedsNewAvatar)
                        {
                            if (!avatar.IsLoadComplete)
                            {
                                avatar.LoadContent(ScreenManager.Content, ScreenManager.GraphicsDevice);
                            }

                            if (avatar.NeedsNewAvatar)
                            {
                                avatar.BeginGetAvatarDescription(true);
                            }
                        }
                    }
                }
                catch { }

                isRunningAvatarLoadThread = false;
            })).Start();
        }
        /// <summary>
        /// Frames left to skip before PreRender composites the layers again.
        /// </summary>
        int drawsTilNextPreRender = 0;
        /// <summary>
        /// Whether the latest new press landed on the grid rather than the panel; read by the
        /// fresh-tap test in HandleInput.
        /// </summary>
        bool lastNewTouchOnGrid;
        /// <summary>
        /// Composites layered pictures into preRenderedPuzzle before the frame is drawn. It redraws
        /// when not dragging at performance level -1 or above, when the skip counter has run out,
        /// or when the target lost its contents; otherwise it counts down. Dragging below level 0
        /// skips 1 frame and any level below -1 skips 2, so at level -2 it composites one frame in
        /// three.
        /// </summary>
        public override void PreRender(float elapsedTime)
        {
            if (useMultiTextures)
            {
                if (!IsPlacingImage && GameSettings.PerformanceLevel >= -1 || (!(drawsTilNextPreRender > 0 && !preRenderedPuzzle.IsContentLost)))
                {
                    if (IsPlacingImage && GameSettings.PerformanceLevel < 0)
                    {
                        drawsTilNextPreRender = 1;
                    }
                    if (GameSettings.PerformanceLevel < -1)
                    {
                        drawsTilNextPreRender = 2;
                    }
                    // The avatar is rendered before the layers, which receive it when they draw.
                    if (avatar != null)
                        avatar.Render();

                    DrawingManager.RenderTargetManager.SwitchTo(preRenderedPuzzle);

                    ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null);


                    foreach (PuzzleLayer puzzleLayer in puzzleLayers)
                        puzzleLayer.Draw(elapsedTime, ScreenManager.SpriteBatch, avatar);

                    ScreenManager.SpriteBatch.End();
                }
                else
                {
                    drawsTilNextPreRender--;
                }
            }

            base.PreRender(elapsedTime);
        }
        #endregion

        #region Update
        /// <summary>
        /// Per-frame logic, mostly run only when this screen has focus and is not covered. It
        /// applies service refreshes and polls in turn-based mode, runs the tutorial and avatar,
        /// advances play time and the panel until completion, eases camera and zoom and fires
        /// fireworks after completion, applies drag scroll and clamps the camera, and fades the
        /// message, grid lines, misplaced-tile outlines, pause and turn buttons.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // This shape reload runs even while the screen is covered.
            if (ReloadWithCurrentShapeTileSet && multiplayer_ID >= 0)
            {
                if (GameSettings.Global.UseShapedPieces)
                    LoadTileShapeContent();
                ReloadWithCurrentShapeTileSet = false;
            }
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                // A refresh rebuilds tiles and panel; if it is now this player's turn, the turn
                // overlay plays for 1.5 seconds, a new turn list is chosen, and a full grid ends
                // the game.
                if (RefreshToolPanel)
                {
                    GetGameFailed = false;
                    ResetToolbarAndTiles();
                    RefreshToolPanel = false;
                    if (multiplayer_ID >= 0 && GameSettings.Global.Turn_CurrentData != null &&
                        GameSettings.Global.OnlineUserID == GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID)
                    {
                        // animation of next player up
                        nextPlayerUpAnimTime = 1f;
                        isNextPlayerUpAnim = true;
                        GameplayScreen.stringMessageOn = true;
                        GameplayScreen.stringMessageWait = 1.5f;
                        GameplayScreen.stringMessage = null;

                        TrySetRandomMultiplayerTiles(false);

                        if (CurrentPuzzle.SavedPuzzle.PercentComplete(CurrentPuzzle) == 100f)
                        {
                            isNextPlayerUpAnim = false;
                            GameplayScreen.IsPuzzleComplete = true;
                            stringMessageWait = 5f;
                            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.capture_flag);
                        }
                    }
                }
                else if (multiplayer_ID >= 0)
                {
                    if (GetGameFailed)
                    {
                        GetGameFailed = false;
                        ExitScreen();
                        return;
                    }

                    if (!IsExiting)
                    {
                        multiplayer_getOnlineInfoTime -= elapsedTime;
                        // Precedence groups this as (timer expired and data present and not this
                        // player's turn) or (no data and no web request in progress): it polls
                        // every 30 seconds while waiting, and on every frame while no data has
                        // arrived and nothing is pending.
                        if (multiplayer_getOnlineInfoTime < 0f
                            && GameSettings.Global.Turn_CurrentData != null && GameSettings.Global.OnlineUserID != GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID
                            || GameSettings.Global.Turn_CurrentData == null && GameSettings.Global.CurrentWebServiceUserAction == GameSettings.WebServiceUserAction.none)
                        {
                            multiplayer_getOnlineInfoTime = multiplayer_getOnlineInfoTimeMax;
                            GameSettings.Global.GlobalServices_Turn_GetGame(multiplayer_ID, false, false);
                        }

                        // decrease anim time
                        if (incorrectPieceAnimTime > 0f)
                            incorrectPieceAnimTime = Math.Max(0f, incorrectPieceAnimTime - elapsedTime);
                    }
                }

                // The tutorial runs until done and clears open requests while it runs.
                if (helpVideo != null)
                {
                    OpenHelpVideo = false;
                    helpVideo.Update(elapsedTime);
                    if (helpVideo.IsDone)
                        helpVideo = null;
                }
                else if (OpenHelpVideo)
                {
                    helpVideo = new Arranger.Helpers.HelpVideo();
                }

                // The pause or continue button fades in over one second only after completion;
                // before that its alpha stays 0.
                if (IsPuzzleComplete)
                    pauseButton_alpha = Math.Min(1f, pauseButton_alpha + elapsedTime);

                // The avatar reloads on a background thread whenever it lacks content or needs a
                // new description.
                if (puzzleLayers != null && puzzleLayers.ContainsAvatarLayer)
                {
                    bool needLoadAvatar = false;
                    if (avatar != null)
                    {
                        avatar.Update(elapsedTime);
                        if (avatar.NeedsNewAvatar || !avatar.IsLoadComplete)
                            needLoadAvatar = true;
                    }

                    if (needLoadAvatar)
                    {
                        if (!isRunningAvatarLoadThread)
                            LoadAvatar();
                    }
                }

                // Play time counts only while unsolved, with no tutorial and the help overlay
                // closed. TimeSpan ticks are 100 ns, so a 0.016 s frame adds 160,000 ticks.
                if (!IsPuzzleComplete && helpVideo == null)
                {
                    if (!displayControls)
                    {
                        // update time
                        long ticksForUpdate = TimeSpan.FromSeconds(elapsedTime).Ticks;
                        CurrentPuzzle.SavedPuzzle.TimePlayed += ticksForUpdate;

                        toolPanels.Update(elapsedTime);
                    }

                    // The multiplayer edition keeps the camera pinned on the field centre during
                    // play.
                    if (GameSettings.MultiplayerEdition)
                    {
                        Camera.Position = new Vector2(puzzleTexture.Width * .5f - GameSettings.TileSize.X * .5f, puzzleTexture.Height * .5f - GameSettings.TileSize.Y * .5f);
                    }
                }
                else if (IsPuzzleComplete)
                {
                    // After completion the left stick pans and the triggers zoom between minZoom
                    // and 1.25 times DPIScale. Two seconds after the last manual move the camera
                    // eases back to the field centre at 10 plus half the remaining distance per
                    // second, and zoom moves by 1 per second toward 90 percent of the screen fit.
                    float playFieldWidth = puzzleTexture.Width;
                    float playFieldHeight = puzzleTexture.Height;
                    if (CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                    {
                        playFieldWidth = puzzleTexture.Height;
                        playFieldHeight = puzzleTexture.Width;
                    }

                    #region Gamepad camera control
                    GamePadState gPs = GamePad.GetState((PlayerIndex)GameSettings.Global.Host);
                    if (gPs.ThumbSticks.Left != Vector2.Zero)
                    {
                        Camera.Position = new Vector2(Camera.Position.X + gPs.ThumbSticks.Left.X * elapsedTime * 100f,
                            Camera.Position.Y + gPs.ThumbSticks.Left.Y * elapsedTime * -100f);

                        zoomPanWaitTime = zoomPanWaitTimeMax;
                    }
                    else if (zoomPanWaitTime == 0f)
                    {
                        if (Camera.Position.X != playFieldWidth * .5f - GameSettings.TileSize.X * .5f
                            || Camera.Position.Y != playFieldHeight * .5f - GameSettings.TileSize.Y * .5f)
                        {
                            float wantedSpeed = 10f + Vector2.Distance(Camera.Position, new Vector2(playFieldWidth * .5f - GameSettings.TileSize.X * .5f,
                                playFieldHeight * .5f - GameSettings.TileSize.Y * .5f)) * .5f;
                            if (Camera.Position.X > playFieldWidth * .5f - GameSettings.TileSize.X * .5f)
                                Camera.PositionX = Math.Max(playFieldWidth * .5f - GameSettings.TileSize.X * .5f, Camera.Position.X - elapsedTime * wantedSpeed);
                            if (Camera.Position.X < playFieldWidth * .5f - GameSettings.TileSize.X * .5f)
                                Camera.PositionX = Math.Min(playFieldWidth * .5f - GameSettings.TileSize.X * .5f, Camera.Position.X + elapsedTime * wantedSpeed);
                            if (Camera.Position.Y > playFieldHeight * .5f - GameSettings.TileSize.Y * .5f)
                                Camera.PositionY = Math.Max(playFieldHeight * .5f - GameSettings.TileSize.Y * .5f, Camera.Position.Y - elapsedTime * wantedSpeed);
                            if (Camera.Position.Y < playFieldHeight * .5f - GameSettings.TileSize.Y * .5f)
                                Camera.PositionY = Math.Min(playFieldHeight * .5f - GameSettings.TileSize.Y * .5f, Camera.Position.Y + elapsedTime * wantedSpeed);
                        }
                    }

                    if (gPs.Triggers.Left > 0f || gPs.Triggers.Right > 0f)
                    {
                        if (gPs.Triggers.Left > 0f)
                            Camera.Zoom = new Vector2(Math.Max(minZoom * GameSettings.Global.DPIScale, Camera.Zoom.X - gPs.Triggers.Left * elapsedTime));
                        else if (gPs.Triggers.Right > 0f)
                            Camera.Zoom = new Vector2(Math.Min(1.25f * GameSettings.Global.DPIScale, Camera.Zoom.X + gPs.Triggers.Right * elapsedTime));

                        zoomPanWaitTime = zoomPanWaitTimeMax;
                    }
                    else if (zoomPanWaitTime == 0f)
                    {
                        // Example: a 1280x720 screen and a 1000x600 field give 1152/1000 = 1.152
                        // and 648/600 = 1.08, so the target zoom is 1.08.
                        float wantedZoomX = GameSettings.Global.screenResolution.X * .9f / playFieldWidth;
                        float wantedZoomY = GameSettings.Global.screenResolution.Y * .9f / playFieldHeight;
                        float wantedZoom = Math.Min(wantedZoomX, wantedZoomY);

                        if (Camera.Zoom.X > wantedZoom)
                            Camera.Zoom = new Vector2(Math.Max(wantedZoom, Camera.Zoom.X - elapsedTime));
                        if (Camera.Zoom.X < wantedZoom)
                            Camera.Zoom = new Vector2(Math.Min(wantedZoom, Camera.Zoom.X + elapsedTime));
                    }

                    zoomPanWaitTime = Math.Max(0f, zoomPanWaitTime - elapsedTime);

                    #endregion


                    // Two firework particles every second while the puzzle is complete.
                    explosionWait -= elapsedTime;
                    if (explosionWait <= 0f)
                    {
                        this.fireWorks.AddParticle(Vector2.Zero);
                        this.fireWorks.AddParticle(Vector2.Zero);
                        explosionWait = 1f;
                    }
                }
                // Drag scroll from HandleInput is applied once and then zeroed.
                if (scrollSpeed.Length() > 0f)
                {
                    Camera.Position += scrollSpeed;
                    scrollSpeed = Vector2.Zero;

                    fixCameraPosition = true;
                }

                // Keeps the camera centre within half a tile outside the grid edges: with
                // 100-pixel tiles and 10 columns, X stays in [-50, 950].
                if (fixCameraPosition)
                {

                    Vector2 camPos = Camera.Position;
                    Vector2 oldCamPos = camPos;

                    if (camPos.X < -(GameSettings.TileSize.X * .5f)) camPos.X = -(GameSettings.TileSize.X * .5f);
                    if (camPos.X > (GameSettings.TileSize.X * GameSettings.GridSize.X - GameSettings.TileSize.X * .5f))
                        camPos.X = (GameSettings.TileSize.X * GameSettings.GridSize.X - GameSettings.TileSize.X * .5f);
                    if (camPos.Y < -(GameSettings.TileSize.Y * .5f)) camPos.Y = -(GameSettings.TileSize.Y * .5f);
                    if (camPos.Y > (GameSettings.TileSize.Y * GameSettings.GridSize.Y - GameSettings.TileSize.Y * .5f))
                        camPos.Y = (GameSettings.TileSize.Y * GameSettings.GridSize.Y - GameSettings.TileSize.Y * .5f);

                    if (oldCamPos.X != camPos.X || oldCamPos.Y != camPos.Y)
                        Camera.Position = camPos;

                    fixCameraPosition = false;
                }
                fireWorks.Update(elapsedTime);

                Camera.Update(elapsedTime);

                // Single-player counts the grid as done when no cell is -1; in turn-based sessions
                // done stays false.
                bool done = true;
                if (multiplayer_ID < 0)
                {
                    for (int i = 0; i < GameSettings.GridSize.X; i++)
                        for (int j = 0; j < GameSettings.GridSize.Y; j++)
                        {
                            if (CurrentPuzzle.SavedPuzzle.Tiles[i][j] < 0)
                                done = false;
                        }
                }
                else
                {
                    done = false;
                }

                // Misplaced-tile outlines fade in at 2 per second while the grid is done, and fade
                // out otherwise.
                if ((done && !GameSettings.MultiplayerEdition) || displayIncorrectPeicesTime > 0f)
                {
                    displayIncorrectPeicesTime = Math.Max(0f, displayIncorrectPeicesTime - elapsedTime * 2f);
                    displayIncorrectPeicesAlpha = Math.Min(1f, displayIncorrectPeicesAlpha + elapsedTime * 2f);
                }
                else
                    displayIncorrectPeicesAlpha = Math.Max(0f, displayIncorrectPeicesAlpha - elapsedTime * 2f);

                // On completion the pause image switches once to the continue image.
                if (IsPuzzleComplete && !usingContinueBtn)
                {
                    pauseButtonDrawRequest.sourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_continue").SourceRectangle;
                    usingContinueBtn = true;
                }

                // Message fade-in: turn-based messages wait for the rejected-piece animation to
                // end and rise twice as fast during the turn overlay. At full opacity the overlay
                // animation and the wait timer count down, and once the timer passes 0 the message
                // closes, unless the help overlay is open before completion.
                if (stringMessageOn)
                {
                    if (multiplayer_ID >= 0)
                    {
                        if (incorrectPieceAnimTime <= 0f)
                        {
                            if (isNextPlayerUpAnim)
                                stringMessageAlpha = Math.Min(1f, stringMessageAlpha + elapsedTime * 2f);
                            else
                                stringMessageAlpha = Math.Min(1f, stringMessageAlpha + elapsedTime);
                        }
                    }
                    else
                        stringMessageAlpha = Math.Min(1f, stringMessageAlpha + elapsedTime);

                    if (stringMessageAlpha == 1f)
                    {
                        if (multiplayer_ID >= 0 && nextPlayerUpAnimTime > 0f)
                        {
                            int scoreMe;
                            bool amMeUp = GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID;
                            if (GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.OnlineUserID)
                            {
                                scoreMe = GameSettings.Global.Turn_CurrentData.turnInfo.scores[0];
                            }
                            else
                            {
                                scoreMe = GameSettings.Global.Turn_CurrentData.turnInfo.scores[1];
                            }

                            // When this player just gained points and is not next, the overlay
                            // runs at half speed, two seconds instead of one.
                            if (!IsPuzzleComplete && turn_lastScore != scoreMe && !amMeUp)
                                nextPlayerUpAnimTime = Math.Max(0f, nextPlayerUpAnimTime - elapsedTime * .5f);
                            else
                                nextPlayerUpAnimTime = Math.Max(0f, nextPlayerUpAnimTime - elapsedTime);
                        }

                        GameplayScreen.stringMessageWait -= elapsedTime;
                        if (GameplayScreen.stringMessageWait < 0f)
                        {
                            if (!displayControls || GameplayScreen.IsPuzzleComplete)
                                GameplayScreen.stringMessageOn = false;
                        }
                    }
                }
                // Fade-out; on reaching 0 it clears the overlay flag, the message text and the
                // help overlay.
                if (stringMessageAlpha > 0f && !GameplayScreen.stringMessageOn)
                {
                    if (multiplayer_ID >= 0 && isNextPlayerUpAnim)
                        stringMessageAlpha = Math.Max(0f, stringMessageAlpha - elapsedTime * 2f);
                    else
                        stringMessageAlpha = Math.Max(0f, stringMessageAlpha - elapsedTime);

                    if (stringMessageAlpha == 0f)
                    {
                        isNextPlayerUpAnim = false;
                        GameplayScreen.stringMessage = null;
                        displayControls = false;
                    }
                }

                // Grid lines fade in at 1 per second while dragging and out at 2 per second.
                if (GameplayScreen.IsPlacingImage)
                    gridAlpha = Math.Min(1f, gridAlpha + elapsedTime);
                else if (gridAlpha > 0f)
                    gridAlpha = Math.Max(0f, gridAlpha - elapsedTime * 2f);

                // Turn buttons: play shows once every tile on this turn's list is on the grid, at
                // once when the list is empty; wait shows whenever it is not this player's turn or
                // no turn data is present.
                if (multiplayer_ID >= 0)
                {
                    bool showTurnButton = false;
                    if (GameSettings.Global.Turn_CurrentData != null && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID)
                    {
                        // selected piece
                        int turn_piecesOnGrid = 0;
                        for (int i = 0; i < GameSettings.GridSize.X; i++)
                            for (int j = 0; j < GameSettings.GridSize.Y; j++)
                            {
                                int PictureTilesIndex = CurrentPuzzle.SavedPuzzle.Tiles[i][j];
                                if (PictureTilesIndex >= 0)
                                {
                                    for (int k = 0; k < turn_puzzlePieceIndex.Count; k++)
                                        if (PictureTilesIndex == turn_puzzlePieceIndex[k])
                                        {
                                            turn_piecesOnGrid++;
                                        }
                                }
                            }
                        if (turn_piecesOnGrid >= turn_puzzlePieceIndex.Count)
                            showTurnButton = true;
                    }


                    if (showTurnButton)
                        turn_playButton_alpha = Math.Min(1f, turn_playButton_alpha + elapsedTime);
                    else if (turn_playButton_alpha > 0f)
                        turn_playButton_alpha = Math.Max(0f, turn_playButton_alpha - elapsedTime * 2f);

                    if (GameSettings.Global.Turn_CurrentData == null || GameSettings.Global.Turn_CurrentData.turnInfo == null || GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID != GameSettings.Global.OnlineUserID)
                        turn_waitButton_alpha = Math.Min(1f, turn_waitButton_alpha + elapsedTime);
                    else if (turn_waitButton_alpha > 0f)
                        turn_waitButton_alpha = Math.Max(0f, turn_waitButton_alpha - elapsedTime);
                }
            }


            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion
        #region Draw

        /// <summary>
        /// Queues this frame's draw requests. With camera 0: the visible part of the field
        /// background, the card border, grid lines while dragging, placed tiles, fading rejected
        /// pieces, red outlines on misplaced tiles, the selection marker and the tool panel; the
        /// dragged tile and its group follow the touch. With HUD camera 4: the message, turn or win
        /// overlay, the pause button and the tutorial. During transitions the field slides down by
        /// 600 times TransitionPosition squared, 150 pixels at the halfway point.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            // Frames are skipped while a shape reload is pending in this game.
            if (ReloadWithCurrentShapeTileSet && multiplayer_ID > 0)
                return;
            float accsTransitionPosition = (float)Math.Pow(TransitionPosition, 2d);
            float movementPosition = 600f * accsTransitionPosition;

            DrawingManager.ActiveDrawingCamera = 0;
            // visible play field background
            Rectangle shadow_rect = new Rectangle(
                (int)Math.Max((float)-(GameSettings.TileSize.X / 2), (Camera.Position.X - GameSettings.Global.screenResolution.X / 2 / Camera.Zoom.X)),
                (int)(Math.Max((float)-(GameSettings.TileSize.Y / 2), (Camera.Position.Y - GameSettings.Global.screenResolution.Y / 2 / Camera.Zoom.Y)) + movementPosition),
                (int)Math.Min((float)(GameSettings.GridSize.X * GameSettings.TileSize.X - GameSettings.TileSize.X / 2), Camera.Position.X + GameSettings.Global.screenResolution.X / 2 / Camera.Zoom.X + GameSettings.TileSize.X / 2),
                (int)Math.Min((float)(GameSettings.GridSize.Y * GameSettings.TileSize.Y - GameSettings.TileSize.Y / 2), Camera.Position.Y + GameSettings.Global.screenResolution.Y / 2 / Camera.Zoom.Y + GameSettings.TileSize.Y / 2)
                );


            // The rectangle was built from left, top, right and bottom bounds of the visible world
            // area clipped to the field; subtracting turns right and bottom into width and height.
            shadow_rect.Width -= shadow_rect.X;
            shadow_rect.Height -= shadow_rect.Y;

            DrawingManager.DrawFilledRectangle(9, shadow_rect, Color.White * TransitionAlpha, false, DrawingBlendingType.Normal);


            // draw background layer
            Rectangle backgroundLayer = new Rectangle(
                0 - GameSettings.TileSize.X / 2,
                (int)(0 - GameSettings.TileSize.Y / 2 + movementPosition),
                GameSettings.GridSize.X * GameSettings.TileSize.X - GameSettings.TileSize.X / 2,
                GameSettings.GridSize.Y * GameSettings.TileSize.Y - GameSettings.TileSize.Y / 2);

            // Same conversion for the full field, whose edges lie half a tile outside the first
            // and last tile centres.
            backgroundLayer.Width -= backgroundLayer.X;
            backgroundLayer.Height -= backgroundLayer.Y;

            // draw borders for playing field

            // corners
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.X, (float)backgroundLayer.Y), false, cardEdge_CornerTexture, 0f, Vector2.One, new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            // Each corner reuses one image turned in quarter steps; the edge lines are stretched
            // along their side minus one corner size.
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.Right, (float)backgroundLayer.Y), false, cardEdge_CornerTexture, (float)(Math.PI * .5), Vector2.One, new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.X, (float)backgroundLayer.Bottom), false, cardEdge_CornerTexture, (float)(Math.PI * 1.5), Vector2.One, new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.Right, (float)backgroundLayer.Bottom), false, cardEdge_CornerTexture, (float)Math.PI, Vector2.One, new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2(0f + backgroundLayer.X + backgroundLayer.Width * .5f, (float)backgroundLayer.Y), false, cardEdge_LineTexture, 0f, new Vector2((float)(backgroundLayer.Width - cardEdge_CornerTexture.Width), 1f), new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.X, 0f + backgroundLayer.Y + backgroundLayer.Height * .5f), false, cardEdge_LineTexture, (float)(Math.PI * 1.5), new Vector2((float)(backgroundLayer.Height - cardEdge_CornerTexture.Height), 1f), new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2(0f + backgroundLayer.X + backgroundLayer.Width * .5f, (float)backgroundLayer.Bottom), false, cardEdge_LineTexture, (float)(Math.PI), new Vector2((float)(backgroundLayer.Width - cardEdge_CornerTexture.Width), 1f), new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)backgroundLayer.Right, 0f + backgroundLayer.Y + backgroundLayer.Height * .5f), false, cardEdge_LineTexture, (float)(Math.PI * .5), new Vector2((float)(backgroundLayer.Height - cardEdge_CornerTexture.Height), 1f), new Vector2(.5f, .5f), true, Color.White * TransitionAlpha), 9, DrawingBlendingType.Normal);

            // draw playing areas
            for (int i = 0; i < GameSettings.GridSize.X; i++)
            {
                // Column lines two screen pixels wide, turned into world units by dividing by
                // zoom, drawn at each inner column border while dragging and only above the lowest
                // performance levels.
                if (gridAlpha > 0f && i > 0 && GameSettings.PerformanceLevel > -1)
                {
                    Rectangle grid_rect = new Rectangle(
                        (i * GameSettings.TileSize.X - GameSettings.TileSize.X / 2) - (int)(1f / Camera.Zoom.X),
                        shadow_rect.Y,
                        (int)(2f / Camera.Zoom.X),
                        shadow_rect.Height);
                    DrawingManager.DrawFilledRectangle(9, grid_rect, Color.DarkGray * TransitionAlpha * gridAlpha, false, DrawingBlendingType.Normal);
                }

                for (int j = 0; j < GameSettings.GridSize.Y; j++)
                {
                    if (gridAlpha > 0f && j > 0 && GameSettings.PerformanceLevel > -1)
                    {
                        Rectangle grid_rect = new Rectangle(
                            shadow_rect.X,
                            (j * GameSettings.TileSize.Y - GameSettings.TileSize.Y / 2) - (int)(1f / Camera.Zoom.Y) + (int)movementPosition,
                            shadow_rect.Width,
                            (int)(2f / Camera.Zoom.Y));

                        DrawingManager.DrawFilledRectangle(9, grid_rect, Color.DarkGray * TransitionAlpha * gridAlpha, false, DrawingBlendingType.Normal);
                    }

                    // Each occupied cell draws its tile centred at its column and row times the
                    // tile size.
                    int PictureTilesIndex = CurrentPuzzle.SavedPuzzle.Tiles[i][j];
                    if (PictureTilesIndex >= 0 && PictureTilesIndex < PictureTiles.Count)
                    {
                        PictureTiles[PictureTilesIndex].Draw(
                                        new Vector2(i * GameSettings.TileSize.X, j * GameSettings.TileSize.Y + movementPosition), 1f, TransitionAlpha, 8, false, elapsedTime);
                    }
                    else if (multiplayer_ID >= 0 && incorrectPieceAnimTime > 0f && incorrectPieceCordinates != null && incorrectPieceCordinates.Count > 0)
                    {
                        // Rejected pieces redraw at their old cell with their old rotation,
                        // shrinking once the timer drops below 1, and the tile's live rotation is
                        // put back afterwards. While the timer is above 1 a red square pulses with
                        // alpha (t-1)*2 folded at 1: t = 1.75 gives 0.5, t = 1.5 gives 1, t = 1.25
                        // gives 0.5.
                        for (int k = 0; k < incorrectPieceCordinates.Count; k++)
                        {
                            if (incorrectPieceCordinates[k].X == i && incorrectPieceCordinates[k].Y == j)
                            {
                                int tilePieceIndex = incorrectPieceIndex[k];
                                float prevRotation = PictureTiles[tilePieceIndex].Rotation;
                                PictureTiles[tilePieceIndex].Rotation = incorrectPieceRotation[k];
                                PictureTiles[tilePieceIndex].ResetRotation();

                                PictureTiles[tilePieceIndex].Draw(
                                        new Vector2(i * GameSettings.TileSize.X, j * GameSettings.TileSize.Y + movementPosition), Math.Min(1f, incorrectPieceAnimTime), TransitionAlpha, 8, false, elapsedTime);

                                if (incorrectPieceAnimTime > 1f)
                                {
                                    float wantedAlpha = (incorrectPieceAnimTime - 1f) * 2f;
                                    if (wantedAlpha > 1f) wantedAlpha = 1f - (wantedAlpha - 1f);
                                    Rectangle red_rec = new Rectangle(
                                        (int)(i * GameSettings.TileSize.X - GameSettings.TileSize.X * .5f),
                                        (int)(j * GameSettings.TileSize.Y - GameSettings.TileSize.Y * .5f),
                                        GameSettings.TileSize.X, GameSettings.TileSize.Y);
                                    DrawingManager.DrawFilledRectangle(7, red_rec, Color.Red * wantedAlpha * TransitionAlpha, false, DrawingBlendingType.Normal);
                                }
                                PictureTiles[tilePieceIndex].Rotation = prevRotation;
                                PictureTiles[tilePieceIndex].ResetRotation();
                            }
                        }
                    }
                }
            }

            // Misplaced tiles pulse red: sin(6t)+1 lies in [0,2], so 0.1 plus 0.15 times it runs
            // from 0.1 to 0.4.
            if (displayIncorrectPeicesAlpha > 0f) // if solved and displaying incorrect positions
            {
                float wantedAlpha = (float)Math.Sin(GameSettings.Global.TotalElapsedTime * 6f) + 1f;
                float cursorTransition = MathHelper.Clamp(0.1f + wantedAlpha * 0.05f * 3f, 0f, 1f);

                for (int i = 0; i < GameSettings.GridSize.X; i++)
                {
                    for (int j = 0; j < GameSettings.GridSize.Y; j++)
                    {
                        if (CurrentPuzzle.SavedPuzzle.Tiles[i][j] >= 0)
                        {
                            if (!toolPanels.IsPieceInPosition(i, j))
                            {
                                // draw outline
                                Rectangle outline_rec = new Rectangle(
                                    (int)(i * GameSettings.TileSize.X - GameSettings.TileSize.X * .5f),
                                    (int)(j * GameSettings.TileSize.Y - GameSettings.TileSize.Y * .5f),
                                    GameSettings.TileSize.X, GameSettings.TileSize.Y);

                                DrawingManager.DrawFilledRectangle(7, outline_rec, Color.Red * cursorTransition * displayIncorrectPeicesAlpha * TransitionAlpha, false, DrawingBlendingType.Normal);

                            }
                        }
                    }
                }
            }

            // The selection marker, shown only before completion and on this player's turn, is the
            // library mark scaled to 1.2 tile widths; while selectedTileAnim falls here at 2 per
            // second it is up to 0.2 larger and shifted toward red.
            if (!GameplayScreen.IsPuzzleComplete)
            {
                if (GameplayScreen.IsPlacingImage || SelectedTile != -1)
                {
                    if (SelectedCordinates.X >= 0 && SelectedCordinates.Y >= 0 && SelectedCordinates.X < GameSettings.GridSize.X && SelectedCordinates.Y < GameSettings.GridSize.Y)
                    {
                        if (multiplayer_ID < 0 || GameSettings.Global.Turn_CurrentData != null && GameSettings.Global.Turn_CurrentData.turnInfo != null && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID)
                        {
                            Color touchIndicator = Color.White * TransitionAlpha;
                            Vector2 scale = new Vector2((float)CurrentPuzzle.TileSize[0] / (float)puzzleList_SelectionTexture.Width * 1.2f);

                            if (selectedTileAnim > 0f)
                            {
                                selectedTileAnim -= elapsedTime * 2f;
                                touchIndicator = Color.Lerp(Color.White, Color.Red, selectedTileAnim) * TransitionAlpha;
                                scale = new Vector2((float)CurrentPuzzle.TileSize[0] / (float)puzzleList_SelectionTexture.Width * (1.2f + selectedTileAnim * 0.2f));
                            }

                            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2((float)(SelectedCordinates.X * CurrentPuzzle.TileSize[0]), (float)(SelectedCordinates.Y * CurrentPuzzle.TileSize[1])), false, puzzleList_SelectionTexture, 0f, scale, new Vector2((float)puzzleList_SelectionTexture.Width, (float)puzzleList_SelectionTexture.Height) * .5f, false, touchIndicator, false, false), 3, DrawingBlendingType.Normal);
                        }
                    }
                }

                toolPanels.Draw(TransitionPosition);
            }

            // The dragged tile draws at the touch point, scaled by the inverse camera scale; the
            // other tiles of its group draw at positions derived from it.
            if (GameplayScreen.IsPlacingImage && GameplayScreen.PlacingImageIndex != -1)
            {
                PictureTiles[PlacingImageIndex].Draw(InputStateBase.TouchStates[0].Position, 1f / Camera.Scale.X, TransitionAlpha, 1, true, elapsedTime);
                if (PictureTiles[GameplayScreen.PlacingImageIndex].PuzzleTileGroup != null)
                {
                    foreach (PuzzleTile pt in PictureTiles[GameplayScreen.PlacingImageIndex].PuzzleTileGroup.Tiles)
                    {
                        if (pt.Index != GameplayScreen.PlacingImageIndex)
                        {
                            pt.Draw(pt.PuzzleTileGroup.GetPositionBasedOnOtherTile(InputStateBase.TouchStates[0].Position, PictureTiles[GameplayScreen.PlacingImageIndex], pt), 1f / Camera.Scale.X, TransitionAlpha, 1, true, elapsedTime);
                        }
                    }

                }
            }

            fireWorks.Draw(elapsedTime);

            // Camera 4 is used for the HUD overlays below.
            DrawingManager.ActiveDrawingCamera = 4;

            if (stringMessageAlpha > 0f)
            {
                // With the help overlay open, only a dark veil over the screen is drawn.
                if (displayControls)
                    DrawingManager.DrawFilledRectangle(1, Vector2.Zero, new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), Color.Black * stringMessageAlpha * .8f * TransitionAlpha, true, DrawingBlendingType.Normal);
                else
                    if (GameplayScreen.IsPuzzleComplete || multiplayer_ID >= 0 && isNextPlayerUpAnim)
                    {
                        // Overlay scale is DPIScale, reduced so that twice the banner width fits
                        // the screen width.
                        float scale = Math.Min(GameSettings.Global.DPIScale, (float)GameSettings.Global.screenResolution.X / (puzzleCompleteTexture.Width * 2f));

                        #region messatge
                        // messageta
                        DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                            Camera.ScreenCenter,
                            true, puzzleCompleteTexture, 0f, new Vector2(scale), new Vector2(1f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                        // The banner is drawn twice from the screen centre, pivoted at its right
                        // edge and then its left edge, so the two copies meet in the middle.
                        DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                            Camera.ScreenCenter,
                            true, puzzleCompleteTexture, 0f, new Vector2(scale, scale), new Vector2(0f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, true, false), 1, DrawingBlendingType.Normal);


                        // Turn overlay: this player always appears on the left with the green
                        // figure and the opponent on the right; names and scores swap when this
                        // player is the second ID.
                        if (multiplayer_ID >= 0)
                        {
                            bool nextUpIsMe = GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.OnlineUserID;
                            string nameUs1, nameUs2;
                            int scoreMy, scoreOther;
                            if (GameSettings.Global.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.OnlineUserID)
                            {
                                nameUs1 = GameSettings.Global.Turn_CurrentData.turnInfo.playerNames[0];
                                nameUs2 = GameSettings.Global.Turn_CurrentData.turnInfo.playerNames[1];
                                scoreMy = GameSettings.Global.Turn_CurrentData.turnInfo.scores[0];
                                scoreOther = GameSettings.Global.Turn_CurrentData.turnInfo.scores[1];
                            }
                            else
                            {
                                nameUs1 = GameSettings.Global.Turn_CurrentData.turnInfo.playerNames[1];
                                nameUs2 = GameSettings.Global.Turn_CurrentData.turnInfo.playerNames[0];
                                scoreMy = GameSettings.Global.Turn_CurrentData.turnInfo.scores[1];
                                scoreOther = GameSettings.Global.Turn_CurrentData.turnInfo.scores[0];
                            }

                            Vector2 centerText = new Vector2(-120f, 80f);
                            float wasScoreAlpha = 1f;
                            // amount runs from 0 to 1 as the overlay moves toward whoever plays
                            // next; it brightens and enlarges that side's figure and dims the
                            // other.
                            float amount = nextPlayerUpAnimTime;
                            if (nextUpIsMe)
                                amount = 1f - nextPlayerUpAnimTime;

                            float meAnimAmount = amount;
                            float enAnimAmount = 1f - amount;

                            // At game end the winner's side is highlighted, or both on a tie; a
                            // crown is drawn above the winner, or above both on a tie.
                            if (IsPuzzleComplete)
                            {
                                nextUpIsMe = true;
                                amount = (scoreMy > scoreOther) ? 1 : 0;
                                if (scoreMy == scoreOther)
                                {
                                    meAnimAmount = 1f;
                                    enAnimAmount = 1f;
                                }
                                else
                                {
                                    meAnimAmount = amount;
                                    enAnimAmount = 1f - amount;
                                }
                            }
                            else if (turn_lastScore != scoreMy && !nextUpIsMe)
                            {
                                // Score gained: the old score rises and fades out while the new
                                // score fades in, with a beam over the score plate.
                                meAnimAmount = Math.Min(1f, amount * 2f);
                                enAnimAmount = 1f - Math.Min(1f, amount * 2f);

                                // wasScoreAnim is (t - 0.5) * 2 floored at 0: t = 0.75 gives 0.5,
                                // and it is 0 for t at or below 0.5.
                                float wasScoreAnim = Math.Max(0f, (nextPlayerUpAnimTime - .5f) * 2f);
                                wasScoreAlpha = wasScoreAnim;

                                DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                    turn_lastScore.ToString(),
                                        Camera.ScreenCenter + new Vector2(centerText.X, centerText.Y - 40f * (1f - wasScoreAnim)) * scale,
                                        this.ScreenManager.Font.MeasureString((scoreMy - 1).ToString()) * .5f, false, true, 0f,
                                        new Vector2(1f * scale), PivotCategory.tileFontColor * stringMessageAlpha * wasScoreAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);

                                centerText.Y += 40f * wasScoreAnim;

                                wasScoreAlpha = 1f - wasScoreAnim;
                            }

                            // greenman
                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                Camera.ScreenCenter + new Vector2(-120f, 0f) * scale,
                                true, cloud_greenman_srcRec, 0f, new Vector2(scale + .1f * meAnimAmount), new Vector2(.5f, .5f), true,
                                Color.Lerp((Color.Black * .7f), Color.White, meAnimAmount) * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            // name
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                nameUs1,
                                    Camera.ScreenCenter + new Vector2(-120f, -80f) * scale,
                                    this.ScreenManager.Font.MeasureString(nameUs1) * .5f, false, true, 0f,
                                    new Vector2(.9f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            // ploate
                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                Camera.ScreenCenter + new Vector2(-120f, 78f) * scale, true, cloud_scoreplate_srcRec, 0f, new Vector2(scale), new Vector2(.5f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            // score
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                scoreMy.ToString(),
                                    Camera.ScreenCenter + centerText * scale,
                                    this.ScreenManager.Font.MeasureString(scoreMy.ToString()) * .5f, false, true, 0f,
                                    new Vector2(1f * scale), PivotCategory.tileFontColor * stringMessageAlpha * wasScoreAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);

                            if (!IsPuzzleComplete && turn_lastScore != scoreMy && !nextUpIsMe && wasScoreAlpha < 1f)
                            {
                                // beamCut is a triangle over the alpha, 2a up to 0.5 and 2 - 2a
                                // above, so it peaks at 1 when the score cross-fade is halfway.
                                float beamCut = wasScoreAlpha > .5f ? Math.Max(0f, 1f - ((wasScoreAlpha * 2f) - 1f)) : (wasScoreAlpha * 2f);
                                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                   Camera.ScreenCenter + new Vector2(-120f, 75 + 10 * wasScoreAlpha) * scale,
                                   true, effect_beam_srcRec, 0f, new Vector2(scale * .6f + beamCut * .5f, scale), new Vector2(.5f, .5f), true, Color.White * beamCut * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            }

                            // battleasword
                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                Camera.ScreenCenter, true, menuitem_battlesword_srcRec, 0f, new Vector2(scale * .8f), new Vector2(.5f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);

                            // redman
                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                Camera.ScreenCenter + new Vector2(120f, 0f) * scale,
                                true, cloud_redman_srcRec, 0f, new Vector2(scale + .1f * enAnimAmount), new Vector2(.5f, .5f), true,
                                Color.Lerp((Color.Black * .7f), Color.White, enAnimAmount) * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            // name
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                nameUs2,
                                    Camera.ScreenCenter + new Vector2(120f, -80f) * scale,
                                    this.ScreenManager.Font.MeasureString(nameUs2) * .5f, false, true, 0f,
                                    new Vector2(.9f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            // ploate
                            DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                Camera.ScreenCenter + new Vector2(120f, 78f) * scale, true, cloud_scoreplate_srcRec, 0f, new Vector2(scale), new Vector2(.5f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            // score
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                scoreOther.ToString(),
                                    Camera.ScreenCenter + new Vector2(120f, 80f) * scale,
                                    this.ScreenManager.Font.MeasureString(scoreOther.ToString()) * .5f, false, true, 0f,
                                    new Vector2(1f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);

                            if (IsPuzzleComplete)
                            {
                                // crours
                                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                        Camera.ScreenCenter + new Vector2((scoreMy > scoreOther) ? -120 : 120, -50f) * scale,
                                        true, ico_crown_srcRec, 0f, new Vector2(scale + .1f), new Vector2(.5f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);

                                if (scoreMy == scoreOther)
                                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                        Camera.ScreenCenter + new Vector2(-120f, -50f) * scale,
                                        true, ico_crown_srcRec, 0f, new Vector2(scale + .1f), new Vector2(.5f, .5f), true, Color.White * stringMessageAlpha * TransitionAlpha, false, false), 1, DrawingBlendingType.Normal);
                            }



                            // While the overlay is still fading in, a large beam flashes behind it
                            // using the same triangle curve.
                            if (GameplayScreen.stringMessageOn && stringMessageAlpha < 1f)
                            {
                                float beamCut = stringMessageAlpha > .5f ? Math.Max(0f, 1f - ((stringMessageAlpha * 2f) - 1f)) : (stringMessageAlpha * 2f);
                                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
                                           Camera.ScreenCenter + new Vector2(0, 0f) * scale,
                                           true, effect_beam_srcRec, 0f, new Vector2(scale * 3f + beamCut * 2f, scale * 3f), new Vector2(.5f, .5f), true, Color.White * (beamCut) * TransitionAlpha, true, false), 1, DrawingBlendingType.Normal);
                            }
                        }
                        else
                        {
                            // congrats
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                winmsg_gratulationsString,
                                    Camera.ScreenCenter + new Vector2(0, -80f) * scale,
                                    this.ScreenManager.Font.MeasureString(winmsg_gratulationsString) * .5f, false, true, 0f,
                                    new Vector2(1.3f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            // solve complete
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                winmsg_puzzlecompleteString,
                                    Camera.ScreenCenter + new Vector2(0, -10f) * scale,
                                    this.ScreenManager.Font.MeasureString(winmsg_puzzlecompleteString) * .5f, false, true, 0f,
                                    new Vector2(.9f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            // new time
                            string timeString = TimeSpan.FromTicks(GameplayScreen.CurrentPuzzle.SavedPuzzle.TimePlayed).ToString();
                            // TimeSpan text is cut at its first dot, which for times under a day
                            // removes the fractional seconds: 00:12:34.5670000 becomes 00:12:34.
                            if (timeString.Contains("."))
                                timeString = timeString.Substring(0, timeString.IndexOf('.'));
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                winmsg_newtimeString,
                                    Camera.ScreenCenter + new Vector2(-198, 70f) * scale,
                                    this.ScreenManager.Font.MeasureString(winmsg_newtimeString) * .5f, false, true, 0f,
                                    new Vector2(.85f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                timeString,
                                    Camera.ScreenCenter + new Vector2(-198, 110) * scale,
                                    this.ScreenManager.Font.MeasureString(timeString) * .5f, false, true, 0f,
                                    new Vector2(.75f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            // best time
                            if (GameplayScreen.CurrentPuzzle.SavedPuzzle.BestTimePlayed > 0)
                            {
                                // The best time appears only once one has been recorded.
                                timeString = TimeSpan.FromTicks(GameplayScreen.CurrentPuzzle.SavedPuzzle.BestTimePlayed).ToString();
                                if (timeString.Contains("."))
                                    timeString = timeString.Substring(0, timeString.IndexOf('.'));
                                DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                    winmsg_besttimeString,
                                        Camera.ScreenCenter + new Vector2(183, 70f) * scale,
                                        this.ScreenManager.Font.MeasureString(winmsg_besttimeString) * .5f, false, true, 0f,
                                        new Vector2(.85f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                                DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                    timeString,
                                        Camera.ScreenCenter + new Vector2(183, 110) * scale,
                                        this.ScreenManager.Font.MeasureString(timeString) * .5f, false, true, 0f,
                                        new Vector2(.75f * scale), PivotCategory.tileFontColor * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            }
                        }
                        #endregion
                    }
                    else
                        if (GameplayScreen.stringMessage != null)
                        {
                            // Plain messages draw a black copy 2 pixels up and left under the
                            // white text as a shadow.
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                GameplayScreen.stringMessage,
                                    Camera.ScreenCenter - new Vector2(2f, 2f),
                                    this.ScreenManager.Font.MeasureString(GameplayScreen.stringMessage) * .5f, false, true, 0f,
                                    new Vector2(GameSettings.Global.MenuScale), Color.Black * stringMessageAlpha * .7f * TransitionAlpha), 1, DrawingBlendingType.Normal);
                            DrawingManager.DrawOnHudLayer(new DrawRequest(this.ScreenManager.Font,
                                GameplayScreen.stringMessage,
                                    Camera.ScreenCenter,
                                    this.ScreenManager.Font.MeasureString(GameplayScreen.stringMessage) * .5f, false, true, 0f,
                                    new Vector2(GameSettings.Global.MenuScale), Color.White * stringMessageAlpha * TransitionAlpha), 1, DrawingBlendingType.Normal);
                        }
            }

            // The pause or continue button darkens while pressed.
            if (pauseButton_alpha > 0f)
            {
                if (pauseButton_isPressed)
                    pauseButtonDrawRequest.tint = Color.DarkGray * TransitionAlpha * pauseButton_alpha;
                else
                    pauseButtonDrawRequest.tint = new Color(230, 230, 230) * TransitionAlpha * pauseButton_alpha;

                DrawingManager.DrawOnLayer(
                    pauseButtonDrawRequest, 1, DrawingBlendingType.Normal);
            }

            // The tutorial draws last, over everything else.
            if (helpVideo != null)
                helpVideo.Draw(elapsedTime);

            base.Draw(elapsedTime);
        }

        #endregion
    }
}
