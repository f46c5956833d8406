using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Used like ButtonList:
/// SoundSwitcherClass.SoundSwitcher.Add("Content/Sounds/Click.wav", "Click"); (at start)
/// SoundSwitcherClass.SoundSwitcher.playSound("Click");
/// </summary>

namespace SoundSwitcherClass
{
    /// <summary>
    /// All sounds live in one static list for the whole app, and lookups go by name.
    /// </summary>
    public static class SoundSwitcher
    {
        //list of sounds
        static List<KeyValuePair<string, SoundEffect>> sounds = new List<KeyValuePair<string, SoundEffect>>();

        /// <summary>
        /// Adds a WAV file that ships beside the game; the content pipeline can't build audio here.
        /// </summary>
        public static void Add(string path2Wav, string soundName)
        {
            using (Stream stream = TitleContainer.OpenStream(path2Wav))
            {
                sounds.Add(new KeyValuePair<string, SoundEffect>(soundName, SoundEffect.FromStream(stream)));
            }
        }

        /// <summary>
        /// Plays every sound of that name; a name never added plays nothing.
        /// </summary>
        public static void playSound(string soundName)
        {
            for (int i = 0; i < sounds.Count; i++)
            {
                if (sounds[i].Key == soundName)
                {
                    sounds[i].Value.Play();
                }
            }
        }
    }
}
