/*
 * Shows a full-screen interstitial. It first requests an AdMob interstitial. If that fails, or
 * takes longer than ten seconds, it falls back to an in-house ad, either downloaded from
 * inhouse_url or picked from the subclass's local ads. The order of AdType drives the fallback:
 * AdLoadFailed unloads everything and tries the next type, and reaching None makes the screen
 * exit. The loading state lives in isAdLoading, current_adtype, hasRecievedAd, showContent and
 * contentAlpha, which Update, HandleInput and Draw read every frame. ClosedEH is raised when the
 * screen unloads, or earlier on termination or tombstoning.
 */
using Android.Gms.Ads;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Media;
using SharedClasses;
using Color = Microsoft.Xna.Framework.Color;

namespace SharedClasses
{
	abstract class FullAdScreenBase : GameScreenBase
	{
		InterstitialAd  admob_inter;

		/// <summary>
		/// Static, so the minimum gap between two ads holds across every instance of every
		/// subclass.
		/// </summary>
		static float lastshowntime;
		protected float	lastshowntime_minwait=10;  // seconds

		const InputState.InputActionName_digital	clickad_action=InputState.InputActionName_digital.menu_select;

		protected abstract int  inhouse_local_totalnrofads { get; }
		int			inhouse_local_current_index=0;
		protected abstract string inhouse_url	{ get; }	// can be null	
		Microsoft.Xna.Framework.Rectangle		inhouse_srcrec;
		Microsoft.Xna.Framework.Graphics.Texture2D	inhouse_texture;
		string			inhouse_title=null;
		Microsoft.Xna.Framework.Vector2	inhouse_title_pivot;

		HttpClient inhouse_client;

		protected abstract void inhouse_clicked(int _adindex);
		protected abstract Microsoft.Xna.Framework.Graphics.Texture2D inhouse_getlocaltexture(int _adindex);
		protected abstract string inhouse_getlocaltitle(int _adindex);
		protected abstract bool inhouse_localadclickable(int _adindex);
		protected abstract float inhouse_title_scale { get; }

		protected SpriteFont font;

		Microsoft.Xna.Framework.Vector2	loadingPosition;
		Microsoft.Xna.Framework.Vector2	loadingOrigin;
		protected abstract float loadingScale { get; }

		/// <summary>
		/// Static cache of the exit button's tile; a Width of 0 means it has not been looked up
		/// yet.
		/// </summary>
		static Microsoft.Xna.Framework.Rectangle	backbtn_srcrec;
		Microsoft.Xna.Framework.Rectangle	backbtn_rectangle;
		bool							backbtn_pressed;

		/// <summary>
		/// Order matters: AdLoadFailed moves to the next member by adding one, and None marks the
		/// end of the chain.
		/// </summary>
		enum AdType
		{
			AdMob,
			HouseAd,
			None
		}

		bool isAdLoading=false;
		float				isAdLoadingTime=0;
		const float			isAdLoadingTimeMax=10f;
		AdType				current_adtype;
		bool				hasRecievedAd=false;

		/// <summary>
		/// Once showContent is set, Update raises contentAlpha by the elapsed seconds up to 1,
		/// which fades the content in.
		/// </summary>
		bool showContent=false;
		float contentAlpha=0;

		public event EventHandler<EventArgs> ClosedEH;

		public FullAdScreenBase()
		{
			TransitionOnTime=.5f;
			TransitionOffTime=.5f;
			contentAlpha=0;
			hasRecievedAd=false;
			showContent=false;
			isAdLoading=false;
			isAdLoadingTime=0;
		}

