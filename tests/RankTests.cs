/*
 * Checks XP and levels through RankManager: the XP a run earns, the level curve, the values saved
 * to the player's server data and restored on relaunch, and the rank-up popup and profile that
 * show a level's rank name and badge.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RankTests : HostTest
{
    static RankManager Ranks => RankManager.Instance;

    [Fact]
    public void ARunEarnsXpThatIsShownAndKeptOnTheServer()
    {
        SignInAsGuest();
        StartRun();
        Fling(6);
        ScoreManager.Instance.ScoreEvent("StoneBreak");
        Until(() => GameController.Instance.GameOver, 60f);
        Run("wait 3");
        // The level must match the XP under the same curve CalcLevelFromXP uses.
        int xp = (int)Ranks.GetXP(), level = (int)Ranks.GetLevel();
        Assert.True(xp > 0);
        Assert.Equal(Ranks.CalcLevelFromXP(xp), level);
        // XP is saved on the server as a string under playerXP.
        Assert.Equal(xp.ToString(), Me.Data["playerXP"]);
        Assert.Equal("+" + xp.ToString("n0"), GameObject.Find("XPGainedText").GetComponent<Text>().text);
        NoErrors();
    }

    [Fact]
    public void LevelsFollowTheCostCurveAndComeBackOnTheNextLaunch()
    {
        SignInAsGuest();
        // 24 XP is one short of level 1 and 25 reaches it; 54 stays on level 1 and 55 reaches
        // level 2; 90 gives level 3.
        Assert.Equal(new[] { 0, 1, 1, 2, 3 }, new[] { 24, 25, 54, 55, 90 }.Select(Ranks.CalcLevelFromXP));
        Ranks.AddXP(90);
        // Zero and negative XP leave the total at 90.
        Ranks.AddXP(0);
        Ranks.AddXP(-5);
        Run("wait 1");
        Assert.Equal(("90", "3"), (Me.Data["playerXP"], Me.Data["playerLevel"]));

        Relaunch();
        Until(() => UserTools.UserReady() && UserTools.InternalDataReady && GameStartController.Instance != null);
        Run("wait 3");
        // After the relaunch, XP and level come back from the server as floats.
        Assert.Equal((90f, 3f), (Ranks.GetXP(), Ranks.GetLevel()));
        Assert.Equal("3", Find<Text>("HomeRankLevelText").text);
        NoErrors();
    }

    [Fact]
    public void ReachingATierShowsTheRankUpPopupWithItsBadge()
    {
        SignInAsGuest();
        // Level 25 shows as Apprentice Tier 2 with the second badge.
        Ranks.AddXP(Ranks.CalcLevelCost(25));
        Until(() => GameObject.Find("RankUpPopup(Clone)") != null, 60f);
        var popup = GameObject.Find("RankUpPopup(Clone)");
        Assert.Equal("Apprentice Tier 2", GameTools.GetComponentByName<Text>(popup, "TierText").text);
        Assert.Equal("25", GameTools.GetComponentByName<Text>(popup, "Level").text);
        Assert.Same(Ranks.Badges[1], GameTools.GetComponentByName<Image>(popup, "Badge").sprite);
        Assert.Equal("25", Find<Text>("HomeRankLevelText").text);
        NoErrors();
    }

    [Fact]
    public void TheProfileShowsTheRankNameAndBadgeOfTheLevel()
    {
        SignInAsGuest();
        // Level 100 gives the rank name Explorer and the fifth badge, at index 4.
        Ranks.AddXP(Ranks.CalcLevelCost(100));
        Run("tap ProfileDisplayPic", "wait 2");
        Assert.Equal("Profile", Scene);
        Assert.Equal("Explorer | Owns 1 Chumbi Skin", Find<Text>("UsernameCode").text);
        Assert.Same(Ranks.Badges[4], Find<Image>("MainBadgeCont").sprite);
        Assert.Equal("100", Find<Image>("MiniBadgeCont").GetComponentInChildren<Text>().text);
        // After the fade-in, the badges not yet reached keep their dim colour, the reached ones are solid.
        var badges = Find<RectTransform>("BadgesCont").GetComponentsInChildren<Image>();
        Assert.Equal((75f / 255f, 1f), (badges[5].color.a, badges[4].color.a));
        NoErrors();
    }
}
