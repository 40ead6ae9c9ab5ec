/*
 * Holds the game-wide settings for a tile puzzle game. It loads the puzzle lists and keeps a local
 * top-score list for each puzzle name. It writes and reads those scores, saved puzzle progress and
 * a few flags through the settings stream, and merges best times with the cloud saves held by the
 * base class. InitializeComponent has to run first, because the save, cloud, score and turn code
 * all walk PuzzleLists and LocalScores. Turn-based multiplayer state travels as a Latin-1 string
 * built from a binary stream, and Update keeps background music going by starting a loader thread
 * for a random song.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Diagnostics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System.Threading;

namespace Arranger
{
    class GameSettings : GameSettingsBase
    {
        #region Public Variables

        /// <summary>
        /// Parallel arrays with one slot per purchasable item: the puzzle list index, whether the
        /// item can be downloaded into InAppPurchaseDownloadFolder, and whether it has been
        /// downloaded. The downloaded flags all start false.
        /// </summary>
        public int[] InAppPurchasePuzzleListIndex = new int[] { 1, 3, 4, 5 };
        public string InAppPurchaseDownloadFolder = "/Content/Textures/Puzzles/";
        public bool[] InAppPurchaseIsDownloadable = new bool[] { false, false, true, false };
        public bool[] InAppPurchaseIsDownloaded = new bool[4];

        /// <summary>
        /// The name of the game to get and save cloud data of and to save online scores and get top scores of
        /// </summary>
        public static string gameName = "ArrangerAvatar";

        public const string strings_ClassnName = "Arranger.Localization.Strings";
        public const string ads_admob_banner = "ca-app-pub-0000000000000000/0000000000";
        public const string ads_admob_interstitial = "ca-app-pub-0000000000000000/0000000000";
        public const float defaultMusicVolume = 0.4f;
        public const float defaultSFXVolume = 0.1f;
        public static Point TileSize = new Point(256, 256);
        public static Point GridSize = new Point(0, 0);

        /// <summary>
        /// Seconds accumulated by Update, counted only once the base reports it is initialized.
        /// </summary>
        public float TotalElapsedTime;

        public bool UnlockAllPuzzles;
        public bool UseShapedPieces;
        /// <summary>
        /// Defaults to true, and saves older than version 1500 also restore it as true.
        /// </summary>
        public bool Controls_RequireTilesToBeSelected = true;

        public Material MenuMaterial;

        /// <summary>
        /// Set by SetResolution: always on for portrait phones, and on for other portrait screens
        /// only when the scaled menu fills the width.
        /// </summary>
        public static bool UseVerticalMenu;

        public static bool MultiplayerEdition = false;
        public static bool AllowMultiplayer = true;
        public static short PerformanceLevel = 0;
        /// <summary>
        /// Six slots indexed by PuzzleCategoryEnum. Only the slots given a list name in
        /// InitializeComponent get filled and the rest stay null, so every walk over this array
        /// checks each entry for null.
        /// </summary>
        public static PuzzleList[] PuzzleLists;
        public static readonly string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
        /// <summary>
        /// Top scores keyed by puzzle name, with one key for each loaded puzzle. Points are kept as
        /// negated milliseconds, so a positive value read or submitted is flipped before it is
        /// stored or sent.
        /// </summary>
        public Dictionary<string, List<ScoreboardEntry>> LocalScores;
        #endregion

        #region Private Variables

        private Song music;
        /// <summary>
        /// Countdown in seconds to the next music check; it is reset to maxAmbienceLoopCheckTime,
        /// which is 3. isLoadingMusic is raised while a loader thread runs.
        /// </summary>
        private float ambienceLoopCheckTimer = 0;
        private float maxAmbienceLoopCheckTime = 3;
        private bool isLoadingMusic;

        #endregion

        /// <summary>
        /// The game settings of the App
        /// </summary>
        public static new GameSettings Global
        {
            // Casts the base singleton, which throws InvalidCastException if the global instance
            // is not a GameSettings.
            get { return (GameSettings)GameSettingsBase.GlobalBase; }
        }

        public override ScreenManagerBase GetScreenManager()
        {
            return ArrangerGame.screenManager;
        }

        public override NotificationManagerBase GetNotificationManager()
        {
            return ScreenManager.NotificationManager;
        }

        public GameSettings(Game g)
            : base(g)
        {
            useChallenges = false;
            useCloudSaves = true;
            this.useTurn = true;
            this.onlyShowNotificationsForRawPushNotifications = true;
            this.GameId = 4;
            GameSettingsBase.TrackMultipleTouches = true;
            // The dictionary is created once here; InitializeComponent only clears it, so the same
            // instance survives later reloads.
            this.LocalScores = new Dictionary<string, List<ScoreboardEntry>>();
            IsTrial = false;
            string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //Initialize ProjectSetting so credits list is set
            ProjectSettings.Initialize();
            ProjectSettings.CreditedNames[(int)LanguageEnum.russian] = "";
        }

        /// <summary>
        /// Builds the puzzle list table and a score key for each puzzle, then hands over to the
        /// base overload. ReadCustomSettings looks puzzles up by name in both, so they must be
        /// filled before any saved settings are read. Loading takes two passes. The first pass
        /// catches failures and clears the name of each list that loaded. The second pass reloads
        /// only the names still set, without a catch, so a list that fails twice throws out of this
        /// method. For example, if PuzzleListXtra fails once and then loads, startup continues
        /// normally.
        /// </summary>
        public void InitializeComponent(ContentManager contentManager)
        {
            PuzzleLists = new PuzzleList[6];

            string[] listNames = new string[PuzzleLists.Length];

            listNames[(int)PuzzleCategoryEnum.Xtra] = "PuzzleListXtra";
            listNames[(int)PuzzleCategoryEnum.DigitalArt] = "PuzzleList";

            LocalScores.Clear();

            //load puzzle lists. If loading a puzzlelist throws an exception, the failed lists are loaded again without catching the exception
            bool errorStarted = false;
            for (int i = 0; i < listNames.Length; i++)
                if (listNames[i] != null)
                {
                    try
                    {
                        LoadPuzzleList(i, listNames[i], contentManager);
                        listNames[i] = null;
                    }
                    catch { errorStarted = true; }
                }

            if (errorStarted)
            {
                for (int i = 0; i < listNames.Length; i++)
                    if (listNames[i] != null)
                    {
                        LoadPuzzleList(i, listNames[i], contentManager);
                    }
            }

            InitializeComponent(contentManager, gameName);
        }

        /// <summary>
        /// Replaces the slot with a newly built list and adds an empty score list for each of its
        /// puzzles. Dictionary.Add throws on a repeated key, so puzzle names must be unique across
        /// all lists.
        /// </summary>
        private void LoadPuzzleList(int _index, string _listName, ContentManager _content)
        {
            PuzzleLists[_index] = new PuzzleList(_content, _listName);
            if (PuzzleLists[_index] != null && PuzzleLists[_index].PuzzleItems != null)
            {
                foreach (PuzzleListItem puzzle in PuzzleLists[_index].PuzzleItems)
                    LocalScores.Add(puzzle.Name, new List<ScoreboardEntry>());
            }
        }

        /// <summary>
        /// The constant defaults of 0.4 for music and 0.1 for effects are assigned after the base
        /// step, so they replace whatever that step set.
        /// </summary>
        public override void InitializeComponent_PreLoadSettings()
        {
            base.InitializeComponent_PreLoadSettings();
            musicVolume = GameSettings.defaultMusicVolume;
            sfxVolume = GameSettings.defaultSFXVolume;
        }		

		#region Storage

		/// <summary>
		/// Reads the custom block in the same order WriteCustomSettings writes it: user id and key,
		/// per-puzzle score lists, saved puzzles, the unlock and control flags, then achievements.
		/// Inner try blocks let a failing section be skipped while later sections keep reading from
		/// wherever the stream stopped. The result starts as the base result and turns false when
		/// the saved puzzles or the outer block fail, but a failed flag or achievement read does
		/// not change it.
		/// </summary>
		protected override bool ReadCustomSettings(BinaryReader reader)
        {
            bool allSavesManaged = base.ReadCustomSettings(reader);

            try
            {
                OnlineUserID = reader.ReadInt32();
                OnlineUserKey = reader.ReadString();

                int scoreBoardLists = reader.ReadInt32();
                for (int i = 0; i < scoreBoardLists; i++)
                {
                    string scoreboardName = reader.ReadString();
                    int scoresCount = reader.ReadInt32();
                    // A name of zero or one characters marks a puzzle with no score list. The
                    // writer pairs an empty name with a count of zero, so no entries follow such a
                    // name.
                    if (scoreboardName.Length > 1)
                    {
                        if (LocalScores.ContainsKey(scoreboardName))
                            LocalScores[scoreboardName].Clear();
                        for (int j = 0; j < scoresCount; j++)
                        {
                            string username = reader.ReadString();
                            string data = reader.ReadString();
                            // Data that begins with "anim_" and has at least one more character is
                            // cleared to an empty string.
                            if (data != null && data.Length > 5 && data.Substring(0, 5) == "anim_")
                                data = "";
                            int points = reader.ReadInt32();
                            long dateTicks = reader.ReadInt64();
                            bool isOnline = reader.ReadBoolean();
                            // Version 1000 saves held times as ticks. An entry of int.MaxValue is
                            // dropped and the others are converted to milliseconds; for example,
                            // 300000000 ticks become 30000.
                            if (loadedFileVersion == 1000)
                            {
                                if (points == int.MaxValue)
                                    continue;
                                else
                                    points = (int)TimeSpan.FromTicks(points).TotalMilliseconds;
                            }

                            // Positive points are negated, so 30000 becomes -30000, while values
                            // already zero or negative are kept.
                            if (points > 0)
                                points = -points;

                            LocalScores[scoreboardName].Add(new ScoreboardEntry()
                            {
                                username = username,
                                data = data,
                                points = points,
                                isOnline = isOnline,
                                date = new DateTime(dateTicks)
                            });
                        }
                    }
                }
                // The saved puzzles section lists its fields in the writer's order, and the
                // trailing fields depend on the file version. Version 1300 has a single flag that
                // is read and discarded. Later versions have a shape tile set and a
                // length-prefixed array of best times for each shape.
                try
                {
                    int count = reader.ReadInt32();

                    for (int i = 0; i < count; i++)
                    {
                        SavedPuzzle savedClass = new SavedPuzzle();

                        savedClass.BestMedal = reader.ReadInt32();
                        savedClass.BestTimePlayed = reader.ReadInt64();
                        savedClass.Completed = reader.ReadString();
                        savedClass.ElapsedTime = reader.ReadString();
                        savedClass.Name = reader.ReadString();
                        savedClass.TileRotations = reader.ReadSingleMultiArray();
                        savedClass.Tiles = reader.ReadIntegerMultiArray();
                        savedClass.TimePlayed = reader.ReadInt64();

                        if (loadedFileVersion == 1300)
                        {
                            reader.ReadBoolean();//UseShapedTiles
                        }
                        else if (loadedFileVersion > 1300)
                        {
                            savedClass.ShapeTileSet = reader.ReadInt32();

                            int arrayLength = reader.ReadInt32();
                            // The per-shape values go into savedClass.Shape_BestTimePlayed as it
                            // came from the SavedPuzzle constructor. An index past its end throws,
                            // which ends this section through its catch.
                            for (int j = 0; j < arrayLength; j++)
                                savedClass.Shape_BestTimePlayed[j] = reader.ReadInt64();
                        }

                        //find right PuzzleListItem
                        PuzzleListItem puzzleItem = null;
                        // The first list that holds a puzzle of that name wins; saved data for a
                        // name found in no list is read and dropped.
                        for (int j = 0; j < PuzzleLists.Length; j++)
                            if (PuzzleLists[j] != null)
                            {
                                puzzleItem = PuzzleLists[j].GetPuzzleByName(savedClass.Name);
                                if (puzzleItem != null)
                                    break;
                            }

                        if (puzzleItem != null)
                        {
                            puzzleItem.SavedPuzzle = savedClass;

                            puzzleItem.UpdateValues();
                        }
                    }
                }
                catch { allSavesManaged = false; }

                try
                {
                    UnlockAllPuzzles = reader.ReadBoolean();
                    // From version 1500 the control flag is an Int32 where any nonzero value means
                    // true. Older files do not contain it, so it falls back to true.
                    if (loadedFileVersion >= 1500)
                        Controls_RequireTilesToBeSelected = Convert.ToBoolean(reader.ReadInt32());
                    else
                        Controls_RequireTilesToBeSelected = true;
                }
                catch
                {
                    UnlockAllPuzzles = false;
                }

                try
                {
                    // Achievement data is the final part of the block; errors here are ignored and
                    // leave the return value unchanged.
                    ScreenManager.AchievementManager.LoadFromSavedData(ScreenManager.AchievementManager.Read(reader));
                }
                catch
                {
                }
            }
            catch { allSavesManaged = false; }

            return allSavesManaged;
        }

        /// <summary>
        /// Writes the block that ReadCustomSettings expects. The score count is the total number of
        /// puzzle items across the loaded lists, and exactly one record follows for each, so the
        /// count and the records match even for puzzles without a score key. Each saved puzzle
        /// always carries the shape tile set and per-shape times, which is the layout the reader
        /// handles for versions above 1300.
        /// </summary>
        protected override bool WriteCustomSettings(BinaryWriter writer)
        {
            bool allSavesManaged = base.WriteCustomSettings(writer);

            try
            {
                writer.Write(OnlineUserID);
                // A null key is written as an empty string, so a string is always present in this
                // position.
                if (OnlineUserKey == null)
                    writer.WriteAlways("");
                else
                    writer.WriteAlways(this.OnlineUserKey);

                int scoreBoardLists = 0;
                for (int i = 0; i < PuzzleLists.Length; i++)
                    if (PuzzleLists[i] != null)
                        scoreBoardLists += PuzzleLists[i].PuzzleItems.Count;

                writer.Write(scoreBoardLists);
                for (int i = 0; i < PuzzleLists.Length; i++)
                    if (PuzzleLists[i] != null)
                        foreach (PuzzleListItem puzzle in PuzzleLists[i].PuzzleItems)
                            if (!LocalScores.ContainsKey(puzzle.Name))
                            {
                                // An empty name with a zero count makes the reader skip this
                                // record, since names shorter than two characters are ignored.
                                writer.WriteAlways(""); //name
                                writer.Write(0); //scores count
                            }
                            else
                            {
                                List<ScoreboardEntry> scores = LocalScores[puzzle.Name];

                                writer.WriteAlways(puzzle.Name);

                                writer.Write(scores.Count);
                                foreach (ScoreboardEntry entry in scores)
                                {
                                    writer.WriteAlways(entry.username);
                                    if (entry.data == null)
                                        writer.WriteAlways("");
                                    else
                                        writer.WriteAlways(entry.data);

                                    // Points are written as stored (negative), and the date as
                                    // ticks, which the reader rebuilds with new DateTime(ticks).
                                    writer.Write(entry.points);
                                    writer.Write(entry.date.Ticks);
                                    writer.Write(entry.isOnline);
                                }
                            }

                try
                {
                    // Gathers PuzzlesToSave from every loaded list; the count written next must
                    // equal the number of records that follow.
                    List<SavedPuzzle> savedPuzzles = new List<SavedPuzzle>();
                    for (int i = 0; i < PuzzleLists.Length; i++)
                        if (PuzzleLists[i] != null)
                            savedPuzzles.AddRange(PuzzleLists[i].PuzzlesToSave());

                    writer.Write(savedPuzzles.Count);
                    foreach (SavedPuzzle puzzle in savedPuzzles)
                    {
                        writer.Write(puzzle.BestMedal);
                        writer.Write(puzzle.BestTimePlayed);
                        writer.WriteAlways(puzzle.Completed);
                        writer.WriteAlways(puzzle.ElapsedTime);
                        writer.WriteAlways(puzzle.Name);
                        writer.Write(puzzle.TileRotations);
                        writer.Write(puzzle.Tiles);
                        writer.Write(puzzle.TimePlayed);
                        writer.Write(puzzle.ShapeTileSet);
                        writer.Write(puzzle.Shape_BestTimePlayed.Length);
                        for (int i = 0; i < puzzle.Shape_BestTimePlayed.Length; i++)
                            writer.Write(puzzle.Shape_BestTimePlayed[i]);
                    }
                }
                catch
                {
                    allSavesManaged = false;
                }

                // The flags sit outside the inner try, so a failure here falls to the outer catch
                // and skips the achievements.
                writer.Write(UnlockAllPuzzles);
                writer.Write(Convert.ToInt32(Controls_RequireTilesToBeSelected));

                try
                {
                    bool dummy = false;
                    // The ref flag passed to the achievement writer is not read afterwards.
                    ScreenManager.AchievementManager.Write(writer, ref dummy);
                }
                catch
                {
                    allSavesManaged = false;
                }
            }
            catch { allSavesManaged = false; }

            return allSavesManaged;
        }

        #endregion

        #region Saving Puzzles in the Cloud

        /// <summary>
        /// Parsed form of a cloud save string: the overall best time and, when present, the best
        /// time for each tile shape.
        /// </summary>
        class DecryptedSavedData
        {
            public long BestTimePlayed;
            public long[] Shape_BestTimePlayed;
        }

        /// <summary>
        /// Splits the cloud string on '|'. The first field is the best time, the second is a count,
        /// and that many per-shape times follow. For example, "52000|2|48000|0" gives 52000 and
        /// [48000, 0], while "52000" alone leaves the shape array null. A non-numeric field or a
        /// count larger than the fields present throws FormatException or IndexOutOfRangeException.
        /// </summary>
        private DecryptedSavedData DecryptSaveData(MexondGamesServices.MexondGamesServiceReference.SavedData _saveData)
        {
            DecryptedSavedData savedData = new DecryptedSavedData();

            string[] split = _saveData.SaveData.Split('|');
            savedData.BestTimePlayed = Convert.ToInt64(split[0]);
            if (split.Length > 1)
            {
                int intIndex = 1;
                int arrayLength = Convert.ToInt32(split[intIndex]);
                savedData.Shape_BestTimePlayed = new long[arrayLength];

                intIndex++;
                for (int i = 0; i < arrayLength; i++)
                {
                    savedData.Shape_BestTimePlayed[i] = Convert.ToInt64(split[intIndex + i]);
                }
            }

            return savedData;
        }

        /// <summary>
        /// Builds the string that DecryptSaveData parses: best time, shape count, then each shape
        /// time, all joined with '|'. A best time of 52000 with shape times [48000, 0] gives
        /// "52000|2|48000|0". Shape_BestTimePlayed must not be null.
        /// </summary>
        private string EncryptSaveData(SavedPuzzle _savedPuzzle)
        {
            string encryptedData = _savedPuzzle.BestTimePlayed.ToString() + '|' + _savedPuzzle.Shape_BestTimePlayed.Length.ToString();

            for (int i = 0; i < _savedPuzzle.Shape_BestTimePlayed.Length; i++)
            {
                encryptedData += "|" + _savedPuzzle.Shape_BestTimePlayed[i].ToString();
            }

            return encryptedData;
        }

        /// <summary>
        /// Uploads each saved puzzle whose local times beat the cloud copy. A puzzle is sent only
        /// when its local best time is above zero and either the cloud has no entry for its name or
        /// the local data is better. Local data counts as better when it has a smaller positive
        /// best time, when the cloud's per-shape array is missing or shorter, or when any per-shape
        /// time is positive locally and smaller than the cloud value. For example, cloud 60000
        /// against local 52000 uploads, while cloud 50000 against local 52000 with matching shape
        /// times does not.
        /// </summary>
        public void SaveInCloudIfNeeded()
        {
            //find best puzzle
            List<SavedPuzzle> savedPuzzles = new List<SavedPuzzle>();
            for (int i = 0; i < PuzzleLists.Length; i++)
                if (PuzzleLists[i] != null)
                    savedPuzzles.AddRange(PuzzleLists[i].PuzzlesToSave());

            foreach (SavedPuzzle puzzle in savedPuzzles)
            {
                bool startSave = false;
                bool isBetter = false;
                if (cloud_saves != null && cloud_saves.ContainsKey(puzzle.Name))
                {
                    DecryptedSavedData decryptedData = DecryptSaveData(cloud_saves[puzzle.Name]);

                    if (decryptedData.BestTimePlayed > puzzle.BestTimePlayed && puzzle.BestTimePlayed > 0)
                        isBetter = true;
                    else if (decryptedData.Shape_BestTimePlayed == null || decryptedData.Shape_BestTimePlayed.Length < puzzle.Shape_BestTimePlayed.Length)
                        isBetter = true;
                    else
                    {
                        for (int i = 0; i < puzzle.Shape_BestTimePlayed.Length; i++)
                        {
                            if (puzzle.Shape_BestTimePlayed.Length > i && decryptedData.Shape_BestTimePlayed[i] > puzzle.Shape_BestTimePlayed[i] && puzzle.Shape_BestTimePlayed[i] > 0)
                            {
                                isBetter = true;
                                break;
                            }
                        }
                    }
                }

                if (((cloud_saves == null || !cloud_saves.ContainsKey(puzzle.Name)) || isBetter) && puzzle.BestTimePlayed > 0)
                    startSave = true;

                if (startSave)
                {
                    GlobalServices_SaveData(puzzle.Name, EncryptSaveData(puzzle));
                }
            }
        }

        /// <summary>
        /// After the base receives the cloud saves, merges each one into the matching local puzzle
        /// by keeping the smaller time. It then refreshes the puzzles menu and calls
        /// SaveInCloudIfNeeded, so times that are still better on this device are sent back up. An
        /// error in one save is swallowed and the loop moves on to the next.
        /// </summary>
        public override void GetCloudSavesCompleted()
        {
            base.GetCloudSavesCompleted();

            if (cloud_saves != null)
            {
                foreach (MexondGamesServices.MexondGamesServiceReference.SavedData saveData in cloud_saves.Values)
                {
                    try
                    {
                        PuzzleListItem puzzle = null;

                        for (int i = 0; i < PuzzleLists.Length; i++)
                            if (PuzzleLists[i] != null)
                            {
                                puzzle = PuzzleLists[i].GetPuzzleByName(saveData.SaveName);
                                if (puzzle != null)
                                    break;
                            }

                        // Cloud data is applied only to puzzles that already have a SavedPuzzle;
                        // all others are skipped.
                        if (puzzle == null || puzzle.SavedPuzzle == null)
                            continue;

                        //cloud data --> BestTimePlayed | ShapedTilesBestTimePlayed length | ShapedTilesBestTimePlayed[0] | ShapedTilesBestTimePlayed[1] | ..

                        DecryptedSavedData decryptedData = DecryptSaveData(saveData);
                        long cloudBestTimePlayed = decryptedData.BestTimePlayed;
                        // The cloud best time replaces the local one when it is smaller, or when
                        // no local time is recorded (zero or below).
                        if (cloudBestTimePlayed < puzzle.SavedPuzzle.BestTimePlayed || puzzle.SavedPuzzle.BestTimePlayed <= 0)
                        {
                            puzzle.SavedPuzzle.BestTimePlayed = cloudBestTimePlayed;
                            puzzle.UpdateValues();
                        }
                        if (decryptedData.Shape_BestTimePlayed != null && decryptedData.Shape_BestTimePlayed.Length > 0)
                        {
                            for (int i = 0; i < decryptedData.Shape_BestTimePlayed.Length; i++)
                            {
                                long cloudTimePlayed = decryptedData.Shape_BestTimePlayed[i];
                                // A per-shape cloud time is taken only if it is positive, its
                                // index exists in the local array, and it beats the local value or
                                // the local value is unset. For example, cloud 48000 against local
                                // 0 is taken.
                                if (cloudTimePlayed > 0)
                                    if (puzzle.SavedPuzzle.Shape_BestTimePlayed.Length > i)
                                        if (cloudTimePlayed < puzzle.SavedPuzzle.Shape_BestTimePlayed[i] || puzzle.SavedPuzzle.Shape_BestTimePlayed[i] <= 0)
                                        {
                                            puzzle.SavedPuzzle.Shape_BestTimePlayed[i] = cloudTimePlayed;
                                            puzzle.UpdateValues();
                                        }
                            }
                        }
                    }
                    catch
                    { }
                }

                // The puzzles pivot is asked once to refresh, after all saves have been merged.
                PivotMenuSystem.PuzzlesPivot.RefreshAsap();

                SaveInCloudIfNeeded();
            }
        }

        /// <summary>
        /// Applies the same merge as GetCloudSavesCompleted to the single save the service
        /// returned, but without UpdateValues or a menu refresh. A save whose name matches no
        /// puzzle is ignored, and any error is swallowed.
        /// </summary>
        public override void SaveCloudDataCompleted(MexondGamesServices.MexondGamesServiceReference.SavedData saveData)
        {
            base.SaveCloudDataCompleted(saveData);

            if (saveData != null)
            {
                try
                {
                    PuzzleListItem puzzle = null;

                    for (int i = 0; i < PuzzleLists.Length; i++)
                        if (PuzzleLists[i] != null)
                        {
                            puzzle = PuzzleLists[i].GetPuzzleByName(saveData.SaveName);
                            if (puzzle != null)
                                break;
                        }

                    if (puzzle == null || puzzle.SavedPuzzle == null)
                        return;

                    DecryptedSavedData decryptedData = DecryptSaveData(saveData);
                    long cloudBestTimePlayed = decryptedData.BestTimePlayed;
                    if (cloudBestTimePlayed < puzzle.SavedPuzzle.BestTimePlayed || puzzle.SavedPuzzle.BestTimePlayed <= 0)
                    {
                        puzzle.SavedPuzzle.BestTimePlayed = cloudBestTimePlayed;
                    }
                    if (decryptedData.Shape_BestTimePlayed != null && decryptedData.Shape_BestTimePlayed.Length > 0)
                    {
                        for (int i = 0; i < decryptedData.Shape_BestTimePlayed.Length; i++)
                        {
                            long cloudTimePlayed = decryptedData.Shape_BestTimePlayed[i];
                            if (cloudTimePlayed > 0)
                                if (puzzle.SavedPuzzle.Shape_BestTimePlayed.Length > i)
                                    if (cloudTimePlayed < puzzle.SavedPuzzle.Shape_BestTimePlayed[i] || puzzle.SavedPuzzle.Shape_BestTimePlayed[i] <= 0)
                                    {
                                        puzzle.SavedPuzzle.Shape_BestTimePlayed[i] = cloudTimePlayed;
                                    }
                        }
                    }
                }
                catch
                { }
            }
        }

        #endregion

        #region Send feedback

        /// <summary>
        /// Opens the device's mail handler through an ActionSend intent with the recipient, a
        /// subject, and a body template filled with the OS name, app name and version string. Any
        /// exception is ignored and the method returns.
        /// </summary>
        public void SendFeedBackEmail()
        {
            try
            {
                var FormattedProjectName = "Animated Puzzles";
                string _recipientEmailId = "info@puzzlestudio.example";

                string _feedbackbody = "[Your feedback here] \n------------------------------- \n OS Name: {0} \n Application Name: {1} \n Application Version: {2} \n--------------------------------";
                string _subject = string.Format("{0} Customer Feedback", FormattedProjectName);
                string _appVersion = GameSettings.GetVersionString();

                _feedbackbody = string.Format(_feedbackbody, "Android", FormattedProjectName, _appVersion);

                var email = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { _recipientEmailId });
                email.PutExtra(Android.Content.Intent.ExtraSubject, _subject);
                email.PutExtra(Android.Content.Intent.ExtraText, _feedbackbody);
                email.SetType("message/rfc822");

                Microsoft.Xna.Framework.Game.Activity.StartActivity(email);
            }
            catch
            {
                return;
            }
        }

        #endregion

        #region Game services

        protected override void Turn_GetGamesSuccessful()
        {
            base.Turn_GetGamesSuccessful();

            PivotMenuSystem.BattlesPivot.RefreshAsap();
        }

        protected override void Turn_GetGameFailed(object sender)
        {
            base.Turn_GetGameFailed(sender);

            // Records the failure in a static flag on GameplayScreen.
            GameplayScreen.GetGameFailed = true;
        }

        /// <summary>
        /// Applies fetched turn data only when the gameplay screen has a positive multiplayer id
        /// equal to the turn id, so data for another game is ignored. The shape tile set is
        /// captured before loading so a change can be flagged for a reload; RefreshToolPanel is
        /// raised in every case.
        /// </summary>
        protected override void Turn_GetGameSuccessful()
        {
            base.Turn_GetGameSuccessful();

            if (GameplayScreen.multiplayer_ID > 0 && Turn_CurrentData.turnInfo.turnID == GameplayScreen.multiplayer_ID)
            {
                int prevShapedTileSet = GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet;

                Turn_LoadValuesFromDataString(Turn_CurrentData.data);

                GameplayScreen.RefreshToolPanel = true;
                if (prevShapedTileSet != GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet)
                {
                    GameplayScreen.ReloadWithCurrentShapeTileSet = true;
                }
            }
        }

        /// <summary>
        /// Restores the turn state written by Turn_WriteValuesToDataString: the local piece index
        /// list, the shape tile set and the tile layout of GameplayScreen.CurrentPuzzle, whose
        /// SavedPuzzle and Tiles grid must already exist. If the string is null, or one character
        /// or less after trimming, this only clears the index list.
        /// </summary>
        public void Turn_LoadValuesFromDataString(string data)
        {
            if (GameplayScreen.turn_puzzlePieceIndex == null)
                GameplayScreen.turn_puzzlePieceIndex = new List<int>();
            GameplayScreen.turn_puzzlePieceIndex.Clear();

            // The turn string is converted back to bytes with Latin-1, one byte per character, as
            // Turn_WriteValuesToDataString made it, and the bytes are then read as binary.
            if (data != null && data.Trim().Length > 1)
                using (MemoryStream stream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.Latin1))
                    {
                        writer.Write(data);
                        writer.Flush();
                        stream.Position = 0;
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // The version is read to move past it and is not used further.
                            int fileVersion = reader.ReadInt32();

                            int intCount;
                            #region indices of local puzzles
                            {
                                intCount = reader.ReadInt32();
                                for (int i = 0; i < intCount; i++)
                                {
                                    int index = reader.ReadInt32();
                                    // Duplicate indices are dropped, so each piece index appears
                                    // at most once.
                                    if (!GameplayScreen.turn_puzzlePieceIndex.Contains(index))
                                        GameplayScreen.turn_puzzlePieceIndex.Add(index);
                                }
                            }
                            #endregion

                            GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet = reader.ReadInt32();

                            // The grid size comes from the current Tiles array before it is
                            // replaced, so the incoming tiles must have at least these dimensions.
                            Point tileCount = new Point(GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles.Length, GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[0].Length);
                            float rotationValue;
                            // Every rotation is reset to one value: a quarter turn for rotate90
                            // puzzles and zero otherwise. Rotations are not carried in the turn
                            // data.
                            if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                                rotationValue = MathHelper.PiOver2;
                            else
                                rotationValue = 0;

                            GameplayScreen.CurrentPuzzle.SavedPuzzle.TileRotations = new float[tileCount.X][];
                            for (int i = 0; i < tileCount.X; i++)
                            {
                                GameplayScreen.CurrentPuzzle.SavedPuzzle.TileRotations[i] = new float[tileCount.Y];
                                for (int j = 0; j < tileCount.Y; j++)
                                    GameplayScreen.CurrentPuzzle.SavedPuzzle.TileRotations[i][j] = rotationValue;
                            }

                            try
                            {
                                // A read failure, or an incoming array smaller than tileCount,
                                // throws into the catch, which leaves every cell at -1.
                                GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles = reader.ReadIntegerMultiArray();

                                for (int i = 0; i < tileCount.X; i++)
                                    for (int j = 0; j < tileCount.Y; j++)
                                    {
                                        // Values were written plus one so that -1 (empty) became
                                        // 0. Each is decremented back, and anything outside -1 to
                                        // cells-1 becomes -1. On a 3 by 3 grid, a stored 0 gives
                                        // -1 and a stored 9 gives 8, while a stored 10 gives 9,
                                        // which is out of range and becomes -1.
                                        GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j]--;
                                        if (GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] < -1 || GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] >= tileCount.X * tileCount.Y)
                                            GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] = -1;
                                    }
                            }
                            catch
                            {
                                GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles = new int[tileCount.X][];
                                for (int i = 0; i < tileCount.X; i++)
                                    GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i] = new int[tileCount.Y];

                                for (int i = 0; i < tileCount.X; i++)
                                    for (int j = 0; j < tileCount.Y; j++)
                                        GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[i][j] = -1;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Writes a jagged grid as rows, columns, then each value plus one, never below zero; a
        /// null or empty grid writes two zeros. The column count comes from the first row, so every
        /// row must be at least that long. For example, [[-1, 0], [2, 1]] writes 2, 2, 0, 1, 3, 2.
        /// </summary>
        private void WritePlusOne(BinaryWriter writer, int[][] value)
        {
            if (value == null || value.Length == 0)
            {
                writer.Write(0);
                writer.Write(0);
            }
            else
            {
                int rows = value.Length;
                int columns = value[0].Length;

                writer.Write(rows);
                writer.Write(columns);
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < columns; j++)
                        writer.Write(Math.Max(0, value[i][j] + 1));
            }
        }

        /// <summary>
        /// Serializes the turn state that Turn_LoadValuesFromDataString reads: save file version,
        /// local piece indices, shape tile set, and the tiles through WritePlusOne.
        /// turn_puzzlePieceIndex and CurrentPuzzle are used without null checks, so both must be
        /// set before the call.
        /// </summary>
        public string Turn_WriteValuesToDataString()
        {
            string dataString = null;

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(saveFileVersion);

                    int localPiecesIndexCount = GameplayScreen.turn_puzzlePieceIndex.Count;
                    writer.Write(localPiecesIndexCount);
                    for (int i = 0; i < localPiecesIndexCount; i++)
                        writer.Write(GameplayScreen.turn_puzzlePieceIndex[i]);

                    writer.Write(GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet);

                    WritePlusOne(writer, GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles);

                    stream.Flush();
                    stream.Position = 0;
                    // The bytes are decoded as text with Latin-1, one character per byte, so every
                    // byte comes back.
                    using (StreamReader sReader = new StreamReader(stream, System.Text.Encoding.Latin1))
                    {
                        dataString = sReader.ReadToEnd();
                    }
                }
            }

            return dataString;
        }

        #endregion

        /// <summary>
        /// Drops the menu material reference before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            MenuMaterial = null;

            base.Dispose(disposing);
        }

        #region Load pivot category for game menu

        /// <summary>
        /// Must run after ArrangerGame.screenManager exists, because it reads that manager's
        /// Content and Font; it passes a scale of 0.6 along with fixed colors.
        /// </summary>
        public static void LoadPivotCategory()
        {
            //load pivot information
            float scale = 0.6f;
            PivotCategory.PreLoadContent(ArrangerGame.screenManager.Content, ArrangerGame.screenManager.Font, false, false, new Color(191, 211, 133) * 0.8f, new Color(7, 47, 77), new Color(15, 103, 169), scale, 0.8f, new Vector2(15, 10));
            PivotCategory.drawLoadingTextureForPivots = true;
        }

        #endregion

        /// <summary>
        /// Stores the requested size as the screen resolution and returns it unchanged, deriving
        /// zoom, scales and menu layout from it. The menu height is three rows of item size plus
        /// spacing, or two rows on a landscape phone. Scale and MenuScale get the same value,
        /// capped by DPIScale.
        /// </summary>
        public override Point SetResolution(int preferredWidth, int preferredHeight)
        {
            screenResolution = new Point(preferredWidth, preferredHeight);
            Point res = new Point(screenResolution.X, screenResolution.Y);

            texturesFolder = "Textures";
            bool isPortrait = screenResolution.Y > screenResolution.X;

            // Width over 1920, so a screen 1280 wide gives about 0.667.
            GameSettings.ZoomFullHD = (float)screenResolution.X / 1920f; //zoom value that is used by pivot panels and  menuScale
            UseVerticalMenu = false;
                
            //!Calculate menu items dimensions
            Zoom = 1; //Full HD zoom multiplication factor
            // SetDPIScale runs here, before DPIScale is read by the scale caps below.
            SetDPIScale();
            float itemHeight = 0;
            float itemOffset = 0;


            if (IsPhone)
            {
                if (isPortrait)
                    itemHeight = (PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 3 + itemOffset;
                else
                    itemHeight = (PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 2 + itemOffset;
            }
            else
                itemHeight = (PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 3 + itemOffset;

            //!Calculate menu scale and DPIScale taking into account font and menu item padding((640 + 170) * MenuScale <= 800 in full HD)

            if (IsPhone)
            {
                // The aspect ratio is short side over long side in both orientations. A 1080 by
                // 1920 screen gives 0.5625, so extraScale is min(1, 1.0625) = 1; only ratios under
                // 0.5 reduce it.
                float aspectRatio = isPortrait ? (float)Global.screenResolution.X / (float)Global.screenResolution.Y : (float)Global.screenResolution.Y / (float)Global.screenResolution.X;
                float extraScale = Math.Min(1, 0.5f + aspectRatio); //(extra) more space because wider which means that items are more stretched out
                float estimatedNeededHeightMultiplier = isPortrait ? 1.6f : 1.5f;
                // Phones divide the height by 1.6 (portrait) or 1.5 (landscape) times the menu
                // height. For example, a 1920 high portrait screen with a 300 pixel menu height
                // gets 1920 / 480 = 4, unless DPIScale is smaller.
                Global.Scale = Math.Min(DPIScale, (screenResolution.Y / (itemHeight * estimatedNeededHeightMultiplier) * extraScale));
                MenuScale = Math.Min(DPIScale, (screenResolution.Y / (itemHeight * estimatedNeededHeightMultiplier) * extraScale));
            }
            else
            {
                Global.Scale = Math.Min(DPIScale, screenResolution.Y / (itemHeight * 1.5f));
                MenuScale = Math.Min(DPIScale, screenResolution.Y / (itemHeight * 1.5f));
            }

            DrawingManager.SetNativeResolution(screenResolution);


            // Portrait phones always use the vertical menu. Other portrait screens switch only
            // when 620 times MenuScale reaches the width, for example MenuScale 1 on a screen 600
            // wide.
            if (IsPhone && screenResolution.X <= screenResolution.Y)
                UseVerticalMenu = true;
            else if (screenResolution.X <= screenResolution.Y)
            { //!Vertical menu optional
                if (MenuScale * 620 >= screenResolution.X)
                    UseVerticalMenu = true;
            }
            return res;
        }

        #region Load random music if needed
        /// <summary>
        /// Index of the last chosen song, or -1 before any. songLock makes loader threads run one
        /// at a time.
        /// </summary>
        private int currentSongIndex = -1;
        private object songLock = new object();
        /// <summary>
        /// Starts a background thread that loads and plays a random song when music volume is above
        /// zero, nothing is playing, no load is running and content is available. If the game lacks
        /// control of the media player, or checking that throws, CustomMusic is set and the method
        /// returns; Update stops calling it from then on.
        /// </summary>
        private void LoadRandomSong()
        {
            try
            {
                if (!MediaPlayer.GameHasControl)
                {
                    GameSettings.Global.CustomMusic = true;
                    return;
                }
            }
            catch
            {
                GameSettings.Global.CustomMusic = true;
                return;
            }

            //if not playing and user should hear background music
            if (GameSettings.Global.musicVolume > 0 && MediaPlayer.State != MediaState.Playing && !isLoadingMusic && contentManager != null)
            {
                new System.Threading.Thread(() =>
                {
                    lock (songLock)
                    {
                        isLoadingMusic = true;

                        try
                        {
                            int newSongIndex = RandomMath.Random.Next(0, ProjectSettings.Songs.Length);
                            // Up to 15 redraws avoid repeating the previous song; with only one
                            // song, the same song plays again.
                            for (int t = 15; currentSongIndex == newSongIndex && t > 0; t--)
                                newSongIndex = RandomMath.Random.Next(0, ProjectSettings.Songs.Length);

                            currentSongIndex = newSongIndex;
                            music = contentManager.Load<Song>("Audio/Music/" + ProjectSettings.Songs[currentSongIndex]);
                            MediaPlayer.Volume = GameSettings.Global.musicVolume;
                            // Repeat is off, so the player leaves the Playing state when a song
                            // ends, and a later check then starts another.
                            MediaPlayer.IsRepeating = false;
                            MediaPlayer.Play(music);
                        }
                        catch { }

                        // Load or playback errors are swallowed, and the flag is cleared in every
                        // case so later checks can start a new load.
                        isLoadingMusic = false;

                        return;
                    }
                }).Start();
            }
        }
        #endregion

        /// <summary>
        /// Does nothing beyond the base update until IsInitialized is true. After that it
        /// accumulates elapsed seconds and, every 3 seconds unless CustomMusic is set, asks for a
        /// new song.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            //wait for initializing before starting
            if (!IsInitialized)
                return;

            //calculate total elapsed time
            TotalElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            //load random song if needed
            ambienceLoopCheckTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (ambienceLoopCheckTimer < 0 && !GameSettings.Global.CustomMusic)
            {
                try
                {
                    LoadRandomSong();
                }
                catch { }

                ambienceLoopCheckTimer = maxAmbienceLoopCheckTime;
            }
        }

        public override void DisplayMessage(string title, string message)
        {
            base.DisplayMessage(title, message);
            return;
        }

        protected override void LoadSettingsComplete()
        {
            base.LoadSettingsComplete();

            GlobalServices_GetUser();
        }

        /// <summary>
        /// Keeps only the characters present in the screen manager's font and drops the rest. It
        /// returns an empty string for null or empty text, or when no screen manager or font is
        /// loaded.
        /// </summary>
        public override string ToDrawableString(string text)
        {
            string resultString = "";

            if (text != null && text.Length > 0 && ArrangerGame.screenManager != null && ArrangerGame.screenManager.Font != null)
                foreach (char c in text)
                    if (ArrangerGame.screenManager.Font.Characters.Contains(c))
                        resultString += c;

            return resultString;
        }

        #region Events

        /// <summary>
        /// Once the user is fetched, and likewise on sign-in, local top scores not yet online are
        /// sent and earned achievements are checked online.
        /// </summary>
        protected override void GetUserSuccessful(bool _isNewUser)
        {
            base.GetUserSuccessful(_isNewUser);

            SubmitNonOnlineTopScores();
            ScreenManager.AchievementManager.CheckEarnedAchivementsOnline();
        }

        protected override void SignOutSuccessful()
        {
            base.SignOutSuccessful();
            // Achievement state is reset on sign-out.
            ScreenManager.AchievementManager.Reset();
        }

        protected override void SignInSuccessful()
        {
            base.SignInSuccessful();

            SubmitNonOnlineTopScores();
            ScreenManager.AchievementManager.CheckEarnedAchivementsOnline();
        }

        /// <summary>
        /// A newly created user gets cloud uploads of saved puzzles first, then any pending top
        /// scores.
        /// </summary>
        protected override void CreateUserSuccessful()
        {
            base.CreateUserSuccessful();

            SaveInCloudIfNeeded();
            SubmitNonOnlineTopScores();
        }

        protected override void GetChallengesSuccessful()
        {
            base.GetChallengesSuccessful();
        }

        /// <summary>
        /// Sends only the first entry of each puzzle's local list, and only if it is not marked
        /// online; a signed-in user with a name is required. Points are negated first if positive,
        /// matching how scores are kept. GlobalServices_SaveScoreCompletedEvent later marks the
        /// entry online when the points match.
        /// </summary>
        private void SubmitNonOnlineTopScores()
        {
            if (OnlineUser != null && OnlineUser.UserName != null)
                for (int k = 0; k < PuzzleLists.Length; k++)
                    if (PuzzleLists[k] != null)
                        foreach (PuzzleListItem puzzle in PuzzleLists[k].PuzzleItems)
                            if (LocalScores.ContainsKey(puzzle.Name))
                            {
                                List<ScoreboardEntry> scores = LocalScores[puzzle.Name];
                                if (scores.Count > 0)
                                    if (!scores[0].isOnline)
                                    {
                                        if (scores[0].points > 0)
                                            scores[0].points = -scores[0].points;

                                        GlobalServices.SaveScore(puzzle.LeaderboardID, new MexondGamesServices.MexondGamesServiceReference.Score()
                                        {
                                            Data = scores[0].data,
                                            Dated = scores[0].date,
                                            Points = scores[0].points,
                                            UserName = OnlineUser.UserName
                                        });
                                    }
                            }
        }

        #endregion

        /// <summary>
        /// Records a finished puzzle's time as a score in negated milliseconds of TimePlayed; for
        /// example, 450000000 ticks give -45000. The score is added to the local list, sorted with
        /// CompareScores and trimmed to the first ten, and it is sent to the service only when a
        /// user is signed in. Data is empty for square tiles and holds the shape tile set number
        /// otherwise.
        /// </summary>
        public void SubmitScore(PuzzleListItem puzzle)
        {
            string puzzleName = puzzle.Name;
            int points = -(int)TimeSpan.FromTicks(puzzle.SavedPuzzle.TimePlayed).TotalMilliseconds;
            if (points > 0)
                points = -points;

            MexondGamesServices.MexondGamesServiceReference.Score newScore = new MexondGamesServices.MexondGamesServiceReference.Score();

            newScore.UserName = (Global.OnlineUser != null && Global.OnlineUser.UserName != null) ? Global.OnlineUser.UserName : "Local gamer";
            newScore.UserId = Global.OnlineUserID;
            if (puzzle.SavedPuzzle.ShapeTileSet == (int)GameSettings.TileShapesEnum.square)
                newScore.Data = "";
            else
                newScore.Data = puzzle.SavedPuzzle.ShapeTileSet.ToString();
            newScore.Dated = DateTime.Now;
            newScore.Points = points;

            if (GameSettings.Global.LocalScores.ContainsKey(puzzleName))
            {
                GameSettings.Global.LocalScores[puzzleName].Add(new ScoreboardEntry(newScore));
                GameSettings.Global.LocalScores[puzzleName].Sort(GameSettings.CompareScores);
                int maxScores = 10;
                if (GameSettings.Global.LocalScores[puzzleName].Count > maxScores)
                    GameSettings.Global.LocalScores[puzzleName].RemoveRange(maxScores, GameSettings.Global.LocalScores[puzzleName].Count - maxScores);
            }

            if (Global.OnlineUser != null)
            {
                Global.GlobalServices.SaveScore(puzzle.LeaderboardID, newScore);
            }
        }

        /// <summary>
        /// When the service confirms a score, the first local entry for that leaderboard's puzzle
        /// is marked online if its points equal the saved points; other entries are left unchanged.
        /// </summary>
        protected override void GlobalServices_SaveScoreCompletedEvent(object sender, MexondGamesServices.SavedScoreEventArgs e)
        {

            if (e == null || e.savedScore == null)
                return;

            string puzzleName = GetPuzzleName(e.savedScore.LeaderboardId);
            if (puzzleName != null)
                if (LocalScores[puzzleName][0].points == e.savedScore.Points)
                    LocalScores[puzzleName][0].isOnline = true;
        }

        /// <summary>
        /// Linear search over all loaded lists. The first puzzle with the leaderboard id gives its
        /// name, and null is returned if none has it.
        /// </summary>
        public string GetPuzzleName(int leaderboardId)
        {
            for (int k = 0; k < PuzzleLists.Length; k++)
                if (PuzzleLists[k] != null)
                    for (int i = 0; i < PuzzleLists[k].PuzzleItems.Count; i++)
                        if (PuzzleLists[k].PuzzleItems[i].LeaderboardID == leaderboardId)
                            return PuzzleLists[k].PuzzleItems[i].Name;

            return null;
        }

        /// <summary>
        /// Tile shapes for puzzles that have tiles shaped as different polygons
        /// </summary>
        public enum TileShapesEnum { square, pointy, length }
    }
}
