/*
 * Runs the Home screen: it keeps one scene instance, wires the sound toggle, starts sign-in when
 * the device has a network, and each frame waits for the user's inventory, catalog, stats and
 * internal data before spawning and animating the player's current skin. Update also polls
 * PlayerPrefs flags to open the free chest, free coins and quests tutorial popups, and swaps in
 * the gold logo once all quests are done. A self-rescheduling loop drops a falling CHMB object and
 * a coin from above the screen while the Home scene stays active. The button handlers lock their
 * button, show its spinner and load the next scene, or show the offline popup when the user is not
 * signed in.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using MoreMountains.NiceVibrations;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;

public class GameStartController : MonoBehaviour
{
    public static GameStartController Instance;

    public GameObject UI;
    public GameObject CamerasContainer;
    public Material SpriteMaterial;
    public GameObject Coin;
    public GameObject CHMB;
    [HideInInspector]
    public float SignInErrorTimeout = 32f;
    private float SignInTimeout = 27f;
    [HideInInspector]
    public bool IsSigningIn;
    private bool InitialSigningIn;
    private Button StartButton;
    private Vector3 InitialSkinPosition;
    private GameObject Skin;
    private Button SoundOn;
    private Button Mute;
    private bool GoldLogoActive;

    /// <summary>
    /// Keeps the first instance as the shared Instance; any later instance that runs Awake destroys
    /// its own GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (Instance != this)
            {
                Destroy(gameObject);
            }
        }
    }

    void Start()
    {
        StartButton = GameTools.GetComponentByName<Button>(UI, "StartButton", true);
        // Clears the same key that the free chest check in Update passes to DoOnce.
        GameTools.RemoveFromDoOnce("apply-free-chest");

        SoundOn = GameTools.GetComponentByName<Button>(UI, "Sound", true);
        Mute = GameTools.GetComponentByName<Button>(UI, "Mute", true);
        SoundOn.onClick.AddListener(delegate
        {
            AudioManager.Instance.Mute();
            SoundOn.gameObject.SetActive(false);
            Mute.gameObject.SetActive(true);
        });
        Mute.onClick.AddListener(delegate
        {
            AudioManager.Instance.UnMute();
            SoundOn.gameObject.SetActive(true);
            Mute.gameObject.SetActive(false);
        });
        UpdateSoundIcon();

        AudioManager.Instance.StopOngoingSounds();

        // Sign-in is attempted only with a network, and deferred by a delay of 1 through
        // GameTools.DoAfter; offline devices skip it here.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            InitialSigningIn = true;
            GameTools.DoAfter(() => {
                SignIn();
            }, 1);
        }

        AdTools.ResetReward();
        RankManager.Instance.UpdateHomeBadge();
        // The loading screen is hidden only on Home visits after the first; on the first one it
        // stays until Update finds the user data ready.
        if (!OnAppStart.Instance.FirstGameStartScreen)
        {
            UIManager.Instance.LoadingScreen.SetActive(false);
            UIManager.Instance.LoadingGame = false;
        }
        GameTools.DoAfter(() => {
            SpawnCHMBAndStars();
        }, 1);

        OnAppStart.Instance.FirstGameStartScreen = false;
        // Restores normal game speed and the 0.02 s physics step (50 steps per second), whatever
        // values an earlier scene left behind.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }

    void Update()
    {
        // Runs its body at most once per DoOnce key, on the first frame all four data flags are
        // true; the skin is spawned here because InitSkin needs the current skin data.
        if (UserTools.InventoryReady && UserTools.CatalogReady && UserTools.StatsReady && UserTools.InternalDataReady && GameTools.DoOnce("hide-signin-popup"))
        {
            InitSkin();
            // A startup count of exactly 1 keeps the loading screen up; any other value hides it,
            // and a "canDoIntroReload" flag of "true" is flipped to "false" before the single
            // reload of Home, so the reload cannot repeat.
            if (PlayerPrefs.GetInt("app-startups") != 1)
            {
                UIManager.Instance.ShowLoadingScreen(false, false);
                if (PlayerPrefs.GetString("canDoIntroReload") == "true")
                {
                    PlayerPrefs.SetString("canDoIntroReload", "false");
                    UIManager.Instance.AsyncLoad("StartButton", "Home", false);
                }
            }
            UIManager.Instance.EnableAllHomeScreenButtons(true);
            ResponsiveHomeScreen();
            InitialSigningIn = false;
        }

        // Each reward or tutorial popup needs no open popup, a ready user and its own PlayerPrefs
        // flag set to "true". Each check reads PopupOpen again, so a popup opened by an earlier
        // check can hold back the later ones.
        if (!UIManager.Instance.PopupOpen && UserTools.UserReady() && PlayerPrefs.GetString("free-chest-ready") == "true" && GameTools.DoOnce("apply-free-chest"))
        {
            UIManager.Instance.FreeChest();
        }

        if (!UIManager.Instance.PopupOpen && UserTools.UserReady() && PlayerPrefs.GetString("free-coins-ready") == "true" && GameTools.DoOnce("apply-free-coins"))
        {
            UIManager.Instance.FreeCoins();
        }

        if (!UIManager.Instance.PopupOpen && UserTools.UserReady() && PlayerPrefs.GetString("quests-tut-ready") == "true" && GameTools.DoOnce("quests-tutorial"))
        {
            UIManager.Instance.DoQuestsTutPopup();
        }

        // Bobs the skin up and down around the y captured in InitSkin: 0.7 units each way, with a
        // period of 2π / 1.2 ≈ 5.2 s. On thin screens x is pinned to -4.4 each frame; otherwise
        // the current x is kept, including the -4.7 set by ResponsiveHomeScreen.
        if (Skin != null)
        {
            float amplitude = 0.7f;
            float speed = 1.2f;
            float x = OnAppStart.ThinScreen ? -4.4f : Skin.transform.position.x;
            Skin.transform.position = new Vector3(x, InitialSkinPosition.y + amplitude * Mathf.Sin(speed * Time.time), Skin.transform.position.z);
        }

        // Refreshes the rank badge one more time if its text still reads "0" when the DoOnce key
        // first passes.
        if (GameTools.DoOnce("home-profile-badge") && GameTools.GetComponentByName<Text>(UI, "HomeRankLevelText", true).text == "0")
        {
            RankManager.Instance.UpdateHomeBadge();
        }

        if (GameTools.DoOnce("home-update-profile"))
        {
            UserTools.UpdateAvatarAndLevelAsync();
        }

        if (UserTools.UserReady()) {
            GoldLogo();
        }
    }

    /// <summary>
    /// Has three outcomes. On Android, when not signed in and no attempt is running, it shows the
    /// loading screen and starts a 27 s timer that resets IsSigningIn and shows the offline popup
    /// if sign-in still has not happened. With a network otherwise, it just clears the offline
    /// popup and loading screen. With no network it shows the offline popup. While IsSigningIn is
    /// true and a network exists, it does nothing.
    /// </summary>
    public void SignIn()
    {
        if (GameTools.IsAndroid() && !UserTools.UserSignedIn && !IsSigningIn && Application.internetReachability != NetworkReachability.NotReachable)
        {
            IsSigningIn = true;
            UIManager.Instance.OfflinePopup.SetActive(false);
            UIManager.Instance.ShowLoadingScreen(true, false);
            GameTools.DoAfter(() => {
                if (!UserTools.UserSignedIn) {
                    IsSigningIn = false;
                    UIManager.Instance.ShowLoadingScreen(false, false);
                    UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
                    UIManager.Instance.EnableAllHomeScreenButtons(true);
                }
            }, SignInTimeout);
        } else if (!IsSigningIn && Application.internetReachability != NetworkReachability.NotReachable) {
            if (UIManager.Instance.OfflinePopup) {
                UIManager.Instance.OfflinePopup.SetActive(false);
            }

            // Leaves the loading screen up while a game scene is being loaded.
            if (!UIManager.Instance.LoadingGame) {
                UIManager.Instance.LoadingScreen.SetActive(false);
            }
            UIManager.Instance.EnableAllHomeScreenButtons(true);
        } else if (Application.internetReachability == NetworkReachability.NotReachable) {
            UIManager.Instance.ShowLoadingScreen(false, false);
            UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
        }
    }

    /// <summary>
    /// The GoldLogoActive flag makes the logo swap happen once; the quest check runs every frame
    /// until either the PlayerPrefs flag or the claimed quest qualifies.
    /// </summary>
    private void GoldLogo() {
        if (GoldLogoActive) return;
        if (PlayerPrefs.GetString("all-quests-completed") == "true" || QuestsManager.Instance.GetQuest("Complete all Quests").Claimed) {
            GoldLogoActive = true;
            GameTools.GetComponentByName<Image>(UI, "NormalLogo", true).gameObject.SetActive(false);
            GameTools.GetComponentByName<Image>(UI, "LogoText", true).gameObject.SetActive(false);
            GameTools.GetComponentByName<Image>(UI, "GoldLogo", true).gameObject.SetActive(true);
            GameTools.GetComponentByName<Transform>(UI, "AllQuestsSparkles", true).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows exactly one of the two sound buttons, matching the AudioManager mute state; it is
    /// public so other code can resync the icon.
    /// </summary>
    public void UpdateSoundIcon() {
        if (AudioManager.Instance.IsMuted()) {
            SoundOn.gameObject.SetActive(false);
            Mute.gameObject.SetActive(true);
        } else {
            SoundOn.gameObject.SetActive(true);
            Mute.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns the current skin and finds it again by the "Player" tag, so the prefab must carry
    /// that tag. DisplaySkin has to run before the position is captured, because it moves the skin
    /// to (-5.31, -5.5); the bob in Update then centres on y = -5.5.
    /// </summary>
    private void InitSkin()
    {
        Instantiate(SkinManager.Instance.GetCurrentSkin());
        SlimeManager.Instance.SkinBasedColor(SkinManager.Instance.GetCurrentSkinName());
        Skin = GameObject.FindGameObjectWithTag("Player");
        DisplaySkin();
        InitialSkinPosition = Skin.transform.position;
    }

    public void DisplaySkin()
    {
        // Skins without a Player component get no listeners or home-screen setup.
        if (!Skin.GetComponent<Player>())
        {
            return;
        }

        string skinID = Skin.GetComponent<Player>().ItemID;

        // Reaction played on first display and on every tap, but never when the startup count is
        // 1. The voice is chosen by ID substring, "-mi" before "-dai", so an ID containing both
        // gets the mini voice. The splat sound follows after 0.05 and the slime burst after 0.55,
        // the burst skipped if the skin was destroyed meanwhile.
        System.Action voiceAndSplat = () =>
        {
            if (PlayerPrefs.GetInt("app-startups") != 1)
            {
                if (skinID.ToLower().Contains("-mi"))
                {
                    AudioManager.Instance.PlaySound("miniChumbiVoice");
                }
                else if (skinID.ToLower().Contains("-dai"))
                {
                    AudioManager.Instance.PlaySound("JumbiVoice");
                }
                else
                {
                    AudioManager.Instance.PlaySound("chumbiVoice");
                }
                UIManager.Instance.PulseObject(Skin, 0.3f, 1.4f, 1);
                GameTools.DoAfter(() =>
                {
                    if (Skin)
                    {
                        SlimeManager.Instance.SlimeBurst(Skin.transform.position, false, false);
                    }
                }, 0.55f);
                GameTools.DoAfter(() =>
                {
                    AudioManager.Instance.PlaySound("splat");
                }, 0.05f);
                if (UIManager.Instance.Vibrate)
                {
                    MMVibrationManager.Haptic(HapticTypes.Selection);
                }
            }
        };

        // The automatic reaction and the "slopping" fade-in play at most once per DoOnce key; taps
        // replay only the reaction, with a click sound first.
        if (GameTools.DoOnce("home-voice-and-splat_"))
        {
            GameTools.DoAfter(() =>
            {
                voiceAndSplat();
                AudioManager.Instance.FadeIn("slopping", 1f);
            }, 0.1f);
        }
        UIManager.Instance.AddObjectEventListener(Skin, EventTriggerType.PointerDown, delegate
        {
            AudioManager.Instance.PlaySound("click");
            voiceAndSplat();
        });

        Skin.GetComponent<SpriteRenderer>().material = SpriteMaterial;
        // Scale comes from the shop zoom: for example, a ShopZoomedInScale of 85 gives 85 × 1.2 /
        // 85 = 1.2.
        float zoomFactor = Skin.GetComponent<Player>().ShopZoomedInScale * 1.2f / 85f;
        // A static body keeps physics from moving the skin, so only the bob in Update changes its
        // position.
        Skin.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        Skin.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
        Skin.transform.position = new Vector3(-5.31f, -5.5f, 0f);
        Skin.transform.rotation = Quaternion.Euler(0, 0, 23f);
        Skin.transform.localScale = new Vector3(zoomFactor, zoomFactor, 1f);
        // The crown is shown when PlayerPrefs holds "true" under this skin's ID plus
        // "-slime-god-reached".
        SkinManager.Instance.SlimeGodCrown(PlayerPrefs.GetString(skinID + "-slime-god-reached") == "true", Skin);

        if (Skin.GetComponent<Player>().Rarity == "mythic")
        {
            // Mythic skins are forced to opaque white, with no tint on the sprite.
            Skin.GetComponent<SpriteRenderer>().color = GameTools.CreateColor(255, 255, 255, 255);
        }

        foreach (ParticleSystem particle in Skin.GetComponentsInChildren<ParticleSystem>())
        {
            // The particle module structs write straight through to the particle system, so
            // changing main, shape and trigger changes the particle in place.
            var main = particle.main;
            var shapeModule = particle.shape;
            var triggerModule = particle.trigger;
            if (skinID.ToLower().Contains("-mi") && particle.name != "SlimeTrail")
            {
                // Mini skins shrink the maximum start size of every particle except the trail; for
                // example, 2 becomes 1.5, while SlimeTrail's 2 becomes 3.
                main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin, main.startSize.constantMax * 0.75f);
            }
            if (particle.name == "SlimeTrail")
            {
                main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin, main.startSize.constantMax * 1.5f);
            }
            particle.GetComponent<Renderer>().sortingOrder = -1;
            // "Slush" keeps its own shape angle and is scaled to 0.8 instead; every other particle
            // gets a 21° cone.
            if (particle.gameObject.name != "Slush")
            {
                shapeModule.angle = 21f;
            }
            if (particle.gameObject.name == "Slush")
            {
                particle.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            }
            // Trigger collider slot 0 is set to the CamerasContainer transform for every particle
            // system on the skin.
            triggerModule.SetCollider(0, CamerasContainer.GetComponent<Transform>());
        }

        SkinManager.Instance.EnableShiny(Skin, true, false, false);
    }

    private void ResponsiveHomeScreen() {
        // Only a ResponsiveScale strictly between 1.12 and 1.16 shrinks the inner UI to 90 % and
        // shifts the skin to x = -4.7.
        if (GameTools.ResponsiveScale() > 1.12f && GameTools.ResponsiveScale() < 1.16f)
        {
            GameTools.GetComponentByName<RectTransform>(UI, "Inner", true).gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1);
            Skin.transform.position = new Vector3(-4.7f, Skin.transform.position.y, Skin.transform.position.z);
        }
    }

    /// <summary>
    /// Locks the start button and swaps its label for the spinner so it cannot be pressed twice,
    /// then loads "Main" after a delay of 4 while the game loading screen shows.
    /// </summary>
    public void StartGame()
    {
        Button startButton = GameTools.GetComponentByName<Button>(UI, "StartButton", true);
        Image loading = GameTools.GetComponentByName<Image>(startButton.gameObject, "Loading", true);
        startButton.interactable = false;
        startButton.GetComponentInChildren<Text>().text = "";
        loading.gameObject.SetActive(true);
        // The last ad show time is reset only while AdTools.HasStartedPlaying is false.
        if (!AdTools.HasStartedPlaying) {
            AdTools.ResetLastAdShowTime();
        }
        UIManager.Instance.ToGameLoadingScreen();

        GameTools.DoAfter(()=>{
            SceneManager.LoadScene("Main");
        }, 4f);
    }

    /// <summary>
    /// Drops one CHMB and one coin from one unit above the top screen edge, at a random x across
    /// the screen width. Each gets a random gravity scale from 0.1 to 1, and a coin flip sets its
    /// sorting order to 100 or -100, in front of or behind the scene. It reschedules itself every
    /// 0.4 while the active scene is "Home" and stops once another scene is active.
    /// </summary>
    private void SpawnCHMBAndStars()
    {
        if (SceneManager.GetActiveScene().name != "Home")
        {
            return;
        }
        float topPoint = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height)).y + 1f;
        float leftPoint = UnityEngine.Random.Range(Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).x, Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, 0)).x);
        GameObject chmb = Instantiate(CHMB, new Vector3(leftPoint, topPoint, 0f), Quaternion.identity);
        chmb.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0f);
        chmb.GetComponent<Rigidbody2D>().gravityScale = UnityEngine.Random.Range(0.1f, 1);
        chmb.GetComponentInChildren<SpriteRenderer>().sortingOrder = GameTools.CoinFlip(0.5f) ? 100 : -100;
        // Removes the first child particle system from each dropped object, so only its sprite
        // falls.
        Destroy(chmb.GetComponentInChildren<ParticleSystem>().gameObject);

        // This loop body runs once, so each call adds one coin.
        for (int i = 0; i < 1; i++)
        {
            float coinTopPoint = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height)).y + 1f;
            float coinLeftPoint = UnityEngine.Random.Range(Camera.main.ScreenToWorldPoint(new Vector2(0, 0)).x, Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, 0)).x);
            GameObject coin = Instantiate(Coin, new Vector3(coinLeftPoint, coinTopPoint, 0f), Quaternion.identity);
            coin.GetComponent<Rigidbody2D>().gravityScale = UnityEngine.Random.Range(0.1f, 1);
            coin.GetComponentInChildren<SpriteRenderer>().sortingOrder = GameTools.CoinFlip(0.5f) ? 100 : -100;
            Destroy(coin.GetComponentInChildren<ParticleSystem>().gameObject);
        }

        if (SceneManager.GetActiveScene().name == "Home")
        {
            GameTools.DoAfter(() => {
                SpawnCHMBAndStars();
            }, 0.4f);
        }
    }

    /// <summary>
    /// Signed-in users get the button locked with its spinner while "Shop" loads asynchronously;
    /// the button is handed to LoadAsyncScene along with the scene name. Other users see the
    /// offline popup. The three handlers below follow the same pattern.
    /// </summary>
    public void ShopButton()
    {
        Button shopButton = GameTools.GetComponentByName<Button>(UI, "ShopButton", true);
        Image loading = GameTools.GetComponentByName<Image>(shopButton.gameObject, "Loading", true);
        if (UserTools.UserSignedIn) {
            shopButton.interactable = false;
            shopButton.GetComponentInChildren<Text>().text = "";
            loading.gameObject.SetActive(true);
            StartCoroutine(GameTools.LoadAsyncScene("Shop", shopButton));
        } else {
            UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
        }
    }

    /// <summary>
    /// Same pattern as ShopButton, loading "Quests".
    /// </summary>
    public void QuestsButton()
    {
        Button questsButton = GameTools.GetComponentByName<Button>(UI, "QuestsButton", true);
        Image loading = GameTools.GetComponentByName<Image>(questsButton.gameObject, "Loading", true);
        if (UserTools.UserSignedIn) {
            questsButton.interactable = false;
            questsButton.GetComponentInChildren<Text>().text = "";
            loading.gameObject.SetActive(true);
            StartCoroutine(GameTools.LoadAsyncScene("Quests", questsButton));
        } else {
            UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
        }
    }

    /// <summary>
    /// Same pattern as ShopButton, loading "Leaderboard".
    /// </summary>
    public void LeaderboardButton()
    {
        Button leaderboardButton = GameTools.GetComponentByName<Button>(UI, "LeaderboardButton", true);
        Image loading = GameTools.GetComponentByName<Image>(leaderboardButton.gameObject, "Loading", true);
        if (UserTools.UserSignedIn) {
            leaderboardButton.interactable = false;
            leaderboardButton.GetComponentInChildren<Text>().text = "";
            loading.gameObject.SetActive(true);
            StartCoroutine(GameTools.LoadAsyncScene("Leaderboard", leaderboardButton));
        } else {
            UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
        }
    }

    /// <summary>
    /// Same pattern as ShopButton, loading the "ShopChests" scene.
    /// </summary>
    public void ChestsButton()
    {
        Button chestsButton = GameTools.GetComponentByName<Button>(UI, "ChestsButton", true);
        Image loading = GameTools.GetComponentByName<Image>(chestsButton.gameObject, "Loading", true);
        if (UserTools.UserSignedIn) {
            chestsButton.interactable = false;
            chestsButton.GetComponentInChildren<Text>().text = "";
            loading.gameObject.SetActive(true);
            StartCoroutine(GameTools.LoadAsyncScene("ShopChests", chestsButton));
        } else {
            UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup);
        }
    }

}
