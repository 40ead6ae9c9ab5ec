using System;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Windows;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Arranger
{
#if AndroidGame
    [Android.Runtime.Preserve(AllMembers = true)]
#endif
    internal class LogoScreen : GameScreen
    {
        Texture2D logoTexture;

        float logoWaitTime = 2f;
        float logoAlphaTime = 0f;

        private bool wantOut = false;

        Color color = Color.White;

        ThreadSafeContentManager content;

        private bool on = true;

        public LogoScreen()
        {
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
            IsPopup = true;
            
        }

        public override void LoadContent()
        {
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");
            logoTexture = content.Load<Texture2D>("Textures/logo_minetix");

            GameSettings.Global.InitializeComponent(this.ScreenManager.Content);

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            logoTexture = null;
            content.Unload();
            content = null;
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }
            base.UnloadContent();
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (wantOut)
            {
                if (logoAlphaTime > 0f)
                {
                    logoAlphaTime = Math.Max(logoAlphaTime - elapsedTime * 1f, 0f);
                }
                if (logoAlphaTime <= 0f)
                {
                    logoAlphaTime = 0f;
                    if (!IsExiting)
                        LoadIntroScreen();
                }
            }
            else
            {
                if (on)
                {
                    if (logoAlphaTime < 1f)
                    {
                        logoAlphaTime = Math.Min(logoAlphaTime + elapsedTime, 1f);
                    }
                    else
                    {
                        logoAlphaTime = 1f;
                        if (logoWaitTime > 0f)
                        {
                            logoWaitTime -= elapsedTime;
                        }
                        else
                        {
                            on = false;
                            logoWaitTime = 0f;
                        }
                    }
                }
                else
                {
                    if (!on)
                    {
                        if (logoAlphaTime > 0f)
                        {
                            logoAlphaTime = Math.Max(logoAlphaTime - elapsedTime * 1f, 0f);
                        }
                        if (logoAlphaTime <= 0f)
                        {
                            logoAlphaTime = 0f;
                            this.wantOut = true;
                        }

                    }
                }
            }
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(InputState input)
        {
            if (!wantOut)
            {
                if (input.IsNewButtonPress(Buttons.Start) || input.IsNewButtonPress(Buttons.A) ||
                    input.IsNewKeyPress(Keys.A) || input.IsNewKeyPress(Keys.Enter) || input.NewClick)
                {
                    wantOut = true;
                }
                base.HandleInput(input);
            }
            if (input.IsNewButtonPress(Buttons.B))
            {
                /* not allow to escape */
            }
        }

        public override void Draw(float elapsedTime)
        {
            Color color = Color.White;

            DrawingManager.DrawFilledRectangle(1, Vector2.Zero, new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), color, true, DrawingBlendingType.Alphamapping);

            float scale = Math.Min(GameSettings.Global.Scale, GameSettings.Global.screenResolution.X * 0.8f / logoTexture.Width);
            Vector2 position =
                new Vector2((GameSettings.Global.screenResolution.X - logoTexture.Width * scale) / 2f,
                    (GameSettings.Global.screenResolution.Y - logoTexture.Height * scale) / 2f);

            DrawingManager.DrawOnHudLayer(logoTexture, position, null, new Color(255, 255, 255) * logoAlphaTime, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, 1);
        }

        private void LoadIntroScreen()
        {
            this.ScreenManager.AddScreen(new BackgroundScreen());
            BackgroundScreen.Hidden = false;
            this.ScreenManager.AddScreenFirst(new MainMenuScreen());
            
            ExitScreen();
        }
    }
}
