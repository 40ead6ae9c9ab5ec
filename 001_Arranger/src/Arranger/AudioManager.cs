/*
 * Loads the game's seven sound effects into the base class's soundEffects table, keyed by the
 * SoundName value cast to int. A static Initialize builds the instance, stores it in audioManager
 * and registers the SFX and Music banks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using SharedClasses;
namespace Arranger
{
    class AudioManager : AudioManagerBase
    {
        #region Initialization

        /// <summary>
        /// Each SoundName can be added only once; a duplicate key would make Add throw.
        /// </summary>
        protected AudioManager(string settingsFile, ContentManager content)
            : base(settingsFile, content)
        {
            soundEffects.Add((int)SoundName.capture_flag, content.Load<SoundEffect>("Audio/SFX/capture_flag"));
            soundEffects.Add((int)SoundName.krock, content.Load<SoundEffect>("Audio/SFX/krock"));
            soundEffects.Add((int)SoundName.select_no, content.Load<SoundEffect>("Audio/SFX/select_no"));
            soundEffects.Add((int)SoundName.select_yes, content.Load<SoundEffect>("Audio/SFX/select_yes"));
            soundEffects.Add((int)SoundName.menu_cancel, content.Load<SoundEffect>("Audio/SFX/menu_cancel"));
            soundEffects.Add((int)SoundName.menu_change_selection, content.Load<SoundEffect>("Audio/SFX/menu_change_selection"));
            soundEffects.Add((int)SoundName.menu_select, content.Load<SoundEffect>("Audio/SFX/menu_select"));
        }
        
        /// <summary>
        /// Called once from ArrangerGame.Load with the settings file path. The instance is created
        /// before the banks are registered.
        /// </summary>
        public static void Initialize(string settingsFile, ContentManager content)
        {
            audioManager = new AudioManager(settingsFile, content);

            RegisterAudioBank(SoundType.SFX);

            RegisterAudioBank(SoundType.Music);
        }
        #endregion

    }
}