		public override void LoadContent()
		{
			// If the previous ad was shown less than lastshowntime_minwait seconds ago, the screen
			// leaves at once. For example, last shown at 100 s and now 105 s gives a gap of 5,
			// which is below 10, so it exits. A lastshowntime of 0 means no ad has been shown yet.
			if(lastshowntime>0 && GameSettings.Global.TotalElapsedTime-lastshowntime<lastshowntime_minwait)
			{
				ExitScreen();
				base.LoadContent();
				return;
			}

			lastshowntime=GameSettings.Global.TotalElapsedTime;

			if(backbtn_srcrec.Width==0)
				backbtn_srcrec=GameSettings.Global.MenuMaterial.GetTileByName("btn_exit").SourceRectangle;
			// The exit button sits 20 units from the top-left corner, and both that offset and its
			// size are scaled by MenuScale.
			backbtn_rectangle=new Rectangle((int)(20*GameSettings.Global.MenuScale), (int)(20*GameSettings.Global.MenuScale), 0, 0);
			backbtn_rectangle.Width=(int)(backbtn_srcrec.Width*GameSettings.Global.MenuScale);
			backbtn_rectangle.Height=(int)(backbtn_srcrec.Height*GameSettings.Global.MenuScale);

			if(font == null)
				font=screenManager.Font;	

			loadingOrigin=new Vector2((float)GameSettings.Global.LoadingTexture.Width, (float)GameSettings.Global.LoadingTexture.Height)*.5f;
			loadingPosition=new Vector2(GameSettings.Global.screenResolution.X*.5f, GameSettings.Global.screenResolution.Y*.5f);

			// AdMob is always tried first; a failure moves on to the house ad.
			CreateAd(AdType.AdMob);

			base.LoadContent();
		}

		public override void UnloadContent()
		{
			UnloadAds();

			font=null;

			// Subscribers are told about the close here, whichever path made the screen exit.
			if(ClosedEH!=null)
				ClosedEH(this, EventArgs.Empty);

			base.UnloadContent();
		}

		public override void applicationDeactivated()
		{
			base.applicationDeactivated();
		}

		public override void ResolutionChanged()
		{
			base.ResolutionChanged();
			if(backbtn_srcrec.Width>0)
			{
				backbtn_rectangle=new Rectangle((int)(20*GameSettings.Global.MenuScale), (int)(20*GameSettings.Global.MenuScale), 0, 0);
				backbtn_rectangle.Width=(int)(backbtn_srcrec.Width*GameSettings.Global.MenuScale);
				backbtn_rectangle.Height=(int)(backbtn_srcrec.Height*GameSettings.Global.MenuScale);
			}
			loadingPosition=new Vector2(GameSettings.Global.screenResolution.X*.5f, GameSettings.Global.screenResolution.Y*.5f);
		}

		public override void applicationWillTerminate()
		{
			// ClosedEH is nulled after it is raised, so UnloadContent does not raise it a second
			// time.
			if(ClosedEH!=null)
			{
				ExitScreen();
				ClosedEH(this, EventArgs.Empty);
				ClosedEH=null;
			}
			base.applicationWillTerminate();
		}

		public override void applicationIsTombstoning()
		{
			if(ClosedEH!=null)
			{
				ExitScreen();
				ClosedEH(this, EventArgs.Empty);
				ClosedEH=null;
			}
			base.applicationIsTombstoning();
		}

		void UnloadAds()
		{
			UnloadAd(AdType.AdMob);
			UnloadAd(AdType.HouseAd);
		}

		/// <summary>
		/// Releases only the requested type, and the outer catch keeps any teardown failure from
		/// propagating.
		/// </summary>
		void UnloadAd(AdType adType)
		{
			try
			{
				if(adType==AdType.AdMob)
				{
					if(admob_inter != null)
					{
						if(admob_inter.AdListener != null)
						{
							Admob_AdListener admob_adlistener=(Admob_AdListener)admob_inter.AdListener;
							// The handlers are detached before the listener is disposed, so late
							// AdMob callbacks no longer reach this screen.
							admob_adlistener.AdLoadedEvent -= admob_AdLoadedEvent;
							admob_adlistener.AdFailedToLoadEvent -= admob_AdFailedToLoadEvent;
							admob_adlistener.AdClosedEvent -= admob_AdClosedEvent;
							admob_adlistener.Dispose();
							admob_inter.AdListener=null;
						}
						admob_inter.Dispose();
						admob_inter=null;
					}
				}

				if(adType==AdType.HouseAd)
				{
					if(inhouse_client != null)
					{
						try
						{
							// Cancels a download that is still in flight; DownloadInHouseAd keeps
							// its client in this field so it can be reached here.
							inhouse_client.CancelPendingRequests();
						}
						catch{}

						inhouse_client=null;
					}

					if(inhouse_texture != null)
					{
						inhouse_texture=null;
					}
				}
			}
			catch{}
		}

		void AdLoadSucceeded(AdType adType)
		{
			isAdLoading=false;
			isAdLoadingTime=0;
			hasRecievedAd=true;

			if(adType==AdType.HouseAd)
			{
				showContent=true;
			}
		}

