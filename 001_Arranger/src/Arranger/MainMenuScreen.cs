using System;
using Arranger.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Drawing;
#if PlatformWindows8WindowsPhone8
using Windows.Foundation;
using Windows.Phone.System.UserProfile;
#endif
using SharedClasses.Helpers.Ads;


namespace Arranger
{
#if AndroidGame
    [Android.Runtime.Preserve(AllMembers = true)]
#endif
    internal class MainMenuScreen : PivotMenuScreen
    {
        Rectangle settingsBtn_Rectangle;
        static Rectangle settingsBtnTexture;

        bool settingsBtnPressed;

        Vector2[] bubblePos;
        float[] bubbleFallSpeedValue;
        float[] bubbleSwayValue;
        float[] bubbleScaleValue;

        Rectangle bubbleRec;
        Microsoft.Xna.Framework.Graphics.SpriteEffects[] bubbleSpriteEffect;

        public float startTime = 3f;
        const float startTimeMax = 3f;

        private bool[] hasAddon;
        private bool[] hasGetAddon;
        private int[] addonColIndex;
        
        public static Vector2 selectedPuzzlePosition;

        private float checkForAddonNextTime = 0f;

        public static Vector2 static_ScrollPosition;


        public MainMenuScreen()
        {
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            categories.Add(new ApsPivot(null, this));
            categories.Add(new RatePivot(null, this));
            categories.Add(new LogoPivot(this));
            categories.Add(new PuzzlesPivot(null, 0, this));



            addonColIndex = new int[0];
            hasAddon = new bool[0];
            hasGetAddon = new bool[0];

            for (int i = 0; i < 0; i++)
            {
                int j = i;

                int puzzleListIndex = GameSettings.Global.InAppPurchasePuzzleListIndex[j];
                hasAddon[j] = false;
                addonColIndex[j] = categories.Count;
                if (GameSettings.Global.InAppPurchaseManager.OwnsInAppPurchase(j))
                {
                    if (GameSettings.PuzzleLists.Length > puzzleListIndex - 1)
                    {
                        categories.Add(new PuzzlesPivot(null, puzzleListIndex, j, this));
                    }

                    hasAddon[j] = true;
                }
            }
            
            startTime = startTimeMax;
            EnabledGestures = GestureType.Tap | GestureType.Flick;
        }

        public override void LoadContent()
        {
            if (settingsBtnTexture.Width == 0)
            {
                settingsBtnTexture = GameSettings.Global.MenuMaterial.GetTileByName("btn_settings").SourceRectangle;
            }
            settingsBtn_Rectangle.Width = (int)(settingsBtnTexture.Width * GameSettings.Global.MenuScale);
            settingsBtn_Rectangle.Height = (int)(settingsBtnTexture.Height * GameSettings.Global.MenuScale);
            
            int count = 6;

            bubbleSpriteEffect = new Microsoft.Xna.Framework.Graphics.SpriteEffects[count];
            bubblePos = new Vector2[count];
            bubbleFallSpeedValue = new float[count];
            bubbleSwayValue = new float[count];
            bubbleScaleValue = new float[count];
            
            bubbleRec = GameSettings.Global.MenuMaterial.GetTileByName("maskros_motion").SourceRectangle;
            for (int i = 0; i < count; i++)
            {
                bubblePos[i].X = RandomMath.RandomBetween(0f, GameSettings.Global.screenResolution.X);
                bubblePos[i].Y = RandomMath.RandomBetween(0f, -GameSettings.Global.screenResolution.Y) - bubbleRec.Height * GameSettings.Global.MenuScale;
                bubbleFallSpeedValue[i] = RandomMath.RandomBetween(0.5f, 1.5f);
                bubbleSwayValue[i] = RandomMath.RandomBetween(0.5f, 1.5f);
                bubbleScaleValue[i] = RandomMath.RandomBetween(0.6f, 1f);
                bubbleSpriteEffect[i] = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
            }

            base.LoadContent();
            ResolutionChanged();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            if ((GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y))
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }
            base.ResolutionChanged();

            settingsBtn_Rectangle = new Rectangle((int)(10f * GameSettings.Global.MenuScale), (int)(10f * GameSettings.Global.MenuScale), 0, 0);
            if (settingsBtnTexture.Width != 0)
            {
                settingsBtn_Rectangle.Width = (int)(settingsBtnTexture.Width * GameSettings.Global.MenuScale);
                settingsBtn_Rectangle.Height = (int)(settingsBtnTexture.Height * GameSettings.Global.MenuScale);
            }
        }

        public override void GraphicsDevice_DeviceReset()
        {
            for (int i = 0; i < categories.Count; i++)
            {
                if (categories[i] is PuzzlesPivot)
                {
                    PuzzlesPivot pColl = (PuzzlesPivot)categories[i];

                    for (int j = 0; j < pColl.MenuItems.Count; j++)
                    {
                        ((PuzzlePivotItem)pColl.MenuItems[j]).GraphicsDevice_DeviceReset();
                    }
                    break;
                }
            }
            base.GraphicsDevice_DeviceReset();
        }

