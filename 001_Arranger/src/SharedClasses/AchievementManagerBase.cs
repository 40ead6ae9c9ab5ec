/*
 * Tracks which achievements the player has earned, keeps them in step with an online service,
 * saves and loads them, and shows a banner for each new one. Derived classes register each
 * achievement's details with AddAchievementInfo before any Add, because Add, the online handlers
 * and Draw all look up that dictionary by type and throw on a missing key. Add marks an entry
 * earned, queues a banner and, when a user is signed in, posts it online; the service's completion
 * events then set IsOnline. Save data goes through Write and Read as a count followed by type and
 * online-flag pairs, and LoadFromSavedData replays it through Add without banners. Update and Draw
 * run each frame and slide the front queued banner up from the bottom of the screen.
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

using System.IO;
using System;

using MinetixGames.FloodedRenderEngine;
using MinetixGames.FloodedRenderEngine.Drawing;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using MexondGamesServices.MexondGamesServiceReference;
using MexondGamesServices;
using System.Linq;

#endregion

namespace SharedClasses
{
    public class AchievementManagerBase
    {
        protected Texture2D texture_neutral;

        /// <summary>
        /// One saved entry: achievementType holds the type key narrowed to a byte, and isOnline
        /// records whether the entry had been posted online when it was saved.
        /// </summary>
        public struct AchivementSaveData
        {
            public byte achievementType;
            public bool isOnline;
        }

        public Texture2D Texture_neutral 
        { 
            get 
            { 
                return texture_neutral; 
            } 
        }

        /// <summary>
        /// Static details keyed by achievement type and filled by AddAchievementInfo; every lookup
        /// by type elsewhere expects the key to be here.
        /// </summary>
        private Dictionary<int, AchievementInfo> achievementInfo;

        /// <summary>
        /// Counts only earned achievements that are not hidden; Add, the online-progress handler
        /// and Reset keep it current.
        /// </summary>
        public int NrOfEarnedAchievements;
        /// <summary>
        /// Counts registered non-hidden achievements, so together with NrOfEarnedAchievements it
        /// gives progress such as 7 of 20.
        /// </summary>
        private int nrOfVisibleAchievements;

        public Dictionary<int, AchievementInfo> AchievementInfo
        {
            get
            {
                return achievementInfo;
            }
        }

        public int NrOfVisibleAchievements
        {
            get
            {
                return nrOfVisibleAchievements;
            }
        }

        /// <summary>
        /// Protected so derived classes can restyle the banner; Draw multiplies these colours by
        /// animTime to fade the banner in and out.
        /// </summary>
        protected Color boxColor = new Color(85,109,31);
        protected Color boxBorderColor = new Color(85,109,31);
        protected Color fontColor = Color.White;

        /// <summary>
        /// Banner size in unscaled units; Draw multiplies it by DPIScale and caps the width at the
        /// shorter screen side.
        /// </summary>
        protected float maxBoxWidth = 480;
        protected float maxBoxHeight = 72;
        protected int borderWidth = 3;

        /// <summary>
        /// Horizontal padding added to the measured name width before the font scale is fitted to
        /// the box.
        /// </summary>
        protected float fontOffset = 16;
       
        /// <summary>
        /// Runtime state keyed by type; an entry exists only once Add or the online handler has
        /// touched that type, and Reset keeps entries but clears their flags.
        /// </summary>
        protected Dictionary<int, Achievement> achievements;

        /// <summary>
        /// Queue of achievement types waiting for a banner; index 0 is the one on screen, and
        /// Update removes it after it has faded out.
        /// </summary>
        private List<int> announcements;

        /// <summary>
        /// animTime runs from 0 to 1 as the banner slides in and back to 0 as it leaves; waitTime
        /// counts down the hold at full view.
        /// </summary>
        private float animTime;
        private float waitTime;

        private const float waitTimeMax = 3.5f;

        private bool transitioningOn;

        private SpriteFont font;

        /// <summary>
        /// IsCollectingOnlineProgress is true while an online request is outstanding;
        /// HasCollectedOnlineProgress becomes true once a reply with a list arrives.
        /// </summary>
        public bool HasCollectedOnlineProgress;
        public bool IsCollectingOnlineProgress;

        private float maxFontScale;

        public AchievementManagerBase(ContentManager content, SpriteFont _font, float _maxFontScale)
        {
            animTime = 0;
            transitioningOn = true;

            HasCollectedOnlineProgress = false;
            IsCollectingOnlineProgress = false;

            waitTime = waitTimeMax;

            announcements = new List<int>();

            font = _font;
            maxFontScale = _maxFontScale;

            nrOfVisibleAchievements = 0;

            achievementInfo = new Dictionary<int, AchievementInfo>();

            NrOfEarnedAchievements = 0;

            achievements = new Dictionary<int, Achievement>();

            // Subscribed for the manager's lifetime, so every confirmation of an AchievementEarned
            // post marks the matching entry as online.
            GameSettings.Global.GlobalServices.AchievementEarnedCompletedEvent += new AchievementEventHandler(GlobalServices_AchievementEarnedCompletedEvent);
        }

        #region Load and save

        /// <summary>
        /// Keeps every entry of to_data as it is and adds any type found only in from_data with
        /// isOnline false, so that type will be posted again. For example, to {1 online} and from
        /// {1, 2} give {1 online, 2 offline}. Returns null when the result is empty, which matches
        /// what Read returns.
        /// </summary>
        public AchivementSaveData[] MergeData(AchivementSaveData[] from_data, AchivementSaveData[] to_data)
        {
            List<AchivementSaveData> lst = to_data == null ? new List<AchivementSaveData>() : new List<AchivementSaveData>(to_data);

            if (from_data != null && from_data.Length > 0)
            {
                foreach (AchivementSaveData _achievement in from_data)
                {
                    if (!lst.Any(a => a.achievementType == _achievement.achievementType))
                    {
                        lst.Add(new AchivementSaveData()
                        {
                            achievementType = _achievement.achievementType,
                            isOnline = false
                        });
                    }
                }
            }

            return lst.Count > 0 ? lst.ToArray() : null;
        }

        /// <summary>
        /// Writes an Int32 count, then an Int32 type and a Boolean flag per entry, the layout Read
        /// expects. hasUserSaveData is only ever set to true here and never cleared, so callers can
        /// combine several writers.
        /// </summary>
        public void Write(BinaryWriter writer, AchivementSaveData[] achievementdata, ref bool hasUserSaveData)
        {
            //nr of save achievements
            int nrOfSaveAchievements = achievementdata == null ? 0 : achievementdata.Length;
            writer.Write(nrOfSaveAchievements);

            //We don't need to write more if no achievements were unlocked
            if (nrOfSaveAchievements == 0)
            {
                return;
            }

            hasUserSaveData = true;

            foreach (AchivementSaveData achievement in achievementdata)
            {
                writer.Write((int)achievement.achievementType);
                writer.Write(achievement.isOnline);
            }
        }

        /// <summary>
        /// Writes the same layout as the other overload but takes it from the live dictionary. Only
        /// earned entries are written, so unearned entries left by Reset are not saved.
        /// </summary>
        public void Write(BinaryWriter writer, ref bool hasUserSaveData)
        {
            if (achievements == null)
            {
                writer.Write(0);
                return;
            }

            // The count must be written before the entries, so earned entries are counted in a
            // first pass.
            int nrOfSaveAchievements = 0;

            foreach (Achievement achievement in achievements.Values)
            {
                if (achievement != null && achievement.Earned)
                {
                    nrOfSaveAchievements++;
                }
            }

            if (nrOfSaveAchievements > 0)
            {
                hasUserSaveData = true;
            }

            //nr of save achievements
            writer.Write(nrOfSaveAchievements);

            foreach (Achievement achievement in achievements.Values)
            {
                if (achievement.Earned)
                {
                    writer.Write(achievement.AchievementType);
                    writer.Write(achievement.IsOnline); //achievements with IsOnline=false haven't been posted online because the user was offline when earned.
                }
            }
        }

        /// <summary>
        /// Replays saved entries through Add with skipAnnouncement true, so the trial check and
        /// earned counting apply just as they do for new achievements. Entries saved with isOnline
        /// false reach Add with isOnline false and are posted online again when a user is signed
        /// in.
        /// </summary>
        public void LoadFromSavedData(AchivementSaveData[] savedAchievements)
        {
            if (savedAchievements != null)
            {
                int nrOfSaveAchievements = savedAchievements.Length;

                for (int i = 0; i < nrOfSaveAchievements; i++)
                {
                    AchivementSaveData _achievement = savedAchievements[i];
                    AchievementType achievementtype = (AchievementType)_achievement.achievementType;
                    bool isOnline = _achievement.isOnline;

                    Add(achievementtype, isOnline, true);
                }
            }

            //skip announcements for all earned achievements on initial load
            if (announcements != null && announcements.Count > 0)
            {
                announcements.Clear();
            }
        }

        /// <summary>
        /// Reads the layout written by Write: an Int32 count, then an Int32 type and a Boolean per
        /// entry. A count of zero yields null rather than an empty array, and MergeData and Write
        /// both accept null.
        /// </summary>
        public AchivementSaveData[] Read(BinaryReader reader)
        {
            List<AchivementSaveData> achievementdata = null;

            int nrOfSaveAchievements = reader.ReadInt32();

            for (int i = 0; i < nrOfSaveAchievements; i++)
            {
                AchievementType achievementtype = (AchievementType)reader.ReadInt32();
                bool isOnline = reader.ReadBoolean();

                if (achievementdata == null)
                {
                    achievementdata = new List<AchivementSaveData>();
                }

                achievementdata.Add(new AchivementSaveData 
                { 
                    achievementType = (byte)achievementtype, 
                    isOnline = isOnline 
                });
            }

            return achievementdata == null ? null : achievementdata.ToArray();
        }

        #endregion

        #region Check and add achievement

        public bool HasAchievement(AchievementType achievementType)
        {
            return HasAchievement((int)achievementType);
        }

        /// <summary>
        /// Returns false both for a type never added and for one cleared by Reset.
        /// </summary>
        public bool HasAchievement(int achievementType)
        {
            return achievements.ContainsKey(achievementType) && achievements[achievementType].Earned;
        }

        //call this on application start
        public void CheckEarnedAchivementsOnline()
        {
            // Only one request may be outstanding at a time; the completion handler clears this
            // flag.
            if (IsCollectingOnlineProgress)
            {
                return;
            }

            UserData user = GameSettings.Global.GetOnlineUser();

            // With no signed-in user nothing is requested, and HasCollectedOnlineProgress stays as
            // it was.
            if (user != null) 
            {
                IsCollectingOnlineProgress = true;
                GlobalServices globalServices = GameSettings.Global.GlobalServices;
                // Subscribed for this request only; the handler removes itself when the reply
                // arrives.
                globalServices.GetEarnedAchievementsCompletedEvent += new EarnedAchievementsEventHandler(GlobalServices_GetEarnedAchievementsCompletedEvent);
                globalServices.GetEarnedAchievements(user.UserID, GameSettings.Global.GameId);
            }
        }

        /// <summary>
        /// Searches linearly by online id and returns the first match, or null if none matches.
        /// </summary>
        private AchievementInfo GetAchievementInfo(int _onlineid)
        {
            foreach (AchievementInfo achievement in achievementInfo.Values)
            {
                if (achievement.OnlineId == _onlineid)
                {
                    return achievement;                    
                }
            }

            return null;
        }

        /// <summary>
        /// Maps an online id to the local runtime entry, or returns null if the id is unknown or
        /// the type was never added.
        /// </summary>
        private Achievement GetAchievement(int _onlineid)
        {
            AchievementInfo achievement = GetAchievementInfo(_onlineid);

            if (achievement != null && achievements.ContainsKey(achievement.AchievementType))
            {
                return achievements[achievement.AchievementType];
            }
            return null;
        }

        protected virtual void GlobalServices_GetEarnedAchievementsCompletedEvent(object sender, EarnedAchievementsEventArgs e)
        {
            GlobalServices globalServices = GameSettings.Global.GlobalServices;
            // Removing a newly built delegate works because delegates compare equal by target and
            // method, so this undoes the subscription made by CheckEarnedAchivementsOnline.
            globalServices.GetEarnedAchievementsCompletedEvent -= new EarnedAchievementsEventHandler(GlobalServices_GetEarnedAchievementsCompletedEvent);
            IsCollectingOnlineProgress = false;

            // A null event or list leaves HasCollectedOnlineProgress false, so a later
            // CheckEarnedAchivementsOnline call can try again.
            if (e != null && e.earnedAchievements != null)
            {
                HasCollectedOnlineProgress = true;

                //set all online achievements earned=true and isonline=true
                foreach (int earnedonline in e.earnedAchievements)
                {
                    foreach(AchievementInfo info in achievementInfo.Values)
                    {
                        // Indexing by info.AchievementType returns info itself, so this compares
                        // the registered online id with the reported one.
                        if (achievementInfo[info.AchievementType].OnlineId == earnedonline)
                        {
                            if (!achievements.ContainsKey(info.AchievementType))
                            {
                                achievements.Add(info.AchievementType, new Achievement(info.AchievementType, false, false));
                            }
                            
                            Achievement achievement = achievements[info.AchievementType];
                            // Counted only when the entry was not already earned locally, so an
                            // achievement that is both saved and reported online is counted once;
                            // no banner is queued here.
                            if (!achievement.Earned && !info.Hidden) NrOfEarnedAchievements++;
                            achievement.Earned = true;
                            achievement.IsOnline = true;
                            break;
                        }
                    }                    
                }


                //Post achievements that were earned in freemode (offline access) but was not posted online.
                foreach (Achievement achievement in achievements.Values)
                {
                    // Posts entries earned while signed out, or loaded from save with isOnline
                    // false. IsOnline turns true only when the post's completion event arrives.
                    if (achievement.Earned && !achievement.IsOnline)
                    {
                        // The user is fetched for each entry; with no one signed in, the entry
                        // stays unposted until the next check.
                        UserData user = GameSettings.Global.GetOnlineUser();

                        if (user != null)
                            globalServices.AchievementEarned(achievementInfo[achievement.AchievementType].OnlineId, user.UserName, user.UserID, GameSettings.Global.GameId);
                    }
                }
            }                                 
        }

        /// <summary>
        /// Confirms a post made by Add or the online-progress handler by setting IsOnline on the
        /// entry whose online id matches. Ids with no local entry are ignored.
        /// </summary>
        protected virtual void GlobalServices_AchievementEarnedCompletedEvent(object sender, AchievementEventArgs e)
        {
            if (e != null && e.achievement != null)
            {
                foreach (Achievement achievement in achievements.Values)
                {
                    if (achievementInfo[achievement.AchievementType].OnlineId == e.achievement.Id)
                    {
                        achievement.IsOnline = true;
                        break;
                    }
                }
            }
        }

        public void Initialize()
        {            
        }

        /// <summary>
        /// Clears the earned and online flags but keeps the entries and the registered info, so
        /// nrOfVisibleAchievements is unchanged and queued announcements stay queued.
        /// </summary>
        public void Reset()
        {
            foreach (Achievement achievement in achievements.Values)
            {
                achievement.Earned = false;
                achievement.IsOnline = false;
            }
            
            HasCollectedOnlineProgress = false;
            NrOfEarnedAchievements = 0;
        }

        protected void AddAchievementInfo(AchievementType _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            AddAchievementInfo((int)_achivementType, _name, _description, _hidden, _onlineId, _texture, _xboxliveid, _googleplayid);
        }

        /// <summary>
        /// Dictionary.Add throws if a type is registered twice, so each type must be added once;
        /// hidden entries do not raise the visible count.
        /// </summary>
        protected void AddAchievementInfo(int _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            achievementInfo.Add(_achivementType, new AchievementInfo(_achivementType, _name, _description, _hidden, _onlineId, _texture, _xboxliveid, _googleplayid));
            if (!_hidden) nrOfVisibleAchievements++;
        }


        public void Add(AchievementType achivementType)
        {
            Add((int)achivementType, false, false);
        }

        public void Add(int achivementType)
        {
            Add(achivementType, false, false);
        }

        public virtual void Add(AchievementType achivementType, bool isOnline, bool skipAnnouncement)
        {
            Add((int)achivementType, isOnline, skipAnnouncement);
        }

        public virtual void Add(int achivementType, bool isOnline, bool skipAnnouncement)
        {
            // In trial mode nothing is recorded, announced or posted.
            if (GameSettings.Global.IsTrial)
            {
                return;
            }

            if (!achievements.ContainsKey(achivementType))
            {
                achievements.Add(achivementType, new Achievement(achivementType, false, false));
            }

            Achievement achievement = achievements[achivementType];

            // Only the first earning counts, sets the flags and queues a banner; calling again for
            // an already earned type skips this block.
            if (!achievement.Earned)
            {
                AchievementInfo achievementinfo = achievementInfo[achivementType];
                if (!achievementinfo.Hidden) NrOfEarnedAchievements++;

                achievement.Earned = true;

                // IsOnline is only raised here and never cleared, so an earlier confirmed post is
                // kept.
                if (isOnline) achievement.IsOnline = true;

                if (!skipAnnouncement && !achievementinfo.Hidden)
                {
                    announcements.Add(achivementType);
                }
            }

            GlobalServices globalServices = GameSettings.Global.GlobalServices;
            UserData user = GameSettings.Global.GetOnlineUser();

            // Posts whenever the caller says the achievement is not yet online and a user is
            // signed in, even for a type that was already earned; the completion event later sets
            // IsOnline.
            if (!isOnline && user != null)
            {
                globalServices.AchievementEarned(achievementInfo[achivementType].OnlineId, user.UserName, user.UserID, GameSettings.Global.GameId);
            }
        }

        public void IndicateProgress(AchievementType achivementType, uint _nrdone, uint _nrtotal)
        {
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// At a speed of 2 per second the banner slides in over 0.5 s, holds for waitTimeMax of 3.5
        /// s, then slides out over 0.5 s, about 4.5 s per queued achievement. Nothing advances
        /// while the queue is empty.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (announcements.Count > 0)
            {             
                if (transitioningOn)
                {
                    animTime = Math.Min(1, animTime + elapsedTime * 2);

                    // The hold counts down only after the slide-in has clamped to exactly 1.
                    if (animTime == 1)
                    {
                        waitTime -= elapsedTime;                        

                        if (waitTime <= 0)
                        {
                            transitioningOn = false;
                            // Reset here so the next banner gets a full hold.
                            waitTime = waitTimeMax;
                        }
                    }
                }
                else
                {
                    animTime = Math.Max(0, animTime - elapsedTime * 2);

                    if (animTime == 0)
                    {
                        // The next queued type, if there is one, starts sliding in on the
                        // following frame from animTime 0.
                        announcements.RemoveAt(0);
                        transitioningOn = true;
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the front of the queue; Update must run between draws for the banner to move
        /// and leave.
        /// </summary>
        public virtual void Draw()
        {
            if (announcements.Count > 0)
            {
                AchievementInfo info = achievementInfo[announcements[0]];

                // An achievement registered without a name shows no banner, though it still waits
                // its turn in the queue.
                if (info.Name == null)
                {
                    return;
                }

                int AdBottomOffset = 0;                
                                   
                Color boxcolor = boxColor * animTime;
                Color boxbordercolor = boxBorderColor * animTime;

                // For example, DPIScale 2 on an 800 by 1280 screen gives min(960, 800) = 800
                // pixels wide, so the box fits the narrower side.
                int boxwidth = (int)Math.Min(maxBoxWidth * GameSettings.Global.DPIScale, Math.Min(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y));
                int boxheight = (int)(maxBoxHeight * GameSettings.Global.DPIScale);

                // The top edge sits at the screen bottom minus boxheight times animTime, so the
                // box rises into view as animTime grows and is fully visible at 1.
                Rectangle rec = new Rectangle((GameSettings.Global.screenResolution.X - boxwidth) / 2, (int)((GameSettings.Global.screenResolution.Y - boxheight * animTime) - AdBottomOffset), boxwidth, boxheight);

                Vector2 fontsize = font.MeasureString(info.Name);

                // For example, a 480-wide box and a name 600 wide give 480 / 616, about 0.78,
                // unless maxFontScale is smaller; short names stop at maxFontScale.
                float scale = Math.Min(maxFontScale, rec.Width / (fontsize.X+fontOffset));           

                // The border is a larger rectangle, borderWidth wider on each side, drawn first so
                // the box covers all but its rim.
                DrawingManager.DrawFilledRectangle((uint)MenuType.GameHUD, new Rectangle(rec.X - borderWidth, rec.Y - borderWidth, rec.Width + borderWidth*2, rec.Height + borderWidth*2), boxbordercolor, true, DrawingBlendingType.Alpha);
                DrawingManager.DrawFilledRectangle((uint)MenuType.GameHUD, rec, boxcolor, true, DrawingBlendingType.Alpha);

                if (info.Texture != null)
                {
                    // Leaves 4 pixels of margin above and below the icon without scaling past
                    // MenuScale; an origin at half the texture height centres the icon vertically
                    // at the box's left edge.
                    float achivement_scale = Math.Min(GameSettings.Global.MenuScale, (rec.Height - 8) / (float)info.Texture.Height);
                    DrawingManager.DrawOnHudLayer(info.Texture, new Vector2(rec.X + 4, rec.Y + rec.Height * 0.5f), null, (Color.White * animTime), 0, new Vector2(0, info.Texture.Height * 0.5f), achivement_scale, SpriteEffects.None, 0);
                }

                // Using half the measured size as the origin centres the name on the box.
                DrawingManager.DrawOnHudLayer(font, info.Name, new Vector2(rec.X + (rec.Width) * 0.5f, rec.Y + (rec.Height) * 0.5f), fontColor * animTime, 0, new Vector2(fontsize.X * 0.5f, fontsize.Y * 0.5f), scale, SpriteEffects.None, 0);
            }
        }       
        #endregion
    }
}
