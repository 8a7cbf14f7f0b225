using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GiftTests : HostTest
{
    /// <summary>
    /// Popups are instantiated, so they are found under the (Clone) suffix.
    /// </summary>
    static bool Shown(string popup) => GameObject.Find(popup + "(Clone)") != null;

    /// <summary>
    /// Flings six times, waits up to 60 seconds for game over, then goes Home by the coin count
    /// button.
    /// </summary>
    void RunToGameOverAndGoHome()
    {
        StartRun();
        Fling(6);
        Until(() => GameController.Instance.GameOver, 60f);
        Run("wait 3", "tap CoinCountButton");
        Until(() => Scene == "Home" && UserTools.UserReady() && GameStartController.Instance != null);
        Run("wait 2");
    }

    [Fact]
    public void AFirstLaunchWelcomesThenAsksToSignInAndALaterLaunchSignsInAlone()
    {
        Host.Boot();
        Run("wait 2");
        // Neither popup appears within two seconds; both have appeared by four.
        Assert.False(Shown("WelcomePopup") || Shown("LoginPopup"));
        Run("wait 2");
        Assert.True(Shown("WelcomePopup") && Shown("StarterPopup"));
        Run("tap NextButton", "wait 1");
        Assert.True(Shown("LoginPopup") && !Shown("WelcomePopup"));
        Run("tap SkipButton");
        Until(() => UserTools.UserReady());
        Run("wait 1", "tap RaidenSelectButton");
        Until(() => Scene == "Home" && GameStartController.Instance != null);
        string id = Me.PlayFabId;

        // The relaunch signs in with the stored guest login: the same id, a single account and no
        // popups.
        Relaunch();
        Until(() => UserTools.UserReady(), 10f);
        Run("wait 5");
        Assert.False(Shown("LoginPopup") || Shown("WelcomePopup") || Shown("StarterPopup"));
        Assert.Equal(id, PlayFabServer.LoggedIn.PlayFabId);
        Assert.Single(PlayFabServer.Accounts);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void TheChosenStarterIsOwnedWornAndKeptOnTheServer()
    {
        Host.Boot();
        Run("wait 4", "tap NextButton", "tap SkipButton");
        Until(() => UserTools.UserReady());
        Run("wait 1", "tap NamiSelectButton");
        Until(() => Scene == "Home" && GameStartController.Instance != null);
        Run("wait 2");
        // The picked starter is stored in server data and worn; the other three starters are kept
        // in PlayerPrefs in this order.
        Assert.Equal("nami", Me.Data["starter"]);
        Assert.Equal("nami", SkinManager.Instance.GetCurrentSkinName());
        Assert.Contains("nami", SkinManager.Instance.GetOwnedSkins());
        Assert.Equal(new[] { "raiden", "atsu", "moku" }, new[] { "starter2", "starter3", "starter4" }.Select(k => PlayerPrefs.GetString(k)));
        NoErrors();
    }

    [Fact]
    public void TheFirstRunEarnsAFreeChest()
    {
        SignInAsGuest();
        RunToGameOverAndGoHome();
        Assert.True(Shown("FreeChestPopup"));
        // Opening the free chest records it in internal data and moves to the chest scene.
        Run("tap NextButton", "wait 1", "tap FreeChestOpenButton", "wait 2");
        Assert.Equal("true", Me.Internal["receivedFreeChest"]);
        Assert.Equal("OpenChest", Scene);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void TheRunAfterTheFreeChestEarnsFreeCoins()
    {
        SignInAsGuest();
        // With the free chest already received locally, the next game over offers 45,000 free
        // coins instead.
        PlayerPrefs.SetString("received-free-chest", "true");
        RunToGameOverAndGoHome();
        Assert.True(Shown("FreeCoinsPopup"));
        int coins = Me.Currency("SC");
        Run("tap NextButton", "wait 1", "tap FreeCoinsClaimButton", "wait 2");
        Assert.Equal(coins + 45000, Me.Currency("SC"));
        Assert.Equal("true", Me.Internal["receivedFreeCoins"]);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void AGiftTheServerAlreadyGaveIsNotOfferedAgain()
    {
        SignInAsGuest();
        // The server already records the chest, so GiveFreeChest marks it received locally and not
        // ready.
        Me.Internal["receivedFreeChest"] = "true";
        UserTools.GiveFreeChest();
        Run("wait 1");
        Assert.Equal(("false", "true"), (PlayerPrefs.GetString("free-chest-ready"), PlayerPrefs.GetString("received-free-chest")));
    }

    // A message shown in the frame Home reloads for the launch is lost yet counted, hence two shows for one seen.
    [Fact]
    public void GlobalAndUserMessagesShowOnHomeAsOftenAsTheDataSays()
    {
        SignInAsGuest();
        // Both the global and the user message are set to show twice.
        PlayFabServer.TitleData["number-of-shows"] = "2";
        foreach (var (k, v) in new[] { ("messageID", "m1"), ("messageNumberOfShows", "2"), ("messageTitle", "Hello"), ("messageParagraph", "A gift awaits"), ("messageButtonURL", "https://example.org/gift") })
            Me.Data[k] = v;
        Relaunch();
        // The pass popup comes first on this launch and must be closed before the messages appear.
        Until(() => Shown("GalacticPassPopup"));
        Run("wait 1", "tap Canvas/GalacticPassPopup(Clone)/CloseButton");
        Until(() => Shown("GlobalMessagePopup"));
        var global = UIManager.Instance.GlobalMessagePopup;
        Assert.Equal("Welcome to the Valley!", GameTools.GetComponentByName<Text>(global, "Heading").text);
        Assert.Equal(PlayFabServer.TitleData["message"], GameTools.GetComponentByName<Text>(global, "Paragraph").text);
        Assert.Equal(("LET'S GO", 40), (GameTools.GetComponentByName<Text>(global, "ButtonText").text, GameTools.GetComponentByName<Text>(global, "ButtonText").fontSize));
        Run("wait 1", "tap OkButton");
        Until(() => Shown("UserMessagePopup"));
        var user = UIManager.Instance.UserMessagePopup;
        Assert.Equal(("Hello", "A gift awaits"), (GameTools.GetComponentByName<Text>(user, "Heading").text, GameTools.GetComponentByName<Text>(user, "Paragraph").text));
        Run("wait 1", "tap OkButton");
        // OK on the user message opens its button URL.
        Assert.Contains("https://example.org/gift", Application.OpenedURLs);

        Relaunch();
        Until(() => UserTools.UserReady() && UserTools.InternalDataReady);
        Run("wait 5");
        // After the second launch both messages have used up their shows.
        Assert.False(Shown("GlobalMessagePopup") || Shown("UserMessagePopup"));
        Assert.Empty(Said);
        NoErrors();
    }
}
