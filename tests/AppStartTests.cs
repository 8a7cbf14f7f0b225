/*
 * Checks what the game does at launch by booting and relaunching over one PlayerPrefs file. It
 * covers the launch counter and the pass offer that alternates with it, the fitting of tall
 * screens, and the version check that wipes prefs but keeps a set of keys. State is read straight
 * from PlayerPrefs, so each assertion shows what startup wrote.
 */
using UnityEngine;
using Xunit;

public class AppStartTests : HostTest
{
    static bool PassOffered => UIManager.Instance.ValleyPassPopup.activeSelf;

    /// <summary>
    /// Waits for the user and the home controller, then three seconds so any launch popup has time
    /// to appear.
    /// </summary>
    void NextLaunch()
    {
        Relaunch();
        Until(() => UserTools.UserReady() && GameStartController.Instance != null);
        Run("wait 3");
    }

    [Fact]
    public void LaunchesAreCountedAndThePassIsOfferedEveryOtherLaunch()
    {
        // Launch 1 counts 1 and offers nothing; launch 2 offers the pass, launch 3 does not.
        SignInAsGuest();
        Assert.Equal(1, PlayerPrefs.GetInt("app-startups"));
        Assert.False(PassOffered);
        NextLaunch();
        Assert.Equal(2, PlayerPrefs.GetInt("app-startups"));
        Assert.True(PassOffered);
        NextLaunch();
        Assert.Equal(3, PlayerPrefs.GetInt("app-startups"));
        Assert.False(PassOffered);
        NoErrors();
    }

    [Fact]
    public void AReadyGiftPutsThePassOfferOffToALaterLaunch()
    {
        // The pass was not shown last launch, so this boot would offer it, but the ready gift
        // keeps the flag false.
        PlayerPrefs.SetString("showed-galactic-pass-last-startup", "false");
        PlayerPrefs.SetString("free-coins-ready", "true");
        Host.Boot();
        Run("wait 0.1");
        Assert.Equal("false", PlayerPrefs.GetString("showed-galactic-pass-last-startup"));
        // Restart keeps the PlayerPrefs file, so removing the gift flag is the only change, and
        // this boot records the pass as shown.
        Restart();
        PlayerPrefs.DeleteKey("free-coins-ready");
        Host.Boot();
        Run("wait 0.1");
        Assert.Equal("true", PlayerPrefs.GetString("showed-galactic-pass-last-startup"));
    }

    /// <summary>
    /// Each call restarts first, so every boot starts from statics as first loaded while the prefs
    /// file stays.
    /// </summary>
    void LaunchOnAScreen1080By(int height)
    {
        Restart();
        Screen.height = height;
        Host.Boot();
        Run("wait 0.1");
    }

    [Fact]
    public void TheScreenFitsTo16By9UnlessItIsThin()
    {
        var thinTagPosition = new Vector2(80f, 176f);
        // 1080 by 2000 is taller than 16:9 but not thin, so the height becomes 1920 (1080 × 16 /
        // 9). 1080 by 2340 is thin, so it keeps its height and the tag moves.
        LaunchOnAScreen1080By(2000);
        Assert.Equal(1920, Screen.height);
        Assert.False(OnAppStart.ThinScreen);
        Assert.NotEqual(thinTagPosition, Find<RectTransform>("RedTag").anchoredPosition);
        LaunchOnAScreen1080By(2340);
        Assert.Equal(2340, Screen.height);
        Assert.True(OnAppStart.ThinScreen);
        Assert.Equal(thinTagPosition, Find<RectTransform>("RedTag").anchoredPosition);
    }

    [Fact]
    public void ANewVersionWipesThePrefsButKeepsTheListedKeys()
    {
        // An older stored version than the running 1.15 triggers the wipe: login, tutorial and
        // per-skin keys survive, while quest tutorial and best score go.
        PlayerPrefs.SetString("LastGameVersion", "1.14");
        PlayerPrefs.SetString("username-login", "Hero12");
        PlayerPrefs.SetString("username-login-hash", "#1234");
        PlayerPrefs.SetString("username-login-secret", "#5678");
        PlayerPrefs.SetString("tutorial-completed", "true");
        PlayerPrefs.SetString("quests-tut-done", "yes");
        PlayerPrefs.SetString("owned-skins-pref", "Raiden,atsu");
        PlayerPrefs.SetString("Raiden-slime-god-reached", "true");
        PlayerPrefs.SetInt("Best_Score", 900);
        Host.Boot();

        Assert.Equal("1.15", PlayerPrefs.GetString("LastGameVersion"));
        // Never set above, so the startup writes it along with keeping the login keys.
        Assert.Equal("true", PlayerPrefs.GetString("username-logged-in"));
        Assert.Equal("Hero12#1234#5678", PlayerPrefs.GetString("username-login") + PlayerPrefs.GetString("username-login-hash") + PlayerPrefs.GetString("username-login-secret"));
        Assert.Equal("true", PlayerPrefs.GetString("tutorial-completed"));
        Assert.Equal("true", PlayerPrefs.GetString("Raiden-slime-god-reached"));
        Assert.False(PlayerPrefs.HasKey("quests-tut-done"));
        Assert.False(PlayerPrefs.HasKey("Best_Score"));
    }

    [Fact]
    public void TheSameVersionOrAFirstLaunchKeepsEverything()
    {
        // With no stored version, the first boot writes 1.15 and keeps the score; the relaunch on
        // the same version keeps it too.
        PlayerPrefs.SetInt("Best_Score", 900);
        Host.Boot();
        Assert.Equal("1.15", PlayerPrefs.GetString("LastGameVersion"));
        Relaunch();
        Assert.Equal(900, PlayerPrefs.GetInt("Best_Score"));
    }
}
