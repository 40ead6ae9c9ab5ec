// Stand-in for the game server's client library (MexondGamesServices), with an in-memory server of
// this process behind it: this is that server. It holds what the clients give it and answers from
// that. Requests reach it one at a time through RequestQueue, so it needs no locks of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MexondGamesServices.MexondGamesServiceReference;

namespace MexondGamesServices
{
    /// <summary>
    /// Runs the requests of every client in this process one after another on a thread-pool thread,
    /// in the order they were sent. Each waits out a network round trip first, so it completes after
    /// its call has returned, even where the caller subscribes to the completion just after the call.
    /// </summary>
    internal static class RequestQueue
    {
        static readonly TimeSpan RoundTrip = TimeSpan.FromMilliseconds(50);
        static readonly Queue<KeyValuePair<DateTime, Action>> pending = new Queue<KeyValuePair<DateTime, Action>>();
        static bool running;

        public static void Post(Action request)
        {
            lock (pending)
            {
                pending.Enqueue(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + RoundTrip, request));
                if (running)
                    return;
                running = true;
            }
            ThreadPool.QueueUserWorkItem(Run);
        }

        static void Run(object state)
        {
            while (true)
            {
                KeyValuePair<DateTime, Action> request;
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        running = false;
                        return;
                    }
                    request = pending.Dequeue();
                }
                TimeSpan wait = request.Key - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                request.Value();
            }
        }
    }

    internal static class GameServer
    {
        public const string UnknownUser = "Unknown user name or e-mail.";

        class User
        {
            public int Id;
            public string Name;
            public string Email;
            public string Password;
            public string Key;
            public bool IsAutoCreated;
            public List<int> Friends = new List<int>();
        }

        class StoredScore
        {
            public int LeaderboardId;
            public int UserId;
            public string Data;
            public DateTime Dated;
            public int Points;
        }

        class CloudSave
        {
            public int UserId;
            public int GameId;
            public string Name;
            public string Data;
        }

        class Game
        {
            public int Id;
            public int GameId;
            public string MapName;
            public bool IsRandom;
            public bool IsCompleted;
            public List<int> PlayerIds = new List<int>();
            public List<int> Scores = new List<int>();
            public int NextUp;
            public string Data = "";
            public HashSet<int> News = new HashSet<int>();
            public long Changed;
        }

        static readonly Dictionary<int, User> users = new Dictionary<int, User>();
        static readonly List<StoredScore> scores = new List<StoredScore>();
        static readonly List<CloudSave> cloudSaves = new List<CloudSave>();
        static readonly List<int[]> achievements = new List<int[]>();
        static readonly List<Game> games = new List<Game>();
        static int lastUserId, lastTurnId;
        static long changes;

        #region Users

        static User UserByName(string userName)
        {
            return users.Values.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        static User FindUser(string userNameOrEmail)
        {
            if (string.IsNullOrEmpty(userNameOrEmail))
                return null;
            return UserByName(userNameOrEmail) ?? users.Values.FirstOrDefault(u => string.Equals(u.Email, userNameOrEmail, StringComparison.OrdinalIgnoreCase));
        }

        static User ResolveUser(int userId, string userName)
        {
            User user;
            if (userId > 0 && users.TryGetValue(userId, out user))
                return user;
            return UserByName(userName);
        }

        static User Authenticate(int userId, string userKey, out string error)
        {
            User user;
            error = null;
            if (!users.TryGetValue(userId, out user))
                error = "Unknown user.";
            else if (user.Key != userKey)
                error = "Wrong user key.";
            return error == null ? user : null;
        }

        static User AddUser(string name, string email, string password, bool isAutoCreated)
        {
            User user = new User() { Id = ++lastUserId, Email = email, Password = password, IsAutoCreated = isAutoCreated, Key = Guid.NewGuid().ToString("N") };
            user.Name = name;
            for (int n = 2; user.Name == null || UserByName(user.Name) != null; n++)
                user.Name = "Guest" + user.Id + (n > 2 ? "_" + n : "");
            users.Add(user.Id, user);
            return user;
        }

        static UserData PublicData(User user)
        {
            return new UserData() { UserID = user.Id, UserName = user.Name, IsAutoCreated = user.IsAutoCreated };
        }

        static UserData OwnData(User user)
        {
            UserData userData = PublicData(user);
            userData.UserKey = user.Key;
            return userData;
        }

        static UserData Failed(string error)
        {
            return new UserData() { Error = error };
        }

        public static UserData GetUser(int userId, string userKey)
        {
            User user;
            if (userId > 0 && users.TryGetValue(userId, out user))
                return user.Key == userKey ? OwnData(user) : Failed("Wrong user key.");
            return OwnData(AddUser(null, null, null, true));
        }

        public static UserData SignIn(string userNameOrEmail, string password)
        {
            User user = FindUser(userNameOrEmail);
            if (user == null)
                return Failed(UnknownUser);
            if (user.Password == null || user.Password != password)
                return Failed("Wrong password.");
            return OwnData(user);
        }

        public static UserData SignOut(int userId, string userKey)
        {
            string error;
            User user = Authenticate(userId, userKey, out error);
            return user != null ? PublicData(user) : Failed(error);
        }

        public static UserData CreateUser(string userName, string email, string password)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return Failed("A user name is needed.");
            if (string.IsNullOrEmpty(password))
                return Failed("A password is needed.");
            if (UserByName(userName) != null)
                return Failed("The user name is already taken.");
            if (!string.IsNullOrEmpty(email) && users.Values.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                return Failed("The e-mail address is already in use.");
            return OwnData(AddUser(userName, email, password, false));
        }

        public static string ForgotPassword(string userNameOrEmail)
        {
            User user = FindUser(userNameOrEmail);
            if (user == null)
                return UnknownUser;
            if (string.IsNullOrEmpty(user.Email))
                return "This user has no e-mail address.";
            return null;
        }

        #endregion

        #region Friends

        public static UserData[] GetFriends(int userId, string userKey, out string error)
        {
            User user = Authenticate(userId, userKey, out error);
            return user == null ? null : user.Friends.Select(id => PublicData(users[id])).ToArray();
        }

        public static UserData FindFriend(int userId, string userKey, string userNameOrEmail, bool addAsFriend)
        {
            string error;
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return Failed(error);
            User friend = FindUser(userNameOrEmail);
            if (friend == null)
                return Failed(UnknownUser);
            if (friend == user)
                return Failed("That is you.");
            if (addAsFriend && !user.Friends.Contains(friend.Id))
                user.Friends.Add(friend.Id);
            return PublicData(friend);
        }

        public static void RemoveFriend(int userId, string userKey, string friendId)
        {
            string error;
            int id;
            User user = Authenticate(userId, userKey, out error);
            if (user != null && int.TryParse(friendId, out id))
                user.Friends.Remove(id);
        }

        #endregion

        #region Scores

        public static Score SaveScore(int leaderboardId, Score score)
        {
            User user = score == null ? null : ResolveUser(score.UserId, score.UserName);
            if (user == null)
                return null;
            scores.Add(new StoredScore() { LeaderboardId = leaderboardId, UserId = user.Id, Data = score.Data, Dated = score.Dated, Points = score.Points });
            return new Score() { LeaderboardId = leaderboardId, UserId = user.Id, UserName = user.Name, Data = score.Data, Dated = score.Dated, Points = score.Points };
        }

        static bool InScope(DateTime dated, LeaderboardScope scope)
        {
            DateTime today = DateTime.Today;
            switch (scope)
            {
                case LeaderboardScope.Overall: return true;
                case LeaderboardScope.Weekly: return dated.Date > today.AddDays(-7);
                case LeaderboardScope.Yesterday: return dated.Date == today.AddDays(-1);
                default: return dated.Date == today;
            }
        }

        /// <summary>
        /// Each user's best score in the scope, best first (higher points, then the earlier one).
        /// The social scope keeps only the user and the user's friends.
        /// </summary>
        static List<Score> Ranked(int leaderboardId, LeaderboardScope scope, User socialUser)
        {
            Dictionary<int, StoredScore> best = new Dictionary<int, StoredScore>();
            foreach (StoredScore score in scores)
            {
                if (score.LeaderboardId != leaderboardId || !InScope(score.Dated, scope))
                    continue;
                if (scope == LeaderboardScope.DaySocialWorldWide && (socialUser == null || score.UserId != socialUser.Id && !socialUser.Friends.Contains(score.UserId)))
                    continue;
                StoredScore other;
                if (!best.TryGetValue(score.UserId, out other) || score.Points > other.Points || score.Points == other.Points && score.Dated < other.Dated)
                    best[score.UserId] = score;
            }

            List<Score> ranked = best.Values.OrderByDescending(s => s.Points).ThenBy(s => s.Dated)
                .Select(s => new Score() { LeaderboardId = leaderboardId, UserId = s.UserId, UserName = users[s.UserId].Name, Data = s.Data, Dated = s.Dated, Points = s.Points })
                .ToList();
            for (int i = 0; i < ranked.Count; i++)
                ranked[i].Rank = i + 1;
            return ranked;
        }

        /// <summary>
        /// Null (no result) when the board holds no score in the scope.
        /// </summary>
        public static LeaderboardScores GetLeaderboard(int leaderboardId, LeaderboardScope scope, int start, int count, int signedInUserId)
        {
            User socialUser;
            users.TryGetValue(signedInUserId, out socialUser);
            Score[] board = Ranked(leaderboardId, scope, socialUser).Skip(Math.Max(0, start)).Take(Math.Max(0, count)).ToArray();
            return board.Length == 0 ? null : new LeaderboardScores() { LeaderboardScope = scope, Rivals = false, Scores = board };
        }

        public static LeaderboardScores GetRivals(int leaderboardId, LeaderboardScope scope, string userName, int userId, int count)
        {
            User user = ResolveUser(userId, userName);
            if (user == null)
                return null;
            List<Score> ranked = Ranked(leaderboardId, scope, user);
            int index = ranked.FindIndex(s => s.UserId == user.Id);
            Score[] board = new Score[0];
            if (index >= 0 && count > 0)
                board = ranked.Skip(Math.Max(0, Math.Min(index - count / 2, ranked.Count - count))).Take(count).ToArray();
            return new LeaderboardScores() { LeaderboardScope = scope, Rivals = true, Scores = board };
        }

        #endregion

        #region Achievements

        public static AchievementData AchievementEarned(int achievementId, string userName, int userId, int gameId)
        {
            User user = ResolveUser(userId, userName);
            if (user == null)
                return null;
            if (!achievements.Any(a => a[0] == user.Id && a[1] == gameId && a[2] == achievementId))
                achievements.Add(new int[] { user.Id, gameId, achievementId });
            return new AchievementData() { Id = achievementId };
        }

        public static int[] GetEarnedAchievements(int userId, int gameId)
        {
            if (!users.ContainsKey(userId))
                return null;
            return achievements.Where(a => a[0] == userId && a[1] == gameId).Select(a => a[2]).ToArray();
        }

        #endregion

        #region Cloud saves

        public static SavedData[] GetSaveData(int userId, string userKey, int gameId, out string error)
        {
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return null;
            return cloudSaves.Where(s => s.UserId == user.Id && s.GameId == gameId).Select(s => new SavedData() { SaveName = s.Name, SaveData = s.Data }).ToArray();
        }

        public static SavedData SaveData(int userId, string userKey, string saveName, string saveData, int gameId, out string error)
        {
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return null;
            if (saveName == null)
            {
                error = "A save name is needed.";
                return null;
            }
            CloudSave save = cloudSaves.FirstOrDefault(s => s.UserId == user.Id && s.GameId == gameId && s.Name == saveName);
            if (save == null)
                cloudSaves.Add(save = new CloudSave() { UserId = user.Id, GameId = gameId, Name = saveName });
            save.Data = saveData;
            return new SavedData() { SaveName = save.Name, SaveData = save.Data };
        }

        #endregion

        #region Turn-based games

        /// <summary>
        /// The game as the given player sees it: news and winner are that player's.
        /// </summary>
        static TurnInfo View(Game game, int userId)
        {
            int index = game.PlayerIds.IndexOf(userId);
            return new TurnInfo()
            {
                turnID = game.Id,
                mapName = game.MapName,
                playerIDs = game.PlayerIds.ToArray(),
                playerNames = game.PlayerIds.Select(id => users[id].Name).ToArray(),
                scores = game.Scores.ToArray(),
                nextupUserID = game.NextUp,
                isNews = game.News.Contains(userId),
                isWinner = game.IsCompleted && index >= 0 && game.Scores[index] == game.Scores.Max(),
            };
        }

        static void Changed(Game game, int byUserId)
        {
            game.Changed = ++changes;
            foreach (int id in game.PlayerIds)
                if (id != byUserId)
                    game.News.Add(id);
        }

        static Game FindGame(User user, int turnId, int gameId, out string error)
        {
            Game game = games.FirstOrDefault(g => g.Id == turnId && g.GameId == gameId && g.PlayerIds.Contains(user.Id));
            error = game == null ? "Unknown game." : null;
            return game;
        }

        public static TurnInfo NewGame(int userId, string userKey, string opponentUserId, string opponentName, string mapName, int gameId)
        {
            string error;
            int id;
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return null;
            User opponent = null;
            if (!int.TryParse(opponentUserId, out id) || !users.TryGetValue(id, out opponent))
                opponent = ResolveUser(0, opponentName);
            if (opponent == null || opponent == user)
                return null;

            Game game = new Game() { Id = ++lastTurnId, GameId = gameId, MapName = mapName, NextUp = user.Id };
            game.PlayerIds.Add(user.Id);
            game.PlayerIds.Add(opponent.Id);
            game.Scores.Add(0);
            game.Scores.Add(0);
            games.Add(game);
            Changed(game, user.Id);
            return View(game, user.Id);
        }

        public static TurnInfo JoinRandomGame(int userId, string userKey, string mapName, int gameId)
        {
            string error;
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return null;

            Game game = games.FirstOrDefault(g => g.IsRandom && g.GameId == gameId && g.PlayerIds.Count == 1 && g.PlayerIds[0] != user.Id);
            if (game != null)
            {
                game.PlayerIds.Add(user.Id);
                game.Scores.Add(0);
                game.NextUp = user.Id;
            }
            else
            {
                game = new Game() { Id = ++lastTurnId, GameId = gameId, MapName = mapName, IsRandom = true };
                game.PlayerIds.Add(user.Id);
                game.Scores.Add(0);
                games.Add(game);
            }
            Changed(game, user.Id);
            return View(game, user.Id);
        }

        public static TurnGamesEventArgs GetGames(int userId, string userKey, int gameId)
        {
            string error;
            User user = Authenticate(userId, userKey, out error);
            if (user == null)
                return new TurnGamesEventArgs() { error = error };

            List<Game> mine = games.Where(g => g.GameId == gameId && g.PlayerIds.Contains(user.Id)).OrderByDescending(g => g.Changed).ToList();
            return new TurnGamesEventArgs()
            {
                myTurn = mine.Where(g => !g.IsCompleted && g.NextUp == user.Id).Select(g => View(g, user.Id)).ToArray(),
                theirTurn = mine.Where(g => !g.IsCompleted && g.NextUp != user.Id).Select(g => View(g, user.Id)).ToArray(),
                completed = mine.Where(g => g.IsCompleted).Select(g => View(g, user.Id)).ToArray(),
            };
        }

        public static TurnData GetGame(int userId, string userKey, int turnId, int gameId, out string error)
        {
            User user = Authenticate(userId, userKey, out error);
            Game game = user == null ? null : FindGame(user, turnId, gameId, out error);
            if (game == null)
                return null;
            TurnData turnData = new TurnData() { turnInfo = View(game, user.Id), data = game.Data };
            game.News.Remove(user.Id);
            return turnData;
        }

        public static TurnData Played(int userId, string userKey, int turnId, int points, bool puzzleFinished, int nextUserId, string data, int gameId, out string error)
        {
            User user = Authenticate(userId, userKey, out error);
            Game game = user == null ? null : FindGame(user, turnId, gameId, out error);
            if (game == null)
                return null;
            if (game.IsCompleted)
                error = "The game is over.";
            else if (game.NextUp != user.Id)
                error = "It is not your turn.";
            else if (!puzzleFinished && !game.PlayerIds.Contains(nextUserId))
                error = "The next player is not in this game.";
            if (error != null)
                return null;

            game.Scores[game.PlayerIds.IndexOf(user.Id)] += points;
            game.Data = data;
            game.IsCompleted = puzzleFinished;
            game.NextUp = puzzleFinished ? 0 : nextUserId;
            Changed(game, user.Id);
            return new TurnData() { turnInfo = View(game, user.Id), data = game.Data };
        }

        #endregion
    }
}
