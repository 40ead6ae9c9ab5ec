/*
 * Queues short text notifications and shows them one at a time as a banner that rises from the
 * bottom of the screen, holds for the notification's own time and slides away. The list is static
 * and the constructor replaces it and sets Global, so the last manager built owns the queue. Each
 * frame, Update advances the animation, Draw lays out the banner and stores its rectangle, and
 * HandleInput tests clicks against that stored rectangle, so it sees the layout of the previous
 * Draw. A click on a banner whose ItemType is set goes to the virtual ItemClicked.
 */
#region USING_DIRECTIVES

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System;

using MinetixGames.FloodedRenderEngine;
using MinetixGames.FloodedRenderEngine.Drawing;
using SharedClasses.Helpers.Ads;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;

#endregion

namespace SharedClasses
{
    public class NotificationManagerBase
    {
        /// <summary>
        /// Shared by all instances; index 0 is the banner on screen.
        /// </summary>
        private static List<Notification> notifications;              
        
        private float animTime;
        private float waitTime;

        private const float waitTimeDefault = 3.5f;

        private bool transitioningOn;

        private SpriteFont font;        

        /// <summary>
        /// Written by Draw and read by HandleInput; itemPressed darkens the box while the banner is
        /// held down.
        /// </summary>
        private Rectangle itemRectangle;
        private bool itemPressed;

        private float maxFontScale;

        /// <summary>
        /// waitTime is this entry's hold at full view, copied into the manager's countdown when its
        /// turn comes.
        /// </summary>
        protected struct Notification
        {
            public string Text;
            public int ItemID;
            public string ItemType;
            public int UserID;
            public float waitTime;

            public Texture2D texture;
            public Rectangle srcrec;
        }

        protected Color boxColor = new Color(85, 109, 31);
        protected Color boxBorderColor = new Color(85, 109, 31);
        protected Color fontColor = Color.Black;

        protected float maxBoxWidth = 480;
        protected float maxBoxHeight = 72;
        protected int borderWidth = 3;
        protected float fontOffset = 16;

        public static NotificationManagerBase Global;

        public NotificationManagerBase(ContentManager content, SpriteFont _font, float _maxFontScale)
        {
            animTime = 0;
            transitioningOn = true;
            itemPressed = false;

            // Zero makes Update load the first notification's own hold time.
            waitTime = 0;

            notifications = new List<Notification>();

            font = _font;
            
            maxFontScale = _maxFontScale;

            Global = this;
        }

        public void Add(string message)
        {
            Add(message, waitTimeDefault);
        }

        public void Add(string message, float time)
        {
            Add(message, 0, null, 0, time, null, Rectangle.Empty);
        }

        public virtual void Add(string message, int itemid, string itemtype, int userid)
        {
            Add(message, itemid, itemtype, userid, waitTimeDefault, null, Rectangle.Empty);
        }

        public void Add(string message, int itemid, string itemtype, int userid,Texture2D texture, Rectangle srcrec)
        {
            Add(message, itemid, itemtype, userid, waitTimeDefault, texture, srcrec);
        }

        public void Add(string message, int itemid, string itemtype, int userid, float time, Texture2D texture, Rectangle srcrec)
        {
            // Null or empty messages are dropped. Text is trimmed after this check, so a message
            // of only spaces is queued as an empty string.
            if (message != null && message.Length > 0)
            {
                message = message.Trim();

                notifications.Add(new Notification { Text = message, ItemID = itemid, ItemType = itemtype, UserID = userid, texture = texture, srcrec = srcrec, waitTime = time });
            }
        }

        /// <summary>
        /// Clicks count only while the banner is fully in view, at animTime 1, and only for entries
        /// that have an ItemType.
        /// </summary>
        public void HandleInput(InputState input)
        {
            itemPressed = false;
            
            if (animTime == 1)
            {                                
                if (input.IsMouseDown() || input.NewClick)
                {
                    if (notifications.Count > 0)
                    {
                        Notification notification = notifications[0];

                        if (notification.ItemType != null && notification.ItemType.Length > 0 && InputHelper.ClickedOnObject(input.GetMousePosition(), itemRectangle))
                        {
                            // A held mouse only darkens the box; a new click also calls
                            // ItemClicked and clears NewClick and NewTap so other handlers in the
                            // same frame ignore it.
                            if (input.NewClick)
                            {
                                ItemClicked(notification);
                                input.NewClick = false;
                                input.NewTap = false;
                            }

                            itemPressed = true;
                        }
                    }
                }
            }
        }

