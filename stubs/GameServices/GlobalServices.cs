// Stand-in for the game server's client library (MexondGamesServices), with an in-memory server of
// this process behind it: the client. Each call returns at once; the server's answer arrives later,
// on a thread-pool thread, through the call's completion event, as a web call's would.
using MexondGamesServices.MexondGamesServiceReference;

namespace MexondGamesServices
{
    public class GlobalServices
    {
        /// <summary>
        /// The user signed in through this client (0 for none); the social leaderboard is theirs.
        /// </summary>
        int signedInUserId;

        public event UserDataEventHandler GetUserCompletedEvent;
        public event UserDataEventHandler SignInCompletedEvent;
        public event UserDataEventHandler SignOutCompletedEvent;
        public event UserDataEventHandler CreateUserCompletedEvent;
        public event ForgotPasswordEventHandler ForgotPasswordCompletedEvent;
        public event FriendsEventHandler GetFriendsCompletedEvent;
        public event UserDataEventHandler FindFriendCompletedEvent;
        public event SavedScoreEventHandler SaveScoreCompletedEvent;
        public event LeaderboardScoresEventHandler GetLeaderboardCompletedEvent;
        public event AchievementEventHandler AchievementEarnedCompletedEvent;
        public event EarnedAchievementsEventHandler GetEarnedAchievementsCompletedEvent;
        public event CloudSavesEventHandler GetSaveDataCompletedEvent;
        public event SavedDataEventHandler SaveDataCompletedEvent;
        public event TurnInfoEventHandler Turn_NewGameCompletedEvent;
        public event TurnInfoEventHandler Turn_JoinRandomGameCompletedEvent;
        public event TurnGamesEventHandler Turn_GetGamesCompletedEvent;
        public event TurnDataEventHandler Turn_GetGameCompletedEvent;
        public event TurnDataEventHandler Turn_PlayedCompletedEvent;

        UserDataEventArgs SignedIn(UserData userData)
        {
            if (userData.Error == null)
                signedInUserId = userData.UserID;
            return new UserDataEventArgs() { userData = userData };
        }

        #region Users

        public void GetUser(int userId, string userKey, int gameId)
        {
            RequestQueue.Post(delegate
            {
                UserDataEventArgs e = SignedIn(GameServer.GetUser(userId, userKey));
                GetUserCompletedEvent?.Invoke(this, e);
            });
        }

        public void SignIn(string userNameOrEmail, string password, int gameId)
        {
            RequestQueue.Post(delegate
            {
                UserDataEventArgs e = SignedIn(GameServer.SignIn(userNameOrEmail, password));
                SignInCompletedEvent?.Invoke(this, e);
            });
        }

        public void SignOut(int userId, string userKey, int gameId)
        {
            RequestQueue.Post(delegate
            {
                UserDataEventArgs e = new UserDataEventArgs() { userData = GameServer.SignOut(userId, userKey) };
                if (e.userData.Error == null && signedInUserId == userId)
                    signedInUserId = 0;
                SignOutCompletedEvent?.Invoke(this, e);
            });
        }

        public void CreateUser(string userName, string email, string password, int gameId)
        {
            RequestQueue.Post(delegate
            {
                UserDataEventArgs e = SignedIn(GameServer.CreateUser(userName, email, password));
                CreateUserCompletedEvent?.Invoke(this, e);
            });
        }

        public void ForgotPassword(string userNameOrEmail, int gameId)
        {
            RequestQueue.Post(delegate
            {
                ForgotPasswordEventArgs e = new ForgotPasswordEventArgs() { error = GameServer.ForgotPassword(userNameOrEmail) };
                ForgotPasswordCompletedEvent?.Invoke(this, e);
            });
        }

        #endregion

        #region Friends

        public void GetFriends(int userId, string userKey, int gameId)
        {
            RequestQueue.Post(delegate
            {
                FriendsEventArgs e = new FriendsEventArgs();
                e.friends = GameServer.GetFriends(userId, userKey, out e.error);
                GetFriendsCompletedEvent?.Invoke(this, e);
            });
        }

        public void FindFriend(int userId, string userKey, string userNameOrEmail, bool addAsFriend, int gameId)
        {
            RequestQueue.Post(delegate
            {
                UserDataEventArgs e = new UserDataEventArgs() { userData = GameServer.FindFriend(userId, userKey, userNameOrEmail, addAsFriend) };
                FindFriendCompletedEvent?.Invoke(this, e);
            });
        }

        public void RemoveFriend(int userId, string userKey, string friendId, UserServiceEnum service, int gameId)
        {
            RequestQueue.Post(delegate
            {
                GameServer.RemoveFriend(userId, userKey, friendId);
            });
        }

        #endregion

        #region Scores and leaderboards

