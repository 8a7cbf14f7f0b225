using UnityEngine;
using UnityEngine.Audio;

// Create an instance of this class for each sound you have
[System.Serializable]
public class Sound
{
    /// <summary>
    /// Sounds are looked up by this name, e.g. "slurpSplat" or "ouch".
    /// </summary>
    public string name;

    public AudioClip clip;
    public bool loop;

    public AudioMixerGroup mixerGroup;

    [Range(0f, 1f)] public float volume = .75f;
    /// <summary>
    /// Variance values are ranges around volume and pitch.
    /// </summary>
    [Range(0f, 1f)] public float volumeVariance = .1f;

    [Range(.1f, 3f)] public float pitch = 1;
    [Range(0f, 1f)] public float pitchVariance = .1f;

    [HideInInspector]
    public AudioSource source;
}