        protected virtual void ItemClicked(Notification notification)
        {

        }

        public void Update(float elapsedTime)
        {
            if (notifications.Count > 0)
            {
                if (transitioningOn)
                {
                    // For example, an entry with time 5 slides in over 0.5 s at 2 per second,
                    // holds for 5 s, then slides out over 0.5 s.
                    if (waitTime <= float.Epsilon) waitTime = notifications[0].waitTime;

                    animTime = Math.Min(1, animTime + elapsedTime * 2);

                    // The hold counts down only after the slide-in has clamped to exactly 1.
                    if (animTime == 1)
                    {
                        waitTime -= elapsedTime;

                        if (waitTime <= float.Epsilon)
                        {
                            transitioningOn = false;
                            // Zeroed so the next banner loads its own time.
                            waitTime = 0;
                        }
                    }
                }
                else
                {
                     animTime = Math.Max(0, animTime - elapsedTime * 2);

                    if (animTime == 0)
                    {
                        // The next entry starts from animTime 0 and loads its own hold time.
                        notifications.RemoveAt(0);
                        transitioningOn = true;
                    }
                }
            }
        }

        public void Draw()
        {
            if (notifications.Count > 0)
            {
                int AdBottomOffset = 0;

                // A bottom banner ad in landscape lifts the notification by the ad's height so the
                // notification stays above the ad.
                if (AdHelperBase.Current != null && AdHelperBase.Current.Active && 
                    AdHelperBase.Current.DisplayAds && 
                    AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.landscapeBottom)
                {
                    AdBottomOffset = AdHelperBase.Current.AdHeight;
                }
                
                Notification notification = notifications[0];
                                   
                Color boxcolor = boxColor * animTime;
                Color boxbordercolor = boxBorderColor * animTime;

                // Same sizing as the achievement banner: for example, DPIScale 1.5 on a 720 by
                // 1280 screen gives min(720, 720) = 720 wide and 108 high.
                int boxwidth = (int)Math.Min(maxBoxWidth * GameSettings.Global.DPIScale, Math.Min(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y));
                int boxheight = (int)(maxBoxHeight * GameSettings.Global.DPIScale);

                itemRectangle = new Rectangle((GameSettings.Global.screenResolution.X - boxwidth) / 2, (int)((GameSettings.Global.screenResolution.Y - boxheight * animTime) -AdBottomOffset), boxwidth, boxheight);

                Vector2 fontsize = font.MeasureString(notification.Text);

                // The text shrinks to fit the box width, with fontOffset padding added, but never
                // grows past maxFontScale.
                float scale = Math.Min(maxFontScale, itemRectangle.Width / (fontsize.X+fontOffset));

                DrawingManager.DrawFilledRectangle((uint)MenuType.GameHUD, new Rectangle(itemRectangle.X - borderWidth, itemRectangle.Y - borderWidth, itemRectangle.Width + borderWidth*2, itemRectangle.Height + borderWidth*2), boxbordercolor, true, DrawingBlendingType.Alpha);
                // While pressed, the fill uses half of each colour channel; for example, 85,109,31
                // becomes 42,54,15.
                DrawingManager.DrawFilledRectangle((uint)MenuType.GameHUD, itemRectangle, itemPressed ? new Color(boxcolor.R/2,boxcolor.G/2,boxcolor.B/2) : boxcolor, true, DrawingBlendingType.Alpha);

                DrawingManager.DrawOnHudLayer(font, notification.Text, new Vector2(itemRectangle.X + (itemRectangle.Width) * 0.5f, itemRectangle.Y + (itemRectangle.Height) * 0.5f), fontColor * animTime, 0, new Vector2(fontsize.X * 0.5f, fontsize.Y*0.5f), scale, SpriteEffects.None, 0);
            }
        }
    }
}