        public override void HandleInput(InputState input)
        {
            settingsBtnPressed = false;
            if (TransitionPosition == 0f)
            {

                if (input.NewClick || input.IsMouseDown() || input.LastMouseDown())
                {
                    if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, settingsBtn_Rectangle))
                    {
                        this.screenManager.AddScreen(new SettingsScreen());
                        settingsBtnPressed = true;
                    }
                    else
                    {
                        if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), settingsBtn_Rectangle))
                        {
                            settingsBtnPressed = true;
                        }
                    }
                }
            }
            if (settingsBtnPressed)
            {
                return;
            }
            base.HandleInput(input);
        }


        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            if (startTime > 0f)
            {
                if (!otherScreenHasFocus && !coveredByOtherScreen)
                    startTime -= elapsedTime;
                if (categories.Count > 2)
                {
                    int topOffIndex = 0;
                    bool hasLargeApsPivot = false;

                    hasLargeApsPivot = categories[0] is ApsPivot;

                    float preCatWidth = (topOffIndex != 0 || hasLargeApsPivot) ? 
                        categories[0].Width + spacing + categories[1].Width + spacing : 
                        categories[0].Width + spacing;
                    float puzzleCatWidth = (topOffIndex != 0 || hasLargeApsPivot) ? 
                        categories[2].Width : 
                        categories[1].Width;

                    if (scrollDirection == ScrollDirection.Vertical)
                    {
                        scrollPosition.Y = basePosition_tl.Y + preCatWidth + puzzleCatWidth * 0.5f - GameSettings.Global.screenResolution.Y * 0.5f;
                    }
                    else
                    {
                        scrollPosition.X = basePosition_tl.X + preCatWidth + puzzleCatWidth * 0.5f - GameSettings.Global.screenResolution.X * 0.5f;
                    }
                    scrollSpeed = Vector2.Zero;
                }
                if (startTime <= 0f)
                {
                    AdHelperBase.Current.DisplayAds = true;
                    AdHelperBase.Current.UpdateVisibleAds();
                }
            }

            checkForAddonNextTime -= elapsedTime;

            if (checkForAddonNextTime < 0f)
            {
                for (int i = 0, k = 0; k < i; k++)
                {
                    int j = k;
                    int _puzzleListIndex = GameSettings.Global.InAppPurchasePuzzleListIndex[j];

                    if (!hasAddon[j] && TransitionPosition == 0f)
                    {
                        if (GameSettings.Global.InAppPurchaseManager.OwnsInAppPurchase(j))
                        {
                            if (GameSettings.PuzzleLists.Length > _puzzleListIndex - 1)
                            {
                                if (GameSettings.PuzzleLists[_puzzleListIndex] != null)
                                {
                                    PuzzlesPivot collection = new PuzzlesPivot(null, _puzzleListIndex, j, this);
                                    collection.ResolutionChanged();

                                    int idx = addonColIndex[j];

                                    if (hasGetAddon[j])
                                    {
                                        categories.RemoveAt(idx);
                                        hasGetAddon[j] = false;
                                    }
                                    categories.Insert(idx, collection);
                                }
                            }

                            hasAddon[j] = true;
                        }

                    }
                }
                checkForAddonNextTime = 2f;
            }
            if (!otherScreenHasFocus && !coveredByOtherScreen)
                ScreenManager.DisplayProfileInfo();
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public void ExitGame()
        {
            ExitMessageBoxAccepted(this, new PlayerIndexEventArgs(GameSettings.Global.Host));
        }

        #region Handle Input


        protected void ExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            if (!IsExiting)
            {
                ((Android.App.Activity)Microsoft.Xna.Framework.Game.Activity).MoveTaskToBack(false);
            }
        }

        #endregion

        #region Draw

        public override void Draw(float elapsedTime)
        {
            static_ScrollPosition = scrollPosition;

            base.Draw(elapsedTime);

            float fallSpeed = 100f * GameSettings.Global.MenuScale;

            //drawing handler
            float mul = 0.5f;
            for (int i = 0; i < bubblePos.Length; i++)
            {
                float r = 0;
                float x = ((float)Math.Sin(GameSettings.Global.TotalElapsedTime * ((1.5f + bubbleSwayValue[i]) * mul) - bubbleSwayValue[i]) + 1f);

                float newY = bubblePos[i].Y + elapsedTime * fallSpeed * Math.Max(0.1f, bubbleFallSpeedValue[i]);
                float xPos = (-20f + x * 40f) * GameSettings.Global.MenuScale;
                r = (2f - x) * 0.5f;

                Vector2 _bubblePos = new Vector2(bubblePos[i].X + xPos, newY);
                Rectangle _bubbleRec = bubbleRec;

                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _bubblePos, _bubbleRec, Color.White * TransitionAlpha, r, new Vector2(_bubbleRec.Width * 0.5f, _bubbleRec.Height * 0.5f), bubbleScaleValue[i] * GameSettings.Global.MenuScale, bubbleSpriteEffect[i], 0f, 1);
                
                bubblePos[i].Y = newY;

                if (bubblePos[i].Y > GameSettings.Global.screenResolution.Y + _bubbleRec.Height * GameSettings.Global.MenuScale)
                {
                    bubblePos[i].X = RandomMath.RandomBetween(0f, GameSettings.Global.screenResolution.X);
                    bubblePos[i].Y = -bubbleRec.Height * GameSettings.Global.MenuScale;
                    bubbleFallSpeedValue[i] = RandomMath.RandomBetween(0.5f, 1.5f);
                    bubbleSwayValue[i] = RandomMath.RandomBetween(0.5f, 1.5f);
                    bubbleScaleValue[i] = RandomMath.RandomBetween(0.6f, 1f);
                    bubbleSpriteEffect[i] = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                }
            }
            if (settingsBtnTexture.Width != 0)
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, settingsBtn_Rectangle, settingsBtnTexture, settingsBtnPressed ? Color.Black * TransitionAlpha : Color.White * 0.6f * TransitionAlpha, 1);
            }
        }
        #endregion

        #region Handle Input

        protected override void OnCancel()
        {
            ExitGame();
        }
        
        #endregion


    }
}
