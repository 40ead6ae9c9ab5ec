/*
 * Base screen for pivot menus. It places PivotCategory blocks one after another along a scroll
 * axis, scrolls them by touch, flick or mouse, and draws an optional back button with a divider
 * line. ResolutionChanged sets the start position basePosition_tl and the end margins
 * basePosition_br. HandleInput and Draw then walk the categories in list order, advancing by each
 * non-zero Width plus spacing. HandleInput also recomputes totalWidth, which Update uses to stop
 * momentum and ease back past either end. Category content loads one category at a time across
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoGame.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace SharedClasses.PivotMenuSystem
{
	class PivotMenuScreenBase : GameScreenBase
	{
		public enum ScrollDirection
		{
			Horizontal,
			Vertical
		}

		/// <summary>
		/// Axis along which categories are laid out. In touch mode the scroll component on the
		/// other axis is kept at zero.
		/// </summary>
		public ScrollDirection scrollDirection;
		/// <summary>
		/// Offset subtracted from basePosition_tl along the scroll axis, so larger values move the
		/// content toward the start of the screen.
		/// </summary>
		protected Vector2 scrollPosition;
		public bool SkipScrolling;
		/// <summary>
		/// Target for page scrolling in wpPivots mode. It moves in steps of one screen width, and
		/// Update eases scrollPosition toward it.
		/// </summary>
		protected Vector2 wantedScrollPosition;
		/// <summary>
		/// Reset each HandleInput call and set while the finger drags the content directly, so
		/// Update skips momentum and page snapping for that frame.
		/// </summary>
		private bool skipAutoScroll;
		/// <summary>
		/// Momentum added to scrollPosition each Update and decayed there. It comes from a flick or
		/// from the last drag amount.
		/// </summary>
		protected Vector2 scrollSpeed;
		/// <summary>
		/// Hit area of the back button: the drawn rectangle scaled by btn_touch_scale around its
		/// centre.
		/// </summary>
		private Rectangle backBtn_touch_Rectangle;

		/// <summary>
		/// Set when a flick moved the page target, so the release check on the next frame is
		/// skipped and the gesture does not step a second time.
		/// </summary>
		bool lastWasFlick;

		// Height of one menu entry in pixels.
		protected float spacing;
		/// <summary>
		/// Length of the content along the scroll axis, counting spacing between categories but not
		/// after the last one.
		/// </summary>
		protected float totalWidth;
		/// <summary>
		/// Selects page scrolling in screen-width steps up to (categories.Count - 1) screens,
		/// instead of free momentum scrolling.
		/// </summary>
		protected bool wpPivots;
		/// <summary>
		/// True while the position is past either end and being eased back by Update.
		/// </summary>
		bool isRubberBanding;
		/// <summary>
		/// Static, so the tile lookup in LoadContent happens once for all screens. Width 0 means it
		/// has not been found yet.
		/// </summary>
		private static Rectangle blank_srcrec;
		protected bool DisplayBtnLine;
		private Rectangle btnLine_Rectangle;
		protected bool DisplayBackBtn;
		protected Rectangle backBtn_Rectangle;
		static Rectangle backBtnSourceRectangle;
		bool backBtnPressed;

		protected Vector2 basePosition_tl;
		protected Vector2 basePosition_br;
		protected List<PivotCategory> categories;
		/// <summary>
		/// Load queue; the head entry is the category currently loading.
		/// </summary>
		protected List<PivotCategory> categoriesNeedLoad;
		/// <summary>
		/// refresh_TotalWidth_ad is raised by ResolutionChanged and turned into refresh_TotalWidth
		/// at the end of the next Draw. That forces the next HandleInput to recompute totalWidth
		/// even without input, after which it is lowered again.
		/// </summary>
		private bool refresh_TotalWidth;
		private bool refresh_TotalWidth_ad;
		/// <summary>
		/// Darkening of the back button, from 0 to 1.
		/// </summary>
		private float backBtnPressed_alpha;

		public Rectangle BackBtn_Rectangle
		{
			get { return backBtn_Rectangle; }
		}

		public PivotMenuScreenBase()
		{
			this.categories = new List<PivotCategory>();
            this.categoriesNeedLoad = new List<PivotCategory>();
			scrollDirection = ScrollDirection.Horizontal;
			isRubberBanding = false;
			DisplayBackBtn = false;
			DisplayBtnLine = false;
			SkipScrolling = false;
			refresh_TotalWidth = false;
			refresh_TotalWidth_ad = false;
		}

		public override void Initialize()
		{
			base.Initialize();

			ResolutionChanged();
		}

		public override void LoadContent()
		{
			// load default back button and blank tiles once
			try
			{
                // Exceptions from the material lookup are swallowed, leaving the button size as it
                // was.
                if (backBtnSourceRectangle.Width == 0)
                {
                    MaterialTile backBtnTile = GameSettings.Global.MenuMaterial.GetTileByName("btn_back");
                    if (backBtnTile != null)
                        PivotMenuScreenBase.backBtnSourceRectangle = backBtnTile.SourceRectangle;
                }

                if (blank_srcrec.Width == 0)
                {
                    MaterialTile blank = GameSettings.Global.MenuMaterial.GetTileByName("blank");
                    if (blank != null)
                        PivotMenuScreenBase.blank_srcrec = blank.SourceRectangle;
                }
                this.SetBackBtnSize();
			}
			catch { }

			//load pivot things
			if (PivotCategory.font == null)
			{
				//load global pivot categories
                GameSettings.LoadPivotCategory();
                // Runs again after the global pivot settings load, because the layout reads
                // PivotCategory sizes and offsets.
                ResolutionChanged();
			}

			// Every category is queued, but only the first starts loading here. Update starts each
			// following one after its predecessor reports ContentLoaded.
			foreach (var category in this.categories)
			{
                this.categoriesNeedLoad.Add(category);
			}

            if (this.categoriesNeedLoad.Count > 0)
            {
                this.categoriesNeedLoad[0].LoadContent(this.ScreenManager.Content);
            }

			base.LoadContent();
		}

		public override void UnloadContent()
		{
			foreach (var cat in this.categories)
			{
				cat.UnloadContent();
			}
			base.UnloadContent();
		}

		public override void ResolutionChanged()
		{
			base.ResolutionChanged();

			// Only the button's position is set here; SetBackBtnSize fills in its size from the
			// source tile.
			if (GameSettings.Global.IsPhone || GameSettings.Global.TinyTablet)
				this.backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_smallscreen * GameSettings.Global.MenuScale), (int)(PivotCategory.btn_offset_smallscreen * GameSettings.Global.MenuScale), 0, 0);
			else
				this.backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), (int)(PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), 0, 0);

			if (GameSettings.Global.IsTV)
			{
				// On TV the button is pushed inward to at least the TV-safe offset.
				backBtn_Rectangle.X = Math.Max(backBtn_Rectangle.X, PivotCategory.btn_offset_tvsafe.X);
				backBtn_Rectangle.Y = Math.Max(backBtn_Rectangle.Y, PivotCategory.btn_offset_tvsafe.Y);
			}

			this.SetBackBtnSize();

			if (GameSettings.Global.IsPhone)
			{
				// The gap between categories, also used as the default end margin.
				this.spacing = 30 * GameSettings.Global.MenuScale;
			}
			else
			{
				this.spacing = 60 * GameSettings.Global.MenuScale;
			}

			float titleH = (PivotCategory.drawTitle ? PivotCategory.titleHeight : 0);

			// Update uses basePosition_tl + basePosition_br to work out how much of the screen the
			// content may fill.
			basePosition_br = new Vector2(spacing, spacing);

			// In portrait, or on devices other than phones, the three-row block plus title is
			// centred vertically. For example, a screen height of 1080 with rows of 200+20 and a
			// 60 title at MenuScale 1 gives (1080 - 720) / 2 = 180.
			if (GameSettings.Global.screenResolution.Y > GameSettings.Global.screenResolution.X || !GameSettings.Global.IsPhone)
			{
				basePosition_tl = new Vector2(GameSettings.Global.screenResolution.X * 0.1f,
                    (GameSettings.Global.screenResolution.Y - ((PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 3.0f + titleH) * GameSettings.Global.MenuScale) * 0.5f);
			}
			else
			{
				// Landscape phones instead start at 16% of that block's height from the top.
				float totalH = ((PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 3.0f + titleH);
				basePosition_tl = new Vector2(GameSettings.Global.screenResolution.X * 0.1f, totalH * 0.16f * GameSettings.Global.MenuScale);
			}

			if (this.scrollDirection == ScrollDirection.Vertical)
			{
				// Vertical layout centres two default columns horizontally and starts just below
				// the back button.
				basePosition_tl.X = (GameSettings.Global.screenResolution.X - (PivotCategory.default_menuItemSize.X + PivotCategory.default_menuItemSpacing.X) * 2.0f * GameSettings.Global.MenuScale) * 0.5f;
				basePosition_tl.Y = backBtn_Rectangle.Bottom * 1.2f;
                // Keeps an end margin of at least 100 scaled pixels at the bottom.
                basePosition_br.Y = Math.Max(basePosition_br.Y, 100f * GameSettings.Global.MenuScale);
			}

			if (GameSettings.Global.IsTV)
			{
				basePosition_br.X = Math.Max((float)PivotCategory.btn_offset_tvsafe.X, basePosition_br.X);
				basePosition_br.Y = Math.Max((float)PivotCategory.btn_offset_tvsafe.Y, basePosition_br.Y);
			}

			foreach (var the_cat in this.categories)
			{
				the_cat.ResolutionChanged();
			}

			refresh_TotalWidth_ad = true;
		}

        protected void SetBackBtnSize()
        {
            Rectangle rect = backBtnSourceRectangle;
            if (rect.Width > 0)
            {
                // The button is only sized once its source tile is known.
                backBtn_Rectangle.Width = (int)((float)rect.Width * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                backBtn_Rectangle.Height = (int)((float)rect.Height * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                // The touch area is centred on the drawn button. For example, a 100-pixel button
                // with btn_touch_scale 1.5 gets a 150-pixel area starting 25 pixels left of and
                // above it.
                backBtn_touch_Rectangle = new Rectangle(backBtn_Rectangle.X + ((int)(backBtn_Rectangle.Width * 0.5f) - (int)(backBtn_Rectangle.Width * PivotCategory.btn_touch_scale * 0.5f)),
                    backBtn_Rectangle.Y + ((int)(backBtn_Rectangle.Height * 0.5f) - (int)(backBtn_Rectangle.Height * PivotCategory.btn_touch_scale * 0.5f)),
                    (int)(backBtn_Rectangle.Width * PivotCategory.btn_touch_scale),
                    (int)(backBtn_Rectangle.Height * PivotCategory.btn_touch_scale));

                if (blank_srcrec.Width > 0)
                {
                    // The line spans the full screen width and extends lineOffset above and below
                    // the button.
                    int lineOffset = (int)(5f * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                    btnLine_Rectangle.Width = GameSettings.Global.screenResolution.X;
                    btnLine_Rectangle.Height = backBtn_Rectangle.Height + lineOffset * 2;
                    btnLine_Rectangle.X = 0;
                    btnLine_Rectangle.Y = backBtn_Rectangle.Y - lineOffset;
                }
            }
        }

		public override void HandleInput(InputState input)
		{
			// Input is ignored while the screen transitions on or off.
			if (this.TransitionPosition != 0f)
				return;

			backBtnPressed = false;

			bool hasClick = input.NewClick;
			bool hasMouseDown = input.IsMouseDown() || input.LastMouseDown();
			bool hasSteamInput = GameSettings.Global.useGamePad || GameSettings.Global.useSteamController;

			// refresh_TotalWidth runs the layout pass below even without input, so totalWidth
			// catches up after a resolution change.
			if (hasSteamInput || hasClick || hasMouseDown || refresh_TotalWidth)
			{
				// check back btn
				if ((hasClick || hasMouseDown) && !GameSettings.Global.useGamePad && DisplayBackBtn)
				{
					// A click on the button cancels immediately. A hold over it only marks it
					// pressed, which darkens it in Draw.
					if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, backBtn_touch_Rectangle))
					{
						OnCancel();
						backBtnPressed = true;
					}
					else if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), this.backBtn_touch_Rectangle))
					{
						backBtnPressed = true;
					}
				}

				// While the back button is held, categories receive no input and totalWidth keeps
				// its previous value.
				if (!backBtnPressed)
				{
					// Same start position that Draw uses, so each category gets the position it is
					// drawn at.
					Vector2 position = this.scrollDirection == ScrollDirection.Horizontal ? new Vector2(this.basePosition_tl.X - this.scrollPosition.X, this.basePosition_tl.Y) :
									new Vector2(this.basePosition_tl.X, this.basePosition_tl.Y - this.scrollPosition.Y);

					totalWidth = 0;
					for (int i = 0; i < categories.Count; ++i)
					{
						PivotCategory cat = categories[i];

						if (hasClick || hasMouseDown || hasSteamInput)
						{
							cat.HandleInput(input, position);
						}
						// Zero-width categories take no space and add no spacing, as in Draw.
						if (cat.Width != 0f)
						{
							if (scrollDirection == ScrollDirection.Horizontal)
							{
								position.X += cat.Width + spacing;
							}
							else
							{
								position.Y += cat.Width + spacing;
							}
							totalWidth += cat.Width + spacing;
						}
					}

					// Removes the trailing spacing. For example, widths 300 and 400 with spacing
					// 60 give 300 + 60 + 400 + 60 - 60 = 760.
					if (categories.Count > 0)
						totalWidth -= spacing;

					if (refresh_TotalWidth == true)
					{
						//lower the flag
						refresh_TotalWidth = false;
					}
				}// if (backBtnPressed == false)
			}

			// Checked separately from the pointer paths, so cancel also reaches OnCancel when no
			// click is involved.
			if (input.MenuCancel(GameSettings.Global.Host, true))
			{
				this.OnCancel();
			}


			if (!GameSettings.Global.useGamePad)
			{
				skipAutoScroll = false;
				if (wpPivots)
				{
					// in case of the wp pivot menu we want to use the scroll position
					// as a scroll wheel of the windows phone item selector. Therefore
					// we want to jump one menu entry to the left or right

					if (!lastWasFlick)
					{
						// A hold lets a drag move freely. On release, a target more than half a
						// screen ahead of the position steps back one screen (not below 0), and
						// one more than half a screen behind steps forward (not past the last
						// page). For example, with an 800-wide screen, target 800 and position
						// 300, the difference is 500 > 400, so the target becomes 0.
						if (input.IsMouseDown())
						{
							// when we scroll with the mouse wheel we want this behavior to stay,
							// therefore we have to skip the automatic scrolling to the middle 
							// of an item.
							skipAutoScroll = true;
						}
						else if (input.IsNewMouseRelease())
						{
							// when we release the mouse, we want to automatically scroll to the next / previous entry
							if (wantedScrollPosition.X - scrollPosition.X > GameSettings.Global.screenResolution.X * 0.5f)
								wantedScrollPosition.X = Math.Max(0, wantedScrollPosition.X - GameSettings.Global.screenResolution.X);
							else if (wantedScrollPosition.X - scrollPosition.X < -GameSettings.Global.screenResolution.X * 0.5f)
								wantedScrollPosition.X = Math.Min(wantedScrollPosition.X + GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.X * (categories.Count - 1));
						}
					}
					else
					{
						lastWasFlick = false;
					}

					if (input.NewFlick)
					{
						// Only mainly horizontal flicks change the page. The target is clamped
						// either way, and lastWasFlick is set either way.
						if (Math.Abs(input.FlickAmount.X) > Math.Abs(input.FlickAmount.Y))
						{
							// we are flicking to the left/right so jump to previous/next entry
							if (input.FlickAmount.X > 0)
								wantedScrollPosition.X += GameSettings.Global.screenResolution.X;
							else if (input.FlickAmount.X < 0)
								wantedScrollPosition.X -= GameSettings.Global.screenResolution.X;


						}

						// make sure we can't scroll out of the UI
						wantedScrollPosition.X = MathHelper.Clamp(wantedScrollPosition.X, 0, GameSettings.Global.screenResolution.X * (categories.Count - 1));
						lastWasFlick = true;
					}
					else if (input.NewScroll)
					{
						// A drag moves the position directly, clamped to the page range, while
						// skipAutoScroll holds off snapping.
						scrollPosition += input.ScrollAmount;
						scrollPosition.X = MathHelper.Clamp(scrollPosition.X, 0, GameSettings.Global.screenResolution.X * (categories.Count - 1));
					}
				}
				else if (!SkipScrolling)
				{
					// we are touching the screen, start a new scroll session
					if (input.NewFlick)
					{
						// A flick replaces the momentum. A drag moves the content and keeps its
						// amount as momentum for when the finger lifts.
						scrollSpeed = input.FlickAmount;
					}
					else if (input.NewScroll)
					{
						scrollSpeed = input.ScrollAmount;
						scrollPosition += input.ScrollAmount;
						skipAutoScroll = true;
					}
					else if (input.IsMouseDown())
					{
						// if we press the mouse down, check if we scrolled until we are relesed
						// IsScrolling is a minisecond lower than IsMouseDown
						if (!input.LastMouseDown() || input.NewScroll_time > 0.04f)
						{
							// A fresh press, or a hold with no drag for over 0.04 seconds, stops
							// the momentum, so touching the screen halts a slide.
							scrollSpeed = Vector2.Zero;
						}
					}


					// Keeps the position on the scroll axis only.
					if (scrollDirection == ScrollDirection.Horizontal)
					{
						scrollSpeed.Y = 0;
						scrollPosition.Y = 0;
					}
					else
					{
						scrollPosition.X = 0;
						scrollSpeed.X = 0;
					}
				}
				else
				{
					// we set scrolling by ourselves
					SkipScrolling = false;
				}
			}



			base.HandleInput(input);
		}

		/// <summary>
		/// Plays the cancel cue when one is configured. Both the back button click and MenuCancel
		/// reach this method.
		/// </summary>
		[Obfuscation(Feature="renaming")]
		protected virtual void OnCancel()
		{
			if (PivotCategory.menuSFX_cancel >= 0)
			{
				AudioManagerBase.PlayCue(SoundType.SFX, (SoundName)PivotCategory.menuSFX_cancel);
			}
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

			if (!otherScreenHasFocus && !coveredByOtherScreen)
			{
                // Advances the load queue by at most one category per frame, and only while this
                // screen is active.
                if (this.categoriesNeedLoad.Count > 0 && this.categoriesNeedLoad[0].ContentLoaded)
                {
                    this.categoriesNeedLoad.RemoveAt(0);
                    if (this.categoriesNeedLoad.Count > 0)
                    {
                        this.categoriesNeedLoad[0].LoadContent(this.screenManager.Content);
                    }
                }

				foreach (var category in categories)
				{
					category.Update(elapsedTime);
				}

				if (!GameSettings.Global.useGamePad)
				{
					//scrolling:
					if (wpPivots)
					{
						if (!skipAutoScroll)
						{
							// Moves at five times the remaining distance per second, but at least
							// 100 per second, stopping exactly at the target. For example, 400
							// away at 60 fps moves about 33 this frame.
							if (scrollPosition.X > wantedScrollPosition.X)
							{
								//use Max function because we are descresing, otherwise prevent scrolling after target position for fast flicks
								scrollPosition.X = Math.Max(wantedScrollPosition.X, scrollPosition.X - elapsedTime * Math.Max(100, 5 * Math.Abs(wantedScrollPosition.X - scrollPosition.X)));
							}
							else if (scrollPosition.X < wantedScrollPosition.X)
							{
								//use Min function because we are increasing, otherwise prevent scrolling after target position for fast flicks
								scrollPosition.X = Math.Min(wantedScrollPosition.X, scrollPosition.X + elapsedTime * Math.Max(100, 5 * Math.Abs(wantedScrollPosition.X - scrollPosition.X)));
							}
						}
					}
					else
					{
						// Momentum along the scroll axis only.
						float flick_sp = (this.scrollDirection == ScrollDirection.Horizontal ? this.scrollSpeed.X : this.scrollSpeed.Y);
						// normal behavior "sliding" with touch screen
						if (Math.Abs(flick_sp) > 0)
						{

							if (!skipAutoScroll)
							{
								// Momentum shrinks by elapsedTime times 2 of itself each frame.
								// Once it is at or below 1 pixel per frame it stops, and the
								// position is rounded to whole pixels.
								scrollPosition += scrollSpeed;
								float minSpeed = 1.0f;

								if (flick_sp > minSpeed || flick_sp < -minSpeed)
									scrollSpeed -= scrollSpeed * elapsedTime * 2f;
								else
								{
									scrollSpeed = Vector2.Zero;

									// to prevent weird text effects for some ppl, we scroll to an x/y that correctly fits the user touch screen
									scrollPosition = new Vector2((int)scrollPosition.X, (int)scrollPosition.Y);
								}
							}

							// check if we need rubber banding, which we do if we scrolled past the target.
							if (this.categories != null && this.categories.Count > 0)
							{
								if (this.scrollDirection == ScrollDirection.Horizontal)
								{
									// The end limit is totalWidth minus the visible span between
									// the margins. For example, totalWidth 2000 on a 1280-wide
									// screen with margins 128 and 60 gives 2000 - 1092 = 908.
									if (scrollPosition.X > 0 && scrollPosition.X > totalWidth - (GameSettings.Global.screenResolution.X - (basePosition_tl.X + basePosition_br.X)))
									{
										scrollSpeed.X = 0;
										isRubberBanding = true;
									}
									else if (scrollPosition.X < 0)
									{
										scrollSpeed.X = 0;
										isRubberBanding = true;
									}
								}
								else
								{
									if (scrollPosition.Y > 0 && scrollPosition.Y > totalWidth - (GameSettings.Global.screenResolution.Y - (basePosition_tl.Y + basePosition_br.Y)))
									{
										scrollSpeed.Y = 0;
										isRubberBanding = true;
									}
									else if (scrollPosition.Y < 0)
									{
										scrollSpeed.Y = 0;
										isRubberBanding = true;
									}
								}
							}
						}

						// if we flicked too hard, we need to restrict the position to the total width of the components minus
						// the width of the screen
						if (totalWidth > 0)
						{
							// Past the end, the position moves back at 8 times the overshoot per
							// second, at least 5, and never passes the limit; before the start it
							// moves the same way toward 0. For example, 100 over at 60 fps returns
							// about 13 this frame. Once the position is inside the range, banding
							// ends.
							if (isRubberBanding)
							{
								if (scrollDirection == ScrollDirection.Horizontal)
								{
									//keep scrolling
									if (scrollPosition.X > 0 && scrollPosition.X > totalWidth - (GameSettings.Global.screenResolution.X - (basePosition_tl.X + basePosition_br.X)))
									{
										float border = totalWidth - (GameSettings.Global.screenResolution.X - (basePosition_tl.X + basePosition_br.X));
										scrollPosition.X = Math.Max(border, scrollPosition.X + elapsedTime * Math.Min(-5, (border - scrollPosition.X) * 8));
									}
									else if (scrollPosition.X < 0)
									{
										scrollPosition.X = Math.Min(0, scrollPosition.X + elapsedTime * Math.Max(5, -scrollPosition.X * 8));
									}
									else
									{
										isRubberBanding = false;
									}
								}
								else
								{
									if (scrollPosition.Y > 0 && scrollPosition.Y > totalWidth - (GameSettings.Global.screenResolution.Y - (basePosition_tl.Y + basePosition_br.Y)))
									{
										float border = totalWidth - (GameSettings.Global.screenResolution.Y - (basePosition_tl.Y + basePosition_br.Y));
										scrollPosition.Y = Math.Max(border, scrollPosition.Y + elapsedTime * Math.Min(-5, (border - scrollPosition.Y) * 8));
									}
									else if (scrollPosition.Y < 0)
									{
										scrollPosition.Y = Math.Min(0, scrollPosition.Y + elapsedTime * Math.Max(5, -scrollPosition.Y * 8));
									}
									else
									{
										isRubberBanding = false;
									}
								}
							}
						}

					}
				}
			}
		}

		public override void PreRender(float elapsedTime)
		{
			base.PreRender(elapsedTime);

			foreach (var cat in this.categories)
			{
				cat.PreRender(this.screenManager.SpriteBatch, elapsedTime, false);
			}
		}

		public override void Draw(float elapsedTime)
		{
			base.Draw(elapsedTime);

			// Same start position and advance rule as HandleInput, so hit tests match the drawn
			// positions.
			Vector2 position = this.scrollDirection == ScrollDirection.Horizontal ? new Vector2(this.basePosition_tl.X - this.scrollPosition.X, this.basePosition_tl.Y) :
				new Vector2(this.basePosition_tl.X, this.basePosition_tl.Y - this.scrollPosition.Y);

            float transitionOffset = 0;
			// During a transition, categories slide along the cross axis by TransitionPosition
			// squared times 1.5 screen heights. The offset is negated when transitioning off and
			// flipped for each following category, so neighbours come from opposite sides.
			if (this.TransitionPosition != 0f)
			{
				float TransPos_pow2 = (float)Math.Pow(this.TransitionPosition, 2.0);
                if (this.ScreenState == ScreenState.TransitionOff)
				{
					TransPos_pow2 = -TransPos_pow2;
				}
				transitionOffset = TransPos_pow2 * (float)GameSettings.Global.screenResolution.Y * 1.5f;
			}

			int categoryFrom = 0;
			int categoryTo = 0;
			if (this.categories != null)
			{
				categoryTo = this.categories.Count;
			}
			for (int i = categoryFrom; i < categoryTo; ++i)
			{
				if (categories.Count <= i)
					break;

				PivotCategory cat = categories[i];

				if (cat != null)
				{
					Vector2 pos = position;

					bool enable_wb = false;

					if (this.TransitionPosition != 0f)
					{
						if (scrollDirection == ScrollDirection.Horizontal)
						{
							pos.Y += transitionOffset;
						}
						else
						{
							pos.X += transitionOffset;
						}
						transitionOffset = -transitionOffset;
					}
					cat.Draw(this.screenManager.SpriteBatch, pos, enable_wb);

					if (cat.Width != 0f)
					{
						if (scrollDirection == ScrollDirection.Horizontal)
						{
							position.X += cat.Width + spacing;
						}
						else
						{
							position.Y += cat.Width + spacing;
						}
					}
				}
			}

			this.DrawBetweenBackAndPivots(elapsedTime);

			//draw line under back btn
			if (DisplayBtnLine == true)
			{
				//line texture is the physical pixel white tile in the global menu material, therefore we don't *= menuscale
				//so that it remains 1 physical pixel wide
				this.screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, btnLine_Rectangle, blank_srcrec,
					Color.Black * 0.1f * TransitionAlpha,
					0, Vector2.Zero,
					SpriteEffects.None, 0.021f);

			}

			//draw Back Btn if needed
			if (DisplayBackBtn == true)
			{
				// The pressed tint darkens toward (50,50,50) at 5 per second and recovers at 2 per
				// second. For example, one pressed frame at 60 fps gives about 0.083, which fades
				// over roughly 2.5 frames.
				if (backBtnPressed == true)
					backBtnPressed_alpha = Math.Min(1, backBtnPressed_alpha += (elapsedTime * 5));
				else if (backBtnPressed_alpha > float.Epsilon)
					backBtnPressed_alpha = Math.Max(0, backBtnPressed_alpha -= elapsedTime * 2);
				
				Color drawColor = (backBtnPressed_alpha > float.Epsilon) ? 
					Color.Lerp(Color.White, new Color(50,50,50), backBtnPressed_alpha) * TransitionAlpha :
					Color.White * TransitionAlpha;

				Texture2D texture = GameSettings.Global.MenuMaterial.Texture;
				Rectangle srcRect = PivotMenuScreenBase.backBtnSourceRectangle;

				DrawingManager.DrawOnHudLayer(texture, backBtn_Rectangle, srcRect,
						drawColor, 1);
			}

			// Hands the resolution flag on only after a Draw, so the next HandleInput recomputes
			// totalWidth.
			if (refresh_TotalWidth_ad == true)
			{
				refresh_TotalWidth = true;
				refresh_TotalWidth_ad = false;
			}
		}

		/// <summary>
		/// Hook for subclasses, drawn after the categories and before the divider line and back
		/// button.
		/// </summary>
		[Obfuscation(Feature="renaming")]
		protected virtual void DrawBetweenBackAndPivots(float elapsedTime)
		{
		}
	}

}
