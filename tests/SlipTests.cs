/*
 * Gathers single checks on gameplay and UI. These cover the first planned pattern of each run,
 * read by reflection, and the weekly leaderboard against a rival made through PlayFabClientAPI
 * before the game signs in. The rest cover the profile badge, the arrow boost's squash and shield
 * count, the order of in-progress quests, the HUD score without items, and a single-run quest's
 * progress.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class SlipTests : HostTest
{
    // The pattern planned when the run starts (no public view of it).
    static List<KeyValuePair<string, float[]>> FirstPattern() => (List<KeyValuePair<string, float[]>>)typeof(GameController)
        .GetField("PreGenStructures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameController.Instance);

    [Fact]
    public void EveryRunsFirstPatternHoldsFourStructuresBeforeItsWall()
    {
        SignInAsGuest();
        StartRun();
        for (int run = 0; run < 5; run++)
        {
            // Five runs in a row, each restarted with PlayAgainButton, must each give five
            // entries: four structures, then SlimeWall last, and never a Corrupt.
            var pattern = FirstPattern().Select(p => p.Key).ToArray();
            Assert.Equal(5, pattern.Length);
            Assert.Equal("SlimeWall", pattern[4]);
            Assert.DoesNotContain("Corrupt", pattern);
            GameController.Instance.PlayAgainButton();
            Run("wait 0.5");
        }
        NoErrors();
    }

    // A rival with a lower weekly score than the player, made before the game signs in.
    static void Rival(int score)
    {
        // Signs in as a separate 'rival' account and sets its name, avatar and weekly score from
        // the success callback. The 0.1 second PlayerLoop.Run lets these calls finish before the
        // game's own sign-in.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "rival", CreateAccount = true }, r =>
        {
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = "Rival#1234" }, _ => { }, null);
            PlayFabClientAPI.UpdateAvatarUrl(new UpdateAvatarUrlRequest { ImageUrl = "atsu|3|false|false|none|100|0|false|false" }, _ => { }, null);
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> {
                new StatisticUpdate { StatisticName = RankManager.WEEKLY_LEADERBOARD, Value = score } } }, _ => { }, null);
        }, null);
        PlayerLoop.Run(0.1f);
    }

    [Fact]
    public void TheWeeklyBoardFindsThePlayersOwnRow()
    {
        Rival(10);
        SignInAsGuest();
        UserTools.CreateUsername("Slimer", true);
        Run("wait 0.5");
        UserTools.SubmitToLeaderboard(500, RankManager.WEEKLY_LEADERBOARD);
        Run("wait 0.1");
        UserTools.GetLeaderboard(RankManager.WEEKLY_LEADERBOARD, 0, 100);
        Run("wait 0.1");
        // With the rival at 10 and the player at 500, the player's own row must come back first
        // with its score.
        Assert.Equal((1, 500), (UserTools.UserWeeklyLeaderboardPos, UserTools.UserWeeklyLeaderboardScore));
        Run("tap LeaderboardButton", "wait 3");
        Assert.Equal("Leaderboard", Scene);
        Assert.Equal(2, Find<RectTransform>("LeaderboardContent").transform.childCount);
        Assert.Equal(1, RankManager.Instance.WeeklyLeaderboardPos);
        NoErrors();
    }

    [Fact]
    public void BadgeUpdateOutsideHomeShowsTheStarterOnTheProfilePicture()
    {
        SignInAsGuest();
        Run("tap ProfileDisplayPic", "wait 2");
        Assert.Equal("Profile", Scene);
        var chumbi = Find<SpriteRenderer>("ProfileChumbi");
        // Clearing the sprite first shows that UpdateHomeBadge set it, even though the Profile
        // scene is open rather than Home.
        chumbi.sprite = null;
        RankManager.Instance.UpdateHomeBadge();
        Assert.Same(SkinManager.Instance.GetSkin("raiden").GetComponentInChildren<SpriteRenderer>().sprite, chumbi.sprite);
        NoErrors();
    }

    [Fact]
    public void AnArrowBoostSquishesThePlayerAndBouncesItBack()
    {
        SignInAsGuest();
        GiveItems("shield");
        StartRun();
        var player = GameController.Instance.Player.transform;
        float height = player.localScale.y;
        // Spawns a booster on the player's position with End and Single set, so the player meets
        // it at once.
        var arrow = Object.Instantiate(Example.Prefabs.Booster, player.position, Quaternion.identity).GetComponent<BoostController>();
        arrow.End = arrow.Single = true;
        float lowest = height;
        // Tracks the smallest y scale over 30 frames. The dip must land between 85% and 97% of the
        // start height, and the scale must return to within three decimals after 1.5 seconds.
        for (int frame = 0; frame < 30; frame++) { PlayerLoop.Step(); lowest = Mathf.Min(lowest, player.localScale.y); }
        Assert.True(player.GetComponent<Player>().IsArrowBoosting);
        Assert.InRange(lowest, height * 0.85f, height * 0.97f);
        Run("wait 1.5");
        Assert.Equal(height, player.localScale.y, 3);
        // The boost's own short shield is not one of the player's shields.
        Assert.Equal((2, 2), (Me.ItemCount("shield"), GameController.Instance.numShields));
        NoErrors();
    }

    [Fact]
    public void InProgressQuestsAreOrderedByTheirShareDone()
    {
        SignInAsGuest();
        // Progress is stored straight in PlayerPrefs before Quests opens. 5 of 100 is 5%, 5 of 25
        // is 20%, 4,000 of 10,000 is 40% and 4,000 of 5,000 is 80%, so the last four rows run in
        // ascending share.
        PlayerPrefs.SetInt("large-dark-squares", 5);
        PlayerPrefs.SetInt("slime", 4000);
        Run("tap QuestsButton", "wait 2");
        var titles = Find<VerticalScrollSnap>("Quests").ChildObjects
            .Select(p => GameTools.GetComponentByName<Text>(p, "QuestText").text).ToList();
        Assert.Equal(new[] { "Break 100 stone blocks", "Break 25 stone blocks", "Slurp 10,000 liters of jelly", "Slurp 5,000 liters of jelly" }, titles.Skip(titles.Count - 4));
        NoErrors();
    }

    [Fact]
    public void TheHudKeepsUpdatingForAPlayerWithoutItems()
    {
        SignInAsGuest();
        StartRun();
        // With no items the magnet and shield buttons stay hidden. After four flings the score
        // text must still match the score, formatted with group separators by n0.
        Assert.False(GameController.Instance.MagnetButton.gameObject.activeSelf || GameController.Instance.ShieldButton.gameObject.activeSelf);
        Fling(4);
        var score = GameTools.GetComponentByName<Text>(GameController.Instance.GameUI, "ScoreText");
        Assert.True(ScoreManager.Instance.Score > 0);
        Assert.Equal(ScoreManager.Instance.Score.ToString("n0"), score.text);
        NoErrors();
    }

    [Fact]
    public void ASingleRunQuestShowsTheLastRunsCount()
    {
        Host.Boot();
        Run("wait 0.5");
        PlayerPrefs.SetInt("double-slurps-last-run", 2);
        // Booting without signing in is enough here: the 2 stored under double-slurps-last-run
        // must come back as this quest's progress.
        Assert.Equal(2, new Quest("Get 3 \"Double Slurps\" in one run", "double-slurps", true, 3, 500, "coins", 1000, null).QuestProgress);
    }
}
