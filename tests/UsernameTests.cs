using System.Text.RegularExpressions;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UsernameTests : HostTest
{
    static string Name => PlayerPrefs.GetString("username-login");

    [Fact]
    public void AGuestGetsARandomNameThatSignsItInAgain()
    {
        SignInAsGuest();
        Assert.Matches("^[A-Z-]+[._]?[A-Z]+$", Name);
        Assert.True(Name.Length <= 14);
        Assert.Equal(Name + PlayerPrefs.GetString("username-login-hash"), Me.DisplayName);
        string id = Me.PlayFabId;
        Relaunch();
        Until(() => UserTools.UserReady());
        Assert.Equal(id, PlayFabServer.LoggedIn.PlayFabId);
    }

    [Fact]
    public void APassportPlayersRandomNameIsCreatedOnTheServer()
    {
        Host.Boot();
        Run("wait 4", "tap NextButton", "tap LoginButton");
        Until(() => UserTools.UserReady() && PlayFabServer.LoggedIn.DisplayName?.Contains("#") == true);
        var account = PlayFabServer.LoggedIn;
        Assert.Equal(Name, account.Data["_username"]);
        Assert.Matches("^#[0-9]{4}$", account.Data["_username-code"]);
        Assert.Equal(Name + account.Data["_username-code"], account.DisplayName);
        Assert.False(account.Data.ContainsKey("_username-changed"));
    }
}
