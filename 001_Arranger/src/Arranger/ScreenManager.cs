/*
 * Runs the game's screen stack on a shared base manager and adds app-wide services around it.
 * These are a frame-rate meter that steps a global performance level between -2 and 0, a sliding
 * profile badge that opens login or user screens, ad refresh on every stack change, and helpers
 * that draw the stretched menu back panel. LoadContent relies on the scene and camera set up in
 * the constructor, and fills the scene with particle templates and the panel fields with menu
 * tiles. Each frame, Update samples FPS and tunes performance, and UpdateContent routes input to
 * ads, notifications and the badge. DrawContent draws the badge and advances its slide animation.
 */
using System;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using SharedClasses;
using SharedClasses.Helpers;
using SharedClasses.NotificationManagement;
using SharedClasses.PivotMenuSystem;
using SharedClasses.SerializationHelpers;
using SharedClasses.Sprites;
using SharedClasses.Webserviceclasses.ServerResponses;
using SharedClasses.Webserviceclasses.ServerResponses.UserResponses;
using SharedClasses.Webserviceclasses.ServiceHelper;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Helpers.PerPixelCollision;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Serialization;

namespace Arranger
{
    /// <summary>
    /// A screen manager component for managing the screens of a game.
    /// </summary>
    public class ScreenManager : ScreenManagerBase
    {
        #region Fields

        /// <summary>
        /// Sum of every elapsed time passed to Update(float), exposed through TotalGameTime.
        /// </summary>
        float totalGameTime = 0;

        /// <summary>
        /// Resolved once at construction; it is the badge label whenever no signed-in,
        /// non-auto-created user exists.
        /// </summary>
        string logonString = StringsBase.Get("btn_signin");
        /// <summary>
        /// Frames counted in Draw since the last sample; Update converts the count and
        /// fps_elapsed_time into FPS and resets both.
        /// </summary>
        int fps_total_frames = 0;
        float fps_elapsed_time = 0;
        /// <summary>
        /// Last sampled frame rate and the target rate taken from Game.TargetElapsedTime, both
        /// static so they can be read without an instance.
        /// </summary>
        public static int FPS = 0;
        public static int MAXFPS = 0;

        /// <summary>
        /// performanceChangeTime is a signed timer: positive seconds build toward raising
        /// PerformanceLevel, negative toward lowering it. profileInfoAnimTime runs from 0, badge
        /// fully in view, to 1, badge hidden above the screen.
        /// </summary>
        float performanceChangeTime = 0, profileInfoAnimTime = 1;
        const float performanceChangeTimeMax = 5;


        Vector2 adPosition = Vector2.Zero;
        float adAnim = 0;
        bool hideAd = false;

        public Rectangle skyRectangle, menuItemBack;
        public Rectangle[] sky_cloudsRectangle;
        /// <summary>
        /// BackWidth is the width the short DrawBigBack overloads pass on; BackHeight is filled
        /// from the end-cap tile in LoadContent.
        /// </summary>
        public int BackWidth = 558, BackHeight;
        /// <summary>
        /// Source rectangles on the menu texture: backSrc1 is the end cap, and the two backSrc2
        /// variants are the middle slice with and without white fill.
        /// </summary>
        Rectangle backSrc1, backSrc2_white, backSrc2_clean;

        bool gameRestarting = false;
		
		public FloodedRenderEngine.SceneItems.Camera CameraMain;

        /// <summary>
        /// Created in LoadContent, so they are null until then; UpdateContent and DrawEnd depend on
        /// them.
        /// </summary>
        public static AchievementManager AchievementManager;
        public static NotificationManager NotificationManager;

        #region user related
        /// <summary>
        /// profileTouchDown is true while the mouse is held over the badge and tints the name.
        /// profilePicSize and profileBtnWidth are written by DrawProfileInfo and read as the hit
        /// area by ClickedOnProfile on the following update.
        /// </summary>
        bool profileTouchDown = false;
        Rectangle ico_newSrcRec, btn_signinSourceRectangle, btn_signedinSourceRectangle, profilePicSize;
        int profileBtnWidth;
        /// <summary>
        /// One-frame request set by DisplayProfileInfo and cleared in DrawContent after it is
        /// consumed.
        /// </summary>
        bool displayProfileInfo = false;
        #endregion

#endregion

        #region Properties

        /// <summary>
        /// The current input state.
        /// </summary>
        public InputState Input
        {
            get { return input; }
        }

        public float TotalGameTime
        {
            get { return totalGameTime; }
        }

