/*
 * Registers this game's achievement entries with the shared base manager and sets the colours of
 * its achievement boxes; an empty Draw override means this manager draws nothing.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SharedClasses;

namespace Arranger
{
    public class AchievementManager : AchievementManagerBase
    {
        /// <summary>
        /// Passes the content manager, the font and a fixed 0.35 value on to the base constructor.
        /// </summary>
        public AchievementManager(ContentManager content, SpriteFont _font)
            : base(content, _font, .35f)
        {
            // Each entry passes empty title and description strings, true, a distinct number and
            // three nulls to the base AddAchievementInfo.
            this.AddAchievementInfo(AchievementType.PostOnMyWall, "", "", true, 33, null, null, null);
            this.AddAchievementInfo(AchievementType.Puzzle1_anim_1_180, "", "", true, 34, null, null, null);
            this.AddAchievementInfo(AchievementType.Puzzle2_anim_2_162, "", "", true, 35, null, null, null);
            this.AddAchievementInfo(AchievementType.Puzzle3_anim_3_150, "", "", true, 36, null, null, null);
            this.AddAchievementInfo(AchievementType.Puzzle10_anim_15_140, "", "", true, 37, null, null, null);
            this.AddAchievementInfo(AchievementType.Puzzle15_anim_21_120, "", "", true, 38, null, null, null);
            
            boxColor = new Color(148, 130, 102);
            boxBorderColor = new Color(69, 52, 32);
        }

        /// <summary>
        /// Left empty and does not call the base, so no base drawing runs for this manager.
        /// </summary>
        public override void Draw()
        {

        }
    }
}
