using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MexondGamesServices;
using MexondGamesServices.MexondGamesServiceReference;

namespace SharedClasses
{
    /// <summary>
    /// The settings of the app and its link to the game server. It saves and loads the settings
    /// file, runs the web service calls and hands their answers to the game thread, shows the
    /// dialogs and opens other apps. Arranger.GameSettings adds the game's own settings through
    /// the virtual hooks.
    /// </summary>
    abstract class GameSettingsBase : GameComponent
    {
        #region Nested types

        public enum SaveTypeEnum
        {
            Normal,
            /// <summary>
            /// Also copies the written file to the backup file.
            /// </summary>
            Normal_Backup
        }

        /// <summary>
        /// The web service call that is running; none when no call is. getuser comes first, as
        /// the sign-in screen takes the enum's default value for the running user fetch.
        /// </summary>
        public enum WebServiceUserAction
        {
            getuser,
            none,
            signin,
            signout,
            createuser,
            getfriends,
            findfriend,
            getsavedata,
            savedata,
            turn_newgame,
            turn_joinrandomgame,
            turn_getgames,
            turn_getgame,
            turn_played
        }

        public enum DisplayQuestionResult
        {
            Yes,
            No
        }

        public class DisplayQuestionEventArgs : EventArgs
        {
            public DisplayQuestionResult result;
        }

        public delegate void DisplayQuestionEventHandler(object sender, DisplayQuestionEventArgs e);

        public class OnlineFriend
        {
            public int UserID { get; set; }
            public string DisplayName { get; set; }
        }

        #endregion

        #region Static fields

        /// <summary>
        /// The settings of the running game, set by the constructor.
        /// </summary>
        public static GameSettingsBase GlobalBase { get; private set; }

        /// <summary>
        /// The version written at the head of the settings file. Set it before the settings are
        /// constructed.
        /// </summary>
        public static int saveFileVersion;

        public static bool TrackMultipleTouches;
        public static bool GameIsExiting;

        /// <summary>
        /// Screen width over the full HD width of 1920.
        /// </summary>
        public static float ZoomFullHD = 1f;

        #endregion

        #region Settings and device

        public Point screenResolution;
        public float Scale = 1f;
        public float MenuScale = 1f;
        public float DPIScale = 1f;
        public float Zoom = 1f;
        public string texturesFolder = "";

        /// <summary>
        /// The controlling player, 0 to 3.
        /// </summary>
        public int Host = 0;
        public bool HasFocus = true;
        public bool GameIsRunningSlow;

        public bool IsPhone;
        public bool TinyTablet;
        public bool IsTV;
        public bool IsTrial;
        public bool IsLowMemoryDevice;
        /// <summary>
        /// The user plays their own music, so the game leaves the MediaPlayer alone.
        /// </summary>
        public bool CustomMusic;

        public bool useTouchScreen;
        public bool useMouse;
        public bool useGamePad;
        public bool useSteamController;
        public bool useMouseTouchScreen;

        public float musicVolume;
        public float sfxVolume;

        public Texture2D LoadingTexture;
        public InAppPurchaseManagerBase InAppPurchaseManager;

        public int username_MinNrOfCharacters = 3;
        public int username_MaxNrOfCharacters = 20;
        public string password_AllowedSpecialCharacters = "!#$%&*+-.=?@_";

        public int GameId;

        protected bool useChallenges;
        protected bool useCloudSaves;
        protected bool useTurn;
        /// <summary>
        /// A game with news is announced once, when its news arrives; otherwise on every fetch of
        /// the games that asks for notifications.
        /// </summary>
        protected bool onlyShowNotificationsForRawPushNotifications;

        /// <summary>
        /// The version read from the head of the settings file.
        /// </summary>
        protected int loadedFileVersion;

        protected ContentManager contentManager;

        public bool IsInitialized { get; private set; }

        InputState inputState;

        #endregion

        #region Online state

        public MexondGamesServices.GlobalServices GlobalServices;

        public WebServiceUserAction CurrentWebServiceUserAction { get; private set; } = WebServiceUserAction.none;

        public UserData OnlineUser;
        public int OnlineUserID;
        public string OnlineUserKey;
        public List<OnlineFriend> OnlineFriends;

