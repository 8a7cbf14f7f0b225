using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The game's shared helpers: named child look-ups, delayed calls, once-keys, fades, moves and
/// tweens, screen maths and small utilities. Delayed calls and tweens run on one hidden runner kept
/// across scenes, in real (unscaled) time unless the caller passes scaledTime, so they keep playing
/// while the game is paused or frozen at game over.
/// </summary>
public static class GameTools
{
    // Seconds a power-up lasts when used from the item buttons (pickups pass their own time).
    public const int MagnetItemUseTime = 10;
    public const int ShieldItemUseTime = 10;
    public const int SuperItemUseTime = 7;

    private const string ChestsOpenedKey = "chests-opened";
    private const string LastChestOpenKey = "last-chest-open";

    private static readonly HashSet<string> doneOnce = new HashSet<string>();
    private static readonly Dictionary<string, float> lastSpawns = new Dictionary<string, float>();

    // The running fade of each object, so a new fade replaces it and a repeated one is not restarted.
    private class FadeState
    {
        public Coroutine Routine;
        public float Target;
        public int Frame;
        public bool Alive => Frame >= Time.frameCount - 1;
    }
    private static readonly Dictionary<GameObject, FadeState> fades = new Dictionary<GameObject, FadeState>();
    // Where an object rests (local position) while FadeInUp/FadeOutDown move it.
    private static readonly Dictionary<GameObject, Vector3> homes = new Dictionary<GameObject, Vector3>();

    private class Runner : MonoBehaviour { }
    private static Runner runner;

