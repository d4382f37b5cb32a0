// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): no sound device; clips hold their sample counts only.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public sealed partial class AudioClip : Object
    {
        int m_Samples, m_Channels = 1, m_Frequency = 44100;
        AudioDataLoadState m_State = AudioDataLoadState.Unloaded;
        AudioClip() { }
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            return new AudioClip { name = name, m_Samples = Math.Max(0, lengthSamples), m_Channels = channels, m_Frequency = frequency, m_State = AudioDataLoadState.Loaded };
        }
        // Placeholder for a clip whose sound file is not in this source: length 0.
        internal static AudioClip CreateBlank(string name) => new AudioClip { name = name };
    }

    // Plays nothing. A started source reports isPlaying until the frame after it started (the clip's length here is 0).
    public partial class AudioSource : Behaviour
    {
        int m_StartFrame = -1;
        bool m_Paused;
        float m_Volume = 1f, m_Pitch = 1f;
        public AudioClip clip { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public int priority { get; set; } = 128;
        public float time { get => 0f; set { } }
        public bool isPlaying => m_StartFrame >= 0 && !m_Paused && (loop || Time.frameCount <= m_StartFrame + 1);
        public void Play() { if (isActiveAndEnabled) { m_StartFrame = Time.frameCount; m_Paused = false; } }
        public void Play(ulong delay) => Play();
        public void Stop() { m_StartFrame = -1; m_Paused = false; }
        public void Pause() { if (m_StartFrame >= 0) m_Paused = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public partial class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get => s_Volume; set => s_Volume = Mathf.Clamp01(value); }
        public static bool pause { get; set; }
    }
}