        public TurnData Turn_CurrentData;
        public TurnInfo[] Turn_MyTurn;
        public TurnInfo[] Turn_Waiting;
        public TurnInfo[] Turn_Completed;
        /// <summary>
        /// The number of games with news.
        /// </summary>
        public int Turn_HasNews;

        /// <summary>
        /// The cloud saves of the user by save name.
        /// </summary>
        protected Dictionary<string, SavedData> cloud_saves;

        public event DisplayQuestionEventHandler DisplayQuestionMessageEH;
        public event UserDataEventHandler GlobalServices_FindFriendCompletedEH;
        public event TurnInfoEventHandler GlobalServices_JoinRandomGameCompletedEH;

        int webServiceCallsRunning;
        readonly object webServiceLock = new object();

        /// <summary>
        /// Games already announced as news, so that each is announced once.
        /// </summary>
        readonly List<int> announcedNews = new List<int>();

        /// <summary>
        /// Answers of the server and of dialogs arrive on other threads; they run here on the game
        /// thread in Update, as the screens they touch are not thread safe.
        /// </summary>
        readonly List<Action> gameThreadActions = new List<Action>();

        #endregion

        #region Storage fields

        StorageContainerUniversal storage;
        string settingsFile;
        string backupFile;
        bool saveRequested;
        SaveTypeEnum requestedSaveType;
        readonly object saveLock = new object();

        #endregion

        #region Initialization

        public GameSettingsBase(Game game)
            : base(game)
        {
            GlobalBase = this;

            GlobalServices = new MexondGamesServices.GlobalServices();
            GlobalServices.GetUserCompletedEvent += (sender, e) => RunOnGameThread(() => GetUserCompleted(e));
            GlobalServices.SignInCompletedEvent += (sender, e) => RunOnGameThread(() => SignInCompleted(e));
            GlobalServices.SignOutCompletedEvent += (sender, e) => RunOnGameThread(() => SignOutCompleted());
            GlobalServices.CreateUserCompletedEvent += (sender, e) => RunOnGameThread(() => CreateUserCompleted(e));
            GlobalServices.GetFriendsCompletedEvent += (sender, e) => RunOnGameThread(() => GetFriendsCompleted(e));
            GlobalServices.FindFriendCompletedEvent += (sender, e) => RunOnGameThread(() => FindFriendCompleted(sender, e));
            GlobalServices.GetSaveDataCompletedEvent += (sender, e) => RunOnGameThread(() => GetSaveDataCompleted(e));
            GlobalServices.SaveDataCompletedEvent += (sender, e) => RunOnGameThread(() => SaveDataCompleted(e));
            GlobalServices.Turn_NewGameCompletedEvent += (sender, e) => RunOnGameThread(() => Turn_NewGameCompleted(e));
            GlobalServices.Turn_JoinRandomGameCompletedEvent += (sender, e) => RunOnGameThread(() => Turn_JoinRandomGameCompleted(sender, e));
            GlobalServices.Turn_GetGamesCompletedEvent += (sender, e) => RunOnGameThread(() => Turn_GetGamesCompleted(e));
            GlobalServices.Turn_GetGameCompletedEvent += (sender, e) => RunOnGameThread(() => Turn_GetGameCompleted(sender, e));
            GlobalServices.Turn_PlayedCompletedEvent += (sender, e) => RunOnGameThread(() => Turn_PlayedCompleted(e));
            GlobalServices.SaveScoreCompletedEvent += (sender, e) => RunOnGameThread(() => GlobalServices_SaveScoreCompletedEvent(sender, e));
        }

        bool componentInitialized;

        public override void Initialize()
        {
            componentInitialized = true;
            base.Initialize();
        }

        /// <summary>
        /// Initializes the component unless the game already did when it was added.
        /// </summary>
        public void InitializeIfNeeded()
        {
            if (!componentInitialized)
                Initialize();
        }

