/*
 * Checks both sign-in routes and that later launches return to the same PlayFabServer account. One
 * route is a guest account keyed by a CustomId built from stored strings; the other is
 * SignInAtLaunch with LoginButton, keyed by its own CustomId. NextLaunch relaunches and waits for
 * both the user and GameStartController before any check.
 */
using PlayFab.StandIn;
using UnityEngine;
using Xunit;

public class SignInTests : HostTest
{
    void NextLaunch()
    {
        Relaunch();
        Until(() => UserTools.UserReady() && GameStartController.Instance != null);
        Run("wait 1");
    }

    [Fact]
    public void AGuestGetsAnAccountAndTheNextLaunchSignsItInAgainWithItsData()
    {
        SignInAsGuest();
        var account = Me;
        // The guest CustomId joins the stored login name, hash and secret, and the secret must be
        // '#' followed by 32 uppercase hex digits.
        Assert.Equal(PlayerPrefs.GetString("username-login") + PlayerPrefs.GetString("username-login-hash") + PlayerPrefs.GetString("username-login-secret"), account.CustomId);
        Assert.Matches("^#[0-9A-F]{32}$", PlayerPrefs.GetString("username-login-secret"));
        Assert.StartsWith(PlayerPrefs.GetString("username-login"), account.DisplayName);
        Assert.Equal(PlayFabServer.Catalog.Count, UserTools.ShopCatalog.Count);
        Assert.True(UserTools.InternalDataReady && UserTools.StatsReady);

        // These values are set only on the server account, so each can reach the client after the
        // relaunch only by being loaded back. 'Best_Score|77' must arrive as the Best_Score int
        // 77.
        account.Currencies["SC"] = 4200;
        account.Inventory.Add(new Item { ItemId = "magnet", ItemInstanceId = "M1", ItemClass = "powerup", RemainingUses = 3 });
        account.Internal["stats"] = "Best_Score|77";
        NextLaunch();
        Assert.Single(PlayFabServer.Accounts);
        Assert.Equal(account.PlayFabId, UserTools.PlayFabID);
        Assert.Equal(4200, UserTools.Coins);
        Assert.Equal(3, UserTools.GetItemCount("magnet"));
        Assert.Equal(77, PlayerPrefs.GetInt("Best_Score"));
        Assert.False(UIManager.Instance.LoginPopup.activeSelf);
        NoErrors();
    }

    void PassportLogin()
    {
        SignInAtLaunch("LoginButton");
        Run("wait 1");
    }

    [Fact]
    public void PassportSignInMakesAnAccountThatANewDeviceAndTheNextLaunchSignInToAgain()
    {
        PassportLogin();
        var account = PlayFabServer.FindByCustomId("passport-user-1");
        Assert.Equal("true", PlayerPrefs.GetString("passport-logged-in"));
        Assert.Equal("false", PlayerPrefs.GetString("username-logged-in"));
        Assert.Equal(PlayerPrefs.GetString("passport-external-wallet"), account.Internal["wallet"]);
        Assert.StartsWith("0x", account.Internal["wallet"]);

        account.Data["starter"] = "atsu";
        // Wiping PlayerPrefs before the restart makes it look like a new device. The sign-in must
        // still reuse the one account and bring its username and starter down.
        PlayerPrefs.DeleteAll();
        Restart();
        PassportLogin();
        Assert.Single(PlayFabServer.Accounts);
        Assert.Equal(account.Data["_username"], PlayerPrefs.GetString("username-login"));
        Assert.Equal("atsu", PlayerPrefs.GetString("starter"));

        NextLaunch();
        Assert.Single(PlayFabServer.Accounts);
        Assert.Same(account, PlayFabServer.LoggedIn);
        NoErrors();
    }
}
