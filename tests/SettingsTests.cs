/*
 * Works the settings popup through tap and wait scripts, then reads the results back from
 * PlayerPrefs, the audio and UI managers and the account on PlayFabServer. The tests cover toggles
 * surviving a Relaunch, replaying the tutorial, resetting scores on the device and on the account,
 * and linking a guest account from RateUsButton.
 */
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : HostTest
{
    static Toggle Toggle(string name) => Find<Toggle>(name);

    [Fact]
    public void TogglesAreKeptAcrossARelaunch()
    {
        SignInAsGuest();
        Run("tap SettingsButton", "wait 0.5", "tap SoundsToggle", "tap MusicToggle", "tap VibrationToggle", "tap RightHandedToggle", "wait 0.5");
        Relaunch();
        Until(() => UserTools.UserReady());
        Run("wait 2", "tap SettingsButton", "wait 0.5");
        // One tap each leaves all four toggles off, and that state has to come back after the
        // relaunch in both the toggles and the managers.
        Assert.All(new[] { "SoundsToggle", "MusicToggle", "VibrationToggle", "RightHandedToggle" }, t => Assert.False(Toggle(t).isOn));
        Assert.True(AudioManager.Instance.IsSoundMuted() && AudioManager.Instance.IsMusicMuted());
        Assert.False(UIManager.Instance.Vibrate || UIManager.Instance.isRightHanded);
        NoErrors();
    }

    [Fact]
    public void TutorialReplayStartsARunWithTheTutorial()
    {
        SignInAsGuest();
        // Marking the tutorial as done first means Tut1Running is checked after a replay rather
        // than a first-time tutorial.
        PlayerPrefs.SetString("tutorial-completed", "true");
        Run("tap SettingsButton", "wait 0.5", "tap TutButton");
        Until(() => Scene == "Main" && GameController.Instance != null);
        Run("wait 3");
        Assert.True(GameController.Instance.Tut1Running);
        NoErrors();
    }

    [Fact]
    public void ResetScoresWipesLocalDataAndTheServersAndAsksForARestart()
    {
        SignInWithPassport();
        PlayerPrefs.SetInt("highscore", 500);
        var me = Me;
        // The score is seeded in PlayerPrefs, in the account's internal stats and on the
        // leaderboard before the reset.
        me.Internal["stats"] = "Best_Score|900";
        RankManager.Instance.SubmitToLeaderboard(900);
        Run("wait 1", "tap SettingsButton", "wait 0.5", "tap ResetScoresButton", "wait 1");
        Assert.False(PlayerPrefs.HasKey("highscore") || PlayerPrefs.HasKey("starter"));
        Assert.True(Find<RectTransform>("RestartApp").gameObject.activeInHierarchy);
        Assert.False(Find<Button>("StartButton").interactable);
        NoErrors();

        // Signed in again after the restart, the scores stay reset.
        Restart();
        SignInAtLaunch("LoginButton");
        Until(() => UserTools.StatsReady);
        Run("wait 2");
        // The sign-in after the restart must land on the same account object, and its Statistics
        // must stay empty.
        Assert.Same(me, Me);
        Assert.False(PlayerPrefs.HasKey("Best_Score"));
        Assert.Empty(me.Statistics);
    }

    [Fact]
    public void UpgradeLinksTheGuestAccountToPassport()
    {
        SignInAsGuest();
        var account = Me;
        Run("tap SettingsButton", "wait 0.5", "tap RateUsButton");
        // Waits until the existing guest account takes the linked CustomId, and the relaunch below
        // must then sign into that same account.
        Until(() => account.CustomId == "passport-user-1");
        Run("wait 1");
        Assert.Equal("true", PlayerPrefs.GetString("passport-logged-in"));
        Assert.Equal("CONNECTED", Find<Button>("RateUsButton").GetComponentInChildren<Text>().text);
        Relaunch();
        Until(() => UserTools.UserReady());
        Assert.Same(account, PlayFabServer.LoggedIn);
        NoErrors();
    }
}