        public void SaveScore(int leaderboardId, Score score)
        {
            RequestQueue.Post(delegate
            {
                SavedScoreEventArgs e = new SavedScoreEventArgs() { savedScore = GameServer.SaveScore(leaderboardId, score) };
                SaveScoreCompletedEvent?.Invoke(this, e);
            });
        }

        /// <summary>
        /// The board from the given (0-based) position on.
        /// </summary>
        public void GetLeaderboard(int leaderboardId, LeaderboardScope scope, int start, int count)
        {
            RequestQueue.Post(delegate
            {
                LeaderboardScoresEventArgs e = new LeaderboardScoresEventArgs() { leaderboardScores = GameServer.GetLeaderboard(leaderboardId, scope, start, count, signedInUserId) };
                GetLeaderboardCompletedEvent?.Invoke(this, e);
            });
        }

        /// <summary>
        /// The user's rivals: count entries of the board around the user's own.
        /// </summary>
        public void GetLeaderboard(int leaderboardId, LeaderboardScope scope, string userName, int userId, int count)
        {
            RequestQueue.Post(delegate
            {
                LeaderboardScoresEventArgs e = new LeaderboardScoresEventArgs() { leaderboardScores = GameServer.GetRivals(leaderboardId, scope, userName, userId, count) };
                GetLeaderboardCompletedEvent?.Invoke(this, e);
            });
        }

        #endregion

        #region Achievements

        public void AchievementEarned(int achievementId, string userName, int userId, int gameId)
        {
            RequestQueue.Post(delegate
            {
                AchievementEventArgs e = new AchievementEventArgs() { achievement = GameServer.AchievementEarned(achievementId, userName, userId, gameId) };
                AchievementEarnedCompletedEvent?.Invoke(this, e);
            });
        }

        public void GetEarnedAchievements(int userId, int gameId)
        {
            RequestQueue.Post(delegate
            {
                EarnedAchievementsEventArgs e = new EarnedAchievementsEventArgs() { earnedAchievements = GameServer.GetEarnedAchievements(userId, gameId) };
                GetEarnedAchievementsCompletedEvent?.Invoke(this, e);
            });
        }

        #endregion

        #region Cloud saves

        public void GetSaveData(int userId, string userKey, int gameId)
        {
            RequestQueue.Post(delegate
            {
                CloudSavesEventArgs e = new CloudSavesEventArgs();
                e.savedData = GameServer.GetSaveData(userId, userKey, gameId, out e.error);
                GetSaveDataCompletedEvent?.Invoke(this, e);
            });
        }

        public void SaveData(int userId, string userKey, string saveName, string saveData, int gameId)
        {
            RequestQueue.Post(delegate
            {
                SavedDataEventArgs e = new SavedDataEventArgs();
                e.savedData = GameServer.SaveData(userId, userKey, saveName, saveData, gameId, out e.error);
                SaveDataCompletedEvent?.Invoke(this, e);
            });
        }

        #endregion

        #region Turn-based games

        public void Turn_NewGame(int userId, string userKey, string opponentUserId, string opponentName, UserServiceEnum service, string mapName, int gameId)
        {
            RequestQueue.Post(delegate
            {
                TurnInfoEventArgs e = new TurnInfoEventArgs() { turnInfo = GameServer.NewGame(userId, userKey, opponentUserId, opponentName, mapName, gameId) };
                Turn_NewGameCompletedEvent?.Invoke(this, e);
            });
        }

        public void Turn_JoinRandomGame(int userId, string userKey, string mapName, int gameId)
        {
            RequestQueue.Post(delegate
            {
                TurnInfoEventArgs e = new TurnInfoEventArgs() { turnInfo = GameServer.JoinRandomGame(userId, userKey, mapName, gameId) };
                Turn_JoinRandomGameCompletedEvent?.Invoke(this, e);
            });
        }

        public void Turn_GetGames(int userId, string userKey, int gameId)
        {
            RequestQueue.Post(delegate
            {
                TurnGamesEventArgs e = GameServer.GetGames(userId, userKey, gameId);
                Turn_GetGamesCompletedEvent?.Invoke(this, e);
            });
        }

        public void Turn_GetGame(int userId, string userKey, int turnId, int gameId)
        {
            RequestQueue.Post(delegate
            {
                TurnDataEventArgs e = new TurnDataEventArgs();
                e.turnData = GameServer.GetGame(userId, userKey, turnId, gameId, out e.error);
                Turn_GetGameCompletedEvent?.Invoke(this, e);
            });
        }

        public void Turn_Played(int userId, string userKey, int turnId, int points, bool puzzleFinished, int nextUserId, string data, int gameId)
        {
            RequestQueue.Post(delegate
            {
                TurnDataEventArgs e = new TurnDataEventArgs();
                e.turnData = GameServer.Played(userId, userKey, turnId, points, puzzleFinished, nextUserId, data, gameId, out e.error);
                Turn_PlayedCompletedEvent?.Invoke(this, e);
            });
        }

        #endregion
    }
}
