// Stand-in for Unity's AudioSource and audio mixer (engine): data holders with play state; no sound is made.
// Play position follows unscaled game time × |pitch| (audio ignores Time.timeScale); a source that does not
// loop stops by itself once its clip's length has played (clips of length 0 play until stopped).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public float pitch = 1f;
        public AudioMixerGroup outputAudioMixerGroup;
        float vol = 1f;
        [NoCopy] bool playing, paused;
        [NoCopy] float startedAt, pausedPos, oneShotEnd;

        public float volume { get => vol; set => vol = Mathf.Clamp(value, 0f, 1f); }

        static float Now => Time.unscaledTime;
        float Rate => Mathf.Abs(pitch);
        float Length => clip != null ? clip.length : 0f;
        float Position => paused ? pausedPos : (Now - startedAt) * Rate;
        bool MainPlaying => playing && !paused && (loop || Length <= 0f || Position < Length);

        public bool isPlaying => MainPlaying || Now < oneShotEnd;

        public float time
        {
            get => MainPlaying ? (loop && Length > 0f ? Position % Length : Position) : playing && !paused ? 0f : pausedPos;
            set { if (MainPlaying) startedAt = Now - (Rate > 0f ? value / Rate : 0f); else { playing &= paused; pausedPos = value; } }
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            float from = MainPlaying ? 0f : pausedPos;
            playing = true; paused = false; pausedPos = 0f;
            startedAt = Now - (Rate > 0f ? from / Rate : 0f);
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay() || clip.length <= 0f) return;
            // volumeScale is ignored in this stub, unlike Unity, which scales the one-shot's
            // volume by it.
            oneShotEnd = System.MathF.Max(oneShotEnd, Now + (Rate > 0f ? clip.length / Rate : float.MaxValue));
        }
        public void Stop() { playing = paused = false; pausedPos = oneShotEnd = 0f; }
        public void Pause() { if (MainPlaying) { pausedPos = Position; paused = true; } }
        public void UnPause() { if (paused) { paused = false; startedAt = Now - (Rate > 0f ? pausedPos / Rate : 0f); } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true is returned here, unlike Unity, which returns false when the
        /// mixer exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