    private static Runner Mono
    {
        get
        {
            if (runner == null)
            {
                fades.Clear();
                homes.Clear();
                faded.Clear();
                GameObject go = new GameObject("GameTools");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            return runner;
        }
    }

    #region ============> LOOK-UPS, KEYS AND DELAYS

    /// <summary>The component T on the first object named name under parent (depth first, parent included), or null.</summary>
    public static T GetComponentByName<T>(GameObject parent, string name, bool includeInactive = true) where T : Component
    {
        if (parent == null) return null;
        foreach (T component in parent.GetComponentsInChildren<T>(includeInactive))
        {
            if (component.gameObject.name == name) return component;
        }
        return null;
    }

    /// <summary>True the first time for a key, then false until RemoveFromDoOnce or ResetGameTools.</summary>
    public static bool DoOnce(string key) => doneOnce.Add(key);

    public static void RemoveFromDoOnce(string key) => doneOnce.Remove(key);

    /// <summary>Clears the once-keys and the spawn timers; each scene controller calls it on start.</summary>
    public static void ResetGameTools()
    {
        doneOnce.Clear();
        lastSpawns.Clear();
    }

    /// <summary>
    /// True when current (a height or a time) has moved interval past the value of the last true
    /// for this key. The first call for a key only starts the count.
    /// </summary>
    public static bool FrequencyBasedSpawn(string key, float interval, float current)
    {
        float last;
        if (!lastSpawns.TryGetValue(key, out last))
        {
            lastSpawns[key] = current;
            return false;
        }
        if (current - last < interval) return false;
        lastSpawns[key] = current;
        return true;
    }

    public static Coroutine DoAfter(Action action, float seconds, bool scaledTime = false)
        => Mono.StartCoroutine(After(action, seconds, scaledTime));

    /// <summary>Async actions are awaited, so their exceptions reach the player loop's log.</summary>
    public static Coroutine DoAfter(Func<Task> action, float seconds, bool scaledTime = false)
        => DoAfter(() => RunAsync(action), seconds, scaledTime);

    private static IEnumerator After(Action action, float seconds, bool scaledTime)
    {
        yield return Wait(seconds, scaledTime);
        action();
    }

    private static async void RunAsync(Func<Task> action) => await action();

    public static WaitForSecondsRealtime WaitForSecondsUnscaled(float seconds) => new WaitForSecondsRealtime(seconds);

    private static object Wait(float seconds, bool scaledTime)
        => scaledTime ? (object)new WaitForSeconds(seconds) : new WaitForSecondsRealtime(seconds);

    /// <summary>Disables the button (showing its "Loading" child when asked) and loads the scene.</summary>
    public static IEnumerator LoadAsyncScene(string sceneName, Button button, bool showLoading = false)
    {
        if (button != null)
        {
            button.interactable = false;
            Image loading = showLoading ? GetComponentByName<Image>(button.gameObject, "Loading") : null;
            if (loading != null) loading.gameObject.SetActive(true);
        }
        yield return SceneManager.LoadSceneAsync(sceneName);
    }

    #endregion

    #region ============> FADES

    /// <summary>
    /// Activates obj and fades its SpriteRenderers, Images and Texts (children too unless selfOnly)
    /// in to the alpha the game gave them. A hidden object starts from transparent, a visible one from its current alpha.
    /// </summary>
    public static Coroutine FadeIn(GameObject obj, float seconds, bool selfOnly = false, bool scaledTime = false)
        => FadeInFrom(obj, seconds, selfOnly, scaledTime, false, 0f);

    /// <summary>Fades obj to transparent, then deactivates it unless keepActive. Repeated calls do not restart it.</summary>
    public static Coroutine FadeOut(GameObject obj, float seconds, bool selfOnly = false, bool keepActive = false)
    {
        if (obj == null || !obj.activeSelf) return null;
        return StartFade(obj, 0f, seconds, selfOnly, false, 0f, 0f, () =>
        {
            if (!keepActive) obj.SetActive(false);
        });
    }

    /// <summary>Fades obj in while it rises distance world units into its place.</summary>
    public static Coroutine FadeInUp(GameObject obj, float seconds, float distance, bool fromTransparent = false)
        => FadeInFrom(obj, seconds, false, false, fromTransparent, distance);

    /// <summary>Fades obj out while it sinks distance world units, then hides (or destroys) it and puts it back in place.</summary>
    public static Coroutine FadeOutDown(GameObject obj, float seconds, float distance, bool destroy = false)
    {
        if (obj == null || !obj.activeSelf) return null;
        Vector3 home = Home(obj);
        return StartFade(obj, 0f, seconds, false, false, CurrentDrop(obj, home), distance, () =>
        {
            obj.transform.localPosition = home;
            if (destroy) UnityEngine.Object.Destroy(obj);
            else obj.SetActive(false);
        });
    }

    /// <summary>Sets the alpha of obj's graphics (children too unless selfOnly; a share of their own) at once, ending any fade on it.</summary>
    public static void SetAlpha(GameObject obj, float alpha, bool selfOnly = false)
    {
        if (obj == null) return;
        FadeState running;
        if (fades.TryGetValue(obj, out running))
        {
            if (runner != null) runner.StopCoroutine(running.Routine);
            fades.Remove(obj);
        }
        foreach (Component graphic in Graphics(obj, selfOnly)) SetAlphaOf(graphic, alpha);
    }

    /// <summary>Fades obj out and in again every seconds, as long as it is shown.</summary>
    public static IEnumerator BlinkOnOff(GameObject obj, float seconds)
    {
        List<Component> graphics = Graphics(obj, false);
        bool visible = true;
        while (obj != null && obj.activeInHierarchy)
        {
            float from = visible ? 1f : 0f;
            yield return Tween(obj, seconds, false, k =>
            {
                foreach (Component graphic in graphics) SetAlphaOf(graphic, Mathf.Lerp(from, 1f - from, k));
            });
            visible = !visible;
        }
    }

    /// <summary>
    /// Sweeps the "_ShineLocation" of obj's material across it (as the player's own shine does),
    /// after delay seconds and then again every 1 + pause seconds while obj is shown.
    /// </summary>
    public static IEnumerator Shine(GameObject obj, int delay, int pause)
    {
        SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
        Image image = obj.GetComponent<Image>();
        Material material = sprite != null ? sprite.material : image != null ? image.material : null;
        if (material == null) yield break;
        if (delay > 0) yield return WaitForSecondsUnscaled(delay);
        while (obj != null && obj.activeInHierarchy)
        {
            for (float t = -0.5f; t < 1f; t += Time.unscaledDeltaTime / 0.4f)
            {
                material.SetFloat("_ShineLocation", t);
                yield return null;
            }
            material.SetFloat("_ShineLocation", -0.5f);
            yield return WaitForSecondsUnscaled(1f + pause);
        }
    }

    private static Coroutine FadeInFrom(GameObject obj, float seconds, bool selfOnly, bool scaledTime, bool fromTransparent, float distance)
    {
        if (obj == null) return null;
        bool hidden = !obj.activeSelf;
        obj.SetActive(true);
        if (hidden || fromTransparent) SetAlpha(obj, 0f, selfOnly);
        float drop = 0f;
        if (distance != 0f)
        {
            Vector3 home = Home(obj);
            drop = hidden || fromTransparent ? distance : CurrentDrop(obj, home);
        }
        return StartFade(obj, 1f, seconds, selfOnly, scaledTime, drop, 0f, null);
    }

    private static Vector3 Home(GameObject obj)
    {
        Vector3 home;
        if (!homes.TryGetValue(obj, out home)) homes[obj] = home = obj.transform.localPosition;
        return home;
    }

    // How far (world units) obj is below its home now.
    private static float CurrentDrop(GameObject obj, Vector3 home)
    {
        Vector3 now = obj.transform.position;
        obj.transform.localPosition = home;
        float drop = obj.transform.position.y - now.y;
        obj.transform.position = now;
        return drop;
    }

    private static Coroutine StartFade(GameObject obj, float target, float seconds, bool selfOnly, bool scaledTime, float dropFrom, float dropTo, Action end)
    {
        FadeState running;
        if (fades.TryGetValue(obj, out running) && running.Alive && runner != null)
        {
            if (running.Target == target && dropFrom == 0f && dropTo == 0f) return running.Routine;
            runner.StopCoroutine(running.Routine);
        }
        if (fades.Count > 100) Forget();
        FadeState state = new FadeState { Target = target, Frame = Time.frameCount };
        fades[obj] = state;
        List<Component> graphics = Graphics(obj, selfOnly);
        float[] start = new float[graphics.Count];
        for (int i = 0; i < start.Length; i++) start[i] = AlphaOf(graphics[i]);
        bool moves = dropFrom != 0f || dropTo != 0f;
        Vector3 home = moves ? Home(obj) : Vector3.zero;

        state.Routine = Mono.StartCoroutine(Tween(obj, seconds, scaledTime, k =>
        {
            state.Frame = Time.frameCount;
            for (int i = 0; i < start.Length; i++) SetAlphaOf(graphics[i], Mathf.Lerp(start[i], target, k));
            if (moves)
            {
                obj.transform.localPosition = home;
                obj.transform.position -= new Vector3(0f, Mathf.Lerp(dropFrom, dropTo, EaseOutQuad(k)), 0f);
            }
            if (k < 1f) return;
            FadeState current;
            if (fades.TryGetValue(obj, out current) && current == state) fades.Remove(obj);
            if (moves) homes.Remove(obj);
            if (end != null) end();
        }));
        return state.Routine;
    }

    // Drops the entries of destroyed objects and of fades stopped from outside.
    private static void Forget()
    {
        foreach (GameObject obj in new List<GameObject>(fades.Keys))
        {
            if (obj == null || !fades[obj].Alive) fades.Remove(obj);
        }
        foreach (GameObject obj in new List<GameObject>(homes.Keys))
        {
            if (obj == null || !fades.ContainsKey(obj)) homes.Remove(obj);
        }
        foreach (Component graphic in new List<Component>(faded.Keys))
        {
            if (graphic == null) faded.Remove(graphic);
        }
    }

    private static List<Component> Graphics(GameObject obj, bool selfOnly)
    {
        List<Component> graphics = new List<Component>();
        graphics.AddRange(selfOnly ? obj.GetComponents<SpriteRenderer>() : obj.GetComponentsInChildren<SpriteRenderer>(true));
        graphics.AddRange(selfOnly ? obj.GetComponents<Image>() : obj.GetComponentsInChildren<Image>(true));
        graphics.AddRange(selfOnly ? obj.GetComponents<Text>() : obj.GetComponentsInChildren<Text>(true));
        return graphics;
    }

    // A fade's alpha is a share of the alpha the game gives a graphic (1: as the game set it), as a canvas
    // group's is, so the colours the game sets stay as it set them. What a fade wrote, and over which alpha:
    private class Faded { public float Own, Alpha, Written; }
    private static readonly Dictionary<Component, Faded> faded = new Dictionary<Component, Faded>();

    private static float AlphaOf(Component graphic)
    {
        Faded f;
        return faded.TryGetValue(graphic, out f) && ColorOf(graphic).a == f.Written ? f.Alpha : 1f;
    }

    private static Color ColorOf(Component graphic)
    {
        if (graphic is SpriteRenderer) return ((SpriteRenderer)graphic).color;
        if (graphic is Image) return ((Image)graphic).color;
        return ((Text)graphic).color;
    }

    private static void SetAlphaOf(Component graphic, float alpha)
    {
        if (graphic == null) return;
        Color color = ColorOf(graphic);
        Faded f;
        // A colour set since the fade last wrote is the game's new one.
        if (!faded.TryGetValue(graphic, out f) || color.a != f.Written) faded[graphic] = f = new Faded { Own = color.a };
        color.a = f.Written = f.Own * alpha;
        f.Alpha = alpha;
        if (alpha >= 1f) faded.Remove(graphic);
        SpriteRenderer sprite = graphic as SpriteRenderer;
        Image image = graphic as Image;
        if (sprite != null) sprite.color = color;
        else if (image != null) image.color = color;
        else ((Text)graphic).color = color;
    }

    #endregion

    #region ============> MOVES AND TWEENS

    /// <summary>Slides obj in from distance (local units) to its right into its place, taking 1/speed seconds.</summary>
    public static IEnumerator MoveInLeft(GameObject obj, float speed, float distance)
    {
        Vector3 home = obj.transform.localPosition;
        return MoveLocal(obj.transform, home + new Vector3(distance, 0f, 0f), home, 1f / speed, false);
    }

    /// <summary>Slides obj distance (local units) to the left, taking 1/speed seconds.</summary>
    public static IEnumerator MoveOutLeft(GameObject obj, float speed, float distance)
    {
        Vector3 home = obj.transform.localPosition;
        return MoveLocal(obj.transform, home, home - new Vector3(distance, 0f, 0f), 1f / speed, false);
    }

    /// <summary>Raises obj from distance (local units) below into its place, taking 1/speed seconds.</summary>
    public static IEnumerator MoveUpCoroutine(GameObject obj, float speed, float distance, bool scaledTime)
    {
        Vector3 home = obj.transform.localPosition;
        return MoveLocal(obj.transform, home - new Vector3(0f, distance, 0f), home, 1f / speed, scaledTime);
    }

    /// <summary>Moves obj down by distance (local units; negative moves up) over seconds.</summary>
    public static IEnumerator MoveDownCoroutine2(GameObject obj, float seconds, float distance, bool scaledTime)
    {
        Vector3 start = obj.transform.localPosition;
        return MoveLocal(obj.transform, start, start - new Vector3(0f, distance, 0f), seconds, scaledTime);
    }

    /// <summary>Scales obj uniformly (x and y) from one size to another over seconds.</summary>
    public static IEnumerator ZoomObject(GameObject obj, float seconds, float from, float to, bool scaledTime = false)
    {
        Transform tr = obj.transform;
        return Tween(obj, seconds, scaledTime, k =>
        {
            float size = Mathf.Lerp(from, to, EaseOutQuad(k));
            tr.localScale = new Vector3(size, size, tr.localScale.z);
        });
    }

    /// <summary>Moves tr from one position to another over seconds, times times with pause seconds between.</summary>
    public static Coroutine LerpTransUsingTime(Transform tr, Vector3 from, Vector3 to, float seconds,
        int times = 1, float pause = 0f, bool local = false, bool scaledTime = false)
    {
        return Mono.StartCoroutine(Repeat(tr, times, pause, scaledTime, () => Tween(tr, seconds, scaledTime, k =>
        {
            if (local) tr.localPosition = Vector3.Lerp(from, to, k);
            else tr.position = Vector3.Lerp(from, to, k);
        })));
    }

    /// <summary>Turns tr between two sets of Euler angles (more than a turn allowed) over seconds.</summary>
    public static Coroutine LerpRotationUsingTime(Transform tr, Vector3 from, Vector3 to, float seconds, int times, float pause)
    {
        return Mono.StartCoroutine(Repeat(tr, times, pause, false, () =>
            Tween(tr, seconds, false, k => tr.eulerAngles = Vector3.Lerp(from, to, k))));
    }

    public static Coroutine LerpQuatRotationUsingTime(Transform tr, Quaternion from, Quaternion to, float seconds)
        => Mono.StartCoroutine(Tween(tr, seconds, false, k => tr.rotation = Quaternion.Slerp(from, to, k)));

    public static Coroutine LerpColorUsingTime(SpriteRenderer sprite, Color from, Color to, float seconds, int times, float pause)
    {
        return Mono.StartCoroutine(Repeat(sprite, times, pause, false, () =>
            Tween(sprite, seconds, false, k => sprite.color = Color.Lerp(from, to, k))));
    }

    /// <summary>Centres a UI element in its parent (point anchors move to the middle).</summary>
    public static void UIElementCenter(GameObject obj)
    {
        RectTransform rect = obj.GetComponent<RectTransform>();
        if (rect == null)
        {
            obj.transform.localPosition = Vector3.zero;
            return;
        }
        Vector2 middle = new Vector2(0.5f, 0.5f);
        if (rect.anchorMin == rect.anchorMax)
        {
            rect.anchorMin = middle;
            rect.anchorMax = middle;
        }
        rect.pivot = middle;
        rect.anchoredPosition = Vector2.zero;
        rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, 0f);
    }

