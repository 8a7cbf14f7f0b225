using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the scene's Sound entries by name, each through its own AudioSource. The first instance
/// is kept across scenes and later copies destroy themselves. Music ("music-…" sounds) and sound
/// effects are muted separately, and the choice is kept in PlayerPrefs.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public Sound[] sounds = new Sound[0];

    private const string GameMusic = "music-gameplay";
    private const string SoundsMutedKey = "sounds-muted";
    private const string MusicMutedKey = "music-muted";

    private string currentMusic;
    private readonly Dictionary<string, Coroutine> fades = new Dictionary<string, Coroutine>();

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        transform.parent = null;
        DontDestroyOnLoad(gameObject);

        foreach (Sound s in sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.volume = s.volume;
            s.source.pitch = s.pitch;
            s.source.loop = s.loop;
            s.source.outputAudioMixerGroup = s.mixerGroup;
        }
        ApplyMute();
    }

    #region ============> PLAYING

    /// <summary>
    /// Plays the named sound after delay seconds. Its volume and pitch vary around the Sound's
    /// settings, scaled by volume and pitch; with exact they are used as given, without variance.
    /// </summary>
    public void PlaySound(string name, float delay = 0f, float volume = 1f, float pitch = 1f, bool exact = false)
    {
        Sound s = Find(name);
        if (s == null) return;
        if (delay > 0f)
        {
            GameTools.DoAfter(() => PlaySound(name, 0f, volume, pitch, exact), delay);
            return;
        }
        StopFade(name);
        if (exact)
        {
            s.source.volume = volume;
            s.source.pitch = pitch;
        }
        else
        {
            s.source.volume = s.volume * (1f + Random.Range(-s.volumeVariance / 2f, s.volumeVariance / 2f)) * volume;
            s.source.pitch = s.pitch * (1f + Random.Range(-s.pitchVariance / 2f, s.pitchVariance / 2f)) * pitch;
        }
        s.source.Play();
    }

    /// <summary>Starts the named sound (unless playing) and raises it to its volume over seconds.</summary>
    public void FadeIn(string name, float seconds = 1f)
    {
        Sound s = Find(name);
        if (s == null) return;
        if (!s.source.isPlaying)
        {
            s.source.volume = 0f;
            s.source.pitch = s.pitch;
            s.source.Play();
        }
        StartFade(s, s.volume, seconds);
    }

    /// <summary>Lowers the named sound to silence over seconds, then stops it.</summary>
    public void FadeOut(string name, float seconds = 1f)
    {
        Sound s = Find(name);
        if (s == null || !s.source.isPlaying) return;
        StartFade(s, 0f, seconds);
    }

    /// <summary>Switches to the named music track, fading it in over fade seconds; the previous track fades out.</summary>
    public void PlayMusic(string name, float fade = 1f)
    {
        Sound s = Find(name);
        if (s == null) return;
        if (currentMusic != null && currentMusic != name) FadeOut(currentMusic, fade > 0f ? fade : 0.3f);
        currentMusic = name;
        // A track already playing (perhaps fading out) is brought back to full volume.
        if (fade > 0f || s.source.isPlaying)
        {
            FadeIn(name, Mathf.Max(fade, 0.01f));
        }
        else
        {
            PlaySound(name, 0f, s.volume, s.pitch, true);
        }
    }

    public void StartGameMusic() => PlayMusic(GameMusic);

    public bool IsPlaying(string name)
    {
        Sound s = Find(name, false);
        return s != null && s.source != null && s.source.isPlaying;
    }

    public void StopSounds(string name)
    {
        Sound s = Find(name);
        if (s == null) return;
        StopFade(name);
        s.source.Stop();
        s.source.volume = s.volume;
        if (currentMusic == name) currentMusic = null;
    }

    /// <summary>Stops the looping sounds that are playing (ambience, power-up loops), not the music.</summary>
    public void StopOngoingSounds()
    {
        foreach (Sound s in sounds)
        {
            if (s.source != null && s.source.isPlaying && s.source.loop && !IsMusic(s.name)) StopSounds(s.name);
        }
    }

    #endregion

    #region ============> GROUPS

    /// <summary>The jelly ambience of a scene: slopping and bubbling in the game, bubbling at home, quiet elsewhere.</summary>
    public void JellyFlowingSounds(string scene)
    {
        FadeOut("fillingUp", 0.5f);
        if (scene == "Main")
        {
            FadeIn("slopping", 1f);
            FadeIn("bubbling", 1f);
        }
        else if (scene == "Home")
        {
            FadeIn("bubbling", 1f);
        }
        else
        {
            FadeOut("slopping", 0.5f);
            FadeOut("bubbling", 0.5f);
        }
    }

    /// <summary>One of the "jelly…" sounds, at random.</summary>
    public void JellySound() => PlayRandom("jelly");

    /// <summary>One of the slime girl's "girlHi…" greetings, at random.</summary>
    public void GirlSaysHi() => PlayRandom("girlHi");

    /// <summary>The current skin's voice: mini ("-mi") and Jumbi ("-dai") skins have their own.</summary>
    public void ChumbiVoice()
    {
        string skin = SkinManager.Instance != null ? SkinManager.Instance.GetCurrentSkinName().ToLower() : "";
        PlaySound(skin.Contains("-mi") ? "miniChumbiVoice" : skin.Contains("-dai") ? "JumbiVoice" : "chumbiVoice");
    }

    public void NorlerexVoice()
    {
        string skin = SkinManager.Instance != null ? SkinManager.Instance.GetCurrentSkinName().ToLower() : "";
        PlaySound(skin.Contains("-mi") ? "miniNorlerexVoice" : "norlerexVoice");
    }

    /// <summary>count star chimes ("star1" to "star3", as collecting plays), one every 0.08 s (at most 12).</summary>
    public void LuckyStars(float count)
    {
        for (int i = 0; i < Mathf.Min(count, 12f); i++)
        {
            PlaySound("star" + (i % 3 + 1), i * 0.08f);
        }
    }

    private void PlayRandom(string prefix)
    {
        List<string> names = new List<string>();
        foreach (Sound s in sounds)
        {
            if (s.name.StartsWith(prefix)) names.Add(s.name);
        }
        if (names.Count == 0)
        {
            Debug.LogWarning("Sound: no " + prefix + "… sound found!");
            return;
        }
        PlaySound(names[Random.Range(0, names.Count)]);
    }

    #endregion

    #region ============> MUTE

    public void Mute()
    {
        SetMuted(SoundsMutedKey, true);
        SetMuted(MusicMutedKey, true);
    }

    public void UnMute()
    {
        SetMuted(SoundsMutedKey, false);
        SetMuted(MusicMutedKey, false);
    }

    /// <summary>True when both sound effects and music are muted.</summary>
    public bool IsMuted() => IsSoundMuted() && IsMusicMuted();

    public void MuteSounds() { SetMuted(SoundsMutedKey, true); }
    public void UnMuteSounds() { SetMuted(SoundsMutedKey, false); }
    public bool IsSoundMuted() { return PlayerPrefs.GetString(SoundsMutedKey) == "true"; }

    public void MuteMusic() { SetMuted(MusicMutedKey, true); }
    public void UnMuteMusic() { SetMuted(MusicMutedKey, false); }
    public bool IsMusicMuted() { return PlayerPrefs.GetString(MusicMutedKey) == "true"; }

    private void SetMuted(string key, bool muted)
    {
        PlayerPrefs.SetString(key, muted ? "true" : "false");
        PlayerPrefs.Save();
        ApplyMute();
    }

    // Muted sources keep playing silently, so looping sounds and music carry on when unmuted.
    private void ApplyMute()
    {
        foreach (Sound s in sounds)
        {
            if (s.source != null) s.source.mute = IsMusic(s.name) ? IsMusicMuted() : IsSoundMuted();
        }
    }

    #endregion

    private static bool IsMusic(string name) => name.StartsWith("music-");

    private Sound Find(string name, bool warn = true)
    {
        foreach (Sound s in sounds)
        {
            if (s.name == name && s.source != null) return s;
        }
        if (warn) Debug.LogWarning("Sound: " + name + " not found!");
        return null;
    }

    private void StartFade(Sound s, float target, float seconds)
    {
        StopFade(s.name);
        fades[s.name] = StartCoroutine(Fade(s, target, seconds));
    }

    private void StopFade(string name)
    {
        Coroutine running;
        if (fades.TryGetValue(name, out running))
        {
            StopCoroutine(running);
            fades.Remove(name);
        }
    }

    // Real time, so sounds fade while the game is paused.
    private IEnumerator Fade(Sound s, float target, float seconds)
    {
        float start = s.source.volume;
        for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime / Mathf.Max(seconds, 0.0001f))
        {
            s.source.volume = Mathf.Lerp(start, target, t);
            yield return null;
        }
        s.source.volume = target;
        fades.Remove(s.name);
        if (target == 0f)
        {
            s.source.Stop();
            s.source.volume = s.volume;
        }
    }
}
