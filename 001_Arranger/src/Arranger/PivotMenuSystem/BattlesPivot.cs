/*
 * Shows one list of turn-based battles (your turn, their turn or completed) as a pivot menu
 * category and opens the chosen battle. Update decides when the list is stale, from a static
 * request counter set by RefreshAsap, from a change in the length of the matching
 * GameSettings.Global turn array, or from the screen being inactive. Draw then rebuilds the items
 * from that array, but only while the screen is active, no game fetch is running and exactly two
 * screens are open. Selecting an item runs ppi_Selected, which finds the matching puzzle by map
 * name, checks trial and purchase state and pushes a LoadingScreen.
 */
using System;
using System.Collections.Generic;
using SharedClasses.PivotMenuSystem;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using SharedClasses;

using FloodedRenderEngine.Drawing;
using MexondGamesServices.MexondGamesServiceReference;

namespace Arranger.PivotMenuSystem
{
	class BattlesPivot : PivotCategory
	{
		#region Variables

		public bool NeedRefresh;
		private bool firstLoad;
		public float inactiveTileAnimationTime;

		/// <summary>
		/// Counts down between sweeps of the inactive tile animation; starts at the 6 second
		/// maximum.
		/// </summary>
		private float nextInactiveTileAnimationTime = nextInactiveTileAnimationTimeMax;

		private BattlesPivotItem.TurnListType turnListType;

		/// <summary>
		/// Static so RefreshAsap can flag a refresh without an instance; it counts the requests,
		/// and the next Update of each instance moves a request it has not seen into NeedRefresh.
		/// </summary>
		private static int setNeedRefresh = 0;
		/// <summary>
		/// Last value of setNeedRefresh this instance acted on.
		/// </summary>
		private int seenNeedRefresh = 0;
		/// <summary>
		/// Static, so one selection is shared by every BattlesPivot; the constructor resets it to
		/// -1 and the Length type.
		/// </summary>
		public static int selectedListItemIndex = -1;
		public static BattlesPivotItem.TurnListType selectedListType = BattlesPivotItem.TurnListType.Length;

		Rectangle ico_theirTurnSrcRec;
		Rectangle ico_yourTurnSrcRec;

		#endregion
		#region constants

		const float nextInactiveTileAnimationTimeMax = 6.0f;
		
		#endregion

		#region properties

		public List<PivotMenuItem> MenuItems { get { return menuItems; } set { menuItems = value; } }
		public PivotMenuScreenBase.ScrollDirection ScrollDirection { get { return motherScreen.scrollDirection; } }

		public int MaxRows { get { return maxRows; } }

		#endregion

		public BattlesPivot(string _name, BattlesPivotItem.TurnListType _turnListType, PivotMenuScreenBase _motherScreen)
			: base(_name, _motherScreen)
		{
			turnListType = _turnListType;
			NeedRefresh = true;
			firstLoad = true;
			// Requests made before this instance existed are ignored, though NeedRefresh is
			// already true.
			seenNeedRefresh = setNeedRefresh;

			selectedListItemIndex = -1;
			selectedListType = BattlesPivotItem.TurnListType.Length;

			// Halves the inherited item height and vertical spacing, giving rows half the default
			// height.
			menuItemSpacing = new Vector2(menuItemSpacing.X, menuItemSpacing.Y * 0.5f);
			menuItemSize = new Vector2(menuItemSize.X, menuItemSize.Y * 0.5f);
		}

		/// <summary>
		/// If a new resolution has been set
		/// </summary>
		public override void ResolutionChanged()
		{
            // A vertical pivot lays items out left to right in two columns; a horizontal pivot
            // fills columns top to bottom with 4 rows on a landscape phone and 6 otherwise.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2; 
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 4 : 6;
            }

			// Called last so the base layout sees the sort direction and limits just set.
			base.ResolutionChanged();			
		}

		public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
		{
			BattlesPivotItem.LoadContent(_content);
			// Icon source rectangles used by Draw beside the title of the your-turn and their-turn
			// lists.
			ico_theirTurnSrcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_theirturn").SourceRectangle;
			ico_yourTurnSrcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_yourturn").SourceRectangle;

			// Applies the layout once content is loaded.
			ResolutionChanged();
		}

		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		public static void RefreshAsap()
		{
			// Each call bumps the counter, so every instance sees a difference on its next Update,
			// whatever its last seen value.
			setNeedRefresh++;
		}