        /// <summary>
        /// Loads the settings file of the game, or starts with the defaults when there is none or
        /// it is broken.
        /// </summary>
        /// <param name="gameName">names the settings file</param>
        public void InitializeComponent(ContentManager content, string gameName)
        {
            contentManager = content;

            InitializeComponent_PreLoadSettings();

            storage = new StorageContainerUniversal(gameName);
            settingsFile = gameName + "_settings.dat";
            backupFile = gameName + "_settings_backup.dat";

            // The backup stands in for a missing or broken settings file; the defaults are set
            // again before each further try, as a failed read may have changed some values.
            if (!LoadSettings(settingsFile))
            {
                InitializeComponent_PreLoadSettings();
                if (!LoadSettings(backupFile))
                {
                    InitializeComponent_PreLoadSettings();
                    loadedFileVersion = saveFileVersion;
                }
            }

            LoadSettingsComplete();

            IsInitialized = true;
        }

        /// <summary>
        /// Sets the defaults of the settings before the settings file is read.
        /// </summary>
        public virtual void InitializeComponent_PreLoadSettings()
        {
        }

        protected virtual void LoadSettingsComplete()
        {
        }

        public abstract ScreenManagerBase GetScreenManager();

        public abstract NotificationManagerBase GetNotificationManager();

        public InputState GetInputState()
        {
            if (inputState == null)
                inputState = new InputState();
            return inputState;
        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            Action[] actions;
            lock (gameThreadActions)
            {
                actions = gameThreadActions.ToArray();
                gameThreadActions.Clear();
            }
            foreach (Action action in actions)
                action();

            if (saveRequested)
                SaveRequest(true, requestedSaveType);

            base.Update(gameTime);
        }

        internal void RunOnGameThread(Action action)
        {
            lock (gameThreadActions)
            {
                gameThreadActions.Add(action);
            }
        }

        #endregion

        #region Storage

        /// <summary>
        /// Saves the settings at the next update.
        /// </summary>
        public void SaveRequest()
        {
            SaveRequest(false, SaveTypeEnum.Normal);
        }

