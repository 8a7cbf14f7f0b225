// The prefabs the game's code instantiates, as blank templates with the children and components it looks up.
using System.Linq;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    public static class Prefabs
    {
        // Skins: the starters, the skins the code names, some sold for coins and the chests' prize skins.
        static readonly (string id, string rarity)[] skins =
            { ("raiden", "common"), ("atsu", "common"), ("nami", "common"), ("moku", "common"), ("anko", "common"), ("kaze", "rare"), ("denki-mi", "epic"),
              ("unicorn", "legendary"), ("cat", "rare"), ("slime", "rare"), ("pumpkin", "rare"), ("gold-shuttle", "golden"), ("ghost", "chest-prize"), ("skull", "chest-prize") };

        // A skin holds the body's circle and the magnet's field, a larger trigger that the PointEffector2D acts through.
        public static GameObject[] Skins => skins.Select(s =>
        {
            // A trailing " -" marks a child that starts hidden, here the god glow and the crown.
            var skin = Prefab(s.id + ":SpriteRenderer,Rigidbody2D,CircleCollider2D,BoxCollider2D,PointEffector2D,Player #Player", "SlimeTrail:ParticleSystem,ParticleSystemRenderer",
                "Slush:ParticleSystem,ParticleSystemRenderer", "MagnetGlow:Light", "ShieldGlow:Light", "GodGlow:Light -", "Crown:SpriteRenderer -");
            Fields(skin.GetComponent<Player>(), "ItemID", s.id, "Rarity", s.rarity, "maxVelocity", 25f, "boostSpeed", 14f, "steerForce", 10f,
                "SlimeTrail", Get(skin, "SlimeTrail"), "MagnetGlow", Get(skin, "MagnetGlow"), "ShieldGlow", Get(skin, "ShieldGlow"));
            Set(skin, ":Rigidbody2D", "gravityScale", 2f);
            Set(skin, ":CircleCollider2D", "radius", 2f);
            // A 20 by 20 field reaches 10 units from the centre, against the body's radius of 2;
            // usedByEffector routes its contacts to the PointEffector2D.
            Set(skin, ":BoxCollider2D", "size", new Vector2(20f, 20f), "isTrigger", true, "usedByEffector", true);
            // A negative force magnitude pulls bodies toward the effector, which starts disabled.
            Set(skin, ":PointEffector2D", "enabled", false, "forceMagnitude", -300f, "drag", 5f);
            // includeInactive is true so the hidden GodGlow is switched off too, not just the
            // active lights.
            foreach (var l in skin.GetComponentsInChildren<Light>(true)) l.enabled = false;
            return skin;
        }).ToArray();

        // Pickups: a trigger with the picked-up sparkle as a child particle system.
        static GameObject Pickup(string spec) => Trigger(Prefab(spec, "Sprite:SpriteRenderer,Animator", "Sparkles:ParticleSystem,ParticleSystemRenderer,CoinSparkle"));
        /// <summary>
        /// Coin and CHMB have bodies, so Trigger zeroes their gravity to keep them where they
        /// spawn.
        /// </summary>
        public static GameObject Coin => Pickup("Coin:Rigidbody2D,CircleCollider2D,CoinController");
        public static GameObject CHMB => Pickup("CHMB:Rigidbody2D,CircleCollider2D,CHMBController");
        static GameObject Trigger(GameObject p)
        {
            // ":Collider2D" reaches whichever collider the pickup has, circle or box.
            Set(p, ":Collider2D", "isTrigger", true);
            if (p.GetComponent<Rigidbody2D>()) Set(p, ":Rigidbody2D", "gravityScale", 0f);
            // This takes the first MonoBehaviour, which in these specs is the pickup's own
            // controller.
            var c = p.GetComponent<MonoBehaviour>();
            // Only controllers whose prefab has a "Sparkles" child are listed; the booster and the
            // slime particles have none, and a new pickup with sparkles must be added here.
            if (c is CoinController || c is CHMBController || c is ShieldController || c is MagnetController || c is SuperItemController) Fields(c, "Sparkles", Get(p, "Sparkles"));
            return p;
        }
        public static GameObject Magnet => Pickup("Magnet:BoxCollider2D,MagnetController");
        public static GameObject Shield => Pickup("Shield:BoxCollider2D,ShieldController");
        public static GameObject SuperItem => Pickup("SuperItem:BoxCollider2D,SuperItemController");
        public static GameObject Booster => Trigger(Prefab("Booster:SpriteRenderer,BoxCollider2D,BoostController"));
        public static GameObject Particles(string name) => Prefab(name + ":ParticleSystem,ParticleSystemRenderer");

        // A dark square: the container (a kinematic body, spun by its controller and not pulled by the magnet; tagged as the player's
        // collision reads it) holds "whole" (the controller and collider) and its hidden shards.
        static string[] Square(string path) => S(path + ":Rigidbody2D #DarkSquare", Enumerable.Range(0, 5).Select(i => (path == "" ? "" : path + "/") +
            (i == 0 ? "whole:SpriteRenderer,BoxCollider2D,DarkSquareController #DarkSquare" : "Shard~" + i + ":SpriteRenderer,Rigidbody2D,BoxCollider2D,DarkSquareShardController #DarkSquareShard -")).ToArray());
        /// <summary>
        /// Each path names one square container in the prefab; "" means the prefab root is itself
        /// the container.
        /// </summary>
        static GameObject Squares(GameObject p, string type, bool macro, params string[] paths)
        {
            foreach (var path in paths)
            {
                var c = path == "" ? p : Get(p, path);
                // Kinematic with no gravity, the container moves only as its controller moves it.
                Set(c, ":Rigidbody2D", "gravityScale", 0f, "bodyType", RigidbodyType2D.Kinematic);
                Set(c, "whole:BoxCollider2D", "isTrigger", true);
                // Container is the parent, not "whole"; Shards are found including inactive
                // objects because all four start hidden.
                Set(c, "whole:DarkSquareController", "darkType", type, "isPartOfMacro", macro, "Container", c,
                    "Shards", c.GetComponentsInChildren<DarkSquareShardController>(true).Select(s => s.gameObject).ToArray());
            }
            return p;
        }
        /// <summary>
        /// The two singles share one shape and differ only in darkType.
        /// </summary>
        public static GameObject[] DarkSquares => new[] { Squares(Prefab("DarkSquare", Square("")), "square", false, ""), Squares(Prefab("DarkRect", Square("")), "rectangle", false, "") };
        /// <summary>
        /// Each height h is both the name suffix and the _Data quantity, so 20 gives
        /// "DoubleSquare20" with Qty 20; both halves are flagged as part of a macro.
        /// </summary>
        public static GameObject[] DoubleSquares => new[] { 20, 28 }.Select(h => Squares(Data(Prefab("DoubleSquare" + h + ":_Data", S(Square("Left"), Square("Right"))), h), "square", true, "Left", "Right")).ToArray();
        public static GameObject[] ObstacleSections => new[] { 24, 32 }.Select(h => Squares(Data(Prefab("ObstacleSection" + h + ":_Data",
            S(Square("SquareA"), Square("SquareB"), "SquareA =-4,-5", "SquareB =4,5")), h), "square", false, "SquareA", "SquareB")).ToArray();
        public static GameObject[] BoosterSections => new[] { "BoosterSection", "BoosterChoiceSection" }.Select(n =>
        {
            // Three arrows sit 10 units apart, at y = -10, 0 and 10.
            var p = Data(Prefab(n + ":_Data", "Arrow1:SpriteRenderer,BoxCollider2D,BoostController =0,-10", "Arrow2:SpriteRenderer,BoxCollider2D,BoostController =0,0",
                "Arrow3:SpriteRenderer,BoxCollider2D,BoostController =0,10"), 30);
            // includeInactive is true so arrows that are hidden still get their direction and
            // trigger.
            foreach (var b in p.GetComponentsInChildren<BoostController>(true)) { b.Direction = "up"; b.GetComponent<BoxCollider2D>().isTrigger = true; }
            // End marks only the last arrow in hierarchy order, Arrow3.
            p.GetComponentsInChildren<BoostController>(true).Last().End = true;
            return p;
        }).ToArray();
        /// <summary>
        /// The gate's rectangles carry the DarkSquare tag, so the player's collision treats them as
        /// dark squares, yet they have no controller and skip Squares.
        /// </summary>
        public static GameObject[] DarkGates => new[] { 10, 14 }.Select(h => Data(Prefab("DarkGate" + h + ":_Data",
            "Inner/DarkRectangle:SpriteRenderer,BoxCollider2D #DarkSquare =-5,0 *4", "Inner/DarkRectangle~2:SpriteRenderer,BoxCollider2D #DarkSquare =5,0 *4"), h)).ToArray();
        /// <summary>
        /// Every caller's spec must add _Data to the root; without it GetComponent yields null and
        /// setting Qty throws.
        /// </summary>
        static GameObject Data(GameObject p, int qty) { p.GetComponent<_Data>().Qty = qty; return p; }

        // Slime (SlimeManager): blob particles, the double corrupt tower, bursts, the wall sparkles.
        public static GameObject Slime(string name) => Trigger(Prefab(name + ":SpriteRenderer,Rigidbody2D,CircleCollider2D,SlimeParticleController", "Glow:Light"));
        /// <summary>
        /// Six anchors, three each side at x = ±3 and y = -4, 0 and 4.
        /// </summary>
        public static GameObject DoubleCorruptSlime => Prefab("DoubleCorruptSlime", "Left =-3,-4", "Left2 =-3,0", "Left3 =-3,4", "Right =3,-4", "Right2 =3,0", "Right3 =3,4");

        // UI popups (UIManager, RankManager, SkinManager): a Canvas root, closed by "CloseButton" / "Overlay" where they have them.
        static GameObject Popup(string name, params object[] specs) => Prefab(name + ":Canvas", S(specs));
        /// <summary>
        /// One shared list of close controls, spliced into every popup that can be dismissed.
        /// </summary>
        static readonly string[] closable = S(Button("CloseButton"), "Overlay:Image,Button");
        /// <summary>
        /// Scene2 starts hidden; button paths are given from the popup root, such as
        /// "Scene1/NextButton".
        /// </summary>
        static string[] Girl(params string[] buttons) => S(closable, "Scene1/SlimeGirl:Image", "Scene1/SpeechBubble:Image", "Scene2 -", "Scene2/SlimeGirl:Image", "Scene2/SpeechBubble:Image", Buttons(buttons));
        static string[] Message => S(closable, "Heading:Text", "Paragraph:Text", Button("OkButton", "ButtonText:Text"));
        static string[] Months => new[] { "1Month", "3Months", "6Months", "12Months" }.SelectMany(m => Button(m + "PaymentButton", "Icon:Image")).ToArray();

        /// <summary>
        /// These field lists alternate name and value, so every entry needs its partner. Being
        /// properties, each read builds fresh prefabs.
        /// </summary>
        public static object[] UIManagerFields => new object[] {
            "Buttons", Sprites(8), "MainNavPrefab", Prefab("MainNav:RectTransform", S("Heading:Text", new[] { "HomeButton", "QuestsButton", "ShopSkinsButton", "ShopCoinsButton", "ShopChestsButton", "ShopItemsButton" }.SelectMany(b => Button(b, "Highlight:Image -")).ToArray())),
            "x2BoostPrefab", Set(Prefab("x2Boost:Text"), ":Text", "text", "x2").gameObject,
            "CHMBPopupPrefab", Popup("CHMBPopup", closable, Button("NextButton")),
            "CHMBBalancePopupPrefab", Popup("CHMBBalancePopup", closable, Button("WithdrawButton"), "BalanceGold:Text", "BalanceWhite:Text", "NoteWhite:Text", "ResetTimer:Text", "DaysValue:Text", "HoursValue:Text", "MinutesValue:Text"),
            "VPRequiredPopupPrefab", Popup("VPRequiredPopup", closable, Button("NextButton")),
            "PassportConnectPopupPrefab", Popup("PassportConnectPopup", closable, Button("SettingsBtn")),
            "VPOptionsPopupPrefab", Popup("VPOptionsPopup", closable, Buttons("LearnMore", "NoblePaymentButton", "HeroPaymentButton", "KingPaymentButton", "GodPaymentButton")),
            "TripleCoinsPopupPrefab", Popup("TripleCoinsPopup", closable, Button("Button")),
            "DoubleCoinsPopupPrefab", Popup("DoubleCoinsPopup", closable, Button("Button")),
            "PaymentMethodPopupPrefab", Popup("PaymentMethodPopup", closable, Button("CardButton", "Loading:Image -"), Button("CryptoButton")),
            "VPCryptoOptionsPopupPrefab", Popup("VPCryptoOptionsPopup", closable, Months),
            "CryptoOptionsPopupPrefab", Popup("CryptoOptionsPopup", closable, Buttons("CHMBPaymentButton", "USDCPaymentButton")),
            "EditProfilePopupPrefab", Popup("EditProfilePopup", closable, Buttons("EditUsername", "LinkNFT")),
            "LinkNFTPopupPrefab", Popup("LinkNFTPopup", closable, Buttons("RefreshButton", "LinkButton", "UnlinkButton"), "Content/NFTItem:Image,Button -", "Content/NFTItem/NFTImage:Image", "Content/NFTItem/Selected -"),
            "LoadingScreenPrefab", Popup("LoadingScreen", LoadingScreen),
            "OfflinePopupPrefab", Popup("OfflinePopup", Buttons("OfflineOkButton", "RetryButton")),
            "WelcomePopupPrefab", Popup("WelcomePopup", Button("NextButton")),
            "LoginPopupPrefab", Popup("LoginPopup", Button("LoginButton", "loading:Image -"), Button("SkipButton", "loading:Image -")),
            "RemoveAdsPopupPrefab", Popup("RemoveAdsPopup", closable, Button("RemoveAdsPurchaseButton")),
            "StarterPopupPrefab", Popup("StarterPopup", Buttons("RaidenSelectButton", "AtsuSelectButton", "NamiSelectButton", "MokuSelectButton")),
            "FreeChestPopupPrefab", Popup("FreeChestPopup", Girl("Scene1/NextButton", "Scene2/FreeChestOpenButton")),
            "FreeCoinsPopupPrefab", Popup("FreeCoinsPopup", Girl("Scene1/NextButton", "Scene2/FreeCoinsClaimButton")),
            "GlobalMessagePopupPrefab", Popup("GlobalMessagePopup", Message),
            "UserMessagePopupPrefab", Popup("UserMessagePopup", Message),
            "GetCoinsPopupPrefab", Popup("GetCoinsPopup", Girl("Scene1/NextButton", "Scene2/WatchAdButton")),
            "QuestsTutPopupPrefab", Popup("QuestsTutPopup", Girl("Scene1/NextButton", "Scene2/QuestsTutOkButton")),
            "QuestRewardPopupPrefab", Popup("QuestRewardPopup", "Image:Image"),
            "PreChestOpenPopupPrefab", Popup("PreChestOpenPopup", "Image:Image"),
            "CodesPopupPrefab", Popup("CodesPopup", closable, "InputField:Image,InputField", Button("SubmitCode", "SubmitText:Text", "SubmitLoading:Image -")),
            "CodeSuccessPopupPrefab", Popup("CodeSuccessPopup", closable, "ItemText:Text"),
            "GalacticPassPopupPrefab", Popup("GalacticPassPopup", closable, Button("JoinNowButton"), "MainContent", "ActiveContent -"),
            "SettingsPopupPrefab", Popup("SettingsPopup", closable, "SoundsToggle:Toggle", "MusicToggle:Toggle", "VibrationToggle:Toggle", "RightHandedToggle:Toggle",
                Buttons("TutButton", "RateUsButton", "ResetScoresButton", "RemoveAdsButtonSettings", "CodesButton"), Button("RateUsButton2"), "RateUsButton2 -", "UserID:Text", "Wallet:Text", "RestartApp -"),
            "ResetScoresPopupPrefab", Popup("ResetScoresPopup", closable),
            "RateUsPopupPrefab", Popup("RateUsPopup", closable),
            "InstagramPopupPrefab", Popup("InstagramPopup", Girl("YesButton"), "Scene2/Loading:Image", "Scene2/CompletedTick:Image -"),
            "InvitePopupPrefab", Popup("InvitePopup", Girl("YesButton"), "Scene2/Loading:Image", "Scene2/CompletedTick:Image -"),
            "SkinPagePrefab", Prefab("SkinPage:Image,Button,_Data", "SkinContainer", "ItemImage:Image"),
        };

        /// <summary>
        /// Shared by the loading-screen popup and Home's own loading screen, which prefixes each
        /// path with "LoadingScreen/", so both keep the same child names.
        /// </summary>
        public static readonly string[] LoadingScreen = { "MainInner/TipText:Text", "MainInner/Dots:Text", "MainInner/Filler:Image", "MainInner/LoadingScreenChest", "Background/Inner:Image" };

        /// <summary>
        /// Badges holds 16 sprites, one per rank badge slot.
        /// </summary>
        public static object[] RankManagerFields => new object[] {
            "XPNotificationPrefab", Prefab("XPNotification:Canvas", "Badge:Image,Button", "LevelText:Text", "XPGainedText:Text", "ProgressBar:Image", "ProgressText:Text"),
            "RankUpPopupPrefab", Popup("RankUpPopup", closable, "Badge:Image,Button", "Level:Text", "TierText:Text"),
            "Badges", Sprites(16),
            "LeaderboardEntryPrefab", Prefab("LeaderboardEntry:RectTransform", S("MainInner/CurrentUserHighlight:Image -", "MainInner/MiniBadgeCont:Image", "MainInner/LevelText:Text",
                "MainInner/UsernameText:Text", "MainInner/UsernameCode:Text", "MainInner/PositionText:Text", "MainInner/NFTID:Text", "MainInner/CoinsLeaderboard/CoinCountLeaderboard:Text",
                "MainInner/CHMBLeaderboard/CHMBCountLeaderboard:Text", "MainInner/NFTBorder -", "MainInner/Ticks:Image,Button", Scenes.Ticks("MainInner/Ticks"),
                "MainInner/UserIconCont/SkinDP:Image,Button", Scenes.ProfilePic("MainInner/UserIconCont/SkinDP/ProfileDisplayPic"), "ScoreCont/ScoreText:Text", "DotsCont -")),
            "ShinyAnimator", new RuntimeAnimatorController(),
        };

        public static object[] QuestsManagerFields => new object[] {
            "QuestPagePrefab", Prefab("QuestPage:RectTransform", "InnerContainer/Inner:Image,Button", "InnerContainer/Inner/QuestText:Text", "InnerContainer/Inner/ProgressBar:Image",
                "InnerContainer/Inner/ProgressText:Text", "InnerContainer/Inner/RewardContainer/RewardImage:Image", "InnerContainer/Inner/RewardContainer/RewardAmount:Text",
                "InnerContainer/Inner/RewardContainer/Icon:Image -", "InnerContainer/Inner/RewardContainer/AQCRewardImage:Image -", "InnerContainer/Inner/ClaimedTick:Image -",
                "InnerContainer/InnerCompleted:Image,Button -", "InnerContainer/InnerCompleted/RewardContainer/RewardAmount:Text", "InnerContainer/InnerCompleted/RewardContainer/RewardImage:Image",
                "InnerContainer/InnerCompleted/RewardContainer/Icon:Image", "InnerContainer/InnerCompleted/RewardContainerNonCoin/Icon:Image"),
            "RewardIcons", Sprites(12),
        };

        /// <summary>
        /// Reading Skins here builds a new set of skin prefabs each time these fields are read.
        /// </summary>
        public static object[] SkinManagerFields => new object[] {
            "Skins", Skins, "GodSparklesPrefab", Particles("GodSparkles"), "ShinySparklesPrefab", Particles("ShinySparkles"), "ShinyAnimator", new RuntimeAnimatorController(),
            "ShinyMaterial", new Material(Shader.Find("Custom/Shiny")) { name = "Shiny" }, "DefaultSkinMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" },
            "ShinyPopupObj", Popup("ShinyPopup", closable, Button("CloseBtn"), "Effects -", "WheelHeading:Text", "MainLoading -", "WheelCont/Arrow:Image", Button("WheelCont/SpinButton", "Loading:Image -"),
                "RetryCost:Text", "ButtonCont -", Button("ButtonCont/RetryButton", "Loading:Image -"), Button("ButtonCont/CharmButton"), Button("ButtonCont/GiveUpButton")),
        };
    }
}