		private void AdLoadFailed(AdType adType)
		{
			// Picks the next type in the chain: AdMob (0) gives HouseAd (1), and HouseAd gives
			// None (2), which ends the chain and exits the screen.
			AdType t=(AdType)((int)adType+1);
			// Everything is unloaded before the next attempt, so the house-ad path starts with no
			// texture and no client.
			UnloadAds();
			if((int)t<(int)AdType.None)
			{
				CreateAd(t);
				return;
			}
			isAdLoading=false;
			ExitScreen();
		}

		bool CreateAd(AdType adType)
		{
			// Resets the loading timeout that Update checks.
			isAdLoading=true;
			current_adtype=adType;
			isAdLoadingTime=0;

			try
			{
				if(adType==AdType.AdMob)
				{
					// The listener forwards the AdMob callbacks as the three events handled at the
					// end of this class.
					Admob_AdListener admob_adlistener=new Admob_AdListener(Microsoft.Xna.Framework.Game.Activity); // to get all AdMob events

					admob_adlistener.AdLoadedEvent += admob_AdLoadedEvent;
					admob_adlistener.AdFailedToLoadEvent += admob_AdFailedToLoadEvent;
					admob_adlistener.AdClosedEvent += admob_AdClosedEvent;

					string AdUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";
					admob_inter = new InterstitialAd (Microsoft.Xna.Framework.Game.Activity)
					{
						AdUnitId = AdUnitId,
						AdListener = admob_adlistener
					};
					AdRequest.Builder Builder = new AdRequest.Builder ();
					admob_inter.LoadAd (Builder.Build());
					return true;
				}

				if(adType==AdType.HouseAd)
				{
					// Without a URL only the subclass's local ads can serve; if none yields a
					// texture or a title, the chain moves on.
					if(inhouse_url==null)
					{
						if(UseLocalInHouseAd()==false)
						{
							AdLoadFailed(AdType.HouseAd);
							return true;
						}			
						
						AdLoadSucceeded(AdType.HouseAd);
						return true;
					}
					if(inhouse_texture==null)
					{
						DownloadInHouseAd();
						return true;
					}
				}
			}
			catch
			{
				// Any exception while starting a request counts as a failure of the type being
				// tried.
				AdLoadFailed(current_adtype);
			}
			return true;
		}

		/// <summary>
		/// Being async void, this runs on after CreateAd returns, and its outcome reaches the
		/// screen only through AdLoadSucceeded or AdLoadFailed.
		/// </summary>
		async void DownloadInHouseAd()
		{		
			try
			{
				Stopwatch watch=Stopwatch.StartNew();

				using (inhouse_client=new HttpClient())
				{
					byte[] rawData=await inhouse_client.GetByteArrayAsync(inhouse_url);
					watch.Stop();

					watch.Restart();
			        if(rawData!=null && rawData.Length!=0)
			        {
			            using ( var stream = new MemoryStream(rawData) )
			            {
							inhouse_texture=Microsoft.Xna.Framework.Graphics.Texture2D.FromStream ( screenManager.GraphicsDevice , stream );
			            }
						watch.Stop();

						inhouse_srcrec=new Rectangle(0, 0, inhouse_texture.Width, inhouse_texture.Height);
						AdLoadSucceeded(AdType.HouseAd);
						showContent=true;
					}
					else
					{
						// An empty download falls back to a local ad before giving up, as does any
						// exception in the catch below.
						if(UseLocalInHouseAd()==false)
						{
							AdLoadFailed(current_adtype);
						}
						else
						{
							AdLoadSucceeded(current_adtype);
						}
			        }
				}
			   	inhouse_client=null;
		   }
		   catch
		   {
				if(UseLocalInHouseAd()==false)
				{
					AdLoadFailed(current_adtype);
					return;
				}
				AdLoadSucceeded(current_adtype);
		   }
		}