        /// <summary>
        /// Writes the settings file: the Int32 saveFileVersion, the base block (Single
        /// musicVolume, Single sfxVolume), then WriteCustomSettings. Nothing is written before the
        /// settings are loaded, which would overwrite them with the defaults.
        /// </summary>
        /// <param name="immediately">writes now; otherwise at the next update</param>
        public void SaveRequest(bool immediately, SaveTypeEnum saveType)
        {
            lock (saveLock)
            {
                if (!immediately)
                {
                    // A pending backup save stays a backup save.
                    if (!saveRequested || saveType == SaveTypeEnum.Normal_Backup)
                        requestedSaveType = saveType;
                    saveRequested = true;
                    return;
                }

                saveRequested = false;
                if (!IsInitialized)
                    return;

                try
                {
                    // The whole file is built first, so a failing write leaves the old file whole.
                    byte[] data;
                    using (MemoryStream memory = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(memory))
                        {
                            writer.Write(saveFileVersion);
                            writer.Write(musicVolume);
                            writer.Write(sfxVolume);
                            WriteCustomSettings(writer);
                        }
                        data = memory.ToArray();
                    }

                    using (Stream stream = storage.CreateFile(settingsFile, false))
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    if (saveType == SaveTypeEnum.Normal_Backup)
                        storage.CopyFile(settingsFile, backupFile, true, false);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Saving the settings failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reads a settings file. False when it is missing or broken.
        /// </summary>
        bool LoadSettings(string fileName)
        {
            try
            {
                if (!storage.FileExists(fileName, false))
                    return false;

                byte[] data;
                using (Stream stream = storage.OpenFile(fileName, FileMode.Open))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }

                using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                {
                    loadedFileVersion = reader.ReadInt32();
                    if (loadedFileVersion <= 0 || loadedFileVersion > saveFileVersion)
                        return false;

                    float music = reader.ReadSingle();
                    float sfx = reader.ReadSingle();
                    if (!(music >= 0f && music <= 1f && sfx >= 0f && sfx <= 1f))
                        return false;
                    musicVolume = music;
                    sfxVolume = sfx;

                    ReadCustomSettings(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Reading " + fileName + " failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the game's settings after the base block. Returns whether every save was read.
        /// </summary>
        protected virtual bool ReadCustomSettings(BinaryReader reader)
        {
            return true;
        }

        /// <summary>
        /// Writes the game's settings after the base block. Returns whether every save was written.
        /// </summary>
        protected virtual bool WriteCustomSettings(BinaryWriter writer)
        {
            return true;
        }

        #endregion

        #region Display

        public virtual Point SetResolution(int preferredWidth, int preferredHeight)
        {
            screenResolution = new Point(preferredWidth, preferredHeight);
            return screenResolution;
        }

        /// <summary>
        /// The DPI scale is the display density, times the full HD zoom factor.
        /// </summary>
        protected void SetDPIScale()
        {
            if (Game.Activity == null)
                return;

            float density = Game.Activity.Resources.DisplayMetrics.Density;
            DPIScale = (density > 0 ? density : 1f) * Zoom;
        }

        /// <summary>
        /// Android counts a device whose smaller side is at least 600 density-independent pixels
        /// as a tablet.
        /// </summary>
        public static bool IsTabletDevice(Activity activity)
        {
            DisplayMetrics metrics = activity.Resources.DisplayMetrics;
            float density = metrics.Density > 0 ? metrics.Density : 1f;
            return Math.Min(metrics.WidthPixels, metrics.HeightPixels) / density >= 600;
        }

        /// <summary>
        /// The text as the game's font can draw it.
        /// </summary>
        public virtual string ToDrawableString(string text)
        {
            return text;
        }

        #endregion

        #region Dialogs

        public void DisplayMessage(string message)
        {
            DisplayMessage("", message);
        }

        public virtual void DisplayMessage(string title, string message)
        {
            MessageBox.Show(message, title);
        }

        /// <summary>
        /// Asks a question with an OK and a cancel button. DisplayQuestionMessageEH gets Yes or
        /// No on the game thread.
        /// </summary>
        /// <param name="title">may be null</param>
        public void DisplayQuestionMessage(string title, string message, string okText, string cancelText)
        {
            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(Game.Activity);
                if (!string.IsNullOrEmpty(title))
                    alert.SetTitle(title);
                alert.SetMessage(message);
                alert.SetPositiveButton(okText, (sender, e) => AnswerQuestion(DisplayQuestionResult.Yes));
                alert.SetNegativeButton(cancelText, (sender, e) => AnswerQuestion(DisplayQuestionResult.No));
                alert.SetCancelable(false);
                alert.Show();
            }
            catch
            {
                AnswerQuestion(DisplayQuestionResult.No);
            }
        }

        void AnswerQuestion(DisplayQuestionResult result)
        {
            RunOnGameThread(() =>
            {
                DisplayQuestionEventHandler handler = DisplayQuestionMessageEH;
                if (handler != null)
                    handler(this, new DisplayQuestionEventArgs() { result = result });
            });
        }

        public void DisplayToast(string message)
        {
            try
            {
                Toast.MakeText(Game.Activity, message, ToastLength.Short).Show();
            }
            catch
            {
            }
        }

        #endregion

        #region Other apps

        public void OpenUrl(string url)
        {
            try
            {
                Game.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
            }
            catch
            {
            }
        }

        public void OpenStoreReview()
        {
            OpenUrl("https://play.google.com/store/apps/details?id=" + Game.Activity.PackageName);
        }

        public void OpenComposeEmail(string body, string subject, string recipient)
        {
            try
            {
                Intent email = new Intent(Intent.ActionSend);
                email.PutExtra(Intent.ExtraEmail, new string[] { recipient });
                email.PutExtra(Intent.ExtraSubject, subject);
                email.PutExtra(Intent.ExtraText, body);
                email.SetType("message/rfc822");

                Game.Activity.StartActivity(email);
            }
            catch
            {
            }
        }

        #endregion

        #region Validation and helpers

        public bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || ContainsIlligalEmailCharacter(email))
                return false;

            // One "@" after some name, then a domain with a "." inside it.
            int at = email.IndexOf('@');
            int dot = email.LastIndexOf('.');
            return at > 0 && at == email.LastIndexOf('@') && dot > at + 1 && dot < email.Length - 1;
        }

        /// <summary>
        /// User names hold only A-Z, a-z and 0-9.
        /// </summary>
        public static bool ContainsIlligalUsernameCharacter(string text)
        {
            return ContainsCharacterOutside(text, "");
        }

        /// <summary>
        /// Passwords hold A-Z, a-z, 0-9 and password_AllowedSpecialCharacters.
        /// </summary>
        public static bool ContainsIlligalPasswordCharacter(string text)
        {
            return ContainsCharacterOutside(text, GlobalBase.password_AllowedSpecialCharacters);
        }

        /// <summary>
        /// E-mail addresses hold A-Z, a-z, 0-9 and "@._-+".
        /// </summary>
        public static bool ContainsIlligalEmailCharacter(string text)
        {
            return ContainsCharacterOutside(text, "@._-+");
        }

        static bool ContainsCharacterOutside(string text, string specialCharacters)
        {
            if (text == null)
                return false;

            foreach (char c in text)
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || specialCharacters.IndexOf(c) >= 0))
                    return true;

            return false;
        }

