/*
 * Describes one achievement's fixed data: its type key, display name, description, icon texture,
 * online id and whether it is hidden.
 */
#region USING_DIRECTIVES

using Microsoft.Xna.Framework.Graphics;

#endregion

namespace SharedClasses
{
    public class AchievementInfo
    {
        public int AchievementType;
        public Texture2D Texture;
        public int OnlineId;
        public string Name;
        public string Description;
        /// <summary>
        /// The achievement manager leaves hidden entries out of the visible and earned counts and
        /// never announces them.
        /// </summary>
        public bool Hidden;

        public AchievementInfo(int _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            this.AchievementType = _achivementType;
            Name = _name;
            Description = _description;
            OnlineId = _onlineId;
            Texture = _texture;
            Hidden = _hidden;
        }
    }
}
