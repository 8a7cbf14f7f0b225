/*
 * Checks the Passport login flow through the main canvas: the login panel and its PKCE button, the
 * session restored on relaunch, logout, the user panel fed by PassportAuthManager, and the failure
 * path when no Passport exists. Canvas finds the object tagged MainUI and Get looks up a named
 * component under it, so every lookup sees the current scene. For the same reason the panel is
 * fetched again after a Relaunch.
 */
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

    [Fact]
    public void PopupLogsInWithPKCEIsRememberedAndLogsOut()
    {
        Host.Boot();
        Run("wait 0.5");
        var panel = Get<Image>("Panel").gameObject;
        Assert.False(panel.activeSelf);
        Assert.Equal("Ready to login", Get<Text>("Status").text);

        Run("tap PassportButton", "wait 0.1");
        // A tenth of a second in, the panel is still scaling up, so its scale lies strictly
        // between none and full.
        Assert.InRange(panel.transform.localScale.x, 0.1f, 0.99f);
        Run("wait 0.3", "tap PKCELoginButton");
        // While the login runs, the spinner shows and both the login and logout buttons are
        // locked.
        Assert.True(Get<Image>("Spinner").gameObject.activeSelf && !Get<Button>("PKCELoginButton").interactable && !Get<Button>("PassportLogoutButton").interactable);
        Run("wait 0.5");
        Assert.Equal("Login successful!", Get<Text>("Status").text);
        Assert.True(Get<RectTransform>("LoggedIn").gameObject.activeSelf && !Get<RectTransform>("LoginButtons").gameObject.activeSelf);
        // Two seconds after success the panel closes by itself and hides the spinner.
        Run("wait 2");
        Assert.False(panel.activeSelf || Get<Image>("Spinner").gameObject.activeSelf);

        // A fresh launch restores the saved session without any tap.
        Relaunch();
        Run("wait 0.5");
        // Relaunch builds a new scene, so the panel reference held from before would no longer
        // point at the shown panel.
        panel = Get<Image>("Panel").gameObject;
        Assert.Equal("Logged in automatically", Get<Text>("Status").text);
        Assert.Equal("✓ Logged into Passport", Get<Text>("UserStatus").text);
        Run("tap PassportButton", "wait 0.5", "tap PassportLogoutButton", "wait 0.5");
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
        var auth = (PassportAuthManager)Comp(Root("PassportAuth:PassportAuthManager"), ":PassportAuthManager");
        // The Passport appears some time after boot. The manager is handed it before logging in,
        // so the session exists before the relaunch whose user panel reads it.
        Until(() => PassportBootstrap.GetPassport() != null);
        auth.passport = PassportBootstrap.GetPassport();
        auth.LoginAsync();
        Run("wait 0.5");
        Relaunch();
        bool LoggedIn() => Get<Button>("UserLogoutButton").gameObject.activeSelf && Get<Transform>("UserInfo").gameObject.activeSelf && !Get<Button>("UserLoginButton").gameObject.activeSelf;
        Run("wait 0.5");
        Assert.True(LoggedIn());
        // With no user details in the session, the email line shows this fallback text.
        Assert.Equal("User authenticated (info not available)", Get<Text>("Email").text);
        Run("tap UserLogoutButton", "wait 0.5");
        Assert.True(Get<Button>("UserLoginButton").gameObject.activeSelf && !Get<Button>("UserLogoutButton").gameObject.activeSelf && !Get<Transform>("UserInfo").gameObject.activeSelf);
        // After logout the address line falls back to No address.
        Assert.Equal("No address", Get<Text>("Address").text);
        Run("tap UserLoginButton", "wait 0.5");
        Assert.True(LoggedIn());
        NoErrors();
    }

    [Fact]
    public void WithoutAPassportLoginsFailAndCanBeTriedAgain()
    {
        // Debug output is redirected before boot, so every log line of the run is captured.
        var log = new StringWriter();
        Debug.Output = log;
        Host.Boot();
        // Blanking clientId right after boot leaves the bootstrap without a Passport, as the
        // following Null check confirms.
        Fields(Object.FindObjectOfType<PassportBootstrap>(), "clientId", " ");
        var auth = (PassportAuthManager)Comp(Root("PassportAuth:PassportAuthManager"), ":PassportAuthManager");
        Run("wait 0.5");
        Assert.Null(PassportBootstrap.GetPassport());
        Run("tap PassportButton", "wait 0.5", "tap PKCELoginButton", "wait 0.5");
        Assert.StartsWith("Login failed:", Get<Text>("Status").text);
        // A failed login puts the panel back as it was: buttons shown and enabled, spinner hidden.
        Assert.True(Get<RectTransform>("LoginButtons").gameObject.activeSelf && Get<Button>("PKCELoginButton").interactable && !Get<Image>("Spinner").gameObject.activeSelf);
        auth.LoginAsync();
        auth.LoginAsync();
        // Splitting on the message gives one more piece than there are occurrences, so 3 pieces
        // mean 2 failures. A total of 2 shows that each direct call logs once and the earlier tap
        // through the panel logged none of these lines.
        Assert.Equal(2, log.ToString().Split("[PassportAuth] Login failed").Length - 1);
        // A deep link with the callback scheme is logged as received even without a Passport.
        Application.ActivateDeepLink("app://authcallback?code=1");
        Assert.Contains("[PassportAuth] Deep link: app://authcallback?code=1", log.ToString());
        // The one error: the user panel's first refresh, as it needs a Passport (see PassportUserManager.Start).
        Assert.Contains("PassportUserManager.UpdateUI", Assert.Single(PlayerLoop.Errors).StackTrace);
    }
}