		/// <summary>
		/// Picks one local ad, at random when there is more than one, and loads its texture and
		/// title. It returns true if either exists, so an ad with only a title still counts.
		/// </summary>
		bool UseLocalInHouseAd()
		{
			try
			{
				if(inhouse_local_totalnrofads>0)
				{
					inhouse_local_current_index=0;
					if(inhouse_local_totalnrofads>1)
					{
						System.Random rnd=new Random(DateTime.Now.Millisecond);
						// The upper bound of Next is exclusive, so with 3 ads the index is 0, 1 or
						// 2.
						inhouse_local_current_index=rnd.Next(0, inhouse_local_totalnrofads);
					}
				}

				inhouse_texture=inhouse_getlocaltexture(inhouse_local_current_index);
				if(inhouse_texture!=null)
				{
					inhouse_srcrec=new Rectangle(0, 0, inhouse_texture.Width, inhouse_texture.Height);
				}
				inhouse_title=inhouse_getlocaltitle(inhouse_local_current_index);
				if(inhouse_title!=null)
				{
					// Half the measured size serves as the draw origin, so the title is centred on
					// its position.
					inhouse_title_pivot=font.MeasureString(inhouse_title)*.5f;
				}

			}
			catch{}
			return inhouse_texture!=null || inhouse_title!=null;
		}

		protected virtual void Cancel()
		{
			// The back button works only once content is shown and at least half faded in, which
			// is half a second after showContent is set.
			if(showContent==false || contentAlpha<0.5f) return;
			ExitScreen();
		}

