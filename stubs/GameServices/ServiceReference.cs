// Stand-in for the game server's client library (MexondGamesServices), with an in-memory server of
// this process behind it: the data types of its service reference, as the game reads and writes them.
using System;

namespace MexondGamesServices.MexondGamesServiceReference
{
    public enum LeaderboardScope
    {
        Overall,
        Weekly,
        Daily,
        Yesterday,
        DayUserWorldWide,
        DaySocialWorldWide,
    }

    public enum UserServiceEnum
    {
        Trial,
        OtherFriend,
    }

    public class UserData
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string UserKey { get; set; }
        public bool IsAutoCreated { get; set; }
        public string Error { get; set; }
    }

    public class Score
    {
        public string UserName { get; set; }
        public int UserId { get; set; }
        public string Data { get; set; }
        public DateTime Dated { get; set; }
        public int Points { get; set; }
        public int LeaderboardId { get; set; }
        public int Rank { get; set; }
    }

    public class LeaderboardScores
    {
        public LeaderboardScope LeaderboardScope { get; set; }
        public bool Rivals { get; set; }
        public Score[] Scores { get; set; }
    }

    public class SavedData
    {
        public string SaveName { get; set; }
        public string SaveData { get; set; }
    }

    public class AchievementData
    {
        public int Id { get; set; }
    }

    public class TurnInfo
    {
        public int turnID { get; set; }
        public string mapName { get; set; }
        public int[] playerIDs { get; set; }
        public string[] playerNames { get; set; }
        public int[] scores { get; set; }
        public int nextupUserID { get; set; }
        public bool isNews { get; set; }
        public bool isWinner { get; set; }
    }

    public class TurnData
    {
        public TurnInfo turnInfo { get; set; }
        public string data { get; set; }
    }
}
