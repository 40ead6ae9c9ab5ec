/*
 * Lays out, fades in, draws and routes input for one titled group of menu tiles on a scrolling
 * pivot menu screen. PreLoadContent must run once before any instance is built: it fills the
 * shared tile rectangles, default tile size, font and colours that every instance reads, and the
 * constructor copies that default size. LoadContent computes grid cells for the fill-spot sort
 * modes and measures the title. Update fades the category and its loading indicator. Draw places
 * the title and each tile in grid cells scaled by the menu scale, and grows Width to the laid-out
 * extent, which HandleInput and Draw then use to skip work when the category is off screen along
 * the owning screen's scroll axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Input.Touch;
using System.Threading.Tasks;
using FloodedRenderEngine.Sounds;

namespace SharedClasses.PivotMenuSystem
{
    /// <summary>
    /// Each instance holds its own list of menu items plus its layout state (tile size, spacing,
    /// sort mode, row and column limits). Font, colours, title settings and tile rectangles are
    /// static, so they are shared by all categories.
    /// </summary>
    internal class PivotCategory
    {
        /// <summary>
        /// Source rectangles of the tile shapes in the menu material, filled by PreLoadContent; a
        /// shape whose lookup fails or throws keeps its previous value.
        /// </summary>
        public static Rectangle menuTile_150x150SourceRectangle;
        public static Rectangle menuTile_310x150SourceRectangle;
        public static Rectangle menuTile_310x310SourceRectangle;
        public static Rectangle menuTile_472xFullSourceRectangle;

        public static int menuSFX_select = -1;
        public static int menuSFX_select_gamepad = -1;
        public static int menuSFX_selectionchanged_gamepad = -1;
        public static int menuSFX_cancel = -1;

        /// <summary>
        /// LeftToRight and TopToBottom are placed at draw time from a running count of tile cells,
        /// while the two FillSpot modes get a fixed grid cell from SortMenuItems, packed row-first
        /// or column-first.
        /// </summary>
        public enum SortDirection
        {
            TopToBottom,
            LeftToRight,
            FillSpotLTR,
            FillSpotTTB
        }

        /// <summary>
        /// Copied by each new category; PreLoadContent replaces it with the size of the small tile
        /// rectangle from the menu material.
        /// </summary>
        public static Vector2 default_menuItemSize = new Vector2(150f, 150f);
        public static Vector2 default_menuItemSpacing = new Vector2(10f, 10f);
        /// <summary>
        /// Unscaled height reserved above the tiles when titles are drawn; it is multiplied by
        /// MenuScale wherever it shifts the tile origin.
        /// </summary>
        public static float titleHeight = 80.0f;
        public static int btn_offset_smallscreen = 10; //inside touch area
        public static int btn_offset_largescreen = 50; //inside touch area
        public static Point btn_offset_tvsafe = new Point(50); //inside touch area
        public static float btn_touch_scale = 1f; //entire touch area scale
        public static float btn_draw_scale = 1f; //draw size scale
        public static float btn_helper_draw_scale = 1f; //draw size scale
        public static bool drawLoadingTextureForPivots = false;
        public static bool drawGamepadSelection = true;

        /// <summary>
        /// Goes from 0 to 1 after loading and multiplies the title and tile colours; once Width is
        /// known, Draw does nothing while it is 0.
        /// </summary>
        protected float alpha;
        /// <summary>
        /// loadingAlpha drives the loading indicator, and loadingDelay counts down from
        /// loadingDelayMax seconds before that indicator starts to show.
        /// </summary>
        protected float loadingAlpha;
        protected float loadingDelay;
        protected float loadingDelayMax = 2.0f;
        /// <summary>
        /// Extent of the laid-out category along the scroll axis in screen pixels: a width for
        /// horizontal scrolling, or a height including the title for vertical scrolling. It is
        /// reset to 0 on load and on resolution change and rebuilt by DrawMenuItems, so off-screen
        /// culling is off until the first full draw.
        /// </summary>
        public float Width;
        protected string name;
        protected bool isNamePressed;
        protected Vector2 nameSize;
        protected bool contentLoaded;
        /// <summary>
        /// Title position from the last Draw; HandleInput uses it for the title hit test, so the
        /// test is made against where the title was last drawn.
        /// </summary>
        protected Vector2 lastDrawPosition;
        protected SortDirection sortDirection = SortDirection.LeftToRight;
        protected List<PivotMenuItem> menuItems;
        /// <summary>
        /// Grid limits set by SetSort, with -1 meaning unset; SortMenuItems turns a non-positive
        /// value into 50 for the fill-spot modes. LeftToRight needs maxColumns and TopToBottom
        /// needs maxRows to be positive at draw time, because both divide by them.
        /// </summary>
        protected int maxColumns = -1;
        protected int maxRows = -1;
        public static bool drawTitle;
        public static bool drawTitleShadow;
        public static Color titleColor;
        public static Color tileFontColor;
        public static float categoryFontScale;
        public static float tileFontScale;
        public static Vector2 tileTextOffset;
        public static SpriteFont font;
        protected Vector2 menuItemSize = default_menuItemSize;
        protected Vector2 menuItemSpacing = default_menuItemSpacing;

        protected PivotMenuScreenBase motherScreen;
        /// <summary>
        /// Set before the background task starts and cleared when BackgroundLoad returns.
        /// </summary>
        protected bool isLoadingInBackground = false;

        /// <summary>
        /// Raised by HandleInput on a new click on the drawn title, only when titles are shown and
        /// no gamepad is in use.
        /// </summary>
        protected event EventHandler<EventArgs> NameClicked;

        public bool ContentLoaded
        {
            get { return contentLoaded; }
        }

        //---field access

        public Vector2 MenuItemSize
        {
            get { return menuItemSize; }
        }

        public Vector2 MenuItemSpacing
        {
            get { return menuItemSpacing; }
        }

        public PivotMenuScreenBase MotherScreen
        {
            get { return motherScreen; }
        }

        /// <summary>
        /// Starts hidden and unloaded, with the loading delay at its full value; PreLoadContent
        /// must have run first so that the copied default tile size comes from the material.
        /// </summary>
        public PivotCategory(string _name, PivotMenuScreenBase _motherScreen)
        {
            name = _name;
            contentLoaded = false;
            isNamePressed = false;
            alpha = 0f;
            motherScreen = _motherScreen;
            lastDrawPosition = Vector2.Zero;
            menuItems = new List<PivotMenuItem>();
            menuItemSize = default_menuItemSize;
            menuItemSpacing = default_menuItemSpacing;
            
            loadingDelay = loadingDelayMax;
            loadingAlpha = 0.0f;
        }

        /// <summary>
        /// Returns 0 after UnloadContent, which sets the list to null.
        /// </summary>
        public int NrOfMenuItem()
        {
            if (menuItems != null)
                return menuItems.Count;
            return 0;
        }

        /// <summary>
        /// Only stores the limits. Fill-spot cells are computed from them in SortMenuItems, which
        /// LoadContent calls, so this must be called before LoadContent to affect those modes.
        /// </summary>
        public void SetSort(int _maxRows, int _maxCols, SortDirection _sortMode)
        {
            maxRows = _maxRows;
            maxColumns = _maxCols;
            sortDirection = _sortMode;
        }

        /// <summary>
        /// Unscaled pixel width of a run of tiles, counting spacing only between tiles: with size
        /// 150 and spacing 10, three tiles give 160*3-10 = 470.
        /// </summary>
        public float GetWidthFromNrTiles(int tilesX)
        {
            return ((menuItemSize.X + menuItemSpacing.X) * tilesX) - menuItemSpacing.X;
        }

        public float GetHeightFromNrTiles(int tilesY)
        {
            return ((menuItemSize.Y + menuItemSpacing.Y) * tilesY) - menuItemSpacing.Y;
        }

        //---loading

        public static void PreLoadContent(ContentManager _content, SpriteFont _font, bool _drawTitle, bool _drawTitleShadow, 
            Color _selectedTileBackColor, Color _titleColor, Color _tileFontColor, float _tileFontScale, float _categoryFontScale, Vector2 _tileTextOffset)
        {
            // Starts from a 150x150 rectangle so the default tile size stays usable when the
            // material has no such tile or the lookup throws.
            menuTile_150x150SourceRectangle = new Rectangle(0, 0, 150, 150);
            try
            {
                var tile = GameSettings.Global.MenuMaterial.GetTileByName("menutile_150x150");
                if (tile != null)
                    menuTile_150x150SourceRectangle = tile.SourceRectangle;
            }
            catch { }

            // Every category built after this call starts with the material's small tile size.
            default_menuItemSize = new Vector2((float)menuTile_150x150SourceRectangle.Width, (float)menuTile_150x150SourceRectangle.Height);
            
            // The larger shapes have no fallback rectangle, so on failure they keep their earlier
            // value.
            try
            {
                var tile = GameSettings.Global.MenuMaterial.GetTileByName("menutile_310x150");
                if (tile != null)
                    menuTile_310x150SourceRectangle = tile.SourceRectangle;
            }
            catch { }
            
            try
            {
                var tile = GameSettings.Global.MenuMaterial.GetTileByName("menutile_310x310");
                if (tile != null)
                    menuTile_310x310SourceRectangle = tile.SourceRectangle;
            }
            catch { }

            try
            {
                var tile = GameSettings.Global.MenuMaterial.GetTileByName("menutile_472xfull");
                if (tile != null)
                    menuTile_472xFullSourceRectangle = tile.SourceRectangle;
            }
            catch { }

            // Shared by all instances; set here so Draw and HandleInput have a font, colours and
            // scales to use.
            font = _font;
            drawTitleShadow = _drawTitleShadow;
            titleColor = _titleColor;
            tileFontColor = _tileFontColor;
            tileFontScale = _tileFontScale;
            categoryFontScale = _categoryFontScale;
            tileTextOffset = _tileTextOffset;
            drawTitle = _drawTitle;
        }

        /// <summary>
        /// Runs SortMenuItems before anything reads DedicatedPoint and measures the title with the
        /// shared font, which must be set when a name exists. Marking content as loaded starts the
        /// alpha fade in Update and enables input and drawing. Width is zeroed so DrawMenuItems
        /// rebuilds the extent.
        /// </summary>
        public virtual void LoadContent(ContentManager _content)
        {
            SortMenuItems();
            if (name != null)
                nameSize = font.MeasureString(name);
            alpha = 0f;
            contentLoaded = true;
            Width = 0;
        }

        /// <summary>
        /// The flag goes true on the calling thread before the task starts, so callers see it at
        /// once; the task clears it after BackgroundLoad returns.
        /// </summary>
        protected void Run_BackgroundLoad(ContentManager _content)
        {
            isLoadingInBackground = true;
            Task.Factory.StartNew(() =>
            {
                BackgroundLoad(_content);
                isLoadingInBackground = false;
            });
        }

        /// <summary>
        /// Empty hook that subclasses override to load data on a worker thread through
        /// Run_BackgroundLoad.
        /// </summary>
        protected virtual void BackgroundLoad(ContentManager _content)
        {

        }

        /// <summary>
        /// Disposes each non-null item, then clears and drops the list; afterwards adding and
        /// sorting do nothing and NrOfMenuItem returns 0. The count is captured first, and the j
        /// check stops the loop early if the list shrinks while items are being disposed.
        /// </summary>
        public virtual void UnloadContent()
        {
            if (menuItems != null)
            {
                for (int i = menuItems.Count, j = 0; j < i; j++)
                {
                    if (j >= menuItems.Count)
                        break;
                    PivotMenuItem currentItem = menuItems[j];
                    if (currentItem != null)
                    {
                        currentItem.Dispose();
                    }
                }
                if (menuItems != null)
                    menuItems.Clear();
                menuItems = null;
            }
        }

        public void Add()
        {
            
        }

        /// <summary>
        /// Appends and initializes the item; ignored when the item is null or content was unloaded.
        /// An item added here gets no fill-spot cell until SortMenuItems runs again.
        /// </summary>
        public void AddMenuItem(PivotMenuItem _menuitem)
        {
            if (menuItems != null && _menuitem != null)
            {
                menuItems.Add(_menuitem);
                _menuitem.Initialize();
            }
        }

        /// <summary>
        /// Inserts only at an index already in the list (0 to Count-1), so this overload cannot
        /// append; an out-of-range index is ignored without error.
        /// </summary>
        public void AddMenuItem(PivotMenuItem _menuitem, int _addatindex)
        {
            if (menuItems != null && _menuitem != null && _addatindex >= 0 && _addatindex < menuItems.Count)
            {
                menuItems.Insert(_addatindex, _menuitem);
                _menuitem.Initialize();
            }
        }

        /// <summary>
        /// Assigns DedicatedPoint grid cells for the fill-spot modes by first-fit packing into a
        /// maxRows by maxColumns occupancy grid; other modes leave items untouched. Items are
        /// placed in list order, so earlier items claim the earliest free cells.
        /// </summary>
        protected void SortMenuItems()
        {
            if (menuItems == null)
                return;

            int nrMenuItems = menuItems.Count;

            if(sortDirection == SortDirection.FillSpotLTR)
            {
                // Non-positive limits become 50 so the occupancy grid has a size.
                if (maxColumns <= 0)
                    maxColumns = 50;
                if (maxRows <= 0)
                    maxRows = 50;
                bool[,] usedArray = new bool[maxRows, maxColumns];
                for (int i = 0; i < nrMenuItems; i++)
                {
                    if (i >= menuItems.Count)
                        break;
                    PivotMenuItem currentItem = menuItems[i];
                    if (currentItem != null)
                    {
                        // Scans rows top to bottom and, within a row, columns left to right,
                        // taking the first cell where the item fits. With maxColumns 4, items 2x2,
                        // 1x1, 1x1 and 2x1 land at (0,0), (2,0), (3,0), then (2,1), because row 0
                        // has no two free cells side by side.
                        int y = 0;
                        int x = 0;
                        bool canBePlaced = false;
                        //look for open spot
                        for (y = 0; y < maxRows; y++)
                        {
                            for (x = 0; x < maxColumns; x++)
                            {
                                //check that the menuitem fits width-wise
                                canBePlaced = true;
                                //check that the menu doesn't stick out the max column length
                                if (x + currentItem.Width > maxColumns)
                                {
                                    // An item wider than the rest of the row cannot start at this
                                    // or any later column, so the row is abandoned.
                                    canBePlaced = false;
                                    break;
                                }
                                //check that the spot isn't taken
                                for (int y2 = y; y2 < Math.Min(y + currentItem.Height, maxRows); y2++)
                                {
                                    // Rows are clipped by Math.Min, so a tall item may start on
                                    // the last rows and only the part inside the grid is tested.
                                    for (int x2 = x; x2 < (x + currentItem.Width); x2++)
                                    {
                                        if (usedArray[y2, x2])
                                        {
                                            canBePlaced = false;
                                            break;
                                        }
                                    }
                                    if (!canBePlaced)
                                        break;
                                }
                                if (canBePlaced)
                                    break;
                            }
                            if (canBePlaced)
                                break;
                        }
                        //mark usedArray
                        for (int y2 = y; y2 < Math.Min(y + currentItem.Height, maxRows); y2++)
                        {
                            // Marking is clipped to the grid in both directions, so no index goes
                            // past the array.
                            for (int x2 = x; x2 < Math.Min(x + currentItem.Width, maxColumns); x2++)
                            {
                                usedArray[y2, x2] = true;
                            }
                        }
                        // If no cell fits, the row loop ends with y equal to maxRows, nothing is
                        // marked, and the point lies below the grid.
                        currentItem.DedicatedPoint = new Point(x, y);
                    }
                }
            }
            else if (sortDirection == SortDirection.FillSpotTTB)
            {
                // Same first-fit search with the loops swapped, columns outer and rows inner, so
                // items stack down a column before the next column starts.
                if (maxColumns <= 0)
                    maxColumns = 50;
                if (maxRows <= 0)
                    maxRows = 50;

                bool[,] usedArray = new bool[maxRows, maxColumns];
                for (int i = 0; i < nrMenuItems; i++)
                {
                    if (i >= menuItems.Count)
                        break;
                    PivotMenuItem currentItem = menuItems[i];
                    if (currentItem != null)
                    {
                        // With maxRows 3, items 1x2, 1x1 and 1x1 land at (0,0), (0,2), then (1,0),
                        // since column 0 is full after the second item.
                        int y = 0;
                        int x = 0;
                        bool canBePlaced = false;
                        //look for open spot
                        for (x = 0; x < maxColumns; x++)
                        {
                            for (y = 0; y < maxRows; y++)
                            {
                                //check that the menuitem fits width-wise
                                canBePlaced = true;
                                //check that the menu doesn't stick out the max column length
                                if (x + currentItem.Width > maxColumns)
                                {
                                    // Here the break leaves the row loop, so an item too wide for
                                    // this column moves on to the next column.
                                    canBePlaced = false;
                                    break;
                                }
                                //check that the spot isn't taken
                                for (int y2 = y; y2 < Math.Min(y + currentItem.Height, maxRows); y2++)
                                {
                                    for (int x2 = x; x2 < (x + currentItem.Width); x2++)
                                    {
                                        if (usedArray[y2, x2])
                                        {
                                            canBePlaced = false;
                                            break;
                                        }
                                    }
                                    if (!canBePlaced)
                                        break;
                                }
                                if (canBePlaced)
                                    break;
                            }
                            if (canBePlaced)
                                break;
                        }
                        //mark usedArray
                        for (int y2 = y; y2 < Math.Min(y + currentItem.Height, maxRows); y2++)
                        {
                            for (int x2 = x; x2 < Math.Min(x + currentItem.Width, maxColumns); x2++)
                            {
                                usedArray[y2, x2] = true;
                            }
                        }
                        currentItem.DedicatedPoint = new Point(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the change to each item, re-measures the title with the current font, and
        /// zeroes Width so the next DrawMenuItems recomputes the extent; culling stays off until
        /// then.
        /// </summary>
        public virtual void ResolutionChanged()
        {
            if (menuItems != null)
            {
                for (int i = menuItems.Count, j = 0; j < i; j++)
                {
                    if (j >= menuItems.Count)
                        break;
                    if (menuItems[j] != null)
                    {
                        menuItems[j].ResolutionChanged();
                    }
                }
            }
            if (name != null && font != null)
                nameSize = font.MeasureString(name);
            Width = 0;
        }

        /// <summary>
        /// Changes only the tile size used for layout; spacing stays as it is, and Width keeps its
        /// old value until it is reset or outgrown.
        /// </summary>
        public void SetMenuItemSize(Vector2 _menuItemSize)
        {
            menuItemSize = _menuItemSize;
        }
        
        /// <summary>
        /// Ignores input until content is loaded, and while the category is off screen along the
        /// scroll axis; that test applies only once Width is known. It then tests the title and
        /// finally passes input to the items.
        /// </summary>
        public virtual void HandleInput(InputState _input, Vector2 _position)
        {
            if (contentLoaded == false)
                return;
            if (motherScreen.scrollDirection == FloodedRenderEngine.Scrolling.ScrollDirection.Horizontal)
            {
                if (_position.X > (GameSettings.Global.screenResolution.X))
                    return;
                if (_position.X + Width < 0 && Width > 0)
                    return;
            }
            else
            {
                if (_position.Y > (GameSettings.Global.screenResolution.Y))
                    return;
                if (_position.Y + Width < 0 && Width > 0)
                    return;
            }

            if (this.NameClicked != null && drawTitle)
            {
                // Cleared on each call so the pressed look lasts only while the mouse stays down
                // on the title.
                this.isNamePressed = false;
                if (!GameSettings.Global.useGamePad)
                {
                    // The hit box is the measured title text, scaled the same way Draw scales it,
                    // at the position from the last Draw. A new click raises NameClicked; a held
                    // button only sets isNamePressed, which Draw shows as black text.
                    if ((_input.NewClick && InputHelper.ClickedOnObject(_input.ClickPosition, lastDrawPosition, (int)(nameSize.X * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale), (int)(nameSize.Y * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale))) ||
                        (_input.IsMouseDown() && InputHelper.ClickedOnObject(_input.GetMousePosition(), lastDrawPosition, (int)(nameSize.X * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale), (int)(nameSize.Y * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale))))
                    {
                        if (_input.NewClick)
                        {
                            if (this.NameClicked != null)
                                this.NameClicked(this, new EventArgs());
                        }
                        else
                        {
                            this.isNamePressed = true;
                        }
                    }
                }
            }
            if (drawTitle)
            {
                // Mirrors the title offset that Draw applies before the tiles.
                _position.Y += PivotCategory.titleHeight * GameSettings.Global.MenuScale;
            }
            HandleMenuItemInput(_input);
        }

        /// <summary>
        /// Passes input to each item in list order with false as the item's on-screen flag, and
        /// stops if the list's count changes during the loop. menuItems must not be null here.
        /// </summary>
        protected virtual void HandleMenuItemInput(InputState _input)
        {
            int itemWidthCur = 0;
            int nrActivePoints = 0;
            for (int i = menuItems.Count, j = 0; j < i; j++)
            {
                if (i != menuItems.Count)
                    break;
                PivotMenuItem currentItem = menuItems[j];
                bool isOnScreen = false;
                currentItem.HandleInput(_input, isOnScreen);
                itemWidthCur += currentItem.Width * currentItem.Height;
                nrActivePoints++;
            }
        }

        /// <summary>
        /// alpha rises at 3 per second once loaded, so a full fade-in takes about a third of a
        /// second.
        /// </summary>
        public virtual void Update(float _elapsedTime)
        {
            if (contentLoaded && alpha != 1f)
            {
                alpha = Math.Min(1f, alpha + _elapsedTime * 3f);
            }

            // While unloaded, the indicator waits loadingDelay seconds (2 by default) and then
            // fades in at 1 per second; once loaded, it fades out at 2 per second. Example:
            // content loaded while loadingAlpha is 0.6 reaches 0 after 0.3 seconds, and only then
            // does Draw show the items.
            if (contentLoaded == false || loadingAlpha > 0.0f)
            {
                if (contentLoaded == true)
                {
                    loadingAlpha = Math.Max(0.0f, loadingAlpha - _elapsedTime * 2.0f);
                    return;
                }
                if (loadingDelay > 0.0f)
                {
                    loadingDelay -= _elapsedTime;
                }
                else
                {
                    loadingAlpha = Math.Min(1.0f, loadingAlpha + _elapsedTime * 1.0f);
                }
            }
        }

        /// <summary>
        /// Lets each item prepare before Draw, passing false as every item's selected flag; skipped
        /// until loaded and while fully transparent.
        /// </summary>
        public virtual void PreRender(SpriteBatch _spriteBatch, float _elapsedTime, bool _selected)
        {
            if (!contentLoaded)
                return;
            if (alpha == 0f)
                return;

            for (int i = menuItems.Count, j = 0; j < i; j++)
            {
                if (menuItems == null || i != menuItems.Count || j >= menuItems.Count)
                    break;
                menuItems[j].PreRender(_spriteBatch, _elapsedTime, false);
            }
        }

        /// <summary>
        /// Stores the title position first, so HandleInput can hit-test it even when the rest of
        /// this call returns early.
        /// </summary>
        public virtual void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            lastDrawPosition = _position;
            // Once the extent is known, a fully transparent category draws nothing.
            if (alpha == 0 && Width > 0)
                return;
            if (motherScreen.scrollDirection == FloodedRenderEngine.Scrolling.ScrollDirection.Horizontal)
            {
                // Culls only when Width is known; the vertical branch compares the same Width
                // against Y because there it holds the height.
                if (Width > 0)
                {
                    if (_position.X > (GameSettings.Global.screenResolution.X))
                        return;
                    if (_position.X + Width < 0 && Width > 0)
                        return;
                }
            }
            else
            {
                if (Width > 0)
                {
                    if (_position.Y > (GameSettings.Global.screenResolution.Y))
                        return;
                    if (_position.Y + Width < 0 && Width > 0)
                        return;
                }
            }
            // While loading, or while the indicator fades out, only the indicator is drawn. Width
            // is forced to one 150-pixel tile times MenuScale, so the category has a placeholder
            // extent.
            if (!contentLoaded || loadingAlpha > 0.0f)
            {
                if (loadingAlpha > 0.0f)
                {
                    if (drawLoadingTextureForPivots && GameSettings.Global.LoadingTexture != null)
                    {
                        // The texture is centred half a 150-pixel tile in from the position and
                        // drawn at half the global scale.
                        DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, _position + new Vector2(150 * GameSettings.Global.MenuScale * 0.5f), null, Color.White * loadingAlpha, 0f, new Vector2((float)GameSettings.Global.LoadingTexture.Width * 0.5f, (float)GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale * 0.5f, SpriteEffects.None, 0f, 1);
                    }
                    else
                    {
                        if (PivotCategory.drawTitleShadow)
                        {
                            DrawingManager.DrawOnHudLayer(PivotCategory.font, "Loading..", _position + new Vector2(-2f, 2f), Color.Black * loadingAlpha, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f, 1);
                        }
                        DrawingManager.DrawOnHudLayer(PivotCategory.font, "Loading..", _position, PivotCategory.titleColor * loadingAlpha, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f, 1);
                    }
                }
                Width = 150 * GameSettings.Global.MenuScale;
                return;
            }
            // The shadow is black and drawn first, 2 pixels left and down, so the title covers it;
            // a pressed title turns black.
            if (this.name != null && drawTitle && alpha > 0f)
            {
                Color textColor = PivotCategory.titleColor * alpha;
                if (this.isNamePressed)
                {
                    textColor = Color.Black * alpha;
                }
                if (PivotCategory.drawTitleShadow)
                {
                    DrawingManager.DrawOnHudLayer(PivotCategory.font, this.name, _position + new Vector2(-2f, 2f), Color.Black * alpha, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f, 1);
                }
                DrawingManager.DrawOnHudLayer(PivotCategory.font, this.name, _position, textColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f, 1);
            }

            // Tiles start below the title band, scaled by MenuScale.
            if (PivotCategory.drawTitle)
            {
                _position.Y += PivotCategory.titleHeight * GameSettings.Global.MenuScale;
            }
            DrawMenuItems(_spriteBatch, _position, _selected);
        }

        /// <summary>
        /// Places each item by sort mode, grows Width to the furthest tile edge along the scroll
        /// axis, draws items that overlap the screen and calls NoDraw for the rest. itemWidthCur
        /// accumulates each item's cell count (Width times Height) and feeds the two running-count
        /// modes.
        /// </summary>
        protected virtual void DrawMenuItems(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            int itemWidthCur = 0;
            int nrActivePoints = 0;
            if (menuItems == null)
                return;
            for (int i = menuItems.Count, j = 0; j < i; j++)
            {
                if (menuItems == null || i != menuItems.Count || j >= menuItems.Count)
                    break;
                PivotMenuItem currentItem = menuItems[j];

                Vector2 posToDraw = Vector2.Zero;
                
                if (sortDirection == SortDirection.LeftToRight)
                {
                    // Maps the running cell count into a row-major grid. With maxColumns 4 and
                    // three 1x1 items before it, a 2x1 item gets count 3, so x = 3; because 3+2
                    // exceeds 4, it wraps to x = 0, y = 1.
                    int x = itemWidthCur % maxColumns;
                    int y = itemWidthCur / maxColumns;
                    //prevents item display from being halfway out on left-right sort direction scrollscreen
                    if ((x + currentItem.Width) > maxColumns)
                    {
                        y++;
                        x = 0;
                    }
                    posToDraw.X = _position.X + x * (menuItemSize.X +  menuItemSpacing.X) * GameSettings.Global.MenuScale;
                    posToDraw.Y = _position.Y + y * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                }
                else if (sortDirection == SortDirection.TopToBottom)
                {
                    // Here cells run down a column of maxRows slots: columnIndex is the count in
                    // units of this item's width, and rowIndex is the column that slot falls in.
                    // With maxRows 3 and 1x1 items, the fourth item has count 3, which puts it in
                    // slot 0 of column 1.
                    int columnIndex = currentItem.Width > 0 && itemWidthCur > 0 ? (itemWidthCur / currentItem.Width) : 0;
                    int rowIndex = (columnIndex > 0 ? (columnIndex / maxRows) : 0);
                    //prevents item display from being halfway out on top-bottom sort direction scrollscreen
                    if ((columnIndex % maxRows) + currentItem.Height  > maxRows)
                    {
                        itemWidthCur += maxRows - (columnIndex % maxRows);
                        columnIndex = currentItem.Width > 0 && itemWidthCur > 0 ? (itemWidthCur / currentItem.Width) : 0;
                        rowIndex = (columnIndex > 0 ? (columnIndex / maxRows) : 0);
                    }
                    
                    // X uses this item's width in tiles as the column pitch.
                    posToDraw.Y = _position.Y + (columnIndex % maxRows) * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                    posToDraw.X = _position.X + (rowIndex) * (((menuItemSize.X  + menuItemSpacing.X) * currentItem.Width)) * GameSettings.Global.MenuScale;
                }
                else if (sortDirection == SortDirection.FillSpotLTR || sortDirection == SortDirection.FillSpotTTB)
                {
                    // Fill-spot modes use the cell that SortMenuItems chose and ignore the running
                    // count.
                    posToDraw.Y = _position.Y + currentItem.DedicatedPoint.Y * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                    posToDraw.X = _position.X + currentItem.DedicatedPoint.X * (menuItemSize.X + menuItemSpacing.X) * GameSettings.Global.MenuScale;
                }

                if (motherScreen.scrollDirection == FloodedRenderEngine.Scrolling.ScrollDirection.Horizontal)
                {
                    // Width grows to the far edge of this tile including one spacing and never
                    // shrinks here; for horizontal scrolling it measures along X.
                    if (((posToDraw.X - _position.X) + (currentItem.Width * (menuItemSize.X + menuItemSpacing.X)) * GameSettings.Global.MenuScale) > Width)
                    {
                        Width = (posToDraw.X - _position.X) + (currentItem.Width * (menuItemSize.X + menuItemSpacing.X)) * GameSettings.Global.MenuScale;
                    }
                }
                else
                {
                    // For vertical scrolling the extent is a height that also counts the title
                    // band, since _position was already moved below it.
                    float titlesize = PivotCategory.drawTitle ? PivotCategory.titleHeight : 0;
                    if (((posToDraw.Y - _position.Y) + titlesize * GameSettings.Global.MenuScale + (currentItem.Height * (menuItemSize.Y + menuItemSpacing.Y)) * GameSettings.Global.MenuScale) > Width)
                    {
                        Width = (posToDraw.Y - _position.Y) + titlesize * GameSettings.Global.MenuScale + (currentItem.Height * (menuItemSize.Y + menuItemSpacing.Y)) * GameSettings.Global.MenuScale;
                    }
                }
                bool drawSelection = false;
                // The on-screen test uses tile size without spacing against the screen rectangle
                // at the origin; items outside it get NoDraw instead.
                if (posToDraw.X < GameSettings.Global.screenResolution.X && posToDraw.X + currentItem.Width * menuItemSize.X * GameSettings.Global.MenuScale > 0f &&
                    posToDraw.Y < GameSettings.Global.screenResolution.Y && posToDraw.Y + currentItem.Height * menuItemSize.Y * GameSettings.Global.MenuScale > 0f)
                {
                    currentItem.Draw(_spriteBatch, posToDraw, alpha, drawSelection);
                }
                else
                {
                    currentItem.NoDraw();
                }
                // Advances the running count by the item's cell area after drawing, so the next
                // item is placed after it.
                itemWidthCur += currentItem.Width * currentItem.Height;
                nrActivePoints++;
            }
        }
    }
}
