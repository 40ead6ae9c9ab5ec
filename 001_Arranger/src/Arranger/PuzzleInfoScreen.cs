/*
 * Shows a pivot menu for one puzzle list item, made of an info pivot followed by leaderboard
 * pivots. Its ResolutionChanged picks a scroll direction before the base layout and then moves the
 * base position for that direction.
 */
using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Arranger.PivotMenuSystem;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using MexondGamesServices.MexondGamesServiceReference;

namespace Arranger
{
	class PuzzleInfoScreen : PivotMenuScreen
	{
		private PuzzleListItem puzzleListItem;
		private bool onlyMenuBtn;

		public Vector2 BasePosition
		{
			get { return this.basePosition_tl; }
		}

		public PuzzleInfoScreen(PuzzleListItem _puzzleListItem, bool _onlyMenuBtn)
		{
			this.onlyMenuBtn = _onlyMenuBtn;
			this.puzzleListItem = _puzzleListItem;
			this.TransitionOffTime = 0.5f;
			this.TransitionOnTime = 0.5f;

			this.DisplayBackBtn = true;

			// The pivot order is info first, then leaderboards; the middle leaderboard is added
			// only when an online user exists, so there are three or four categories.
			this.categories.Add(new PuzzleInfoPivot(_puzzleListItem, null, this, onlyMenuBtn));
			this.categories.Add(new LeaderboardPivot(_puzzleListItem, true, LeaderboardScope.DayUserWorldWide, false, this));
			if (GameSettings.Global.OnlineUser != null)
				this.categories.Add(new LeaderboardPivot(_puzzleListItem, false, LeaderboardScope.DayUserWorldWide, true, this));
			this.categories.Add(new LeaderboardPivot(_puzzleListItem, false, LeaderboardScope.DaySocialWorldWide, false, this));
			this.EnabledGestures = GestureType.Tap | GestureType.Hold;
		}

		public override void LoadContent()
		{
			this.ResolutionChanged();
			base.LoadContent();
		}
		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		public override void ResolutionChanged()
		{
			// Phones in portrait (width not greater than height) always scroll vertically; in
			// every other case GameSettings.UseVerticalMenu decides.
			if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
				this.scrollDirection = PivotMenuScreen.ScrollDirection.Vertical;
			else
			{
				if (GameSettings.UseVerticalMenu)
					this.scrollDirection = PivotMenuScreen.ScrollDirection.Vertical;
				else
                    this.scrollDirection = PivotMenuScreen.ScrollDirection.Horizontal;
			}
			// The base layout depends on scrollDirection, so the direction is set before it and
			// the position is adjusted after it.
			base.ResolutionChanged();
			if (this.scrollDirection == PivotMenuScreen.ScrollDirection.Horizontal)
			{
				// Moves the left edge so that the back area, the spacing and half a default menu
				// item are centred around mid-screen, clamped at 0 on narrow screens.
				this.basePosition_tl.X = Math.Max(0, GameSettings.Global.screenResolution.X * 0.5f
					- (ArrangerGame.screenManager.BackWidth * 0.5f * GameSettings.Global.MenuScale + this.spacing + PivotCategory.default_menuItemSize.X * 0.5f * GameSettings.Global.MenuScale));
			}
			else
			{
				// In vertical mode the content moves down by 60 scaled units.
				this.basePosition_tl.Y = this.basePosition_tl.Y + 60 * GameSettings.Global.MenuScale;
			}
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Profile info is shown only while this screen is on top and not covered.
			if (!otherScreenHasFocus && !coveredByOtherScreen)
				ScreenManager.DisplayProfileInfo();

			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		protected override void OnCancel()
		{
			this.ExitScreen();
		}
	}
}
