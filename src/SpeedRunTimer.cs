/*
 * Shows an on-screen stopwatch of unscaled time, with hotkeys to start or stop, reset, split and
 * hide it, and keeps a personal best in PlayerPrefs. Awake loads the best, builds any missing UI
 * and styles it. Start then auto-starts and draws the first text, so the text components already
 * exist when UpdateUI first runs. Update polls the hotkeys, then adds the frame's unscaled delta
 * and redraws while running. With dontDestroyOnLoad, a static reference keeps a single instance
 * across scene loads, and later copies destroy themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;



public class SpeedRunTimer : MonoBehaviour
{
    [Header("UI")]
    [Tooltip("Main timer text (top-left). If empty, one will be created for you.")]
    public Text timerText;
    [Tooltip("Optional: a second text for split lines.")]
    public Text splitsText;

    [Header("Behaviour")]
    [Tooltip("Start counting as soon as the scene loads.")]
    public bool autoStart = true;
    [Tooltip("Optional: persist across scene loads.")]
    public bool dontDestroyOnLoad = true;

    [Header("Style")]
    public int fontSize = 28;
    public Color timerColor = Color.white;
    public Color bestColor = new Color(0.5f, 1f, 0.5f);

    [Header("Hotkeys")]
    public KeyCode startStopKey = KeyCode.F1;
    public KeyCode resetKey = KeyCode.F2;
    public KeyCode splitKey = KeyCode.F3;
    public KeyCode toggleKey = KeyCode.F4;

    [Header("Best Time (PlayerPrefs)")]
    public string bestKey = "Speedrun_BestTime";

    // ---- internals ----
    bool running;
    /// <summary>
    /// Seconds counted while running; stopping only pauses it, and ResetTimer is what zeroes it.
    /// </summary>
    double elapsed;
    /// <summary>
    /// Personal best in seconds, or null until one is loaded from PlayerPrefs or a first stop
    /// records one.
    /// </summary>
    double? best;
    /// <summary>
    /// Cumulative elapsed values at each split, in the order they were taken.
    /// </summary>
    List<double> splits = new List<double>();
    bool visible = true;
    /// <summary>
    /// The instance kept across loads; once it is destroyed, Unity's overloaded null check treats
    /// it as absent, so a later timer can take its place.
    /// </summary>
    static SpeedRunTimer kept;

    void Awake()
    {
        // A timer kept from an earlier load of this scene runs on; the scene's new one goes.
        if (dontDestroyOnLoad && kept) { Destroy(gameObject); return; }
        if (dontDestroyOnLoad)
            DontDestroyOnLoad(kept = this);

        BestLoad();
        EnsureUI();
        ApplyStyle();
    }

    void Start()
    {
        if (autoStart) StartTimer();
        UpdateUI();
    }

    void Update()
    {
        // Keys are read before the time step, so a timer started this frame already counts this
        // frame's delta.
        if (Input.GetKeyDown(startStopKey))
        {
            if (running) StopTimer();
            else StartTimer();
        }

        if (Input.GetKeyDown(resetKey))
        {
            ResetTimer();
        }

        if (Input.GetKeyDown(splitKey))
        {
            AddSplit();
        }

        if (Input.GetKeyDown(toggleKey))
        {
            ToggleVisible();
        }

        if (running)
        {
            elapsed += Time.unscaledDeltaTime; // stays accurate even if you pause game
            UpdateUI();
        }
    }

    // ---------- Public API ----------
    public void StartTimer()
    {
        running = true;
    }

    public void StopTimer()
    {
        if (!running) {
            return;
        }
        
        running = false;

        // && binds tighter than ||, so with no stored best any stop records one, even at zero;
        // otherwise the run must be positive and strictly faster, e.g. 58.2 s beats a best of 60.0
        // s while 60.0 s does not.
        if (!best.HasValue || elapsed > 0 && elapsed < best.Value)
        {
            best = elapsed;
            BestSave();
            // The best colour stays on the text until ResetTimer reapplies the normal style.
            FlashBestColor();
        }

        UpdateUI();
    }

    public void ResetTimer()
    {
        running = false;
        elapsed = 0;
        // The best time is kept; only the run and its splits are cleared.
        splits.Clear();
        ApplyStyle();
        UpdateUI();
    }

    public void AddSplit()
    {
        // Splits taken while stopped are ignored.
        if (!running) return;
        splits.Add(elapsed);
        UpdateSplitsUI();
    }

    public void ToggleVisible()
    {
        // Hiding only deactivates the text objects; the timer keeps counting.
        visible = !visible;
        if (timerText) timerText.gameObject.SetActive(visible);
        if (splitsText) splitsText.gameObject.SetActive(visible);
    }

    // ---------- UI ----------
    void EnsureUI()
    {
        // Create a Canvas if none exists
        Canvas canvas = dontDestroyOnLoad ? GetComponentInChildren<Canvas>() : FindObjectOfType<Canvas>();
        // A kept timer uses a Canvas of its own, as a scene's Canvas goes with its scene; otherwise
        // any existing Canvas in the scene is reused. A new overlay scaled to 1920x1080 is made
        // only when none is found, under a kept timer so it is kept too.
        if (!canvas)
        {
            var go = new GameObject("SpeedrunCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            if (dontDestroyOnLoad) go.transform.SetParent(transform, false);
            canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
        }

        // Main timer text
        if (!timerText)
        {
            var go = new GameObject("SpeedrunTimerText", typeof(Text));
            go.transform.SetParent(canvas.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(400, 100);
            timerText = go.GetComponent<Text>();
            timerText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            AnchorTopLeft(timerText.rectTransform, new Vector2(16, -16));

        }

        // Splits text (optional)
        if (!splitsText)
        {
            var go = new GameObject("SpeedrunSplitsText", typeof(Text));
            go.transform.SetParent(canvas.transform, false);
            splitsText = go.GetComponent<Text>();
            splitsText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            AnchorTopLeft(splitsText.rectTransform, new Vector2(16, -16 - 40)); // slight offset below timer
            splitsText.text = "";
        }
    }

    static void AnchorTopLeft(RectTransform rt, Vector2 offset)
    {
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = offset;
    }

    void ApplyStyle()
    {
        if (timerText)
        {
            timerText.fontSize = fontSize;
            timerText.color = timerColor;
            timerText.alignment = TextAnchor.UpperLeft;
        }
        if (splitsText)
        {
            // Splits use a font 8 points smaller than the main text but never below 14: 28 gives
            // 20, and 20 gives 14.
            splitsText.fontSize = Mathf.Max(14, fontSize - 8);
            var c = Color.white;
            c.a = 0.85f;
            splitsText.color = c;
            splitsText.alignment = TextAnchor.UpperLeft;
        }
    }

    void FlashBestColor()
    {
        if (!timerText) return;
        timerText.color = bestColor;
    }

    void UpdateUI()
    {
        string main = FormatTime(elapsed);
        if (best.HasValue)
        {
            // e.g. "01:05.250  (PB: 00:59.800)".
            main += $"  (PB: {FormatTime(best.Value)})";
        }

        if (timerText) timerText.text = main;

        UpdateSplitsUI();
    }

    void UpdateSplitsUI()
    {
        if (splits.Count == 0)
        {
            if (splitsText) splitsText.text = "";
            return;
        }

        var sb = new StringBuilder();
        for (int i = 0; i < splits.Count; i++)
        {
            // splits stored as cumulative time; display per-split delta too
            string line = $"{i + 1,2}. {FormatTime(splits[i])}";
            // With splits 30.0 and 75.5 the lines read " 1. 00:30.000 (+00:30.000)" and " 2.
            // 01:15.500 (+00:45.500)"; the index is right-aligned to two characters.
            double prev = (i > 0) ? splits[i - 1] : 0.0;
            double delta = splits[i] - prev;
            line += $" (+{FormatTime(delta)})";
            sb.AppendLine(line);
        }

        if (splitsText) splitsText.text = sb.ToString();
    }

    static string FormatTime(double seconds)
    {
        // Negative input shows as zero; minutes have no upper limit, so past 99 the field grows
        // beyond two digits.
        if (seconds < 0) seconds = 0;
        int mins = (int)(seconds / 60.0);
        int secs = (int)(seconds % 60.0);
        // Milliseconds are truncated, not rounded: 125.4567 s gives mins 2, secs 5 and ms 456,
        // shown as 02:05.456.
        int ms = (int)((seconds - Math.Floor(seconds)) * 1000.0);
        return $"{mins:00}:{secs:00}.{ms:000}";
    }

    // ---------- Best time persistence ----------
    void BestLoad()
    {
        double val;
        // A missing key or a string that fails to parse leaves best null, so the next stop sets a
        // new one.
        if (PlayerPrefs.HasKey(bestKey) && double.TryParse(PlayerPrefs.GetString(bestKey), out val))
            best = val;
    }

    void BestSave()
    {
        PlayerPrefs.SetString(bestKey, best.Value.ToString("R")); // round-trip
        // Save writes PlayerPrefs to storage at once rather than waiting for the application to
        // quit.
        PlayerPrefs.Save();
    }
}
