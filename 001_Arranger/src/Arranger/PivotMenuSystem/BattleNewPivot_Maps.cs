/*
 * Builds a pivot menu category of puzzle thumbnails for starting a new battle, then passes a
 * selection to a confirm screen and a confirmation to a new-game service call. LoadContent adds
 * one item per puzzle from the first list and from each later list whose purchase is owned.
 * Selecting an item stores its indices on the mother screen and pushes a confirm screen. The
 * confirm screen's event starts a game against the selected friend. Both handlers cast the mother
 * screen to BattlesScreen_new_puzzle and read its selectedFriend.
 */
namespace Arranger.PivotMenuSystem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SharedClasses.PivotMenuSystem;

    internal class BattleNewPivot_Maps : SharedClasses.PivotMenuSystem.PivotCategory
    {
        public BattleNewPivot_Maps(string _name, PivotMenuScreenBase _motherScreen) : base(_name, _motherScreen) { }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            BattleNewPuzzleItem.LoadContent(_content);
            for (int i = 0; i < GameSettings.PuzzleLists.Length; i++)
            {
                // List 0 is always shown; a later list is shown only if some purchase slot j maps
                // to index i and is owned. Example: with indices {2,3} and only purchase 1 owned,
                // list 3 is shown and list 2 is skipped.
                if (i > 0) // check if in app purchase map list
                {
                    bool ok = false;
                    for (int j = 0; j < GameSettings.Global.InAppPurchasePuzzleListIndex.Length; j++)
                        if (GameSettings.Global.InAppPurchasePuzzleListIndex[j] == i && GameSettings.Global.InAppPurchaseManager.OwnsInAppPurchase(j)) ok = true;
                    if (!ok) continue;
                }
                for (int j = 0; j < GameSettings.PuzzleLists[i].PuzzleItems.Count; j++)
                {
                    Rectangle thumbTexture = GameSettings.PuzzleLists[i].PuzzleItems[j].ThumbTexture;
                    APivotMenuItem a_pmi = null;
                        a_pmi = new BattleNewPuzzleItem(null, this, thumbTexture, ArrangerGame.screenManager.menuItemBack, i, j);
                        a_pmi.Selected += new System.EventHandler<System.EventArgs>(pmi_Selected);
                    AddMenuItem(a_pmi);
                }
            }
            // Sets the sort direction and column or row limit before base loading runs.
            ResolutionChanged();
            base.LoadContent(_content);
        }

        void pmi_Selected(object sender, System.EventArgs e)
        {
                BattleNewPuzzleItem scm = (BattleNewPuzzleItem)sender;
                ((BattlesScreen_new_puzzle)this.motherScreen).selectedPuzzle = new Point(scm.PuzzleListIndex, scm.PuzzleIndex);
                BattlesScreen_new_confirm battlesConfirmScreen = new BattlesScreen_new_confirm(((BattlesScreen_new_puzzle)this.motherScreen).selectedFriend, ((BattlesScreen_new_puzzle)this.motherScreen).selectedPuzzle);
                battlesConfirmScreen.ConfirmEH += new System.EventHandler<SharedClasses.PlayerIndexEventArgs>(confirmScreen_ConfirmEH);
                this.motherScreen.ScreenManager.AddScreen(battlesConfirmScreen);
        }

        void confirmScreen_ConfirmEH(object sender, SharedClasses.PlayerIndexEventArgs e)
        {
            // Starts a new game using the selected friend's user ID and display name and the Name
            // of the puzzle at the stored indices, then closes the mother screen.
            GameSettings.Global.GlobalServices_Turn_NewGame(((BattlesScreen_new_puzzle)this.motherScreen).selectedFriend.UserID.ToString(), ((BattlesScreen_new_puzzle)this.motherScreen).selectedFriend.DisplayName, MexondGamesServices.MexondGamesServiceReference.UserServiceEnum.OtherFriend, 0, GameSettings.PuzzleLists[((BattlesScreen_new_puzzle)this.motherScreen).selectedPuzzle.X].PuzzleItems[((BattlesScreen_new_puzzle)this.motherScreen).selectedPuzzle.Y].Name);
            this.motherScreen.ExitScreen();
        }

        public override void UnloadContent()
        {
            // LoadContent adds items without clearing, so without this a reload would duplicate
            // every thumbnail.
            this.menuItems.Clear();
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            if (this.motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                this.sortDirection = SortDirection.LeftToRight;
                this.maxColumns = 2;
            }
            else
            {
                this.sortDirection = SortDirection.TopToBottom;
                // A phone in landscape gets 2 rows, anything else 3; for example, an 800x480 phone
                // gives 2.
                this.maxRows = (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 2 : 3;
            }
            base.ResolutionChanged();
        }

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            base.HandleInput(_input, _position);
        }

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.White * alpha;
            float textScalingFactor = 0.65f;
            // The category title is drawn at 65% of menu scale, shifted 5 right and 32 up in
            // menu-scaled units and faded by alpha.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, name, _position + new Vector2(5f, -32f) * GameSettings.Global.MenuScale,
                color, 0f, Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * textScalingFactor, SpriteEffects.None, 0,
                1);
            base.Draw(_spriteBatch, _position, _selected);
        }
    }
}