    private static IEnumerator MoveLocal(Transform tr, Vector3 from, Vector3 to, float seconds, bool scaledTime)
        => Tween(tr, seconds, scaledTime, k => tr.localPosition = Vector3.LerpUnclamped(from, to, EaseOutQuad(k)));

    // Calls step with the progress 0..1 each frame for seconds, ending with 1; stops if target is destroyed.
    private static IEnumerator Tween(UnityEngine.Object target, float seconds, bool scaledTime, Action<float> step)
    {
        float t = 0f;
        while (target != null)
        {
            float k = Mathf.Min(t, 1f);
            step(k);
            if (k >= 1f) yield break;
            yield return null;
            t += (scaledTime ? Time.deltaTime : Time.unscaledDeltaTime) / Mathf.Max(seconds, 0.0001f);
        }
    }

    private static IEnumerator Repeat(UnityEngine.Object target, int times, float pause, bool scaledTime, Func<IEnumerator> once)
    {
        for (int i = 0; i < Mathf.Max(times, 1) && target != null; i++)
        {
            if (i > 0 && pause > 0f) yield return Wait(pause, scaledTime);
            yield return once();
        }
    }

    #endregion

    #region ============> MATHS AND SCREEN

    public static float EaseInOutQuad(float t) => t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;

    public static float EaseOutQuad(float t) => 1f - (1f - t) * (1f - t);

