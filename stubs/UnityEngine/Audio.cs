// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener as plain data; nothing is heard.
namespace UnityEngine
{
    /// <summary>A sound asset: a plain object (no samples).</summary>
    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    /// <summary>A sound player: its settings and whether Play or Stop was called last.</summary>
    public class AudioSource : Behaviour
    {
        internal bool IsPlaying;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public void Play() => IsPlaying = clip != null;
        public void Stop() => IsPlaying = false;

        /// <summary>Plays nothing audible.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        /// <summary>Whether the audio system is paused (kept as state).</summary>
        public static bool pause { get; set; }
    }
}
