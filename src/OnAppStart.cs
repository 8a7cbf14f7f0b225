/*
 * Runs once-per-launch startup logic and then drives first-run and returning-player popups from
 * Update. Awake keeps a single persistent instance. Start initializes ads, decides whether this
 * launch may offer the pass popup, applies the screen layout and increments a launch counter
 * stored in PlayerPrefs. Update then polls UserTools readiness and UIManager popup state every
 * frame and, once its conditions hold, schedules one of three things: the pass popup, the welcome
 * and starter popups on the first launch, or a login popup or silent sign-in on later launches.
 * Boolean fields act as one-shot latches, so each popup is scheduled at most once per session.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnAppStart : MonoBehaviour
{
    /// <summary>
    /// These latches are read in Update, and each is cleared as soon as its popup is scheduled so
    /// later frames do not queue it again.
    /// </summary>
    private bool ShowLoginPopup = true;
    private bool ShowWelcomePopup = true;
    private bool ShowValleyPassPopup = false;
    private bool ShowRateUsPopup = false;
    /// <summary>
    /// Static handle to the surviving instance, set by the first Awake that finds it empty.
    /// </summary>
    public static OnAppStart Instance = null;

    public bool FirstGameStartScreen = true;
    /// <summary>
    /// ScreenSetUp sets this to true when the screen is taller than the 16:9 band and never sets it
    /// back to false.
    /// </summary>
    public static bool ThinScreen;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A later copy destroys its own GameObject, leaving Instance pointing at the first
            // one.
            Destroy(gameObject);
        }

        // Detaching from the parent is needed because DontDestroyOnLoad only works on root
        // objects.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        AdTools.Initialize();

        // On the very first launch the flag starts as "true", so the else branch below flips it to
        // "false" and no pass popup is offered that launch.
        if (!PlayerPrefs.HasKey("showed-galactic-pass-last-startup"))
            PlayerPrefs.SetString("showed-galactic-pass-last-startup", "true");

        // The flag alternates across launches: a launch that reads "true" resets it to "false",
        // and a launch that reads "false" may queue the popup and set the flag back to "true".
        if (PlayerPrefs.GetString("showed-galactic-pass-last-startup") != "true")
        {
            // The popup is queued only when no free chest, free coins or quest tutorial is flagged
            // ready; otherwise the flag stays "false" and the next launch tries again.
            if (PlayerPrefs.GetString("free-chest-ready") != "true" && PlayerPrefs.GetString("free-coins-ready") != "true" && PlayerPrefs.GetString("quests-tut-ready") != "true")
            {
                ShowValleyPassPopup = true;
                PlayerPrefs.SetString("showed-galactic-pass-last-startup", "true");
            }
        }
        else
        {
            PlayerPrefs.SetString("showed-galactic-pass-last-startup", "false");
        }

        // Reset on every launch, whatever its previous value.
        PlayerPrefs.SetString("canDoIntroReload", "true");

        ScreenSetUp();

        // A missing key reads as 0, so the first launch ever stores 1. Update uses this to tell a
        // first launch (== 1) from later ones (> 1), and Start always runs before the first Update
        // reads it.
        PlayerPrefs.SetInt("app-startups", PlayerPrefs.GetInt("app-startups") + 1);
    }

    /// <summary>
    /// Being public and static, this can be re-run outside Start. It either forces a 16:9
    /// resolution or keeps the native thin layout, and it locks the frame rate to 60 in both cases.
    /// </summary>
    public static void ScreenSetUp()
    {
        float minAspectRatio = 16f / 9f;

        // Height-to-width ratios up to about 1.878 (16/9 plus 0.1) count as normal. For example,
        // 1080x1920 gives 1.778 and takes this branch, while 1080x2400 gives 2.222 and gets the
        // thin layout.
        if ((float)Screen.height / (float)Screen.width <= minAspectRatio + 0.1f)
        {
            int resWidth = Screen.width;
            // The height is rebuilt from the width at exactly 16:9, so a width of 720 yields
            // (int)(720 * 1.7778) = 1280.
            int resHeight = (int)((float)Screen.width * minAspectRatio);
            Screen.SetResolution(resWidth, resHeight, true, 60);
        }
        else
        {
            // Layout for 'thin' screens:

            ThinScreen = true;

            // Thin screens keep their native size; only the refresh rate request is applied.
            Screen.SetResolution(Screen.width, Screen.height, true, 60);

            Vector3 redTagPosition = new Vector3(80f, 176f, 0f);
            // GameObject.Find only returns active objects, so an element that is inactive or not
            // yet loaded at this point keeps its old position. Each Vector3 converts to the
            // two-dimensional anchoredPosition, and z is dropped.
            if (GameObject.Find("RedTag"))
                GameObject.Find("RedTag").GetComponent<RectTransform>().anchoredPosition = redTagPosition;

            Vector3 loadingScreenChestPosition = new Vector3(0f, -1470f, 0f);
            if (GameObject.Find("LoadingScreenChest"))
                GameObject.Find("LoadingScreenChest").GetComponent<RectTransform>().anchoredPosition = loadingScreenChestPosition;

            Vector3 menuBottomIconsPosition = new Vector3(523f, -1206f, 0f);
            if (GameObject.Find("MenuBottomIcons"))
                GameObject.Find("MenuBottomIcons").GetComponent<RectTransform>().anchoredPosition = menuBottomIconsPosition;

            Vector3 coinsContPosition = new Vector3(2f, -160f, 0f);
            if (GameObject.Find("CoinsCont"))
                GameObject.Find("CoinsCont").GetComponent<RectTransform>().anchoredPosition = coinsContPosition;

            Vector3 topButtonsPosition = new Vector3(110f, -135f, 0f);
            if (GameObject.Find("TopButtons"))
                GameObject.Find("TopButtons").GetComponent<RectTransform>().anchoredPosition = topButtonsPosition;
        }

        Application.targetFrameRate = 60;
    }

    private void Update()
    {
        // Every condition must hold in the same frame: Start marked this launch for the pass
        // popup, all UserTools data flags are ready, the player is signed in, no other popup is
        // open, the player has no pass and the loading screen is hidden.
        if (ShowRateUsPopup == false && ShowValleyPassPopup == true && UserTools.InternalDataReady && UserTools.UserSignedIn && UserTools.InventoryReady && UserTools.CatalogReady && UserTools.StatsReady && UIManager.Instance.PopupOpen == false && PlayerPrefs.GetString("has-valley-pass") != "true" && UIManager.Instance.LoadingScreen.activeSelf == false)
        {
            // Show valley pass popup
            ShowValleyPassPopup = false;
            // PopupOpen is claimed here rather than inside the delayed action, so during the 0.2 s
            // wait any check of PopupOpen already sees a popup as open.
            UIManager.Instance.PopupOpen = true;
            GameTools.DoAfter(() =>
            {
                AudioManager.Instance.FadeIn("angels3", 0.4f);
                AudioManager.Instance.FadeIn("forest", 1f);

                UIManager.Instance.ValleyPassPopupState();
                UIManager.Instance.ShowPopup(UIManager.Instance.ValleyPassPopup, true, 0.06f);
            }, 0.2f);
        }

        // This is the first-launch branch: the counter is 1 and no "starter" key exists. If the
        // counter is 1 but "starter" is already set, neither this branch nor the later-launch
        // branch runs.
        if (PlayerPrefs.GetInt("app-startups") == 1 && PlayerPrefs.HasKey("starter") == false)
        {
            RectTransform rankOuter = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RankOuter");

            // This check repeats every frame during the first launch, so RankOuter stays hidden
            // even if something re-enables it.
            if (rankOuter && rankOuter.gameObject.activeSelf)
                rankOuter.gameObject.SetActive(false);

            // ShowWelcomePopup is cleared at the end of this block, so the delayed popups and the
            // button listeners are set up only once per session.
            if (PlayerPrefs.HasKey("starter") == false && ShowWelcomePopup == true)
            {
                GameTools.DoAfter(() =>
                {
                    AudioManager.Instance.GirlSaysHi();
                    AudioManager.Instance.PlayMusic("music-menu", 0f);

                    UIManager.Instance.ShowPopup(UIManager.Instance.WelcomePopup, true, 0.06f);
                    UIManager.Instance.ShowPopup(UIManager.Instance.StarterPopup, true, 0.06f);

                    // NextButton swaps the welcome popup for the login popup, which leads into the
                    // LoginButton and SkipButton handlers below. This listener is only attached
                    // when the 3 s delay fires.
                    GameTools.GetComponentByName<Button>(UIManager.Instance.WelcomePopup, "NextButton").onClick.AddListener(() =>
                    {
                        UIManager.Instance.ShowPopup(UIManager.Instance.WelcomePopup, false, 0.06f);
                        UIManager.Instance.ShowPopup(UIManager.Instance.LoginPopup, true, 0.06f);
                    });

                }, 3f);

                // These handlers are attached immediately, before the delayed popups appear, so
                // the login buttons work as soon as the login popup is shown.
                Button LoginButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "LoginButton");
                Button SkipButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "SkipButton");

                // Both handlers hide the button label and show its spinner before awaiting
                // sign-in; they differ only in the first argument passed to SignInAsync.
                LoginButton.onClick.AddListener(async () =>
                {
                    var loginButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "LoginButton");
                    GameTools.GetComponentByName<Text>(loginButton.gameObject, "Text").gameObject.SetActive(false);
                    GameTools.GetComponentByName<Image>(loginButton.gameObject, "loading").gameObject.SetActive(true);
                    
                    await UserTools.SignInAsync(true, false, false);
                });

                SkipButton.onClick.AddListener(async () =>
                {
                    var skipButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "SkipButton");
                    GameTools.GetComponentByName<Text>(skipButton.gameObject, "Text").gameObject.SetActive(false);
                    GameTools.GetComponentByName<Image>(skipButton.gameObject, "loading").gameObject.SetActive(true);
                    
                    await UserTools.SignInAsync(false, false, false);
                });

                ShowWelcomePopup = false;
            }
        }
        else if (PlayerPrefs.GetInt("app-startups") > 1)
        {
            // Later launches schedule a single login check 3 s out. ShowLoginPopup is cleared
            // right away so later frames skip this block.
            if (ShowLoginPopup)
            {
                GameTools.DoAfter(async () =>
                {
                    // A player stored as logged in by username or by passport skips the popup and
                    // is signed in silently; anyone else sees the login popup.
                    if (PlayerPrefs.GetString("username-logged-in") != "true" && PlayerPrefs.GetString("passport-logged-in") != "true")
                    {
                        AudioManager.Instance.GirlSaysHi();

                        UIManager.Instance.ShowPopup(UIManager.Instance.LoginPopup, true, 0.06f);

                        var LoginButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "LoginButton");
                        var SkipButton = GameTools.GetComponentByName<Button>(UIManager.Instance.LoginPopup, "SkipButton");

                        // These lambdas capture the buttons looked up when the delay fired, so
                        // they act on those same instances.
                        LoginButton.onClick.AddListener(async () =>
                        {
                            GameTools.GetComponentByName<Text>(LoginButton.gameObject, "Text").gameObject.SetActive(false);
                            GameTools.GetComponentByName<Image>(LoginButton.gameObject, "loading").gameObject.SetActive(true);
                            
                            await UserTools.SignInAsync(true, false, false);
                        });

                        SkipButton.onClick.AddListener(async () =>
                        {
                            GameTools.GetComponentByName<Text>(SkipButton.gameObject, "Text").gameObject.SetActive(false);
                            GameTools.GetComponentByName<Image>(SkipButton.gameObject, "loading").gameObject.SetActive(true);
                            
                            await UserTools.SignInAsync(false, false, false);
                        });
                    }
                    else
                    {
                        // The first argument is true only when a "passport-id" key is stored.
                        await UserTools.SignInAsync(PlayerPrefs.HasKey("passport-id"), false, true);
                    }

                }, 3f);
                ShowLoginPopup = false;
            }
        }
    }
}
