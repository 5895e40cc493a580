// Stand-in for Unity's audio: plain code so the game builds and runs without the engine.
// Clips keep their samples and sources keep their state; nothing is heard.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        // Writes interleaved samples from offsetSamples on; what runs past the end wraps to the start.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (offsetSamples < 0 || offsetSamples >= samples) throw new ArgumentException("Offset is outside the clip.");
            int start = offsetSamples * channels, count = Math.Min(data.Length, this.data.Length);
            for (int i = 0; i < count; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }

    }

    // Plays in the sense of keeping time: a played clip counts as playing for its length at the
    // source's pitch (for ever when looping), one-shots for theirs, while the source is active and enabled.
    public sealed class AudioSource : Behaviour
    {
        float volumeLevel = 1f, blend;
        bool playing;
        float playStart, oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float volume { get => volumeLevel; set => volumeLevel = Math.Clamp(value, 0f, 1f); }
        public float spatialBlend { get => blend; set => blend = Math.Clamp(value, 0f, 1f); }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                float now = Time.unscaledTime;
                if (now < oneShotEnd) return true;
                if (!playing || !clip) return false;
                return loop || now - playStart < Duration(clip);
            }
        }

        float Duration(AudioClip played) => pitch == 0f ? float.PositiveInfinity : played.length / Math.Abs(pitch);

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (!clip) return;
            playing = true;
            playStart = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShotEnd = Math.Max(oneShotEnd, Time.unscaledTime + Duration(clip));
        }
    }
}
