using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace SharedClasses
{
    /// <summary>
    /// Plays the game's sound effects and keeps the music and effect volumes applied. The effects
    /// are SoundEffects keyed by their SoundName value; music plays through the MediaPlayer. No
    /// XACT project is used, so the settings file is not read.
    /// </summary>
    public class AudioManagerBase
    {
        #region Fields

        protected static AudioManagerBase audioManager;

        protected Dictionary<int, SoundEffect> soundEffects = new Dictionary<int, SoundEffect>();

        /// <summary>
        /// Only cues of a registered bank are played.
        /// </summary>
        List<SoundType> registeredBanks = new List<SoundType>();

        /// <summary>
        /// Effects still playing, so that a volume change reaches them too.
        /// </summary>
        List<SoundEffectInstance> playingInstances = new List<SoundEffectInstance>();

        #endregion

        #region Initialization

        protected AudioManagerBase(string settingsFile, ContentManager content)
        {
        }

        protected static void RegisterAudioBank(SoundType bank)
        {
            if (audioManager != null && !audioManager.registeredBanks.Contains(bank))
                audioManager.registeredBanks.Add(bank);
        }

        #endregion

        #region Playback

        /// <summary>
        /// Plays the registered effect at the sfx volume; nothing plays while that volume is 0.
        /// </summary>
        public static void PlayCue(SoundType bank, SoundName sound)
        {
            if (audioManager == null || !audioManager.registeredBanks.Contains(bank))
                return;

            float volume = GameSettings.Global.sfxVolume;
            SoundEffect soundEffect;
            if (volume <= 0f || !audioManager.soundEffects.TryGetValue((int)sound, out soundEffect))
                return;

            SoundEffectInstance instance = soundEffect.CreateInstance();
            instance.Volume = volume;
            instance.Play();
            lock (audioManager.playingInstances)
                audioManager.playingInstances.Add(instance);
        }

        /// <summary>
        /// Applies the music and sfx volumes to what is playing now. At music volume 0 the song
        /// stops; music that the user plays is left alone.
        /// </summary>
        public static void setVolumes()
        {
            if (!GameSettings.Global.CustomMusic)
            {
                MediaPlayer.Volume = GameSettings.Global.musicVolume;
                if (GameSettings.Global.musicVolume <= 0f && MediaPlayer.State != MediaState.Stopped)
                    MediaPlayer.Stop();
            }

            if (audioManager == null)
                return;
            lock (audioManager.playingInstances)
            {
                foreach (SoundEffectInstance instance in audioManager.playingInstances)
                {
                    if (GameSettings.Global.sfxVolume <= 0f)
                        instance.Stop();
                    else
                        instance.Volume = GameSettings.Global.sfxVolume;
                }
            }
        }

        /// <summary>
        /// Releases the effects that have finished playing.
        /// </summary>
        public static void Update(float elapsedTime)
        {
            if (audioManager == null)
                return;
            lock (audioManager.playingInstances)
            {
                for (int i = audioManager.playingInstances.Count - 1; i >= 0; i--)
                {
                    SoundEffectInstance instance = audioManager.playingInstances[i];
                    if (instance.State == SoundState.Stopped)
                    {
                        instance.Dispose();
                        audioManager.playingInstances.RemoveAt(i);
                    }
                }
            }
        }

        #endregion
    }
}
