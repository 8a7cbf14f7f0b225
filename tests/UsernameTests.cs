/*
 * Drives the app through scripted taps, waits and typing, then checks the username in both local
 * PlayerPrefs and the account that PlayFabServer holds. Guest and Passport sign-ins get a
 * generated name. EditName submits a new name from the profile, and PopupHeading reads which
 * outcome the app showed. Relaunching confirms that the stored name signs back in to the same
 * PlayFab id. The changes counter in PlayerPrefs limits edits to three.
 */
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UsernameTests : HostTest
{
    static string Name => PlayerPrefs.GetString("username-login");
    /// <summary>
    /// Reads the heading of the popup that each submit raises, whether it reports success, a rude
    /// name or a taken name.
    /// </summary>
    static string PopupHeading => GameTools.GetComponentByName<Text>(GameObject.Find("BadWordsPopup(Clone)"), "Heading").text;

    // On the profile: the edit popup's username button, then a name typed and submitted.
    void EditName(string name) => Run("tap EditUsername", "wait 1", "tap Canvas/EditProfilePopup(Clone)/EditUsername", "wait 1", "type Username " + name, "tap Submit", "wait 2");

    [Fact]
    public void AGuestGetsARandomNameThatSignsItInAgain()
    {
        SignInAsGuest();
        // One or more uppercase letters or hyphens, at most one dot or underscore, then more
        // uppercase letters; for example "RED_FOX" matches.
        Assert.Matches("^[A-Z-]+[._]?[A-Z]+$", Name);
        Assert.True(Name.Length <= 14);
        // The shown name is the username with the stored hash appended.
        Assert.Equal(Name + PlayerPrefs.GetString("username-login-hash"), Me.DisplayName);
        string id = Me.PlayFabId;
        // Matching ids after relaunch mean the saved name logged in to the existing account rather
        // than creating a new one.
        Relaunch();
        Until(() => UserTools.UserReady());
        Assert.Equal(id, PlayFabServer.LoggedIn.PlayFabId);
    }

    [Fact]
    public void APassportPlayersRandomNameIsCreatedOnTheServer()
    {
        Host.Boot();
        Run("wait 4", "tap NextButton", "tap LoginButton");
        // The "#" only appears once the server has added its code, so this waits for the
        // server-side name.
        Until(() => UserTools.UserReady() && PlayFabServer.LoggedIn.DisplayName?.Contains("#") == true);
        var account = PlayFabServer.LoggedIn;
        Assert.Equal(Name, account.Data["_username"]);
        // The code is "#" plus four digits, such as "#0421".
        Assert.Matches("^#[0-9]{4}$", account.Data["_username-code"]);
        Assert.Equal(Name + account.Data["_username-code"], account.DisplayName);
        Assert.False(account.Data.ContainsKey("_username-changed"));
    }

    [Fact]
    public void AnEditedNameIsCreatedOnTheServerAndStillSignsIn()
    {
        SignInAsGuest();
        string id = Me.PlayFabId;
        Run("tap ProfileDisplayPic", "wait 2");
        // Expected back as "SLIMEKING": uppercased, with the space and "#" dropped.
        EditName("slime king#");
        Assert.Equal("Username Changed", PopupHeading);
        Assert.Equal(("SLIMEKING", "true"), (Me.Data["_username"], Me.Data["_username-changed"]));
        Assert.Equal("SLIMEKING" + Me.Data["_username-code"], Me.DisplayName);
        Assert.Equal(("SLIMEKING", 1), (Name, PlayerPrefs.GetInt("username-changes")));
        Relaunch();
        Until(() => UserTools.UserReady());
        Assert.Equal(id, PlayFabServer.LoggedIn.PlayFabId);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void ARudeOrTakenNameIsRefusedAndNotCounted()
    {
        // A second account claims SLIMEKING first, so the later "SlimeKing" collides once it is
        // uppercased.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "other", CreateAccount = true }, null, null);
        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "createUsername", FunctionParameter = new { username = "SLIMEKING" } }, null, null);
        SignInAsGuest();
        string name = Me.DisplayName;
        Run("tap ProfileDisplayPic", "wait 2");
        EditName("da mn99");
        Assert.Equal("NAUGHTY NAME", PopupHeading);
        // The popup stays open after a refusal, so the next name is typed straight in.
        Run("wait 1", "type Username SlimeKing", "tap Submit", "wait 2");
        Assert.Equal("Username Taken", PopupHeading);
        Assert.Equal(name, Me.DisplayName);
        // Refused names never create the counter, and Submit stays on screen.
        Assert.False(PlayerPrefs.HasKey("username-changes"));
        Assert.True(GameObject.Find("Submit") != null);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void AfterTheThirdChangeTheNameCanNoLongerBeEdited()
    {
        SignInAsGuest();
        // Presetting the counter to 2 makes the next edit the third.
        PlayerPrefs.SetInt("username-changes", 2);
        Run("tap ProfileDisplayPic", "wait 2");
        EditName("THIRDNAME");
        Assert.Equal(3, PlayerPrefs.GetInt("username-changes"));
        // Going home and reopening rebuilds the profile with the new count.
        Run("wait 1", "tap HomeButton", "wait 2", "tap ProfileDisplayPic", "wait 2");
        Assert.False(Find<InputField>("Username").interactable);
        Run("tap EditUsername", "wait 1", "tap Canvas/EditProfilePopup(Clone)/EditUsername", "wait 1");
        Assert.Null(GameObject.Find("Submit"));
        Assert.Equal("THIRDNAME", Me.Data["_username"]);
        Assert.Empty(Said);
    }
}