        public static string GetVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Sorts the best score first: points are negative times, so the highest is best.
        /// </summary>
        public static int CompareScores(ScoreboardEntry a, ScoreboardEntry b)
        {
            return b.points.CompareTo(a.points);
        }

        #endregion

        #region Web service calls

        void BeginWebServiceCall(WebServiceUserAction action)
        {
            lock (webServiceLock)
            {
                webServiceCallsRunning++;
                CurrentWebServiceUserAction = action;
            }
        }

        /// <summary>
        /// The action goes back to none once every running call has completed.
        /// </summary>
        void EndWebServiceCall()
        {
            lock (webServiceLock)
            {
                if (webServiceCallsRunning > 0)
                    webServiceCallsRunning--;
                if (webServiceCallsRunning == 0)
                    CurrentWebServiceUserAction = WebServiceUserAction.none;
            }
        }

        public UserData GetOnlineUser()
        {
            return OnlineUser;
        }

        void SetOnlineUser(UserData user)
        {
            if (user.UserID != OnlineUserID)
                ForgetOnlineData();
            OnlineUser = user;
            OnlineUserID = user.UserID;
            OnlineUserKey = user.UserKey;
        }

        /// <summary>
        /// After the user is known: fetches the user's cloud saves and games.
        /// </summary>
        void OnlineUserReady()
        {
            if (useCloudSaves)
            {
                BeginWebServiceCall(WebServiceUserAction.getsavedata);
                GlobalServices.GetSaveData(OnlineUserID, OnlineUserKey, GameId);
            }
            if (useTurn)
                GlobalServices_Turn_GetGames(true, false);
        }

        /// <summary>
        /// Gets the saved user, or a new auto-created one when there is none.
        /// </summary>
        public void GlobalServices_GetUser()
        {
            BeginWebServiceCall(WebServiceUserAction.getuser);
            GlobalServices.GetUser(OnlineUserID, OnlineUserKey, GameId);
        }

        void GetUserCompleted(UserDataEventArgs e)
        {
            EndWebServiceCall();
            if (e == null || e.userData == null || e.userData.Error != null)
                return;

            bool isNewUser = e.userData.UserID != OnlineUserID;
            SetOnlineUser(e.userData);
            GetUserSuccessful(isNewUser);
            OnlineUserReady();
        }

        public void GlobalServices_SignIn(string userNameOrEmail, string password)
        {
            BeginWebServiceCall(WebServiceUserAction.signin);
            GlobalServices.SignIn(userNameOrEmail, password, GameId);
        }

        void SignInCompleted(UserDataEventArgs e)
        {
            EndWebServiceCall();
            if (e == null || e.userData == null || e.userData.Error != null)
            {
                if (e != null && e.userData != null)
                    DisplayMessage(e.userData.Error);
                return;
            }

            SetOnlineUser(e.userData);
            SignInSuccessful();
            OnlineUserReady();
        }

        /// <summary>
        /// Signs out on the server and forgets the user and everything fetched for it.
        /// </summary>
        public void GlobalServices_SignOut()
        {
            BeginWebServiceCall(WebServiceUserAction.signout);
            GlobalServices.SignOut(OnlineUserID, OnlineUserKey, GameId);
        }