        public bool GameRestarting
        {
            get { return gameRestarting; }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game)
            : base(game)
        {
            // Example: a target of 1/30 s gives 30; the int cast drops any fraction.
            ScreenManager.MAXFPS = (int)(1 / (float)game.TargetElapsedTime.TotalSeconds);
            this.clearColor = Color.White;
            this.finalDrawBlendState = BlendState.AlphaBlend;


			// The scene made active here is the one LoadContent deserializes particle templates
			// into.
			FloodedScene gameScene = new FloodedScene();
             
			CameraMain = new Camera();
			CameraMain.Enabled = true;
			CameraMain.ViewPortSize = GameSettings.Global.screenResolution;


			// The new camera goes into slot 4, positioned at the active drawing camera's screen
			// centre and updated once with zero elapsed time before DrawingManager is initialized.
			DrawingManager.Cameras[4] = CameraMain;
			DrawingManager.Cameras[4].Position = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
			DrawingManager.Cameras[4].Update(0);

			DrawingManager.Intialize();
			SceneManager.ActiveScene = gameScene;
        }

        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }


        /// <summary>
        /// Load graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(this.GraphicsDevice);
            // Every asset below is loaded through this content manager, so it must exist first.
            content = new ThreadSafeContentManager(Game.Services, "Content");
            DrawingManager.LoadContent(GraphicsDevice, true, false, false, false, true, false);

            font = content.Load<SpriteFont>("Fonts/segoe_condensed30");

