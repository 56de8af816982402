/*
 * Static services the game calls: texts for the current language looked up by token, a check
 * against the player's active quests, analytics events, and sound and music. SetLanguage swaps the
 * whole text table before the UI is told. Audio creates a GameObject with two AudioSources when
 * none is live, one for one-shot sounds and one looping for music, and keeps one clip per name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// The texts of the current language, from Resources/Strings/&lt;language&gt;.json.
    /// </summary>
    public static class LocalizationManager
    {
        private static Dictionary<string, string> _texts = new Dictionary<string, string>();

        /// <summary>
        /// Loads the language's texts, then the live screens re-apply theirs.
        /// </summary>
        public static void SetLanguage(LocalizedLanguage language)
        {
            // The table is replaced, not merged, so a token found only in the previous language
            // comes back from GetText as the token itself.
            _texts = JsonUtility.FromJson<Dictionary<string, string>>(Resources.Load<TextAsset>("Strings/" + language).text);
            UI.LocalizationChanged(language);
        }

        /// <summary>
        /// A token with no text comes back as it is, so a missing text shows.
        /// </summary>
        public static string GetText(string token)
        {
            string text;
            // The null check keeps TryGetValue from throwing, so a null token returns null.
            if (token != null && _texts.TryGetValue(token, out text))
            {
                return text;
            }
            return token;
        }
    }

    public static class QuestManager
    {
        /// <summary>
        /// Whether one of the player's active quests has this notifier.
        /// </summary>
        public static bool ActiveQuestWithNotifier(QuestNotifier notifier)
        {
            List<int> active = PlayerManager.data.activeQuestDefIds;
            // A quest counts only when its def has the notifier and its id is in the player's
            // active list; an active id with no matching def never matches.
            return Game.def.questDefs.Exists(q => q.notifier == notifier && active.Contains(q.id));
        }
    }

    public static class MetricManager
    {
        public static void Submit(MetricType type, string paramName = null, object paramValue = null)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            // With no name the event is sent with an empty dictionary; a name with a null value is
            // still added.
            if (paramName != null)
            {
                eventData.Add(paramName, paramValue);
            }
            Analytics.CustomEvent(type.ToString(), eventData);
        }
    }

    /// <summary>
    /// Sounds and music through Unity's AudioSource; each sound is a clip named after its type.
    /// </summary>
    public static class Audio
    {
        private static AudioSource _sounds;
        private static AudioSource _music;
        private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

        private static void Prepare()
        {
            // A destroyed source also tests false here, so both sources are rebuilt and the clip
            // cache emptied.
            if (!_sounds)
            {
                GameObject go = new GameObject("Audio");
                _sounds = go.AddComponent<AudioSource>();
                _music = go.AddComponent<AudioSource>();
                _music.loop = true;
                _clips.Clear();
            }
        }

        private static AudioClip GetClip(string name)
        {
            AudioClip clip;
            if (!_clips.TryGetValue(name, out clip))
            {
                // Made once per name and reused: a one-sample mono clip at 44100 Hz that carries
                // the name.
                clip = AudioClip.Create(name, 1, 1, 44100, false);
                _clips.Add(name, clip);
            }
            return clip;
        }

        public static void PlaySound(SoundFXType sound, float pitchOffset = 0f, float p3 = 0f, float p4 = 0f, object p5 = null, object p6 = null, object p7 = null, object p8 = null)
        {
            if (sound == SoundFXType.None)
            {
                return;
            }
            Prepare();
            // Pitch stays on the shared source until the next call, e.g. pitchOffset 0.2 gives
            // 1.2.
            _sounds.pitch = 1f + pitchOffset;
            _sounds.PlayOneShot(GetClip(sound.ToString()));
        }

        public static void PlayMusic(MusicType music)
        {
            // Prepare comes before the NONE check, so Stop always has a source, even before any
            // music has played.
            Prepare();
            if (music == MusicType.NONE)
            {
                _music.Stop();
                return;
            }
            _music.clip = GetClip(music.ToString());
            _music.Play();
        }
    }
}
