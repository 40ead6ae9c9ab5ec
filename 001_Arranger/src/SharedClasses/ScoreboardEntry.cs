/*
 * Holds one scoreboard row, filled from a service Score object or left empty by the parameterless
 * constructor.
 */
using System;
using MexondGamesServices.MexondGamesServiceReference;

namespace SharedClasses
{
    public class ScoreboardEntry
    {
        public string positionstring;
        public string username;
        public string data;
        public int points;
        public bool isOnline;
        public DateTime date;

        public ScoreboardEntry() { }
        public ScoreboardEntry(Score score)
        {
            // A null score leaves every field at its default.
            if(score != null)
            {
                username = score.UserName;
                // A missing Data value becomes an empty string, so readers of data need no null
                // check.
                if (score.Data == null) data = "";
                else data = score.Data;
                points = score.Points;
                date = score.Dated;
                isOnline = false;
            }
        }
    }
}
