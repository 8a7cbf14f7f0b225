// The host's stand-in for the missing Quests, Leaderboard and Profile scenes: what the kept managers (QuestsManager,
// RankManager, UIManager) look up there, with the wiring the scene holds (see SceneKit.cs for the spec syntax).
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void RegisterMeta()
        {
            SceneManager.RegisterScene("Quests", Quests);
            SceneManager.RegisterScene("Leaderboard", Leaderboard);
            SceneManager.RegisterScene("Profile", Profile);
        }

        // What every meta screen holds: the camera, the parent of the navigation bar, the top bar UIManager wires (settings,
        // pass, remove ads, buy CHMB, coin and CHMB counts with the "Coins"/"CHMB" holders of the x2 badges) and the reward effects.
        static GameObject Meta(params object[] specs)
        {
            Cameras(Root("CamerasContainer", MainCamera, SlimeCamera));
            return Root(Canvas, S("Inner", Buttons("TopButtons/SettingsButton", "TopButtons/GalacticPassButton", "TopButtons/RemoveAdsButton", "CoinsCont/BuyCHMBButton"),
                Button("CoinsCont/Coins/CoinCountButton", "CoinCount:Text"), Button("CoinsCont/CHMB/CHMBCountButton", "CHMBCount:Text"), S(specs),
                new[] { "GoldConfetti_V2", "luckyStars", "chmbParticles" }.Select(p => p + ":ParticleSystem,ParticleSystemRenderer -").ToArray()));
        }

        // Quests: the vertical scroll snap of quest pages (QuestsManager fills its content) and its scrollbar, whose drag
        // events hold the QuestsManager's scrollbar handlers.
        static void Quests()
        {
            var ui = Meta("Quests:VerticalScrollSnap", "Quests/Content", "Scrollbar:Scrollbar,EventTrigger");
            Set(ui, "Quests:RectTransform", "sizeDelta", new Vector2(1000f, 320f));
            var trigger = Get(ui, "Scrollbar").GetComponent<EventTrigger>();
            foreach (var (type, method) in new[] { (EventTriggerType.BeginDrag, "ScrollbarBeginDrag"), (EventTriggerType.EndDrag, "ScrollbarEndDrag") })
            {
                var entry = new EventTrigger.Entry { eventID = type };
                entry.callback.AddPersistentListener(QuestsManager.Instance, method);
                trigger.triggers.Add(entry);
            }
        }

        // Leaderboard: the board buttons, the scroller whose content RankManager fills with entries, loading marks, the
        // reset countdown and the player count.
        static void Leaderboard()
        {
            var ui = Meta(Buttons("WeeklyButton", "MonthlyButton", "GlobalButton", "HomeButton"), "Scroll:ScrollRect,LeaderboardScroller", "Scroll/LeaderboardContent:VerticalLayoutGroup",
                "LeaderboardLoading:Image -", "TopLoading:Image -", "ResetTimer:Text", "ResetTimer/DaysValue:Text", "ResetTimer/HoursValue:Text", "ResetTimer/MinutesValue:Text",
                "PlayersHeading:Text", "loadingBar:Image");
            Set(ui, "Scroll:ScrollRect", "content", Get(ui, "LeaderboardContent"));
        }

        // Profile: rank badges and progress, the picture and username with its edit buttons, the pass ticks, the linked
        // NFT's friendship card, and the popup template RankManager copies for its messages; a slime manager for the bursts.
        static void Profile()
        {
            const string pic = "PicAndName/UserIconCont/SkinDP/ProfileDisplayPic";
            var ui = Meta("RanksCont", "RanksCont/MainBadgeCont:Image", "RanksCont/MainBadgeCont/Text:Text", "RanksCont/MainBadgeCont/ProgressBar:Image",
                "RanksCont/MainBadgeCont/ProgressText:Text", Enumerable.Range(1, 16).Select(i => "RanksCont/BadgesCont/Badge~" + i + ":Image").ToArray(),
                "PicAndName/UserIconCont/SkinDP:Image,Button", ProfilePic(pic), pic + "/ShinySparkles(Clone):ParticleSystem,ParticleSystemRenderer -",
                "PicAndName/UserIconCont/NFTBorder:Image -", "PicAndName/UserIconCont/MiniBadgeCont:Image", "PicAndName/UserIconCont/MiniBadgeCont/Text:Text",
                "PicAndName/Username:Image,InputField", "PicAndName/Username/UsernameCode:Text", "PicAndName/InputButton:Image,Button",
                Buttons("PicAndName/EditUsernameCont/EditUsername", "PicAndName/EditUsernameCont/Submit", "PicAndName/EditUsername_"), "PicAndName/EditUsernameCont/Submit -",
                "PicAndName/EditUsernameCont/Loading:Image -", "PicAndName/Ticks:Image,Button", Ticks("PicAndName/Ticks"), Button("LeaderboardButton"),
                "FriendshipCont -", "FriendshipCont/nftBG:Image", "FriendshipCont/nftImage:Image", "FriendshipCont/FriendshipLevelHeading:Text",
                "FriendshipCont/FriendshipProgressBar:Image", "FriendshipCont/ProgressText:Text",
                "BadWordsPopup:Canvas -", "BadWordsPopup/Heading:Text", "BadWordsPopup/Paragraph:Text", Buttons("BadWordsPopup/Button", "BadWordsPopup/CloseButton"), "BadWordsPopup/Overlay:Image,Button");
            Set(ui, "BadWordsPopup/Heading:Text", "text", "NAUGHTY NAME");
            Set(ui, "BadWordsPopup/Paragraph:Text", "text", "That username has a word we can't allow, try another.");
            SlimeManager();
        }
    }
}