        void SignOutCompleted()
        {
            EndWebServiceCall();

            // The user is forgotten here even if the server did not know it.
            OnlineUser = null;
            OnlineUserID = 0;
            OnlineUserKey = null;
            ForgetOnlineData();

            SignOutSuccessful();
        }

        /// <summary>
        /// Forgets what was fetched for the previous user.
        /// </summary>
        void ForgetOnlineData()
        {
            OnlineFriends = null;
            cloud_saves = null;
            Turn_CurrentData = null;
            Turn_MyTurn = null;
            Turn_Waiting = null;
            Turn_Completed = null;
            Turn_HasNews = 0;
            announcedNews.Clear();
        }

        public void GlobalServices_CreateUser(string userName, string email, string password)
        {
            BeginWebServiceCall(WebServiceUserAction.createuser);
            GlobalServices.CreateUser(userName, email, password, GameId);
        }

        void CreateUserCompleted(UserDataEventArgs e)
        {
            EndWebServiceCall();
            if (e == null || e.userData == null || e.userData.Error != null)
            {
                if (e != null && e.userData != null)
                    DisplayMessage(e.userData.Error);
                return;
            }

            SetOnlineUser(e.userData);
            CreateUserSuccessful();
            OnlineUserReady();
        }

        /// <summary>
        /// Fills OnlineFriends.
        /// </summary>
        public void GlobalServices_GetFriends()
        {
            BeginWebServiceCall(WebServiceUserAction.getfriends);
            GlobalServices.GetFriends(OnlineUserID, OnlineUserKey, GameId);
        }

        void GetFriendsCompleted(FriendsEventArgs e)
        {
            EndWebServiceCall();

            List<OnlineFriend> friends = new List<OnlineFriend>();
            if (e != null && e.friends != null)
                foreach (UserData friend in e.friends)
                    friends.Add(new OnlineFriend() { UserID = friend.UserID, DisplayName = friend.UserName });
            OnlineFriends = friends;
        }

        /// <summary>
        /// Looks a user up by name or e-mail and raises GlobalServices_FindFriendCompletedEH.
        /// </summary>
        /// <param name="addAsFriend">also adds the found user to OnlineFriends</param>
        public void GlobalServices_FindFriend(string userNameOrEmail, bool addAsFriend)
        {
            BeginWebServiceCall(WebServiceUserAction.findfriend);
            lock (findFriendAdds)
            {
                findFriendAdds.Enqueue(addAsFriend);
            }
            GlobalServices.FindFriend(OnlineUserID, OnlineUserKey, userNameOrEmail, addAsFriend, GameId);
        }

        /// <summary>
        /// Whether each find still to complete adds the found user; the server answers in call
        /// order.
        /// </summary>
        readonly Queue<bool> findFriendAdds = new Queue<bool>();

