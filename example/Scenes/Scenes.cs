// The game's scenes, built in code as the missing scene files would hold them: named objects with the components,
// tags and Inspector fields that the game's code looks up (see SceneKit.cs for the spec syntax).
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>Registers every scene the game loads, Home (the boot scene) first.</summary>
        public static void RegisterAll()
        {
            // Scenes are registered under the names they are loaded by.
            // AudioManager.JellyFlowingSounds compares the scene name with "Main" and "Home", so
            // renaming either one here changes which jelly ambience plays in it.
            SceneManager.RegisterScene("Home", Home);
            SceneManager.RegisterScene("Main", Run);
            RegisterMeta();
            // RegisterShop adds six scenes: Shop and MySkins, which share one builder with a flag,
            // then ShopCoins, ShopChests, ShopItems and OpenChest.
            RegisterShop();
        }

        // The AudioManager's sounds: every name the code plays (jelly… and girlHi… are picked at random by the AudioManager).
        static readonly string[] soundNames = ("JumbiVoice angels angels2 angels3 boost bubbling cheering chestOpen1 chestTick chumbiVoice click coin corrupt curseSplat " +
            "cursedSplat doubleSlurp fail fillingUp fireworks1 forest gameFail gameOver grip heal magnet magnetActive miniChumbiVoice miniNorlerexVoice music-gameplay " +
            "music-menu norlerexVoice ouch pause quadSlurp rebound1 rebound2 rebound3 select selectItem shield shieldActive shinyOff shinyOn slomo slomoOut slopping " +
            "slurp slurpSplat splat squish star1 star2 star3 stoneBreak stoneHit stoneMove superItem superItemActive swipe trippleSlurp wall wallReached warning wheel xp" +
            " jelly1 jelly2 jelly3 girlHi1 girlHi2").Split(' ');
        /// <summary>
        /// This is a property, so each read builds new Sound objects, each with a new silent clip
        /// of 44100 samples at 44100 Hz on one channel, which is one second. A sound loops when its
        /// name starts with "music", ends with "Active" or is one of the seven ambience names; for
        /// example, "magnetActive" loops and "magnet" does not. AudioManager.StopOngoingSounds
        /// stops only looping sounds that are not music, so these flags decide what it cuts off.
        /// </summary>
        static Sound[] Sounds => soundNames.Select(n => new Sound { name = n, clip = AudioClip.Create(n, 44100, 1, 44100, false),
            loop = n.StartsWith("music") || n.EndsWith("Active") || "forest slopping bubbling slomo stoneMove angels3 wheel".Split(' ').Contains(n) }).ToArray();

        /// <summary>
        /// These specs are shared. The same Canvas spec is a root in Home and is added under the
        /// main camera in Run, and both scenes place each camera at 0,0,-10.
        /// </summary>
        const string Canvas = "Canvas:Canvas,CanvasScaler,GraphicRaycaster #MainUI";
        const string MainCamera = "MainCamera:Camera #MainCamera =0,0,-10";
        const string SlimeCamera = "SlimeCamera:Camera,SlimeCameraEffect #SlimeCamera =0,0,-10";

        // The cameras: orthographic, 16 units half height (9 half width on a 9:16 screen).
        static GameObject Cameras(GameObject rig)
        {
            // Passing true also reaches cameras on inactive objects. With orthographicSize 16 the
            // view is 32 units tall.
            foreach (var cam in rig.GetComponentsInChildren<Camera>(true)) Fields(cam, "orthographic", true, "orthographicSize", 16f);
            // Each SlimeCameraEffect in the rig gets its own new material on the
            // "Custom/SlimeCutOut" shader, which is looked up by name at run time.
            foreach (var fx in rig.GetComponentsInChildren<SlimeCameraEffect>(true)) fx.cutOutMaterial = new Material(Shader.Find("Custom/SlimeCutOut"));
            // The rig is returned unchanged, so the call can wrap Root(...) and pass its result
            // on.
            return rig;
        }

        /// <summary>
        /// Home, Run and every shop scene (through ShopScene) each build their own SlimeManager
        /// root. The arguments after the component are name/value pairs for its fields. The
        /// returned component is what Run later gives its FuelTank.
        /// </summary>
        static Component SlimeManager() => Set(Root("SlimeManager:SlimeManager"), ":SlimeManager",
            "SilverFuelTankSprite", Sprite("silver-tank"), "GoldFuelTankSprite", Sprite("gold-tank"), "SlimeBurstPrefab", Prefabs.Particles("SlimeBurst"),
            "SlimeBurstLargePrefab", Prefabs.Particles("SlimeBurstLarge"), "SlimeWallSparkles", Prefabs.Particles("SlimeWallSparkles"), "trailSlimePrefab", Prefabs.Slime("TrailSlime"),
            "fuelSlimePrefab", Prefabs.Slime("FuelSlime"), "corruptSlimePrefab", Prefabs.Slime("CorruptSlime"), "doubleCorruptSlimePrefab", Prefabs.DoubleCorruptSlime);

        // Home, the boot scene: the version check, the kept managers, the home screen and its buttons, the Passport popup
        // and user panel, the speedrun timer.
        static void Home()
        {
            // First the version check (it wipes the prefs of an older version in its Awake) and the Passport bootstrap,
            // whose Start inits the Passport that the popup and the user panel read in theirs.
            Root("VersionChecker:VersionChecker");
            Root("PassportBootstrap:PassportBootstrap");
            // This is the home canvas, and the objects that later lines fetch with Get(ui, …) are
            // declared here. The parts from Prefabs.LoadingScreen get the prefix "LoadingScreen/",
            // so they are built under the LoadingScreen canvas that UIManager receives below.
            var ui = Root(Canvas, S("LogoBG:Image", "NormalLogo:Image", "LogoText:Image", "GoldLogo:Image -", "AllQuestsSparkles:ParticleSystem,ParticleSystemRenderer -",
                "RedTag:Image", Button("Inner/StartButton", "Loading:Image -"), Button("Inner/MenuBottomIcons/ShopButton", "Loading:Image -"), "Inner/MenuBottomIcons/ShopButton:Canvas",
                Button("Inner/MenuBottomIcons/QuestsButton", "Loading:Image -"), "Inner/MenuBottomIcons/QuestsButton:Canvas", Button("Inner/MenuBottomIcons/LeaderboardButton", "Loading:Image -"),
                Button("Inner/MenuBottomIcons/ChestsButton", "Loading:Image -"), Button("Inner/MenuBottomIcons/ChestsButton/ChestCount"), "Inner/MenuBottomIcons/ChestsButton/ChestCount -",
                Button("Inner/MenuBottomIcons/QuestsCount"), "Inner/MenuBottomIcons/QuestsCount -",
                Buttons("TopButtons/SettingsButton", "TopButtons/GalacticPassButton", "TopButtons/RemoveAdsButton", "TopButtons/Sound", "TopButtons/Mute", "CoinsCont/BuyCHMBButton"),
                Button("CoinsCont/Coins/CoinCountButton", "CoinCount:Text"), Button("CoinsCont/CHMB/CHMBCountButton", "CHMBCount:Text"),
                "RankOuter/RankCont:Image,Button", "RankOuter/RankCont/HomeRankLevelText:Text", "RankOuter/MiniBadgeCont:Image", "RankOuter/LevelText:Text",
                "RankOuter/ProfileDisplayPic:Image,Button", "RankOuter/ProfileDisplayPic/ProfileChumbi:SpriteRenderer", "RankOuter/ProfileDisplayPic/Crown:SpriteRenderer -",
                "RankOuter/ProfileDisplayPic/ShinySparkles(Clone):ParticleSystem,ParticleSystemRenderer -", "RankOuter/PicAndName", "RankOuter/NFTBorder:Image -",
                "ShopTutOverlay:Image -", "ShopTutHand:Image -", "QuestsTutOverlay:Image -", "QuestsTutHand:Image -", "GoldConfetti_V2:ParticleSystem,ParticleSystemRenderer -",
                "luckyStars:ParticleSystem,ParticleSystemRenderer -", "chmbParticles:ParticleSystem,ParticleSystemRenderer -", "LoadingScreen:Canvas",
                Prefabs.LoadingScreen.Select(s => "LoadingScreen/" + s).ToArray(), Button("TopButtons/PassportButton"),
                "PassportUser:PassportUserManager", Buttons("PassportUser/UserLoginButton", "PassportUser/UserLogoutButton"), "PassportUser/UserInfo/Address:Text", "PassportUser/UserInfo/Email:Text",
                "PassportLogin:PassportLoginPopup", "PassportLogin/Panel:Image", "PassportLogin/Panel/Status:Text", "PassportLogin/Panel/UserStatus:Text", "PassportLogin/Panel/Spinner:Image -",
                Buttons("PassportLogin/Panel/LoginButtons/PKCELoginButton", "PassportLogin/Panel/LoginButtons/DeviceCodeLoginButton", "PassportLogin/Panel/LoggedIn/PassportLogoutButton",
                    "PassportLogin/Panel/PassportCloseButton")));
            // This root is named CamerasContainer and holds both cameras; it is the rig handed to
            // GameStartController.
            var cameras = Cameras(Root("CamerasContainer", MainCamera, SlimeCamera));

            // The kept managers come after the canvas and the cameras. Each is a root of its own,
            // and its fields are filled from the matching Prefabs list.
            Root("OnAppStart:OnAppStart");
            Set(Root("AudioManager:AudioManager"), ":AudioManager", "sounds", Sounds);
            // One more name/value pair is appended to UIManager's field list from Prefabs: its
            // HomeLoadingScreen is the LoadingScreen object of the canvas above.
            Set(Root("UIManager:UIManager"), ":UIManager", Prefabs.UIManagerFields.Concat(new object[] { "HomeLoadingScreen", Get(ui, "LoadingScreen") }).ToArray());
            Set(Root("SkinManager:SkinManager"), ":SkinManager", Prefabs.SkinManagerFields);
            Set(Root("RankManager:RankManager"), ":RankManager", Prefabs.RankManagerFields);
            Set(Root("QuestsManager:QuestsManager"), ":QuestsManager", Prefabs.QuestsManagerFields);
            // Home does not use its component, so the result is dropped.
            SlimeManager();
            // GameStartController gets the canvas, the camera rig, a new sprite material named
            // "Sprites-Default" and the Coin and CHMB prefabs. The returned component is the click
            // target of the home buttons.
            var start = Set(Root("GameStartController:GameStartController"), ":GameStartController", "UI", ui, "CamerasContainer", cameras,
                "SpriteMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }, "Coin", Prefabs.Coin, "CHMB", Prefabs.CHMB);
            // After ui and the target come pairs of button name and method. StartButton calls
            // StartGame, and the shop, quests, leaderboard and chests buttons each call the method
            // with their own name.
            Click(ui, start, "StartButton", "StartGame", "ShopButton", "ShopButton", "QuestsButton", "QuestsButton", "LeaderboardButton", "LeaderboardButton", "ChestsButton", "ChestsButton");

            // The user panel's manager gets its two buttons, its info panel and the address and
            // email texts declared under PassportUser.
            var user = Set(ui, "PassportUser:PassportUserManager", "loginButton", Get(ui, "UserLoginButton"), "logoutButton", Get(ui, "UserLogoutButton"),
                "userInfoPanel", Get(ui, "UserInfo"), "userAddressText", Get(ui, "Address"), "userEmailText", Get(ui, "Email"));
            Click(ui, user, "UserLoginButton", "Login");
            // The logout button is bound directly on its onClick, as a persistent listener on the
            // same manager.
            Get(ui, "UserLogoutButton").GetComponent<Button>().onClick.AddPersistentListener(user, "Logout", true);
            var login = Get(ui, "PassportLogin");
            // The popup gets its panel, its four buttons, both status texts, the spinner and the
            // LoginButtons and LoggedIn groups, all looked up under PassportLogin.
            var popup = Set(login, ":PassportLoginPopup", "popupPanel", Get(login, "Panel"), "pkceLoginButton", Get(login, "PKCELoginButton"),
                "deviceCodeLoginButton", Get(login, "DeviceCodeLoginButton"), "closeButton", Get(login, "PassportCloseButton"), "logoutButton", Get(login, "PassportLogoutButton"),
                "statusText", Get(login, "Status"), "userStatusText", Get(login, "UserStatus"), "loadingSpinner", Get(login, "Spinner"),
                "loginButtonsGroup", Get(login, "LoginButtons"), "loggedInGroup", Get(login, "LoggedIn"));
            // The top bar's PassportButton opens and closes the popup through TogglePopup.
            Click(ui, popup, "PassportButton", "TogglePopup");

            // The speedrun timer, kept across scenes with its own canvas (its texts would die with a scene's canvas); started by its hotkey.
            var timer = Root("SpeedRunTimer:SpeedRunTimer", "SpeedrunCanvas:Canvas,CanvasScaler,GraphicRaycaster", "SpeedrunCanvas/SpeedrunTimerText:Text", "SpeedrunCanvas/SpeedrunSplitsText:Text");
            // With autoStart false the timer does not run on its own. Its two texts are found
            // under its own canvas.
            Set(timer, ":SpeedRunTimer", "timerText", Get(timer, "SpeedrunTimerText"), "splitsText", Get(timer, "SpeedrunSplitsText"), "autoStart", false);
        }

        // Main, the run: the camera rig (cameras, fuel tank, the game's canvas with its HUD, whose coin and CHMB counts sit in the
        // holders of the x2/x3 badges, game over screen, tutorial and the custom cursor), the game's controllers and the pickups
        // and obstacles they spawn.
        static void Run()
        {
            // Creation order is the order of Start: the slime manager's camera effect before the game controller, which makes
            // the player before the camera rig follows it.
            var slime = SlimeManager();
            // The GameController is only created here. Its fields are set further down, once the
            // rig and the UI they point to exist.
            var game = Root("GameController:GameController");
            // The rig root is named CameraContainer and carries the CameraController and a
            // BoxCollider. The fuel tank and its tagged parts are children of the rig, so they
            // move with the cameras.
            var rig = Cameras(Root("CameraContainer:CameraController,BoxCollider", MainCamera, SlimeCamera, "FuelTank:BoxCollider2D #FuelTank",
                "FuelTank/FuelTankSprite:SpriteRenderer", "FuelTank/FuelTankSlime:SpriteRenderer #FuelTankSlime", "FuelTank/FuelTankWarning:SpriteRenderer #FuelTankWarning",
                "FuelTank/FuelTankTexture:MeshRenderer #FuelTankTexture", "ScoreEffects/ScoreMultSparkles:ParticleSystem,ParticleSystemRenderer -"));
            // The tank's 2D collider becomes a trigger 2 units wide and 6 tall.
            Set(rig, "FuelTank:BoxCollider2D", "isTrigger", true, "size", new Vector2(2f, 6f));
            // Each tutorial page of step 3 is paired with the button that leaves it.
            var basics = new[] { ("BasicsWelcome", "WelcomeButton"), ("Basics1", "Basics1Next"), ("Basics2", "Basics2Next"), ("Basics3", "Basics3Next"), ("BasicsPlay", "BasicsPlayButton") };
            // The canvas is added under the rig's MainCamera, so the HUD moves with the rig. Each
            // basics pair expands to four specs: ("Basics1", "Basics1Next") gives the page
            // "Tutorial/TutorialStep3/Basics1 -", its button Basics1/Basics1Next, and its
            // SlimeGirl and SpeechBubble images, for 20 specs across the five pages. Each of the
            // 13 game over texts gets the "GameOverScreen/InnerContainer/" prefix and ":Text".
            var ui = Build(Add(rig, "MainCamera/" + Canvas), S("GameUI/ScoreText:Text,Shake", "GameUI/ScoreMult:Text,Shake", "GameUI/HighscoreText:Text", "GameUI/Coins/CoinText:Text",
                "GameUI/CHMB/CHMBText:Text", "GameUI/WallRadar/RadarText:Text", "GameUI/WallCount/Text:Text", "GameUI/SlimeWallText:Text", "GameUI/SlimeWallText/Suffix:Text", "GameUI/ItemTimer:Text",
                "GameUI/SingleItems -", "GameUI/SingleItems/Magnet/MagnetBG:Image", "GameUI/SingleItems/Shield/ShieldBG:Image", "GameUI/BothItems -", "GameUI/BothItems/MagnetBG:Image",
                "GameUI/BothItems/ShieldBG:Image", "GameUI/SuperItemIcon -", "GameUI/SuperItemIcon/SuperItemBG:Image", "GameUI/VignetteImage:Image -", Button("GameUI/GameplayButtons/PauseButton"),
                Button("GameUI/GameplayButtons/ItemButtons/MagnetButton", "CoolDownTimer:Image"), Button("GameUI/GameplayButtons/ItemButtons/ShieldButton", "CoolDownTimer:Image"),
                "GameUI/PausePopup -", Buttons("GameUI/PausePopup/PauseOverlay", "GameUI/PausePopup/Resume"),
                "GameOverScreen -", new[] { "GameOverScore", "GameOverBestScore", "GameOverWall", "GameOverBestWall", "WallHeading", "GameOverStreak", "GameOverBestStreak", "StreakHeading",
                    "GameOverCoins", "GameOverBestCoins", "CoinsHeading", "GameOverAltitude", "CoinTotalCount" }.Select(t => "GameOverScreen/InnerContainer/" + t + ":Text").ToArray(),
                Button("GameOverScreen/InnerContainer/CoinCountButton", "CoinCount:Text"), Button("GameOverScreen/InnerContainer/CHMBCountButton", "CHMBCount:Text"),
                Button("GameOverScreen/InnerContainer/GalacticPassButton"), Button("GameOverScreen/InnerContainer/PlayAgain", "Loading:Image -"), Button("GameOverScreen/InnerContainer/ContinueButton"), "GameOverScreen/InnerContainer/Quests:Image",
                "GameOverScreen/InnerContainer/QuestsOfflineText:Text -", "GameOverScreen/InnerContainer/HighscoreBadge:Image -",
                "ContinuePopup -", Button("ContinuePopup/PayCoins", "CoinIcon:Image", "CoinText:Text"), "ContinuePopup/TimerBar:Image",
                "Tutorial/TutorialStep1 -", "Tutorial/TutorialStep1/TutHandCont:Image", "Tutorial/TutorialStep2 -", "Tutorial/TutorialStep3 -", Button("Tutorial/SkipTutorial"),
                basics.SelectMany(b => S("Tutorial/TutorialStep3/" + b.Item1 + " -", Button("Tutorial/TutorialStep3/" + b.Item1 + "/" + b.Item2), "Tutorial/TutorialStep3/" + b.Item1 + "/SlimeGirl:Image",
                    "Tutorial/TutorialStep3/" + b.Item1 + "/SpeechBubble:Image")).ToArray(),
                "GoldConfetti_V2:ParticleSystem,ParticleSystemRenderer -", "luckyStars:ParticleSystem,ParticleSystemRenderer -", "chmbParticles:ParticleSystem,ParticleSystemRenderer -",
                "CustomCursor:CustomCursorController", "CustomCursor/Hand:Image", "CustomCursor/Arrow:Image"));

            // The slime manager's FuelTank field is set to the tank on the rig, which exists only
            // once the rig has been built.
            Fields(slime, "FuelTank", Get(rig, "FuelTank"));
            Set(ui, "CustomCursor:CustomCursorController", "handCursor", Get(ui, "CustomCursor/Hand"), "arrowIndicator", Get(ui, "CustomCursor/Arrow"));
            // The curves take time/value pairs. The bounce goes from 0 at time 0 to 1.15 at 0.4,
            // then 0.95 at 0.7 and 1 at 1, so it overshoots and then settles. The swell peaks at
            // 1.1 at time 0.7. The unswell has just the two keys (0,0) and (1,1).
            Set(game, ":GameController", "Coin", Prefabs.Coin, "CHMB", Prefabs.CHMB, "MagnetPrefab", Prefabs.Magnet,
                "ShieldPrefab", Prefabs.Shield, "SuperItemPrefab", Prefabs.SuperItem, "BoosterPrefab", Prefabs.Booster, "ItemEffects", Sprites(8),
                "MagnetParticles", Prefabs.Particles("MagnetParticles"), "SuperItemParticles", Prefabs.Particles("SuperItemParticles"), "darkSquares", Prefabs.DarkSquares,
                "DoubleSquares", Prefabs.DoubleSquares, "BoosterSections", Prefabs.BoosterSections, "ObstacleSections", Prefabs.ObstacleSections, "DarkGates", Prefabs.DarkGates,
                "PlayerBounceCurve", Curve(0, 0, 0.4f, 1.15f, 0.7f, 0.95f, 1, 1), "PlayerSwellCurve", Curve(0, 0, 0.7f, 1.1f, 1, 1), "PlayerUnSwellCurve", Curve(0, 0, 1, 1),
                "CameraContainer", rig, "GameOverScreen", Get(ui, "GameOverScreen"), "ContinuePopup", Get(ui, "ContinuePopup"), "GameUI", Get(ui, "GameUI"),
                "MagnetButton", Get(ui, "MagnetButton"), "ShieldButton", Get(ui, "ShieldButton"));
            // On the GameController, PlayAgain calls PlayAgainButton, PayCoins calls
            // ContinueForCoins and ContinueButton calls ShowContinuePopup.
            Click(ui, game.GetComponent<GameController>(), "PlayAgain", "PlayAgainButton", "PayCoins", "ContinueForCoins", "ContinueButton", "ShowContinuePopup");
            // ScoreManager is built last. It gets the canvas, the rig's ScoreEffects, the high
            // score badge and two fonts that are created empty and told apart only by their names
            // "Fun" and "Serious".
            Set(Root("ScoreManager:ScoreManager"), ":ScoreManager", "UICanvas", ui, "ScoreEffects", Get(rig, "ScoreEffects"), "HighscoreBadge", Get(ui, "HighscoreBadge"),
                "FunFont", new Font { name = "Fun" }, "SeriousFont", new Font { name = "Serious" });
        }

        /// <summary>
        /// tv is a flat list of time, value, time, value. tv.Length / 2 keys are made, so an odd
        /// trailing value is dropped. For example, Curve(0, 0, 0.7f, 1.1f, 1, 1) gives the keys
        /// (0,0), (0.7,1.1) and (1,1).
        /// </summary>
        static AnimationCurve Curve(params float[] tv) => new AnimationCurve(Enumerable.Range(0, tv.Length / 2).Select(i => new Keyframe(tv[2 * i], tv[2 * i + 1])).ToArray());

        // A profile picture (RankManager.ProfilePic) and the ticks of the pass tiers.
        public static string[] ProfilePic(string path) => S(path + ":Image,Button", path + "/ProfileChumbi:SpriteRenderer", path + "/Crown:SpriteRenderer -",
            path + "/SkinImage:Image", path + "/DiceImage:Image -", Button(path + "/SkinImageButton"));
        /// <summary>
        /// There is one spec per tier tick, in the order green, blue, gold, red. For example,
        /// Ticks("Tier") gives "Tier/GreenTick:Image -" first and "Tier/RedTick:Image -" last.
        /// </summary>
        public static string[] Ticks(string path) => new[] { "GreenTick", "BlueTick", "GoldTick", "RedTick" }.Select(t => path + "/" + t + ":Image -").ToArray();
    }
}