		public override void HandleInput(InputState input)
		{
			backbtn_pressed=false;
			if(input.NewClick || input.IsMouseDown() || input.LastMouseDown())
			{
				// A new click hits an area enlarged by 20 scaled units on every side, while a held
				// press highlights the button only inside its exact rectangle.
				Rectangle	buttonRectMore=new Rectangle((int)(backbtn_rectangle.X-20*GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Y-20*GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Width+40*GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Height+40*GameSettings.Global.MenuScale));

				if(input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, buttonRectMore))
				{
					Cancel();
					backbtn_pressed=true;
				}
				else if(input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), backbtn_rectangle))
				{
					backbtn_pressed=true;
				}
			}

			// Clicks on the house ad count only after its fade-in has completed.
			if(isAdLoading==false && contentAlpha>=1 && current_adtype==AdType.HouseAd)
			{
				bool inhouse_clickpushed=false;

				if(input.NewClick || inhouse_clickpushed)
				{
					if(inhouse_texture != null)
					{
						// Uses the same scale as Draw: the smallest of the width fit, the height
						// fit after subtracting twice the button's bottom edge, and MenuScale. For
						// example, a 1280x800 screen, a 640x300 image, a button bottom of 100 and
						// a MenuScale of 1.5 give min(2, 2, 1.5) = 1.5.
						float scale=(float)Math.Min(Math.Min(GameSettings.Global.screenResolution.X/inhouse_srcrec.Width, (GameSettings.Global.screenResolution.Y-backbtn_rectangle.Bottom*2)/inhouse_srcrec.Height),GameSettings.Global.MenuScale);
						// The hit rectangle extends upward by 2.4 times the scaled title
						// half-height, so it also covers the title drawn above the image.
						if(inhouse_clickpushed ||
						(InputHelper.ClickedOnObject(input.ClickPosition, new Rectangle((int)((GameSettings.Global.screenResolution.X-(inhouse_srcrec.Width*scale))*.5f), (int)((GameSettings.Global.screenResolution.Y-(inhouse_srcrec.Height*scale))*.5f-inhouse_title_pivot.Y*2.4f*inhouse_title_scale), (int)(inhouse_srcrec.Width*scale), (int)(inhouse_srcrec.Height*scale+inhouse_title_pivot.Y*2.4f*inhouse_title_scale)))))
						{
							inhouse_clicked(inhouse_local_current_index);
						}
					}
					else
					{
						if(inhouse_title_pivot.Y>0)
						{
							// For a title-only ad, the hit area is the centred title, widened to
							// its full width and heightened to one and a half times its height.
							if(inhouse_clickpushed ||
							(InputHelper.ClickedOnObject(input.ClickPosition, new Rectangle((int)(GameSettings.Global.screenResolution.X*.5f-inhouse_title_pivot.X*inhouse_title_scale), (int)(GameSettings.Global.screenResolution.Y*.5f-inhouse_title_pivot.Y*1.5f*inhouse_title_scale), (int)(inhouse_title_pivot.X*2*inhouse_title_scale), (int)(inhouse_title_pivot.Y*3*inhouse_title_scale)))))
							{
								inhouse_clicked(inhouse_local_current_index);
							}
						}
					}
				}
			}

			base.HandleInput(input);
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

			// Turning ads off globally closes the screen, even in the middle of loading.
			if(Helpers.Ads.AdHelperBase.Current.DisplayAds==false && IsExiting==false)
			{
				ExitScreen();
			}

			if(isAdLoading)
			{
				isAdLoadingTime+=elapsedTime;

				// A request slower than ten seconds is treated as failed, which moves the chain
				// from AdMob to the house ad.
				if(isAdLoadingTime>isAdLoadingTimeMax)
				{
					AdLoadFailed(current_adtype);
				}
			}

			if(showContent)
			{
				contentAlpha=Math.Min(1,contentAlpha+elapsedTime);
			}
		}

		public override void Draw(float elapsedTime)
		{
			screenManager.FadeBackBufferToBlack(TransitionAlpha*.5f, 1);
			base.Draw(elapsedTime);

			// Shows the spinner while loading and before anything has arrived. After an AdMob
			// success, hasRecievedAd hides the spinner even though showContent stays false.
			if(showContent==false && hasRecievedAd==false)
			{
				DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, loadingPosition, null, Color.White*.7f*TransitionAlpha, 0, loadingOrigin, loadingScale, SpriteEffects.None, 0, 1);
			}
			else if(showContent && contentAlpha>0)
			{
				if(contentAlpha<1)
				{
					// The spinner fades out as the content fades in.
					DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, loadingPosition, null, Color.White*.7f*(1-contentAlpha)*TransitionAlpha, 0, loadingOrigin, loadingScale, SpriteEffects.None, 0, 1);
				}

				DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, backbtn_rectangle, backbtn_srcrec, backbtn_pressed?new Color(150,150,150)*contentAlpha*TransitionAlpha:Color.White*contentAlpha*TransitionAlpha, 0, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, 0, 1);
				if(isAdLoading==false && current_adtype==AdType.HouseAd)
				{
					Rectangle rec=Rectangle.Empty;
					Vector2 pos=Vector2.Zero;
				
					if(inhouse_texture!=null)
					{
						float scale=(float)Math.Min(Math.Min(GameSettings.Global.screenResolution.X/inhouse_srcrec.Width, (GameSettings.Global.screenResolution.Y-backbtn_rectangle.Bottom*2)/inhouse_srcrec.Height),GameSettings.Global.MenuScale);
						rec=new Rectangle((int)((GameSettings.Global.screenResolution.X-inhouse_srcrec.Width*scale)*.5f), (int)((GameSettings.Global.screenResolution.Y-inhouse_srcrec.Height*scale)*.5f), (int)(inhouse_srcrec.Width*scale), (int)(inhouse_srcrec.Height*scale));
						pos=new Vector2((float)rec.X+rec.Width*.5f, (float)rec.Bottom);

						DrawingManager.DrawOnHudLayer(inhouse_texture, rec, Color.White*contentAlpha*TransitionAlpha, 1);
					}
				
					if(inhouse_title!=null)
					{
						Vector2 position_title;
						if(rec.Height>0)
						{
							// The title is centred horizontally and placed half its scaled height
							// above the top of the image.
							position_title=new Vector2(GameSettings.Global.screenResolution.X*.5f, rec.Top-inhouse_title_pivot.Y*inhouse_title_scale);
						}
						else
						{
							position_title=new Vector2(GameSettings.Global.screenResolution.X*.5f, GameSettings.Global.screenResolution.Y*.5f);
						}
						Vector2 position_button=new Vector2(position_title.X, position_title.Y+inhouse_title_pivot.Y*inhouse_title_scale);
					
						DrawingManager.DrawOnHudLayer(font, inhouse_title, position_title, Color.White*contentAlpha*TransitionAlpha, 0, inhouse_title_pivot, inhouse_title_scale, SpriteEffects.None, 0, 1);
					}
				}
			}
		}

		#region EVENTS

		void admob_AdLoadedEvent(object sender, EventArgs e)
		{
			// Ignores a load that arrives after the screen started exiting, or after the
			// interstitial was unloaded, for example by the timeout.
			if(IsExiting) return;
			if(admob_inter==null) return;
			admob_inter.Show();
			AdLoadSucceeded(AdType.AdMob);
		}
		
		void admob_AdFailedToLoadEvent(object sender, EventArgs e)
		{
			AdLoadFailed(AdType.AdMob);
		}
		
		void admob_AdClosedEvent(object sender, EventArgs e)
		{
			// Closing the AdMob overlay closes this screen as well.
			ExitScreen();
		}

		#endregion
	}
}
