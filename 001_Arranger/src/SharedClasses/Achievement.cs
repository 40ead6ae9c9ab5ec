/*
 * Holds one achievement's runtime state: its type key, whether it is earned, and whether that
 * earning has been posted online.
 */
#region USING_DIRECTIVES

using Microsoft.Xna.Framework.Graphics;

#endregion

namespace SharedClasses
{
    public class Achievement
    {
        public bool Earned;
        public bool IsOnline;

        public int AchievementType;

        public Achievement(int _achivementType, bool _earned, bool _isOnline)
        {
            this.AchievementType = _achivementType;

            Earned = _earned;
            IsOnline = _isOnline;
        }
    }
}
