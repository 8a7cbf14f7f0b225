/*
 * Persistent singleton that builds and drives the menu UI of each scene it is loaded into. It
 * instantiates popups from prefabs under the scene's "MainUI" object, wires their buttons, keeps
 * coin, CHMB, chest and quest counters current, runs the loading screen, and plays press, shake
 * and pulse animations. Awake keeps one instance across scene loads, and OnLevelWasLoaded re-runs
 * Start so each new scene gets fresh popups and handlers that Update then reads every frame. Most
 * button wiring goes through OnClick, which clears earlier script listeners, so the last
 * registration for a button wins. The animation coroutines share lists of instance IDs so each
 * object runs one animation at a time, and ShowPopup, PopupOpen and GameTools.DoOnce keys gate
 * repeated popups and one-time effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MoreMountains.NiceVibrations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using MatchCombo;
using System.Runtime.InteropServices;
using System.Diagnostics;

public class UIManager : MonoBehaviour
{
    //Currnet and previous scene informaton
    string CurrentScene = "Home";
    /// <summary>
    /// CurrentScene and PreviousScene change only in OnLevelWasLoaded, which copies ActiveScene
    /// before Start refreshes it. Right after a load, CurrentScene therefore holds the name of the
    /// scene that was just left, and PreviousScene the one before that.
    /// </summary>
    string PreviousScene = "Home";

    //Valley Pass
    public string ValleyPassTier = "";
    /// <summary>
    /// ValleyPassTier records the tier button pressed last in ValleyPassBuyButton, and CryptoType
    /// the currency picked in the crypto options popup. The duration buttons build the CHMB payment
    /// page only when CryptoType is exactly "CHMB"; any other value produces the USDC page.
    /// </summary>
    public string CryptoType = "";

    /// <summary>
    /// Win32 call that Awake makes only in a Windows player that has a main window, so that the
    /// process reports itself as DPI aware.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();

    //Shrunken Buttons
    List<int> shakingButtons = new List<int>();
    /// <summary>
    /// shakingButtons and shakingObjs hold the instance IDs of objects whose shake coroutine is
    /// running. ShakeButtonRoutine and ShakeObjectRoutine skip any object already listed, so a
    /// second shake request during a shake is ignored rather than stacked.
    /// </summary>
    List<int> shakingObjs = new List<int>();
    /// <summary>
    /// Each pair holds a button GameObject's instance ID and whether it is still held down.
    /// ShrinkRoutine adds the pair with true, the PointerUp trigger from InitButtons swaps it for
    /// false, and ShrinkRoutine then scales the button back and removes the pair. While a pair
    /// exists, ShrinkButton will not start another shrink for that object.
    /// </summary>
    public List<KeyValuePair<int, bool>> ShrunkenButtons = new List<KeyValuePair<int, bool>>();
    /// <summary>
    /// Instance IDs of objects that are mid-pulse. PulseObjectRoutine ignores a pulse request for a
    /// listed object until the running pulse ends. With 9999 loops of about 1.3 s each (0.25 s
    /// swell, 0.25 s return, 0.8 s pause), that is roughly 3.6 hours.
    /// </summary>
    List<int> pulsingObjs = new List<int>();

    /// <summary>
    /// Set in Awake by the first instance; other classes reach the manager through this field.
    /// </summary>
    public static UIManager Instance;
    public RuntimeAnimatorController ButtonAnimationController;
    public Sprite[] Buttons;
    public GameObject MainNavPrefab;
    public GameObject x2BoostPrefab;

    //Popup Prefabs
    public GameObject CHMBPopupPrefab;
    /// <summary>
    /// InitPopup instantiates these prefabs on each Start and stores each instance in the matching
    /// field below; for example, GalacticPassPopupPrefab becomes ValleyPassPopup. The prefab asset
    /// itself is never shown.
    /// </summary>
    public GameObject CHMBBalancePopupPrefab;
    public GameObject VPRequiredPopupPrefab;
    public GameObject PassportConnectPopupPrefab;
    public GameObject VPOptionsPopupPrefab;
    public GameObject TripleCoinsPopupPrefab;
    public GameObject DoubleCoinsPopupPrefab;
    public GameObject PaymentMethodPopupPrefab;
    public GameObject VPCryptoOptionsPopupPrefab;
    public GameObject CryptoOptionsPopupPrefab;
    public GameObject EditProfilePopupPrefab;
    public GameObject LinkNFTPopupPrefab;
    public GameObject LoadingScreenPrefab;
    public GameObject OfflinePopupPrefab;
    public GameObject WelcomePopupPrefab;
    public GameObject LoginPopupPrefab;
    public GameObject RemoveAdsPopupPrefab;
    public GameObject StarterPopupPrefab;
    public GameObject FreeChestPopupPrefab;
    public GameObject FreeCoinsPopupPrefab;
    public GameObject GlobalMessagePopupPrefab;
    public GameObject UserMessagePopupPrefab;
    public GameObject GetCoinsPopupPrefab;
    public GameObject QuestsTutPopupPrefab;
    public GameObject QuestRewardPopupPrefab;
    public GameObject PreChestOpenPopupPrefab;
    public GameObject CodesPopupPrefab;
    public GameObject CodeSuccessPopupPrefab;
    public GameObject GalacticPassPopupPrefab;
    public GameObject SettingsPopupPrefab;
    public GameObject ResetScoresPopupPrefab;
    public GameObject RateUsPopupPrefab;
    public GameObject InstagramPopupPrefab;
    public GameObject InvitePopupPrefab;
    public GameObject SkinPagePrefab;
    /// <summary>
    /// ShowLoadingScreen uses this as the loading screen when LoadingScreen has not been set yet,
    /// for example if it is called before Start has created one in the scene.
    /// </summary>
    public GameObject HomeLoadingScreen;

    //GameObject References
    [HideInInspector]
    public bool Vibrate;
    /// <summary>
    /// Vibrate and isRightHanded mirror the "vibrate" and "rightHanded" PlayerPrefs strings. Start
    /// reads each as true when it is "true" or the key is missing, and SetVibration and
    /// SetRightHanded write them back.
    /// </summary>
    [HideInInspector]
    public bool isRightHanded;
    /// <summary>
    /// Root of the current scene's UI, looked up by the "MainUI" tag on every Start. Almost every
    /// by-name lookup in this class searches under it, so a scene without that tag leaves it null.
    /// </summary>
    [HideInInspector]
    public GameObject UI;
    /// <summary>
    /// Popup instances created by Start for the active scene. Each scene load creates new ones, so
    /// these references are only valid until the next load. They stay null in scenes where Start
    /// returns before creating them, such as Main, and most of them are also left null in
    /// OpenChest.
    /// </summary>
    [HideInInspector]
    public GameObject CHMBPopup;
    [HideInInspector]
    public GameObject CHMBBalancePopup;
    [HideInInspector]
    public GameObject VPRequiredPopup;
    [HideInInspector]
    public GameObject PassportConnectPopup;
    [HideInInspector]
    public GameObject TripleCoinsPopup;
    [HideInInspector]
    public GameObject VPCryptoOptionsPopup;
    [HideInInspector]
    public GameObject DoubleCoinsPopup;
    [HideInInspector]
    public GameObject PaymentMethodPopup;
    [HideInInspector]
    public GameObject VPOptionsPopup;
    [HideInInspector]
    public GameObject CryptoOptionsPopup;
    [HideInInspector]
    public GameObject EditProfilePopup;
    [HideInInspector]
    public GameObject LinkNFTPopup;
    [HideInInspector]
    public GameObject LoadingScreen;
    [HideInInspector]
    public GameObject OfflinePopup;
    [HideInInspector]
    public GameObject RemoveAdsPopup;
    [HideInInspector]
    public GameObject FreeChestPopup;
    [HideInInspector]
    public GameObject StarterPopup;
    [HideInInspector]
    public GameObject FreeCoinsPopup;
    [HideInInspector]
    public GameObject WelcomePopup;
    [HideInInspector] 
    public GameObject LoginPopup;
    [HideInInspector]
    public GameObject GlobalMessagePopup;
    [HideInInspector]
    public GameObject UserMessagePopup;
    [HideInInspector]
    public GameObject GetCoinsPopup;
    [HideInInspector]
    public GameObject QuestsTutPopup;
    [HideInInspector]
    public GameObject CodesPopup;
    [HideInInspector]
    public GameObject CodeSuccessPopup;
    [HideInInspector]
    public GameObject ValleyPassPopup;
    [HideInInspector]
    public GameObject SettingsPopup;
    [HideInInspector]
    public GameObject ResetScoresPopup;
    [HideInInspector]
    public GameObject RateUsPopup;
    [HideInInspector]
    public GameObject InstagramPopup;
    [HideInInspector]
    public GameObject InvitePopup;
    /// <summary>
    /// Name of the scene that was active when Start last ran. Update, the navigation bar and the
    /// loading screen compare against this, although a few checks ask SceneManager directly.
    /// </summary>
    string ActiveScene;
    /// <summary>
    /// HomeChestButton and OpenChestButton are looked up by name in Start and are null in scenes
    /// that lack them, which UpdateChestsCount and EnableOpenChestsButton check before using them.
    /// </summary>
    Button HomeChestButton;
    [HideInInspector]
    public Button OpenChestButton;
    Button ChestIcon;
    bool cpButtonPulsing = false;
    /// <summary>
    /// Start resets this to false, and UpdateQuestsCount sets it after its first refresh, so the
    /// quests badge is computed once per scene load.
    /// </summary>
    bool QuestCountUpdate = false;
    Toggle SoundsToggle;
    Toggle MusicToggle;
    Toggle VibrationToggle;
    Toggle RightHandedToggle;
    /// <summary>
    /// Handle of the running countdown coroutine, kept so AirdropClockReset can stop it before
    /// starting a new one.
    /// </summary>
    Coroutine airdropCoroutine;
    /// <summary>
    /// Time.unscaledTime when the loading screen was last shown. Together with MinLoadingTime (set
    /// to 3 s in ShowLoadingScreen), it decides whether a hide request fades the screen at once or
    /// leaves the fade to CompleteLoadingBar.
    /// </summary>
    float TimeStartedLoading = 0;
    /// <summary>
    /// Set when a hide is requested; the bar coroutines read it to switch to their quick finish.
    /// </summary>
    public bool LoadingFinished = false;
    float MinLoadingTime;
    /// <summary>
    /// Set by ToGameLoadingScreen. While it is true, ShowLoadingScreen(false) records that loading
    /// finished but never fades the screen itself.
    /// </summary>
    public bool LoadingGame;
    /// <summary>
    /// LoadingScreenAnimating stops a second bar animation from starting while one runs.
    /// DotsRunning does the same for the dots coroutine.
    /// </summary>
    bool LoadingScreenAnimating = false;
    bool DotsRunning = false;
    public bool ShopTutActive = false;
    /// <summary>
    /// Follows only the last ShowPopup call: hiding any popup sets it false even if another popup
    /// is still visible. Update holds back the global and user messages while it is true.
    /// </summary>
    public bool PopupOpen = false;

    void Awake()
    {
        // The first instance claims the singleton; a later copy, such as one placed in a freshly
        // loaded scene, destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // DontDestroyOnLoad only affects root objects, so the manager is detached from any parent
        // first.
        transform.parent = null;
        DontDestroyOnLoad(this.gameObject);

        // fixing full screen issue on Windows platforms
        if (Application.platform == RuntimePlatform.WindowsPlayer && Process.GetCurrentProcess().MainWindowHandle != IntPtr.Zero)
           SetProcessDPIAware();
    }


    // Use this for initialization
    void Start()
    {
        // Runs before any UI lookup on every Start, including the re-runs triggered by scene
        // loads.
        OnAppStart.ScreenSetUp();

        ActiveScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        // Must be found before InitMainNav, DoubleTripleEarnUI and InitPopup run, because all of
        // them place objects under UI or search it.
        UI = GameObject.FindGameObjectWithTag("MainUI");
        InitMainNav();

        AudioManager.Instance.JellyFlowingSounds(ActiveScene);
        // Gameplay music fades out in every scene except Main.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Main") 
        {
            AudioManager.Instance.FadeOut("music-gameplay", 0.5f);
        }

        // Called before the Main early return, so the game over screen still gets its earnings
        // badges.
        DoubleTripleEarnUI();
        // In Main the method stops here, with no popups, settings toggles or counter buttons
        // created. Update also returns at once for this scene.
        if (ActiveScene == "Main") return;
        if (ActiveScene != "OpenChest")
        {

            // Home already contains an object named "LoadingScreen"; every other scene
            // instantiates one from the prefab.
            LoadingScreen = (ActiveScene != "Home") ? InitPopup(LoadingScreenPrefab) : GameTools.GetComponentByName<RectTransform>(UI, "LoadingScreen").gameObject;
            // The second argument is the canvas sorting layer. Popups created without one get
            // "Player", while these get "Pickups", which sets their draw order relative to the
            // rest.
            OfflinePopup = InitPopup(OfflinePopupPrefab, "Pickups");
            OnClick(GameTools.GetComponentByName<Button>(OfflinePopup, "OfflineOkButton"), () =>
            {
                ShowPopup(OfflinePopup, false);
            });
            // Retry clears both signed-in flags before calling SignIn, so the controller treats
            // the tap as a fresh attempt instead of one already in progress.
            OnClick(GameTools.GetComponentByName<Button>(OfflinePopup, "RetryButton"), () =>
            {
                UserTools.UserSignedIn = false;
                GameStartController.Instance.IsSigningIn = false;
                GameStartController.Instance.SignIn();
            });
            RemoveAdsPopup = InitPopup(RemoveAdsPopupPrefab);
            // Wired with AddListener rather than OnClick, so it is added to whatever the prefab
            // already has. A purchase grants "remove-ads", closes the popup, hides the main Remove
            // Ads button, sets AdsRemoved and hides the banner.
            GameTools.GetComponentByName<Button>(RemoveAdsPopup, "RemoveAdsPurchaseButton").onClick.AddListener(delegate
            {
                UserTools.GrantItem("remove-ads");
                AudioManager.Instance.PlaySound("selectItem");
                SlimeManager.Instance.SlimeBurst(new Vector3(0, 0, 0));
                SlimeManager.Instance.SlimeBurst(new Vector3(0, 0, 0));
                ShowPopup(RemoveAdsPopup, false);
                GameTools.GetComponentByName<Button>(UI, "RemoveAdsButton").gameObject.SetActive(false);
                AdTools.AdsRemoved = true;
                AdTools.HideBanner(true);
            });
            SettingsPopup = InitPopup(SettingsPopupPrefab, "Pickups");
            ResetScoresPopup = InitPopup(ResetScoresPopupPrefab);
            FreeChestPopup = InitPopup(FreeChestPopupPrefab, "Pickups");
            StarterPopup = InitPopup(StarterPopupPrefab);
            WelcomePopup = InitPopup(WelcomePopupPrefab);
            LoginPopup = InitPopup(LoginPopupPrefab);
            FreeCoinsPopup = InitPopup(FreeCoinsPopupPrefab, "Pickups");

            CHMBPopup = InitPopup(CHMBPopupPrefab);
            CHMBBalancePopup = InitPopup(CHMBBalancePopupPrefab);
            VPRequiredPopup = InitPopup(VPRequiredPopupPrefab);

            PassportConnectPopup = InitPopup(PassportConnectPopupPrefab);
            EditProfilePopup = InitPopup(EditProfilePopupPrefab);
            LinkNFTPopup = InitPopup(LinkNFTPopupPrefab);

            // These five pass buttonIsClose, so InitPopup also makes each popup's child named
            // "Button" close it, in addition to CloseButton and Overlay.
            DoubleCoinsPopup = InitPopup(DoubleCoinsPopupPrefab, "Player", true);
            TripleCoinsPopup = InitPopup(TripleCoinsPopupPrefab, "Player", true);
            VPCryptoOptionsPopup = InitPopup(VPCryptoOptionsPopupPrefab, "Player", true);
            PaymentMethodPopup = InitPopup(PaymentMethodPopupPrefab, "Player", true);
            CryptoOptionsPopup = InitPopup(CryptoOptionsPopupPrefab, "Player", true);

            GlobalMessagePopup = InitPopup(GlobalMessagePopupPrefab);
            UserMessagePopup = InitPopup(UserMessagePopupPrefab);

            VPOptionsPopup = InitPopup(VPOptionsPopupPrefab);
            QuestsTutPopup = InitPopup(QuestsTutPopupPrefab, "Pickups");
            GetCoinsPopup = InitPopup(GetCoinsPopupPrefab);
            RateUsPopup = InitPopup(RateUsPopupPrefab, "Pickups");
            InstagramPopup = InitPopup(InstagramPopupPrefab, "Pickups");
            InvitePopup = InitPopup(InvitePopupPrefab, "Pickups");

            // Built from the Galactic Pass prefab but stored as ValleyPassPopup; the
            // GalacticPassButton wired below opens it.
            ValleyPassPopup = InitPopup(GalacticPassPopupPrefab);

            OnClick(GameTools.GetComponentByName<Button>(ValleyPassPopup, "JoinNowButton"), () =>
            {
                ValleyPassBuyButton();
            });
            // Join Now keeps pulsing for 99999 loops of about 1.3 s each, roughly 36 hours, and
            // pulsingObjs blocks any other pulse on it during that time.
            PulseObject(GameTools.GetComponentByName<Button>(ValleyPassPopup, "JoinNowButton").gameObject, 0.25f, 1.22f, 99999, false);
        }

        Button buyCHMBButton = GameTools.GetComponentByName<Button>(UI, "BuyCHMBButton");
        // Opens an external token swap page in the browser. OnClick ignores a null button, so
        // scenes without BuyCHMBButton are unaffected.
        OnClick(buyCHMBButton, () =>
        {
            Application.OpenURL("https://pancakeswap.finance/swap?outputCurrency=YOUR_TOKEN_CONTRACT_ADDRESS&chainId=56&inputCurrency=0x55d398326f99059fF775485246999027B3197955");
        });

        Button removeAdsButton = GameTools.GetComponentByName<Button>(UI, "RemoveAdsButton");
        // When ads are already removed, the button is hidden instead of wired.
        if (AdTools.AdsRemoved)
        {
             removeAdsButton.gameObject.SetActive(false);
        }
        else
        {
            OnClick(removeAdsButton, () =>
            {
                ShowPopup(RemoveAdsPopup, true);
            });
        }

        Button galacticPassButton = GameTools.GetComponentByName<Button>(UI, "GalacticPassButton");
        // The two ambient sounds started here are faded out by the close handlers that InitPopup
        // attached to ValleyPassPopup. The popup is shown first, then ValleyPassPopupState picks
        // its panel, then daily pass rewards are checked.
        OnClick(galacticPassButton, () =>
        {
            AudioManager.Instance.FadeIn("angels3", 0.4f);
            AudioManager.Instance.FadeIn("forest", 8f);
            ShowPopup(ValleyPassPopup, true);
            ValleyPassPopupState();
            UserTools.ValleyPassDailyRewards();
        });

        Button settingsButton = GameTools.GetComponentByName<Button>(UI, "SettingsButton");
        OnClick(settingsButton, () =>
        {
            // OpenSettingsAsync contains no await, so the whole settings setup finishes inside
            // this click.
            OpenSettingsAsync();
        });
        // The settings toggles and buttons are wired only outside Main and OpenChest, which are
        // the scenes that lack the full popup set.
        if (ActiveScene != "Main" && ActiveScene != "OpenChest")
        {

            SoundsToggle = GameTools.GetComponentByName<Toggle>(UI, "SoundsToggle");
            SoundsToggle.onValueChanged.AddListener(delegate (bool v)
            {
                SetSounds(v);
            });
            MusicToggle = GameTools.GetComponentByName<Toggle>(UI, "MusicToggle");
            MusicToggle.onValueChanged.AddListener(delegate (bool v)
            {
                SetMusic(v);
            });


            GameTools.GetComponentByName<Button>(UI, "TutButton").onClick.AddListener(delegate
            {
                ReShowTutorial();
            });

            // A missing key counts as enabled, so vibration starts on for a new player.
            Vibrate = PlayerPrefs.GetString("vibrate") == "true" || !PlayerPrefs.HasKey("vibrate");
            VibrationToggle = GameTools.GetComponentByName<Toggle>(UI, "VibrationToggle");
            VibrationToggle.onValueChanged.AddListener(delegate (bool v)
            {
                SetVibration(v);
            });
            // SetIsOnWithoutNotify shows the stored value without firing SetVibration, so loading
            // the setting does not rewrite it.
            VibrationToggle.SetIsOnWithoutNotify(Vibrate);


            isRightHanded = PlayerPrefs.GetString("rightHanded") == "true" || !PlayerPrefs.HasKey("rightHanded");
            RightHandedToggle = GameTools.GetComponentByName<Toggle>(UI, "RightHandedToggle");
            RightHandedToggle.onValueChanged.AddListener(delegate (bool v)
            {
                SetRightHanded(v);
            });
            RightHandedToggle.SetIsOnWithoutNotify(isRightHanded);
            
            Button rateUsButton = GameTools.GetComponentByName<Button>(UI, "RateUsButton");
            // This button starts the Passport sign-in through UpgradeToPassport. OpenSettingsAsync
            // hides it and shows a disabled RateUsButton2 once "passport-logged-in" is "true".
            OnClick(rateUsButton, () =>
            {
                UpgradeToPassport();
            });
            
            Button resetScoresButton = GameTools.GetComponentByName<Button>(UI, "ResetScoresButton");
            OnClick(resetScoresButton, () =>
            {
                ScoreManager.ResetScoresAndStatsAsync();
            });
            Button removeAdsSettingsButton = GameTools.GetComponentByName<Button>(UI, "RemoveAdsButtonSettings");
            // Settings closes before Remove Ads opens, so only one of the two popups is up at a
            // time.
            OnClick(removeAdsSettingsButton, () =>
            {
                ShowPopup(SettingsPopup, false);
                ShowPopup(RemoveAdsPopup, true);
            });
        }

        Button coinCountButton = GameTools.GetComponentByName<Button>(UI, "CoinCountButton");
        if (ActiveScene != "OpenChest")
        {
            // The coin counter opens the coin shop only for a signed-in user, and it is left
            // unwired in OpenChest.
            OnClick(coinCountButton, () =>
            {
                if (UserTools.UserSignedIn)
                {
                    AsyncLoad(coinCountButton.name, "ShopCoins");
                }
            });
        }
        Button CHMBCountButton = GameTools.GetComponentByName<Button>(UI, "CHMBCountButton");
        if (ActiveScene != "OpenChest")
        {
            OnClick(CHMBCountButton, () =>
            {
                if (UserTools.UserSignedIn)
                {
                    // The first tap shows the introductory CHMB popup and stores "CHMB-tut-shown",
                    // so later taps go straight to the balance popup. Both paths fill the airdrop
                    // line from UserTools.CHMB and the wallet line from UserTools.WalletCHMB,
                    // formatted by NumberFormatUtil.
                    if (!PlayerPrefs.HasKey("CHMB-tut-shown"))
                    {
                        AudioManager.Instance.GirlSaysHi();
                        GameTools.GetComponentByName<Text>(UI, "BalanceGold").text = "Your Airdrop: " + NumberFormatUtil.FormatNumber(UserTools.CHMB.ToString());
                        GameTools.GetComponentByName<Text>(UI, "BalanceWhite").text = "Your Wallet: " + NumberFormatUtil.FormatNumber(UserTools.WalletCHMB.ToString());
                        ShowPopup(CHMBPopup);
                        PlayerPrefs.SetString("CHMB-tut-shown", "true");
                        return;
                    }

                    ShowPopup(CHMBBalancePopup);
                    // The countdown starts half a second after the balance popup is asked to show
                    // and counts toward a fixed local date. AirdropClockReset stops any earlier
                    // countdown first.
                    GameTools.DoAfter(delegate
                    {
                        AirdropClockReset(new DateTime(2025, 11, 17));
                    }, 0.5F);
                    GameTools.GetComponentByName<Text>(UI, "BalanceGold").text = "Your Airdrop: " + NumberFormatUtil.FormatNumber(UserTools.CHMB.ToString());
                    GameTools.GetComponentByName<Text>(UI, "BalanceWhite").text = "Your Wallet: " + NumberFormatUtil.FormatNumber(UserTools.WalletCHMB.ToString());
                }
            });
        }

        if (CHMBPopup)
        {
            var CHMBInnerNextButton = GameTools.GetComponentByName<Button>(CHMBPopup, "NextButton");
            // Next in the intro popup swaps it for the balance popup, but only for a signed-in
            // user.
            OnClick(CHMBInnerNextButton, () =>
            {
                if (UserTools.UserSignedIn)
                {
                    ShowPopup(CHMBBalancePopup, true);
                    ShowPopup(CHMBPopup, false);
                }
            });
        }

        if (CHMBPopup)
        {
            var chmbWithdrawButton = GameTools.GetComponentByName<Button>(CHMBBalancePopup, "WithdrawButton");
            OnClick(chmbWithdrawButton, async () =>
            {
                if (UserTools.UserSignedIn)
                {
                    // A zero airdrop balance shakes the button and plays the fail sound. Otherwise
                    // WithdrawCHMB runs only when "passport-logged-in" is "true"; without that,
                    // the Passport connect popup replaces the balance popup.
                    if (UserTools.CHMB == 0){
                        ShakeButton(chmbWithdrawButton, 0.3f);
                        AudioManager.Instance.PlaySound("fail");
                        return;
                    }
                    if (PlayerPrefs.GetString("passport-logged-in") == "true") {
                        UserTools.WithdrawCHMB();
                    }
                    else {
                        ShowPopup(PassportConnectPopup, true);
                        ShowPopup(CHMBBalancePopup, false);
                    }
                }
            });
        }

        if (SceneManager.GetActiveScene().name != "OpenChest")
        {
            var noVPRequiredNextButton = GameTools.GetComponentByName<Button>(VPRequiredPopup, "NextButton");
            // After the pass-required popup closes, Next invokes GalacticPassButton's click, so
            // the same sounds, panel choice and reward check run as for a direct tap.
            OnClick(noVPRequiredNextButton, () =>
            {
                ShowPopup(VPRequiredPopup, false);
                GameTools.GetComponentByName<Button>(UI, "GalacticPassButton").onClick.Invoke();
            });
        }

        if (SceneManager.GetActiveScene().name != "OpenChest")
        {
            // From the Passport connect popup, the Settings button closes that popup and opens
            // settings.
            OnClick(GameTools.GetComponentByName<Button>(PassportConnectPopup, "SettingsBtn"), () =>
            {
                ShowPopup(PassportConnectPopup, false);
                OpenSettingsAsync();
            });
        }

        // Lets UpdateQuestsCount refresh the quests badge once in the newly loaded scene.
        QuestCountUpdate = false;
        HomeChestButton = GameTools.GetComponentByName<Button>(UI, "ChestsButton");
        OpenChestButton = GameTools.GetComponentByName<Button>(UI, "OpenChestButton");
        if(OpenChestButton != null)
        {
            // The button disables itself before OpenChest so that a second tap cannot consume
            // another chest. UpdateChestsCount re-registers this button every frame, replacing
            // this handler.
            OnClick(OpenChestButton, () =>
            {
                OpenChestButton.interactable = false;
                OpenChest();
            });
        }
        Button FoundInChestsButton = GameTools.GetComponentByName<Button>(UI, "FoundInChestsButton");
        if(FoundInChestsButton != null)
        {
            OnClick(FoundInChestsButton, () =>
            {
                // Links to the chest shop from any scene that has a FoundInChestsButton.
                AsyncLoad(FoundInChestsButton.name, "ShopChests");
            });
        }

        // Skipped inside MySkins itself and in OpenChest.
        if (ActiveScene != "MySkins" && ActiveScene != "OpenChest" && GameTools.GetComponentByName<Button>(UI, "MySkinsButton") != null)
        {
            GameTools.GetComponentByName<Button>(UI, "MySkinsButton").onClick.AddListener(delegate
            {
                AsyncLoad("MySkinsButton", "MySkins");
            });
        }

        Button InstagramButton = GameTools.GetComponentByName<Button>(UI, "InstagramButton");
        if(InstagramButton != null)
        {
            OnClick(InstagramButton, () =>
            {
                InstagramSkinPopup();
            });
        }

        Button InviteButton = GameTools.GetComponentByName<Button>(UI, "InviteButton");
        if(InviteButton != null)
        {
            OnClick(InviteButton, () =>
            {
                InviteSkinPopup();
            });
        }
        
        // The codes UI exists only where a CodesButton is present outside OpenChest, so CodesPopup
        // and CodeSuccessPopup stay null in other scenes.
        if (ActiveScene != "OpenChest" && GameTools.GetComponentByName<Button>(UI, "CodesButton") != null)
        {
            CodesPopup = InitPopup(CodesPopupPrefab);
            GameTools.GetComponentByName<Button>(UI, "CodesButton").onClick.AddListener(delegate
            {
                ShowPopup(CodesPopup, true);
            });

            var CodeInputField = GameTools.GetComponentByName<InputField>(CodesPopup, "InputField");
            // Every edit goes through CodeFormat, which inserts the space and uppercases the text.
            CodeInputField.onValueChanged.AddListener(delegate (string s)
            {
                CodeFormat(s);
            });
            // Seven characters fit a six-character code plus the space that CodeFormat inserts
            // after the third character.
            CodeInputField.characterLimit = 7;

            GameTools.GetComponentByName<Button>(CodesPopup, "SubmitCode").onClick.AddListener(delegate
            {
                SubmitPromoCode();
            });

            CodeSuccessPopup = InitPopup(CodeSuccessPopupPrefab);
            // Closing the success popup with either control reloads the current scene.
            // PromoCodeSuccess replaces these two handlers when a code succeeds.
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "CloseButton"), () =>
            {
                SceneManager.LoadScene(ActiveScene);
            });
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "Overlay"), () =>
            {
                SceneManager.LoadScene(ActiveScene);
            });
        }

        // Runs last so that press animations reach the buttons inside every popup instantiated
        // above under UI, not only the buttons that were in the scene to begin with.
        InitButtons();
    }

    /// <summary>
    /// Unity calls this after each scene load. Only the surviving singleton responds; a duplicate
    /// that is being destroyed returns.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (this != Instance)
        {
            return;
        }

        // ActiveScene still holds the previous scene's name at this point, because Start only
        // reassigns it on the next line.
        PreviousScene = CurrentScene;
        CurrentScene = ActiveScene;
        // Re-runs the whole Start setup for the new scene: new UI reference, new popups and new
        // handlers.
        Start();
    }

    void Update()
    {
        // Main has no per-frame menu work, so everything below is skipped there.
        if (ActiveScene == "Main") return;
        if (UI != null)
        {
            // Once the user is signed in, the coin and CHMB counters are rewritten every frame
            // from UserTools, each through a by-name search under UI.
            if (UserTools.UserSignedIn && GameTools.GetComponentByName<Text>(UI, "CoinCount"))
            {
                GameTools.GetComponentByName<Text>(UI, "CoinCount").text = NumberFormatUtil.FormatNumber(UserTools.Coins.ToString());
            }

            if (UserTools.UserSignedIn && GameTools.GetComponentByName<Text>(UI, "CHMBCount"))
            {
                GameTools.GetComponentByName<Text>(UI, "CHMBCount").text = NumberFormatUtil.FormatNumber(UserTools.CHMB.ToString());
            }
        }

        // Instantiate appends "(Clone)" to object names, so this finds the balance popup instance.
        // Every frame, its wallet balance and note turn red when WalletCHMB is zero and white
        // otherwise.
        if (GameTools.GetComponentByName<RectTransform>(UI, "CHMBBalancePopup(Clone)"))
        {
            GameObject CHMBPopup = GameTools.GetComponentByName<RectTransform>(UI, "CHMBBalancePopup(Clone)").gameObject;
            if (CHMBPopup)
            {
                if (UserTools.WalletCHMB == 0)
                {
                    GameTools.GetComponentByName<Text>(CHMBPopup, "BalanceWhite").color = GameTools.CreateColor(255, 0, 0, 255);
                    GameTools.GetComponentByName<Text>(CHMBPopup, "NoteWhite").color = GameTools.CreateColor(255, 0, 0, 255);
                }
                else
                {
                    GameTools.GetComponentByName<Text>(CHMBPopup, "BalanceWhite").color = GameTools.CreateColor(255, 255, 255, 255);
                    GameTools.GetComponentByName<Text>(CHMBPopup, "NoteWhite").color = GameTools.CreateColor(255, 255, 255, 255);
                }
            }
        }

        // The logo pulse and slime burst wait 0.1 s. The DoOnce key keeps them from firing on
        // every frame.
        if (ActiveScene == "Home" && GameTools.GetComponentByName<RectTransform>(UI, "LogoBG") &&
            GameTools.DoOnce("home-logo-pulse"))
        {
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<RectTransform>(UI, "LogoBG").gameObject, 0.25f, 1.2f, 1, true);
                SlimeManager.Instance.SlimeBurst(GameTools.GetComponentByName<RectTransform>(UI, "LogoBG").position, true);
            }, 0.1f);
        }

        // The Home buttons pulse in turn at 0.1 s steps, from Start at 0.1 s through Shop, Quests
        // and Leaderboard to Chests at 0.5 s.
        if (ActiveScene == "Home" && GameTools.DoOnce("home-btns-pulse"))
        {
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<Button>(UI, "StartButton").gameObject, 0.25f, 1.15f, 1, true);
            }, 0.1f);
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopButton").gameObject, 0.25f, 1.15f, 1, true);
            }, 0.2f);
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<Button>(UI, "QuestsButton").gameObject, 0.25f, 1.15f, 1, true);
            }, 0.3f);
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<Button>(UI, "LeaderboardButton").gameObject, 0.25f, 1.15f, 1, true);
            }, 0.4f);
            GameTools.DoAfter(delegate
            {
                PulseObject(GameTools.GetComponentByName<Button>(UI, "ChestsButton").gameObject, 0.25f, 1.15f, 1, true);
            }, 0.5f);
        }
        // In these shop-style scenes the navigation buttons pulse in sequence. Quests and
        // ShopSkins share the 0.2 s slot, so they pulse together.
        if (ActiveScene == "Shop" ||
            ActiveScene == "MySkins" ||
            ActiveScene == "ShopItems" ||
            ActiveScene == "ShopChests" ||
            ActiveScene == "Quests" ||
            ActiveScene == "ShopCoins" ||
            ActiveScene == "Profile"
            )
        {
            if (GameTools.DoOnce("shop-nav-pulse"))
            {
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "HomeButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.1f);
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "QuestsButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.2f);
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopSkinsButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.2f);
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopItemsButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.3f);
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopChestsButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.4f);
                GameTools.DoAfter(delegate
                {
                    PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopCoinsButton").gameObject, 0.25f, 1.2f, 1, true);
                }, 0.5f);
            }
        }

        // Menu music starts once a loading screen exists, has been hidden and the track is not
        // already playing, which in practice waits for loading to end.
        if (LoadingScreen && AudioManager.Instance && !AudioManager.Instance.IsPlaying("music-menu") && !LoadingScreen.activeSelf)
        {
            AudioManager.Instance.PlayMusic("music-menu");
        }

        // On Android the system back key arrives as Escape.
        if (GameTools.IsAndroid() && Input.GetKeyDown(KeyCode.Escape))
        {
            BackButton();
        }


        // Both counters are called every frame. UpdateQuestsCount does real work only on its first
        // pass after each Start.
        UpdateChestsCount();
        UpdateQuestsCount();

        // Once the user is ready and no loading screen is showing, daily pass rewards are checked
        // every frame.
        if (UserTools.UserReady() && LoadingScreen != null && !LoadingScreen.activeSelf)
        {
            UserTools.ValleyPassDailyRewards(false);
        }

        // The global and user messages wait for the Home scene, loaded title data, a signed-in
        // user and no open popup. Each DoOnce key keeps its check from repeating frame after
        // frame.
        if (SceneManager.GetActiveScene().name == "Home" && UserTools.InternalDataReady && UserTools.UserSignedIn && !PopupOpen && GameTools.DoOnce("GlobalMessagePopup"))
        {
            CheckGlobalMessage();
        }
        if (SceneManager.GetActiveScene().name == "Home" && UserTools.InternalDataReady && UserTools.UserSignedIn && !PopupOpen && GameTools.DoOnce("UserMessagePopup"))
        {
            CheckUserMessage();
        }
    }

    /// <summary>
    /// Builds the shared top navigation bar for shop-style scenes and Main. It instantiates
    /// MainNavPrefab under UI's "Inner", or under the game over screen's "InnerContainer" in Main,
    /// wires each navigation button to load its scene, then sets the heading, position and
    /// highlight for the current scene.
    /// </summary>
    void InitMainNav()
    {
        // string.Contains is a substring test, so any ActiveScene that appears anywhere inside
        // this text passes: "Shop" matches, and so would a name such as "Items".
        if ("MySkins Quests Shop ShopChests ShopItems ShopCoins Main Profile".Contains(ActiveScene))
        {
            var mainNav = Instantiate(MainNavPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            if (ActiveScene != "Main")
            {
                mainNav.transform.parent = GameTools.GetComponentByName<RectTransform>(UI, "Inner").transform;
            }
            else
            {
                mainNav.transform.parent = GameTools.GetComponentByName<RectTransform>(GameController.Instance.GameOverScreen, "InnerContainer").transform;
            }
            mainNav.transform.localScale = new Vector3(1f, 1f, 1f);
            // The default anchored height is 71. The switch below overrides it for Main (1328,
            // scaled by 1.25) and for Quests (46).
            mainNav.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 71, 0);

            var homeButton = GameTools.GetComponentByName<Button>(mainNav, "HomeButton");
            OnClick(homeButton, () =>
            {
                AsyncLoad(homeButton.name, "Home");
            });

            var questsButton = GameTools.GetComponentByName<Button>(mainNav, "QuestsButton");
            OnClick(questsButton, () =>
            {
                AsyncLoad(questsButton.name, "Quests");
            });

            var shopSkinsButton = GameTools.GetComponentByName<Button>(mainNav, "ShopSkinsButton");
            OnClick(shopSkinsButton, () =>
            {
                AsyncLoad(shopSkinsButton.name, "Shop");
            });

            var shopCoinsButton = GameTools.GetComponentByName<Button>(mainNav, "ShopCoinsButton");
            OnClick(shopCoinsButton, () =>
            {
                AsyncLoad(shopCoinsButton.name, "ShopCoins");
            });

            var shopChestsButton = GameTools.GetComponentByName<Button>(mainNav, "ShopChestsButton");
            OnClick(shopChestsButton, () =>
            {
                AsyncLoad(shopChestsButton.name, "ShopChests");
            });

            var shopItemsButton = GameTools.GetComponentByName<Button>(mainNav, "ShopItemsButton");
            OnClick(shopItemsButton, () =>
            {
                AsyncLoad(shopItemsButton.name, "ShopItems");
            });

            switch (ActiveScene)
            {
                case "Main":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "GAME OVER";
                    mainNav.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
                    mainNav.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 1328, 0);
                    break;
                case "Quests":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "QUESTS";
                    mainNav.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 46, 0);
                    // The current scene's button shows its "Highlight" child and its label turns
                    // green (16, 170, 67); MySkins and Profile set only the heading.
                    GameTools.GetComponentByName<Image>(questsButton.gameObject, "Highlight").gameObject.SetActive(true);
                    questsButton.GetComponentInChildren<Text>().color = GameTools.CreateColor(16, 170, 67, 255);
                    break;
                case "Shop":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "NORLEREX SHOP";
                    GameTools.GetComponentByName<Image>(shopSkinsButton.gameObject, "Highlight").gameObject.SetActive(true);
                    shopSkinsButton.GetComponentInChildren<Text>().color = GameTools.CreateColor(16, 170, 67, 255);
                    break;
                case "MySkins":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "MY NORLEREX";
                    break;
                case "ShopChests":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "CHESTS";
                    GameTools.GetComponentByName<Image>(shopChestsButton.gameObject, "Highlight").gameObject.SetActive(true);
                    shopChestsButton.GetComponentInChildren<Text>().color = GameTools.CreateColor(16, 170, 67, 255);
                    break;
                case "ShopItems":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "ITEMS";
                    GameTools.GetComponentByName<Image>(shopItemsButton.gameObject, "Highlight").gameObject.SetActive(true);
                    shopItemsButton.GetComponentInChildren<Text>().color = GameTools.CreateColor(16, 170, 67, 255);
                    break;
                case "ShopCoins":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "LUCKY STARS";
                    GameTools.GetComponentByName<Image>(shopCoinsButton.gameObject, "Highlight").gameObject.SetActive(true);
                    shopCoinsButton.GetComponentInChildren<Text>().color = GameTools.CreateColor(16, 170, 67, 255);
                    break;
                case "Profile":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "PROFILE";
                    break;
                case "Leaderboard":
                    GameTools.GetComponentByName<Text>(mainNav, "Heading").text = "LEADERBOARD";
                    break;
            }
        }
    }

    /// <summary>
    /// Adds pulsing earnings badges. Outside Leaderboard it puts one badge under UI's "Coins" and
    /// one under "CHMB": the text is "x3" when a linked NFT id and a pass are both present, the
    /// prefab's own text when only one is, and nothing when neither is. In Leaderboard it decorates
    /// each entry half a second later, judging by the entry's visible icons.
    /// </summary>
    public void DoubleTripleEarnUI()
    {
        if (SceneManager.GetActiveScene().name != "Leaderboard")
        {
            // An existing badge means the badges were already added in this scene, so repeated
            // calls do not stack duplicates.
            if (!GameTools.IsNullOrDefault(GameTools.GetComponentByName<RectTransform>(UI, "x2Boost(Clone)"))) return;

            // Only the presence of the "linked-nft-id" key is tested, never its value.
            if (PlayerPrefs.HasKey("linked-nft-id") && UserTools.HasValleyPass())
            {
                GameObject tripleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "Coins").gameObject.transform);
                tripleCoinsText.GetComponent<Text>().text = "x3";
                PulseObject(tripleCoinsText, 0.25f, 1.22f, 9999);

                GameObject tripleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "CHMB").gameObject.transform);
                tripleCHMBText.GetComponent<Text>().text = "x3";
                PulseObject(tripleCHMBText, 0.25f, 1.22f, 9999);
            }
            else if (PlayerPrefs.HasKey("linked-nft-id"))
            {
                GameObject doubleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "Coins").gameObject.transform);
                PulseObject(doubleCoinsText, 0.25f, 1.22f, 9999);

                GameObject doubleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "CHMB").gameObject.transform);
                PulseObject(doubleCHMBText, 0.25f, 1.22f, 9999);
            }
            else if (UserTools.HasValleyPass())
            {
                GameObject doubleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "Coins").gameObject.transform);
                PulseObject(doubleCoinsText, 0.25f, 1.22f, 9999);

                GameObject doubleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(UI, "CHMB").gameObject.transform);
                PulseObject(doubleCHMBText, 0.25f, 1.22f, 9999);
            }
        }
        else if (SceneManager.GetActiveScene().name == "Leaderboard")
        {
            // Runs after 0.5 s and covers only entries named "LeaderboardEntry(Clone)" that exist
            // at that moment; entries that already carry a badge are skipped.
            GameTools.DoAfter(delegate
            {
                foreach (GameObject entry in GameObject.FindObjectsOfType<GameObject>().Where(obj => obj.name == "LeaderboardEntry(Clone)").ToArray())
                {
                    if (!GameTools.GetComponentByName<RectTransform>(entry, "x2Boost(Clone)"))
                    {
                        // Any one of the four tick icons counts. An entry with an active NFT
                        // border and a tick gets "x3", an entry with only one of the two gets the
                        // prefab text, and an entry with neither gets nothing.
                        bool hasTick = false;
                        if (GameTools.GetComponentByName<RectTransform>(entry, "GreenTick").gameObject.activeSelf) hasTick = true;
                        else if (GameTools.GetComponentByName<RectTransform>(entry, "BlueTick").gameObject.activeSelf) hasTick = true;
                        else if (GameTools.GetComponentByName<RectTransform>(entry, "GoldTick").gameObject.activeSelf) hasTick = true;
                        else if (GameTools.GetComponentByName<RectTransform>(entry, "RedTick").gameObject.activeSelf) hasTick = true;

                        if (GameTools.GetComponentByName<RectTransform>(entry, "NFTBorder").gameObject.activeSelf && hasTick)
                        {
                            GameObject tripleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CoinsLeaderboard").gameObject.transform);
                            tripleCoinsText.GetComponent<Text>().text = "x3";
                            PulseObject(tripleCoinsText, 0.25f, 1.22f, 9999);

                            GameObject tripleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CHMBLeaderboard").gameObject.transform);
                            tripleCHMBText.GetComponent<Text>().text = "x3";
                            PulseObject(tripleCHMBText, 0.25f, 1.22f, 9999);
                        }
                        else if (GameTools.GetComponentByName<RectTransform>(entry, "NFTBorder").gameObject.activeSelf)
                        {
                            GameObject doubleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CoinsLeaderboard").gameObject.transform);
                            PulseObject(doubleCoinsText, 0.25f, 1.22f, 9999);

                            GameObject doubleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CHMBLeaderboard").gameObject.transform);
                            PulseObject(doubleCHMBText, 0.25f, 1.22f, 9999);
                        }
                        else if (hasTick)
                        {
                            GameObject doubleCoinsText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CoinsLeaderboard").gameObject.transform);
                            PulseObject(doubleCoinsText, 0.25f, 1.22f, 9999);

                            GameObject doubleCHMBText = Instantiate(x2BoostPrefab, GameTools.GetComponentByName<RectTransform>(entry, "CHMBLeaderboard").gameObject.transform);
                            PulseObject(doubleCHMBText, 0.25f, 1.22f, 9999);
                        }
                    }
                }
            }, 0.5F);
        }
    }

    /// <summary>
    /// Stops any running countdown before starting one toward reset, so only one coroutine writes
    /// to the timer texts.
    /// </summary>
    public void AirdropClockReset(DateTime reset)
    {
        if (airdropCoroutine != null)
        {
            StopCoroutine(airdropCoroutine);
        }
        airdropCoroutine = StartCoroutine(AirdropClockRoutine(reset));
    }

    private IEnumerator AirdropClockRoutine(DateTime reset)
    {
        Text timer = GameTools.GetComponentByName<Text>(UI, "ResetTimer");
        Text daysText = GameTools.GetComponentByName<Text>(UI, "DaysValue");
        Text hoursText = GameTools.GetComponentByName<Text>(UI, "HoursValue");
        Text minsText = GameTools.GetComponentByName<Text>(UI, "MinutesValue");

        // Loops while the "ResetTimer" text exists and refreshes once per real second. Unity's
        // null check turns true once the object is destroyed, which ends the loop.
        while (timer != null)
        {
            // Uses local time. A target in the past clamps to zero, so the display holds at 00 00
            // 00.
            var timeRemaining = reset - System.DateTime.Now;
            if (timeRemaining < TimeSpan.Zero) timeRemaining = TimeSpan.Zero;
            // Each value is padded to two digits: 5 days, 3 hours and 42 minutes shows "05", "03"
            // and "42". Day counts above 99 show all their digits.
            daysText.text = (timeRemaining.Days < 10 ? "0" : "") + timeRemaining.Days.ToString();
            hoursText.text = (timeRemaining.Hours < 10 ? "0" : "") + timeRemaining.Hours.ToString();
            minsText.text = (timeRemaining.Minutes < 10 ? "0" : "") + timeRemaining.Minutes.ToString();
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// Deletes "tutorial-completed", then loads Main through AsyncLoad.
    /// </summary>
    public void ReShowTutorial()
    {
        PlayerPrefs.DeleteKey("tutorial-completed");
        AsyncLoad("TutButton", "Main");
    }

    /// <summary>
    /// Wires the four starter buttons to SelectStarter. It uses AddListener, so each call adds
    /// another listener to every button.
    /// </summary>
    public void SelectStarterPopup()
    {
        var raidenButton = GameTools.GetComponentByName<Button>(StarterPopup, "RaidenSelectButton");
        var atsuButton = GameTools.GetComponentByName<Button>(StarterPopup, "AtsuSelectButton");
        var namiButton = GameTools.GetComponentByName<Button>(StarterPopup, "NamiSelectButton");
        var mokuButton = GameTools.GetComponentByName<Button>(StarterPopup, "MokuSelectButton");

        raidenButton.onClick.AddListener(delegate
        {
            SelectStarter("raiden", "RaidenSelectButton");
        });
        atsuButton.onClick.AddListener(delegate
        {
            SelectStarter("atsu", "AtsuSelectButton");
        });
        namiButton.onClick.AddListener(delegate
        {
            SelectStarter("nami", "NamiSelectButton");
        });
        mokuButton.onClick.AddListener(delegate
        {
            SelectStarter("moku", "MokuSelectButton");
        });
    }

    /// <summary>
    /// Saves the chosen starter as both "starter" and "current-skin-name" and stores the other
    /// three starters. It then closes the popup, loads Home, hides the loading screen and plays a
    /// reveal on the Player-tagged object half a second later. The choice is also saved through
    /// UserTools.SaveStarter.
    /// </summary>
    public void SelectStarter(string starter, string buttonName)
    {
        // The DoOnce key turns away repeated clicks on the starter buttons.
        if (!GameTools.DoOnce("select-starter-popup"))
        {
            return;
        }

        // If a starter was already stored, this is a change, and GrantSkin runs before the skin is
        // set. A first choice skips GrantSkin and relies on AddOwnedSkin further down.
        var changingStarter = PlayerPrefs.HasKey("starter");

        PlayerPrefs.SetString("starter", starter);
        PlayerPrefs.SetString("current-skin-name", starter);
        if (changingStarter)
        {
            SkinManager.Instance.GrantSkin(starter, false);
        }
        SkinManager.Instance.SetCurrentSkin(starter);

        // The remaining starters are written in a fixed order. For example, choosing "nami" stores
        // raiden, atsu and moku as starter2, starter3 and starter4.
        switch (starter)
        {
            case "raiden":
                PlayerPrefs.SetString("starter2", "atsu");
                PlayerPrefs.SetString("starter3", "nami");
                PlayerPrefs.SetString("starter4", "moku");
                break;
            case "atsu":
                PlayerPrefs.SetString("starter2", "raiden");
                PlayerPrefs.SetString("starter3", "nami");
                PlayerPrefs.SetString("starter4", "moku");
                break;
            case "nami":
                PlayerPrefs.SetString("starter2", "raiden");
                PlayerPrefs.SetString("starter3", "atsu");
                PlayerPrefs.SetString("starter4", "moku");
                break;
            case "moku":
                PlayerPrefs.SetString("starter2", "raiden");
                PlayerPrefs.SetString("starter3", "atsu");
                PlayerPrefs.SetString("starter4", "nami");
                break;
        }

        ShowPopup(StarterPopup, false, 0.06f);

        AsyncLoad(buttonName, "Home");

        AudioManager.Instance.PlaySound("norlerexVoice");
        // Passing show false and offline true marks loading finished and fades the screen out at
        // once, skipping the 3 s minimum, unless LoadingGame is set.
        ShowLoadingScreen(false, true);

        SkinManager.Instance.AddOwnedSkin(starter);
        SkinManager.Instance.SetCurrentSkin(starter);

        // After 0.5 s the Player-tagged object pulses, a splat plays at 0.55 s and a slime burst
        // follows at 1.05 s if the object still exists. A selection haptic plays when vibration is
        // on.
        GameTools.DoAfter(delegate
        {
            GameObject skinObj = GameObject.FindWithTag("Player");
            PulseObject(skinObj, 0.3f, 1.4f, 1, true);

            GameTools.DoAfter(delegate
            {
                if (skinObj)
                {
                    SlimeManager.Instance.SlimeBurst(skinObj.transform.position, true, false);
                }
            }, 0.55f);

            GameTools.DoAfter(delegate
            {
                AudioManager.Instance.PlaySound("splat");
            }, 0.05f);

            if (Vibrate)
            {
                MMVibrationManager.Haptic(HapticTypes.Selection);
            }

        }, 0.5f);

        UserTools.SaveStarter(starter);
        // "RankOuter" is shown once a starter has been chosen.
        GameTools.GetComponentByName<RectTransform>(UI, "RankOuter").gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the title data "message" while the local "times-shown" counter is below
    /// "number-of-shows". Optional keys set the heading and paragraph sizes and the button text and
    /// size. "button-url" and "button-scene" each add an action to OkButton, and OkButton only
    /// closes the popup when both are missing.
    /// </summary>
    void CheckGlobalMessage()
    {
        string message = UserTools.TitleDataValue("message");
        string numberOfShows = UserTools.TitleDataValue("number-of-shows");

        // This single counter key is shared by every global message, so it is not reset when the
        // message text changes.
        int timesShown = PlayerPrefs.GetInt("times-shown");
        // int.Parse throws on a value that is not numeric. A missing count means zero shows, so
        // the message never appears.
        int numShows = numberOfShows != null ? int.Parse(numberOfShows) : 0;
        // For example, with number-of-shows "2" the message is shown while times-shown is 0 and
        // then 1; the counter is stored as 1, then 2, and the message stops appearing.
        if (message != null && timesShown < numShows)
        {
            // Heading
            GameTools.GetComponentByName<Text>(GlobalMessagePopup, "Heading").text = UserTools.TitleDataValue("heading");
            string header_size = UserTools.TitleDataValue("heading-size");
            if (header_size != null)
            {
                GameTools.GetComponentByName<Text>(GlobalMessagePopup, "Heading").fontSize = int.Parse(header_size);
            }

            // Paragraph 
            GameTools.GetComponentByName<Text>(GlobalMessagePopup, "Paragraph").text = UserTools.TitleDataValue("message");
            string para_size = UserTools.TitleDataValue("message-size");
            if (para_size != null)
            {
                GameTools.GetComponentByName<Text>(GlobalMessagePopup, "Paragraph").fontSize = int.Parse(para_size);
            }

            // Button
            string buttonText = UserTools.TitleDataValue("button-text");
            if (buttonText != null)
            {
                GameTools.GetComponentByName<Text>(GlobalMessagePopup, "ButtonText").text = buttonText;
            }

            // Button Text Size
            string buttonTextSize = UserTools.TitleDataValue("button-text-size");
            if (buttonTextSize != null)
            {
                GameTools.GetComponentByName<Text>(GlobalMessagePopup, "ButtonText").fontSize = int.Parse(buttonTextSize);
            }

            // Button URL
            string buttonURL = UserTools.TitleDataValue("button-url");
            // When both a URL and a scene are set, both listeners are added, so OkButton opens the
            // page and loads the scene.
            if (buttonURL != null)
            {
                GameTools.GetComponentByName<Button>(GlobalMessagePopup, "OkButton").onClick.AddListener(delegate
                    {
                        Application.OpenURL(buttonURL);
                    });
            }

            // Button Scene 
            string buttonScene = UserTools.TitleDataValue("button-scene");
            if (buttonScene != null)
            {
                GameTools.GetComponentByName<Button>(GlobalMessagePopup, "OkButton").onClick.AddListener(delegate
                    {
                        SceneManager.LoadScene(buttonScene);
                    });
            }

            // Button Close
            if (buttonScene == null && buttonURL == null)
            {
                GameTools.GetComponentByName<Button>(GlobalMessagePopup, "OkButton").onClick.AddListener(delegate
                  {
                      ShowPopup(GlobalMessagePopup, false);
                  });
            }


            ShowPopup(GlobalMessagePopup, true);
            // The counter is incremented after the popup is shown.
            PlayerPrefs.SetInt("times-shown", timesShown + 1);
        }
    }

    /// <summary>
    /// Per-player version of the global message, read from player data. The show counter is keyed
    /// by messageID, so each new ID starts again from zero.
    /// </summary>
    void CheckUserMessage()
    {
        if (UserTools.PlayerDataValue("messageID") == null)
        {
            return;
        }

        string messageID = UserTools.PlayerDataValue("messageID");
        string numberOfShows = UserTools.PlayerDataValue("messageNumberOfShows");

        string messageTitle = UserTools.PlayerDataValue("messageTitle");
        string messageParagraph = UserTools.PlayerDataValue("messageParagraph");
        string messageTitleSize = UserTools.PlayerDataValue("messageTitleSize");
        string messageParaSize = UserTools.PlayerDataValue("messageParaSize");
        string messageButton = UserTools.PlayerDataValue("messageButton");
        string messageButtonSize = UserTools.PlayerDataValue("messageButtonSize");
        string buttonScene = UserTools.PlayerDataValue("messageScene");
        string buttonURL = UserTools.PlayerDataValue("messageButtonURL");

        int timesShown = PlayerPrefs.GetInt("user-message-" + messageID + "-times-shown");
        // Same parsing rule as the global message: a missing count means zero, so the popup never
        // shows.
        int numShows = numberOfShows != null ? int.Parse(numberOfShows) : 0;
        if (messageID != null && timesShown < numShows)
        {

            // Unlike the global message, the counter is incremented before the popup is filled and
            // shown.
            PlayerPrefs.SetInt("user-message-" + messageID + "-times-shown", timesShown + 1);
            GameTools.GetComponentByName<Text>(UserMessagePopup, "Heading").text = messageTitle;
            if (messageTitleSize != null)
            {
                GameTools.GetComponentByName<Text>(UserMessagePopup, "Heading").fontSize = int.Parse(messageTitleSize);
            }
            GameTools.GetComponentByName<Text>(UserMessagePopup, "Paragraph").text = messageParagraph;
            if (messageParaSize != null)
            {
                GameTools.GetComponentByName<Text>(UserMessagePopup, "Paragraph").fontSize = int.Parse(messageParaSize);
            }
            if (messageButton != null)
            {
                GameTools.GetComponentByName<Text>(UserMessagePopup, "ButtonText").text = messageButton;
            }
            if (messageButtonSize != null)
            {
                GameTools.GetComponentByName<Text>(UserMessagePopup, "ButtonText").fontSize = int.Parse(messageButtonSize);
            }

            if (buttonURL != null)
            {
                GameTools.GetComponentByName<Button>(UserMessagePopup, "OkButton").onClick.AddListener(delegate
                    {
                        Application.OpenURL(buttonURL);
                    });
            }

            if (buttonScene != null)
            {
                GameTools.GetComponentByName<Button>(UserMessagePopup, "OkButton").onClick.AddListener(delegate
                    {
                        SceneManager.LoadScene(buttonScene);
                    });
            }

            if (buttonScene == null && buttonURL == null)
            {
                GameTools.GetComponentByName<Button>(UserMessagePopup, "OkButton").onClick.AddListener(delegate
                  {
                      ShowPopup(UserMessagePopup, false);
                  });
            }
            ShowPopup(UserMessagePopup, true);
        }
    }

    /// <summary>
    /// Opens the tier popup and wires the whole purchase flow. A tier button records ValleyPassTier
    /// and opens the payment method popup. Its Card button starts polling and opens an external
    /// checkout page tagged with the "playfab-id" and tier. Its Crypto button leads through the
    /// currency choice to four duration buttons. All wiring uses OnClick, so the tier clicked last
    /// owns Card and the duration buttons. One poller is created per call and shared by every
    /// handler wired in that call.
    /// </summary>
    public void ValleyPassBuyButton()
    {
        // Setup Valley Pass Poller
        SimpleCurrencyPoller poller = new SimpleCurrencyPoller();

        // Open the VP Tiers Popup
        ShowPopup(VPOptionsPopup, true);
        OnClick(GameTools.GetComponentByName<Button>(VPOptionsPopup, "LearnMore"), () =>
        {
            Application.OpenURL("https://shop.example/valley-pass");
        });

        // Each Crypto click re-registers the two currency buttons. Picking CHMB or USDC stores
        // CryptoType, closes the currency popup and opens the duration popup.
        OnClick(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CryptoButton"), () =>
        {
            ShowPopup(CryptoOptionsPopup, true);
            OnClick(GameTools.GetComponentByName<Button>(CryptoOptionsPopup, "CHMBPaymentButton"), () =>
            {
                CryptoType = "CHMB";
                ShowPopup(CryptoOptionsPopup, false);
                // Open Crypto Option w/ CHMB option chosen
                ShowPopup(VPCryptoOptionsPopup, true);
            });
            OnClick(GameTools.GetComponentByName<Button>(CryptoOptionsPopup, "USDCPaymentButton"), () =>
            {
                CryptoType = "USDC";
                ShowPopup(CryptoOptionsPopup, false);
                // Open Crypto Option w/ USDC option chosen
                ShowPopup(VPCryptoOptionsPopup, true);
            });
        });


        // ***********************************  NOBLE ALL START  ***********************************
        OnClick(GameTools.GetComponentByName<Button>(VPOptionsPopup, "NoblePaymentButton"), () =>
        {
            ValleyPassTier = "noble";
            ShowPopup(VPOptionsPopup, false);

            // Open the Payment Method Popup
            ShowPopup(PaymentMethodPopup, true);


            // ***********************************  NOBLE STRIPE  ***********************************
            OnClick(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton"), () =>
            {

                // The card label is hidden and the "Loading" spinner shown, then polling starts
                // before the checkout page opens.
                if (GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton")) {
                    GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").GetComponentInChildren<Text>(true).gameObject.SetActive(false);
                }
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").gameObject, "Loading").gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();
                                
                // The client reference joins the stored id with the tier suffix; for example, id
                // "ABC" gives "ABC_valley-pass-noble".
                Application.OpenURL("https://buy.stripe.com/YOUR_NOBLE_PAYMENT_LINK?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_valley-pass-noble");

            });

            // NOBLE 1 MONTH
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "1MonthPaymentButton"), () =>
            {
                // The query carries the player id, an item name made of tier and month count (here
                // valley-pass-noble-1) and a price. The page file is CHMB.html only when
                // CryptoType is "CHMB" and USDC.html otherwise.
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-noble-1"
                                    + "&item-price=19.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                // Polling starts right after the page opens. Then the "Icon" child of the
                // same-named button found under UI is hidden and the payment method popup is
                // closed.
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "1MonthPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // NOBLE 3 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "3MonthsPaymentButton"), () =>
            {
                // Same steps as the one-month button; across durations and tiers, only the item
                // name suffix and the price change.
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-noble-3"
                                    + "&item-price=59.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "3MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // NOBLE 6 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "6MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-noble-6"
                                    + "&item-price=119.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "6MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // NOBLE 12 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "12MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-noble-12"
                                    + "&item-price=239.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "12MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

        });
        // ***********************************  NOBLE ALL END  ***********************************


        // ***********************************  HERO ALL START  ***********************************
        OnClick(GameTools.GetComponentByName<Button>(VPOptionsPopup, "HeroPaymentButton"), () =>
        {
            // Hero tier: the same steps as Noble with "hero" item names and prices. Because
            // OnClick replaces handlers, clicking this tier takes over Card and the duration
            // buttons from any tier clicked earlier.
            ValleyPassTier = "Hero";
            ShowPopup(VPOptionsPopup, false);

            // Open the Payment Method Popup
            ShowPopup(PaymentMethodPopup, true);

            // ***********************************  HERO STRIPE  ***********************************
            OnClick(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton"), () =>
            {
                GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").GetComponentInChildren<Text>(true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").gameObject, "Loading").gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();

                Application.OpenURL("https://buy.stripe.com/YOUR_HERO_PAYMENT_LINK?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_valley-pass-hero");
            });

            // HERO 1 MONTH
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "1MonthPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-hero-1"
                                    + "&item-price=39.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "1MonthPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // HERO 3 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "3MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-hero-3"
                                    + "&item-price=119.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "3MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // HERO 6 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "6MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-hero-6"
                                    + "&item-price=239.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "6MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // HERO 12 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "12MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-hero-12"
                                    + "&item-price=479.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "12MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });
        });
        // ***********************************  HERO ALL END  ***********************************


        // ***********************************  KING ALL START  ***********************************
        OnClick(GameTools.GetComponentByName<Button>(VPOptionsPopup, "KingPaymentButton"), () =>
        {
            // King tier: the same flow with "king" item names and prices, replacing earlier tiers'
            // handlers on the shared buttons.
            ValleyPassTier = "King";
            ShowPopup(VPOptionsPopup, false);

            // Open the Payment Method Popup
            ShowPopup(PaymentMethodPopup, true);


            // ***********************************  KING STRIPE  ***********************************
            OnClick(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton"), () =>
            {
                GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").GetComponentInChildren<Text>(true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").gameObject, "Loading").gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();

                Application.OpenURL("https://buy.stripe.com/YOUR_KING_PAYMENT_LINK?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_valley-pass-king");
            });

            // KING 1 MONTH
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "1MonthPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-king-1"
                                    + "&item-price=99.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "1MonthPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // KING 3 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "3MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-king-3"
                                    + "&item-price=299.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "3MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // KING 6 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "6MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-king-6"
                                    + "&item-price=599.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "6MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // KING 12 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "12MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-king-12"
                                    + "&item-price=1199.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "12MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });
        });
        // ***********************************  KING ALL END  ***********************************


        // ***********************************  GOD ALL START  ***********************************
        OnClick(GameTools.GetComponentByName<Button>(VPOptionsPopup, "GodPaymentButton"), () =>
        {
            // God tier: the same flow with "god" item names and prices, replacing earlier tiers'
            // handlers on the shared buttons.
            ValleyPassTier = "God";
            ShowPopup(VPOptionsPopup, false);

            // Open the Payment Method Popup
            ShowPopup(PaymentMethodPopup, true);


            // ***********************************  GOD STRIPE  ***********************************
            OnClick(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton"), () =>
            {
                GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").GetComponentInChildren<Text>(true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(PaymentMethodPopup, "CardButton").gameObject, "Loading").gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();

                Application.OpenURL("https://buy.stripe.com/YOUR_GOD_PAYMENT_LINK?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_valley-pass-god");
            });

            // GOD 1 MONTH
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "1MonthPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-god-1"
                                    + "&item-price=99.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "1MonthPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // GOD 3 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "3MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-god-3"
                                    + "&item-price=1199.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "3MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // GOD 6 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "6MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-god-6"
                                    + "&item-price=2399.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "6MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });

            // GOD 12 MONTHS
            OnClick(GameTools.GetComponentByName<Button>(VPCryptoOptionsPopup, "12MonthsPaymentButton"), () =>
            {
                Application.OpenURL("https://payments.example/web3/payment/" 
                                    + (CryptoType == "CHMB" ? "CHMB" : "USDC") + ".html"
                                    + "?playfab-id=" + PlayerPrefs.GetString("playfab-id")
                                    + "&item-name=valley-pass-god-12"
                                    + "&item-price=4799.99"
                                    + "&logo-url=https://assets.example/img/jj-logo.png"
                                    + "&image-url=https://assets.example/img/Valley-pass-logo-white.png");
                poller.StartPollingAfterPurchase();
                GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<Button>(UI, "12MonthsPaymentButton").gameObject, "Icon").gameObject.SetActive(false);
                ShowPopup(PaymentMethodPopup, false);
            });
        });
        // ***********************************  GOD ALL END  ***********************************
    }

    /// <summary>
    /// Shows MainContent to players without a pass and ActiveContent to pass holders. Both title
    /// data values must parse as integers, or int.Parse throws before either panel changes.
    /// </summary>
    public void ValleyPassPopupState()
    {
        int dailyCoins = int.Parse(UserTools.TitleDataValue("gpDailyCoins"));
        int dailyXP = int.Parse(UserTools.TitleDataValue("gpDailyXP"));

        GameTools.GetComponentByName<RectTransform>(ValleyPassPopup, "MainContent").gameObject.SetActive(!UserTools.HasValleyPass());
        GameTools.GetComponentByName<RectTransform>(ValleyPassPopup, "ActiveContent").gameObject.SetActive(UserTools.HasValleyPass());
    }

    /// <summary>
    /// Shows or hides the loading screen. Showing records the start time, fades in four sounds and
    /// the screen, picks a random tip, and starts the bar and dots coroutines unless a bar is
    /// already animating. Hiding sets LoadingFinished but fades out only when LoadingGame is false
    /// and the call is offline or more than 3 s have passed. Otherwise CompleteLoadingBar calls
    /// this again with show false once the bar fills.
    /// </summary>
    public void ShowLoadingScreen(bool show, bool offline = false)
    {
        // Falls back to the Home scene's screen when none has been set.
        if (!LoadingScreen)
        {
            LoadingScreen = HomeLoadingScreen;
        }
        // The screen is put on the "Player" sorting layer on every call, for both show and hide.
        LoadingScreen.GetComponent<Canvas>().sortingLayerName = "Player";
        var mainInner = GameTools.GetComponentByName<RectTransform>(LoadingScreen, "MainInner").gameObject;
        var bg = GameTools.GetComponentByName<RectTransform>(GameTools.GetComponentByName<RectTransform>(LoadingScreen, "Background").gameObject, "Inner").gameObject;

        MinLoadingTime = 3f;
        if (show)
        {
            TimeStartedLoading = Time.unscaledTime;
            LoadingFinished = false;

            AudioManager.Instance.FadeIn("squish", 0.5f);
            AudioManager.Instance.FadeIn("heal", 0.5f);
            AudioManager.Instance.FadeIn("bubbling", 0.5f);
            AudioManager.Instance.FadeIn("fillingUp", 0.5f);

            // When the game is loading, or on Home before sign-in, the inner content and
            // background fade in along with the screen; signed-out Home switches the root on
            // directly instead of fading it. In every other case only the root fades.
            if (LoadingGame || (ActiveScene == "Home" && !UserTools.UserSignedIn))
            {
                if (!LoadingGame) {
                    LoadingScreen.SetActive(true);
                } else {
                    GameTools.FadeIn(LoadingScreen, 0.4f, false);
                }
                GameTools.FadeIn(mainInner, 0.4f, false);
                GameTools.FadeIn(bg, 0.4f, false);
            }
            else
            {
                GameTools.FadeIn(LoadingScreen, 0.4f, false);
            }

            LoadingScreenTips();

            // AnimateLoadingBar sets LoadingScreenAnimating before its first yield, so a second
            // show during the animation does not start another bar.
            if (!LoadingScreenAnimating)
            {
                StartCoroutine(LoadingScreenDots());
                StartCoroutine(AnimateLoadingBar());
            }
        }
        else
        {
            LoadingFinished = true;

            if (!LoadingGame)
            {
                // For example, a hide requested 1.2 s after showing is neither offline nor past 3
                // s, so nothing fades. The bar then completes, and CompleteLoadingBar's final call
                // passes this check.
                if (offline || Time.unscaledTime - TimeStartedLoading > MinLoadingTime)
                {
                    GameTools.FadeOut(LoadingScreen, 0.4f, false);
                }
            }
        }
    }


    /// <summary>
    /// Fills "Filler" to 70 % over MinLoadingTime, then hands over to CompleteLoadingBar. If
    /// loading is done or the game is loading, the finish takes 2 s; otherwise a slow finish is
    /// stretched over the rest of the sign-in timeout. The loop stops if the screen is destroyed or
    /// hidden.
    /// </summary>
    private IEnumerator AnimateLoadingBar()
    {
        LoadingScreenAnimating = true;
        Image loadingFill = GameTools.GetComponentByName<Image>(LoadingScreen, "Filler");

        float duration = MinLoadingTime;
        bool loading = true;

        while (loading && LoadingScreen != null && LoadingScreen.activeSelf)
        {
            if (Time.unscaledTime - TimeStartedLoading > MinLoadingTime)
            {
                if (LoadingFinished || LoadingGame)
                {
                    loading = false;
                    StartCoroutine(CompleteLoadingBar(2f, false));
                    break;
                }
                else
                {
                    loading = false;
                    // The slow finish lasts SignInErrorTimeout minus 3 s. With a 10 s timeout, the
                    // bar creeps from 0.7 to 1 over 7 s unless loading finishes first.
                    StartCoroutine(CompleteLoadingBar(GameStartController.Instance.SignInErrorTimeout - MinLoadingTime, true));
                    break;
                }

            }
            else
            {
                // For example, 1.5 s into the 3 s minimum gives 1.5 / 3 × 0.7 = 0.35. In this
                // branch the fill peaks at 0.7.
                float percent = ((Time.unscaledTime - TimeStartedLoading) / duration);
                float fillAmount = percent * 0.7f;

                loadingFill.fillAmount = fillAmount;

                if (fillAmount >= 1f)
                {
                    loading = false;
                    StartCoroutine(CompleteLoadingBar(2f, false));
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves the fill from its current value toward 1 at a rate of 1/duration per second, then
    /// hides the loading screen and clears LoadingScreenAnimating.
    /// </summary>
    private IEnumerator CompleteLoadingBar(float duration, bool slowLoad = false)
    {
        Image loadingFill = GameTools.GetComponentByName<Image>(LoadingScreen, "Filler");

        float startPercent = loadingFill.fillAmount;
        var timeStarted = Time.unscaledTime;
        var lerping = true;

        while (lerping && LoadingScreen != null && LoadingScreen.activeSelf)
        {
            // If loading finishes during the slow finish, this coroutine hands over to a 1 s
            // finish that starts from the current fill.
            if (slowLoad && LoadingFinished)
            {
                StartCoroutine(CompleteLoadingBar(1f));
                lerping = false;
                break;
            }

            var timeSinceStarted = Time.unscaledTime - timeStarted;
            // The rate is fixed rather than proportional: starting from 0.7 with a duration of 2,
            // the fill reaches 1.0 after 0.6 s (0.7 + 0.6 / 2).
            var percent = (timeSinceStarted / duration) + startPercent;

            loadingFill.fillAmount = percent;

            if (percent >= 1f)
            {
                lerping = false;
            }

            yield return null;
        }

        // Runs on every exit from the loop, including the exit right after a hand-over.
        ShowLoadingScreen(false);
        LoadingScreenAnimating = false;
    }

    /// <summary>
    /// Bobs an image vertically while the loading screen is active, then puts it back at its
    /// starting position.
    /// </summary>
    private IEnumerator AnimateLoadingBackground(Image bg)
    {
        var initialPos = bg.gameObject.transform.position;

        float floatSpeed = UnityEngine.Random.Range(4f, 7f);

        while (LoadingScreen != null && LoadingScreen.activeSelf)
        {
            // PingPong sweeps 0 to π and its sine gives 0 to 1, plus 10. The image therefore sits
            // 10 to 11 units above its start, rising and falling once every floatSpeed seconds (4
            // to 7 s).
            float pingPongFormula = Mathf.Sin(Mathf.PingPong(Time.unscaledTime * Mathf.PI / floatSpeed, Mathf.PI)) + 10f;
            bg.gameObject.transform.position = new Vector3(bg.gameObject.transform.position.x, initialPos.y + pingPongFormula, bg.gameObject.transform.position.z);
            yield return null;
        }

        if (bg != null) bg.gameObject.transform.position = initialPos;
    }

    /// <summary>
    /// Cycles the "Dots" text through "", ".", "..", "..." every 0.35 s, a 1.4 s cycle, until the
    /// text object is destroyed. DotsRunning keeps this to a single running copy.
    /// </summary>
    private IEnumerator LoadingScreenDots()
    {
        if (DotsRunning)
        {
            yield break;
        }
        DotsRunning = true;

        var numDots = 0;
        var maxDots = 3;
        Text dotsText = GameTools.GetComponentByName<Text>(LoadingScreen, "Dots");
        dotsText.text = "";
        var ogText = dotsText.text;

        while (dotsText != null)
        {
            if (numDots < maxDots)
            {
                dotsText.text += ".";
                numDots++;
            }
            else
            {
                dotsText.text = ogText;
                numDots = 0;
            }
            yield return GameTools.WaitForSecondsUnscaled(0.35f);
        }

        DotsRunning = false;
    }

    private void LoadingScreenTips()
    {
        Text tipText = GameTools.GetComponentByName<Text>(LoadingScreen, "TipText");
        List<string> tips = new List<string>();
        tips.Add("Pros will wait until the max height of a jelly jump before jumping again. This saves fuel!");
        tips.Add("Finding it hard to reach higher jelly walls? Check out the shop for helpful items!");
        tips.Add("Save up your Lucky Stars for the silver & gold jelly tanks and jump further than ever before!");
        tips.Add("Only Valley Pass members have access to the exclusive VIP Norlerex and other awesome benefits!");
        tips.Add("If you go off the left or right of the screen you will appear on the other side!");
        tips.Add("Reach a 100x jelly slurping streak to unlock a headpiece for your Norlerex.");
        tips.Add("Rebounds give serious points, get good or go home!");
        tips.Add("Bounce off a stone block before hitting a boost and all slurps will count as rebounds!");
        tips.Add("Have you unlocked the headpiece at 100x for all Norlerex?");
        tips.Add("You can bounce off the stone blocks, don't worry, this won't break your streak.");
        tips.Add("If you reach a jelly wall without making any mistakes you will earn the \"Perfect Run\" bonus!");
        tips.Add("Tap/click and hold on the screen to enter slow motion. Take your time and work out the best path.");
        tips.Add("Tap in the middle of the screen and drag down. Imagine a slingshot, release to do a jelly jump!");
        tips.Add("Watch out for the choice sections! Left or right? Hopefully you pick the correct one!");
        tips.Add("Dodge obstacles by going off the left or right of the screen!");
        tips.Add("Check out the Shop for rare and exciting new Norlerex!");
        tips.Add("Need more Lucky Stars? Check out the shop, it has options for everyone!");
        tips.Add("Are you feeling lucky? Open a chest and win Lucky Stars, items and maybe even a mythic Norlerex!");
        tips.Add("Complete quests to unlock free Norlerex and other loot. There are heaps to do! Check them regularly.");
        tips.Add("Slurp two or more jelly blobs in one jump to earn a Multi-Slurp. You will earn extra points!");
        tips.Add("Each jelly you slurp increases your Slurp-Streak and your score multiplier!");
        tips.Add("Bounce off a stone block and slurp a jelly blob all in one jump to earn a rebound!");
        tips.Add("The Magnet will attract Lucky Stars and jelly blobs to you so you can focus on dodging obstacles.");
        tips.Add("The Shield will protect you from all obstacles so you can focus on slurping slime.");
        tips.Add("Hitting a Boost will send you flying, grant temporary shield and doesn't use any fuel!");
        tips.Add("The Super Crystal protects you, attracts goodies and puts you on autopilot. Look mum, no hands!");
        tips.Add("Avoid the Cursed Purple Jelly, it will drain half your jelly-tank and break your streak!");
        tips.Add("Slurp jelly to gain fuel. If you run out of fuel you will be in big trouble!");
        tips.Add("Reach the next jelly wall to fill your Jelly-Tank. Each jelly wall is further than the last!");
        tips.Add("You can get double, triple and even quadrupal Jelly-Slurps if you master the controls!");
        tips.Add("Did you know that you can get single, double and even triple rebound slurps!");
        // Random.Range with int arguments excludes the upper bound, so any of the 31 tips can be
        // picked and the index never runs past the list.
        tipText.text = tips[UnityEngine.Random.Range(0, tips.Count)];
    }

    /// <summary>
    /// Marks the game as loading, so the screen fades in with its content and later hide requests
    /// leave it up.
    /// </summary>
    public void ToGameLoadingScreen()
    {
        LoadingGame = true;
        ShowLoadingScreen(true);
    }

    /// <summary>
    /// Instantiates a popup under the game over screen when that screen is active, otherwise under
    /// UI, then hides it and sets its sorting layer. If the popup has a CloseButton, or
    /// buttonIsClose is set, CloseButton, Overlay and optionally "Button" are wired to hide it and
    /// fade out the two ambient sounds.
    /// </summary>
    public GameObject InitPopup(GameObject popupPrefab, string layer = "Player", bool buttonIsClose = false)
    {
        // GameController.Instance is checked for null, but GameOverScreen is read directly, so
        // that screen must be assigned whenever a controller exists.
        var mainUI = (GameController.Instance != null && GameController.Instance.GameOverScreen.activeSelf) ? GameController.Instance.GameOverScreen.transform : UI.transform;
        GameObject popup = Instantiate(popupPrefab, mainUI);
        popup.SetActive(false);
        popup.GetComponent<Canvas>().sortingLayerName = layer;

        if (buttonIsClose || GameTools.GetComponentByName<Button>(popup, "CloseButton") != null)
        {
            // fadeSounds runs once when the popup closes and again 2.5 s later.
            Action fadeSounds = delegate
            {
                AudioManager.Instance.FadeOut("angels3", 0.55f);
                AudioManager.Instance.FadeOut("forest", 0.55f);
            };
            OnClick(GameTools.GetComponentByName<Button>(popup, "CloseButton"), () =>
            {
                ShowPopup(popup, false);
                fadeSounds();
                GameTools.DoAfter(delegate
                {
                    fadeSounds();
                }, 2.5f);
            });
            OnClick(GameTools.GetComponentByName<Button>(popup, "Overlay"), () =>
            {
                ShowPopup(popup, false);
                fadeSounds();
                GameTools.DoAfter(delegate
                {
                    fadeSounds();
                }, 2.5f);
            });
            if (buttonIsClose)
            {
                OnClick(GameTools.GetComponentByName<Button>(popup, "Button"), () =>
                   {
                       ShowPopup(popup, false);
                       fadeSounds();
                       GameTools.DoAfter(delegate
                       {
                           fadeSounds();
                       }, 2.5f);
                   });
            }
        }
        return popup;
    }

    /// <summary>
    /// Plays a two-step character dialogue inside the popup. Scene 1 slides the character in and
    /// raises the speech bubble after 0.4 s. btn1 fades scene 1, replays the same entrance in scene
    /// 2 and pulses btn2, and btn2 runs action. Close fades the popup and, 0.7 s later, resets
    /// scenes, alpha, listeners and interactability, so each opening must call this again.
    /// </summary>
    public void SlimeGirlPopup(GameObject popup, Button btn1, Button btn2, UnityEngine.Events.UnityAction action, bool doScene2 = true, bool sameButtons = false)
    {
        GameObject overlay = GameTools.GetComponentByName<RectTransform>(popup, "Overlay").gameObject;
        GameObject scene1 = GameTools.GetComponentByName<RectTransform>(popup, "Scene1").gameObject;
        // With doScene2 false, no Scene2 is looked up and btn2 starts pulsing at once.
        GameObject scene2 = doScene2 ? GameTools.GetComponentByName<RectTransform>(popup, "Scene2").gameObject : null;
        Button closeButton = GameTools.GetComponentByName<Button>(popup, "CloseButton");

        popup.SetActive(true);

        GameTools.FadeIn(overlay, 0.03f, false);

        GameObject slimeGirl = GameTools.GetComponentByName<RectTransform>(scene1, "SlimeGirl").gameObject;
        GameObject speechBubble = GameTools.GetComponentByName<RectTransform>(scene1, "SpeechBubble").gameObject;

        GameTools.SetAlpha(speechBubble, 0);
        GameTools.FadeIn(slimeGirl, 0.03f, false);

        StartCoroutine(GameTools.MoveInLeft(slimeGirl, 5f, 8f));
        GameTools.DoAfter(delegate
        {
            GameTools.FadeIn(speechBubble, 0.03f, false);
            StartCoroutine(GameTools.MoveUpCoroutine(speechBubble, 5f, 8f, false));
        }, 0.4f);

        if (btn1 != null)
        {
            btn1.onClick.AddListener(delegate
            {
                // btn1 clears its own listeners on its first click, so scene 2 cannot be started
                // twice.
                btn1.onClick.RemoveAllListeners();
                GameTools.FadeOut(scene1, 0.03f, false);
                btn1.interactable = false;

                if (doScene2)
                {
                    scene2.SetActive(true);
                    PulseObject(btn2.gameObject, 0.25f, 1.22f, 99);

                    slimeGirl = GameTools.GetComponentByName<RectTransform>(scene2, "SlimeGirl").gameObject;
                    speechBubble = GameTools.GetComponentByName<RectTransform>(scene2, "SpeechBubble").gameObject;

                    GameTools.SetAlpha(speechBubble, 0);
                    GameTools.FadeIn(slimeGirl, 0.03f, false);

                    StartCoroutine(GameTools.MoveInLeft(slimeGirl, 5f, 8f));
                    GameTools.DoAfter(delegate
                    {
                        GameTools.FadeIn(speechBubble, 0.03f, false);
                        StartCoroutine(GameTools.MoveUpCoroutine(speechBubble, 5f, 8f, false));
                    }, 0.4f);
                }
            });
        }

        if (!doScene2)
        {
            PulseObject(btn2.gameObject, 0.25f, 1.22f, 99);
        }

        btn2.onClick.AddListener(delegate
        {
            AudioManager.Instance.PlaySound("select");
            // sameButtons is true when one button plays both roles, as in InstagramSkinPopup and
            // InviteSkinPopup; btn2's listeners are then left in place.
            if (!sameButtons)
            {
                btn2.onClick.RemoveAllListeners();
            }
            btn2.interactable = false;
            action();
        });

        if (closeButton != null)
        {
            // The close handlers InitPopup put on CloseButton and Overlay are removed, leaving
            // only the CloseButton handler below to close the popup.
            closeButton.onClick.RemoveAllListeners();
            GameTools.GetComponentByName<Button>(popup, "Overlay").onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(delegate
            {
                closeButton.interactable = false;
                GameTools.FadeOutDown(popup, 0.06f, 2f);
                // After 0.7 s, scene 1 is restored, scene 2 hidden, alpha reset (the third
                // argument is false when sameButtons), both buttons cleared and re-enabled, and
                // the close button made usable again.
                GameTools.DoAfter(delegate 
                {
                    scene1.SetActive(true);
                    if (doScene2)
                    {
                        scene2.SetActive(false);
                    }
                    GameTools.SetAlpha(popup, 1, !sameButtons);
                    if (btn1 != null)
                    {
                        btn1.onClick.RemoveAllListeners();
                        btn1.interactable = true;
                    }
                    if (btn2 != null)
                    {
                        btn2.onClick.RemoveAllListeners();
                        btn2.interactable = true;
                    }
                    closeButton.interactable = true;
                }, 0.7f);
            });
        }
    }

    /// <summary>
    /// Starts sign-in through UserTools with both flags set to true.
    /// </summary>
    public void UpgradeToPassport()
    {
        UserTools.SignInAsync(true, true);
    }

    public void InstagramSkinPopup()
    {
        // The Yes button opens an external page, then 30 s later grants the "cat" skin, swaps the
        // spinner for the tick, fires confetti and closes the popup by invoking its close button.
        Button yesButton = GameTools.GetComponentByName<Button>(InstagramPopup, "YesButton");
        Button closeButton = GameTools.GetComponentByName<Button>(InstagramPopup, "CloseButton");
        Image loading = GameTools.GetComponentByName<Image>(InstagramPopup, "Loading");
        Image tick = GameTools.GetComponentByName<Image>(InstagramPopup, "CompletedTick");

        UnityEngine.Events.UnityAction action = delegate
        {
            float timeToReward = 30;

            Application.OpenURL("https://instagram.com/examplegame");

            GameTools.DoAfter(delegate
            {
                SkinManager.Instance.GrantSkin("cat");
                loading.gameObject.SetActive(false);
                tick.gameObject.SetActive(true);

                SpawnGoldConfetti();

                closeButton.onClick.Invoke();
            }, timeToReward);
        };

        SlimeGirlPopup(InstagramPopup, yesButton, yesButton, action, true, true);
    }

    public void InviteSkinPopup()
    {
        // Same flow as InstagramSkinPopup but without opening a page; the "slime" skin is granted
        // after 30 s.
        Button yesButton = GameTools.GetComponentByName<Button>(InvitePopup, "YesButton");
        Button closeButton = GameTools.GetComponentByName<Button>(InvitePopup, "CloseButton");
        Image loading = GameTools.GetComponentByName<Image>(InvitePopup, "Loading");
        Image tick = GameTools.GetComponentByName<Image>(InvitePopup, "CompletedTick");

        UnityEngine.Events.UnityAction action = delegate
        {
            float timeToReward = 30;
            GameTools.DoAfter(delegate
            {
                SkinManager.Instance.GrantSkin("slime");
                loading.gameObject.SetActive(false);
                tick.gameObject.SetActive(true);

                SpawnGoldConfetti();

                closeButton.onClick.Invoke();
            }, timeToReward);
        };

        SlimeGirlPopup(InvitePopup, yesButton, yesButton, action, true, true);
    }

    public void NotEnoughCoins()
    {
        // Plays the fail sound, then runs the dialogue. Next moves to scene 2, and Watch Ad loads
        // the coin shop through GameTools.LoadAsyncScene.
        Button iapButton = GameTools.GetComponentByName<Button>(GetCoinsPopup, "NextButton");
        Button videoButton = GameTools.GetComponentByName<Button>(GetCoinsPopup, "WatchAdButton");

        AudioManager.Instance.PlaySound("fail");

        UnityEngine.Events.UnityAction action = delegate
        {
            StartCoroutine(GameTools.LoadAsyncScene("ShopCoins", videoButton, false));
        };

        SlimeGirlPopup(GetCoinsPopup, iapButton, videoButton, action, true);
    }

    public void FreeChest()
    {
        // Claiming records the free chest as received, clears its ready flag and reports
        // "receivedFreeChest". It then opens a chest without consuming inventory, using the
        // popup's open button as the source.
        Button closeButton = GameTools.GetComponentByName<Button>(FreeChestPopup, "NextButton");
        Button freeChestButton = GameTools.GetComponentByName<Button>(FreeChestPopup, "FreeChestOpenButton");

        UnityEngine.Events.UnityAction action = delegate
        {
            PlayerPrefs.SetString("received-free-chest", "true");
            PlayerPrefs.SetString("free-chest-ready", "false");
            UserTools.PlayFabCall("receivedFreeChest");

            OpenChest(false, true);
        };

        AudioManager.Instance.GirlSaysHi();
        SlimeGirlPopup(FreeChestPopup, closeButton, freeChestButton, action, true);
    }

    public void FreeCoins()
    {
        // Claiming grants 45000 coins, records the claim locally and through "receivedFreeCoins",
        // closes the popup, then starts the shop tutorial and a Lucky Stars burst.
        Button closeButton = GameTools.GetComponentByName<Button>(FreeCoinsPopup, "NextButton");
        Button freeCoinsButton = GameTools.GetComponentByName<Button>(FreeCoinsPopup, "FreeCoinsClaimButton");

        UnityEngine.Events.UnityAction action = delegate
        {
            UserTools.GrantCurrency(45000);
            PlayerPrefs.SetString("received-free-coins", "true");
            PlayerPrefs.SetString("free-coins-ready", "false");
            UserTools.PlayFabCall("receivedFreeCoins");

            ShowPopup(FreeCoinsPopup, false);
            ShopTutorial();
            LuckyStarsBurst();
        };

        AudioManager.Instance.GirlSaysHi();
        SlimeGirlPopup(FreeCoinsPopup, closeButton, freeCoinsButton, action, true);
    }

    public void DoQuestsTutPopup()
    {
        // Once "quests-tut-done" is "true" this returns at once. Confirming stores that flag,
        // clears "quests-tut-ready" and starts QuestsTutorial.
        if (PlayerPrefs.GetString("quests-tut-done") == "true")
        {
            return;
        }

        Button closeButton = GameTools.GetComponentByName<Button>(QuestsTutPopup, "NextButton");
        Button questsTutButton = GameTools.GetComponentByName<Button>(QuestsTutPopup, "QuestsTutOkButton");

        UnityEngine.Events.UnityAction action = delegate
        {
            PlayerPrefs.SetString("quests-tut-ready", "false");
            PlayerPrefs.SetString("quests-tut-done", "true");

            ShowPopup(QuestsTutPopup, false);
            QuestsTutorial();
        };

        AudioManager.Instance.GirlSaysHi();
        SlimeGirlPopup(QuestsTutPopup, closeButton, questsTutButton, action, true);
    }

    /// <summary>
    /// Forces the shop tutorial. Every button under UI except ShopButton gets a fresh empty onClick
    /// event, which drops all its listeners, including ones set in the editor. Those handlers
    /// return only with a scene load. Press animations still play because InitButtons uses
    /// EventTrigger, not onClick. The Shop button's canvas moves to the "Player" layer, and the
    /// pointing hand blinks after 0.5 s.
    /// </summary>
    void ShopTutorial()
    {
        ShopTutActive = true;
        var allButtons = UI.GetComponentsInChildren<Button>();
        foreach (var button in allButtons)
        {
            if (button.name != "ShopButton")
            {
                button.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            }
        }
        GameTools.GetComponentByName<RectTransform>(UI, "ProfileDisplayPic").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(UI, "ShopButton").GetComponent<Canvas>().sortingLayerName = "Player";

        GameTools.FadeIn(GameTools.GetComponentByName<RectTransform>(UI, "ShopTutOverlay").gameObject, 0.03f, false);

        GameTools.DoAfter(delegate
        {
            StartCoroutine(GameTools.BlinkOnOff(GameTools.GetComponentByName<RectTransform>(UI, "ShopTutHand").gameObject, 0.8f));
        }, 0.5f);
    }

    void QuestsTutorial()
    {
        // Same lockdown as ShopTutorial, but it leaves QuestsButton and does not set
        // ShopTutActive.
        var allButtons = UI.GetComponentsInChildren<Button>();
        foreach (var button in allButtons)
        {
            if (button.name != "QuestsButton")
            {
                button.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            }
        }
        GameTools.GetComponentByName<RectTransform>(UI, "ProfileDisplayPic").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(UI, "QuestsButton").GetComponent<Canvas>().sortingLayerName = "Player";

        GameTools.FadeIn(GameTools.GetComponentByName<RectTransform>(UI, "QuestsTutOverlay").gameObject, 0.03f, false);

        GameTools.DoAfter(delegate
        {
            StartCoroutine(GameTools.BlinkOnOff(GameTools.GetComponentByName<RectTransform>(UI, "QuestsTutHand").gameObject, 0.8f));
        }, 0.5f);
    }

    /// <summary>
    /// Consumes one chest unless the player has a pass or consumeChest is false, plays the chest
    /// overlay animation, and loads the OpenChest scene after 1 s.
    /// </summary>
    public void OpenChest(bool consumeChest = true, bool fromTutorial = false)
    {
        // The single & evaluates both sides, but the result is the same as with &&.
        if (!UserTools.HasValleyPass() & consumeChest)
        {
            UserTools.ConsumeItem("chest", 1);
        }

        AudioManager.Instance.PlaySound("pause");
        AudioManager.Instance.PlaySound("chestOpen1");

        // The overlay is instantiated without a parent, then moved under UI, hidden and centred
        // before it fades in.
        GameObject overlay = Instantiate(PreChestOpenPopupPrefab);
        overlay.transform.parent = UI.transform;
        overlay.SetActive(false);

        GameTools.UIElementCenter(overlay);

        Image image = GameTools.GetComponentByName<Image>(overlay, "Image");
        GameTools.FadeIn(overlay, 0.8f, true, false);

        StartCoroutine(GameTools.ZoomObject(image.gameObject, 0.4f, 0, 1.2f, false));

        // Both targets are taken from the image's position before any movement. At 0.5 s the image
        // nudges 1.5 units along +x over 0.4 s; at 0.95 s it sweeps from there to 25 units left of
        // where it started.
        Vector3 leftEnd = new Vector3(image.transform.position.x + 1.5f, image.transform.position.y, image.transform.position.z);
        GameTools.DoAfter(delegate
        {
            GameTools.LerpTransUsingTime(image.transform, image.transform.position, leftEnd, 0.4f, 1, 0f, false, false);
        }, 0.5f);

        Vector3 rightEnd = new Vector3(image.transform.position.x - 25f, image.transform.position.y, image.transform.position.z);
        GameTools.DoAfter(delegate
        {
            if (image != null)
            {
                GameTools.LerpTransUsingTime(image.transform, leftEnd, rightEnd, 0.4f, 1, 0f, false, false);
            }
        }, 0.95f);

        // A free chest from the tutorial reports the popup's button name; otherwise the Open Chest
        // button's name is used. AsyncLoad uses only the scene name either way.
        Button button = !fromTutorial ? OpenChestButton : GameTools.GetComponentByName<Button>(FreeChestPopup, "FreeChestOpenButton");
        GameTools.DoAfter(delegate
        {
            AsyncLoad(button.name, "OpenChest");
        }, 1f);
    }

    /// <summary>
    /// Plays every particle system named "luckyStars" under UI, including inactive ones, then, when
    /// sound is true, calls the Lucky Stars sound with 7.0.
    /// </summary>
    public void LuckyStarsBurst(bool sound = true)
    {
        foreach (var part in UI.gameObject.GetComponentsInChildren<ParticleSystem>(true))
        {
            if (part.name != "luckyStars") continue;

            var main = part.main;
            // Unity only lets main.duration change while a system is stopped, so the 2.5 s
            // duration is set only when it is not playing.
            if (!part.isPlaying) main.duration = 2.5f;

            part.gameObject.SetActive(true);
            part.Play();
        }

        if (sound) AudioManager.Instance.LuckyStars(7.0f);
    }

    /// <summary>
    /// Same as LuckyStarsBurst for systems named "chmbParticles", without sound.
    /// </summary>
    public void CHMBBurst()
    {
        foreach (var part in UI.gameObject.GetComponentsInChildren<ParticleSystem>(true))
        {
            if (part.name != "chmbParticles") continue;

            var main = part.main;
            if (!part.isPlaying) main.duration = 2.5f;

            part.gameObject.SetActive(true);
            part.Play();
        }
    }

    /// <summary>
    /// Plays fireworks and, optionally, cheering, then activates and plays GoldConfetti_V2. In Main
    /// the confetti is first moved 5 units above the camera's height at z 10.
    /// </summary>
    public void SpawnGoldConfetti(bool cheering = true)
    {
        AudioManager.Instance.PlaySound("fireworks1");
        if (cheering) AudioManager.Instance.PlaySound("cheering");

        ParticleSystem confetti = GameTools.GetComponentByName<ParticleSystem>(UI, "GoldConfetti_V2");
        confetti.gameObject.SetActive(true);

        if (ActiveScene == "Main") confetti.transform.position = new Vector3(0, Camera.main.transform.position.y + 5f, 10);

        confetti.Play();
    }

    /// <summary>
    /// Sets interactable on every button under UI, including inactive ones.
    /// </summary>
    public void EnableAllHomeScreenButtons(bool enable = true)
    {
        foreach (var button in UI.GetComponentsInChildren<Button>(true))
        {
            // Enabling affects every button. Disabling skips JoinNowButton and any button directly
            // under "GalacticPassPopup(Clone)", so those keep whatever state they had.
            if (enable || (button.name != "JoinNowButton" && button.transform.parent.gameObject.name != "GalacticPassPopup(Clone)"))
            {
                button.interactable = enable;
            }
        }
    }

    /// <summary>
    /// Only sceneName is used: the scene loads through SceneManager.LoadScene, and buttonName,
    /// hideImage and button have no effect.
    /// </summary>
    public void AsyncLoad(string buttonName, string sceneName, bool hideImage = false, Button button = null)
    {
        SceneManager.LoadScene(sceneName);
    }

    // Promo Codes
    private void CodeFormat(string code)
    {
        // For example, typing "abc1" gives length 4: spaces are stripped to "abc1", the text is
        // set to "abc 1" without notification, the caret moves to the end, and the text is
        // uppercased to "ABC 1". Input shorter than four characters is only uppercased.
        InputField codeInputField = GameTools.GetComponentByName<InputField>(CodesPopup, "InputField");

        if (code.Length >= 4)
        {
            string codeString = code.Replace(" ", "");
            int remainder = codeString.Length - 3;
            codeInputField.SetTextWithoutNotify(codeString.Substring(0, 3) + " " + codeString.Substring(3, remainder));
            codeInputField.caretPosition = codeInputField.text.Length;
        }
        // This assignment is not the WithoutNotify form, so it can raise onValueChanged and run
        // CodeFormat again on the already formatted text.
        codeInputField.text = codeInputField.text.ToUpper();
    }

    /// <summary>
    /// Strips the space and requires exactly six characters; any other length goes straight to
    /// PromoCodeError without a request. A valid code swaps the submit label for a spinner and goes
    /// to UserTools.PromoCode. PromoCodeSuccess and PromoCodeError both restore the label.
    /// </summary>
    private void SubmitPromoCode()
    {
        var CODE_LENGTH = 6;
        string code = GameTools.GetComponentByName<InputField>(CodesPopup, "InputField").text.Replace(" ", "");

        // 0. Check if code is 6 wide, off to backend
        if (code.Length != CODE_LENGTH)
        {
            PromoCodeError();
            return;
        }

        GameTools.GetComponentByName<Text>(CodesPopup, "SubmitText").gameObject.SetActive(false);
        GameTools.GetComponentByName<Image>(CodesPopup, "SubmitLoading").gameObject.SetActive(true);
        UserTools.PromoCode(code);
    }

    /// <summary>
    /// Restores the submit button, clears the input, plays confetti and swaps the codes popup for
    /// the success popup showing itemText. When afterClose is given, closing loads MySkins and then
    /// invokes it; otherwise closing reloads the current scene, as Start's handlers do.
    /// </summary>
    public void PromoCodeSuccess(string itemText, System.Action afterClose = null)
    {
        GameTools.GetComponentByName<Text>(CodesPopup, "SubmitText").gameObject.SetActive(true);
        GameTools.GetComponentByName<Image>(CodesPopup, "SubmitLoading").gameObject.SetActive(false);
        GameTools.GetComponentByName<InputField>(CodesPopup, "InputField").text = "";

        ParticleSystem confetti = GameTools.GetComponentByName<ParticleSystem>(UI, "GoldConfetti_V2");
        confetti.gameObject.SetActive(true);
        confetti.Play();

        ShowPopup(CodesPopup, false);
        GameTools.GetComponentByName<Text>(CodeSuccessPopup, "ItemText").text = itemText;
        ShowPopup(CodeSuccessPopup, true);

        if (afterClose != null)
        {
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "CloseButton"), () =>
            {
                SceneManager.LoadScene("MySkins");
                afterClose?.Invoke();
            });
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "Overlay"), () =>
            {
                SceneManager.LoadScene("MySkins");
                afterClose?.Invoke();
            }
            );
        }
        else
        {
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "CloseButton"), () =>
            {
                SceneManager.LoadScene(ActiveScene);
            });
            OnClick(GameTools.GetComponentByName<Button>(CodeSuccessPopup, "Overlay"), () =>
            {
                SceneManager.LoadScene(ActiveScene);
            });
        }
    }

    /// <summary>
    /// Restores the submit label, empties the field, plays the fail sound and shakes the field.
    /// </summary>
    public void PromoCodeError()
    {
        GameTools.GetComponentByName<Text>(CodesPopup, "SubmitText").gameObject.SetActive(true);
        GameTools.GetComponentByName<Image>(CodesPopup, "SubmitLoading").gameObject.SetActive(false);
        InputField inputField = GameTools.GetComponentByName<InputField> (CodesPopup, "InputField");
        inputField.text = "";
        AudioManager.Instance.PlaySound("fail");
        ShakeObject(inputField.gameObject, 0.3f);
    }

    // Settings popup
    private async Task OpenSettingsAsync()
    {
        // Syncs the sound and music toggles to the current mute state without firing their
        // handlers. It then shows the passport id or the PlayFab id, writes a shortened wallet
        // address if one is stored, opens settings, and for passport users swaps RateUsButton for
        // a disabled RateUsButton2.
        SoundsToggle.SetIsOnWithoutNotify(!AudioManager.Instance.IsSoundMuted());
        MusicToggle.SetIsOnWithoutNotify(!AudioManager.Instance.IsMusicMuted());

        // Change user ID & Wallet Address to Passport
        if (PlayerPrefs.GetString("passport-logged-in") == "true") {
            GameTools.GetComponentByName<Text>(SettingsPopup, "UserID").text = "ID: " + PlayerPrefs.GetString("passport-id");
        }
        else {
            GameTools.GetComponentByName<Text>(SettingsPopup, "UserID").text = "ID: " + UserTools.PlayFabID;
        }

        // Shorten wallet address 
        if (PlayerPrefs.HasKey("passport-external-wallet"))
        {
            string passportWalletFull = PlayerPrefs.GetString("passport-external-wallet");
            // For example, a 42-character address keeps its first 10 characters, then "...", then
            // its last 10. Substring needs the stored address to be at least 10 characters long.
            string passportWallet = passportWalletFull.Substring(0, 10) + "..." + passportWalletFull.Substring(passportWalletFull.Length - 10, 10);
            GameTools.GetComponentByName<Text>(SettingsPopup, "Wallet").text = "Wallet: " + passportWallet;

        }

        ShowPopup(SettingsPopup);
        if (PlayerPrefs.GetString("passport-logged-in") == "true") {
            GameTools.GetComponentByName<Button>(UI, "RateUsButton").gameObject.SetActive(false);
            GameTools.GetComponentByName<Button>(UI, "RateUsButton2").gameObject.SetActive(true);
            GameTools.GetComponentByName<Button>(UI, "RateUsButton2").interactable = false;
        }
    }

    /// <summary>
    /// Mutes or unmutes through AudioManager, then refreshes the sound icon through
    /// GameStartController; SetMusic follows the same pattern for music.
    /// </summary>
    private void SetSounds(bool unMute)
    {
        if (unMute)
        {
            AudioManager.Instance.UnMuteSounds();
        }
        else
        {
            AudioManager.Instance.MuteSounds();
        }
        GameStartController.Instance.UpdateSoundIcon();
    }

    private void SetMusic(bool unMute)
    {
        if (unMute)
        {
            AudioManager.Instance.UnMuteMusic();
        }
        else
        {
            AudioManager.Instance.MuteMusic();
        }
        GameStartController.Instance.UpdateSoundIcon();
    }

    /// <summary>
    /// Stored as "true"/"false" strings, the form Start reads back; SetRightHanded does the same
    /// for "rightHanded".
    /// </summary>
    private void SetVibration(bool vibrate)
    {
        if (vibrate)
        {
            PlayerPrefs.SetString("vibrate", "true");
            Vibrate = true;
        }
        else
        {
            PlayerPrefs.SetString("vibrate", "false");
            Vibrate = false;
        }
    }

    private void SetRightHanded(bool rh)
    {
        if (rh)
        {
            PlayerPrefs.SetString("rightHanded", "true");
            isRightHanded = true;
        }
        else
        {
            PlayerPrefs.SetString("rightHanded", "false");
            isRightHanded = false;
        }
    }

    /// <summary>
    /// Runs every frame once the inventory is ready. It sets the chest badge on the Home chest
    /// button, hidden for pass holders and for zero chests, the "You own N chest(s)" text, which
    /// label the Open Chest button shows, and what that button does.
    /// </summary>
    private void UpdateChestsCount()
    {
        if (!UserTools.InventoryReady) return;

        var chestCount = UserTools.GetItemCount("chest");

        if (HomeChestButton != null)
        {
            Button count = GameTools.GetComponentByName<Button>(HomeChestButton.gameObject, "ChestCount");
            count.gameObject.SetActive(!UserTools.HasValleyPass() && chestCount > 0);
            // "n0" adds group separators and drops decimals; for example, 1234 becomes "1,234" in
            // an English culture.
            count.GetComponentInChildren<Text>(true).text = chestCount.ToString("n0");
        }

        if (OpenChestButton != null)
        {
            // "chest" for exactly 1, "chests" for 0 and for 2 or more.
            var s = chestCount == 1 ? "" : "s";
            var ownedLocalPos = GameTools.GetComponentByName<Text>(UI, "QtyOwned").transform.localPosition;

            GameTools.GetComponentByName<Text>(UI, "QtyOwned").text = "You own " + chestCount.ToString() + " chest" + s;
            // While the button is disabled during an opening, the standard label is forced on and
            // the video option off.
            if (OpenChestButton.interactable)
            {
                GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "standardText").gameObject.SetActive(UserTools.HasValleyPass() || chestCount != 0);
                GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "videoCont").gameObject.SetActive(!UserTools.HasValleyPass() && chestCount == 0);
            }
            else
            {
                GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "standardText").gameObject.SetActive(true);
                GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "videoCont").gameObject.SetActive(false);
            }

            // Re-registered every frame, and OnClick replaces the previous handler. With no pass
            // and no chests, a tap triggers PurchaseButton if it is active, otherwise
            // WatchAdButton. In every other case the button disables itself and opens a chest.
            if (!UserTools.HasValleyPass() && chestCount < 1)
            {
                OnClick(OpenChestButton, () =>
                {
                    if (GameTools.GetComponentByName<Button>(UI, "PurchaseButton").gameObject.activeSelf) 
                    {
                        GameTools.GetComponentByName<Button>(UI, "PurchaseButton").onClick.Invoke();
                    } else {
                        GameTools.GetComponentByName<Button>(UI, "WatchAdButton").onClick.Invoke();
                    }
                });
            }
            else
            {
                OnClick(OpenChestButton, () =>
                {
                    OpenChestButton.interactable = false;
                    OpenChest();
                });
            }
        }
    }

    /// <summary>
    /// Enabling makes the button interactable, shows both labels and hides the spinner; disabling
    /// does the reverse. While the button is interactable, UpdateChestsCount corrects the labels on
    /// the next frame.
    /// </summary>
    public void EnableOpenChestsButton(bool enable = true)
    {
        if (OpenChestButton == null) return;
        OpenChestButton.interactable = enable;
        GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "standardText").gameObject.SetActive(enable);
        GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "videoCont").gameObject.SetActive(enable);
        GameTools.GetComponentByName<RectTransform>(OpenChestButton.gameObject, "Loading").gameObject.SetActive(!enable);
    }

    /// <summary>
    /// Works only in Home with the inventory ready, and once per Start. It shows the quests badge
    /// with the claimable count when that count is above zero.
    /// </summary>
    void UpdateQuestsCount()
    {
        if (!UserTools.InventoryReady || ActiveScene != "Home") return;
        if (QuestCountUpdate) return;

        QuestCountUpdate = true;

        var claimableCount = QuestsManager.Instance.NumberOfClaimableQuests();
        Button count = GameTools.GetComponentByName<Button>(UI, "QuestsCount");
        count.gameObject.SetActive(claimableCount > 0);
        count.GetComponentInChildren<Text>(true).text = claimableCount.ToString("n0");
    }

    /// <summary>
    /// Fades the popup in upward or out downward and sets PopupOpen. The popup's name is used as a
    /// DoOnce key and cleared fadeTime + 0.5 s later (0.56 s for the default), so further calls for
    /// the same popup within that window are ignored. Calling show and then hide at once drops the
    /// hide.
    /// </summary>
    public void ShowPopup(GameObject popup, bool show=true, float fadeTime = 0.06f)
    {
        if (GameTools.DoOnce(popup.name))
        {

            if (show)
            {
                PopupOpen = true;
                GameTools.FadeInUp(popup, fadeTime, 2f);
            }
            else
            {
                PopupOpen = false;
                GameTools.FadeOutDown(popup, fadeTime, 2f);
            }

            GameTools.DoAfter(delegate
            {
                // A scene load may destroy the popup during the wait, so its name is read only if
                // it still exists.
                if (popup != null)
                {
                    GameTools.RemoveFromDoOnce(popup.name);
                }
            }, fadeTime + 0.5f);
        }
    }

    /// <summary>
    /// Attaches call to a pointer event through an EventTrigger. Each call appends a new entry, so
    /// registering twice runs call twice.
    /// </summary>
    public void AddObjectEventListener(GameObject obj, EventTriggerType type, UnityAction call)
    {
        if (obj.GetComponent<EventTrigger>() == null)
        {
            obj.AddComponent<EventTrigger>();
        }

        // An object without an Image gets a fully transparent one plus a GraphicRaycaster, so it
        // can receive pointer events.
        if (obj.GetComponent<Image>() == null)
        {
            obj.AddComponent<Image>();
            obj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            obj.AddComponent<GraphicRaycaster>();
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        entry.callback.AddListener((e) => call());

        obj.GetComponent<EventTrigger>().triggers.Add(entry);
    }

    // Button animations
    public void InitButtons(GameObject mainUI = null)
    {
        // For each button under mainUI, or under UI when mainUI is null, including inactive ones,
        // adds press handlers. PointerDown shrinks the button, plays the click sound and, with
        // Vibrate on, a haptic, all only while it is interactable; PointerUp marks its
        // ShrunkenButtons entry as released.
        GameObject objectToAdd = mainUI != null ? mainUI : UI;
        // Contains on one string is a substring test, so a button named "Skin" or "Page" is
        // skipped as well as the three listed names.
        string blacklist = "RarityBadge SkinPage InnerCompleted";
        foreach (var button in objectToAdd.GetComponentsInChildren<Button>(true))
        {
            if (!blacklist.Contains(button.name))
            {
                AddObjectEventListener(button.gameObject, EventTriggerType.PointerDown, () => {
                  if(button.interactable){ ShrinkButton(button.gameObject); }
                });
                // PointerUp replaces the pair with a false value rather than removing it;
                // ShrinkRoutine waits for that value before scaling back up.
                AddObjectEventListener(button.gameObject, EventTriggerType.PointerUp, () => {
                  if (ShrunkenButtons.Exists(x => x.Key == button.gameObject.GetInstanceID())) {
                    ShrunkenButtons.Remove(ShrunkenButtons.Find(x => x.Key == button.gameObject.GetInstanceID()));
                    ShrunkenButtons.Add(new KeyValuePair<int, bool>(button.gameObject.GetInstanceID(), false));
                  }
                });
                AddObjectEventListener(button.gameObject, EventTriggerType.PointerDown, () => {
                    if(button.interactable){ AudioManager.Instance.PlaySound("click"); }
                });
                AddObjectEventListener(button.gameObject, EventTriggerType.PointerDown, () => {
                    if(Vibrate && button.interactable){ MMVibrationManager.Haptic(HapticTypes.Selection); }
                });
            }
        }
    }
    /// <summary>
    /// Loads the coin shop directly with SceneManager.LoadScene.
    /// </summary>
    public void ShopCoins(){
        SceneManager.LoadScene("ShopCoins");
    }

    public void ShakeButton(Button button, float intensity = 0.3f)
    {
        StartCoroutine(ShakeButtonRoutine(button, intensity));
    }

    /// <summary>
    /// Jitters the button's x position by a random offset scaled by intensity, lowering the
    /// intensity by 0.01 each frame, then restores the original position. An intensity of 0.3 lasts
    /// 30 frames.
    /// </summary>
    private IEnumerator ShakeButtonRoutine(Button button, float intensity)
    {
        if (!shakingButtons.Contains(button.GetInstanceID()))
        {
            shakingButtons.Add(button.GetInstanceID());
            Vector3 originPosition = button.transform.position;
            Quaternion originRotation = button.transform.rotation;
            float shake_decay = 0.01f;
            float temp_shake_intensity = intensity;

            while (button != null && temp_shake_intensity > 0)
            {
                Vector3 newPos = new Vector3(originPosition.x + (UnityEngine.Random.insideUnitSphere.x * temp_shake_intensity),
                                             originPosition.y,
                                             originPosition.z);

                button.transform.position = newPos;
                temp_shake_intensity -= shake_decay;

                yield return null;

            }
            if (button != null) button.transform.position = originPosition;

            shakingButtons.Remove(button.GetInstanceID());
        }
    }

    public void ShakeObject(GameObject obj, float intensity = 0.3f)
    {
        // Same shake as ShakeButton for any GameObject; PromoCodeError uses it on the input field.
        StartCoroutine(ShakeObjectRoutine(obj, intensity));
    }

    private IEnumerator ShakeObjectRoutine(GameObject obj, float intensity)
    {
        if (!shakingObjs.Contains(obj.gameObject.GetInstanceID()))
        {
            shakingObjs.Add(obj.gameObject.GetInstanceID());
            Vector3 originPosition = obj.transform.position;
            Quaternion originRotation = obj.transform.rotation;
            float shake_decay = 0.01f;
            float temp_shake_intensity = intensity;

            while(obj != null && temp_shake_intensity > 0)
            {
                Vector3 newPos = new Vector3(originPosition.x + (UnityEngine.Random.insideUnitSphere.x * temp_shake_intensity),
                                             originPosition.y,
                                             originPosition.z);

                obj.transform.position = newPos;
                temp_shake_intensity -= shake_decay;

                yield return null;
            }
            if (obj != null)
            {
                obj.transform.position = originPosition;
            }

            shakingObjs.Remove(obj.gameObject.GetInstanceID());
        }
    }

    public void ShrinkButton(GameObject obj, float shrinkTo = 0.87f, float duration = 0.12f)
    {
        // Starts a press shrink only when the object has no ShrunkenButtons entry, so holding the
        // button or repeated PointerDown events cannot stack shrinks.
        if (!ShrunkenButtons.Exists(x => x.Key == obj.gameObject.GetInstanceID()) && obj != null)
        {
            StartCoroutine(ShrinkRoutine(obj, shrinkTo, duration));
        }
    }

    /// <summary>
    /// Runs in three phases. First it eases x and y to shrinkTo over duration, keeping z. Then it
    /// waits while the entry says the button is held. Finally it eases back and removes the entry.
    /// With the defaults, a scale of 1 becomes 0.87 in 0.12 s.
    /// </summary>
    private IEnumerator ShrinkRoutine(GameObject obj, float shrinkTo, float duration)
    {
        ShrunkenButtons.Add(new KeyValuePair<int, bool>(obj.gameObject.GetInstanceID(), true));
        float timeStartedLerping = Time.unscaledTime;
        bool lerping = true;

        var startScale = obj.transform.localScale;
        while (lerping && obj != null)
        {
            var timeSinceStarted = Time.unscaledTime - timeStartedLerping;
            var percent = timeSinceStarted / duration;
            obj.transform.localScale = Vector3.Lerp(startScale, new Vector3(startScale.x * shrinkTo, startScale.y * shrinkTo, startScale.z),
                GameTools.EaseOutQuad(percent));

            if (percent >= 1f)
            {
                lerping = false;
            }

            yield return null;
        }

        // Find returns a default pair whose value is false when no entry exists, so a missing
        // entry also ends the wait.
        while (ShrunkenButtons.Find(x => x.Key == obj.gameObject.GetInstanceID()).Value)
        {
            yield return null;
        }

        timeStartedLerping = Time.unscaledTime;
        lerping = true;
        while (lerping && obj != null)
        {
            var timeSinceStarted = Time.unscaledTime - timeStartedLerping;
            var percent = timeSinceStarted / (duration);

            // Each frame lerps from the current scale rather than a fixed start, so the return
            // closes in faster than the shrink. The scale is set exactly to startScale at the end.
            obj.transform.localScale = Vector3.Lerp(obj.transform.localScale, startScale, GameTools.EaseOutQuad(percent));

            if (percent >= 1f)
            {
                lerping = false;
            }

            yield return null;
        }

        ShrunkenButtons.Remove(ShrunkenButtons.Find(x => x.Key == obj.gameObject.GetInstanceID()));
        if (obj != null)
        {
            obj.transform.localScale = startScale;
        }
    }

    public void PulseObject(GameObject obj, float pulseTime = 0.25f, float pulseScale = 1.22f, int loops = 1, bool bounce = false)
    {
        // Starts a pulse: pulseTime is the seconds to swell, pulseScale the size factor, loops the
        // number of repetitions, and bounce a slower, bouncing return.
        StartCoroutine(PulseObjectRoutine(obj, pulseTime, pulseScale, loops, bounce));
    }

    /// <summary>
    /// Each loop resets the scale, eases x and y up by pulseScale, then returns over pulseTime with
    /// ease in-out, or over 2.5 × pulseTime with a bounce. Pulses with more than one loop pause 0.8
    /// s between loops, and every pulse ends at the start scale.
    /// </summary>
    private IEnumerator PulseObjectRoutine(GameObject obj, float pulseTime, float pulseScale, int loops, bool bounce)
    {
        if (obj != null && !pulsingObjs.Contains(obj.gameObject.GetInstanceID()))
        {
            pulsingObjs.Add(obj.gameObject.GetInstanceID());
            Vector2 startScale = obj.transform.localScale;
            // Start and end scales are captured once, so every loop repeats the same sizes even if
            // something else changes the scale during a pulse.
            Vector2 endScale = new Vector2(obj.transform.localScale.x * pulseScale,
                                           obj.transform.localScale.y * pulseScale);
            for (int i = 0; i < loops; i++)
            {
                if (obj == null)
                {
                    break;
                }
                obj.transform.localScale = startScale;
                float timeStartedLerping = Time.unscaledTime;
                bool lerping = true;
                bool swell = true;
                while (lerping && obj != null)
                {
                    float timeSinceStarted = Time.unscaledTime - timeStartedLerping;
                    // For example, a pulseTime of 0.25 with bounce takes 0.25 s to swell and 0.625
                    // s to settle back.
                    var percent = (!swell && bounce) ? timeSinceStarted / (pulseTime * 2.5f) : timeSinceStarted / pulseTime;

                    if (swell)
                    {
                        obj.transform.localScale = Vector2.Lerp(startScale, endScale, GameTools.EaseInOutQuad(percent));
                    }
                    else if (!bounce)
                    {
                        obj.transform.localScale = Vector2.Lerp(endScale, startScale, GameTools.EaseInOutQuad(percent));
                    }
                    else
                    {
                        obj.transform.localScale = Vector2.Lerp(endScale, startScale, GameTools.EaseOutBounce(0f, 1f, percent));
                    }

                    if (percent >= 1f)
                    {
                        timeStartedLerping = Time.unscaledTime;
                        if (!swell)
                        {
                            lerping = false;
                        }
                        swell = false;
                    }

                    yield return null;
                }
                if (loops > 1)
                {
                    yield return new WaitForSecondsRealtime(0.8f);
                }
            }
            if (obj != null)
            {
                obj.transform.localScale = startScale;
            }
            pulsingObjs.Remove(obj.gameObject.GetInstanceID());
        }
    }

    /// <summary>
    /// From Home or OpenChest the back key does nothing; anywhere else it loads Home through
    /// GameTools.LoadAsyncScene.
    /// </summary>
    public void BackButton()
    {
        if (ActiveScene == "Home" || ActiveScene == "OpenChest") return;

        StartCoroutine(GameTools.LoadAsyncScene("Home", null, true));
    }

    public void OnClick(Button button, UnityEngine.Events.UnityAction call)
    {
        if (button != null)
        {
            // Null buttons are ignored. Clearing first makes each registration replace any
            // handlers added earlier from script, while listeners set in the editor are left
            // untouched by RemoveAllListeners.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate { call(); });
        }
    }

}