    public static float EaseOutCirc(float t) => Mathf.Sqrt(1f - (t - 1f) * (t - 1f));

    /// <summary>Smoothstep: eases in and out, 0 at 0 and 1 at 1.</summary>
    public static float Hermite(float t) => t * t * (3f - 2f * t);

    public static float EaseOutBounce(float start, float end, float value)
    {
        end -= start;
        if (value < 1f / 2.75f) return end * (7.5625f * value * value) + start;
        if (value < 2f / 2.75f)
        {
            value -= 1.5f / 2.75f;
            return end * (7.5625f * value * value + 0.75f) + start;
        }
        if (value < 2.5f / 2.75f)
        {
            value -= 2.25f / 2.75f;
            return end * (7.5625f * value * value + 0.9375f) + start;
        }
        value -= 2.625f / 2.75f;
        return end * (7.5625f * value * value + 0.984375f) + start;
    }

    /// <summary>The direction of v in degrees, counter-clockwise from the x axis.</summary>
    public static float AngleFromVector(Vector2 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;

    /// <summary>The unit vector at angle degrees, counter-clockwise from the x axis.</summary>
    public static Vector2 VectorFromAngle(float angle)
    {
        float radians = angle * Mathf.PI / 180f;
        return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
    }

    /// <summary>point turned theta radians around center (a point on a rotated sprite).</summary>
    public static Vector2 ReturnWorldSpacePointFromSprite(Vector3 center, Vector2 point, float theta)
    {
        float dx = point.x - center.x, dy = point.y - center.y;
        float cos = Mathf.Cos(theta), sin = Mathf.Sin(theta);
        return new Vector2(center.x + dx * cos - dy * sin, center.y + dx * sin + dy * cos);
    }

    /// <summary>The vector with each non-zero value replacing its component (x, y, z); zeros keep the original.</summary>
    public static Vector3 Vector3PropertyChange(Vector3 v, float[] values)
    {
        if (values.Length > 0 && values[0] != 0f) v.x = values[0];
        if (values.Length > 1 && values[1] != 0f) v.y = values[1];
        if (values.Length > 2 && values[2] != 0f) v.z = values[2];
        return v;
    }

    /// <summary>A random int in [min, maxExclusive) other than except, when there is another.</summary>
    public static int RandomIntExcept(int min, int maxExclusive, int except)
    {
        if (maxExclusive - min <= 1) return min;
        int value;
        do
        {
            value = UnityEngine.Random.Range(min, maxExclusive);
        } while (value == except);
        return value;
    }

    public static bool CoinFlip(float chance = 0.5f) => UnityEngine.Random.Range(0f, 1f) < chance;

    /// <summary>True for null (a destroyed Unity object included) or the type's default value.</summary>
    public static bool IsNullOrDefault<T>(this T value)
    {
        if (value is UnityEngine.Object) return (value as UnityEngine.Object) == null;
        return value == null || EqualityComparer<T>.Default.Equals(value, default(T));
    }

    public static Color CreateColor(int r, int g, int b, int a = 255) => new Color(r / 255f, g / 255f, b / 255f, a / 255f);

    /// <summary>"#RRGGBB" or "#RRGGBBAA" (the # is optional).</summary>
    public static Color CreateColor(string hex)
    {
        hex = hex.TrimStart('#');
        int Part(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
        return CreateColor(Part(0), Part(2), Part(4), hex.Length >= 8 ? Part(6) : 255);
    }

    public static bool IsAndroid() => Application.platform == RuntimePlatform.Android;

    public static string GetOrdinalSuffix(int number)
    {
        int n = Math.Abs(number);
        if (n % 100 >= 11 && n % 100 <= 13) return "th";
        switch (n % 10)
        {
            case 1: return "st";
            case 2: return "nd";
            case 3: return "rd";
            default: return "th";
        }
    }

    /// <summary>The world y of the bottom edge of the main camera's view.</summary>
    public static float BottomOfScreen() => Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)).y;

