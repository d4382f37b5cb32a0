// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): no sound device; clips hold their sample counts only.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed partial class AudioClip : Object
    {
        int m_Samples, m_Channels = 1, m_Frequency = 44100;
        AudioDataLoadState m_State = AudioDataLoadState.Unloaded;
        AudioClip() { }
        // Placeholder for a clip whose sound file is not in this source: length 0.
        internal static AudioClip CreateBlank(string name) => new AudioClip { name = name };
    }

    // Plays nothing. A started source reports isPlaying until the frame after it started (the clip's length here is 0).
    public partial class AudioSource : Behaviour
    {
        int m_StartFrame = -1;
        bool m_Paused;
        float m_Volume = 1f, m_Pitch = 1f;
        public bool loop { get; set; }
        public bool isPlaying => m_StartFrame >= 0 && !m_Paused && (loop || Time.frameCount <= m_StartFrame + 1);
        public void Play() { if (isActiveAndEnabled) { m_StartFrame = Time.frameCount; m_Paused = false; } }
        public void Play(ulong delay) => Play();
        public void Stop() { m_StartFrame = -1; m_Paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public partial class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
    }
}