		/// <summary>
		/// Checks whether the list needs a refresh and updates the inactive tile animation.
		/// </summary>
		/// <param name="_elapsedTime">The time elapsed</param>
		public override void Update(float _elapsedTime)
		{
			base.Update(_elapsedTime);

			if (setNeedRefresh != seenNeedRefresh)
			{
				NeedRefresh = true;
				seenNeedRefresh = setNeedRefresh;
			}
			else
			{
				TurnInfo[] newTurnList;
				if (turnListType == BattlesPivotItem.TurnListType.myTurn)
					newTurnList = GameSettings.Global.Turn_MyTurn;
				else if (turnListType == BattlesPivotItem.TurnListType.theirTurn)
					newTurnList = GameSettings.Global.Turn_Waiting;
				else
					newTurnList = GameSettings.Global.Turn_Completed;

				// Only a change in count triggers a refresh here: a null array with items shown,
				// or a length different from the item count.
				if ((newTurnList == null && menuItems.Count > 0) || (newTurnList != null && newTurnList.Length != menuItems.Count))
				{
					NeedRefresh = true;
				}
			}
			
			if (motherScreen.ScreenState != ScreenState.Active)
			{
				// Set every frame while inactive, so the list is rebuilt on the first Draw after
				// the screen is active again.
				NeedRefresh = true;
			}

			// Once started, the sweep advances at half of the elapsed time and resets to 0 after
			// passing 1, so it lasts about 2 units of elapsed time; at 0.016 per frame that is
			// about 125 frames.
			if (inactiveTileAnimationTime > 0)
			{
				inactiveTileAnimationTime += _elapsedTime * 0.5f;
				if (inactiveTileAnimationTime > 1)
				{
					inactiveTileAnimationTime = 0;
				}
			}

			// Only a fully shown category counts down; when the 6 unit wait ends, the timer
			// restarts and the sweep is nudged above 0, which starts the branch above on the next
			// Update.
			if (alpha == 1 && inactiveTileAnimationTime == 0)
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
		}

		protected override void DrawMenuItems(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
		{
		    base.DrawMenuItems(_spriteBatch, _position, _selected);
		}

		/// <summary>
		/// Drawing the "non" menu classes, e.g. menu background.
		/// </summary>
		/// <param name="_spriteBatch">The spritebatch to draw with</param>
		/// <param name="_position">The position to draw at</param>
		/// <param name="_selected">If the class is selected or not</param>
		public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
		{
			// Cleared on each draw of this category.
			MainMenuScreen.selectedPuzzlePosition = Vector2.Zero;

			base.Draw(_spriteBatch, _position, _selected);

			// The title is shown when items exist; with no items, the your-turn and their-turn
			// lists look at the other turn array instead of their own.
			bool listExist = false;
			if (menuItems != null && (menuItems.Count > 0))
				listExist = true;
			else
			{
				if (turnListType == BattlesPivotItem.TurnListType.myTurn)
					listExist = !(GameSettings.Global.Turn_Waiting == null || GameSettings.Global.Turn_Waiting.Length == 0);
				else if (turnListType == BattlesPivotItem.TurnListType.theirTurn)
					listExist = !(GameSettings.Global.Turn_MyTurn == null || GameSettings.Global.Turn_MyTurn.Length == 0);
			}

			// Width is set once, when it is still 0: two item widths for a horizontal pivot, one
			// item height for a vertical one.
			if (listExist && Width == 0)
			{
				if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
					Width = menuItemSize.X * 2 * GameSettings.Global.MenuScale;
				else
					Width = menuItemSize.Y * 1 * GameSettings.Global.MenuScale;
			}

			// Draw Title only if there is a list
			if ((name != null) && (name.Length > 0) && listExist)
			{
				Color newColor = Color.White * alpha;
				float scaleMultiplier = 0.65f;

				DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, name, _position + new Vector2(5, -32) * GameSettings.Global.MenuScale,
					newColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * scaleMultiplier, SpriteEffects.None, 0f);

				// draw icon only if it isnt the completed list
				if (turnListType != BattlesPivotItem.TurnListType.completed)
				{
					// The completed list gets no icon; the icon sits 15 units right of the scaled
					// title, and its origin at half its height centers it on the title's vertical
					// middle.
					Rectangle sourceRec = (turnListType == BattlesPivotItem.TurnListType.myTurn) ? ico_yourTurnSrcRec : ico_theirTurnSrcRec;

					Vector2 origPos = motherScreen.ScreenManager.Font.MeasureString(name);
					DrawingManager.DrawOnHudLayer(BattleScreen.BattleMenuMaterial.Texture, _position + new Vector2(15 + origPos.X * scaleMultiplier, origPos.Y * 0.5f * scaleMultiplier - 32) * GameSettings.Global.MenuScale,
						sourceRec, Color.White * alpha, 0, new Vector2(0, sourceRec.Height * 0.5f), GameSettings.Global.MenuScale,
						SpriteEffects.None, 0f);
				}
			}

			// Draw Loading text
			if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.turn_getgames)
			{
				TurnInfo[] newTurnList;
				if (turnListType == BattlesPivotItem.TurnListType.myTurn)
					newTurnList = GameSettings.Global.Turn_MyTurn;
				else if (turnListType == BattlesPivotItem.TurnListType.theirTurn)
					newTurnList = GameSettings.Global.Turn_Waiting;
				else
					newTurnList = GameSettings.Global.Turn_Completed;

				// No list exist, show "Loading text"
				if (newTurnList == null || newTurnList.Length == 0)
				{
					DrawingManager.DrawOnHudLayer(font, "Loading..", _position, titleColor, 
						0, Vector2.Zero, GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0f);
				}
			}