    /// <summary>A point aboveDistance above the top of the view, at a random x across it.</summary>
    public static Vector3 RandomSpawnPosition(float aboveDistance)
    {
        Vector3 bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
        Vector3 topRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
        return new Vector3(UnityEngine.Random.Range(bottomLeft.x, topRight.x), topRight.y + aboveDistance, 0f);
    }

    /// <summary>Destroys obj and returns true once it is more than margin below the view.</summary>
    public static bool DespawnOffScreenBottom(GameObject obj, float margin)
    {
        if (obj == null || obj.transform.position.y >= BottomOfScreen() - margin) return false;
        UnityEngine.Object.Destroy(obj);
        return true;
    }

    /// <summary>The screen's width-to-height ratio against a 9:16 portrait screen (wider screens give more than 1).</summary>
    public static float ResponsiveScale() => (float)Screen.width / Screen.height / (9f / 16f);

    public static float ResponsiveSize(float size) => size * ResponsiveScale();

    #endregion

    #region ============> CHESTS

    /// <summary>Counts a chest opening and notes when it happened.</summary>
    public static void CountChestOpen()
    {
        PlayerPrefs.SetInt(ChestsOpenedKey, PlayerPrefs.GetInt(ChestsOpenedKey) + 1);
        PlayerPrefs.SetString(LastChestOpenKey, DateTime.UtcNow.ToString("o"));
        PlayerPrefs.Save();
    }

    /// <summary>True when a chest was opened within the last 24 hours.</summary>
    public static bool ChestOpenedRecently()
    {
        DateTime last;
        if (!DateTime.TryParse(PlayerPrefs.GetString(LastChestOpenKey), null, DateTimeStyles.RoundtripKind, out last)) return false;
        return (DateTime.UtcNow - last).TotalHours < 24;
    }

    #endregion
}