        void FindFriendCompleted(object sender, UserDataEventArgs e)
        {
            EndWebServiceCall();
            bool added;
            lock (findFriendAdds)
            {
                added = findFriendAdds.Count > 0 && findFriendAdds.Dequeue();
            }

            if (added && e != null && e.userData != null && e.userData.Error == null)
            {
                if (OnlineFriends == null)
                    OnlineFriends = new List<OnlineFriend>();
                if (!OnlineFriends.Exists(x => x.UserID == e.userData.UserID))
                    OnlineFriends.Add(new OnlineFriend() { UserID = e.userData.UserID, DisplayName = e.userData.UserName });
            }

            UserDataEventHandler handler = GlobalServices_FindFriendCompletedEH;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Fills cloud_saves, then calls GetCloudSavesCompleted.
        /// </summary>
        void GetSaveDataCompleted(CloudSavesEventArgs e)
        {
            EndWebServiceCall();
            if (e == null || e.savedData == null)
                return;

            cloud_saves = new Dictionary<string, SavedData>();
            foreach (SavedData saved in e.savedData)
                cloud_saves[saved.SaveName] = saved;

            GetCloudSavesCompleted();
        }

        public virtual void GetCloudSavesCompleted()
        {
        }

        /// <summary>
        /// Saves data in the cloud under a name; SaveCloudDataCompleted gets the saved data.
        /// </summary>
        protected void GlobalServices_SaveData(string saveName, string data)
        {
            BeginWebServiceCall(WebServiceUserAction.savedata);
            GlobalServices.SaveData(OnlineUserID, OnlineUserKey, saveName, data, GameId);
        }

        void SaveDataCompleted(SavedDataEventArgs e)
        {
            EndWebServiceCall();

            SavedData saved = e != null ? e.savedData : null;
            if (saved != null)
            {
                if (cloud_saves == null)
                    cloud_saves = new Dictionary<string, SavedData>();
                cloud_saves[saved.SaveName] = saved;
            }

            SaveCloudDataCompleted(saved);
        }

        /// <param name="saveData">null when saving failed</param>
        public virtual void SaveCloudDataCompleted(SavedData saveData)
        {
        }

        #endregion

        #region Turn-based games

        /// <summary>
        /// Starts a game against another user; the next fetch of the games lists it.
        /// </summary>
        /// <param name="options">passed as 0; the server takes no options</param>
        public void GlobalServices_Turn_NewGame(string opponentUserId, string opponentName, UserServiceEnum service, int options, string mapName)
        {
            BeginWebServiceCall(WebServiceUserAction.turn_newgame);
            GlobalServices.Turn_NewGame(OnlineUserID, OnlineUserKey, opponentUserId, opponentName, service, mapName, GameId);
        }

        void Turn_NewGameCompleted(TurnInfoEventArgs e)
        {
            EndWebServiceCall();
            if (e != null && e.turnInfo != null)
                GlobalServices_Turn_GetGames(false, true);
        }

        /// <summary>
        /// Joins or opens a game against a random user and raises
        /// GlobalServices_JoinRandomGameCompletedEH.
        /// </summary>
        public void GlobalServices_Turn_JoinRandomGame(string mapName)
        {
            BeginWebServiceCall(WebServiceUserAction.turn_joinrandomgame);
            GlobalServices.Turn_JoinRandomGame(OnlineUserID, OnlineUserKey, mapName, GameId);
        }

        void Turn_JoinRandomGameCompleted(object sender, TurnInfoEventArgs e)
        {
            EndWebServiceCall();

            TurnInfoEventHandler handler = GlobalServices_JoinRandomGameCompletedEH;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Fills Turn_MyTurn, Turn_Waiting, Turn_Completed and Turn_HasNews, then calls
        /// Turn_GetGamesSuccessful.
        /// </summary>
        /// <param name="showNotifications">announces games with news through the notification manager</param>
        /// <param name="showErrors">shows the server's error</param>
        public void GlobalServices_Turn_GetGames(bool showNotifications, bool showErrors)
        {
            BeginWebServiceCall(WebServiceUserAction.turn_getgames);
            lock (turnGetGamesOptions)
            {
                turnGetGamesOptions.Enqueue(new bool[] { showNotifications, showErrors });
            }
            GlobalServices.Turn_GetGames(OnlineUserID, OnlineUserKey, GameId);
        }

        /// <summary>
        /// The options of each fetch still to complete; the server answers in call order.
        /// </summary>
        readonly Queue<bool[]> turnGetGamesOptions = new Queue<bool[]>();

        void Turn_GetGamesCompleted(TurnGamesEventArgs e)
        {
            EndWebServiceCall();
            bool[] options;
            lock (turnGetGamesOptions)
            {
                options = turnGetGamesOptions.Count > 0 ? turnGetGamesOptions.Dequeue() : new bool[2];
            }

            if (e == null || e.error != null)
            {
                if (options[1] && e != null)
                    DisplayMessage(e.error);
                return;
            }

            Turn_MyTurn = e.myTurn;
            Turn_Waiting = e.theirTurn;
            Turn_Completed = e.completed;

            TurnInfo[][] lists = new TurnInfo[][] { Turn_MyTurn, Turn_Waiting, Turn_Completed };
            string[] listTitles = new string[] { "title_myturn", "title_theirturn", "title_completed" };
            Turn_HasNews = 0;
            for (int i = 0; i < lists.Length; i++)
                if (lists[i] != null)
                    foreach (TurnInfo game in lists[i])
                        if (game.isNews)
                        {
                            Turn_HasNews++;
                            if (options[0])
                                AnnounceNews(game, StringsBase.Get(listTitles[i]));
                        }
                        else
                        {
                            announcedNews.Remove(game.turnID);
                        }

            Turn_GetGamesSuccessful();
        }

        /// <summary>
        /// Sends the news of a game, titled with its list, to the notification manager.
        /// </summary>
        void AnnounceNews(TurnInfo game, string title)
        {
            if (onlyShowNotificationsForRawPushNotifications && announcedNews.Contains(game.turnID))
                return;
            if (!announcedNews.Contains(game.turnID))
                announcedNews.Add(game.turnID);

            NotificationManagerBase notifications = GetNotificationManager();
            if (notifications == null)
                return;

            string opponent = "";
            if (game.playerIDs != null && game.playerNames != null)
                for (int i = 0; i < game.playerIDs.Length && i < game.playerNames.Length; i++)
                    if (game.playerIDs[i] != OnlineUserID)
                        opponent = game.playerNames[i];

            notifications.Add(title + ": " + opponent, game.turnID, "turn", OnlineUserID);
        }

        /// <summary>
        /// Sets Turn_CurrentData, then calls Turn_GetGameSuccessful, or Turn_GetGameFailed.
        /// </summary>
        /// <param name="showNotifications">not used by a single game</param>
        /// <param name="showErrors">shows the server's error</param>
        public void GlobalServices_Turn_GetGame(int turnId, bool showNotifications, bool showErrors)
        {
            BeginWebServiceCall(WebServiceUserAction.turn_getgame);
            lock (turnGetGameShowErrors)
            {
                turnGetGameShowErrors.Enqueue(showErrors);
            }
            GlobalServices.Turn_GetGame(OnlineUserID, OnlineUserKey, turnId, GameId);
        }

        readonly Queue<bool> turnGetGameShowErrors = new Queue<bool>();

        void Turn_GetGameCompleted(object sender, TurnDataEventArgs e)
        {
            EndWebServiceCall();
            bool showErrors;
            lock (turnGetGameShowErrors)
            {
                showErrors = turnGetGameShowErrors.Count > 0 && turnGetGameShowErrors.Dequeue();
            }

            if (e == null || e.turnData == null || e.turnData.turnInfo == null)
            {
                if (showErrors && e != null && e.error != null)
                    DisplayMessage(e.error);
                Turn_GetGameFailed(sender);
                return;
            }

            Turn_CurrentData = e.turnData;
            Turn_GetGameSuccessful();
        }

        /// <summary>
        /// Sends a played turn. The answer replaces Turn_CurrentData when it holds that game.
        /// </summary>
        /// <param name="reserved">passed as 0; the server takes no such value</param>
        public void GlobalServices_Turn_Played(int turnId, int points, int reserved, bool puzzleFinished, int nextUserId, string data)
        {
            BeginWebServiceCall(WebServiceUserAction.turn_played);
            GlobalServices.Turn_Played(OnlineUserID, OnlineUserKey, turnId, points, puzzleFinished, nextUserId, data, GameId);
        }

        void Turn_PlayedCompleted(TurnDataEventArgs e)
        {
            EndWebServiceCall();
            if (e == null || e.turnData == null || e.turnData.turnInfo == null)
            {
                if (e != null && e.error != null)
                    DisplayMessage(e.error);
                return;
            }

            if (Turn_CurrentData == null || Turn_CurrentData.turnInfo == null || Turn_CurrentData.turnInfo.turnID == e.turnData.turnInfo.turnID)
                Turn_CurrentData = e.turnData;
        }

        #endregion

        #region Hooks for the game

        protected virtual void GetUserSuccessful(bool isNewUser)
        {
        }

        protected virtual void SignInSuccessful()
        {
        }

        protected virtual void SignOutSuccessful()
        {
        }

        protected virtual void CreateUserSuccessful()
        {
        }

        protected virtual void GetChallengesSuccessful()
        {
        }

        protected virtual void Turn_GetGamesSuccessful()
        {
        }

        protected virtual void Turn_GetGameSuccessful()
        {
        }

        protected virtual void Turn_GetGameFailed(object sender)
        {
        }

        protected virtual void GlobalServices_SaveScoreCompletedEvent(object sender, SavedScoreEventArgs e)
        {
        }

        #endregion
    }
}
