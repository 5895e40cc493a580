/*
 * Plays a generated looping ambience and toggles its mute with M. Start caps the frame rate at 60
 * and builds a 16-second mono clip at 16,000 samples per second. It plays that clip looped,
 * quietly and unpositioned. Eight 2-second chime notes fill exactly 16 seconds, so the melody
 * restarts at the loop point. OnDestroy releases the runtime-created clip.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ChiikawaAdventure
{
    public sealed class ChiikawaWorldLife : MonoBehaviour
    {
        private AudioSource ambience;
        private AudioClip generatedClip;

        private void Start()
        {
            Application.targetFrameRate = 60;
            ambience = gameObject.AddComponent<AudioSource>();
            generatedClip = MakeAmbience();
            ambience.clip = generatedClip;
            ambience.loop = true;
            ambience.volume = 0.11f;
            ambience.spatialBlend = 0f;
            ambience.Play();
        }

        private void Update()
        {
            if (Keyboard.current != null && Keyboard.current.mKey.wasPressedThisFrame && ambience != null)
                ambience.mute = !ambience.mute;
        }

        private static AudioClip MakeAmbience()
        {
            float[] pcm = new float[16000 * 16];
            System.Random random = new System.Random(41);
            float noise = 0f;
            float[] melody = { 523.25f, 659.25f, 783.99f, 987.77f, 880f, 783.99f, 659.25f, 587.33f };
            for (int index = 0; index < pcm.Length; index++)
            {
                float seconds = index / 16000f;
                noise = Mathf.Lerp(noise, (float)random.NextDouble() * 2f - 1f, .025f);
                int note = Mathf.FloorToInt(seconds / 2f) % melody.Length;
                float t = seconds % 2f, envelope = Mathf.Exp(-t * 3.2f) * Mathf.Clamp01(t * 30f);
                float chime = Mathf.Sin(Mathf.PI * 2f * melody[note] * seconds) * envelope * .055f;
                float breeze = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(seconds * 1.7f)), 22f);
                // The phase gives an instantaneous frequency of 2100 + 180·sin(38t), sweeping 1920
                // to 2280, and the 22nd power keeps the gusts short.
                float wind = Mathf.Sin(Mathf.PI * 2f * (2100f * seconds - Mathf.Cos(seconds * 38f) * 180f / 38f)) * breeze * .014f;
                pcm[index] = noise * .16f + chime + wind;
            }
            AudioClip clip = AudioClip.Create("Meadow breeze & soft chimes", pcm.Length, 1, 16000, false);
            clip.SetData(pcm, 0);
            return clip;
        }

        private void OnDestroy()
        {
            if (generatedClip != null) Destroy(generatedClip);
        }
    }
}
