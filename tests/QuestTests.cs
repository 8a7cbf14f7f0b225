/*
 * Drives the quests screen. The tests set the stats the quests read from PlayerPrefs, open the
 * Quests scene and check the progress text, the claim button, the rewards on the account and the
 * report sent to Web3Server when a wallet is linked. Page finds a quest's page by its title among
 * all QuestText labels, active or not, and climbs three parents up; Claim and Claimable read the
 * InnerCompleted object on that page. The claim time is kept per quest title, which lets the tests
 * make a claimed quest claimable again.
 */
using System;
using System.Linq;
using StandIns.Web3;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class QuestTests : HostTest
{
    const string Slurp = "Slurp 5,000 liters of jelly";

    /// <summary>
    /// First throws if no quest has this title.
    /// </summary>
    static GameObject Page(string title) => UIManager.Instance.UI.GetComponentsInChildren<Text>(true).First(t => t.name == "QuestText" && t.text == title).transform.parent.parent.parent.gameObject;
    static GameObject Claim(string title) => GameTools.GetComponentByName<RectTransform>(Page(title), "InnerCompleted").gameObject;
    static bool Claimable(string title) => Claim(title).activeSelf;

    void OpenQuests()
    {
        Run("tap QuestsButton");
        // Waits until the quest list is loaded, then lets the pages fill in.
        Until(() => Scene == "Quests" && QuestsManager.Instance.Quests.Count > 0);
        Run("wait 3");
    }

    [Fact]
    public void ARunsStatsShowAsQuestProgress()
    {
        SignInAsGuest();
        StartRun();
        Fling(6);
        Until(() => GameController.Instance.GameOver, 60f);
        Run("wait 3", "tap CoinCountButton");
        Until(() => Scene == "Home" && GameStartController.Instance != null);
        Run("wait 2");
        // slime holds the jelly slurped in the run, and the page shows it against 5,000, as in
        // 1,234 / 5,000.
        int slime = PlayerPrefs.GetInt("slime");
        Assert.True(slime > 0);
        OpenQuests();
        Assert.Equal(slime.ToString("n0") + " / 5,000", GameTools.GetComponentByName<Text>(Page(Slurp), "ProgressText").text);
        Assert.False(Claimable(Slurp));
        NoErrors();
    }

    [Fact]
    public void ACompletedQuestIsClaimedOnceADayAndRecordedForTheWallet()
    {
        SignInWithPassport();
        var account = PlayFabServer.LoggedIn;
        PlayerPrefs.SetInt("slime", 5000);
        OpenQuests();
        Assert.True(Claimable(Slurp));
        int coins = account.Currency("SC");
        float xp = RankManager.Instance.GetXP();
        // Claiming pays 2000 SC and 2000 XP.
        EventSystem.Tap(Claim(Slurp));
        Run("wait 2");
        Assert.Equal(coins + 2000, account.Currency("SC"));
        Assert.Equal(xp + 2000, RankManager.Instance.GetXP());
        // The claimed record replaces spaces with dashes and the comma with a tilde, so Slurp
        // 5,000 liters of jelly becomes Slurp-5~000-liters-of-jelly.
        Assert.Contains("Slurp-5~000-liters-of-jelly", account.Internal["claimedQuests"]);
        // The report goes out asynchronously, keyed by the wallet saved as
        // passport-external-wallet.
        Until(() => Web3Server.Start().Submissions.Any(s => s.Wallet == PlayerPrefs.GetString("passport-external-wallet")));
        var sent = Web3Server.Start().Submissions.Last();
        Assert.Equal(("Id:translate-5000liters", false, "metamask"), (sent.QuestId, sent.IsDaily, sent.WalletType));

        OpenQuests();
        Assert.False(Claimable(Slurp));
        Assert.True(GameTools.GetComponentByName<Image>(Page(Slurp), "ClaimedTick").gameObject.activeSelf);
        // Moving the claim time 25 hours back reopens the quest.
        PlayerPrefs.SetString("QuestClaim_" + Slurp, DateTime.UtcNow.AddHours(-25).ToString("o"));
        OpenQuests();
        Assert.True(Claimable(Slurp));
        NoErrors();
    }

    [Fact]
    public void AClaimWithoutAWalletIsNotSentToTheQuestService()
    {
        SignInAsGuest();
        PlayerPrefs.SetInt("slime", 5000);
        OpenQuests();
        int sent = Web3Server.Start().Submissions.Count, coins = Me.Currency("SC");
        EventSystem.Tap(Claim(Slurp));
        Run("wait 2");
        Assert.Equal(coins + 2000, Me.Currency("SC"));
        // Without a wallet the reward still arrives, but no report is added.
        Assert.Equal(sent, Web3Server.Start().Submissions.Count);
    }

    [Fact]
    public void TheQuestClosestToDoneIsPickedOutsideAGameOver()
    {
        SignInAsGuest();
        PlayerPrefs.SetInt("slime", 2500);
        OpenQuests();
        // At half of 5,000, Slurp is the most advanced quest, while the list keeps its own order
        // with the travel quest first.
        Assert.Equal(Slurp, QuestsManager.Instance.GetMostCompletedQuest().Title);
        Assert.Equal("Travel 50K kms", QuestsManager.Instance.Quests[0].Title);
        NoErrors();
    }

    [Fact]
    public void TheLastQuestIsClaimedOnceEveryOtherQuestIsDone()
    {
        const string all = "Complete all Quests";
        SignInAsGuest();
        OpenQuests();
        // Every other quest is marked done through its <title>-completed key.
        foreach (var quest in QuestsManager.Instance.Quests.Where(q => q.Title != all))
            PlayerPrefs.SetString(quest.Title + "-completed", "true");
        OpenQuests();
        Assert.True(Claimable(all));
        EventSystem.Tap(Claim(all));
        // Claiming the last quest saves all-quests-completed and returns to Home.
        Until(() => PlayerPrefs.GetString("all-quests-completed") == "true");
        Until(() => Scene == "Home");
        NoErrors();
    }

    [Fact]
    public void AOneRunQuestCountsOnlyTheLastRunAndStaysDoneOnceMet()
    {
        const string stars = "Collect 200 Lucky Stars in one run";
        SignInAsGuest();
        PlayerPrefs.SetInt("coins", 900);
        PlayerPrefs.SetInt("coins-last-run", 150);
        OpenQuests();
        // Progress reads coins-last-run, not the total of 900.
        Assert.Equal("150 / 200", GameTools.GetComponentByName<Text>(Page(stars), "ProgressText").text);
        Assert.False(Claimable(stars));
        // A run of 250 meets the 200 target, and a later run of 10 leaves the quest claimable, so
        // once met it stays done.
        foreach (int lastRun in new[] { 250, 10 })
        {
            PlayerPrefs.SetInt("coins-last-run", lastRun);
            OpenQuests();
            Assert.True(Claimable(stars));
        }
    }
}
