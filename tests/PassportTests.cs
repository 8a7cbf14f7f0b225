using System.IO;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Example.Kit;

public class PassportTests : HostTest
{
    static GameObject Canvas => GameObject.FindGameObjectWithTag("MainUI");
    static T Get<T>(string name) where T : Component => GameTools.GetComponentByName<T>(Canvas, name);

    // Not in any scene: the boot scene would hold the bootstrap as a root object and the popup on its canvas.
    static PassportBootstrap AddBootstrap() => (PassportBootstrap)Comp(Root("PassportBootstrap:PassportBootstrap"), ":PassportBootstrap");

    static PassportLoginPopup AddLoginPopup()
    {
        var root = Build(Add(Canvas, "PassportLogin:PassportLoginPopup"), S("Panel:Image", "Panel/Status:Text", "Panel/UserStatus:Text", "Panel/Spinner:Image -",
            Buttons("Panel/LoginButtons/PKCELoginButton", "Panel/LoginButtons/DeviceCodeLoginButton", "Panel/LoggedIn/PassportLogoutButton", "Panel/PassportCloseButton")));
        return Fields(root.GetComponent<PassportLoginPopup>(), "popupPanel", Kit.Get(root, "Panel"), "pkceLoginButton", Kit.Get(root, "PKCELoginButton"),
            "deviceCodeLoginButton", Kit.Get(root, "DeviceCodeLoginButton"), "closeButton", Kit.Get(root, "PassportCloseButton"), "logoutButton", Kit.Get(root, "PassportLogoutButton"),
            "statusText", Kit.Get(root, "Status"), "userStatusText", Kit.Get(root, "UserStatus"), "loadingSpinner", Kit.Get(root, "Spinner"),
            "loginButtonsGroup", Kit.Get(root, "LoginButtons"), "loggedInGroup", Kit.Get(root, "LoggedIn"));
    }

    [Fact]
    public void PopupLogsInWithPKCEIsRememberedAndLogsOut()
    {
        Host.Boot();
        AddBootstrap();
        Until(() => PassportBootstrap.GetPassport() != null);
        var popup = AddLoginPopup();
        Run("wait 0.5");
        var panel = Get<Image>("Panel").gameObject;
        Assert.False(panel.activeSelf);
        Assert.Equal("Ready to login", Get<Text>("Status").text);

        popup.TogglePopup();
        Run("wait 0.1");
        Assert.InRange(panel.transform.localScale.x, 0.1f, 0.99f);
        Run("wait 0.3", "tap PKCELoginButton");
        Assert.True(Get<Image>("Spinner").gameObject.activeSelf && !Get<Button>("PKCELoginButton").interactable && !Get<Button>("PassportLogoutButton").interactable);
        Run("wait 0.5");
        Assert.Equal("Login successful!", Get<Text>("Status").text);
        Assert.True(Get<RectTransform>("LoggedIn").gameObject.activeSelf && !Get<RectTransform>("LoginButtons").gameObject.activeSelf);
        Run("wait 2");
        Assert.False(panel.activeSelf || Get<Image>("Spinner").gameObject.activeSelf);

        Relaunch();
        AddBootstrap();
        Until(() => PassportBootstrap.GetPassport() != null);
        popup = AddLoginPopup();
        Run("wait 0.5");
        panel = Get<Image>("Panel").gameObject;
        Assert.Equal("Logged in automatically", Get<Text>("Status").text);
        Assert.Equal("✓ Logged into Passport", Get<Text>("UserStatus").text);
        popup.TogglePopup();
        Run("wait 0.5", "tap PassportLogoutButton", "wait 0.5");
        Assert.Equal("Logged out successfully", Get<Text>("Status").text);
        Assert.True(Get<RectTransform>("LoginButtons").gameObject.activeSelf);
        Run("wait 1.5");
        Assert.False(panel.activeSelf);
        NoErrors();
    }

    [Fact]
    public void UserPanelShowsASessionStartedByTheAuthManagerAndFollowsLogoutAndLogin()
    {
        Host.Boot();
        AddBootstrap();
        var auth = (PassportAuthManager)Comp(Root("PassportAuth:PassportAuthManager"), ":PassportAuthManager");
        Until(() => PassportBootstrap.GetPassport() != null);
        auth.passport = PassportBootstrap.GetPassport();
        auth.LoginAsync();
        Run("wait 0.5");
        var root = Build(Add(Canvas, "PassportUser:PassportUserManager"), "LoginButton", "LogoutButton", "UserInfo", "UserInfo/Address:Text", "UserInfo/Email:Text");
        var panel = Fields(root.GetComponent<PassportUserManager>(), "loginButton", Kit.Get(root, "LoginButton"), "logoutButton", Kit.Get(root, "LogoutButton"),
            "userInfoPanel", Kit.Get(root, "UserInfo"), "userAddressText", Kit.Get(root, "Address"), "userEmailText", Kit.Get(root, "Email"));
        bool LoggedIn() => Kit.Get(root, "LogoutButton").activeSelf && Kit.Get(root, "UserInfo").activeSelf && !Kit.Get(root, "LoginButton").activeSelf;
        Run("wait 0.5");
        Assert.True(LoggedIn());
        Assert.Equal("User authenticated (info not available)", Get<Text>("Email").text);
        panel.Logout();
        Run("wait 0.5");
        Assert.True(Kit.Get(root, "LoginButton").activeSelf && !Kit.Get(root, "LogoutButton").activeSelf && !Kit.Get(root, "UserInfo").activeSelf);
        Assert.Equal("No address", Get<Text>("Address").text);
        panel.LoginWithPKCE();
        Run("wait 0.5");
        Assert.True(LoggedIn());
        NoErrors();
    }

    [Fact]
    public void WithoutAPassportLoginsFailAndCanBeTriedAgain()
    {
        var log = new StringWriter();
        Debug.Output = log;
        Host.Boot();
        Fields(AddBootstrap(), "clientId", " ");
        var auth = (PassportAuthManager)Comp(Root("PassportAuth:PassportAuthManager"), ":PassportAuthManager");
        var popup = AddLoginPopup();
        Run("wait 0.5");
        Assert.Null(PassportBootstrap.GetPassport());
        popup.ShowPopup();
        Run("wait 0.5", "tap PKCELoginButton", "wait 0.5");
        Assert.StartsWith("Login failed:", Get<Text>("Status").text);
        Assert.True(Get<RectTransform>("LoginButtons").gameObject.activeSelf && Get<Button>("PKCELoginButton").interactable && !Get<Image>("Spinner").gameObject.activeSelf);
        auth.LoginAsync();
        auth.LoginAsync();
        Assert.Equal(2, log.ToString().Split("[PassportAuth] Login failed").Length - 1);
        Application.ActivateDeepLink("app://authcallback?code=1");
        Assert.Contains("[PassportAuth] Deep link: app://authcallback?code=1", log.ToString());
        NoErrors();
    }
}
