/*
 * Keeps the player's XP and level, turns them into rank names, tier badges and animated progress
 * bars, and builds the Profile and Leaderboard scenes, including username editing and a linked NFT
 * used as the profile picture. A single persistent instance survives scene loads, and on every
 * load Start runs InitScenes, which sets up only the active scene and looks up its UI objects by
 * name. XP flows from AddXP through CalcLevelFromXP into ShowXPNotification and a chain of
 * AnimateProgressBar coroutines, one per level gained, which may end in TierUp. Leaderboard rows
 * handed to PopulateLeaderboardAsync become per-board lists of GameObjects that ShowLeaderboard
 * reuses, after which the view is scrolled to the current user's row. Much shared state lives in
 * PlayerPrefs keys such as linked-nft-id, username-login and the username-change counter, which
 * several methods read and write.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static UserTools;


/// <summary>
/// Singleton MonoBehaviour. Most methods expect the current scene's UI root to be reachable, either
/// in the UI field or through UIManager.Instance.UI, when they run.
/// </summary>
public class RankManager : MonoBehaviour
{
    // Manager
    [HideInInspector]
    public static RankManager Instance;


    /// <summary>
    /// ShowXPNotification instantiates this on each XP gain. The live copy is kept in Notification,
    /// and TierUp and AnimateProgressBar also read from it.
    /// </summary>
    public GameObject XPNotificationPrefab;

    /// <summary>
    /// TierUp clones this through UIManager.InitPopup and keeps the copy in RankUpPopup.
    /// </summary>
    public GameObject RankUpPopupPrefab;

    /// <summary>
    /// Badge sprites in tier order. TierImageIndex picks one per 25 levels, and levels past the end
    /// reuse the last sprite.
    /// </summary>
    public Sprite[] Badges;

    // Leaderboard
    public GameObject LeaderboardEntryPrefab;


    // Rank Manager
    private GameObject Notification;
    /// <summary>
    /// Popup from the most recent TierUp call; each new tier replaces it.
    /// </summary>
    private GameObject RankUpPopup;

    /// <summary>
    /// Cumulative XP counted from level 0. initRankManager loads it and AddXP raises it, then
    /// recomputes Level from the new total.
    /// </summary>
    private int XP;

    /// <summary>
    /// Current level. AddXP derives it from XP, and the rank name, badge and bar bounds all derive
    /// from it.
    /// </summary>
    private int Level;

    private float NumRanks = 4f;

    /// <summary>
    /// Tiers per rank. Multiplied by TierSize, it gives 100 levels per rank in RankName and
    /// TierFromLevel.
    /// </summary>
    private float NumTiers = 4f;

    /// <summary>
    /// Levels per tier and per badge. AnimateProgressBar calls TierUp when a level-up lands on a
    /// multiple of this value.
    /// </summary>
    private float TierSize = 25f;

    /// <summary>
    /// Flat XP part of every level in CalcLevelCost.
    /// </summary>
    private int LevelCost = 25;

    /// <summary>
    /// Extra cost that grows with the level being left: going from level i to i+1 costs LevelCost +
    /// LevelCostGrowth × i. For example, 0→1 costs 25 and 1→2 costs 30.
    /// </summary>
    private int LevelCostGrowth = 5;

    /// <summary>
    /// Shared by the Profile bar and the XP notification bar. Every start first stops the previous
    /// routine, so only one animation writes to a bar at a time.
    /// </summary>
    private Coroutine ProgressBarRoutine;

    /// <summary>
    /// The object tagged MainUI, found by InitProfileScene or InitLeaderboardScene. Profile and
    /// leaderboard lookups search beneath it.
    /// </summary>
    private GameObject UI;

    // NFT

    public Sprite LinkedNFTSprite;

    // Leaderboard
    public Dictionary<string, Sprite> LeaderboardLinkedNFTs = new Dictionary<string, Sprite>();

    // Score
    private int LastSubmittedScore = 0;

    // Ranking
    public const string WEEKLY_LEADERBOARD = "Weekly Highscores";
    /// <summary>
    /// The three board names act as the identifiers passed to UserTools. They are also compared to
    /// choose the cached list, button tint, reset time and user position for a board.
    /// </summary>
    public const string MONTHLY_LEADERBOARD = "Monthly Highscores";
    public const string GLOBAL_LEADERBOARD = "Global Highscores";

    /// <summary>
    /// Rows requested per board. It is also the list index where DisplayUserOutsideOfLeaderboard
    /// appends its two rows, and the cut-off that decides whether the user's position can be
    /// scrolled to directly.
    /// </summary>
    public const int NUM_LEADERBOARD_ENTRIES = 100;

    // Leaderboard
    public Button WeeklyLeaderboardButton;

    public Button MonthlyLeaderboardButton;

    public Button GlobalLeaderboardButton;

    public Button LeaderboardHomeButton;

    /// <summary>
    /// The player's 1-based weekly row, or 9999 when not found. PopulateLeaderboardAsync puts 9999
    /// back if the value has become 0.
    /// </summary>
    public int WeeklyLeaderboardPos = 9999;

    /// <summary>
    /// The countdown coroutine now running. LeaderboardResetClock stops it before starting another,
    /// so two timers never write the same texts.
    /// </summary>
    private Coroutine _LBRCRoutine;

    /// <summary>
    /// Set once the shown board has scrolled to the user, which makes later scroll requests return.
    /// Each board button clears it so the next board scrolls again.
    /// </summary>
    public bool positionScrolledTo;

    /// <summary>
    /// LeaderboardEntryHighlight keeps flashing while this is true. ScrollToLeaderboardPos clears
    /// it when the scroll has finished.
    /// </summary>
    private bool HighlightEntry;

    // Entry Indexes
    [HideInInspector]
    public const int LEADERBOARD_SKIN_INDEX = 0;

    /// <summary>
    /// Column positions in each leaderboard row's string array, read through GetField. A row
    /// shorter than an index gets that column's fallback value, which is how the five-column
    /// placeholder rows still render.
    /// </summary>
    [HideInInspector]
    public const int LEADERBOARD_LEVEL_INDEX = 1;

    [HideInInspector]
    public const int LEADERBOARD_POS_INDEX = 2;

    [HideInInspector]
    public const int LEADERBOARD_SCORE_INDEX = 3;

    [HideInInspector]
    public const int LEADERBOARD_NAME_INDEX = 4;

    [HideInInspector]
    public const int LEADERBOARD_TICK_INDEX = 5;

    [HideInInspector]
    public const int LEADERBOARD_SHINY_INDEX = 6;

    [HideInInspector]
    public const int LEADERBOARD_HEADPIECE_INDEX = 7;

    [HideInInspector]
    public const int LEADERBOARD_STARS_INDEX = 8;

    [HideInInspector]
    public const int LEADERBOARD_CHMB_INDEX = 9;

    [HideInInspector]
    public const int LEADERBOARD_LINKED_NFT_INDEX = 10;

    [HideInInspector]
    public const int LEADERBOARD_LINKED_NFT_ID_INDEX = 11;

    /// <summary>
    /// Cached row GameObjects for each board. Each is null until PopulateLeaderboardAsync first
    /// adds to it, and InitLeaderboardScene resets all three to null.
    /// </summary>
    private List<GameObject> WeeklyLeaderboardList;

    private List<GameObject> MonthlyLeaderboardList;

    private List<GameObject> GlobalLeaderboardList;

    // Profile
    private string badWordsTitle;

    /// <summary>
    /// Together with badWordsTitle, holds the heading and paragraph read from each newly created
    /// popup in ProfilePopup.
    /// </summary>
    private string badWordsPara;

    /// <summary>
    /// Applied both to the input field's character limit and to the length loop in
    /// GenerateUsername.
    /// </summary>
    private int UsernameMaxLen = 14;

    private GameObject EditUsernameCont;

    private InputField UsernameInput;

    private Button UsernameEditButton;

    private Button UsernameInputButton;

    private Button UsernameInputSubmit;

    private GameObject UsernameInputLoading;

    /// <summary>
    /// True from the moment a changed name is sent until UsernameChangeSuccess,
    /// UsernameAlreadyTaken, UsernameServiceDown or BadWordsWarningPopup clears it. SubmitUsername
    /// ignores calls while it is set.
    /// </summary>
    public bool UsernameSubmitting;

    public GameObject ProfilePicPrefab;

    /// <summary>
    /// Total number of username edits allowed, compared with the PlayerPrefs counter stored under
    /// UsernameChangesKey.
    /// </summary>
    private int MaxUsernameChanges = 3;

    private string UsernameChangesKey = "username-changes";

    public RuntimeAnimatorController ShinyAnimator;

    /// <summary>
    /// Latch in UsernameEnterSubmit that lets a held Enter key submit only once.
    /// </summary>
    private bool AllowEnter = true;

    // Main Methods
    private void Awake() 
    {       
        // Standard singleton: the first instance claims Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // Moved to the scene root because DontDestroyOnLoad only applies to root GameObjects.
        transform.parent = null;

        DontDestroyOnLoad(gameObject);
    }

    void OnLevelWasLoaded(int level)
    {
        // The object persists across scenes, so Start is rerun here to set up each newly loaded
        // scene. Only the singleton does this.
        if (this != Instance) { return; }

        Start();
    }

    // Start is called before the first frame update
    void Start()
    {
        // InitScenes may load Home and return early, but the music handling below still runs in
        // the scene that was active.
        InitScenes();

        
        // Gameplay music fades out in every scene except Main. The menu track starts outside Home,
        // and only if it is not already playing.
        if (SceneManager.GetActiveScene().name != "Main")
            AudioManager.Instance.FadeOut("music-gameplay", 0.5f);

        if (SceneManager.GetActiveScene().name != "Home" && !AudioManager.Instance.IsPlaying("music-menu"))
            AudioManager.Instance.PlayMusic("music-menu", 0f);
    }

    private void Update()
    {
        // Polled every frame to catch the Enter key. It returns at once outside the Profile scene.
        UsernameEnterSubmit();
    }


    // Manager Methodss
    public float GetXP()
    {

        return XP;
    }

    public float GetLevel()
    {

        return Level;
    }

    public void initRankManager()
    {
        // Player data values are strings. A missing value counts as 0, but int.Parse throws if a
        // stored value is not numeric.
        XP = UserTools.PlayerDataValue("playerXP") != null ? int.Parse(UserTools.PlayerDataValue("playerXP")) : 0;
        Level = UserTools.PlayerDataValue("playerLevel") != null ? int.Parse(UserTools.PlayerDataValue("playerLevel")) : 0;
    }

    private void InitScenes()
    {
        // If the user is not ready, every scene except Home redirects to Home, and nothing else is
        // initialized.
        if (!UserReady())
        {
            if (SceneManager.GetActiveScene().name != "Home")
            {
                SceneManager.LoadScene("Home");
                return;
            }
        }

        // Each initializer returns at once unless its own scene is active, so at most one of the
        // two does any work.
        InitProfileScene();


        InitLeaderboardScene();

        // Updating the linked NFT needs the scene UI, so it is deferred by half a second.
        // LinkedNFTUpdateAsync also reschedules itself until UIManager has a UI.
        if (PlayerPrefs.HasKey("linked-nft-id"))
        {
            GameTools.DoAfter(() => LinkedNFTUpdateAsync(), 0.5f);

        }
    }

    // Ranked
    private void InitProfileScene()
    {
        // The rest of this method looks up Profile-only objects by name, so it must not run in any
        // other scene.
        if (SceneManager.GetActiveScene().name != "Profile") { return; }

        UI = GameObject.FindGameObjectWithTag("MainUI");

        GameObject RankCont = GameTools.GetComponentByName<RectTransform>(UI, "RanksCont").gameObject;
        GameObject MiniBadgeCont = GameTools.GetComponentByName<RectTransform>(UI, "MiniBadgeCont").gameObject;
        GameObject MainBadgeCont = GameTools.GetComponentByName<RectTransform>(UI, "MainBadgeCont").gameObject;
        GameObject BadgesCont = GameTools.GetComponentByName<RectTransform>(UI, "BadgesCont").gameObject;
        GameObject editUsernameCont = GameTools.GetComponentByName<RectTransform>(UI, "EditUsernameCont").gameObject;

        var EditUsernameButton = GameTools.GetComponentByName<Button>(editUsernameCont, "EditUsername");
        var InputButton = GameTools.GetComponentByName<Button>(UI, "InputButton");

        // Badge images in tier order. Below, each index is compared with CurrentTier.
        Image[] Badges = BadgesCont.GetComponentsInChildren<Image>();
        // Index of the player's current badge. For example, Level 60 gives floor(60 / 25) = 2.
        float CurrentTier = TierImageIndex(Level);

        // These references are kept in fields because EditUsername, SubmitUsername and the result
        // handlers run later and reuse them.
        EditUsernameCont = GameTools.GetComponentByName<RectTransform>(UI, "EditUsernameCont").gameObject;

        UsernameInput = GameTools.GetComponentByName<InputField>(UI, "Username");
        UsernameEditButton = GameTools.GetComponentByName<Button>(EditUsernameCont, "EditUsername");
        UsernameInputButton = GameTools.GetComponentByName<Button>(UI, "InputButton");
        UsernameInputSubmit = GameTools.GetComponentByName<Button>(EditUsernameCont, "Submit");
        UsernameInputLoading = GameTools.GetComponentByName<RectTransform>(EditUsernameCont, "Loading").gameObject;

        // Display MainBadgeCont with Fade In
        GameTools.FadeInUp(RankCont, 1f, 4f, true);


        // Update badges
        MiniBadgeCont.GetComponent<Image>().sprite = BadgeImage(Level);
        MiniBadgeCont.GetComponentInChildren<Text>().text = Level.ToString();

        MainBadgeCont.GetComponent<Image>().sprite = BadgeImage(Level);
        MainBadgeCont.GetComponentInChildren<Text>().text = Level.ToString();


        UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UI, "LeaderboardButton"),
            delegate
            {
                SceneManager.LoadScene("Leaderboard");
            });


        // Animate Progress Bar
        Image bar = GameTools.GetComponentByName<Image>(MainBadgeCont, "ProgressBar");
        Text progressText = GameTools.GetComponentByName<Text>(MainBadgeCont, "ProgressText");
        if (ProgressBarRoutine != null)
            StopCoroutine(ProgressBarRoutine);
        // Passing the cost of the current level as initialXP makes the bar fill from empty up to
        // the player's progress within that level. A levelsGained of 0 means no level-up chain
        // follows.
        ProgressBarRoutine = StartCoroutine(
            AnimateProgressBar(bar, progressText, CalcLevelCost(Level), 0, true)
        );


        // Dim unobtained badges
        for (int i = 0; i < Badges.Length; i++ )
        {
            // Badges above the current tier are tinted black at alpha 75. At tier index 2, for
            // example, badges 3 and up are dimmed.
            if (i > CurrentTier)
            {
                Badges[i].color = GameTools.CreateColor(0, 0, 0, 75);
            }
        }
        

        // Fills the icon container with the current skin's picture and sets up its click
        // behaviour.
        ProfilePic(GameTools.GetComponentByName<RectTransform>(UI, "ProfileDisplayPic").gameObject, SkinManager.Instance.GetCurrentSkinName());

        // Give Chumbi a shadow
        Shadow chumbiShadow = GameTools.GetComponentByName<SpriteRenderer>(UI, "ProfileChumbi").gameObject.AddComponent<Shadow>();
        // The shadow is added on each visit because the Profile scene is rebuilt on every load.
        chumbiShadow.effectDistance = new Vector2(4.1f, -3.6f);
        chumbiShadow.effectColor = GameTools.CreateColor(0, 0, 0, 76);

        // Set the chumbi sprite

        SpriteRenderer _chumbiSprite = GameTools.GetComponentByName<SpriteRenderer>(UI, "ProfileChumbi");
        Sprite chumbiSprite = SkinManager.Instance.GetSkin(PlayerPrefs.GetString("current-skin-name")).GetComponentInChildren<SpriteRenderer>().sprite;
        // With a linked NFT the renderer is left empty here. LinkedNFTUpdateAsync later gives it
        // the NFT sprite.
        _chumbiSprite.sprite = PlayerPrefs.HasKey("linked-nft-id") ? null : chumbiSprite;

        // Chumbi navigates to Shop scene if on click
        UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UI, "ProfileDisplayPic"), delegate
        {
            // Clicking the profile picture opens the Shop, or the link popup when an NFT is
            // already linked.
            if (!PlayerPrefs.HasKey("linked-nft-id"))
            {
                SceneManager.LoadScene("Shop");
            }
            else
            {
               
                UIManager.Instance.ShowPopup(UIManager.Instance.LinkNFTPopup);
            }
        });

        // Shiny event skin, display shiny animation
        if ((PlayerPrefs.GetString("linked-nft-shiny") == "true") || SkinManager.Instance.IsShiny() && !PlayerPrefs.HasKey("linked-nft-id"))
        {
            // && binds tighter than ||, so the shiny look applies when the linked NFT is marked
            // shiny, or when the skin is shiny and no NFT is linked.
            _chumbiSprite.material = SkinManager.Instance.ShinyMaterial;
            _chumbiSprite.gameObject.AddComponent<Shine>();
            GameTools.GetComponentByName<ParticleSystem>(UI, "ShinySparkles(Clone)").gameObject.SetActive(true);
           
        }

        // Check if slime god has been reached in either classic or arcade mode
        if (!PlayerPrefs.HasKey("linked-nft-id") && PlayerPrefs.GetString(SkinManager.Instance.GetCurrentSkinName() + "-slime-god-reached") == "true")
        {
            // The crown only decorates the skin's own picture, so a linked NFT suppresses it.
            GameTools.GetComponentByName<SpriteRenderer>(GameTools.GetComponentByName<RectTransform>(UI, "ProfileDisplayPic").gameObject, "Crown").gameObject.SetActive(true);
        }


        // Set tick
        GameTools.GetComponentByName<Button>(UI, "Ticks").onClick.AddListener(
            delegate
            {
                // Opens the pass popup together with its audio layers, the same way the tick
                // buttons on leaderboard rows do.
                UIManager.Instance.ValleyPassPopupState();
                AudioManager.Instance.FadeIn("angels3");
                AudioManager.Instance.FadeIn("forest", 8f);
                UIManager.Instance.ShowPopup(UIManager.Instance.ValleyPassPopup);
            }
        );
        // A status of "false" means no tick. Each known colour switches on its matching image, and
        // any other value shows nothing.
        if (UserTools.GetTickStatus() != "false")
        {
            // Set correct tick content
            if (UserTools.GetTickStatus() == "green")
            {
                GameTools.GetComponentByName<Image>(UI, "GreenTick").gameObject.SetActive(true);
            }
            else if (UserTools.GetTickStatus() == "blue")
            {
                GameTools.GetComponentByName<Image>(UI, "BlueTick").gameObject.SetActive(true);
            }
            else if (UserTools.GetTickStatus() == "gold")
            {
                GameTools.GetComponentByName<Image>(UI, "GoldTick").gameObject.SetActive(true);
            }
            else if (UserTools.GetTickStatus() == "red")
            {
                GameTools.GetComponentByName<Image>(UI, "RedTick").gameObject.SetActive(true);
            }
        }


        // Profile Edit Stuff

        UsernameInput.characterLimit = UsernameMaxLen;


        if (PlayerPrefs.HasKey("username-login"))
        {
            int numOwnedSkins = SkinManager.Instance.GetOwnedSkins().Count;

            // The rank name and skin count replace the hash line, with an s added only when more
            // than one skin is owned. For example, Level 130 with 3 skins gives Explorer, Owns 3
            // and the plural noun.
            string codeSuffix = RankName(Level) + " | Owns " + numOwnedSkins + " Chumbi Skin" + (numOwnedSkins > 1 ? "s" : "");

            UsernameInput.text = PlayerPrefs.GetString("username-login");
            GameTools.GetComponentByName<Text>(UsernameInput.gameObject, "UsernameCode").text = codeSuffix;
        }
        else
        {
            // Placeholder name and code shown until a username is saved under username-login.
            UsernameInput.text = "username";
            GameTools.GetComponentByName<Text>(UsernameInput.gameObject, "UsernameCode").text = "HASH: #0000";
        }


        // Shown on the first Profile visit only. The flag is written before the popup appears, and
        // the popup is created on demand if UIManager does not hold one yet.
        GameTools.DoAfter(() =>
        {
            if (!PlayerPrefs.HasKey("double-coin-tut1-shown"))
            {
                PlayerPrefs.SetString("double-coin-tut1-shown", "true");

                if (!UIManager.Instance.DoubleCoinsPopup)
                {
                    UIManager.Instance.DoubleCoinsPopup = UIManager.Instance.InitPopup(UIManager.Instance.DoubleCoinsPopupPrefab, "Player");
                }

                UIManager.Instance.ShowPopup(UIManager.Instance.DoubleCoinsPopup);
            }
        }, 0.5f);

        // Popup buttons are wired half a second later, when the popups reached through UIManager
        // are expected to exist.
        GameTools.DoAfter(() =>
        {

        // Popups
        UIManager.Instance.OnClick(EditUsernameButton,
                    delegate
                    {
                        UIManager.Instance.ShowPopup(UIManager.Instance.EditProfilePopup);
                    });

        Button profileEditButton = GameTools.GetComponentByName<Button>(UIManager.Instance.EditProfilePopup, "EditUsername");
        UIManager.Instance.OnClick(profileEditButton,
                    delegate
                    {
                        // The edit popup closes first. The inline editor opens only while username
                        // changes remain.
                        UIManager.Instance.ShowPopup(UIManager.Instance.EditProfilePopup, false);
                        if (CanEditUsername())
                            EditUsername();
                    });

            GameTools.GetComponentByName<Button>(UIManager.Instance.EditProfilePopup, "LinkNFT").onClick.AddListener(
                delegate
                {
                    UIManager.Instance.ShowPopup(UIManager.Instance.EditProfilePopup, false);
                    UIManager.Instance.ShowPopup(UIManager.Instance.LinkNFTPopup);

                    // The first time the link popup is opened from here, the coin tutorial popup
                    // is also shown, once.
                    if (!PlayerPrefs.HasKey("double-coin-tut2-shown"))
                    {
                        PlayerPrefs.SetString("double-coin-tut2-shown", "true");
                        UIManager.Instance.ShowPopup(UIManager.Instance.TripleCoinsPopup);
                    }
                });
            GameTools.GetComponentByName<Button>(UIManager.Instance.LinkNFTPopup, "RefreshButton").onClick.AddListener(
                delegate
                {
                    // Reloads the gallery for the wallet address saved under
                    // passport-external-wallet.
                    NFTGalleryManager.Instance.RefreshNFTs(PlayerPrefs.GetString("passport-external-wallet"));
                });
            GameTools.GetComponentByName<Button>(UIManager.Instance.LinkNFTPopup, "LinkButton").onClick.AddListener(
                delegate
                {
                    // The chosen gallery item is the object named Selected. Its parent's _Data
                    // holds the NFT ID, and its OtherData holds the image, shiny label, size and
                    // chest flag at indexes 0 to 3.
                    string nftID = GameTools.GetComponentByName<RectTransform>(UI, "Selected", false).GetComponentInParent<_Data>().ID;
                    // NFT Img
                    string nftImg = GameTools.GetComponentByName<RectTransform>(UI, "Selected", false).GetComponentInParent<_Data>().OtherData[0];
                    // NFT Shiny?
                    string shiny = GameTools.GetComponentByName<RectTransform>(UI, "Selected", false).GetComponentInParent<_Data>().OtherData[1];
                    string size = GameTools.GetComponentByName<RectTransform>(UI, "Selected", false).GetComponentInParent<_Data>().OtherData[2];

                    // The chest key exists only for chest items. Later code tests HasKey rather
                    // than the stored value.
                    if (GameTools.GetComponentByName<RectTransform>(UI, "Selected", false).GetComponentInParent<_Data>().OtherData[3] == "true")
                    {
                        PlayerPrefs.SetString("linked-nft-is-chest", "true");
                    }
                    else
                    {
                        PlayerPrefs.DeleteKey("linked-nft-is-chest");
                    }



                    PlayerPrefs.SetString("linked-nft-id", nftID);
                    PlayerPrefs.SetString("linked-nft-img", nftImg);
                    // Stored as "true" or "false" from a case-insensitive match against "shiny".
                    // This is the form that later checks compare with.
                    PlayerPrefs.SetString("linked-nft-shiny", (shiny.ToLower() == "shiny").ToString().ToLower());
                    PlayerPrefs.SetString("linked-nft-size", size);

                    // The popup closes before LinkNFT, which reads back the keys written just
                    // above.
                    UIManager.Instance.ShowPopup(UIManager.Instance.LinkNFTPopup, false);

                    LinkNFT();
                });

            GameTools.GetComponentByName<Button>(UIManager.Instance.LinkNFTPopup, "UnlinkButton").onClick.AddListener(
               delegate
               {
                   // Unlinking clears the stored keys and reloads the scene.
                   UnlinkNFT();
               });
        }, 0.5f);

        
        // Edit username stuff
        if (!CanEditUsername())
        {
            // Once all changes are used up, the name field and its edit controls are disabled or
            // hidden for the rest of this visit.
            UsernameInput.interactable = false;
            UsernameEditButton.GetComponent<Image>().color = GameTools.CreateColor(255, 255, 255, 120);
            UsernameInputButton.gameObject.SetActive(false);
        }

        // Inform player of default name
        GameTools.DoAfter(() => {
            // DefaultNamePopup shows its message at most once, guarded by its own PlayerPrefs
            // flag.
            DefaultNamePopup();
        }, 0.5f);
    }

    /// <summary>
    /// Removes all five linked-NFT keys, so every HasKey("linked-nft-id") check falls back to the
    /// skin. It then clears the cloud friendship link and reloads the current scene to rebuild it
    /// without the NFT.
    /// </summary>
    public void UnlinkNFT()
    {
        Debug.Log("### UNLINK BITSH");
        PlayerPrefs.DeleteKey("linked-nft-id");
        PlayerPrefs.DeleteKey("linked-nft-img");
        PlayerPrefs.DeleteKey("linked-nft-shiny");
        PlayerPrefs.DeleteKey("linked-nft-size");
        PlayerPrefs.DeleteKey("linked-nft-is-chest");
        
        UserTools.UnlinkFriendshipCloud();


        // The popup is closed only if it is open; the unlink button lives inside it.
        if (UIManager.Instance.LinkNFTPopup.activeSelf)
        {
            UIManager.Instance.ShowPopup(UIManager.Instance.LinkNFTPopup, false);
        }

        // Reloads the active scene through UIManager, passing the unlink button as the control
        // that triggered the load.
        UIManager.Instance.AsyncLoad("UnlinkButton", SceneManager.GetActiveScene().name, false, GameTools.GetComponentByName<Button>(UIManager.Instance.LinkNFTPopup, "UnlinkButton"));
    }

    private void LinkNFT()
    {
        // Reads the values the Link button handler has just stored, so that handler must save them
        // before calling this.
        string id = PlayerPrefs.GetString("linked-nft-id");
        string wallet = PlayerPrefs.GetString("passport-external-wallet");
        string img = PlayerPrefs.GetString("linked-nft-img");
        bool isChest = PlayerPrefs.GetString("linked-nft-is-chest") == "true" ? true : false;

        // Confetti
        UIManager.Instance.SpawnGoldConfetti(true);

        // Burst
        SlimeManager.Instance.SlimeBurst(
            GameTools.GetComponentByName<SpriteRenderer>(UI, "ProfileChumbi").transform.position, true
        );

        // Pulse the icon
        UIManager.Instance.PulseObject(
            GameTools.GetComponentByName<RectTransform>(UI, "SkinDP").gameObject, 0.25f
        );

        // Refreshes the earning UI, since a linked NFT changes what UIManager displays there.
        UIManager.Instance.DoubleTripleEarnUI();


        // Chest items get no friendship record. The Profile friendship panel is likewise hidden
        // for them in LinkedNFTUpdateAsync.
        if (!isChest)
            UserTools.InitNFTFriendship(id, wallet);


        // Load new NFT image
        NFTGalleryManager nftg = new NFTGalleryManager();
        // Starts loading the NFT image with no target image, through a newly created gallery
        // manager.
        StartCoroutine(
            nftg.LoadNFTImage(img, null, null, true, false, "", false, false)
        );


    }

    /// <summary>
    /// Contains no await, so it runs to the end synchronously despite its Task signature. The
    /// scheduled callers discard the returned task.
    /// </summary>
    public async Task LinkedNFTUpdateAsync()
    {


        // WAIT FOR UI TO INIT
        if (!UIManager.Instance.UI)
        {
            // Tries again every half second until UIManager has a UI for this scene.
            GameTools.DoAfter(() => LinkedNFTUpdateAsync(), 0.5f);
            return;
        }
        // NFT is not yet loaded, try load it
        if (!LinkedNFTSprite)
        {
            // Loading starts only when no sprite is cached yet. The assignments below use whatever
            // LinkedNFTSprite holds at this moment.
            StartCoroutine(
                // Pass null for target, so no need to set image will be set here    
                new NFTGalleryManager().LoadNFTImage(PlayerPrefs.GetString("linked-nft-img"), null, null, true, false, "", false, false)
            );
        }

        // Update Profile scene chumbi
        if (SceneManager.GetActiveScene().name == "Profile" || SceneManager.GetActiveScene().name == "Home")
        {
            // The NFT picture is treated as square: its rect is set to 1024 × 1024 at scale 1.2,
            // and the NFT border is shown.
            var pdpSprite = GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi");
            pdpSprite.sprite = LinkedNFTSprite;
            pdpSprite.GetComponentInParent<RectTransform>().sizeDelta = new Vector2(1024f, 1024f);
            pdpSprite.GetComponentInParent<RectTransform>().localScale = new Vector2(1.2f, 1.2f);

            GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "NFTBorder").gameObject.SetActive(true);


            // If the username is already edited and name & pic are expanded downwards, bump back up
            if (GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "PicAndName").gameObject.transform.position.y > 2.65f)
            {
                // When the name block sits above world y 2.65, it is moved by 11.5 through
                // MoveDownCoroutine2. The coroutine runs on UIManager.
                UIManager.Instance.StartCoroutine(
                    GameTools.MoveDownCoroutine2(
                        GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "PicAndName").gameObject, 0.5f, 11.5f, true)
                );
            }

            if (PlayerPrefs.GetString("linked-nft-shiny") == "true")
            {
                pdpSprite.material = SkinManager.Instance.ShinyMaterial;
                pdpSprite.gameObject.AddComponent<Shine>();
                GameTools.GetComponentByName<ParticleSystem>(UIManager.Instance.UI, "ShinySparkles(Clone)").gameObject.SetActive(true);
            }
            else
            {
                // The non-shiny branch resets the material, Shine component and sparkles, undoing
                // any shiny look left by a skin or an earlier NFT.
                pdpSprite.material = SkinManager.Instance.DefaultSkinMaterial;
                Destroy(pdpSprite.gameObject.GetComponent<Shine>());
                GameTools.GetComponentByName<ParticleSystem>(UIManager.Instance.UI, "ShinySparkles(Clone)").gameObject.SetActive(false);
            }

            // The crown belongs to the skin, so it is hidden whenever an NFT stands in for the
            // skin.
            GameTools.GetComponentByName<SpriteRenderer>(GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "ProfileDisplayPic").gameObject, "Crown").gameObject.SetActive(false);
        }

        // Friendship
        if (SceneManager.GetActiveScene().name == "Profile" && !PlayerPrefs.HasKey("linked-nft-is-chest"))
        {
            // The friendship panel fades in once, after one second, and RanksCont moves by 275 to
            // make room. The chest branch below moves it by −275.
            if (!GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "FriendshipCont").gameObject.activeSelf)
            {
                GameTools.DoAfter(() =>
                    {
                        GameTools.FadeInUp(GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "FriendshipCont").gameObject, 0.4f, 2f, false);
                        UIManager.Instance.StartCoroutine(
                            GameTools.MoveDownCoroutine2(
                                GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RanksCont").gameObject, 0.8f, 275f, true)
                        );

                    }, 1f);
            }


            // The same image is loaded twice, once as the panel background and once as its main
            // picture.
            StartCoroutine(
                NFTGalleryManager.Instance.LoadNFTImage(PlayerPrefs.GetString("linked-nft-img"),
                GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "nftBG"),
                null,
                false,
                false,
                "",
                true,
                false)
            );

            StartCoroutine(
                NFTGalleryManager.Instance.LoadNFTImage(PlayerPrefs.GetString("linked-nft-img"),
                GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "nftImage"),
                null,
                false,
                false,
                "",
                true,
                false)
            );

            // Requests the friendship data for the linked NFT ID.
            UserTools.GetNFTFriendship(PlayerPrefs.GetString("linked-nft-id"));
            GameObject friendshipCont = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "FriendshipCont").gameObject;
            Image progressBar = GameTools.GetComponentByName<Image>(friendshipCont, "ProgressBar");
            Text progressText = GameTools.GetComponentByName<Text>(friendshipCont, "ProgressText");

        }

        // Make disappear if chest
        if (SceneManager.GetActiveScene().name == "Profile" && PlayerPrefs.HasKey("linked-nft-is-chest") && GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "FriendshipCont").gameObject.activeSelf)
        {
            // Runs only when the panel is visible and the linked item is a chest, so the −275
            // shift pairs with an earlier +275.
            GameTools.FadeOutDown(GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "FriendshipCont").gameObject, 0.4f, 2f, false);
            UIManager.Instance.StartCoroutine(
                GameTools.MoveDownCoroutine2(
                    GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RanksCont").gameObject, 0.8f, -275f, true)
            );
        }


        if (SceneManager.GetActiveScene().name == "Leaderboard")
        {
            // Rows from PopulateLeaderboardAsync carry their NFT ID in a _Data component on the
            // profile renderer. Each cached sprite is assigned to every renderer whose ID matches
            // its key.
            foreach (KeyValuePair<string, Sprite> entry in LeaderboardLinkedNFTs)
            {
                foreach (SpriteRenderer rt in FindObjectsOfType<SpriteRenderer>().Where(rt => rt.name == "ProfileChumbi").ToArray())
                {
                    if (rt.GetComponent<_Data>() != null && entry.Key == rt.GetComponent<_Data>().ID)
                    {
                        rt.sprite = entry.Value;
                    }
                }

            }
        }

    }

    public void SubmitToLeaderboard(int score)
    {
        // The gate lasts for one session: LastSubmittedScore starts at 0 and is not saved, so only
        // a new best within this run is sent. For example, 500 followed by 400 sends only 500.
        if (score <= LastSubmittedScore)
        {
            return;
        }

        // The same score goes to all three boards.
        UserTools.SubmitToLeaderboard(score, WEEKLY_LEADERBOARD);
        UserTools.SubmitToLeaderboard(score, MONTHLY_LEADERBOARD);
        UserTools.SubmitToLeaderboard(score, GLOBAL_LEADERBOARD);

        LastSubmittedScore = score;
    }

    // Leaderboard
    private void InitLeaderboardScene()
    {
        // Everything below looks up Leaderboard-only objects by name.
        if (SceneManager.GetActiveScene().name != "Leaderboard") { return; }


        UI = GameObject.FindGameObjectWithTag("MainUI");
        
        WeeklyLeaderboardButton = GameTools.GetComponentByName<Button>(UI, "WeeklyButton");
        MonthlyLeaderboardButton = GameTools.GetComponentByName<Button>(UI, "MonthlyButton");
        GlobalLeaderboardButton = GameTools.GetComponentByName<Button>(UI, "GlobalButton");
        LeaderboardHomeButton = GameTools.GetComponentByName<Button>(UI, "HomeButton");

        // Request weekly leaderboard
        WeeklyLeaderboardList = null;
        // Together with the weekly list above, this drops every cached board so each visit
        // requests fresh rows. The weekly board is shown first.
        MonthlyLeaderboardList = null;
        GlobalLeaderboardList = null;

        ShowLeaderboard(WEEKLY_LEADERBOARD);
        // The weekly button starts with the selected tint, alpha 50.
        WeeklyLeaderboardButton.GetComponent<Image>().color = GameTools.CreateColor(255, 255, 255, 50);


        UIManager.Instance.OnClick(WeeklyLeaderboardButton,
            delegate
            {
                // Clearing positionScrolledTo lets the chosen board scroll to the user once its
                // rows exist. TopLoading stays visible until LeaderboardEntryHighlight hides it.
                positionScrolledTo = false;
                ShowLeaderboard(WEEKLY_LEADERBOARD);
                // Display Player Loading
                if (WeeklyLeaderboardList == null)
                {
                    GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "TopLoading").gameObject.SetActive(true);
                }
            });
        UIManager.Instance.OnClick(MonthlyLeaderboardButton,
            delegate
            {
                positionScrolledTo = false;
                ShowLeaderboard(MONTHLY_LEADERBOARD);
                // Display Player Loading
                if (MonthlyLeaderboardList == null)
                {
                    GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "TopLoading").gameObject.SetActive(true);
                }
            });
        UIManager.Instance.OnClick(GlobalLeaderboardButton,
            delegate
            {
                positionScrolledTo = false;
                ShowLeaderboard(GLOBAL_LEADERBOARD);
                // Display Player Loading
                if (GlobalLeaderboardList == null)
                {
                    GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "TopLoading").gameObject.SetActive(true);
                }
            });


        // The home button handlers are attached after half a second, to the stored button and to
        // the one found under UIManager's UI.
        GameTools.DoAfter(delegate
        {
            UIManager.Instance.OnClick(LeaderboardHomeButton,
            delegate
            {
                UIManager.Instance.AsyncLoad("HomeButton", "Home", false);
            });

            GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "HomeButton").onClick.AddListener(
            delegate
            {
                UIManager.Instance.AsyncLoad("HomeButton", "Home", false);
            });
        }, 0.5f);
        

    }

    public void ShowLeaderboard(string leaderboard)
    {
        // Clear the canvas of any entries
        GameObject lContent = GameTools.GetComponentByName<RectTransform>(UI, "LeaderboardContent").gameObject;
        // DetachChildren unparents rows without destroying them. They stay referenced in their
        // board's list and are parented back when that board is shown again.
        lContent.transform.DetachChildren();

        GameObject lLoading = GameTools.GetComponentByName<RectTransform>(UI, "LeaderboardLoading").gameObject;

        // The nested conditional picks the cache, and any name other than weekly or monthly falls
        // through to the global list.
        List<GameObject> _leaderboard = leaderboard == WEEKLY_LEADERBOARD ? WeeklyLeaderboardList : leaderboard == MONTHLY_LEADERBOARD ? MonthlyLeaderboardList : GlobalLeaderboardList;

        // Need to request the leaderboard
        if (_leaderboard == null)
        {
            // On a board's first view, rows are requested from offset 0 in the configured count.
            // The loading indicator stays on until PopulateLeaderboardAsync hides it.
            UserTools.GetLeaderboard(leaderboard, 0, NUM_LEADERBOARD_ENTRIES);
            lLoading.SetActive(true);
        }
        // Leaderboard already requested, show it
        else
        {
            foreach (GameObject entry in _leaderboard)
            {
                entry.transform.parent = lContent.transform;
            }
        }

        // The selected board's button gets alpha 50 and the other two get alpha 15.
        WeeklyLeaderboardButton.GetComponent<Image>().color = GameTools.CreateColor(255, 255, 255, leaderboard == WEEKLY_LEADERBOARD ? 50 : 15);
        MonthlyLeaderboardButton.GetComponent<Image>().color = GameTools.CreateColor(255, 255, 255, leaderboard == MONTHLY_LEADERBOARD ? 50 : 15);
        GlobalLeaderboardButton.GetComponent<Image>().color = GameTools.CreateColor(255, 255, 255, leaderboard == GLOBAL_LEADERBOARD ? 50 : 15);

        // The countdown uses the same nested choice as the cache, so global is the fallback here
        // too.
        DateTime reset = leaderboard == WEEKLY_LEADERBOARD ? UserTools.UserWeeklyLeaderboardReset : leaderboard == MONTHLY_LEADERBOARD ? UserTools.UserMonthlyLeaderboardReset : UserTools.UserGlobalLeaderboardReset;
        LeaderboardResetClock(reset);
    }

    public void LeaderboardResetClock(DateTime reset)
    {
        // Stop current routine
        if (_LBRCRoutine != null)
        {
            StopCoroutine(_LBRCRoutine);
        }

        // Start new routine
        _LBRCRoutine = StartCoroutine(LBRCRoutine(reset));    
    }

    private IEnumerator LBRCRoutine(DateTime reset)
    {
        // These texts are found once. The loop below keeps writing to them every second.
        Text timer = GameTools.GetComponentByName<Text>(UI, "ResetTimer");
        Text daysText = GameTools.GetComponentByName<Text>(UI, "DaysValue");
        Text hoursText = GameTools.GetComponentByName<Text>(UI, "HoursValue");
        Text minsText = GameTools.GetComponentByName<Text>(UI, "MinutesValue");
        // Loops until the timer Text is destroyed, which Unity reports as null once the scene
        // unloads.
        while (timer != null)
        {
            TimeSpan timeLeft = reset - DateTime.Now;
            // The global board matches its own reset time and always shows zeros. Other boards
            // show days, hours and minutes padded to two digits, for example 3 d 7 h 5 m as 03,
            // 07, 05.
            if (reset != UserTools.UserGlobalLeaderboardReset)
            {
                daysText.text = (timeLeft.Days < 10 ? "0" : "") + timeLeft.Days.ToString();
                hoursText.text = (timeLeft.Hours < 10 ? "0" : "") + timeLeft.Hours.ToString();
                minsText.text = (timeLeft.Minutes < 10 ? "0" : "") + timeLeft.Minutes.ToString();
            } else
            {
                daysText.text = "00";
                hoursText.text = "00";
                minsText.text = "00";
            }

            // Waits in real time, so the countdown keeps updating while the game's time scale is
            // changed.
            yield return new WaitForSecondsRealtime(1);
        }
    }

    /// <summary>
    /// Builds placeholder rows that fill only the first five columns. GetField gives the rest their
    /// defaults, so these rows have no tick, shine, crown, stars or NFT.
    /// </summary>
    private void RandomFillLeaderboard(string leaderboard, int numEntries)
    {
        List<string[]> entries = new List<string[]>();
        for (int i = 0; i < numEntries; i++)
        {
            string[] entry = new string[5];

            // A random skin from SkinManager's list, stored by its item ID.
            entry[LEADERBOARD_SKIN_INDEX] = SkinManager.Instance.Skins[UnityEngine.Random.Range(0, SkinManager.Instance.Skins.Length)].GetComponent<Player>().ItemID;
            // The int overload of Random.Range excludes its upper bound, so levels fall between 1
            // and 449.
            entry[LEADERBOARD_LEVEL_INDEX] = UnityEngine.Random.Range(1, 450).ToString();
            entry[LEADERBOARD_POS_INDEX] = i.ToString();

            // Scores descend with the row: row i gets (100 − i) × 100 plus 0 to 99. Row 0 gets
            // 10000 to 10099 and row 1 gets 9900 to 9999.
            entry[LEADERBOARD_SCORE_INDEX] = (((NUM_LEADERBOARD_ENTRIES - i) * NUM_LEADERBOARD_ENTRIES) + UnityEngine.Random.Range(0, NUM_LEADERBOARD_ENTRIES)).ToString();
            // The name's code is "#000" followed by a digit from 0 to 9.
            entry[LEADERBOARD_NAME_INDEX] = GenerateUsername(true) + "#000" + UnityEngine.Random.Range(0, 10).ToString();

            entries.Add(entry);
        }

        // Not awaited. These rows carry no linked NFT, so PopulateLeaderboardAsync never reaches
        // its await and every row exists when this call returns.
        PopulateLeaderboardAsync(leaderboard, entries);
    }


    private void DisplayUserOutsideOfLeaderboard(string leaderboard)
    {
        // More than 100 children means the extra rows were already appended to this board, so
        // nothing is added again.
        if (GameTools.GetComponentByName<VerticalLayoutGroup>(UI, "LeaderboardContent").gameObject.transform.childCount > NUM_LEADERBOARD_ENTRIES)
        {
            return;
        }

        GameObject blank = null;
        GameObject cUserDisplay = null;

        int pos = 0;
        int score = 0;

        // Append two rows: a blank separator and the current user; the players heading keeps the
        // board's count
        string playersCount = GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "PlayersHeading").text;
        // The two new rows land in the board's list at indexes 100 and 101. This depends on the
        // list holding exactly 100 rows beforehand.
        RandomFillLeaderboard(leaderboard, 2);
        GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "PlayersHeading").text = playersCount;

        if (leaderboard == WEEKLY_LEADERBOARD)
        {
            // The first appended row becomes the gap marker and the second becomes the user's own
            // row.
            blank = WeeklyLeaderboardList[NUM_LEADERBOARD_ENTRIES];
            cUserDisplay = WeeklyLeaderboardList[NUM_LEADERBOARD_ENTRIES + 1];
        }
        if (leaderboard == MONTHLY_LEADERBOARD)
        {
            blank = MonthlyLeaderboardList[NUM_LEADERBOARD_ENTRIES];
            cUserDisplay = MonthlyLeaderboardList[NUM_LEADERBOARD_ENTRIES + 1];
        }
        if (leaderboard == GLOBAL_LEADERBOARD)
        {
            blank = GlobalLeaderboardList[NUM_LEADERBOARD_ENTRIES];
            cUserDisplay = GlobalLeaderboardList[NUM_LEADERBOARD_ENTRIES + 1];
        }



        if (leaderboard == WEEKLY_LEADERBOARD)
        {
            // Position and score come from values UserTools keeps for each board.
            pos = UserTools.UserWeeklyLeaderboardPos;
            score = UserTools.UserWeeklyLeaderboardScore;
        }
        if (leaderboard == MONTHLY_LEADERBOARD)
        {
            pos = UserTools.UserMonthlyLeaderboardPos;
            score = UserTools.UserMonthlyLeaderboardScore;
        }
        if (leaderboard == GLOBAL_LEADERBOARD)
        {
            pos = UserTools.UserGlobalLeaderboardPos;
            score = UserTools.UserGlobalLeaderboardScore;
        }

        // The gap row hides its score and body and shows only the dots.
        GameTools.GetComponentByName<RectTransform>(blank, "ScoreCont").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(blank, "MainInner").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(blank, "DotsCont").gameObject.SetActive(true);

        // The user's row is highlighted and filled with the player's saved name, code, position
        // and score, replacing the placeholder values.
        GameTools.GetComponentByName<RectTransform>(cUserDisplay, "CurrentUserHighlight").gameObject.SetActive(true);
        GameTools.GetComponentByName<Text>(cUserDisplay, "UsernameText").text = UserTools.PlayerDataValue("_username");
        GameTools.GetComponentByName<Text>(cUserDisplay, "UsernameCode").text = "HASH: " + UserTools.PlayerDataValue("_username-code");
        GameTools.GetComponentByName<Text>(cUserDisplay, "PositionText").text = "#" + pos.ToString();
        GameTools.GetComponentByName<Text>(cUserDisplay, "ScoreText").text = score.ToString("n0");
        
        ProfilePic(GameTools.GetComponentByName<RectTransform>(cUserDisplay, "UserIconCont").gameObject, SkinManager.Instance.GetCurrentSkinName());


        // Position 101 comes directly after row 100, so the gap marker is hidden.
        if (pos == NUM_LEADERBOARD_ENTRIES + 1)
        {
            blank.SetActive(false);
        }
    }

    public void ScrollLeaderboardToCurrentUser(string leaderboard, int pos = 0, int score = 0)
    {
        // Each board scrolls only once until a board button clears the flag.
        if (positionScrolledTo)
        {
            return;
        }

        int scrollPos = 0;
        bool posFound = false;


        // A position of 0 counts as unknown through IsNullOrDefault, so the position is requested
        // from UserTools instead.
        if (leaderboard == WEEKLY_LEADERBOARD && !GameTools.IsNullOrDefault<int>(UserTools.UserWeeklyLeaderboardPos))
        {
            posFound = true;
            scrollPos = UserTools.UserWeeklyLeaderboardPos;
        }
        if (leaderboard == MONTHLY_LEADERBOARD && !GameTools.IsNullOrDefault<int>(UserTools.UserMonthlyLeaderboardPos))
        {
            posFound = true;
            scrollPos = UserTools.UserMonthlyLeaderboardPos;
        }
        if (leaderboard == GLOBAL_LEADERBOARD && !GameTools.IsNullOrDefault<int>(UserTools.UserGlobalLeaderboardPos))
        {
            posFound = true;
            scrollPos = UserTools.UserGlobalLeaderboardPos;
        }

        if (posFound)
        {
            // The user is within the scroll
            if (scrollPos <= NUM_LEADERBOARD_ENTRIES)
            {
                // Positions 1 to 100 are existing rows and can be scrolled to directly.
                ScrollToLeaderboardPos(scrollPos);
            }
            // The user is outside the scroll, append their stats (and score is blank)
            else
            {
                DisplayUserOutsideOfLeaderboard(leaderboard);

                // After the append, row 101 is the gap marker and row 102 is the user, so the
                // scroll targets 102.
                ScrollToLeaderboardPos(NUM_LEADERBOARD_ENTRIES + 2);
            }

            // Set after the append, so the scroll that the appended rows schedule again returns at
            // once.
            positionScrolledTo = true;

            // Disable buttons while scrolling happens
            GameTools.GetComponentByName<Button>(UI, "HomeButton").interactable = false;
            // The controls are disabled during the scroll and re-enabled in
            // ScrollToLeaderboardPos.
            WeeklyLeaderboardButton.interactable = false;
            MonthlyLeaderboardButton.interactable = false;
            GlobalLeaderboardButton.interactable = false;    
        }
        else if (!posFound)
        {
            // Else we need the user leaderboard position
            UserTools.GetUserLeaderboardPosition(leaderboard);
        }
    }

    /// <summary>
    /// pos is 1-based: it selects the (pos − 1)th child named LeaderboardEntry(Clone) under
    /// LeaderboardContent, so it must lie between 1 and the number of rows.
    /// </summary>
    public void ScrollToLeaderboardPos(int pos)
    {
        LeaderboardScroller scroller = UI.GetComponentInChildren<LeaderboardScroller>();

        UnityEngine.UI.Image highlight = GameTools.GetComponentByName<UnityEngine.UI.Image>(
            GameObject.Find("LeaderboardContent").transform.Cast<Transform>().Where((Transform child) => child.name == "LeaderboardEntry(Clone)").Select((Transform child) => child.gameObject).ToArray<GameObject>()[pos - 1], "CurrentUserHighlight");

        

        // The scroller moves the view to row pos, taking scrollDuration.
        scroller.ScrollToPosition(pos);

        StartCoroutine(LeaderboardEntryHighlight(highlight));

        // One second after the scroll finishes, flashing stops and the buttons disabled by
        // ScrollLeaderboardToCurrentUser become usable again.
        GameTools.DoAfter(() =>
        {
            HighlightEntry = false;

            WeeklyLeaderboardButton.interactable = true;
            MonthlyLeaderboardButton.interactable = true;
            GlobalLeaderboardButton.interactable = true;
            GameTools.GetComponentByName<Button>(UI, "HomeButton").interactable = true;
        }, scroller.scrollDuration + 1f);

    }

    /// <summary>
    /// Switches the row highlight on and off every 0.26 s of real time while HighlightEntry is set,
    /// then leaves it on.
    /// </summary>
    private IEnumerator LeaderboardEntryHighlight(UnityEngine.UI.Image highlight)
    {
        this.HighlightEntry = true;
        float flashTime = 0.26f;
        // Hides the top loading spinner that the board buttons show while a board is loading.
        GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "TopLoading").gameObject.SetActive(false);
        while (this.HighlightEntry && highlight != null)
        {
            
            if (!highlight.gameObject.activeSelf)
            {
                highlight.gameObject.SetActive(true);
                yield return new WaitForSecondsRealtime(flashTime);
            }
            else
            {
                highlight.gameObject.SetActive(false);
                yield return new WaitForSecondsRealtime(flashTime);
            }
        }

        if (highlight != null)
        {
            highlight.gameObject.SetActive(true);
        }

        yield break;
    }


    /// <summary>
    /// Builds one row per entry, in order. A row with a linked NFT awaits its image before the next
    /// row is created, while rows without one finish synchronously.
    /// </summary>
    public async Task PopulateLeaderboardAsync(string leaderboardName, List<string[]> entries)
    {
        // ------------------- SETUP & GUARDS -------------------
        RectTransform leaderboard = GameTools.GetComponentByName<RectTransform>(UI, "LeaderboardContent");
        if (leaderboard == null)
        {
            UnityEngine.Debug.LogError("LeaderboardContent not found");
            return;
        }

        var lEntries = new List<GameObject>();
        // A null list is treated as empty, which leaves a heading of 0 and no rows.
        int count = entries?.Count ?? 0;

        // Default if key missing
        if (WeeklyLeaderboardPos == 0)
        {
            WeeklyLeaderboardPos = 9999;
        }

        // Header count
        GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "PlayersHeading").text = FormatWithSeparators(count.ToString());

        // ------------------- MAIN LOOP -------------------
        int i = 0;
        while (i < count)
        {
            // capture each iteration to keep 'entries' safe across awaits
            var entryData = entries[i];

            // progress bar
            GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "loadingBar").fillAmount = (float)i / (float)count;
            // The bar's fill is i / count. For example, row 48 of 50 gives 0.96, and the bar hides
            // once the ratio passes 0.96.
            GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "loadingBar").gameObject.SetActive((float)i / (float)count <= 0.96f);

            // ---------- Parse & hydrate row ----------
            // Username + hash code from "Name#1234"
            string uname, ucode;
            // SplitUsername always returns a name and a code, using "???" and "0000" where parts
            // are missing.
            SplitUsername(GetField(entryData, LEADERBOARD_NAME_INDEX, "???"), out uname, out ucode);

            // Server positions are 0-based and shown plus one. A missing or non-numeric position
            // falls back to the loop index, so entry 4 without a position shows #5.
            int pos = ParseInt(GetField(entryData, LEADERBOARD_POS_INDEX, ""), -1);
            int orderPos = (pos >= 0 ? pos : i) + 1;

            int score = ParseInt(GetField(entryData, LEADERBOARD_SCORE_INDEX, ""), 0);
            string levelStr = GetField(entryData, LEADERBOARD_LEVEL_INDEX, "???");
            // The raw level text is displayed as it is, while the parsed number, 1 if unparsable,
            // chooses the badge.
            int level = ParseInt(levelStr, 1);

            string skinName = GetField(entryData, LEADERBOARD_SKIN_INDEX, "raiden");

            // The NFT ID column holds "false" when nothing is linked, and a missing column
            // defaults to "false" as well.
            string linkedNftId = GetField(entryData, LEADERBOARD_LINKED_NFT_ID_INDEX, "false");
            string linkedNftImg = GetField(entryData, LEADERBOARD_LINKED_NFT_INDEX, "");
            bool hasLinkedNft = !string.Equals(linkedNftId, "false", StringComparison.OrdinalIgnoreCase);

            // Template first so we can hydrate it from here
            var entryTemplate = Instantiate(LeaderboardEntryPrefab, leaderboard.transform);
            lEntries.Add(entryTemplate);

            // Scale applied to every row once it has been placed under the content.
            float scale = 0.92f;

            // Highlight if it’s me
            if (uname == UserTools.PlayerDataValue("_username") &&
                "#" + ucode == UserTools.PlayerDataValue("_username-code"))
            {
                // The player's own row is recognised by name plus code. The saved code includes
                // the leading #, which is why one is prepended here.
                var highlight = GameTools.GetComponentByName<Image>(entryTemplate, "CurrentUserHighlight");
                if (highlight != null) highlight.gameObject.SetActive(true);
            }

            // Mini badge
            var miniBadgeCont = GameTools.GetComponentByName<Image>(entryTemplate, "MiniBadgeCont");
            if (miniBadgeCont != null)
            {
                // A level whose badge cannot be resolved leaves the template's sprite in place.
                try { miniBadgeCont.sprite = BadgeImage(level); }
                catch { /* ignore missing badge assets */ }
            }

            // Text fields
            GameTools.GetComponentByName<Text>(entryTemplate, "LevelText").text = levelStr;
            GameTools.GetComponentByName<Text>(entryTemplate, "UsernameText").text = uname;
            // The row shows the code without the #, prefixed by "HASH: #".
            GameTools.GetComponentByName<Text>(entryTemplate, "UsernameCode").text = "HASH: #" + ucode;
            GameTools.GetComponentByName<Text>(entryTemplate, "PositionText").text = "#" + orderPos.ToString();
            GameTools.GetComponentByName<Text>(entryTemplate, "ScoreText").text = score.ToString("n0");

            // _Data on the chumbi wrapper when using a linked NFT
            if (hasLinkedNft)
            {
                // The _Data ID on the profile renderer lets LinkedNFTUpdateAsync match cached NFT
                // sprites to this row.
                var wrapper = GameTools.GetComponentByName<SpriteRenderer>(entryTemplate, "ProfileChumbi")?.gameObject.AddComponent<_Data>();
                if (wrapper != null) wrapper.ID = linkedNftId;
            }

            GameTools.FadeIn(entryTemplate, 0.4f);

            // Only the weekly board records the player's row number in WeeklyLeaderboardPos.
            if (leaderboardName == WEEKLY_LEADERBOARD && orderPos > 0 && uname == UserTools.PlayerDataValue("_username") &&
                "#" + ucode == UserTools.PlayerDataValue("_username-code"))
                WeeklyLeaderboardPos = orderPos;

            // Default sprite (no NFT)
            var dpRT = GameTools.GetComponentByName<RectTransform>(entryTemplate, "ProfileChumbi");
            var dpSR = GameTools.GetComponentByName<SpriteRenderer>(entryTemplate, "ProfileChumbi");
            var dpImg = GameTools.GetComponentByName<Image>(entryTemplate, "ProfileChumbi");

            Sprite chumbiDefault = null;
            // Looking up the skin by name may fail, so it is wrapped; a missing skin just leaves
            // no default sprite.
            try
            {
                var skinGO = SkinManager.Instance.GetSkin(skinName);
                if (skinGO != null)
                {
                    var sr = skinGO.GetComponentInChildren<SpriteRenderer>();
                    if (sr != null) chumbiDefault = sr.sprite;
                }
            }
            catch { /* ignore missing skins */ }

            if (!hasLinkedNft)
            {
                if (dpSR != null)
                {
                    dpSR.sprite = chumbiDefault;
                    if (dpSR.sprite != null && dpRT != null)
                    {
                        var sprite = dpSR.sprite;
                        // The rect is sized to the sprite's pixel dimensions so the skin keeps its
                        // own proportions.
                        dpRT.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
                    }
                }
            }
            else
            {
                // Linked NFT: load async and set when ready
                if (dpSR != null)
                {
                    try
                    {
                        // The only await in the loop, so each NFT row holds up the rows after it.
                        // If loading fails, the catch leaves the row's template sprite in place.
                        dpSR.sprite = await NFTGalleryManager.Instance.LoadNFTImageAsync(linkedNftImg);

                        // The border fades in half a second after the image arrives.
                        GameTools.DoAfter(() =>
                        {
                            var nftBorder = GameTools.GetComponentByName<RectTransform>(entryTemplate, "NFTBorder");
                            if (nftBorder != null)
                            {
                                GameTools.FadeIn(nftBorder.gameObject, 0.4f);
                            }
                        }, 0.5f);
                        // Show NFT ID
                        GameTools.GetComponentByName<Text>(entryTemplate, "NFTID").text = "NFT ID: " + linkedNftId;
                    }
                    catch
                    {
                        // keep template default if something goes wrong
                    }
                }
            }

            // Clicking a row's skin picture loads the Profile scene.
            var skinDPBtn = GameTools.GetComponentByName<Button>(entryTemplate, "SkinDP");
            if (skinDPBtn != null)
            {
                UIManager.Instance.OnClick(skinDPBtn, delegate
                {
                    UIManager.Instance.AsyncLoad("SkinDP", "Profile", false);
                });
            }

            // Shiny visuals
            if (string.Equals(GetField(entryData, LEADERBOARD_SHINY_INDEX, "false"), "true", StringComparison.OrdinalIgnoreCase))
            {
                // Shine and sparkles are turned on only where the row's template has the matching
                // parts.
                if (dpSR != null)
                {
                    dpSR.material = SkinManager.Instance.ShinyMaterial;
                    dpSR.gameObject.AddComponent<Shine>();
                }

                var shinyCpy = GameTools.GetComponentByName<ParticleSystem>(entryTemplate, "ShinySparkles(Clone)");
                if (shinyCpy != null) shinyCpy.gameObject.SetActive(true);
            }

            // Headpiece
            if (string.Equals(GetField(entryData, LEADERBOARD_HEADPIECE_INDEX, "false"), "true", StringComparison.OrdinalIgnoreCase) && !hasLinkedNft)
            {
                // The crown is shown only when the row has the headpiece flag and no linked NFT.
                var pdpObj = GameTools.GetComponentByName<RectTransform>(entryTemplate, "ProfileDisplayPic")?.gameObject;
                var crown = (pdpObj != null) ? GameTools.GetComponentByName<SpriteRenderer>(pdpObj, "Crown") : null;
                if (crown != null) crown.gameObject.SetActive(true);
            }

            // Stars (slight delay to match earlier UI showing)
            GameTools.DoAfter(() =>
            {

                // Runs half a second later. Stars are parsed by decimal.Parse in the current
                // culture and then abbreviated.
                string starCount = UserTools.AbbreviateNumber(decimal.Parse(GetField(entryData, LEADERBOARD_STARS_INDEX, "0")));
                var starsText = GameTools.GetComponentByName<Text>(entryTemplate, "CoinCountLeaderboard");
                if (starsText != null) starsText.text = starCount;

                string chmb = GetField(entryData, LEADERBOARD_CHMB_INDEX, "0");
                string chmbFormatted = FormatWithSeparators(chmb);
                // FormatWithSeparators may add commas, for example "12345" becomes "12,345". The
                // invariant culture's default Number style accepts those commas, so this parses
                // back to 12345 before abbreviation.
                chmbFormatted = UserTools.AbbreviateNumber(decimal.Parse(chmbFormatted, CultureInfo.InvariantCulture));
                var chmbText = GameTools.GetComponentByName<Text>(entryTemplate, "CHMBCountLeaderboard");
                if (chmbText != null) chmbText.text = chmbFormatted;


            }, 0.5f);

            // Ticks
            string tick = GetField(entryData, LEADERBOARD_TICK_INDEX, "");
            // Only the four known tick colours switch on an image, and an empty value shows none.
            if (tick == "green")
                GameTools.GetComponentByName<RectTransform>(entryTemplate, "GreenTick")?.gameObject.SetActive(true);
            else if (tick == "blue")
                GameTools.GetComponentByName<RectTransform>(entryTemplate, "BlueTick")?.gameObject.SetActive(true);
            else if (tick == "gold")
                GameTools.GetComponentByName<RectTransform>(entryTemplate, "GoldTick")?.gameObject.SetActive(true);
            else if (tick == "red")
                GameTools.GetComponentByName<RectTransform>(entryTemplate, "RedTick")?.gameObject.SetActive(true);

            // Tick button
            var ticksBtn = GameTools.GetComponentByName<UnityEngine.UI.Button>(entryTemplate, "Ticks");
            if (ticksBtn != null)
            {
                // Same pass popup and audio as the Profile scene's tick button.
                UIManager.Instance.OnClick(ticksBtn, delegate
                {
                    UIManager.Instance.ValleyPassPopupState();
                    AudioManager.Instance.FadeIn("angels3");
                    AudioManager.Instance.FadeIn("forest", 8f);
                    UIManager.Instance.ShowPopup(UIManager.Instance.ValleyPassPopup);
                });
            }

            var pdpBtn = GameTools.GetComponentByName<UnityEngine.UI.Button>(entryTemplate, "ProfileDisplayPic");
            if (pdpBtn != null)
            {
                UIManager.Instance.OnClick(pdpBtn, delegate
                {
                    // Clicking a row's profile picture loads the Profile scene.
                    SceneManager.LoadScene("Profile");
                });
            }

            // Finalize and track
            entryTemplate.transform.SetParent(leaderboard.transform, false);
            // SetParent with worldPositionStays false keeps local values, and the fixed scale is
            // set afterwards.
            entryTemplate.transform.localScale = new Vector3(scale, scale, scale);
            entryTemplate.SetActive(true);

            // Lazy init lists per leaderboard
            if (leaderboardName == WEEKLY_LEADERBOARD && WeeklyLeaderboardList == null)
                WeeklyLeaderboardList = new List<GameObject>();
            // Each board's list is created lazily on its first row.
            if (leaderboardName == MONTHLY_LEADERBOARD && MonthlyLeaderboardList == null)
                MonthlyLeaderboardList = new List<GameObject>();
            if (leaderboardName == GLOBAL_LEADERBOARD && GlobalLeaderboardList == null)
                GlobalLeaderboardList = new List<GameObject>();

            // Lists grow in entry order, so after a full board the next appended row lands at
            // index 100.
            if (leaderboardName == WEEKLY_LEADERBOARD) WeeklyLeaderboardList.Add(entryTemplate);
            if (leaderboardName == MONTHLY_LEADERBOARD) MonthlyLeaderboardList.Add(entryTemplate);
            if (leaderboardName == GLOBAL_LEADERBOARD) GlobalLeaderboardList.Add(entryTemplate);

            i++;
        }

        // After all entries are rendered
        GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "LeaderboardLoading").gameObject.SetActive(false);
        // Runs after the last row, or straight away for an empty list.
        UIManager.Instance.DoubleTripleEarnUI();

        // Scroll to player after a tick
        GameTools.DoAfter(() =>
        {
            // Scheduled after every population, including the two appended rows.
            // positionScrolledTo makes the later of these calls return.
            ScrollLeaderboardToCurrentUser(leaderboardName);
        }, 0.5f);

        // Force layout refresh (twice: classic + after)
        Canvas.ForceUpdateCanvases();
        // The layout is rebuilt now and again half a second later, after delayed updates such as
        // star counts and NFT borders have changed row contents.
        LayoutRebuilder.ForceRebuildLayoutImmediate(leaderboard);
        GameTools.DoAfter(() =>
        {
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(leaderboard);
        }, 0.5f);

    }


    private string FormatWithSeparators(string raw)
    {
        // Blank input and the "???" placeholder both display as "0".
        if (string.IsNullOrWhiteSpace(raw) || raw == "???") return "0";

        // Try parse as a plain number first (handles "12345" or "+12345")
        if (decimal.TryParse(raw,
                             NumberStyles.Float,
                             CultureInfo.InvariantCulture,
                             out var d))
        {
            // NumberStyles.Float allows a sign, decimals and an exponent but not commas. The
            // result is rounded half away from zero, for example "12.5" becomes "13" and "1234567"
            // becomes "1,234,567".
            return Math.Round(d, 0, MidpointRounding.AwayFromZero).ToString("N0", CultureInfo.InvariantCulture);
        }

        // Handle numbers with commas already present, e.g. "12,345"
        if (decimal.TryParse(raw.Replace(",", ""),
                             NumberStyles.Float,
                             CultureInfo.InvariantCulture,
                             out d))
        {
            // Commas are removed first, so "12,345" parses as 12345 and comes back as "12,345".
            return Math.Round(d, 0, MidpointRounding.AwayFromZero).ToString("N0", CultureInfo.InvariantCulture);
        }

        // If it’s truly non-numeric, show 0
        return "0";
    }

    // Global Methods
    private void ProfilePic(GameObject userIconCont, string skinName)
    {
        // Nothing is drawn until the user is ready.
        if (!UserTools.UserReady())
        {
            return;
        }

        // Containers without a ProfileChumbi renderer are left unchanged.
        if (!GameTools.GetComponentByName<SpriteRenderer>(userIconCont, "ProfileChumbi"))
        {
            return;
        }

        RectTransform _skinImage = GameTools.GetComponentByName<RectTransform>(userIconCont, "SkinImage");
        RectTransform _diceImage = GameTools.GetComponentByName<RectTransform>(userIconCont, "DiceImage");
        Sprite skinImage = SkinManager.Instance.GetSkinImage(false, skinName);
        Button skinImageButton = GameTools.GetComponentByName<Button>(userIconCont, "SkinImageButton");


        string sceneName = SceneManager.GetActiveScene().name;


        // A skin without an image leaves the container as it is, button included.
        if (SkinManager.Instance.GetSkinImage(false, skinName) == null)
        {
            return;
        }


        RectTransform ChumbiObj = GameTools.GetComponentByName<RectTransform>(userIconCont, "ProfileChumbi");
        SpriteRenderer ChumbiSR = GameTools.GetComponentByName<SpriteRenderer>(userIconCont, "ProfileChumbi");
        ChumbiSR.sprite = skinImage;
        Sprite ChumbiSprite = ChumbiSR.sprite;
        Vector2 ChumbiSize = new Vector2(ChumbiSprite.rect.width, ChumbiSprite.rect.height);
        ChumbiObj.sizeDelta = ChumbiSize;
        // Sized to the sprite's pixel rect, as in the leaderboard rows, then shown at 0.7 scale.
        ChumbiObj.localScale = new Vector3(0.7f, 0.7f, 0.7f);

        // The default click loads Profile. The two branches below register further handlers on the
        // same button for the dice and for the Profile scene.
        UIManager.Instance.OnClick(
            skinImageButton,
            delegate
            {
                SceneManager.LoadScene("Profile");
            }
        );


        // The dice pseudo-skin turns the icon into a button that rolls a random name into the
        // field.
        if (skinName == "_random-dice" && sceneName == "Profile")
        {
            // In the Profile scene the dice entry rolls a fresh random name into the field without
            // saving it, and shakes the dice.
            UIManager.Instance.OnClick(
                skinImageButton,
                delegate
                {
                    UsernameInput.text = GenerateUsername(true);
                    UIManager.Instance.ShakeObject(_diceImage.gameObject, 0.3f);
                }
            );

            // The skin image hides while the dice image shows. UpdateUsernameEditButton swaps them
            // back.
            _skinImage.gameObject.SetActive(false);
            _diceImage.gameObject.SetActive(true);
        }
        else
        {

            if (sceneName == "Profile")
            {
                UIManager.Instance.OnClick(
                    skinImageButton,
                    delegate
                    {
                        // In the Profile scene, clicking the player's own skin picture opens the
                        // Shop.
                        SceneManager.LoadScene("Shop");
                    }
                );
            }

        }
    }

    private GameObject ProfilePopup(bool badWords = true, string title = "", string para = "", Action callback = null)
    {

        // Any popup left from an earlier call is destroyed first, so only one is visible at a
        // time.
        if (GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "BadWordsPopup(Clone)") != null)
        {
            Destroy(GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "BadWordsPopup(Clone)").gameObject);
        }

        GameObject badWordsPopupPrefab = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "BadWordsPopup").gameObject;
        // The scene's BadWordsPopup object acts as the template, and the popup shown is a copy
        // made through InitPopup.
        GameObject badWordsPopup = UIManager.Instance.InitPopup(badWordsPopupPrefab);

        // Defaults are read from each fresh copy before the title and paragraph arguments are
        // applied.
        badWordsTitle = GameTools.GetComponentByName<Text>(badWordsPopup, "Heading").text;
        badWordsPara = GameTools.GetComponentByName<Text>(badWordsPopup, "Paragraph").text;

        if (badWords)
        {
            GameTools.GetComponentByName<Text>(badWordsPopup, "Heading").text = badWordsTitle;
            GameTools.GetComponentByName<Text>(badWordsPopup, "Paragraph").text = badWordsPara;
        }
        else if (!badWords)
        {
            GameTools.GetComponentByName<Text>(badWordsPopup, "Heading").text = title;
            GameTools.GetComponentByName<Text>(badWordsPopup, "Paragraph").text = para;
        }

        // The callback fires from both the main button and the close button.
        if (callback != null)
        {
            GameTools.GetComponentByName<Button>(badWordsPopup, "Button").onClick.AddListener(delegate { callback(); });
            GameTools.GetComponentByName<Button>(badWordsPopup, "CloseButton").onClick.AddListener(delegate { callback(); });
        }
        return badWordsPopup;
    }


    public string GenerateUsername(bool returnString = false)
    {
        string username = "";

        string[] adjectives = "adorable,adventurous,aggressive,agreeable,alert,alive,amused,angry,annoyed,annoying,anxious,arrogant,ashamed,attractive,average,awful,bad,beautiful,better,bewildered,black,bloody,blue,blue-eyed,blushing,bored,brainy,brave,breakable,bright,busy,calm,careful,cautious,charming,cheerful,clean,clear,clever,cloudy,clumsy,colorful,combative,comfortable,concerned,condemned,confused,cooperative,courageous,crazy,creepy,crowded,cruel,curious,cute,dangerous,dark,dead,defeated,defiant,delightful,depressed,determined,different,difficult,disgusted,distinct,disturbed,dizzy,doubtful,drab,dull,eager,easy,elated,elegant,embarrassed,enchanting,encouraging,energetic,enthusiastic,envious,evil,excited,expensive,exuberant,fair,faithful,famous,fancy,fantastic,fierce,filthy,fine,foolish,fragile,frail,frantic,friendly,frightened,funny,gentle,gifted,glamorous,gleaming,glorious,good,gorgeous,graceful,grieving,grotesque,grumpy,handsome,happy,healthy,helpful,helpless,hilarious,homeless,homely,horrible,hungry,hurt,ill,important,impossible,inexpensive,innocent,inquisitive,itchy,jealous,jittery,jolly,joyous,kind,lazy,light,lively,lonely,long,lovely,lucky,magnificent,misty,modern,motionless,muddy,mushy,mysterious,nasty,naughty,nervous,nice,nutty,obedient,obnoxious,odd,old-fashioned,open,outrageous,outstanding,panicky,perfect,plain,pleasant,poised,poor,powerful,precious,prickly,proud,punky,putrid,puzzled,quaint,real,relieved,repulsive,rich,scary,selfish,shiny,shy,silly,sleepy,slimey,smiling,smoggy,sore,sparkling,splendid,spotless,stormy,strange,stupid,successful,super,talented,tame,tasty,tender,tense,terrible,thankful,thoughtful,thoughtless,tired,tough,troubled,ugliest,ugly,uninterested,unsightly,unusual,upset,uptight,vast,victorious,vivacious,wandering,weary,wicked,wide-eyed,wild,witty,worried,worrisome,wrong,zany,zealous".Split(',');
        string[] nouns = "Actor,Gold,Painting,Advertisement,Grass,Parrot,Afternoon,Pencil,Airport,Guitar,Piano,Ambulance,Hair,Pillow,Animal,Hamburger,Pizza,Answer,Helicopter,Planet,Apple,Helmet,Plastic,Army,Holiday,Honey,Potato,Balloon,Horse,Queen,Banana,Hospital,Quill,Battery,House,Gun,Rain,Beach,Hydrogen,Rainbow,Beard,Ice,Raincoat,Bed,Insect,Refrigerator,Insurance,Restaurant,Boy,Slime,Iron,River,Branch,Island,Rocket,Breakfast,Jackal,Room,Brother,Jelly,Rose,Camera,Jewellery,Candle,Sandwich,Car,Juice,School,Caravan,Kangaroo,Scooter,Carpet,King,Shampoo,Cartoon,Kitchen,Shoe,Kite,Soccer,Church,Knife,Spoon,Crayon,Lamp,Stone,Crowd,Lawyer,Sugar,Daughter,Leather,Death,Library,Teacher,Lighter,Telephone,Diamond,Lion,Television,Dinner,Lizard,Tent,Disease,Lock,Doctor,Tomato,Cat,Dog,Lunch,Toothbrush,Dream,Machine,Traffic,Dress,Magazine,Train,Easter,Magician,Truck,Egg,Eggplant,Market,Umbrella,Match,Van,Elephant,Microphone,Vase,Energy,Monkey,Vegetable,Engine,Morning,Vulture,Motorcycle,Wall,Evening,Nail,Whale,Eye,Napkin,Window,Family,Needle,Wire,Nest,Xylophone,Fish,God,Yacht,Flag,Night,Yak,Flower,Notebook,Zebra,Football,Ocean,Zoo,Forest,Oil,Garden,Fountain,Orange,Gas,France,Oxygen,Girl,Furniture,Oyster,Glass,Garage,Ghost,Punk".Split(',');
        // The separators are "." and "_".
        string[] separators = ".,_".Split(',');

        bool doLoop = true;
        int numTries = 0;
        int maxTries = 10000;
        // && binds tighter than ||. The first pass always runs because of doLoop, and later passes
        // repeat while the name is longer than 14 characters, up to 10001 tries. If none fits, the
        // last name is kept.
        while (username.Length > UsernameMaxLen && numTries <= maxTries || doLoop)
        {
            doLoop = false;
            // Half the time a separator joins the two words. For example, calm, _ and Rain give
            // CALM_RAIN.
            string separatedNoun = UnityEngine.Random.Range(0, 2) > 0 ? separators[UnityEngine.Random.Range(0, separators.Length)] : "";

            username = (adjectives[UnityEngine.Random.Range(0, adjectives.Length)] + separatedNoun + nouns[UnityEngine.Random.Range(0, nouns.Length)]).ToUpper();

            numTries += 1;
        }

        // With returnString false, the name is also registered through UserTools and saved locally
        // as the login name.
        if (!returnString)
        {
            UserTools.CreateUsername(username, true);
            PlayerPrefs.SetString("username-login", username);
        }

        return username.ToUpper();
    }

    private void EditUsername()
    {
        // Switches the profile into edit mode: the input and edit buttons are hidden and only
        // Submit stays visible.
        UsernameInputButton.gameObject.SetActive(false);
        UsernameEditButton.gameObject.SetActive(false);
        UsernameInputSubmit.gameObject.SetActive(true);

        UIManager.Instance.OnClick(UsernameInputSubmit,
        delegate
        {
            SubmitUsername();
        });

        RectTransform UserIconCont = GameTools.GetComponentByName<RectTransform>(UI, "UserIconCont");

        GameTools.GetComponentByName<RectTransform>(UI, "MiniBadgeCont").gameObject.SetActive(false);


        // The dice pseudo-skin turns the icon into the random-name roller.
        ProfilePic(UserIconCont.gameObject, "_random-dice");
        


        // The warning text adapts its plurals. With 3 allowed and 1 used it says a total of 3
        // times, with 2 username changes left.
        int numLeft = MaxUsernameChanges - NumUsernameChanges();
        string times = MaxUsernameChanges == 1 ? "" : "s";
        string timesLeft = numLeft == 1 ? "" : "s";
        string _para = "You can only change your username a total of " + MaxUsernameChanges + " time" + times + " and you only have " + numLeft + " username change" + timesLeft + " left!";

        // Closing the warning focuses the field and, half a second later, shakes the dice to point
        // it out.
        UIManager.Instance.ShowPopup(ProfilePopup(false, "CHOOSE WISELY", _para, delegate {
            UsernameInput.Select();
            GameTools.DoAfter(delegate {
                UIManager.Instance.ShakeObject(GameTools.GetComponentByName<RectTransform>(UserIconCont.gameObject, "DiceImage").gameObject, 0.3f);
            }, 0.5f);
    }));
        // The separate edit button stays hidden until UpdateUsernameEditButton restores it.
        GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "EditUsername_").gameObject.SetActive(false);
        

    }

    private void SubmitUsername()
    {
        // Blocks a second submit while a request is pending, such as from the Enter key being
        // held.
        if (UsernameSubmitting)
        {
            return;
        }

        string username = UsernameInput.text;
        // Whitespace and # are removed because # separates a name from its code. For example, "
        // Cool Cat#1 " becomes COOLCAT1.
        username = Regex.Replace(username, @"\s+", "");

        username = Regex.Replace(username, @"#", "");

        username = username.ToUpper();

        UsernameInput.text = username;

        // No change
        if (UserTools.PlayerDataValue("_username") == username)
        {
            // An unchanged name sends no request and uses up no change; the view simply returns to
            // normal.
            UpdateUsernameEditButton();
        }
        // Change
        else
        {
            // The profanity check sees only letters, lowercased, so digits and punctuation cannot
            // split a word. For example, COOL_CAT.99 becomes coolcat.
            string lcStrippedUsername = Regex.Replace(username, "[^a-zA-Z]+", "").ToLower();
            var filter = new ProfanityFilter.ProfanityFilter();
            if (!filter.ContainsProfanity(lcStrippedUsername))
            {
                UsernameInputSubmit.gameObject.SetActive(false);
                UsernameInputLoading.SetActive(true);

                UsernameSubmitting = true;

                // The result arrives later. Until then the loading indicator replaces the Submit
                // button.
                UserTools.CreateUsername(username, false);
            }
            else
            {
                BadWordsWarningPopup();
            }
        }
    }

    public void UsernameChangeSuccess()
    {
        // Ends the pending state so the next edit can be submitted.
        UsernameSubmitting = false;

        UsernameInput.text = UserTools.PlayerDataValue("_username");

        int numOwnedSkins = SkinManager.Instance.GetOwnedSkins().Count;

        // Same rank and skin-count line as the initial Profile setup, based on the current Level.
        string codeSuffix = RankName(Level) + " | Owns " + numOwnedSkins + " Chumbi Skin" + (numOwnedSkins > 1 ? "s" : "");
        UsernameInput.text = PlayerPrefs.GetString("username-login");
        GameTools.GetComponentByName<Text>(UsernameInput.gameObject, "UsernameCode").text = codeSuffix;

        UpdateUsernameEditButton();
        // Confirmation popup with no callback.
        UIManager.Instance.ShowPopup(ProfilePopup(false, "Username Changed", "Now get out there and climb the highscore leaderboards!"));
    }

    public void TrackUsernameChanges()
    {
        // Adds one to the stored count. CanEditUsername compares that count with
        // MaxUsernameChanges.
        PlayerPrefs.SetInt(UsernameChangesKey, NumUsernameChanges() + 1);
    }

    public int NumUsernameChanges()
    {
        int numChanges = 0;
        // No key yet means no changes have been made.
        if (PlayerPrefs.HasKey(UsernameChangesKey))
        {
            numChanges = PlayerPrefs.GetInt(UsernameChangesKey);
        }

        return numChanges;
    }

    public bool CanEditUsername()
    {
        // For example, after 3 recorded changes, 3 < 3 is false and editing locks.
        return NumUsernameChanges() < MaxUsernameChanges;
    }

    /// <summary>
    /// With aboutToEdit true, edit mode stays open for another attempt. With false, the view
    /// returns to display mode with the real skin picture.
    /// </summary>
    public void UpdateUsernameEditButton(bool aboutToEdit = false)
    {
        if (CanEditUsername())
        {
            UsernameInput.interactable = true;
            UsernameInputButton.gameObject.SetActive(!aboutToEdit);
            UsernameEditButton.interactable = true;
            UsernameEditButton.gameObject.SetActive(!aboutToEdit);

            // True when they are about to edit, so this shouldn't happen 
            if (!aboutToEdit)
            {
                GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "EditUsername_").gameObject.SetActive(true);
            }
        }

        // Submit is visible only in edit mode, and the loading indicator is always cleared.
        UsernameInputSubmit.gameObject.SetActive(aboutToEdit);
        UsernameInputLoading.gameObject.SetActive(false);

        if (!aboutToEdit)
        {
            // Undoes what EditUsername changed: the badge returns, the dice gives way to the skin
            // image, and the icon is redrawn for the current skin.
            GameTools.GetComponentByName<RectTransform>(UI, "MiniBadgeCont").gameObject.SetActive(true);
            GameTools.GetComponentByName<RectTransform>(UI, "SkinImage").gameObject.SetActive(true);
            GameTools.GetComponentByName<RectTransform>(UI, "DiceImage").gameObject.SetActive(false);

            ProfilePic(GameTools.GetComponentByName<RectTransform>(UI, "UserIconCont").gameObject, SkinManager.Instance.GetCurrentSkinName());
        }
    }

    public void DefaultNamePopup()
    {
        if (PlayerPrefs.HasKey("default-name-popup-shown"))
        {
            return;
        }

        // The flag is written before the popup, so the message appears on one visit only.
        PlayerPrefs.SetString("default-name-popup-shown", "true");
        UIManager.Instance.ShowPopup(ProfilePopup(false, "Default Username", "We set you a random username, feel free to edit!"));
    }

    public void BadWordsWarningPopup()
    {
        // Stays in edit mode so the player can type another name.
        UsernameSubmitting = false;
        UpdateUsernameEditButton(true);
        UIManager.Instance.ShowPopup(ProfilePopup(true, "", "", delegate
        {
            UsernameInput.Select();
        }));
    }

    public void UsernameAlreadyTaken()
    {
        // Stays in edit mode, then focuses the field once the popup closes.
        UsernameSubmitting = false;
        UpdateUsernameEditButton(true);
        UIManager.Instance.ShowPopup(ProfilePopup(false, "Username Taken", "Sorry that username is already taken, try again.", delegate
        {
            UsernameInput.Select();
        }));
    }

    public void UsernameServiceDown()
    {
        UsernameSubmitting = false;
        // Unlike the rejected-name cases, a service failure returns to display mode.
        UpdateUsernameEditButton();
        UIManager.Instance.ShowPopup(ProfilePopup(false, "OH NO!", "Sorry, the username service is down, please try later."));
    }

    private void UsernameEnterSubmit()
    {
        if (SceneManager.GetActiveScene().name != "Profile")
            return;

        // Looks up the field under UIManager's UI, which is also where the Profile setup found it.
        InputField input = GameTools.GetComponentByName<InputField>(UIManager.Instance.UI, "Username") ? GameTools.GetComponentByName<InputField>(UIManager.Instance.UI, "Username") : null;
        if (AllowEnter && input.text.Length > 0)
        {
            // GetKey reports a held key on every frame. AllowEnter is cleared on submit so that
            // one press sends one request.
            if ((Input.GetKey(KeyCode.KeypadEnter) || (Input.GetKey(KeyCode.Return))))
            {
                SubmitUsername();
                AllowEnter = false;
                return;
            }
        }

        // On later frames Enter is re-armed only while the field has focus, and typing is
        // required, because empty text skips the submit branch.
        AllowEnter = input.isFocused;
    }

    public void UpdateHomeBadge()
    {
        // Outside Home, or when no skin is selected, a signed-in player with a starter skin only
        // gets that starter sprite on the profile renderer.
        if (SceneManager.GetActiveScene().name != "Home" || SkinManager.Instance.GetCurrentSkinName() == "")
        {
            if (UserTools.UserSignedIn && PlayerPrefs.HasKey("starter") && GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi"))
            GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi").sprite = SkinManager.Instance.GetSkin(PlayerPrefs.GetString("starter")).GetComponentInChildren<SpriteRenderer>().sprite;
            return;
        }
    
        // The Home badge container shows the badge and level number for the current Level.
        GameObject MainBadgeCont = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RankCont").gameObject;
        // Update badges
        MainBadgeCont.GetComponent<Image>().sprite = BadgeImage(Level);
        MainBadgeCont.GetComponentInChildren<Text>().text = Level.ToString();

        // Update Profile Button
        UIManager.Instance.OnClick(
            GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "ProfileDisplayPic"),
            delegate
            {
                SceneManager.LoadScene("Profile");
            }
        );


        // Update home rank cont
        Image miniBadgeCont = GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "MiniBadgeCont");
        Image homeRankCont = GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "RankCont");
        SpriteRenderer homeProfileChumbi = GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi");
        Text homeLevelText = GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "LevelText");
        Text homeRankLevelText = GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "HomeRankLevelText");
        Sprite skinImage = SkinManager.Instance.GetSkinImage(false, SkinManager.Instance.GetCurrentSkinName());
        // The mini badge and level text copy the values just written to the rank container.
        miniBadgeCont.overrideSprite = homeRankCont.sprite;
        homeLevelText.text = homeRankLevelText.text;
        homeProfileChumbi.sprite = SkinManager.Instance.GetSkinImage(true, SkinManager.Instance.GetCurrentSkinName());



        // Shiny event skin, display shiny animation
        if ((SkinManager.Instance.IsShiny() && !PlayerPrefs.HasKey("linked-nft-id")))
        {
            // First shiny check: only the skin's own shine, and only without a linked NFT.
            homeProfileChumbi.GetComponent<SpriteRenderer>().material = SkinManager.Instance.ShinyMaterial;
        }

        UIManager.Instance.OnClick(
            GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "RankCont"),
            delegate
            {
                SceneManager.LoadScene("Profile");
            }
        );
        if (!MainBadgeCont.activeSelf)
        {
            GameTools.FadeIn(MainBadgeCont, 0.4f);
        }


        SpriteRenderer _chumbiSprite = GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi");
        Sprite chumbiSprite = SkinManager.Instance.GetSkin(PlayerPrefs.GetString("current-skin-name")).GetComponentInChildren<SpriteRenderer>().sprite;

        if (UserSignedIn)
        {
           // Replaces the sprite set above with the skin renderer's sprite, or with none when an
           // NFT is linked, which LinkedNFTUpdateAsync then fills.
           _chumbiSprite.sprite = PlayerPrefs.HasKey("linked-nft-id") ? null : chumbiSprite;
        }

        // Shiny event skin, display shiny animation
        if ((PlayerPrefs.GetString("linked-nft-shiny") == "true" || SkinManager.Instance.IsShiny() && !PlayerPrefs.HasKey("linked-nft-id")))
        {

            // Same shiny rule as the Profile scene: a shiny linked NFT, or a shiny skin with no
            // NFT linked.
            _chumbiSprite.material = SkinManager.Instance.ShinyMaterial;
            _chumbiSprite.gameObject.AddComponent<Shine>();
            GameTools.GetComponentByName<ParticleSystem>(UIManager.Instance.UI, "ShinySparkles(Clone)").gameObject.SetActive(true);

        }

        // Check if slime god has been reached in either classic or arcade mode
        if (!PlayerPrefs.HasKey("linked-nft-id") && PlayerPrefs.GetString(SkinManager.Instance.GetCurrentSkinName() + "-slime-god-reached") == "true")
        {
            // As in the Profile scene, the crown appears only for the skin's own picture.
            GameTools.GetComponentByName<SpriteRenderer>(GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "ProfileDisplayPic").gameObject, "Crown").gameObject.SetActive(true);
        }


    }

    /// <summary>
    /// Total XP needed to go from fromLevel to toLevel: LevelCost for each level, plus
    /// LevelCostGrowth times each level being left. For example, CalcLevelCost(3) = 25 × 3 + 5 × (0
    /// + 1 + 2) = 90.
    /// </summary>
    public int CalcLevelCost(int toLevel, int fromLevel = 0)
    {
        if (toLevel < 1)
        {
            // Any target below level 1 costs nothing, whatever fromLevel is.
            return 0;
        }

        int diff = toLevel - fromLevel;

        int diffGrowth = 0;
        for (int i = fromLevel; i < toLevel; i++)
        {
            diffGrowth += LevelCostGrowth * i;
        }

        return LevelCost * diff + diffGrowth;
    }

    /// <summary>
    /// Finds the highest level whose cumulative cost is not above xp. For xp 60, costs 0, 25 and 55
    /// are below it and 90 is not, so the loop stops at 3 and steps back to 2. Exactly 55 also
    /// gives 2.
    /// </summary>
    public int CalcLevelFromXP(int xp)
    {
        int level = 0;
        // Linear search that recomputes the cost from level 0 on each step.
        while (CalcLevelCost(level) < xp)
        {
            level += 1;
        }

        if (CalcLevelCost(level) > xp)
        {
            level -= 1;
        }

        return level;
    }

    public void SkinXP(string rarity)
    {
        // An unknown rarity leaves 0, which AddXP ignores.
        int xpToGive = 0;

        switch (rarity)
        {
            case "common":
                xpToGive = 1000;
                break;
            case "rare":
                xpToGive = 2000;
                break;
            case "epic":
                xpToGive = 4000;
                break;
            case "legendary":
                xpToGive = 10000;
                break;
            case "mythic":
                xpToGive = 25000;
                break;
            case "eternal":
                xpToGive = 25000;
                break;
        }

        AddXP(xpToGive);
    }

    /// <summary>
    /// For example, XP 50 at level 1 plus 40 gives XP 90 and level 3, so two levels are gained. The
    /// notification animates from 50, and the server gets the new totals along with a level-up
    /// flag.
    /// </summary>
    public void AddXP(int _xp, float delay = 0f)
    {
        // Zero or negative amounts change nothing and show no notification.
        if (_xp <= 0)
        {
            return;
        }


        int progressFrom = 0;
        int levelsGained = 0;

        int initialXP = XP;

        XP += _xp;
        progressFrom = Level;
        Level = CalcLevelFromXP(XP);
        levelsGained = Level - progressFrom;

        // The notification can be delayed, for example behind a results screen. It uses the values
        // captured now.
        GameTools.DoAfter(() =>
        {
            ShowXPNotification(true, initialXP, _xp, levelsGained);
        }, delay);

        // The last argument is true only when at least one level was gained.
        UserTools.UpdateXPandLevel(XP, Level, levelsGained > 0);
    }

    private string RankName(float level)
    {
        string rankName = "Apprentice";

        // With 4 tiers of 25 levels, each rank spans 100 levels: 0–99 Apprentice, 100–199
        // Explorer, 200–299 Guardian, 300 and up Sage.
        float rankLevels = NumTiers * TierSize; // Levels per rank
        if (level < rankLevels * 1)
        {
            rankName = "Apprentice";
        }
        else if (level >= rankLevels * 1 && level < rankLevels * 2)
        {
            rankName = "Explorer";
        }
        else if (level >= rankLevels * 2 && level < rankLevels * 3)
        {
            rankName = "Guardian";
        }
        else if (level >= rankLevels * 3)
        {
            rankName = "Sage";
        }

        return rankName;
    }

    private int TierImageIndex(int level)
    {
        // TierSize is a float, so the division is not integer division, and floor then gives the
        // badge. For example, level 99 gives index 3, and the next line caps the index at the last
        // badge.
        int index = (int)Mathf.Floor(level / TierSize);
        index = index <= Badges.Length - 1 ? index : Badges.Length - 1;

        return index;
    }

    /// <summary>
    /// Tier within the current rank, from 1 to 4. For example, level 130 gives rank 1, and (130 −
    /// 100) / 25 = 1.2 floors to 1, so tier 2.
    /// </summary>
    private float TierFromLevel(float level)
    {
        float levelsPerRank = NumTiers * TierSize;
        float rank = Mathf.Floor(level / levelsPerRank);

        return Mathf.Floor((level - (rank * levelsPerRank)) / TierSize) + 1;
    }

    private Sprite BadgeImage(int level)
    {
        // Badge sprite for a level, through TierImageIndex.
        return Badges[TierImageIndex(level)];
    }

    /// <summary>
    /// Within this class, TierUp is reached only from AnimateProgressBar's level-up branch, which
    /// runs for the XP notification, so Notification exists when it runs.
    /// </summary>
    private void TierUp()
    {
        Sprite rankIcon = BadgeImage(Level);

        RankUpPopup = UIManager.Instance.InitPopup(RankUpPopupPrefab, "Player", false);
        GameObject badgeButton = GameTools.GetComponentByName<Image>(RankUpPopup, "Badge").gameObject;
        badgeButton.GetComponent<Image>().sprite = rankIcon;
        GameTools.GetComponentByName<Image>(Notification, "Badge").sprite = rankIcon;
        GameTools.GetComponentByName<Text>(RankUpPopup, "Level").text = Level.ToString();
        // Shows the rank and tier, for example "Explorer Tier 2" for level 130.
        GameTools.GetComponentByName<Text>(RankUpPopup, "TierText").text = RankName(Level) + " Tier " + TierFromLevel(Level).ToString();

        UIManager.Instance.OnClick(badgeButton.GetComponent<Button>(),
        delegate
        {
            SceneManager.LoadScene("Profile");
        });

        // On Home, the rank container gets the new badge and level as well.
        if (SceneManager.GetActiveScene().name == "Home")
        {
            GameObject MainBadgeCont = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RankCont").gameObject;
            MainBadgeCont.GetComponent<Image>().sprite = BadgeImage(Level);
            MainBadgeCont.GetComponentInChildren<Text>().text = Level.ToString();
        }

        UIManager.Instance.ShowPopup(RankUpPopup);
        UIManager.Instance.PulseObject(RankUpPopup, 0.25f);
        UIManager.Instance.PulseObject(badgeButton, 0.25f);

        AudioManager.Instance.PlaySound("xp");
    }

    private void ShowXPNotification(bool show, int initialXP = 0, int xpGained = 0, int levelsGained = 0)
    {
        if (show)
        {
            // Hides the banner ad while the notification is shown, unless ads are removed.
            if (!AdTools.AdsRemoved)
            {
                AdTools.HideBanner(true);
            }

            if (Notification != null)
            {
                // Only one notification exists at a time, and a new gain replaces the old one.
                Destroy(Notification);
            }

            // Parented to the game-over screen during gameplay, and to the scene UI otherwise.
            if (GameController.Instance != null)
            {
                Notification = Instantiate(XPNotificationPrefab, GameController.Instance.GameOverScreen.transform);
            }
            else
            {
                Notification = Instantiate(XPNotificationPrefab, UIManager.Instance.UI.transform);
            }

            // Starts from the level before the gain. AnimateProgressBar raises the number as each
            // level completes.
            GameTools.GetComponentByName<Image>(Notification, "Badge").sprite = BadgeImage(Level - levelsGained);
            GameTools.GetComponentByName<Text>(Notification, "LevelText").text = (Level - levelsGained).ToString();
            GameTools.GetComponentByName<Text>(Notification, "XPGainedText").text = "+" + xpGained.ToString("n0");

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(Notification, "Badge"),
            delegate
            {
                SceneManager.LoadScene("Profile");
            });


            AudioManager.Instance.PlaySound("select");

            Image bar = GameTools.GetComponentByName<Image>(Notification, "ProgressBar");
            Text progressText = GameTools.GetComponentByName<Text>(Notification, "ProgressText");

            // Any earlier bar animation, on the Profile bar or an older notification, is stopped
            // first.
            if (ProgressBarRoutine != null)
                StopCoroutine(ProgressBarRoutine);
            ProgressBarRoutine = StartCoroutine(AnimateProgressBar(bar, progressText, initialXP, levelsGained, true));

            GameTools.FadeInUp(Notification, 1f, 20f, true);

            // Fades out after 7.5 s. The banner comes back later when the bar chain ends with
            // ShowXPNotification(false).
            GameTools.DoAfter(() =>
            {

            GameTools.FadeOutDown(Notification, 0.4f, 2f, false);
            }, 7.5f);
        }
        else
        {
            // The banner returns after the 0.4 s fade.
            if (!AdTools.AdsRemoved)
            {
                GameTools.DoAfter(() =>
                {
                    AdTools.HideBanner(false);
                }, 0.4f);
            }

            GameTools.FadeOutDown(Notification, 0.4f, 2f, true);
        }
    }

    /// <summary>
    /// Animates one level at a time, restarting itself with levelsGained − 1 until it reaches the
    /// current level. Example: XP 50→90, Level 3, levelsGained 2. First pass 50→55 of 55 (bar
    /// 0.83→1); second pass 55→90 of 90; third pass 90 of 130, bar 0, then the notification is
    /// closed.
    /// </summary>
    public IEnumerator AnimateProgressBar(Image bar, Text progressText, int initialXP, int levelsGained, bool firstCall = false)
    {

        float t = 0f;

        // Fast gains get faster
        float duration = levelsGained > 5 ? 0.4f : levelsGained > 2 ? 0.6f : levelsGained > 0 ? 0.8f : 1.2f;
        // The level this pass shows, counting up as passes complete.
        int displayedLevel = Level - levelsGained;
        int level0ToLevelXP = CalcLevelCost(displayedLevel);
        int levelToNextLevelXP = CalcLevelCost(displayedLevel + 1);
        // Only the first pass starts partway, at initialXP's share of the level. For example, (50
        // − 25) / (55 − 25) = 0.83.
        float startBarXP = firstCall ? ((float)initialXP - (float)level0ToLevelXP) / ((float)levelToNextLevelXP - (float)level0ToLevelXP) : 0f;
        // A pass that completes a level ends full. The last pass ends at XP's share of the current
        // level.
        float endBarXP = levelsGained > 0 ? 1f : (((float)XP - (float)CalcLevelCost(displayedLevel)) / ((float)levelToNextLevelXP - (float)CalcLevelCost(displayedLevel)));

        Vector3 startValue = new Vector3(startBarXP, 0f, 0f);
        Vector3 endValue = new Vector3(endBarXP, 0f, 0f);

        // Later passes count from the start of their level's XP.
        int startXP = firstCall ? initialXP : CalcLevelCost(displayedLevel);
        int endXP = levelsGained > 0 ? levelToNextLevelXP : XP;

        int infinityStopper = 0;
        // Stops early if the bar or its text is destroyed. The frame counter also caps the loop at
        // 5000 frames.
        while (t <= 1f && infinityStopper < 5000)
        {
            if (bar == null || progressText == null)
            {
                yield break;
            }

            // t advances in real time over twice the duration. For example, no level gained gives
            // 1.2, so the pass takes 2.4 s.
            t += Time.unscaledDeltaTime / (duration * 2f);
            // A doubled Hermite curve eases the bar, while the number below counts linearly with
            // t.
            var lerp = GameTools.Hermite(GameTools.Hermite(t));
            float xpLerp = Vector3.Lerp(startValue, endValue, lerp).x;
            int xpLerpNum = (int)((endXP - startXP) * t);

            // The displayed value never passes endXP, even when t overshoots 1.
            int xpToDisplay = startXP + xpLerpNum <= endXP ? startXP + xpLerpNum : endXP;

            bar.fillAmount = xpLerp;
            progressText.text = xpToDisplay.ToString("n0") + " / " + levelToNextLevelXP.ToString("n0");
            infinityStopper += 1;
            yield return null;
        }

        // The last frame may end short, so the final value is written explicitly.
        progressText.text = endXP.ToString("n0") + " / " + levelToNextLevelXP.ToString("n0");
        // A completed level that is a multiple of 25, such as 24→25, starts a new tier and badge,
        // and the rank-up popup follows half a second later.
        if (levelsGained > 0 && (displayedLevel + 1) % TierSize == 0f)
        {
            GameTools.DoAfter(() =>
            {
                TierUp();
            }, 0.5f);
        }

        if (levelsGained > 0)
        {
            GameObject badgeCont = GameTools.GetComponentByName<RectTransform>(Notification, "Badge").gameObject;


            Text levelText = GameTools.GetComponentByName<Text>(Notification, "LevelText");
            levelText.text = (displayedLevel + 1).ToString();

            // Pulses the notification badge when its level number goes up.
            UIManager.Instance.PulseObject(badgeCont);

            if (SceneManager.GetActiveScene().name == "Home")
            {
                GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "HomeRankLevelText").text = Level.ToString();
            }


            if (ProgressBarRoutine != null)
                StopCoroutine(ProgressBarRoutine);
            // The next pass runs with firstCall false, so it starts from the beginning of its
            // level.
            ProgressBarRoutine = StartCoroutine(AnimateProgressBar(bar, progressText, 0, levelsGained - 1));
        }
        else
        {
            // The chain has reached the current level, so the notification closes a second later.
            GameTools.DoAfter(() =>
            {
                ShowXPNotification(false);
            }, 1f);
        }

    }

    public IEnumerator AnimateFriendshipProgressBar(int friendshipLevel)
    {
        float t = 0f;
        float duration = 1.5f;
        float start = 0;
        // A friendship level of 0 still fills 1% so the bar is visible. Otherwise the fill is
        // level / MAX_FRIENDSHIP_LEVEL.
        float end = friendshipLevel > 0 ? (float)friendshipLevel / (float)UserTools.MAX_FRIENDSHIP_LEVEL : 0.01f;


        Image bar = GameTools.GetComponentByName<Image>(UIManager.Instance.UI, "FriendshipProgressBar");


        Vector3 startValue = new Vector3(start, 0f, 0f);
        Vector3 endValue = new Vector3(end, 0f, 0f);

        int infinityStopper = 0;
        while (t <= 1f && infinityStopper < 5000)
        {
            if (bar == null)
            {
                yield break;
            }

            // Same timing as the XP bar: 1.5 s doubled to 3 s of real time.
            t += Time.unscaledDeltaTime / (duration * 2f);
            var lerp = GameTools.Hermite(GameTools.Hermite(t));
            float xpLerp = Vector3.Lerp(startValue, endValue, lerp).x;

            bar.fillAmount = xpLerp;
            infinityStopper += 1;
            yield return null;
        }
    }


    // Row parsing helpers

    internal static string GetField(string[] row, int idx, string fallback = "???")
    {
        // A null row, an index out of range and an empty cell all return the fallback. This is how
        // short placeholder rows still render.
        if (row == null || idx < 0 || idx >= row.Length || string.IsNullOrEmpty(row[idx])) return fallback;
        return row[idx];
    }

    /// <summary>
    /// "NAME#1234" gives NAME and 1234. "A#B#C" splits at the first # into A and B#C. Whatever is
    /// missing falls back to "???" or "0000".
    /// </summary>
    internal static void SplitUsername(string full, out string uname, out string ucode)
    {
        uname = "???";
        ucode = "0000";

        if (string.IsNullOrEmpty(full)) return;

        int hash = full.IndexOf('#');
        // The # must have text on both sides. "#1234" and "NAME#" drop through to the split.
        if (hash > 0 && hash < full.Length - 1)
        {
            uname = full.Substring(0, hash);
            ucode = full.Substring(hash + 1);
            return;
        }

        // fallback split on '#'
        var parts = full.Split('#');
        // For "#1234" the name stays "???" and the code is 1234. For "NAME#" or "NAME" the name is
        // kept and the code stays "0000".
        if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0])) uname = parts[0];
        if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1])) ucode = parts[1];
    }

    internal static int ParseInt(string s, int fallback = 0)
    {
        // Parses in the current culture, with no group separators, so "1,000" gives the fallback.
        return int.TryParse(s, out var v) ? v : fallback;
    }
}
