/*
 * Runs one play session as a scene singleton: Start sets up skin, HUD and tutorial, Update tracks
 * altitude, item timers and death, and two realtime coroutines spawn items and refresh the HUD.
 * PreGenStructurePattern plans the layout as [variant index, center Y, height] entries ending in a
 * slime wall, and SpawnStructuresAndObstacles instantiates each one as the player nears it,
 * replanning once the wall spawns. Magnet, shield and super item are per-second countdown
 * coroutines over shared flags that ItemTimer draws. CheckGameOver freezes time, shows the
 * game-over screen and saves stats; Continue revives the run and adjusts counters so credited
 * rewards are not resent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Only one controller is meant to live per scene: Awake claims the static Instance, and the
/// spawning and HUD coroutines keep looping only while Instance is not null.
/// </summary>
public class GameController : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake; a second controller in the same scene destroys its own game object
    /// instead of replacing this one.
    /// </summary>
    public static GameController Instance;
    [HideInInspector] public AudioManager AudioManager;

    /// <summary>
    /// Coin and CHMB are the two prefabs SpawnCHMBOrLuckyStars alternates between when it lays out
    /// a cluster.
    /// </summary>
    public GameObject Coin;
    public GameObject CHMB;
    public GameObject MagnetPrefab;
    public GameObject ShieldPrefab;
    public GameObject SuperItemPrefab;
    public GameObject BoosterPrefab;
    public Sprite[] ItemEffects;
    public GameObject MagnetParticles;
    public GameObject SuperItemParticles;

    /// <summary>
    /// Prefab pools indexed by the variant number stored in each planned structure entry;
    /// pregeneration picks each index with RandomIntExcept so a kind does not reuse the variant it
    /// used last.
    /// </summary>
    public GameObject[] darkSquares;
    public GameObject[] DoubleSquares;
    /// <summary>
    /// Booster, obstacle, double-square and gate prefabs carry a _Data component whose Qty is read
    /// as the entry's planned height.
    /// </summary>
    public GameObject[] BoosterSections;
    public GameObject[] ObstacleSections;
    public GameObject[] DarkGates;

    public AnimationCurve PlayerBounceCurve;
    public AnimationCurve PlayerSwellCurve;
    public AnimationCurve PlayerUnSwellCurve;

    public GameObject DarkSquarePulsePrefab;
    /// <summary>
    /// Step added to each game-over counter per frame. AnimateGameOverStats multiplies it by 1.005
    /// and rounds up, so while it is well below 200 it grows by exactly one each frame: 1, 2, 3 and
    /// so on; larger values grow faster.
    /// </summary>
    private int countSpeed = 1;
    private int scoreCounter;
    private int altitudeCounter;
    private int slimeCounter;
    private int coinCounter;
    /// <summary>
    /// Default divisor for EnterSlowMotion when it gets ratio 0: timeScale becomes 1 / 5 = 0.2 and
    /// fixedDeltaTime 0.02 / 5 = 0.004.
    /// </summary>
    [HideInInspector] public float slowMotionRatio = 5f;
    /// <summary>
    /// Baseline values restored by ExitSlowMotion, Resume and the scene-leaving methods;
    /// originalFixedTimeScale holds a fixedDeltaTime in seconds, not a scale.
    /// </summary>
    [HideInInspector] public float originalTimeScale = 1f;
    [HideInInspector] public float originalFixedTimeScale = 0.02f;
    [HideInInspector] public float originalMaximumDeltaTime = 0.1f;
    /// <summary>
    /// Cleared by StartTutorial and by the step 3 pause; set again by TutorialStep1 and
    /// UseSuperItem.
    /// </summary>
    [HideInInspector] public bool InputEnabled = true;
    /// <summary>
    /// Factor applied to HighestAltitude for the game-over altitude counter and the distance stats;
    /// starts at 1.
    /// </summary>
    [HideInInspector] public int altitudeMultiplyer = 1;
    /// <summary>
    /// Seeds every wall Y field and the radar distance in Start.
    /// </summary>
    private float slimeWallDistance = 60f;
    private float slimeWallExtraDistance = 120f;
    [HideInInspector] public bool spawnNextWall = true;
    private float minDarkSquareInterval = 35f;
    private float distanceFromWall = 10000f;
    private float percentageFromWall = 1f;
    /// <summary>
    /// Distance from the player up to the targeted wall, recomputed by UpdateGameUI every 0.14 s
    /// and clamped at zero; the coin-cluster spawners need it above itemWallOffset.
    /// </summary>
    private float playerDistanceFromWall = 1000f;
    /// <summary>
    /// Set in WallReached to the gap between the new current wall Y and the player at the moment of
    /// contact.
    /// </summary>
    private float TotalDistanceFromWall = 1000f;
    /// <summary>
    /// Coin clusters spawn only while playerDistanceFromWall exceeds this, so none appear in the
    /// last 50 units below a wall.
    /// </summary>
    private float itemWallOffset = 50f;

    public GameObject CameraContainer;
    [HideInInspector] public CameraController CameraController;
    /// <summary>
    /// Shown by CheckGameOver and ShowContinuePopup; Continue hides the game-over screen again and
    /// restores GameUI.
    /// </summary>
    public GameObject GameOverScreen;
    public GameObject ContinuePopup;
    public GameObject GameUI;
    private Text scoreText;
    private Text scoreMult;
    private Text highscoreText;
    private Text coinText;
    private Text chmbText;
    private Text radarText;
    private Text itemTimerText;
    private GameObject mainCamera;
    [HideInInspector] public GameObject Player;

    /// <summary>
    /// Once true it stays true until Continue clears it, so CheckGameOver keeps taking its
    /// game-over path on every frame.
    /// </summary>
    [HideInInspector] public bool GameOver = false;
    [HideInInspector] public bool PlayAgain = false;
    /// <summary>
    /// Also set by Pause and CheckGameOver when they stop time, which lets ExitSlowMotion restore
    /// the normal timescale after them as well.
    /// </summary>
    [HideInInspector] public bool isInSlowMotion = false;
    [HideInInspector] public bool isPaused = false;
    /// <summary>
    /// Set before a scene change so CheckGameOver stops forcing timeScale to 0 while the next scene
    /// loads.
    /// </summary>
    [HideInInspector] public bool isReturningHome = false;
    [HideInInspector] public bool isGoingToQuests = false;

    /// <summary>
    /// True from StartTutorial until the tutorial Play button; while set, Update watches for the
    /// first climb and Start gives the pause buttons no listeners.
    /// </summary>
    [HideInInspector] public bool TutorialRunning = false;
    /// <summary>
    /// HUD coin total: starts at the account balance and gains one per coin collected, so it is not
    /// the run's own count.
    /// </summary>
    [HideInInspector] public int UICoinsNumber = 0;
    /// <summary>
    /// Coins picked up this run; Continue does not reset it, so CoinsCredited is subtracted before
    /// crediting.
    /// </summary>
    [HideInInspector] public int CoinsCollected = 0;
    /// <summary>
    /// Whole units climbed above the start height, refreshed each frame by TrackAltitude;
    /// HighestAltitude keeps its maximum.
    /// </summary>
    private int altitude;
    /// <summary>
    /// Integer start height, -22 from playerInitialPosition, subtracted so altitude reads 0 at
    /// spawn.
    /// </summary>
    [HideInInspector] public int playerStartAltitude;
    private bool hasContinued = false;
    [HideInInspector] public int SlimeSlurped = 0;
    [HideInInspector] public int SlimeWallsReached = 0;
    [HideInInspector] public int CorruptSlimeSlurped = 0;
    /// <summary>
    /// Maximum altitude of the run; feeds the game-over counter, the best scores and the distance
    /// stats.
    /// </summary>
    [HideInInspector] public int HighestAltitude = 0;
    [HideInInspector] public int TotalCoinsThisRun = 0;
    /// <summary>
    /// Part of CoinsCollected already sent by an earlier game over in the same run;
    /// UpdateCoinsAndStats credits CoinsCollected minus this. Example: 40 coins, continue (40
    /// credited), die again with 65, and 25 are sent.
    /// </summary>
    private int CoinsCredited = 0;
    [HideInInspector] public int DarkSquaresSmashed = 0;
    [HideInInspector] public int LargeDarkSquaresSmashed = 0;
    /// <summary>
    /// Y of the wall currently targeted; WallReached shifts it into previousSlimeWallSpawnY and
    /// replaces it with nextSlimeWallSpawnY.
    /// </summary>
    [HideInInspector] public float currentSlimeWallSpawnY;
    [HideInInspector] public float previousSlimeWallSpawnY;
    private float nextSlimeWallSpawnY;
    private float darkSquareInterval;
    private bool SideSquareScreenSide = false;
    /// <summary>
    /// Set by UpdateWallRadarDistance to the next wall Y plus 10.
    /// </summary>
    private float wallRadarDistance;
    private float PreviousWallTouchPosY;
    /// <summary>
    /// Cached Player component of the spawned skin, used for glows, revive, tank and gravity calls.
    /// </summary>
    [HideInInspector] public Player PlayerScript;
    [HideInInspector] public Vector3 playerInitialPosition;
    /// <summary>
    /// CheckGameOver does nothing while this is false, so the fall-below-screen check waits until
    /// it is raised.
    /// </summary>
    public bool playerReady = false;

    /// <summary>
    /// Fuel blobs by their GUID; each spawn adds its blob before positioning it through this map,
    /// and DestroySlimeBlob removes entries.
    /// </summary>
    [HideInInspector] public Dictionary<Guid, SlimeBlob> slimeBlobs = new Dictionary<Guid, SlimeBlob>();

    /// <summary>
    /// Counts Update frames since the scene started.
    /// </summary>
    [HideInInspector] public int pollRate = 0;
    private bool loggedIn = false;

    /// <summary>
    /// Extra distance below the screen bottom before a fall counts as death, one unit here.
    /// </summary>
    private float gameOverBuffer = 1f;

    /// <summary>
    /// Set once the continue popup is closed or acted on; ShowContinuePopup then refuses to open it
    /// again and the timeout coroutine stops.
    /// </summary>
    private bool continuePopupActionTaken = false;
    private bool continueRun = true;

    /// <summary>
    /// Each flag ends one counter of the game-over animation; all start false and are set when
    /// their counter reaches its target.
    /// </summary>
    private bool stopCountingScore = false;
    private bool stopCountingAltitude = false;
    private bool stopCountingSlime = false;
    private bool stopCountingCoins = false;

    /// <summary>
    /// Item state shared between the Use methods, their countdown coroutines and ItemTimer.
    /// ActiveTime counts whole seconds left and TotalActiveTime is the denominator of the timer
    /// fill.
    /// </summary>
    [HideInInspector] public bool MagnetActive = false;
    [HideInInspector] public bool ShieldActive = false;
    /// <summary>
    /// Shield granted by an arrow boost: it has no timer or countdown and ItemTimer does not draw
    /// it; it ends only through DisableShield with arrowBoost true.
    /// </summary>
    [HideInInspector] public bool ArrowBoostShieldActive = false;
    [HideInInspector] public bool SuperItemActive = false;
    [HideInInspector] public int MagnetActiveTime = 0;
    [HideInInspector] public int TotalMagnetActiveTime = 0;
    [HideInInspector] public int ShieldActiveTime = 0;
    [HideInInspector] public int TotalShieldActiveTime = 0;
    [HideInInspector] public int SuperItemActiveTime = 0;
    [HideInInspector] public int TotalSuperItemActiveTime = 0;
    /// <summary>
    /// Inventory counts loaded by ManagePowerups; UpdateGameUI hides a button whose count is 0.
    /// </summary>
    [HideInInspector] public int numMagnets = 0;
    /// <summary>
    /// Handle of the running magnet countdown, so a new UseMagnet can stop it and start one
    /// countdown in its place.
    /// </summary>
    private Coroutine magnetCoroutine;
    [HideInInspector] public int numShields = 0;
    public Button MagnetButton;
    public Button ShieldButton;

    /// <summary>
    /// Tutorial stage flags: step 1 fades in its hint, step 2 runs in slow motion, step 3 shows the
    /// basics panes; the coroutine handles let later steps and the skip button stop pending fades.
    /// </summary>
    [HideInInspector] public bool Tut1Running = false;
    private Coroutine tut1Coroutine;
    [HideInInspector] public bool Tut2Running = false;
    private Coroutine tut2Coroutine;
    [HideInInspector] public bool Tut3Running = false;

    /// <summary>
    /// Index into SlimeWallYPositions that the radar measures to. Pregeneration sets it to 0 while
    /// one or two walls are planned and to Count - 2 after that, one behind the newest planned
    /// wall.
    /// </summary>
    public int CurrentWallIndex =
        0; // starts at 0 which is what the player will see as the first wall that doesn't include the player start position at 0,0
    /// <summary>
    /// True only for item-based shields, not arrow-boost ones; cleared in DisableShield.
    /// </summary>
    public bool NonBoosterShieldActive = false;

    /// <summary>
    /// Rotating list of the four structure kinds, filled on the first pregeneration;
    /// StructuresAndObstaclesIndex points at the kind chosen last.
    /// </summary>
    private List<string> StructuresAndObstaclesPattern = new List<string>();
    /// <summary>
    /// Spawn-count value at which a pattern ends with a slime wall. It grows by one after every
    /// wall, and since the count restarts at 1, not 0, after each wall, patterns hold 4, 4, 5, 6
    /// and so on structures.
    /// </summary>
    private int NumStructuresAndObstacles = 4;
    private int StructuresAndObstaclesIndex = 0;
    private int StructuresAndObstaclesSpawnCount = 0;
    /// <summary>
    /// How far above the player the next planned entry may be when it is instantiated: 45, or 80
    /// for booster sections.
    /// </summary>
    private float SpawnDistFromPlayer = 45f;
    /// <summary>
    /// Planned non-corrupt entries since the last corrupt entry or wall; at 2 the next pick is
    /// forced to Corrupt once CurrentWallIndex is at least 1.
    /// </summary>
    private int SpawnsSinceCorrupt = 0;
    /// <summary>
    /// Toggled on every cluster trigger so coin and CHMB clusters alternate.
    /// </summary>
    bool SpawnCHMB = false;
    Coroutine currentSpawnCoroutine;
    /// <summary>
    /// Gap kept between the edges of consecutive planned entries.
    /// </summary>
    private float DistBetweenStructures = 28f;

    /// <summary>
    /// CHMB counters mirror the coin ones: UICHMBNumber starts at the account amount, CHMBCollected
    /// is reset by Continue, and TotalCHMBThisRun covers the whole run for stats.
    /// </summary>
    private int UICHMBNumber;
    private int CHMBCollected = 0;
    private int TotalCHMBThisRun = 0;

    private GameObject LastSingleBooster;
    /// <summary>
    /// The current plan: one entry per structure with Key as the kind and Value as [variant index,
    /// center Y, height], ending in a SlimeWall entry [0, Y, 0]. Replaced by a new list each time a
    /// wall spawns.
    /// </summary>
    private List<KeyValuePair<string, float[]>> PreGenStructures = new List<KeyValuePair<string, float[]>>();
    private int PreGenStructuresIndex = 0;
    /// <summary>
    /// Slots inside each entry's float array: 0 variant index, 1 center Y, 2 height.
    /// </summary>
    private int PreGenArrayPosY = 1;
    private int PreGenArrayHeight = 2;
    private int PreGenArrayRandIndex = 0;
    /// <summary>
    /// Added to the wall-minus-player distance on the radar, so the readout is 3 less than the raw
    /// gap.
    /// </summary>
    private float SlimeWallPosErrorOffset = -3f;

    /// <summary>
    /// Keeps PreGenStructurePattern looping; cleared when a wall entry is appended.
    /// </summary>
    private bool RunPreGen = false;
    /// <summary>
    /// Y of every planned wall in order; one is appended per pattern, and the radar reads the entry
    /// at CurrentWallIndex.
    /// </summary>
    public List<float> SlimeWallYPositions = new List<float>();

    /// <summary>
    /// Items whose Y is within 90 of this are skipped by the spawners; the large start value keeps
    /// that check from rejecting anything near the start.
    /// </summary>
    private float LastBoosterSectionPosY = 1000000f;

    /// <summary>
    /// Side for the next side square; re-rolled after each one spawns, so the first uses the
    /// default false.
    /// </summary>
    private bool SideSquareLeft;
    /// <summary>
    /// Running Y cursor of the plan: each planned entry moves it to that entry's center, and it
    /// carries over into the next pattern.
    /// </summary>
    private float ObstaclePosY;
    /// <summary>
    /// Last variant chosen per kind, passed to RandomIntExcept so that kind does not repeat its
    /// previous variant.
    /// </summary>
    private int LastObstacleSectionIndex;
    private int BoosterSectionIndex;
    private int DoubleSideIndex;
    private int SideSquareIndex;
    private int DarkGateIndex;

    /// <summary>
    /// Runs before Start: resolves the singleton, camera controller and audio, and fixes the spawn
    /// point that Start uses for the skin.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
        }
        else if (Instance != this) {
            Destroy(gameObject);
        }

        CameraController = CameraContainer.GetComponent<CameraController>();
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        AudioManager = FindObjectOfType<AudioManager>();

        // Start point (0, -22); playerStartAltitude becomes -22, so TrackAltitude reports 0 until
        // the player rises.
        playerInitialPosition = new Vector3(0, -22, 0);
        playerStartAltitude = (int)playerInitialPosition.y;
    }

    /// <summary>
    /// Order matters here: the tutorial check runs before the pause buttons are wired, SetupSkin
    /// creates Player before anything reads it, and PreGenStructurePattern fills the plan and
    /// SlimeWallYPositions before SpawnItems and UpdateGameUI start indexing them.
    /// </summary>
    private void Start() {
        GameTools.ResetGameTools();
        UserTools.UpdatePlayerActivity();
        // Any stored value other than "true", including a missing key, starts the tutorial, which
        // sets TutorialRunning before the pause wiring below.
        if (PlayerPrefs.GetString("tutorial-completed") != "true") {
            StartTutorial();
        }

        SetupSkin();
        scoreText = GameTools.GetComponentByName<Text>(GameUI, "ScoreText");
        scoreMult = GameTools.GetComponentByName<Text>(GameUI, "ScoreMult");
        highscoreText = GameTools.GetComponentByName<Text>(GameUI, "HighscoreText");
        coinText = GameTools.GetComponentByName<Text>(GameUI, "CoinText");
        chmbText = GameTools.GetComponentByName<Text>(GameUI, "CHMBText");
        radarText = GameTools.GetComponentByName<Text>(GameUI, "RadarText");
        itemTimerText = GameTools.GetComponentByName<Text>(GameUI, "ItemTimer");
        itemTimerText.gameObject.SetActive(true);


        // Both buttons spend one owned item (itemUsed true) with the default duration (activeTime
        // 0).
        MagnetButton.onClick.AddListener(delegate { UseMagnet(0, true); });
        ShieldButton.onClick.AddListener(delegate { UseShield(0, true); });

        ManagePowerups();
        // In the tutorial the pause, resume and overlay buttons get no listeners.
        if (!TutorialRunning) {
            GameTools.GetComponentByName<Button>(GameUI, "PauseButton").onClick.AddListener(delegate { Pause(); });
            GameTools.GetComponentByName<Button>(GameUI, "Resume").onClick.AddListener(delegate { Resume(true); });
            // Resume on black overlay click
            GameTools.GetComponentByName<Button>(GameUI, "PauseOverlay").onClick.AddListener(delegate { Resume(true); });
        }

        // Move Gameplay Buttons Slightly Up if Resolution is Lower
        float minRatio = 16f / 9;
        // Only screens taller than 16:9 by over 0.1 qualify: 1080×2400 gives 2.22, above 1.878,
        // and moves the buttons to y -530, while 1080×1920 gives 1.778 and keeps them.
        if ((float)Screen.height / Screen.width > minRatio + 0.1f) {
            Vector3 GameplayButtonsNewPosition = new Vector3(0f, -530f, 0f);
            if (GameObject.Find("GameplayButtons")) {
                GameObject.Find("GameplayButtons").GetComponent<RectTransform>().anchoredPosition =
                    GameplayButtonsNewPosition;
            }
        }

        // Both HUD totals start from the account's balances when those hold non-default values;
        // otherwise they stay 0.
        if (!GameTools.IsNullOrDefault(UserTools.Coins)) {
            UICoinsNumber = UserTools.Coins;
        }

        if (!GameTools.IsNullOrDefault(UserTools.CHMB)) {
            UICHMBNumber = (int)UserTools.CHMB;
        }

        // Game Begins
        darkSquareInterval = minDarkSquareInterval;
        // All wall Y bookkeeping starts at 60 units.
        currentSlimeWallSpawnY = slimeWallDistance;
        previousSlimeWallSpawnY = slimeWallDistance;
        nextSlimeWallSpawnY = slimeWallDistance;
        wallRadarDistance = slimeWallDistance;
        SideSquareScreenSide = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        // Two fuel blobs are placed before the spawn loop starts, one near the start point and one
        // higher up.
        SpawnInitialItems();
        UIManager.Instance.InitButtons(GameUI);
        UIManager.Instance.InitButtons(GameTools.GetComponentByName<Transform>(
            GameObject.FindGameObjectWithTag("MainCamera"), "Tutorial").gameObject);
        UIManager.Instance.InitButtons(GameOverScreen);
        AudioManager.Instance.StopOngoingSounds();

        // Must finish before SpawnItems: SpawnStructuresAndObstacles reads
        // PreGenStructures[PreGenStructuresIndex] on its first tick.
        PreGenStructurePattern(true);
        StartCoroutine(SpawnItems());
        StartCoroutine(UpdateGameUI());
        AdTools.HasStartedPlaying = true;
        // Resets time settings, since a game over leaves timeScale at 0 and PlayAgainButton
        // reloads this scene without restoring it.
        Time.timeScale = originalTimeScale;
        Time.fixedDeltaTime = originalFixedTimeScale;
        AudioManager.Instance.StartGameMusic();
        AudioManager.Instance.StopSounds("music-menu");
        PlayTimeTracker.SavePlayToday(); // for challenges
    }

    /// <summary>
    /// Per-frame work in a fixed order: altitude is updated before the death check, and the
    /// game-over counters animate in the same frame the screen appears.
    /// </summary>
    private void Update() {
        BackButton();
        ItemTimer();
        TrackAltitude();
        CheckGameOver();
        AnimateGameOverStats();
        pollRate += 1;

        // The first tutorial hint fires once the player has risen to y -7.5, 14.5 units above the
        // start; the DoOnce inside TutorialStep1 keeps it to one run.
        if (TutorialRunning) {
            if (Player.transform.position.y >= -7.5f) {
                TutorialStep1();
            }
        }
    }

    /// <summary>
    /// Android back key: pauses during play, or goes home after death.
    /// </summary>
    private void BackButton() {
        if (GameTools.IsAndroid()) {
            if (UnityEngine.Input.GetKey(KeyCode.Escape)) {
                // The DoOnce key blocks repeats while Escape is held; Resume removes the key so
                // the back key works again after resuming.
                if (!GameTools.DoOnce("game-back-button")) return;

                if (GameOver) {
                    Home();
                } else {
                    Pause();
                }
            }
        }
    }

    /// <summary>
    /// Runs every 0.2 s of real time, so the loop keeps ticking when timeScale is 0 or slowed; each
    /// spawner decides for itself whether to place anything on a tick. Ends once Instance is null.
    /// </summary>
    private IEnumerator SpawnItems() {
        while (Instance != null) {
            SpawnCHMBOrLuckyStars();
            SpawnMagnet();
            SpawnSuperItem();
            SpawnBooster();
            SpawnFuelSlime();
            SpawnStructuresAndObstacles();
            yield return new WaitForSecondsRealtime(0.2f);
        }
    }

    /// <summary>
    /// Instantiates the selected skin at the start point, then finds it by the Player tag to cache
    /// Player and PlayerScript.
    /// </summary>
    private void SetupSkin() {
        GameObject SkinClone = Instantiate(SkinManager.Instance.GetCurrentSkin(), playerInitialPosition,
            Quaternion.identity);
        SlimeManager.Instance.SkinBasedColor(SkinManager.Instance.GetCurrentSkinName());
        Player = GameObject.FindGameObjectWithTag("Player");
        PlayerScript = Player.GetComponent<Player>();
        AudioManager.Instance.PlaySound("squish");
        // Voice picked by a lower-cased substring of the item ID; "-mi" is tested first, so an ID
        // holding both tags gets the mini voice.
        if (PlayerScript.ItemID.ToLower().Contains("-mi")) {
            AudioManager.Instance.PlaySound("miniChumbiVoice");
        } else if (PlayerScript.ItemID.ToLower().Contains("-dai")) {
            AudioManager.Instance.PlaySound("JumbiVoice");
        } else {
            AudioManager.Instance.PlaySound("chumbiVoice");
        }

        // Scale is two thirds of the shop zoom percentage: a ShopZoomedInScale of 150 gives 150 ×
        // 0.666 / 100 ≈ 1.0.
        float playerScale = (PlayerScript.ShopZoomedInScale * 0.666f) / 100f;
        Player.transform.localScale =
            new Vector3(playerScale, playerScale, 1);
        SkinManager.Instance.EnableShiny(Player);
        // Mythic skins get a plain white tint, which leaves the sprite's own colors.
        if (PlayerScript.Rarity == "mythic") {
            Player.GetComponent<SpriteRenderer>().color = GameTools.CreateColor(255, 255, 255);
        }
    }

    /// <summary>
    /// The screen-bottom-center world X gives the first blob's x; y is then forced to -5, 17 units
    /// above the start point.
    /// </summary>
    private void SpawnInitialItems() {
        Vector3 CoinSpawnPosition = Camera.main.ScreenToWorldPoint(
            new Vector3((Screen.width / 2), 0f, 0f)
        );
        CoinSpawnPosition.y = -5f;
        SlimeBlob SlimeBlob = SlimeManager.Instance.SpawnFuelSlimeBlob();
        // The blob is registered under its ID before being positioned through the map, as the
        // other fuel spawns do.
        slimeBlobs.Add(SlimeBlob.GetBlobID(), SlimeBlob);
        slimeBlobs[SlimeBlob.GetBlobID()].SetPosition(CoinSpawnPosition);

        Vector3 CoinSpawnSky = GameTools.RandomSpawnPosition(25f);
        CoinSpawnSky.y = 9.5f;
        SlimeBlob SlimeBlobSky = SlimeManager.Instance.SpawnFuelSlimeBlob();
        slimeBlobs.Add(SlimeBlobSky.GetBlobID(), SlimeBlobSky);
        slimeBlobs[SlimeBlobSky.GetBlobID()].SetPosition(CoinSpawnSky);
    }


    /// <summary>
    /// Locks input, hides pause, item and radar UI, sets the slime color, and wires Skip to stop
    /// any step 1 or 2 fades and jump to step 3 with no delay.
    /// </summary>
    private void StartTutorial() {
        Tut1Running = true;
        TutorialRunning = true;
        InputEnabled = false;
        GameTools.GetComponentByName<RectTransform>(GameUI, "PauseButton").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(GameUI, "ItemButtons").gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(GameUI, "WallRadar").gameObject.SetActive(false);
        GameTools.GetComponentByName<Button>(CameraContainer, "SkipTutorial").onClick.AddListener((delegate {
            Tut1Running = false;
            Tut2Running = false;
            if (tut1Coroutine != null) StopCoroutine(tut1Coroutine);
            if (tut2Coroutine != null) StopCoroutine(tut2Coroutine);
            GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep1").gameObject.SetActive(false);
            GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep2").gameObject.SetActive(false);
            TutorialStep3(true);
        }));

        SlimeManager.Instance.UpdateSlimeColor(4); // Red
    }

    /// <summary>
    /// Shows the first hint once: input is re-enabled and time is stopped without the pause popup,
    /// so the scene waits frozen for the first tap.
    /// </summary>
    private void TutorialStep1() {
        if (GameTools.DoOnce("tut-step-1")) {
            InputEnabled = true;
            Pause(false);
            tut1Coroutine = GameTools.FadeIn(
                GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep1").gameObject, 0.035f
            );

            GameObject tutHand = GameTools.GetComponentByName<Transform>(CameraContainer, "TutHandCont").gameObject;
            Vector3 newPos = tutHand.transform.position + Vector3.down * 5f;
            GameTools.LerpTransUsingTime(tutHand.transform, tutHand.transform.position, newPos,
                1.3f, 999, 0.5f, false, false);
        }
    }

    /// <summary>Called from ClickToFly when the player has clicked, everything after the first click is easy.</summary>
    public void TutorialStep2() {
        // Stops step 1, resumes time without touching the pause popup, then drops to one tenth
        // speed.
        Tut1Running = false;
        if (tut1Coroutine != null) StopCoroutine(tut1Coroutine);
        Tut2Running = true;
        GameTools.FadeOut(
            GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep1").gameObject, 0.035f
        );

        Resume(false);
        EnterSlowMotion(10f);
        // The step 2 hint appears after 1.5 s only if step 2 is still current; skip and step 3
        // clear Tut2Running first.
        GameTools.DoAfter(() => {
            if (Tut2Running) {
                tut2Coroutine = GameTools.FadeIn(
                    GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep2").gameObject, 0.035f);
            }
        }, 1.5f);
    }

    public void TutorialStep3(bool instant = false) {
        // Guarded so the skip button and the normal flow cannot build the step 3 panes twice.
        if (Tut3Running) return;

        Tut2Running = false;
        if (tut2Coroutine != null) StopCoroutine(tut2Coroutine);
        Tut3Running = true;
        GameTools.FadeOut(
            GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep2").gameObject, 0.035f
        );

        // Leaves slow motion before the panes' own pause further down.
        ExitSlowMotion();
        GameObject basicsWelcomeObj =
            GameTools.GetComponentByName<RectTransform>(CameraContainer, "BasicsWelcome").gameObject;
        GameObject basics1Obj = GameTools.GetComponentByName<RectTransform>(CameraContainer, "Basics1").gameObject;
        GameObject basics2Obj = GameTools.GetComponentByName<RectTransform>(CameraContainer, "Basics2").gameObject;
        GameObject basics3Obj = GameTools.GetComponentByName<RectTransform>(CameraContainer, "Basics3").gameObject;
        GameObject basicsPlayObj = GameTools.GetComponentByName<RectTransform>(CameraContainer, "BasicsPlay").gameObject;
        // Each Next button slides the current pane out to the left and the next one in, fading its
        // speech bubble up after 0.4 s; DoOnce keys make each button act only on its first click.
        GameTools.GetComponentByName<Button>(CameraContainer, "WelcomeButton").onClick.AddListener(delegate {
            if (GameTools.DoOnce("tutWelcomeBtn")) {
                GameTools.FadeOut(basicsWelcomeObj, 0.03f);
                StartCoroutine(
                    GameTools.MoveOutLeft(basicsWelcomeObj, 4f, 140f)
                );
                basics1Obj.SetActive(true);

                GameObject girl1Obj = GameTools.GetComponentByName<RectTransform>(basics1Obj, "SlimeGirl").gameObject;
                GameObject speechBubble1Obj =
                    GameTools.GetComponentByName<RectTransform>(basics1Obj, "SpeechBubble").gameObject;
                GameTools.SetAlpha(girl1Obj, 0f); // start invisible on offset
                GameTools.SetAlpha(speechBubble1Obj, 0f);
                GameTools.FadeIn(girl1Obj, 0.3f);
                StartCoroutine(
                    GameTools.MoveInLeft(girl1Obj, 4f, 140f)
                );

                GameTools.DoAfter(() => {
                    GameTools.FadeIn(speechBubble1Obj, 0.03f);
                    StartCoroutine(
                        GameTools.MoveUpCoroutine(speechBubble1Obj, 4f, 140f, false)
                    );
                }, 0.4f);
            }
        });

        GameTools.GetComponentByName<Button>(CameraContainer, "Basics1Next").onClick.AddListener(delegate {
            if (GameTools.DoOnce("tutTipBtn1")) {
                GameTools.FadeOut(basics1Obj, 0.03f);
                StartCoroutine(
                    GameTools.MoveOutLeft(basics1Obj, 4f, 140f)
                );
                basics2Obj.SetActive(true);
                GameObject girl2Obj = GameTools.GetComponentByName<RectTransform>(basics2Obj, "SlimeGirl").gameObject;
                GameObject speechBubble2Obj =
                    GameTools.GetComponentByName<RectTransform>(basics2Obj, "SpeechBubble").gameObject;
                GameTools.SetAlpha(girl2Obj, 0f); // start invisible on offset
                GameTools.SetAlpha(speechBubble2Obj, 0f);
                GameTools.FadeIn(girl2Obj, 0.03f);
                StartCoroutine(
                    GameTools.MoveInLeft(girl2Obj, 4f, 140f)
                );

                GameTools.DoAfter(() => {
                    GameTools.FadeIn(speechBubble2Obj, 0.03f);
                    StartCoroutine(
                        GameTools.MoveUpCoroutine(speechBubble2Obj, 4f, 140f, false)
                    );
                }, 0.4f);
            }
        });

        GameTools.GetComponentByName<Button>(CameraContainer, "Basics2Next").onClick.AddListener(delegate {
            if (GameTools.DoOnce("tutTipBtn2")) {
                GameTools.FadeOut(basics2Obj, 0.03f);
                StartCoroutine(
                    GameTools.MoveOutLeft(basics2Obj, 4f, 140f)
                );

                basics3Obj.SetActive(true);
                GameObject girl3Obj = GameTools.GetComponentByName<RectTransform>(basics3Obj, "SlimeGirl").gameObject;
                GameObject speechBubble3Obj =
                    GameTools.GetComponentByName<RectTransform>(basics3Obj, "SpeechBubble").gameObject;
                GameTools.SetAlpha(girl3Obj, 0f); // start invisible on offset
                GameTools.SetAlpha(speechBubble3Obj, 0f);
                AudioManager.Instance.PlaySound("fail");
                GameTools.FadeIn(girl3Obj, 0.03f);
                StartCoroutine(GameTools.MoveInLeft(girl3Obj, 4f, 140f));

                GameTools.DoAfter(() => {
                    GameTools.FadeIn(speechBubble3Obj, 0.03f);
                    StartCoroutine(
                        GameTools.MoveUpCoroutine(speechBubble3Obj, 4f, 140f, false)
                    );
                }, 0.4f);
            }
        });

        GameTools.GetComponentByName<Button>(CameraContainer, "Basics3Next").onClick.AddListener(delegate {
            if (GameTools.DoOnce("tutTipBtn3")) {
                GameTools.FadeOut(basics3Obj, 0.03f);
                StartCoroutine(
                    GameTools.MoveOutLeft(basics3Obj, 4f, 140f)
                );
                basicsPlayObj.SetActive(true);

                GameObject girlPlayObj = GameTools.GetComponentByName<RectTransform>(basicsPlayObj, "SlimeGirl").gameObject;
                GameObject speechBubblePlayObj =
                    GameTools.GetComponentByName<RectTransform>(basicsPlayObj, "SpeechBubble").gameObject;
                GameTools.SetAlpha(girlPlayObj, 0f); // start invisible on offset
                GameTools.SetAlpha(speechBubblePlayObj, 0f);
                GameTools.FadeIn(girlPlayObj, 0.03f);
                StartCoroutine(
                    GameTools.MoveInLeft(girlPlayObj, 4f, 140f)
                );

                GameTools.DoAfter(() => {
                    GameTools.FadeIn(speechBubblePlayObj, 0.03f);
                    StartCoroutine(
                        GameTools.MoveUpCoroutine(speechBubblePlayObj, 4f, 140f, false)
                    );
                }, 0.4f);
            }
        });

        Button tutPlayButton = GameTools.GetComponentByName<Button>(CameraContainer, "BasicsPlayButton");
        tutPlayButton.onClick.AddListener(delegate {
            // Finishing stores the tutorial as done in PlayerPrefs, the key Start checks, and
            // loads Main fresh for a normal run.
            if (GameTools.DoOnce("tutPlayBtn")) {
                TutorialRunning = false;
                PlayerPrefs.SetString("tutorial-completed", "true");
                AudioManager.Instance.PlaySound("select");
                StartCoroutine(GameTools.LoadAsyncScene("Main", tutPlayButton));
            }
        });

        // After 1 s (0 s when skipped) time is stopped again and the welcome pane shown; the skip
        // path shows it without the slide and fade-in.
        GameTools.DoAfter(() => {
            InputEnabled = false;
            Pause(false);
            GameTools.GetComponentByName<Transform>(CameraContainer, "TutorialStep3").gameObject.SetActive(true);

            if (instant) {
                AudioManager.Instance.GirlSaysHi();
                basicsWelcomeObj.SetActive(true);
            } else {
                basicsWelcomeObj.SetActive(true);

                GameObject girlObj =
                    GameTools.GetComponentByName<RectTransform>(basicsWelcomeObj, "SlimeGirl").gameObject;
                GameObject speechBubbleObj =
                    GameTools.GetComponentByName<RectTransform>(basicsWelcomeObj, "SpeechBubble").gameObject;
                GameTools.SetAlpha(girlObj, 0f); // start invisible on offset
                GameTools.SetAlpha(speechBubbleObj, 0f);
                AudioManager.Instance.GirlSaysHi();
                GameTools.FadeIn(girlObj, 0.03f);
                StartCoroutine(
                    GameTools.MoveInLeft(girlObj, 4f, 140f)
                );

                GameTools.DoAfter(() => {
                    GameTools.FadeIn(speechBubbleObj, 0.03f);
                    StartCoroutine(
                        GameTools.MoveUpCoroutine(speechBubbleObj, 4f, 140f, false)
                    );
                }, 0.4f);
            }
        }, instant ? 0f : 1f);
    }

    /// <summary>
    /// Refreshes HUD text and radar every 0.14 s of real time, so it keeps updating while paused.
    /// </summary>
    private IEnumerator UpdateGameUI() {
        while (Instance != null) {
            scoreText.text = ScoreManager.Instance.Score.ToString("n0");
            // The multiplier label is shown only for values above 0.
            if (ScoreManager.Instance.scoreMultiplier > 0) {
                scoreMult.text = ScoreManager.Instance.scoreMultiplier + "X";
                scoreMult.gameObject.SetActive(true);
            } else {
                scoreMult.gameObject.SetActive(false);
            }

            coinText.text = UICoinsNumber.ToString("n0");
            MagnetButton.gameObject.GetComponentInChildren<Text>(true).text = numMagnets.ToString();
            ShieldButton.gameObject.GetComponentInChildren<Text>(true).text = numShields.ToString();
            MagnetButton.gameObject.SetActive(numMagnets > 0);
            ShieldButton.gameObject.SetActive(numShields > 0);
            // Item Button Positioning
            if (numShields > 0 && numMagnets < 1) {
                // With shields but no magnets, the shield button takes the slot at y 75.
                ShieldButton.gameObject.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(ShieldButton.gameObject.GetComponent<RectTransform>().anchoredPosition.x, 75f, 0f);
            }

            GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<RectTransform>(GameUI, "WallCount").gameObject, "Text").text =
                "SLIME WALL #" + SlimeWallsReached.ToString();
            // Radar distance is targeted wall Y minus player Y minus 3. Example: wall at 220 and
            // player at 100 gives 117 km on the readout.
            playerDistanceFromWall = (SlimeWallYPositions[CurrentWallIndex] - Player.transform.position.y) +
                                     SlimeWallPosErrorOffset;
            // Shows 0 when the player has passed the wall, or when the targeted wall already
            // counts as reached (SlimeWallsReached equals CurrentWallIndex + 1) and a later wall
            // is planned.
            if ((SlimeWallYPositions.Count > 1 && SlimeWallsReached == (CurrentWallIndex + 1)) ||
                playerDistanceFromWall < 0f) {
                playerDistanceFromWall = 0f;
            }

            radarText.text = playerDistanceFromWall.ToString("n0") + "km";

            yield return new WaitForSecondsRealtime(0.14f);
        }
    }

    /// <summary>
    /// Item counts come from the signed-in user's inventory RemainingUses; signed out, both stay 0
    /// and the buttons stay hidden.
    /// </summary>
    private void ManagePowerups() {
        if (UserTools.UserSignedIn && UserTools.Inventory != null) {
            foreach (ItemInstance item in UserTools.Inventory) {
                if (item.ItemId == "magnet") {
                    numMagnets = (int)item.RemainingUses;
                }

                if (item.ItemId == "shield") {
                    numShields = (int)item.RemainingUses;
                }
            }
        }
    }

    /// <summary>
    /// The radar target is the upcoming wall Y plus 10 units of padding.
    /// </summary>
    public void UpdateWallRadarDistance() {
        float WallRadarDistancePadding = 10f;
        wallRadarDistance = (nextSlimeWallSpawnY) + WallRadarDistancePadding;
    }

    /// <summary>
    /// Drawn every frame from the item flags. A running super item hides the magnet and shield
    /// displays and shows only its own countdown; otherwise the magnet and shield icons show singly
    /// or together.
    /// </summary>
    private void ItemTimer() {
        if (!SuperItemActive) {
            GameTools.GetComponentByName<RectTransform>(GameUI, "SuperItemIcon").gameObject.SetActive(false);
            // The timer text shows the magnet only when it has more time left; otherwise it shows
            // the shield, unless that shield came from an arrow boost.
            if (MagnetActive || ShieldActive) {
                // Determines which item has the highest active time. Puts that one first / displays the highest active time
                if (MagnetActiveTime > ShieldActiveTime) {
                    foreach (Text text in itemTimerText.gameObject.GetComponentsInChildren<Text>())
                        text.text = MagnetActiveTime.ToString();
                } else if (!ArrowBoostShieldActive) {
                    foreach (Text text in itemTimerText.gameObject.GetComponentsInChildren<Text>())
                        text.text = ShieldActiveTime.ToString();
                }

                GameObject SingleItems = GameTools.GetComponentByName<RectTransform>(GameUI, "SingleItems").gameObject;
                GameObject BothItems = GameTools.GetComponentByName<RectTransform>(GameUI, "BothItems").gameObject;
                // Arrow-boost shields are left out of the single display, since they carry no
                // timer.
                if (MagnetActive && ShieldActive) {
                    BothItems.SetActive(true);
                    SingleItems.SetActive(false);
                } else if (MagnetActive) {
                    BothItems.SetActive(false);
                    SingleItems.SetActive(true);

                    // Shows only magnet image
                    GameTools.GetComponentByName<RectTransform>(SingleItems, "Magnet").gameObject.SetActive(true);
                    GameTools.GetComponentByName<RectTransform>(SingleItems, "Shield").gameObject.SetActive(false);
                } else if (ShieldActive && !ArrowBoostShieldActive) {
                    BothItems.SetActive(false);
                    SingleItems.SetActive(true);

                    // Shows only shield image
                    GameTools.GetComponentByName<RectTransform>(SingleItems, "Shield").gameObject.SetActive(true);
                    GameTools.GetComponentByName<RectTransform>(SingleItems, "Magnet").gameObject.SetActive(false);
                }

                if (MagnetActive) {
                    // Fill is (seconds left + 1) / total. A 10 s magnet starts at 11/10 (drawn
                    // full), reads 0.5 with 4 s left and 0 when the count reaches -1 at the end.
                    GameTools.GetComponentByName<Image>(SingleItems, "MagnetBG").fillAmount =
                        ((float)MagnetActiveTime + 1) / (float)TotalMagnetActiveTime;
                    GameTools.GetComponentByName<Image>(BothItems, "MagnetBG").fillAmount =
                        ((float)MagnetActiveTime + 1) / (float)TotalMagnetActiveTime;
                }

                if (ShieldActive && !ArrowBoostShieldActive) {
                    GameTools.GetComponentByName<Image>(SingleItems, "ShieldBG").fillAmount =
                        ((float)ShieldActiveTime + 1) / (float)TotalShieldActiveTime;
                    GameTools.GetComponentByName<Image>(BothItems, "ShieldBG").fillAmount =
                        ((float)ShieldActiveTime + 1) / (float)TotalShieldActiveTime;
                }
            } else {
                // No active item: clears the timer texts and hides both icon groups.
                foreach (Text text in itemTimerText.gameObject.GetComponentsInChildren<Text>())
                    text.text = "";
                GameTools.GetComponentByName<RectTransform>(GameUI, "BothItems").gameObject.SetActive(false);
                GameTools.GetComponentByName<RectTransform>(GameUI, "SingleItems").gameObject.SetActive(false);
            }
        } else {
            // Super item time is shown on its own, and both magnet and shield groups are hidden
            // even if those items are also running.
            foreach (Text text in itemTimerText.gameObject.GetComponentsInChildren<Text>())
                text.text = SuperItemActiveTime.ToString();
            GameTools.GetComponentByName<RectTransform>(GameUI, "SuperItemIcon").gameObject.SetActive(true);
            GameTools.GetComponentByName<Image>(GameUI, "SuperItemBG").fillAmount =
                ((float)SuperItemActiveTime + 1) / (float)TotalSuperItemActiveTime;
            GameTools.GetComponentByName<RectTransform>(GameUI, "BothItems").gameObject.SetActive(false);
            GameTools.GetComponentByName<RectTransform>(GameUI, "SingleItems").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// itemUsed spends one owned magnet locally and on the account; the super item path passes
    /// false. activeTime 0 means the default duration.
    /// </summary>
    public void UseMagnet(int activeTime = 0, bool itemUsed = true, bool superItem = false) {
        if (itemUsed) {
            numMagnets -= 1;
            UserTools.ConsumeItem("magnet", 1);
        }

        AudioManager.Instance.PlaySound("magnet");
        AudioManager.Instance.PlaySound("magnetActive");
        MagnetActiveTime = (activeTime == 0) ? GameTools.MagnetItemUseTime : activeTime;
        // Stacking: a magnet used while one is active replaces the seconds left but adds to the
        // total. With 4 s left of 10 and a new 10 s magnet, ActiveTime is 10 and the total 20, so
        // the fill restarts at 0.55.
        TotalMagnetActiveTime = MagnetActive ? TotalMagnetActiveTime + MagnetActiveTime : MagnetActiveTime;
        MagnetActive = true;
        Player.GetComponent<PointEffector2D>().enabled = true;
        MagnetButton.interactable = false;
        if (!superItem) { PlayerScript.ActivateMagnetGlow(true); }
        // Only one countdown may run: the old coroutine is stopped and replaced, so the shared
        // seconds are not decremented twice per second.
        if (magnetCoroutine != null) StopCoroutine(magnetCoroutine);
        magnetCoroutine = StartCoroutine(ActivateMagnet(itemUsed, superItem));
    }

    /// <summary>
    /// Counts down once per scaled second, so slow motion stretches it and pause halts it. From N
    /// it runs N + 1 ticks, down to -1, before resetting the state; a used item then starts the 90
    /// s button cooldown, and a free one re-enables the button at once.
    /// </summary>
    private IEnumerator ActivateMagnet(bool itemUsed, bool superItem = false) {
        while (MagnetActiveTime >= 0) {
            yield return new WaitForSeconds(1f);
            MagnetActiveTime--;
        }

        MagnetActive = false;
        MagnetActiveTime = 0;
        TotalMagnetActiveTime = 0;
        if (!superItem) { PlayerScript.ActivateMagnetGlow(false); }
        Player.GetComponent<PointEffector2D>().enabled = false;
        AudioManager.Instance.FadeOut("magnetActive", 0.3f);
        if (itemUsed) {
            StartCoroutine(ItemCoolDown(MagnetButton));
        } else {
            MagnetButton.interactable = true;
        }
    }

    /// <summary>
    /// Arrow-boost shields skip the timer and the countdown coroutine; other shields set the time
    /// (the default when activeTime is 0) and stack the total as the magnet does.
    /// </summary>
    public void UseShield(int activeTime = 0, bool itemUsed = true, bool superItem = false, bool arrowBoost = false) {
        if (itemUsed) {
            numShields -= 1;
            UserTools.ConsumeItem("shield", 1);
        }

        AudioManager.Instance.PlaySound("shield");
        AudioManager.Instance.PlaySound("shieldActive");

        if (!arrowBoost) {
            ShieldActiveTime = (activeTime == 0) ? GameTools.ShieldItemUseTime : activeTime;
            TotalShieldActiveTime = ShieldActive ? TotalShieldActiveTime + ShieldActiveTime : ShieldActiveTime;
        }

        ArrowBoostShieldActive = arrowBoost;
        ShieldActive = true;
        if (!arrowBoost) NonBoosterShieldActive = true;
        ShieldButton.interactable = false;
        if (!superItem) { PlayerScript.ActivateShieldGlow(true); }
        // Set dark squares colliders to trigger
        foreach (GameObject darkSquare in GameObject.FindGameObjectsWithTag("DarkSquare")) {
            // Only pieces named "whole" or "PreventScreenWrapEdge" become triggers, letting the
            // player pass through them while shielded.
            if (darkSquare.name == "whole" || darkSquare.name == "PreventScreenWrapEdge")
                darkSquare.GetComponent<BoxCollider2D>().isTrigger = true;
        }

        // A countdown starts for each non-arrow call, and ActivateShield ends the shield through
        // DisableShield.
        if (!arrowBoost) StartCoroutine(ActivateShield(itemUsed, superItem));
    }

    /// <summary>
    /// With arrowBoost false the shield timers are zeroed; with true they are left as they are and
    /// only the arrow-boost flag is cleared besides the shared ones.
    /// </summary>
    public void DisableShield(bool itemUsed, bool superItem = false, bool arrowBoost = false) {
        ShieldActive = false;
        NonBoosterShieldActive = false;
        if (arrowBoost) ArrowBoostShieldActive = false;
        AudioManager.Instance.FadeOut("shieldActive", 0.3f);

        if (!arrowBoost) {
            ShieldActiveTime = 0;
            TotalShieldActiveTime = 0;
        }

        if (!superItem) { PlayerScript.ActivateShieldGlow(false); }
        // Set side square colliders to not be triggerable
        foreach (GameObject darkSquare in GameObject.FindGameObjectsWithTag("DarkSquare")) {
            // Solid colliders come back only for edge pieces and for "whole" squares whose
            // DarkSquareController marks them as side squares; other "whole" pieces keep the
            // trigger set in UseShield.
            if (darkSquare.name == "PreventScreenWrapEdge" || (darkSquare.name == "whole" &&
                                                               darkSquare.GetComponent<DarkSquareController>().isSideSquare))
                darkSquare.GetComponent<BoxCollider2D>().isTrigger = false;
        }

        // An owned shield starts the 90 s cooldown; a free one, such as the 3 s shields from
        // Continue and the super item, re-enables the button now.
        if (itemUsed) {
            StartCoroutine(ItemCoolDown(ShieldButton));
        } else {
            ShieldButton.interactable = true;
        }
    }

    /// <summary>
    /// Same countdown as the magnet: N + 1 scaled seconds for ShieldActiveTime N. Continue adds 3
    /// to the live value to extend it.
    /// </summary>
    private IEnumerator ActivateShield(bool itemUsed, bool superItem = false) {
        while (ShieldActiveTime >= 0) {
            yield return new WaitForSeconds(1f);
            ShieldActiveTime--;
        }

        DisableShield(itemUsed, superItem);
    }

    /// <summary>
    /// Restores normal time first, since EnterSlowMotion refuses to start while a super item runs.
    /// </summary>
    public void UseSuperItem(int activeTime) {
        ExitSlowMotion();
        // Super item time stacks on top of any remaining time rather than replacing it, and the
        // running countdown takes it.
        bool countdownRunning = SuperItemActive;
        SuperItemActiveTime += activeTime;
        // Example: 5 s left of 8 and a new 8 s item give 13 s left and a total of 16, so the fill
        // restarts at 14/16.
        TotalSuperItemActiveTime = SuperItemActive ? TotalSuperItemActiveTime + activeTime : SuperItemActiveTime;
        SuperItemActive = true;
        PlayerScript.ActivateSuperItemGlow(true);
        AudioManager.Instance.PlaySound("superItem");
        AudioManager.Instance.PlaySound("superItemActive");
        PlayerScript.IsArrowBoosting = false;

        InputEnabled = true;
        PlayerScript.ResetGravity();
        // A second call only extends the running countdown; starting another would decrement the
        // shared time twice per second.
        if (!countdownRunning) StartCoroutine(ActivateSuperItem());
    }

    /// <summary>
    /// Sets the player's point-effector force to -1000 for the duration and restores the saved
    /// value after the countdown ends.
    /// </summary>
    private IEnumerator ActivateSuperItem() {
        PlayerScript.SuperSlimeTrailOn();
        float ogForceMag = Player.GetComponent<PointEffector2D>().forceMagnitude;
        Player.GetComponent<PointEffector2D>().forceMagnitude = -1000;


        while (SuperItemActiveTime >= 0) {
            yield return new WaitForSeconds(1f);
            SuperItemActiveTime--;
        }


        SuperItemActive = false;
        SuperItemActiveTime = 0;
        Player.GetComponent<PointEffector2D>().forceMagnitude = ogForceMag;
        // Refills the tank when the super item ends and follows it with a free 3 s shield.
        PlayerScript.FillTank();
        PlayerScript.SuperSlimeTrailOff();
        AudioManager.Instance.FadeOut("superItemActive", 0.4f);

        // How long you keep the shield after super item is done.
        UseShield(3, false);

        // Slime color and glow are reset 0.1 s later, after the shield below has started.
        ScoreManager.Instance.ClearScoreTexts();
        GameTools.DoAfter(() => {
            SlimeManager.Instance.SkinBasedColor("");
            PlayerScript.ActivateSuperItemGlow(false);
        }, 0.1f);
    }

    /// <summary>
    /// Drains the button's cooldown image from full to empty over 90 scaled seconds, then
    /// re-enables the button; at 60 fps each frame removes about 0.000185.
    /// </summary>
    private IEnumerator ItemCoolDown(Button button) {
        float coolDownTime = 90f;
        Image timerImage = GameTools.GetComponentByName<Image>(button.gameObject, "CoolDownTimer");
        timerImage.enabled = true;
        for (float t = 1; t >= 0; t -= Time.deltaTime / coolDownTime) {
            timerImage.fillAmount = t;
            yield return null;
        }

        button.interactable = true;
        timerImage.enabled = false;
    }

    /**
     * Collect coins and the other to earn a reward on Web3 Platforms
     * @param initialSpawn spawn at the start or quickly after
     */
    private void SpawnCHMBOrLuckyStars(bool initialSpawn = false) {
        float freqSpawnInterval = SpawnCHMB ? 30f : 30f;
        // Initial spawns skip every check; otherwise a cluster needs more than 50 units to the
        // wall and the height-based trigger to fire.
        if (initialSpawn || (playerDistanceFromWall > itemWallOffset &&
                             GameTools.FrequencyBasedSpawn("Coin",
                                 freqSpawnInterval, Player.transform.position.y))) {
            GameObject coinObj = SpawnCHMB ? CHMB : Coin;
            // The prefab flips on every trigger, before the position checks below, so a rejected
            // cluster still advances the alternation.
            SpawnCHMB = !SpawnCHMB;
            Vector3 coinSpawnPosition = GameTools.RandomSpawnPosition(40f);
            // Clusters within 7 units of a planned booster section, or within 90 of
            // LastBoosterSectionPosY, are dropped for this trigger.
            if (PosIsInBoosterSection(coinSpawnPosition, 7f)) return;
            if (Math.Abs(LastBoosterSectionPosY - coinSpawnPosition.y) < 90f) return;
            float offsetXAmount = 1f;
            // Integer Range excludes the upper bound, so layouts 1 to 4 are equally likely.
            int variationFormat = UnityEngine.Random.Range(1, 5);

            // Layout 1: a rectangle of 5 to 9 columns by 5 to 9 rows, one unit apart, starting 5
            // units left of the spawn X and growing upward.
            if (variationFormat == 1) {
                int squareWidth = UnityEngine.Random.Range(5, 10);
                int squareHeight = UnityEngine.Random.Range(5, 10);
                const float offsetXBy = 5f;
                for (int col = 0; col < squareWidth; col++) {
                    for (int row = 0; row < squareHeight; row++) {
                        Instantiate(coinObj,
                            GameTools.Vector3PropertyChange(
                                coinSpawnPosition,
                                new[] { (coinSpawnPosition.x + (col * offsetXAmount) - offsetXBy),
                                    coinSpawnPosition.y + (row * offsetXAmount), 0 }
                            ),
                            Quaternion.identity);
                    }
                }
            }

            if (variationFormat == 2) {
                // Layout 2: a square of 5×5 (25 coins) or 9×9 (81 coins).
                int coinsPerRow = GameTools.CoinFlip() ? 5 : 9;
                const float offsetXBy = 5f;
                for (int col = 0; col < coinsPerRow; col++) {
                    for (int row = 0; row < coinsPerRow; row++) {
                        Instantiate(coinObj,
                            GameTools.Vector3PropertyChange(
                                coinSpawnPosition,
                                new[] { (coinSpawnPosition.x + (col * offsetXAmount) - offsetXBy),
                                    coinSpawnPosition.y + (row * offsetXAmount), 0 }
                            ),
                            Quaternion.identity);
                    }
                }
            }

            if (variationFormat == 3) {
                // Cube shaped
                float radius = GameTools.CoinFlip() ? 7 : 9; // size of cube
                // Layout 3 fills a roughly round disc with horizontal rows using a midpoint-circle
                // step: x is the row offset and y the decision value. For radius 7 the first pass
                // draws a 15-coin row on the center line and single coins at ±7; y then goes from
                // -6 to -3, and the next pass draws full rows at ±1 and 3-coin rows at ±7.
                float x = 0;
                float y = 1f - radius;
                float centerX = coinSpawnPosition.x;
                float centerY = coinSpawnPosition.y; // center position
                // Rows at +x and -x coincide when x is 0, and rows overlap as the radius shrinks,
                // so the set keeps any position from getting two coins.
                var spawnedPositions = new HashSet<Vector2>();
                while (radius >= x) {
                    for (float newX = centerX - radius; newX <= centerX + radius; newX++) {
                        var innerAbove = new Vector2(newX, centerY + x);
                        var innerBelow = new Vector2(newX, centerY - x);
                        if (spawnedPositions.Add(innerAbove))
                            Instantiate(coinObj, innerAbove, Quaternion.identity);
                        if (spawnedPositions.Add(innerBelow))
                            Instantiate(coinObj, innerBelow, Quaternion.identity);
                    }

                    if (radius != x) {
                        for (float newX = centerX - x; newX <= centerX + x; newX++) {
                            var outerAbove = new Vector2(newX, centerY + radius);
                            var outerBelow = new Vector2(newX, centerY - radius);

                            if (spawnedPositions.Add(outerAbove))
                                Instantiate(coinObj, outerAbove, Quaternion.identity);
                            if (spawnedPositions.Add(outerBelow))
                                Instantiate(coinObj, outerBelow, Quaternion.identity);
                        }
                    }

                    x++;
                    if (y < 0) {
                        y += (2 * x + 1);
                    } else {
                        radius--;
                        y += (2 * (x - radius + 1));
                    }
                }
            }

            if (variationFormat == 4) {
                // Diamond Shaped
                float size = (float)Math.Floor((GameTools.CoinFlip() ? 5 : 11) / 2f);
                // Layout 4: a diamond with half-size 2 or 5 (floor of 5/2 or 11/2). The loops give
                // row widths 1, 3, 5 from the bottom up to the center, then 3, 1 above: 13 coins
                // for size 2, 61 for size 5.
                float centerX = coinSpawnPosition.x;
                float centerY = coinSpawnPosition.y;

                for (float jumpRow = 0; jumpRow <= size; jumpRow++) {
                    for (float jumpCol = centerX - jumpRow; jumpCol <= centerX + jumpRow; jumpCol++) {
                        Instantiate(coinObj,
                            new Vector3(
                                jumpCol * offsetXAmount,
                                (centerY - size + jumpRow) * offsetXAmount,
                                0),
                            Quaternion.identity);
                    }
                }

                for (float jumpRow = 1; jumpRow <= size; jumpRow++) {
                    for (float jumpCol = centerX - (size - jumpRow); jumpCol <= centerX + (size - jumpRow);
                         jumpCol++) {
                        Instantiate(coinObj,
                            new Vector3(
                                jumpCol * offsetXAmount,
                                (centerY + jumpRow) * offsetXAmount,
                                0),
                            Quaternion.identity);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grid variant of the cluster spawner with a 25-unit trigger: 1 to 9 columns, each placing one
    /// extra coin plus 1 to 9 coins stacked upward, under the same wall and booster checks.
    /// </summary>
    private void SpawnCoin(bool initialSpawn = false) {
        if (initialSpawn || (playerDistanceFromWall > itemWallOffset &&
                             GameTools.FrequencyBasedSpawn("Coin", 25f, Player.transform.position.y))) {
            float randomSpawnX = UnityEngine.Random.Range(0f, 1f);
            Vector3 coinSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (PosIsInBoosterSection(coinSpawnPosition, 7f)) return;
            if (Math.Abs(LastBoosterSectionPosY - coinSpawnPosition.y) < 90f) return;

            int squareWidth = UnityEngine.Random.Range(1, 10);
            int squareHeight = UnityEngine.Random.Range(1, 10);
            const float offsetXAmount = 1f;
            const float offsetXBy = 5f;
            for (int col = 0; col < squareWidth; col++) {
                Instantiate(Coin,
                    GameTools.Vector3PropertyChange(
                        coinSpawnPosition,
                        new[] { (coinSpawnPosition.x + (col * offsetXAmount) - offsetXBy), 0, 0 }
                    ),
                    Quaternion.identity);
                for (int row = 0; row < squareHeight; row++) {
                    Instantiate(Coin,
                        GameTools.Vector3PropertyChange(
                            coinSpawnPosition,
                            new[] {
                                (coinSpawnPosition.x + (col * offsetXAmount) - offsetXBy),
                                (coinSpawnPosition.y + (row * offsetXAmount)),
                                0
                            }
                        ),
                        Quaternion.identity);
                }
            }
        }
    }

    /// <summary>
    /// Each pickup raises three counters: the HUD total, the run count that crediting and bests
    /// use, and the full-run total for stats.
    /// </summary>
    public void CollectCoin() {
        UICoinsNumber += 1;
        CoinsCollected += 1;
        TotalCoinsThisRun += 1;
    }

    public void CollectCHMB() {
        UICHMBNumber += 1;
        CHMBCollected += 1;
        TotalCHMBThisRun += 1;
    }

    private void SpawnMagnet() {
        // Time-triggered every 3 s of game time, then kept with a 3.5% chance, and dropped if
        // within 10 of a wall, 7 of a booster section or 90 of LastBoosterSectionPosY.
        if (GameTools.FrequencyBasedSpawn("Magnet", 3f, Time.time)) {
            if (UnityEngine.Random.Range(0f, 1f) > 0.035f) return;
            Vector3 magnetSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (SlimeManager.Instance.PosIsInWall(magnetSpawnPosition, 10f) ||
                PosIsInBoosterSection(magnetSpawnPosition, 7f)) return;
            if (Math.Abs(LastBoosterSectionPosY - magnetSpawnPosition.y) < 90f) return;

            Instantiate(MagnetPrefab, magnetSpawnPosition, Quaternion.identity);
        }
    }

    private void SpawnShield() {
        // Same checks as the magnet, with a 3.5 s trigger and a 4% chance.
        if (GameTools.FrequencyBasedSpawn("Shield", 3.5f, Time.time)) {
            if (UnityEngine.Random.Range(0f, 1f) > 0.04f) return;
            Vector3 shieldSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (SlimeManager.Instance.PosIsInWall(shieldSpawnPosition, 10f) ||
                PosIsInBoosterSection(shieldSpawnPosition, 7f)) return;
            if (Math.Abs(LastBoosterSectionPosY - shieldSpawnPosition.y) < 90f) return;

            Instantiate(ShieldPrefab, shieldSpawnPosition, Quaternion.identity);
        }
    }

    private void SpawnSuperItem() {
        // Same checks as the magnet, with a 4 s trigger and a 3% chance.
        if (GameTools.FrequencyBasedSpawn("SuperItem", 4f, Time.time)) {
            if (UnityEngine.Random.Range(0f, 1f) > 0.03f) return;
            Vector3 superItemSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (SlimeManager.Instance.PosIsInWall(superItemSpawnPosition, 10f) ||
                PosIsInBoosterSection(superItemSpawnPosition, 7f)) return;
            if (Math.Abs(LastBoosterSectionPosY - superItemSpawnPosition.y) < 90f) return;

            Instantiate(SuperItemPrefab, superItemSpawnPosition, Quaternion.identity);
        }
    }

    /// <summary>
    /// Checks the current plan's booster entries. The window runs from center - height/2 - buffer
    /// to that plus height + buffer: for Y 200, height 30 and buffer 7 it is 178 to 215, reaching 7
    /// below the bottom edge and up to the top edge.
    /// </summary>
    private bool PosIsInBoosterSection(Vector3 pos, float buffer = 0f) {
        bool isInBoosterSection = false;
        foreach (KeyValuePair<string, float[]> structure in PreGenStructures) {
            if (structure.Key != "BoosterSection") continue;
            float minPos = structure.Value[PreGenArrayPosY] - (structure.Value[PreGenArrayHeight] / 2f) - buffer;
            float maxPos = minPos + structure.Value[PreGenArrayHeight] + buffer;
            if (pos.y >= minPos && pos.y <= maxPos) { isInBoosterSection = true; break; }
        }
        return isInBoosterSection;
    }

    /// <summary>
    /// Swings the gate's Inner child between its start X and 5 units right: sin over a ping-pong in
    /// [0, π] never goes negative, giving 0 → 5 → 0 every moveSpeed seconds (5 or 6, since integer
    /// Range excludes 7). Uses scaled time and stops once the gate is destroyed.
    /// </summary>
    IEnumerator MovingDarkGate(GameObject gate) {
        GameObject inner =
            GameTools.GetComponentByName<Transform>(gate, "Inner").gameObject;
        Vector3 initialPos = inner.transform.position;
        float offX = 0f;
        float newX = 0f;
        float moveSpeed = UnityEngine.Random.Range(5, 7);
        float dist = 5f;
        while (gate != null) {
            offX = Mathf.Sin(Mathf.PingPong(Time.time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            newX = initialPos.x + offX;
            inner.transform.position = new Vector3(newX, inner.transform.position.y, inner.transform.position.z);
            yield return null;
        }
    }

    /// <summary>
    /// Moves two DarkRectangle pieces toward each other and back in step, on unscaled time so slow
    /// motion and pause do not slow them; each starts pushed 2 units outward and travels up to 3.85
    /// inward every 1.8 s.
    /// </summary>
    IEnumerator CrushingDarkGate(GameObject gate) {
        var gatePieces = GameTools
            .GetComponentByName<Transform>(gate, "Inner").gameObject
            .GetComponentsInChildren<Transform>();
        // Pieces are taken in hierarchy order; the first is treated as the left one and the second
        // as the right.
        List<GameObject> gates = new List<GameObject>();
        foreach (Transform gatePiece in gatePieces) {
            if (gatePiece.gameObject.name == "DarkRectangle") gates.Add(gatePiece.gameObject);
        }

        // Move gates out a bit from the get-go to avoid awkward counters against the edge of the screen
        gates[0].transform.position =
            new Vector3(gates[0].transform.position.x - 2f, gates[0].transform.position.y, 0f);
        gates[1].transform.position =
            new Vector3(gates[1].transform.position.x + 2f, gates[1].transform.position.y, 0f);

        Vector3 leftInitialPos = gates[0].transform.position;
        Vector3 rightInitialPos = gates[1].transform.position;
        float leftOffX = 0f;
        float leftNewX = 0f;
        float rightOffX = 0f;
        float rightNewX = 0f;
        float moveSpeed = 1.8f;
        float dist = 3.85f;
        while (gate != null) {
            float time = Time.unscaledTime;
            leftOffX = Mathf.Sin(Mathf.PingPong(time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            leftNewX = leftInitialPos.x + leftOffX;
            rightOffX = Mathf.Sin(Mathf.PingPong(time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            rightNewX = rightInitialPos.x - rightOffX;
            if (gates[0] != null)
                gates[0].transform.position = new Vector3(leftNewX, gates[0].transform.position.y, gates[0].transform.position.z);
            if (gates[1] != null)
                gates[1].transform.position = new Vector3(rightNewX, gates[1].transform.position.y, gates[1].transform.position.z);
            yield return null;
        }
    }

    /// <summary>
    /// Single booster: 4 s trigger, 20% chance, not within 10 of a wall or 7 of a booster section;
    /// the direction comes from three cases, since Range(1, 4) yields 1 to 3.
    /// </summary>
    private void SpawnBooster() {
        if (GameTools.FrequencyBasedSpawn("Booster", 4f, Time.time)) {
            if (UnityEngine.Random.Range(0f, 1f) > 0.2f) return;
            Vector3 boosterSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (SlimeManager.Instance.PosIsInWall(boosterSpawnPosition, 10f) ||
                PosIsInBoosterSection(boosterSpawnPosition, 7f)) return;

            LastSingleBooster = Instantiate(BoosterPrefab, boosterSpawnPosition, Quaternion.identity);
            BoostController newBoosterObj = LastSingleBooster.GetComponent<BoostController>();
            newBoosterObj.Single = true;
            newBoosterObj.End = true;
            switch (UnityEngine.Random.Range(1, 4)) {
                case 1: // Up
                    newBoosterObj.Direction = "up";
                    LastSingleBooster.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    break;
                case 2: // Left
                    newBoosterObj.Direction = "up-left";
                    LastSingleBooster.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
                    break;
                case 3: // Right
                    newBoosterObj.Direction = "up-right";
                    LastSingleBooster.transform.rotation = Quaternion.Euler(0f, 0f, -45f);
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the next pattern synchronously: a fresh list, then pregeneration calls until the wall
    /// branch clears RunPreGen, all within one frame.
    /// </summary>
    private void PreGenStructurePattern(bool firstCall = false) {
        RunPreGen = true;
        PreGenStructures = new List<KeyValuePair<string, float[]>>();

        while (RunPreGen) {
            SpawnStructuresAndObstacles(true);
        }
    }

    /// <summary>
    /// With pregenerating true it appends one entry to the plan; otherwise it spawns the next
    /// planned entry if the player is close enough, at most one per 0.2 s tick.
    /// </summary>
    private void SpawnStructuresAndObstacles(bool pregenerating = false) {
        // Booster sections are spawned from 80 units ahead instead of 45.
        SpawnDistFromPlayer = !pregenerating && PreGenStructures[PreGenStructuresIndex].Key == "BoosterSection" ? 80 : 45;
        // Example: next entry at Y 182 and player at 140 gives 42, at most 45, so it spawns this
        // tick.
        if (pregenerating || PreGenStructures[PreGenStructuresIndex].Value[PreGenArrayPosY] - Player.transform.position.y <= SpawnDistFromPlayer) {
            bool reSetupStructures = false;
            if (!pregenerating) {
                if (PreGenStructures[PreGenStructuresIndex].Key != "SlimeWall") {
                    // Spawns from the stored Y and variant index, then moves on to the next entry.
                    SpawnStructureByName(PreGenStructures[PreGenStructuresIndex].Key,
                        PreGenStructures[PreGenStructuresIndex].Value[PreGenArrayPosY],
                        (int)PreGenStructures[PreGenStructuresIndex].Value[PreGenArrayRandIndex]);
                    PreGenStructuresIndex++;
                } else {
                    // The wall is the plan's last entry, so spawning it restarts the index and
                    // plans the following pattern from the wall's Y onward.
                    SlimeManager.Instance.SpawnSlimeWall(PreGenStructures[PreGenStructuresIndex].Value[PreGenArrayPosY]);
                    PreGenStructuresIndex = 0;
                    PreGenStructurePattern();
                }
            } else {
                // The first pregeneration fills the rotating kinds and picks a random start among
                // the four.
                if (StructuresAndObstaclesPattern.Count == 0) {
                    StructuresAndObstaclesPattern.Add("SideSquare");
                    StructuresAndObstaclesPattern.Add("DoubleSideSquare");
                    StructuresAndObstaclesPattern.Add("Corrupt");
                    StructuresAndObstaclesPattern.Add("DarkGate");

                    // Random start so it isn't always the same pattern
                    StructuresAndObstaclesIndex = UnityEngine.Random.Range(0, StructuresAndObstaclesPattern.Count);
                }

                // The next kind is any index except the previous one, so this step never repeats
                // the kind just chosen.
                StructuresAndObstaclesIndex =
                    GameTools.RandomIntExcept(0, StructuresAndObstaclesPattern.Count, StructuresAndObstaclesIndex);

                // Corrupt is re-rolled away while CurrentWallIndex is 0, which holds until a third
                // wall has been planned; SpawnStructureByName also skips corrupt entries at that
                // index.
                if (CurrentWallIndex == 0 &&
                    StructuresAndObstaclesIndex == StructuresAndObstaclesPattern.IndexOf("Corrupt")) {
                    StructuresAndObstaclesIndex =
                        GameTools.RandomIntExcept(0, StructuresAndObstaclesPattern.Count,
                            StructuresAndObstaclesPattern.IndexOf("Corrupt"));
                }
                // Halfway slot: once a wall has been reached, the entry at spawn count
                // floor(NumStructuresAndObstacles / 2) becomes a booster or obstacle section by
                // coin flip instead of this kind.
                string preGenStructureByName = StructuresAndObstaclesPattern[StructuresAndObstaclesIndex];

                // SpawnCorruptEvery
                if (CurrentWallIndex >= 1 && SpawnsSinceCorrupt == 2) {
                    // After two planned entries without a corrupt one, Corrupt is forced and the
                    // rotation index moved to it, so the next pick avoids repeating it.
                    preGenStructureByName = "Corrupt";
                    StructuresAndObstaclesIndex = StructuresAndObstaclesPattern.IndexOf("Corrupt");
                }

                // Halfway through the pattern after at least one wall is reached, a booster or
                // obstacle section takes the place of the rotating kind. With
                // NumStructuresAndObstacles at 4 this is slot 2, and with 5 it is also slot 2,
                // since integer division floors.
                if (SlimeWallsReached >= 1 &&
                    StructuresAndObstaclesSpawnCount == Mathf.Floor(NumStructuresAndObstacles / 2)) {
                    // Spawn Booster Section instead
                    SpawnStructureByName(GameTools.CoinFlip() ? "BoosterSection" : "ObstacleSection", 0, 0, pregenerating);
                } else if (StructuresAndObstaclesSpawnCount != NumStructuresAndObstacles) {
                    // Normal slot: plans the chosen kind with placeholder Y and index, which the
                    // pregeneration branch of SpawnStructureByName computes.
                    SpawnStructureByName(preGenStructureByName, 0, 0, pregenerating);
                } else if (StructuresAndObstaclesSpawnCount == NumStructuresAndObstacles) {
                    if (pregenerating) {
                        // The wall is placed from the last entry's height, so with an empty plan
                        // the call returns before touching the counters.
                        if (PreGenStructures.Count != 0 && PreGenArrayHeight >= 0 &&
                            PreGenArrayHeight < PreGenStructures[PreGenStructures.Count - 1].Value.Length) {
                            float lastStructureHeight = PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight];
                            // Wall Y is the last center plus half its height plus 28. With four
                            // 20-tall entries at 38, 86, 134 and 182, the wall lands at 182 + 10 +
                            // 28 = 220.
                            ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures;
                            float[] slimeWallVars = new float[] { 0, ObstaclePosY, 0 };
                            PreGenStructures.Add(new KeyValuePair<string, float[]>("SlimeWall", slimeWallVars));
                            SlimeWallYPositions.Add(ObstaclePosY);
                            // One wall planned gives index 0, two give 0, three give 1: from the
                            // second pattern on, the radar targets the wall before the newest one,
                            // which is the wall just spawned.
                            CurrentWallIndex = SlimeWallYPositions.Count == 1 ? 0 : SlimeWallYPositions.Count - 2;
                            RunPreGen = false;
                        } else {
                            return;
                        }
                    }

                    // The count restarts at 0 and the increment below makes it 1, while
                    // NumStructuresAndObstacles grows by one, so the next pattern holds one entry
                    // fewer than the new value.
                    reSetupStructures = true;
                    StructuresAndObstaclesSpawnCount = 0;
                    NumStructuresAndObstacles += 1;
                }
                // Resets after a wall or a corrupt entry, otherwise counts up; halfway-slot
                // entries count by the rotated kind's name.
                SpawnsSinceCorrupt = !reSetupStructures && preGenStructureByName != "Corrupt" ? SpawnsSinceCorrupt + 1 : 0;
                StructuresAndObstaclesSpawnCount++;
            }
        }
    }

    /// <summary>
    /// In preGen mode it only records a plan entry and its center Y; otherwise it instantiates the
    /// kind at (0, posY) using the stored variant index.
    /// </summary>
    private void SpawnStructureByName(string name, float posY, int index, bool preGen = false) {
        Vector3 spawnPosition = new Vector3(0f, posY, 0f);
        // Corrupt entries are neither planned nor spawned while CurrentWallIndex is 0.
        if (CurrentWallIndex == 0 && name == "Corrupt") return;
        switch (name) {
            case "SideSquare":
                if (preGen) {
                    SideSquareIndex = GameTools.RandomIntExcept(0, darkSquares.Length, SideSquareIndex);
                    // Side squares are treated as 20 tall; the other kinds read their height from
                    // the prefab's _Data.Qty.
                    float height = 20f;
                    // Previous height: the last planned entry's, or 38 (28 + 10) for the first
                    // entry after a wall, since the wall's own entry was in the replaced list, or
                    // 0 for the run's first entry.
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    // Center Y is cursor + last height / 2 + 28 + own height / 2. The run's first
                    // side square lands at 0 + 0 + 28 + 10 = 38; after a wall at 220 it lands at
                    // 220 + 19 + 28 + 10 = 277.
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] extraData = new float[] { SideSquareIndex, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, extraData));
                } else {
                    GameObject newSideDarkSquare = Instantiate(darkSquares[index], spawnPosition, Quaternion.identity);
                    // The side comes from the flag rolled after the previous side square, then a
                    // new one is rolled.
                    newSideDarkSquare.GetComponentInChildren<DarkSquareController>().InitAsSideSquare(SideSquareLeft);
                    SideSquareLeft = GameTools.CoinFlip();
                }

                break;
            case "DoubleSideSquare":
                if (preGen) {
                    DoubleSideIndex = GameTools.RandomIntExcept(0, DoubleSquares.Length, DoubleSideIndex);
                    float height = DoubleSquares[DoubleSideIndex].GetComponent<_Data>().Qty;
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] extraData = new float[] { DoubleSideIndex, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, extraData));
                } else {
                    // Left and right pieces are moved 3 units beyond the camera's world edges, so
                    // their placement follows the current screen width.
                    float leftEnd = Camera.main.ScreenToWorldPoint(Vector3.zero).x;
                    float rightEnd = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)).x;
                    GameObject newDoubleSide = Instantiate(DoubleSquares[index], spawnPosition, Quaternion.identity);
                    Transform DoubleSideL = GameTools.GetComponentByName<Transform>(newDoubleSide, "Left");
                    Transform DoubleSideR = GameTools.GetComponentByName<Transform>(newDoubleSide, "Right");
                    if (DoubleSideL != null) DoubleSideL.position = new Vector3(leftEnd - 3f, DoubleSideL.position.y, 0);
                    if (DoubleSideR != null)
                        DoubleSideR.position = new Vector3(rightEnd + 3f, DoubleSideR.position.y, 0);
                }

                break;
            case "BoosterSection":
                if (preGen) {
                    BoosterSectionIndex = GameTools.RandomIntExcept(0, BoosterSections.Length, BoosterSectionIndex);
                    float height = BoosterSections[BoosterSectionIndex].GetComponent<_Data>().Qty;
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] extraData = new float[] { BoosterSectionIndex, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, extraData));
                } else {
                    GameObject BoosterSection = Instantiate(BoosterSections[index], spawnPosition, Quaternion.identity);
                    // Sections whose name contains "Choice" are mirrored half the time through a
                    // negative X scale.
                    if (BoosterSection.name.Contains("Choice") && UnityEngine.Random.Range(0f, 1f) > 0.5f) {
                        BoosterSection.transform.localScale = new Vector3(-1f, BoosterSection.transform.localScale.y, 1f);
                    }
                }

                break;
            case "ObstacleSection":
                if (preGen) {
                    LastObstacleSectionIndex = GameTools.RandomIntExcept(0, ObstacleSections.Length, LastObstacleSectionIndex);
                    float height = ObstacleSections[LastObstacleSectionIndex].GetComponent<_Data>().Qty;
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] extraData = new float[] { LastObstacleSectionIndex, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, extraData));
                } else {
                    Instantiate(ObstacleSections[index], spawnPosition, Quaternion.identity);
                }

                break;
            case "DarkGate":
                if (preGen) {
                    DarkGateIndex = GameTools.RandomIntExcept(0, DarkGates.Length, DarkGateIndex);
                    float height = DarkGates[DarkGateIndex].GetComponent<_Data>().Qty;
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] extraData = new float[] { DarkGateIndex, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, extraData));
                } else {
                    // Gate variant: moving 50%, crushing 25%, fixed 25%. Fixed gates get a random
                    // X within ±5.5 and a tilt from -30 to 29 degrees; moving and crushing gates
                    // sit at x 0 unrotated.
                    bool leftScreenSide = UnityEngine.Random.Range(0f, 1f) > 0.5f;
                    bool isMoving = UnityEngine.Random.Range(0f, 1f) > 0.5f;
                    bool isIntervalCrushing = !isMoving && UnityEngine.Random.Range(0f, 1f) > 0.5f;
                    float randomX = isMoving || isIntervalCrushing ? 0f : UnityEngine.Random.Range(-5.5f, 5.5f);
                    Quaternion angleQuaternion = isMoving || isIntervalCrushing ? Quaternion.identity : Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30, 30));
                    // Gates on the left side are mirrored, except crushing ones.
                    float flipXRotation = leftScreenSide && !isIntervalCrushing ? -1 : 1;
                    GameObject DarkGate = Instantiate(DarkGates[index],
                                            new Vector3(randomX, spawnPosition.y, 0f), angleQuaternion);
                    DarkGate.transform.localScale = new Vector3(flipXRotation, 1, 1);
                    AudioManager.Instance.FadeIn("stoneMove", 0.3f);
                    if (isMoving) {
                        StartCoroutine(MovingDarkGate(DarkGate));
                    }

                    if (isIntervalCrushing) {
                        StartCoroutine(CrushingDarkGate(DarkGate));
                    }
                }

                break;
            case "Corrupt":
                if (preGen) {
                    // Corrupt entries use a fixed height of 16.
                    const float height = 16f;
                    float lastStructureHeight = PreGenStructures.Count > 0
                        ? PreGenStructures[PreGenStructures.Count - 1].Value[PreGenArrayHeight]
                        : SlimeWallYPositions.Count > 0
                            ? DistBetweenStructures + 10f
                            : 0f;
                    ObstaclePosY = ObstaclePosY + (lastStructureHeight / 2) + DistBetweenStructures + (height / 2);
                    float[] corruptVars = new float[] { 0, ObstaclePosY, height };
                    PreGenStructures.Add(new KeyValuePair<string, float[]>(name, corruptVars));
                } else {
                    SlimeManager.Instance.SpawnDoubleCorruptSlime(new Vector3(0f, posY, 0f)); // leave 0f for x here
                }

                break;
        }
    }

    /// <summary>
    /// Fuel blobs: one per 15.8 units climbed by the height trigger, skipped near a wall.
    /// </summary>
    [SuppressMessage("ReSharper", "SpecifyStringComparison")]
    private void SpawnFuelSlime() {
        if (GameTools.FrequencyBasedSpawn("FuelSlime", 15.8f, Player.transform.position.y)) {
            Vector3 fuelSlimeSpawnPosition = GameTools.RandomSpawnPosition(40f);
            if (SlimeManager.Instance.PosIsInWall(fuelSlimeSpawnPosition, 10f)) return;
            SlimeBlob fuelSlime = SlimeManager.Instance.SpawnFuelSlimeBlob();
            slimeBlobs.Add(fuelSlime.GetBlobID(), fuelSlime);
            slimeBlobs[fuelSlime.GetBlobID()].SetPosition(fuelSlimeSpawnPosition);

            // Bonus x2 Blob. Does not connect because its the nearby bonus one (not intended)
            if (UnityEngine.Random.Range(1, 8) == 1) {
                // One trigger in seven (Range(1, 8) gives 1 to 7) adds a second blob 8 units above
                // the first, without a wall check of its own.
                fuelSlimeSpawnPosition.y += 8f;
                SlimeBlob fuelSlime2 = SlimeManager.Instance.SpawnFuelSlimeBlob();
                slimeBlobs.Add(fuelSlime2.GetBlobID(), fuelSlime2);
                slimeBlobs[fuelSlime2.GetBlobID()].SetPosition(fuelSlimeSpawnPosition);
            }
        }
    }

    // Slime Wall
    public void WallReached() {
        // Shifts the wall bookkeeping forward by one wall, counts it, refreshes the radar target
        // and records where the player touched it.
        SlimeManager.Instance.ChangeSlimeColor();
        AudioManager.Instance.PlaySound("heal");
        AudioManager.Instance.PlaySound("splat");
        AudioManager.Instance.PlaySound("wallReached");
        AudioManager.Instance.ChumbiVoice();
        spawnNextWall = true;
        SlimeWallsReached += 1;
        previousSlimeWallSpawnY = currentSlimeWallSpawnY;
        currentSlimeWallSpawnY = nextSlimeWallSpawnY;
        UpdateWallRadarDistance();
        TotalDistanceFromWall = currentSlimeWallSpawnY - Player.transform.position.y;
        PreviousWallTouchPosY = Player.transform.position.y;
        // Clears the DoOnce key so that action can fire again for the next wall.
        GameTools.RemoveFromDoOnce("spawn-booster-section");
        PlayerScript.SwellAnimation();
    }

    /// <summary>
    /// Unknown IDs return with no effect, so a blob already removed can be asked for again.
    /// </summary>
    public void DestroySlimeBlob(Guid blobID) {
        if (!slimeBlobs.ContainsKey(blobID)) {
            return;
        }

        slimeBlobs[blobID].DestroySlime();
        slimeBlobs.Remove(blobID);
    }

    private void TrackAltitude() {
        // Example: y 78.6 gives (int)78 - (-22) = 100. The cast truncates toward zero, so y -22.7
        // gives -22 and altitude 0.
        altitude = ((int)Player.transform.position.y) - playerStartAltitude;
        HighestAltitude = altitude > HighestAltitude ? altitude : HighestAltitude;
    }

    public void EnterSlowMotion(float ratio = 0) {
        // Ratio 0 means the default 5. Example with 10: timeScale 0.1, fixedDeltaTime 0.002 and
        // maximumDeltaTime 0.01.
        float SlowRatio = (ratio == 0) ? slowMotionRatio : ratio;
        // Ignored while already slowed, paused included, or during a super item.
        if (isInSlowMotion == false && !SuperItemActive) {
            isInSlowMotion = true;
            Time.timeScale = originalTimeScale / SlowRatio;
            Time.fixedDeltaTime = originalFixedTimeScale / SlowRatio;
            Time.maximumDeltaTime = (originalMaximumDeltaTime / SlowRatio);
            AudioManager.Instance.PlaySound("grip");
            AudioManager.Instance.FadeIn("slomo", 0.4f);
            AudioManager.Instance.FadeOut("slomoOut", 0.4f);
        }
    }

    /// <summary>
    /// Also undoes the time freeze of Pause and CheckGameOver, because both set isInSlowMotion;
    /// Continue relies on this to restart time.
    /// </summary>
    public void ExitSlowMotion() {
        if (isInSlowMotion == true) {
            isInSlowMotion = false;
            Time.timeScale = originalTimeScale;
            Time.fixedDeltaTime = originalFixedTimeScale;
            Time.maximumDeltaTime = originalMaximumDeltaTime;
            AudioManager.Instance.FadeIn("slomoOut", 0.4f);
            AudioManager.Instance.FadeOut("slomo", 0.4f);
        }
    }

    private void CheckGameOver() {
        // The death check waits for the run to start; once GameOver is set, the rest runs on every
        // frame until Continue.
        if (!playerReady) { return; }

        // Death is falling more than gameOverBuffer below the screen bottom.
        if (GameOver || Player.transform.position.y < (GameTools.BottomOfScreen() - gameOverBuffer)) {
            GameOver = true;
        } else {
            return;
        }

        PlayerScript.Die(true);
        // Time stays frozen unless the player is leaving for Home, another scene or Quests.
        if (!isReturningHome && !isGoingToQuests) {
            isInSlowMotion = true;
            Time.timeScale = 0f;
            Time.fixedDeltaTime = 0f;
        }


        // Builds the screen only when it is not already active and no ad is showing; otherwise
        // this frame only freezes time.
        if (!AdTools.AdIsShowing() && !GameOverScreen.activeSelf) {
            GameTools.FadeIn(GameOverScreen, 0.4f);
            GameTools.GetComponentByName<Transform>(CameraContainer, "Tutorial").gameObject.SetActive(false);

            // On wide, high-resolution screens the stats container is shrunk to 60%.
            if (GameTools.ResponsiveScale() > 1.1f && Screen.width > 1500) {
                GameTools.GetComponentByName<RectTransform>(GameOverScreen, "InnerContainer").transform.localScale =
                    new Vector3(0.6f, 0.6f, 0.6f);
            }

            GameUI.SetActive(false);
            if (GameObject.FindGameObjectWithTag("FuelTank") != null) {
                GameObject.FindGameObjectWithTag("FuelTank").SetActive(false);
            }

            Player.SetActive(false);
            PlayerScript.ActivateShieldGlow(false);
            PlayerScript.ActivateMagnetGlow(false);
            AudioManager.Instance.FadeOut("slopping", 0.5f);
            AudioManager.Instance.FadeOut("bubbling", 0.5f);
            AudioManager.Instance.StopOngoingSounds();
            InitGameOverMenu();
            GameObject UI = UIManager.Instance.UI;
            // The scene buttons pulse in a stagger from 0.1 to 0.5 s.
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "HomeButton").gameObject,
                    0.25f, 1.2f);
            }, 0.1f);
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "QuestsButton").gameObject,
                    0.25f, 1.2f);
            }, 0.2f);
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopSkinsButton").gameObject,
                    0.25f, 1.2f);
            }, 0.2f);
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopItemsButton").gameObject,
                    0.25f, 1.2f);
            }, 0.3f);
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopChestsButton").gameObject,
                    0.25f, 1.2f);
            }, 0.4f);
            GameTools.DoAfter(() => {
                UIManager.Instance.PulseObject(GameTools.GetComponentByName<Button>(UI, "ShopCoinsButton").gameObject,
                    0.25f, 1.2f);
            }, 0.5f);
            // Marks the first finished game, outside the tutorial only.
            if (!TutorialRunning && !PlayerPrefs.HasKey("played-first-game")) {
                PlayerPrefs.SetString("played-first-game", "true");
            }

            // Scores and stats are processed before the totals are written into the screen.
            GameOverScoreProcess();
            GameTools.GetComponentByName<Text>(GameOverScreen, "CoinCount").text =
                NumberFormatUtil.FormatNumber(UICoinsNumber.ToString());
            GameTools.GetComponentByName<Text>(GameOverScreen, "CHMBCount").text =
                NumberFormatUtil.FormatNumber(UICHMBNumber.ToString());
            // The coin count, CHMB count and pass buttons all lead home.
            GameTools.GetComponentByName<Button>(GameOverScreen, "CoinCountButton").onClick.AddListener(delegate {
                Home();
            });
            GameTools.GetComponentByName<Button>(GameOverScreen, "CHMBCountButton").onClick.AddListener(delegate {
                Home();
            });
            GameTools.GetComponentByName<Button>(GameOverScreen, "GalacticPassButton").onClick.AddListener(delegate {
                Home();
            });

            // Reward bursts play only when something was picked up this run.
            if (CoinsCollected > 0) {
                AudioManager.Instance.LuckyStars(3f);
                UIManager.Instance.LuckyStarsBurst(false);
            }

            if (CHMBCollected > 0) {
                UIManager.Instance.CHMBBurst();
            }

            // Collected CHMB are credited when the screen is built; a continue clears the count, so
            // a continued run that dies again credits only the CHMB collected after it.
            UserTools.AddCHMB("", CHMBCollected, PlayerPrefs.GetString("passport-external-wallet"));

            // A quest card needs a signed-in user; otherwise the offline text is shown.
            if (UserTools.UserSignedIn) {
                DisplayQuestOnGameOver();
            } else {
                GameTools.GetComponentByName<Text>(GameOverScreen, "QuestsOfflineText").gameObject
                    .SetActive(true);
            }
        }
    }

    /// <summary>
    /// UpdateBestScores runs before the Best_* keys are read below, so a run that matches or beats
    /// the stored best is colored gold (255, 207, 40).
    /// </summary>
    private void GameOverScoreProcess() {
        ScoreManager.Instance.UpdateBestScores(HighestAltitude, SlimeSlurped, CoinsCollected, SlimeWallsReached);
        ScoreManager.Instance.ScoreMultiplierEffects();
        ScoreManager.Instance.GameOverXP(SlimeWallsReached);
        // Stats and cloud credit are skipped for tutorial runs.
        if (!TutorialRunning) { UpdateCoinsAndStats(); }
        RankManager.Instance.SubmitToLeaderboard(ScoreManager.Instance.Score);

        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverBestScore").text =
            "BEST: " + PlayerPrefs.GetInt("Best_Score").ToString("n0");
        // Gold needs a nonzero value at least as high as the stored best; the streak label
        // otherwise takes the streak color from ScoreManager.
        if (ScoreManager.Instance.Score > 0 &&
            ScoreManager.Instance.Score >= PlayerPrefs.GetInt("Best_Score")) {
            GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverScore").color = GameTools.CreateColor(255, 207, 40);
        }

        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverBestWall").text =
            "#" + PlayerPrefs.GetInt("Best_Walls");
        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverWall").text = "#" + SlimeWallsReached.ToString();
        if (SlimeWallsReached > 0 && SlimeWallsReached >= PlayerPrefs.GetInt("Best_Walls")) {
            GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverWall").color = GameTools.CreateColor(255, 207, 40);
            GameTools.GetComponentByName<Text>(GameOverScreen, "WallHeading").color = GameTools.CreateColor(255, 207, 40);
        }

        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverBestStreak").text =
            PlayerPrefs.GetInt("score-streak") + "x";
        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverStreak").text =
            ScoreManager.Instance.HighestStreak + "x";
        if (ScoreManager.Instance.HighestStreak > 0 &&
            ScoreManager.Instance.HighestStreak >= PlayerPrefs.GetInt("score-streak")) {
            GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverStreak").color = GameTools.CreateColor(255, 207, 40);
            GameTools.GetComponentByName<Text>(GameOverScreen, "StreakHeading").color = GameTools.CreateColor(255, 207, 40);
        } else {
            GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverStreak").color =
                ScoreManager.Instance.GetStreakColor();
        }

        GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverBestCoins").text =
            PlayerPrefs.GetInt("Best_Coins").ToString("n0");
        if (CoinsCollected > 0 && CoinsCollected >= PlayerPrefs.GetInt("Best_Coins")) {
            GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverCoins").color = GameTools.CreateColor(255, 207, 40);
            GameTools.GetComponentByName<Text>(GameOverScreen, "CoinsHeading").color = GameTools.CreateColor(255, 207, 40);
        }

        if (GameTools.GetComponentByName<Text>(GameOverScreen, "CoinTotalCount")) {
            GameTools.GetComponentByName<Text>(GameOverScreen, "CoinTotalCount").text = UICoinsNumber.ToString("n0");
        }
    }

    /// <summary>
    /// Home and the shop buttons leave through Home or GoToScene, which set the flag that stops
    /// CheckGameOver from refreezing time.
    /// </summary>
    private void InitGameOverMenu() {
        Button homeButton = GameTools.GetComponentByName<Button>(GameOverScreen, "HomeButton");
        UIManager.Instance.OnClick(homeButton, delegate {
            Home();
        });
        Button shopSkinsButton = GameTools.GetComponentByName<Button>(GameOverScreen, "ShopSkinsButton");
        UIManager.Instance.OnClick(shopSkinsButton, delegate {
            GoToScene("Shop", shopSkinsButton.name, shopSkinsButton);
        });
        Button shopCoinsButton = GameTools.GetComponentByName<Button>(GameOverScreen, "ShopCoinsButton");
        UIManager.Instance.OnClick(shopCoinsButton, delegate {
            GoToScene("ShopCoins", shopCoinsButton.name, shopCoinsButton);
        });
        Button shopChestsButton = GameTools.GetComponentByName<Button>(GameOverScreen, "ShopChestsButton");
        UIManager.Instance.OnClick(shopChestsButton, delegate {
            GoToScene("ShopChests", shopChestsButton.name, shopChestsButton);
        });
        Button shopItemsButton = GameTools.GetComponentByName<Button>(GameOverScreen, "ShopItemsButton");
        UIManager.Instance.OnClick(shopItemsButton, delegate {
            GoToScene("ShopItems", shopItemsButton.name, shopItemsButton);
        });
    }

    /// <summary>
    /// Walls, streak and coins count up by a tenth of countSpeed, truncated, so they stay still for
    /// the first eight frames and move one per frame once countSpeed reaches 10.
    /// </summary>
    private bool stopCountingWalls = false;
    private int wallCounter = 0;
    private bool stopCountingStreak = false;
    private int streakCounter = 0;
    /// <summary>
    /// Animates the game-over numbers up to their targets while the screen is active; each counter
    /// clamps to its target and sets its stop flag, and a target of 0 stops on the first frame.
    /// </summary>
    private void AnimateGameOverStats() {
        if (GameOverScreen.activeSelf) {
            if (!stopCountingScore || !stopCountingAltitude || !stopCountingSlime || !stopCountingCoins ||
                !stopCountingWalls || !stopCountingStreak
               ) {
                // countSpeed grows only while some counter is still running.
                countSpeed = (int)Mathf.Ceil(countSpeed * 1.005f);
            }

            // Score
            if (!stopCountingScore) {
                // Score and altitude step by the full countSpeed, 2, 3, 4 and so on: a score of
                // 100 shows 90 after 12 frames and clamps to 100 on frame 13.
                scoreCounter = (scoreCounter + countSpeed <= ScoreManager.Instance.Score)
                    ? scoreCounter + countSpeed
                    : ScoreManager.Instance.Score;
                GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverScore").text = scoreCounter.ToString("n0");
                if (scoreCounter == ScoreManager.Instance.Score) {
                    stopCountingScore = true;
                }
            }

            // Walls
            if (!stopCountingWalls) {
                wallCounter = (wallCounter + (int)(countSpeed * 0.1f) <= SlimeWallsReached)
                    ? wallCounter + (int)(countSpeed * 0.1f)
                    : SlimeWallsReached;
                GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverWall").text = "#" + wallCounter.ToString("n0");
                if (wallCounter == SlimeWallsReached) {
                    stopCountingWalls = true;
                }
            }

            // Streak
            if (!stopCountingStreak) {
                streakCounter = (streakCounter + (int)(countSpeed * 0.1f) <= ScoreManager.Instance.HighestStreak)
                    ? streakCounter + (int)(countSpeed * 0.1f)
                    : ScoreManager.Instance.HighestStreak;
                GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverStreak").text = streakCounter.ToString("n0") + "x";
                if (streakCounter == ScoreManager.Instance.HighestStreak) {
                    stopCountingStreak = true;
                }
            }

            // Coins
            if (!stopCountingCoins) {
                coinCounter = (coinCounter + (int)(countSpeed * 0.1f) <= CoinsCollected)
                    ? coinCounter + (int)(countSpeed * 0.1f)
                    : CoinsCollected;
                GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverCoins").text = coinCounter.ToString("n0");
                if (coinCounter == CoinsCollected) {
                    stopCountingCoins = true;
                }
            }

            // Altitude
            if (!stopCountingAltitude) {
                // The altitude target is HighestAltitude scaled by altitudeMultiplyer.
                altitudeCounter = (altitudeCounter + countSpeed <= HighestAltitude * altitudeMultiplyer)
                    ? altitudeCounter + countSpeed
                    : HighestAltitude * altitudeMultiplyer;
                GameTools.GetComponentByName<Text>(GameOverScreen, "GameOverAltitude").text =
                    altitudeCounter.ToString("n0") + " km";
                if (altitudeCounter == HighestAltitude * altitudeMultiplyer) {
                    stopCountingAltitude = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the quest with the most progress. It counts as completed if it was completed this run,
    /// or earlier and not yet claimed; clicking stores its index in "quests-scroll-to" and opens
    /// the Quests scene.
    /// </summary>
    private void DisplayQuestOnGameOver() {
        Quest MCQ = QuestsManager.Instance.GetMostCompletedQuest();
        bool ShowCompletedState = MCQ.WasCompletedThisRun || (MCQ.Completed && !MCQ.Claimed);
        GameObject quest = QuestsManager.Instance.CreateQuestPage(MCQ, ShowCompletedState);
        int questIndex = QuestsManager.Instance.GetQuestIndex(MCQ);
        string innerName = ShowCompletedState ? "InnerCompleted" : "Inner";
        Button questButton = GameTools.GetComponentByName<Button>(quest, innerName);
        questButton.onClick.AddListener(delegate {
            AudioManager.Instance.PlaySound("click");
            AudioManager.Instance.StopOngoingSounds();
            PlayerPrefs.SetInt("quests-scroll-to", questIndex);
            Quests(questButton);
        });
        quest.transform.SetParent(GameTools.GetComponentByName<RectTransform>(GameOverScreen, "Quests").transform, false);
        quest.transform.localScale = new Vector3(1f, 1f, 1f);
        GameTools.UIElementCenter(quest);

        GameTools.GetComponentByName<Text>(GameOverScreen, "QuestsOfflineText").gameObject.SetActive(false);
        // Progress fraction for the bar, e.g. 3 of 10 gives 0.3.
        float progress = ((float)MCQ.QuestProgress / (float)MCQ.QuestAmount);
        Image bar = GameTools.GetComponentByName<Image>(quest, "ProgressBar");
        Text barText = GameTools.GetComponentByName<Text>(quest, "ProgressText");
        StartCoroutine(QuestsManager.Instance.AnimateProgressBar(bar, barText, MCQ.QuestProgress, MCQ.QuestAmount, progress, 1));


        // A completed card is swapped after 2 s, once InitQuests has run, for the normal card,
        // which is pulsed; its click reuses the stored index.
        if (ShowCompletedState) {
            GameTools.DoAfter(() => {
                QuestsManager.Instance.InitQuests();
                quest.SetActive(false);
                GameTools.GetComponentByName<Image>(GameOverScreen, "Quests").enabled = false;
                Button btn = GameTools.GetComponentByName<Button>(GameOverScreen, "InnerCompleted");
                quest = QuestsManager.Instance.CreateQuestPage(MCQ, false);
                GameTools.GetComponentByName<Button>(quest, innerName).onClick.RemoveAllListeners();
                GameTools.GetComponentByName<Button>(quest, innerName).onClick.AddListener(delegate {
                    PlayerPrefs.SetInt("quests-scroll-to", questIndex);
                    Quests(btn);
                });

                quest.transform
                    .SetParent(GameTools.GetComponentByName<RectTransform>(GameOverScreen, "Quests")
                    .transform, false);
                quest.transform.localScale = new Vector3(1f, 1f, 1f);
                GameTools.UIElementCenter(quest);
                UIManager.Instance.PulseObject(quest, 0.25f, 1.22f, 1, false);
            }, 2f);
        }
    }

    /// <summary>
    /// Stops time and sets isInSlowMotion so that ExitSlowMotion or Resume can restart it; the
    /// tutorial calls it without the popup.
    /// </summary>
    public void Pause(bool showPopup = true) {
        GameTools.GetComponentByName<RectTransform>(GameUI, "PauseButton").gameObject.SetActive(false);
        AudioManager.Instance.PlaySound("pause");
        isInSlowMotion = true;
        isPaused = true;
        Time.timeScale = 0f;
        Time.fixedDeltaTime = 0f;
        if (showPopup) {
            GameTools.FadeIn(GameTools.GetComponentByName<RectTransform>(GameUI, "PausePopup").gameObject, 0.06f);
            ScoreManager.Instance.ClearScoreTexts();
        }
    }

    public void Resume(bool hidePopup = true) {
        // Lets the Android back key pause again.
        GameTools.RemoveFromDoOnce("game-back-button");
        GameTools.GetComponentByName<RectTransform>(GameUI, "PauseButton").gameObject.SetActive(true);
        AudioManager.Instance.PlaySound("pause");
        isInSlowMotion = false;
        isPaused = false;
        // Restores full time directly, which also ends any slow motion that was running before the
        // pause.
        Time.timeScale = originalTimeScale;
        Time.fixedDeltaTime = originalFixedTimeScale;
        if (hidePopup) {
            GameTools.FadeOut(GameTools.GetComponentByName<RectTransform>(GameUI, "PausePopup").gameObject, 0.06f);
        }
    }


    /// <summary>
    /// The flag is set even when an ad is showing, so CheckGameOver stops freezing time; the scene
    /// loads only when no ad is up.
    /// </summary>
    public void Home() {
        isReturningHome = true;
        if (!AdTools.AdIsShowing()) {
            isInSlowMotion = false;
            isPaused = false;
            Time.timeScale = originalTimeScale;
            Time.fixedDeltaTime = originalFixedTimeScale;
            GameTools.ResetGameTools();
            SceneManager.LoadSceneAsync("Home");
        }
    }

    /// <summary>
    /// Same steps as Home, but loads through UIManager with the pressed button.
    /// </summary>
    public void GoToScene(string sceneName, string buttonName, Button button) {
        isReturningHome = true;
        if (!AdTools.AdIsShowing()) {
            isInSlowMotion = false;
            isPaused = false;
            Time.timeScale = originalTimeScale;
            Time.fixedDeltaTime = originalFixedTimeScale;
            GameTools.ResetGameTools();
            UIManager.Instance.AsyncLoad(buttonName, sceneName, false, button);
        }
    }

    /// <summary>
    /// Quests uses its own flag, which CheckGameOver also treats as leaving.
    /// </summary>
    public void Quests(Button button) {
        isGoingToQuests = true;
        if (!AdTools.AdIsShowing()) {
            isInSlowMotion = false;
            isPaused = false;
            Time.timeScale = originalTimeScale;
            Time.fixedDeltaTime = originalFixedTimeScale;
            GameTools.ResetGameTools();
            UIManager.Instance.AsyncLoad(button.name, "Quests", false, button);
        }
    }

    /// <summary>
    /// Reloads Main directly, showing the button's loader and clearing its label; Start restores
    /// time in the new scene.
    /// </summary>
    public void PlayAgainButton() {
        PlayAgain = true;
        Button play_again_button = GameTools.GetComponentByName<Button>(CameraContainer, "PlayAgain");
        Image loader = GameTools.GetComponentByName<Image>(play_again_button.gameObject, "Loading");
        if (play_again_button.GetComponentInChildren<Text>() != null) {
            play_again_button.GetComponentInChildren<Text>().text = "";
        }

        if (loader != null) {
            loader.gameObject.SetActive(true);
        }

        SceneManager.LoadScene("Main");
    }

    /// <summary>
    /// Opens at most once per scene load, since any close or action sets continuePopupActionTaken;
    /// the item buttons are disabled while it is up.
    /// </summary>
    public void ShowContinuePopup() {
        if (continuePopupActionTaken) return;

        MagnetButton.interactable = false;
        ShieldButton.interactable = false;
        ContinuePopup.SetActive(true);
        StartCoroutine(ContinueTimeout());
    }

    private IEnumerator ContinueTimeout() {
        float fadeTime = 0.8f;
        float timeOutLong = 5.3f;
        Image timerBar = GameTools.GetComponentByName<Image>(ContinuePopup, "TimerBar");
        // t drops by real seconds / 0.8, so the 5.3 start lasts 5.3 × 0.8 ≈ 4.24 s; the bar's X
        // scale equals t, shrinking from 5.3 to 0. It keeps running while timeScale is 0.
        for (float t = timeOutLong; t >= 0; t -= Time.unscaledDeltaTime / fadeTime) {
            if (continuePopupActionTaken) yield break;
            timerBar.transform.localScale =
                new Vector3(t, timerBar.transform.localScale.y, timerBar.transform.localScale.z);
            yield return null;
        }

        CloseContinuePopup();
    }

    /// <summary>
    /// Closing also stops the timeout loop through continuePopupActionTaken.
    /// </summary>
    public void CloseContinuePopup() {
        ContinuePopup.SetActive(false);
        continuePopupActionTaken = true;
        continueRun = false;
    }

    public void ContinueForCoins() {
        continuePopupActionTaken = true;
        // Game over has already added the run's coins, so they count toward the cost.
        if (UserTools.Coins >= ShopTools.ContinueCost) {
            // Paying lowers the account balance and syncs the HUD total before continuing.
            UserTools.Coins -= ShopTools.ContinueCost;
            UICoinsNumber = UserTools.Coins;
            UserTools.ContinueForCoins();
            Continue();
        } else {
            // Not enough coins: the pay button is disabled and relabeled; continuePopupActionTaken
            // is already set, so the timeout has stopped and the popup stays open until closed.
            Button coinsBtn = GameTools.GetComponentByName<Button>(ContinuePopup, "PayCoins");
            Image coinIcon = GameTools.GetComponentByName<Image>(coinsBtn.gameObject, "CoinIcon");
            Text coinText = GameTools.GetComponentByName<Text>(coinsBtn.gameObject, "CoinText");
            coinsBtn.interactable = false;
            coinText.text = "Not Enough";
            coinText.fontSize = 48;
            coinText.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0, 0f);
            coinIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reverses the game-over state: restores time through ExitSlowMotion, hides the game-over
    /// screen, revives the player and places it just below the screen with a full tank and a boost.
    /// </summary>
    public void Continue() {
        hasContinued = true;
        // The game over before this has credited what was collected so far.
        CoinsCredited = CoinsCollected;
        // CHMB from before the continue were credited by the game over, so the count restarts.
        CHMBCollected = 0;
        CloseContinuePopup();
        ExitSlowMotion();
        GameOver = false;
        GameOverScreen.SetActive(false);
        GameUI.SetActive(true);
        SlimeManager.Instance.FuelTank.SetActive(true);
        PlayerScript.Revive();

        // Enable Magnet Button
        MagnetButton.interactable = true;

        // Revival shield: a free 3 s shield, or 3 s added to one already counting down.
        if (!ShieldActive) {
            UseShield(3, false);
        } else {
            ShieldActiveTime += 3;
        }

        Vector3 playerStartPosition = playerInitialPosition;
        // The start Y is 2 units below the bottom edge; velocity is cleared before moving so the
        // fall does not carry over.
        playerStartPosition.y = GameTools.BottomOfScreen() - 2;
        Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Player.transform.position = playerStartPosition;

        Player.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        PlayerScript.FillTank();
        PlayerScript.InitialBoost();
    }

    private void UpdateCoinsAndStats() {
        // For each stat: adds this run to the lifetime PlayerPrefs total, stores the last-run
        // value, and appends "key|value," to stats, e.g. "slime|120,slime-last-run|15,". The final
        // pair has no trailing comma.
        string stats = "";
        // Slime Slurped
        PlayerPrefs.SetInt("slime", PlayerPrefs.GetInt("slime") + SlimeSlurped);
        PlayerPrefs.SetInt("slime-last-run", SlimeSlurped);
        stats += "slime|" + PlayerPrefs.GetInt("slime") + ",";
        stats += "slime-last-run|" + PlayerPrefs.GetInt("slime-last-run") + ",";
        stats += "Best_Slime_Slurped|" + PlayerPrefs.GetInt("Best_Slime_Slurped") + ",";

        // Slime Walls Reached
        Debug.Log("### SLIME WALLS: " + SlimeWallsReached.ToString());
        PlayerPrefs.SetInt("slime-walls", PlayerPrefs.GetInt("slime-walls") + SlimeWallsReached);
        PlayerPrefs.SetInt("slime-walls-last-run", SlimeWallsReached);
        stats += "slime-walls|" + PlayerPrefs.GetInt("slime-walls") + ",";
        stats += "slime-walls-last-run|" + PlayerPrefs.GetInt("slime-walls-last-run") + ",";
        stats += "Best_Walls|" + PlayerPrefs.GetInt("Best_Walls") + ",";

        // Corrupt Slime Slurped
        PlayerPrefs.SetInt("corrupt-slime", PlayerPrefs.GetInt("corrupt-slime") + CorruptSlimeSlurped);
        PlayerPrefs.SetInt("corrupt-slime-last-run", CorruptSlimeSlurped);
        stats += "corrupt-slime|" + PlayerPrefs.GetInt("corrupt-slime") + ",";
        stats += "corrupt-slime-last-run|" + PlayerPrefs.GetInt("corrupt-slime-last-run") + ",";

        // Distance Stats
        PlayerPrefs.SetInt("distance",
            PlayerPrefs.GetInt("distance") + (HighestAltitude * altitudeMultiplyer));
        PlayerPrefs.SetInt("distance-last-run", HighestAltitude * altitudeMultiplyer);
        stats += "distance|" + PlayerPrefs.GetInt("distance") + ",";
        stats += "distance-last-run|" + PlayerPrefs.GetInt("distance-last-run") + ",";
        stats += "Best_Altitude|" + PlayerPrefs.GetInt("Best_Altitude") + ",";

        // Coins
        PlayerPrefs.SetInt("coins", PlayerPrefs.GetInt("coins") + TotalCoinsThisRun);
        PlayerPrefs.SetInt("coins-last-run", TotalCoinsThisRun);
        stats += "coins|" + PlayerPrefs.GetInt("coins") + ",";
        stats += "coins-last-run|" + PlayerPrefs.GetInt("coins-last-run") + ",";
        stats += "Best_Coins|" + PlayerPrefs.GetInt("Best_Coins") + ",";

        // CHMB
        PlayerPrefs.SetInt("chmb", PlayerPrefs.GetInt("chmb") + TotalCHMBThisRun);
        PlayerPrefs.SetInt("chmb-last-run", TotalCHMBThisRun);
        stats += "chmb|" + PlayerPrefs.GetInt("chmb") + ",";
        stats += "chmb-last-run|" + PlayerPrefs.GetInt("chmb-last-run") + ",";
        stats += "Best_CHMB|" + PlayerPrefs.GetInt("Best_CHMB") + ",";

        // Dark Squares
        PlayerPrefs.SetInt("dark-squares",
            PlayerPrefs.GetInt("dark-squares") + DarkSquaresSmashed);
        PlayerPrefs.SetInt("dark-squares-last-run", DarkSquaresSmashed);
        stats += "dark-squares|" + PlayerPrefs.GetInt("dark-squares") + ",";
        stats += "dark-squares-last-run|" + PlayerPrefs.GetInt("dark-squares-last-run") + ",";

        // Large Dark Squares
        PlayerPrefs.SetInt("large-dark-squares",
            PlayerPrefs.GetInt("large-dark-squares") + LargeDarkSquaresSmashed);
        PlayerPrefs.SetInt("large-dark-squares-last-run", LargeDarkSquaresSmashed);
        stats += "large-dark-squares|" + PlayerPrefs.GetInt("large-dark-squares") + ",";
        stats += "large-dark-squares-last-run|" + PlayerPrefs.GetInt("large-dark-squares-last-run") + ",";


        // Score, Streak, Bonuses
        PlayerPrefs.SetInt("score-total", PlayerPrefs.GetInt("score-total") + ScoreManager.Instance.Score);
        // "score" keeps the highest run score, while "score-total" adds up every run.
        if (ScoreManager.Instance.Score > PlayerPrefs.GetInt("score")) {
            PlayerPrefs.SetInt("score", ScoreManager.Instance.Score);
        }

        PlayerPrefs.SetInt("score-last-run", ScoreManager.Instance.Score);
        stats += "score-total|" + PlayerPrefs.GetInt("score-total") + ",";
        stats += "score|" + PlayerPrefs.GetInt("score") + ",";
        stats += "score-last-run|" + PlayerPrefs.GetInt("score-last-run") + ",";
        stats += "Best_Score|" + PlayerPrefs.GetInt("Best_Score") + ",";

        PlayerPrefs.SetInt("score-streak-total",
            PlayerPrefs.GetInt("score-streak-total") + ScoreManager.Instance.TotalStreak);
        if (ScoreManager.Instance.HighestStreak > PlayerPrefs.GetInt("score-streak")) {
            PlayerPrefs.SetInt("score-streak", ScoreManager.Instance.HighestStreak);
        }

        PlayerPrefs.SetInt("score-streak-last-run", ScoreManager.Instance.HighestStreak);
        stats += "score-streak-total|" + PlayerPrefs.GetInt("score-streak-total") + ",";
        stats += "score-streak|" + PlayerPrefs.GetInt("score-streak") + ",";
        stats += "score-streak-last-run|" + PlayerPrefs.GetInt("score-streak-last-run") + ",";

        PlayerPrefs.SetInt("total-single-rebounds",
            PlayerPrefs.GetInt("total-single-rebounds") + ScoreManager.Instance.NumSingleRebounds);
        PlayerPrefs.SetInt("total-double-rebounds",
            PlayerPrefs.GetInt("total-double-rebounds") + ScoreManager.Instance.NumDoubleRebounds);
        PlayerPrefs.SetInt("total-triple-rebounds",
            PlayerPrefs.GetInt("total-triple-rebounds") + ScoreManager.Instance.NumTripleRebounds);

        PlayerPrefs.SetInt("single-rebounds-last-run", ScoreManager.Instance.NumSingleRebounds);
        PlayerPrefs.SetInt("double-rebounds-last-run", ScoreManager.Instance.NumDoubleRebounds);
        PlayerPrefs.SetInt("triple-rebounds-last-run", ScoreManager.Instance.NumTripleRebounds);
        stats += "total-single-rebounds|" + PlayerPrefs.GetInt("total-single-rebounds") + ",";
        stats += "total-double-rebounds|" + PlayerPrefs.GetInt("total-double-rebounds") + ",";
        stats += "total-triple-rebounds|" + PlayerPrefs.GetInt("total-triple-rebounds") + ",";
        stats += "single-rebounds-last-run|" + PlayerPrefs.GetInt("single-rebounds-last-run") + ",";
        stats += "double-rebounds-last-run|" + PlayerPrefs.GetInt("double-rebounds-last-run") + ",";
        stats += "triple-rebounds-last-run|" + PlayerPrefs.GetInt("triple-rebounds-last-run") + ",";

        PlayerPrefs.SetInt("total-double-slurps",
            PlayerPrefs.GetInt("total-double-slurps") + ScoreManager.Instance.NumDoubleSlurps);
        PlayerPrefs.SetInt("total-triple-slurps",
            PlayerPrefs.GetInt("total-triple-slurps") + ScoreManager.Instance.NumTripleSlurps);
        PlayerPrefs.SetInt("total-quad-slurps",
            PlayerPrefs.GetInt("total-quad-slurps") + ScoreManager.Instance.NumQuadSlurps);

        PlayerPrefs.SetInt("double-slurps-last-run", ScoreManager.Instance.NumDoubleSlurps);
        PlayerPrefs.SetInt("triple-slurps-last-run", ScoreManager.Instance.NumTripleSlurps);
        PlayerPrefs.SetInt("quad-slurps-last-run", ScoreManager.Instance.NumQuadSlurps);
        stats += "total-double-slurps|" + PlayerPrefs.GetInt("total-double-slurps") + ",";
        stats += "total-triple-slurps|" + PlayerPrefs.GetInt("total-triple-slurps") + ",";
        stats += "total-quad-slurps|" + PlayerPrefs.GetInt("total-quad-slurps") + ",";
        stats += "double-slurps-last-run|" + PlayerPrefs.GetInt("double-slurps-last-run") + ",";
        stats += "triple-slurps-last-run|" + PlayerPrefs.GetInt("triple-slurps-last-run") + ",";
        stats += "quad-slurps-last-run|" + PlayerPrefs.GetInt("quad-slurps-last-run");

        // Sends the coins not yet credited (CoinsCollected - CoinsCredited), the CHMB collected
        // since the last continue, and the stats string.
        UserTools.CloudGameOver(CoinsCollected - CoinsCredited, CHMBCollected, stats);
    }

    /// <summary>
    /// Starts a shrink-then-destroy on the given transform.
    /// </summary>
    public void ShrinkTransform(Transform objTransform, float speed) {
        StartCoroutine(ShrinkTransformCoroutine(objTransform, speed));
    }

    private IEnumerator ShrinkTransformCoroutine(Transform objTransform, float speed) {
        if (objTransform == null) yield break;
        float scale = objTransform.localScale.x;
        // Scale falls by speed per frame from the current X scale; from 1 at speed 0.1 this takes
        // about ten frames, then the object is destroyed.
        for (float t = scale; t >= 0; t -= speed) {
            if (objTransform.gameObject != null) objTransform.localScale = new Vector3(t, t, 1);
            yield return null;
        }

        if (objTransform != null) Destroy(objTransform.gameObject);
    }
}
