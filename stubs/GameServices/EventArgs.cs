// Stand-in for the game server's client library (MexondGamesServices), with an in-memory server of
// this process behind it: the completion events' handlers and arguments. A null payload means the
// request failed; error then holds the server's message where the arguments have one.
using System;
using MexondGamesServices.MexondGamesServiceReference;

namespace MexondGamesServices
{
    public delegate void UserDataEventHandler(object sender, UserDataEventArgs e);
    public delegate void FriendsEventHandler(object sender, FriendsEventArgs e);
    public delegate void ForgotPasswordEventHandler(object sender, ForgotPasswordEventArgs e);
    public delegate void SavedScoreEventHandler(object sender, SavedScoreEventArgs e);
    public delegate void LeaderboardScoresEventHandler(object sender, LeaderboardScoresEventArgs e);
    public delegate void AchievementEventHandler(object sender, AchievementEventArgs e);
    public delegate void EarnedAchievementsEventHandler(object sender, EarnedAchievementsEventArgs e);
    public delegate void CloudSavesEventHandler(object sender, CloudSavesEventArgs e);
    public delegate void SavedDataEventHandler(object sender, SavedDataEventArgs e);
    public delegate void TurnInfoEventHandler(object sender, TurnInfoEventArgs e);
    public delegate void TurnGamesEventHandler(object sender, TurnGamesEventArgs e);
    public delegate void TurnDataEventHandler(object sender, TurnDataEventArgs e);

    /// <summary>
    /// userData.Error is set (and UserName null) when the request failed.
    /// </summary>
    public class UserDataEventArgs : EventArgs
    {
        public UserData userData;
    }

    public class FriendsEventArgs : EventArgs
    {
        public UserData[] friends;
        public string error;
    }

    public class ForgotPasswordEventArgs : EventArgs
    {
        public string error;
    }

    public class SavedScoreEventArgs : EventArgs
    {
        public Score savedScore;
    }

    public class LeaderboardScoresEventArgs : EventArgs
    {
        public LeaderboardScores leaderboardScores;
    }

    public class AchievementEventArgs : EventArgs
    {
        public AchievementData achievement;
    }

    public class EarnedAchievementsEventArgs : EventArgs
    {
        public int[] earnedAchievements;
    }

    public class CloudSavesEventArgs : EventArgs
    {
        public SavedData[] savedData;
        public string error;
    }

    public class SavedDataEventArgs : EventArgs
    {
        public SavedData savedData;
        public string error;
    }

    public class TurnInfoEventArgs : EventArgs
    {
        public TurnInfo turnInfo;
    }

    public class TurnGamesEventArgs : EventArgs
    {
        public TurnInfo[] myTurn;
        public TurnInfo[] theirTurn;
        public TurnInfo[] completed;
        public string error;
    }

    public class TurnDataEventArgs : EventArgs
    {
        public TurnData turnData;
        public string error;
    }
}