            //load particle engine data needed by the game
            SceneSerializer.DeSerializeScene("Content/ParticleEffects.xml", SceneManager.ActiveScene);
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("CarExplosion")).LoadMaterials(content);
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Steam")).LoadMaterials(content);
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Smoke")).LoadMaterials(content);
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Smokebig")).LoadMaterials(content);

            // The menu material lives in global settings and is loaded only if absent, so an
            // already loaded one is reused.
            if (GameSettings.Global.MenuMaterial == null)
            {
                GameSettings.Global.MenuMaterial = Material.LoadMaterial(content, Path.Combine("Textures\\Tiles", "MenuTiles"));
            }

            backSrc1 = GameSettings.Global.MenuMaterial.GetTileByName("menutile_472xfull_1").SourceRectangle;
            backSrc2_white = GameSettings.Global.MenuMaterial.GetTileByName("menutile_472xfull_2").SourceRectangle;
            backSrc2_clean = GameSettings.Global.MenuMaterial.GetTileByName("menutile_472xfull_clean").SourceRectangle;
            // The end cap's height is used as the panel height when the draw helpers centre the
            // back.
            BackHeight = backSrc1.Height;

            menuItemBack = GameSettings.Global.MenuMaterial.GetTileByName("menuitem").SourceRectangle;

            // Both static managers share this manager's content and font.
            AchievementManager = new AchievementManager(content, font);
            NotificationManager = new NotificationManager(content, font);

            btn_signinSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_signin").SourceRectangle;
            btn_signedinSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_signedin").SourceRectangle;
            ico_newSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
            skyRectangle = GameSettings.Global.MenuMaterial.GetTileByName("menu_sky").SourceRectangle;
            // Three cloud tiles, indexed 0 to 2.
            sky_cloudsRectangle = new Rectangle[3];
            sky_cloudsRectangle[0] = GameSettings.Global.MenuMaterial.GetTileByName("menu_clouds").SourceRectangle;
            sky_cloudsRectangle[1] = GameSettings.Global.MenuMaterial.GetTileByName("menu_clouds2").SourceRectangle;
            sky_cloudsRectangle[2] = GameSettings.Global.MenuMaterial.GetTileByName("menu_clouds3").SourceRectangle;

            #region content for classes allocated staticaly
            //loads menu stuff
            MenuScreen.StaticLoadContent(content);

            #endregion
            base.LoadContent();

            // The logo screen is the first screen pushed, and only after base content has loaded.
            this.AddScreen(new LogoScreen());
        }


        /// <summary>
        /// Unload graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            //clean static classes
            MenuScreen.StaticUnloadContent();

            base.UnloadContent();
        }


        #endregion

        #region Update and Draw


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="elapsedTime">Seconds elapsed since the last update.</param>
        public override void Update(float elapsedTime)
        {
			totalGameTime += elapsedTime;
			AudioManager.Update(elapsedTime);

            fps_elapsed_time += elapsedTime;

            // The sampling window depends on the target rate. Below 40 fps, frames in 0.5 s are
            // doubled; otherwise, frames in 0.25 s are quadrupled; both give frames per second.
            // Example: 14 frames counted once 0.5 s has passed at a 30 fps target gives FPS 28.
            if (ScreenManager.MAXFPS < 40)
            {
                if (fps_elapsed_time >= 0.5f)
                {
                    FPS = fps_total_frames * 2;
                    fps_total_frames = 0;
                    fps_elapsed_time = 0;
                }
            }
            else
            {
                if (fps_elapsed_time >= 0.25f)
                {
                    FPS = fps_total_frames * 4;
                    fps_total_frames = 0;
                    fps_elapsed_time = 0;
                }
            }


            
            // PerformanceLevel runs from -2 to 0. At -2 only a high frame rate counts, toward
            // raising the level, and at 0 or above only a low one counts, toward lowering it. At
            // -1 the timer moves either way. Frames outside the band reset it, except that at -1 a
            // drop below 60% subtracts from a positive timer instead of clearing it.
            if (GameSettings.PerformanceLevel < -1)
            {
                if (FPS > MAXFPS * 0.80f)
                {
                    performanceChangeTime += elapsedTime;
                }
                else
                {
                    performanceChangeTime = 0;
                }
            }
            else if (GameSettings.PerformanceLevel<0)
            {
                if (FPS > MAXFPS * 0.95f)
                {
                    performanceChangeTime += elapsedTime;
                }
                else if (FPS < MAXFPS * 0.6f)
                {
                    performanceChangeTime -= elapsedTime;
                }
                else
                {
                    performanceChangeTime = 0;
                }
            }
            else if (GameSettings.PerformanceLevel >= 0)
            {

                // Example: with MAXFPS 60, an FPS of 45 is below 48; more than 5 s of that lowers
                // the level from 0 to -1.
                if (FPS < MAXFPS * 0.8f)
                {
                    performanceChangeTime -= elapsedTime;
                }
                else
                {
                    performanceChangeTime = 0;
                }
            }


            // Only a timer beyond ±5 s changes the level, by one step clamped to -2..0, after
            // which the timer restarts.
            if (performanceChangeTime > performanceChangeTimeMax || performanceChangeTime < -performanceChangeTimeMax)
            {
                if (performanceChangeTime < -performanceChangeTimeMax)
                    GameSettings.PerformanceLevel = (short)Math.Max(-2, GameSettings.PerformanceLevel - 1);
                else
                    GameSettings.PerformanceLevel = (short)Math.Min(0, GameSettings.PerformanceLevel + 1);

                performanceChangeTime = 0;
            }

            base.Update(elapsedTime);
        }




        protected override void UpdateContent(float elapsedTime)
        {
            // Ads receive input before the screens are updated.
            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null && SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds)
            {
                SharedClasses.Helpers.Ads.AdHelperBase.Current.HandleInput(input);
            }

            base.UpdateContent(elapsedTime);

            // Achievements, notifications and the profile badge only update while GameSettings
            // reports focus.
            if (GameSettings.Global.HasFocus)
            {
                AchievementManager.Update(elapsedTime);
                NotificationManager.HandleInput(input);
                NotificationManager.Update(elapsedTime);
                ClickedOnProfile();
            }
        }

        public void HideAd()
        {
            this.hideAd = true;
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            // Counted after the base draw; Update turns this count into FPS.
            fps_total_frames++;
        }


        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        protected override void DrawContent(float elapsedTime)
        {
            base.DrawContent(elapsedTime);

            // The badge is drawn whenever it is not fully hidden, using the animation time from
            // before this frame's step.
            if (profileInfoAnimTime < 1)
            {
                DrawProfileInfo();
            }

            // DisplayProfileInfo has to be called every frame to keep the badge out. While it is
            // requested the time falls to 0 within 0.5 s; otherwise it climbs back to 1 at the
            // same rate.
            if (displayProfileInfo)
            {
                profileInfoAnimTime = Math.Max(0, profileInfoAnimTime - elapsedTime * 2);
                displayProfileInfo = false;
            }
            else
            {
                if (profileInfoAnimTime < 1)
                {
                    profileInfoAnimTime = Math.Min(1, profileInfoAnimTime + elapsedTime * 2);
                }
            }
        }

        protected override void DrawEnd()
        {
            base.DrawEnd();

            // Notifications are drawn after the base has finished its end-of-draw step.
            NotificationManager.Draw();
        }
        
        private void ClickedOnProfile()
        {
            // Cleared on every update so the pressed tint lasts only while the mouse stays down
            // over the badge.
            profileTouchDown = false;

            // Clicks are ignored until the badge has fully slid in.
            if (profileInfoAnimTime == 0)
            {
                if (input.NewClick || input.IsMouseDown())
                {
                    // The hit box starts left of the picture by profileBtnWidth minus the picture
                    // width, so it covers the name text as well as the picture. A new click tests
                    // the click position; a held mouse tests the current mouse position.
                    if ((input.NewClick && SharedClasses.InputHelper.ClickedOnObject(input.ClickPosition, new Vector2(profilePicSize.X - (profileBtnWidth - profilePicSize.Width), profilePicSize.Y), profileBtnWidth, profilePicSize.Height))
                        || (!input.NewClick && SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), new Vector2(profilePicSize.X - (profileBtnWidth - profilePicSize.Width), profilePicSize.Y), profileBtnWidth, profilePicSize.Height)))
                    {
                        if (input.NewClick)
                        {
                            // A signed-in user that was not auto-created opens the user home
                            // screen; anyone else gets the login screen.
                            if (GameSettings.Global.OnlineUser != null && !GameSettings.Global.OnlineUser.IsAutoCreated)
                            {
                                this.AddScreen(new UserHomeScreen());
                            }
                            else
                            {
                                this.AddScreen(new LoginScreen());
                            }
                        }
                        else
                        {
                            profileTouchDown = true;
                        }
                    }
                }
            }
        }



        private void DrawProfileInfo()
        {
            // Y is (10 - 100 × t) × MenuScale, where t is profileInfoAnimTime. At t 0 the badge
            // sits 10 scaled pixels below the top-right edge, and at t 1 its top is at -90 scaled
            // pixels. Example: t 0.5 gives -40 × MenuScale.
            profilePicSize = new Rectangle((int)(GameSettings.Global.screenResolution.X - btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale - 10 * GameSettings.Global.MenuScale), (int)((10 - (int)(100 * profileInfoAnimTime)) * GameSettings.Global.MenuScale), (int)(btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale), (int)(btn_signinSourceRectangle.Height * GameSettings.Global.MenuScale));
            string playerName = null;
            if (GameSettings.Global.OnlineUser != null && !GameSettings.Global.OnlineUser.IsAutoCreated)
            {
                playerName = GameSettings.Global.OnlineUser.UserName;
                if (playerName == null)
                {
                    playerName = "User";
                }                

                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, profilePicSize, btn_signedinSourceRectangle, Color.White, 1);
            }
            else
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, profilePicSize, btn_signinSourceRectangle, Color.White, 1);
                playerName = logonString;
            }
            
            Color color = Color.White;
            float scale = 0.6f * GameSettings.Global.MenuScale;
            Vector2 stringSize = font.MeasureString(playerName);
            // The clickable width spans the picture, a 10-pixel scaled gap and the scaled name
            // width.
            profileBtnWidth = (int)(profilePicSize.Width + 10 * GameSettings.Global.MenuScale + stringSize.X * scale);

            Color playerNameColor = !profileTouchDown ? color : new Color(229, 221, 209);

            Vector2 nameBaseRight = new Vector2(profilePicSize.X - 10 * GameSettings.Global.MenuScale, profilePicSize.Y + profilePicSize.Height * 0.5f);
            // With news, the count and the new icon sit on a line at 75% of the badge height, and
            // the name moves up to 30%. Each text is drawn first in grey, offset by one scaled
            // pixel as a shadow, then in its own colour.
            if (GameSettings.Global.Turn_HasNews > 0)
            {
                nameBaseRight.Y = profilePicSize.Y + profilePicSize.Height * 0.75f;
                string newString = GameSettings.Global.Turn_HasNews.ToString();
                Vector2 spH = font.MeasureString(newString) * 0.5f;
                DrawingManager.DrawOnHudLayer(font, newString, new Vector2(nameBaseRight.X - (ico_newSrcRec.Width + 1) * GameSettings.Global.MenuScale, nameBaseRight.Y + 1 * GameSettings.Global.MenuScale), new Color(100, 100, 100), 0, new Vector2(spH.X * 2, spH.Y), scale, SpriteEffects.None, 0, 1);
                DrawingManager.DrawOnHudLayer(font, newString, new Vector2(nameBaseRight.X - ico_newSrcRec.Width * GameSettings.Global.MenuScale, nameBaseRight.Y), playerNameColor, 0, new Vector2(spH.X * 2, spH.Y), scale, SpriteEffects.None, 0, 1);
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Vector2(nameBaseRight.X, nameBaseRight.Y - 4 * GameSettings.Global.MenuScale), ico_newSrcRec, Color.White, 0, new Vector2(ico_newSrcRec.Width * 1, ico_newSrcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0, 1);

                nameBaseRight.Y = profilePicSize.Y + profilePicSize.Height * 0.30f;
            }

            // The origin is the text's right-middle point, so the name ends at nameBaseRight, ten
            // scaled pixels left of the picture, whatever its length.
            DrawingManager.DrawOnHudLayer(font, playerName, new Vector2(nameBaseRight.X - 1 * GameSettings.Global.MenuScale, nameBaseRight.Y + 1 * GameSettings.Global.MenuScale), new Color(100, 100, 100), 0, new Vector2(stringSize.X, stringSize.Y * 0.5f), scale, SpriteEffects.None, 0, 1);
            DrawingManager.DrawOnHudLayer(font, playerName, nameBaseRight, playerNameColor, 0, new Vector2(stringSize.X, stringSize.Y * 0.5f), scale, SpriteEffects.None, 0, 1);
        }

        public void DisplayProfileInfo()
        {
            displayProfileInfo = true;
        }

        /// <summary>
        /// Short form: white-filled middle and the default BackWidth.
        /// </summary>
        public void DrawBigBackSplit(int _layer, Vector2 _position, float _scale, Color _color, bool _flipV, bool _centerPivot, int _fullHeight, int _topPartHight)
        {
            DrawBigBackSplit(_layer, _position, _scale, _color, _flipV, _centerPivot, _fullHeight, _topPartHight, true, BackWidth);
        }

        /// <summary>
        /// Draws the three-column back in two bands so the panel can be _fullHeight tall while
        /// keeping the tile's top and bottom edges. The top band takes the tile's first
        /// _topPartHight rows and the bottom band its last _fullHeight - _topPartHight rows.
        /// Example: for a 400-row tile, _fullHeight 300 and _topPartHight 200, the bands use rows
        /// 0–199 and 300–399, the second placed 200 × _scale lower.
        /// </summary>
        public void DrawBigBackSplit(int _layer, Vector2 _position, float _scale, Color _color, bool _flipV, bool _centerPivot, int _fullHeight, int _topPartHight, bool _whiteFill, float _width)
        {
            Vector2 p = Vector2.Zero, p2 = Vector2.Zero, p3;
            // The right cap starts one cap width before the panel's right edge.
            Vector2 pos2 = _position + new Vector2((_width - backSrc1.Width) * _scale, 0);

            Rectangle backSrc2 = _whiteFill ? backSrc2_white : backSrc2_clean;
            if (_centerPivot)
            {
                p = new Vector2(_width * 0.5f, BackHeight * 0.5f);
                p2 = new Vector2(backSrc2.Width * 0.5f, backSrc1.Height * 0.5f);
                p3 = _position;
            }
            else
            {
                p3 = _position + new Vector2(backSrc1.Width * _scale, 0);
            }

            SpriteEffects flipB = (_flipV ? SpriteEffects.FlipVertically : SpriteEffects.None);
            // The right cap is the left cap mirrored horizontally, plus the vertical flip when
            // requested.
            SpriteEffects flipT = (_flipV ? SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically : SpriteEffects.FlipHorizontally);

            // When flipped, the top band is drawn lower and the bottom band at the top, so the two
            // flipped bands still join without a gap.
            Vector2 posAdd = _flipV ? new Vector2(0, (_fullHeight - _topPartHight) * _scale) : Vector2.Zero;
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + posAdd, new Rectangle(backSrc1.X, backSrc1.Y, backSrc1.Width, _topPartHight), _color, 0, p, _scale, flipB, 0, _layer);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, p3 + posAdd, new Rectangle(backSrc2.X, backSrc2.Y, backSrc2.Width, _topPartHight), _color, 0, p2, new Vector2((_width - backSrc1.Width * 2) * _scale, _scale), flipB, 0, _layer);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, pos2 + posAdd, new Rectangle(backSrc1.X, backSrc1.Y, backSrc1.Width, _topPartHight), _color, 0, p, _scale, flipT, 0, _layer);

            posAdd = !_flipV ? new Vector2(0, _topPartHight * _scale) : Vector2.Zero;
            // Source Y counts back from the tile's bottom so the bottom band keeps the tile's
            // lower edge.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + posAdd, new Rectangle(backSrc1.X, backSrc1.Y + backSrc1.Height - (_fullHeight - _topPartHight), backSrc1.Width, _fullHeight - _topPartHight), _color, 0, p, _scale, flipB, 0, _layer);
            // The middle slice's X scale is the gap between the caps, _width minus two cap widths,
            // times _scale.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, p3 + posAdd, new Rectangle(backSrc2.X, backSrc2.Y + backSrc1.Height - (_fullHeight - _topPartHight), backSrc2.Width, _fullHeight - _topPartHight), _color, 0, p2, new Vector2((_width - backSrc1.Width * 2) * _scale, _scale), flipB, 0, _layer);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, pos2 + posAdd, new Rectangle(backSrc1.X, backSrc1.Y + backSrc1.Height - (_fullHeight - _topPartHight), backSrc1.Width, _fullHeight - _topPartHight), _color, 0, p, _scale, flipT, 0, _layer);
        }


        public void DrawBigBack(int _layer, Vector2 _position, float _scale, Color _color, bool _flipV, bool _centerPivot)
        {
            // Short form: white-filled middle and the default BackWidth.
            DrawBigBack(_layer, _position, _scale, _color, _flipV, _centerPivot, true, BackWidth);
        }
        /// <summary>
        /// Draws the full-height back as a left cap, a middle slice stretched in X across _width
        /// minus two cap widths, and a mirrored right cap. Without _centerPivot, _position is the
        /// left cap's top-left and the middle starts one scaled cap width to its right. With it,
        /// all pieces use centre-based origins and the middle is drawn at _position too.
        /// </summary>
        public void DrawBigBack(int _layer, Vector2 _position, float _scale, Color _color, bool _flipV, bool _centerPivot, bool _whiteFill, float _width)
        {
            Vector2 p2;
            Vector2 pos2 = _position + new Vector2((_width - backSrc1.Width) * _scale, 0);
            Vector2 posMiddle = Vector2.Zero, positionPivot = Vector2.Zero;
            Rectangle backSrc2 = _whiteFill ? backSrc2_white : backSrc2_clean;
            if (_centerPivot)
            {
                posMiddle = new Vector2(_width * 0.5f, BackHeight * 0.5f);
                positionPivot = new Vector2(backSrc2.Width * 0.5f, backSrc1.Height * 0.5f);
                p2 = _position;
            }
            else
            {
                p2 = _position + new Vector2(backSrc1.Width * _scale, 0);
            }

            SpriteEffects flipE = (_flipV ? SpriteEffects.FlipVertically : SpriteEffects.None);

            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position, backSrc1, _color, 0, posMiddle, _scale, flipE, 0, _layer);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, p2, backSrc2, _color, 0, positionPivot, new Vector2((_width - backSrc1.Width * 2) * _scale, _scale), flipE, 0, _layer);
            // The right cap is the left one mirrored horizontally, and flipped with the rest.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, pos2, backSrc1, _color, 0, posMiddle, _scale, SpriteEffects.FlipHorizontally | flipE, 0, _layer);
        }

        public void DisplayTrialMessage()
        {
            TrialScreen trialScreen = new TrialScreen();
            // The trial screen gets this manager assigned before it is added.
            trialScreen.ScreenManager = this;
            // Add the trial screen to the screen manager.
            this.AddScreen(trialScreen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. 
        /// </summary>
        public override void RemoveScreen(GameScreenBase screen)
        {
            base.RemoveScreen(screen);

            // Ad visibility is refreshed after every stack change, here and in both add methods.
            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null)
            {
                SharedClasses.Helpers.Ads.AdHelperBase.Current.UpdateVisibleAds();
            }
        }

        /// <summary>
        /// Adds a new screen to the screen manager. 
        /// </summary>
        public override void AddScreen(GameScreenBase screen)
        {
            base.AddScreen(screen);

            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null)
            {
                SharedClasses.Helpers.Ads.AdHelperBase.Current.UpdateVisibleAds();
            }
        }
        #endregion

        /// <summary>
        /// Adds a new screen below the top screen. 
        /// </summary>
        public override void AddScreenBelowTop(GameScreenBase screen)
        {
            base.AddScreenBelowTop(screen);

            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null)
            {
                SharedClasses.Helpers.Ads.AdHelperBase.Current.UpdateVisibleAds();
            }
        }

        #region Screen and Message Management

        /// <summary>
        /// Always returns false, whatever player index is passed.
        /// </summary>
        public bool IsSendMessageAllowed(PlayerIndex theControllingPlayer)
        {
            return false;
        }
        #endregion

    }

}