			// The rebuild waits for an active screen, no fetch in progress and exactly two
			// screens, so NeedRefresh can stay true over many frames.
			if (NeedRefresh && motherScreen.ScreenState == ScreenState.Active && GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.turn_getgames
				&& ArrangerGame.screenManager.NrOfScreens() == 2)
			{
				TurnInfo[] newTurnList;
				if (turnListType == BattlesPivotItem.TurnListType.myTurn)
					newTurnList = GameSettings.Global.Turn_MyTurn;
				else if (turnListType == BattlesPivotItem.TurnListType.theirTurn)
					newTurnList = GameSettings.Global.Turn_Waiting;
				else
					newTurnList = GameSettings.Global.Turn_Completed;

				if (firstLoad)
				{
					// Marks content as not loaded so the base LoadContent below runs the first
					// time.
					contentLoaded = false;
				}

				// Old items are disposed before the list is cleared.
				foreach (BattlesPivotItem ppi in menuItems)
				{
					ppi.Dispose();
				}
				// The shared selection is kept only when the new array has as many entries as the
				// old item list.
				if (newTurnList == null || newTurnList.Length != menuItems.Count)
				{
					selectedListItemIndex = -1;
				}
				menuItems.Clear();

				if (newTurnList != null)
				{
					for (int i = 0; i < newTurnList.Length; i++)
					{
						TurnInfo newTurnInfo = newTurnList[i];

						BattlesPivotItem newPPI = null;
						newPPI = new BattlesPivotItem(newTurnInfo, turnListType, this);
						// Completed battles get no Selected handler, so they cannot be opened.
						if (turnListType != BattlesPivotItem.TurnListType.completed)
						{
							newPPI.Selected += new EventHandler<EventArgs>(ppi_Selected);
						}

						AddMenuItem(newPPI);
					}

					Width = menuItemSize.Y * 1 * GameSettings.Global.MenuScale;
				}

				// Later rebuilds show the category at full alpha; the first build leaves alpha to
				// base.LoadContent.
				if (!firstLoad)
				{
					alpha = 1;
				}
				if (firstLoad)
				{
					base.LoadContent(null);
				}
				firstLoad = false;

				// Cleared only after a rebuild, so a refresh blocked by the checks above is
				// retried on a later Draw.
				NeedRefresh = false;
			}
		}

		private int justClickedIndex;
		/// <summary>
		/// Handling of the Input to the pivot menu selector, only applicable between the two categories
		/// </summary>
		/// <param name="_input">The inputstate to pass</param>
		/// <param name="_position">The position to draw at</param>
		public override void HandleInput(InputState _input, Vector2 _position)
		{
			// Reset before the base call so that only an index stored by ppi_Selected during this
			// input pass is spared from UnSelect.
			justClickedIndex = -1;
			base.HandleInput(_input, _position);

			if (_input.NewClick)
			{
				for (int i = 0; i < menuItems.Count; i++)
				{
					if (justClickedIndex != i)
					{
						((BattlesPivotItem)menuItems[i]).UnSelect();
					}
				}
			}
		}

		private void ppi_Selected(object sender, EventArgs e)
		{
			BattlesPivotItem ppi = (BattlesPivotItem)sender;

			// Clicks are ignored while turn_getgames runs; trial players get a TrialScreen instead
			// of the battle.
			if (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.turn_getgames)
			{
				if (GameSettings.Global.IsTrial)
				{
					TrialScreen newT = new TrialScreen();
					ArrangerGame.screenManager.AddScreen(newT);
					return;
				}

				// Find list where message comes from 
				int puzzleListIndex = -1;
				int puzzleItemIndex = -1;
				int iapListIndex = -1;
				bool purchasedPuzzleList = false;
				// Finds the puzzle whose Name equals the turn's map name; break leaves only the
				// inner loop, so a match in a later list replaces an earlier one.
				for (int i = 0; i < GameSettings.PuzzleLists.Length; i++)
				{
					if (GameSettings.PuzzleLists[i] == null) continue;
					for (int j = 0; j < GameSettings.PuzzleLists[i].PuzzleItems.Count; j++)
					{
						if (GameSettings.PuzzleLists[i].PuzzleItems[j] == null)
							continue;

						if (GameSettings.PuzzleLists[i].PuzzleItems[j].Name == ppi.turnInfo.mapName)
						{
							puzzleListIndex = i;
							puzzleItemIndex = j;

							// iapListIndex is the position k whose entry equals the puzzle list
							// index i; -1 means the list is not sold in-app.
							for (int k = 0; k < GameSettings.Global.InAppPurchasePuzzleListIndex.Length; k++)
							{
								if (GameSettings.Global.InAppPurchasePuzzleListIndex[k] == i)
								{
									iapListIndex = k;
									break;
								}
							}

							if ((iapListIndex >= 0) && GameSettings.Global.InAppPurchaseManager.OwnsInAppPurchase(iapListIndex))
							{
								purchasedPuzzleList = true;
							}

							break;
						}
					}
				}

				// A map name with no local puzzle plays the cancel sound and does nothing else.
				if (puzzleListIndex < 0 || puzzleItemIndex < 0)
				{
					// Not existing puzzle...
					AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_cancel);
					return;
				}

				// Clicked returns 0 when nothing should happen and 1 to open the battle; every
				// other item is unselected and this one's index saved.
				int selection = ppi.Clicked();

				for (int i = 0; i < menuItems.Count; i++)
				{
					BattlesPivotItem ppi1 = (BattlesPivotItem)menuItems[i];
					if (ppi1 != ppi)
					{
						ppi1.UnSelect();
					}
					else
					{
						justClickedIndex = i;
					}
				}

				if (selection == 0)
				{
					return;
				}

				if (selection == 1)
				{
					// Opens the battle for free lists or owned in-app lists, passing the turn ID
					// as an int, then schedules a refresh and clears every selection.
					if (iapListIndex < 0 || purchasedPuzzleList)
					{
						motherScreen.ScreenManager.AddScreen(new LoadingScreen(GameSettings.PuzzleLists[puzzleListIndex].PuzzleItems[puzzleItemIndex], false, Convert.ToInt32(ppi.turnInfo.turnID), 0));
						NeedRefresh = true;

						for (int i = 0; i < menuItems.Count; i++)
						{
							((BattlesPivotItem)menuItems[i]).UnSelect();
						}
					}
				}
			}
		}
	}
}
