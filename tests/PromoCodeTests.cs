/*
 * Redeems promo codes through the code popup on the settings screen and checks the account
 * balance, the inventory and the popups that follow. Redeem always starts from the settings
 * button, so a test closes the popups it left open before redeeming again.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PromoCodeTests : HostTest
{
    void Redeem(string code) => Run("tap SettingsButton", "wait 1", "tap CodesButton", "wait 1", "type InputField " + code, "tap SubmitCode", "wait 1");

    [Fact]
    public void AnAcceptedCodeGrantsItsRewardOnce()
    {
        SignInAsGuest();
        int coins = Me.Currency("SC");
        // stars5 adds 5000 SC, shown as 5,000 Lucky Stars, on the server and in the game.
        Redeem("stars5");
        Assert.Equal(coins + 5000, Me.Currency("SC"));
        Assert.Equal("5,000 Lucky Stars", Find<Text>("ItemText").text);
        Assert.True(GameObject.Find("CodeSuccessPopup(Clone)") != null);
        Assert.Equal(coins + 5000, UserTools.Coins);

        Run("tap Canvas/CodeSuccessPopup(Clone)/CloseButton", "wait 2");
        Assert.Equal("Home", Scene);
        // The same letters in another case and with a space add nothing the second time, and the
        // field is emptied all the same.
        Redeem("STA RS5");
        Assert.Equal(coins + 5000, Me.Currency("SC"));
        Assert.Equal("", Find<InputField>("InputField").text);
        NoErrors();
    }

    [Fact]
    public void UnknownAndShortCodesAreRefused()
    {
        SignInAsGuest();
        int coins = Me.Currency("SC");
        // One code is an unknown six-letter code and the other has five letters. Both end with the
        // field empty, the spinner off and no success popup.
        foreach (var code in new[] { "NOPE12", "STARS" })
        {
            Redeem(code);
            Assert.Equal("", Find<InputField>("InputField").text);
            Assert.False(Find<Image>("SubmitLoading").gameObject.activeSelf);
            Assert.Null(GameObject.Find("CodeSuccessPopup(Clone)"));
            Run("tap Canvas/CodesPopup(Clone)/CloseButton", "tap Canvas/SettingsPopup(Clone)/CloseButton", "wait 1");
        }
        Assert.Equal(coins, Me.Currency("SC"));
        NoErrors();
    }

    [Fact]
    public void ASkinCodeEquipsTheSkinAndOpensMySkins()
    {
        SignInAsGuest();
        // The skin code adds one cat item and equips it, and closing the popup leads to MySkins.
        Redeem("CATCAT");
        Assert.Equal(1, Me.ItemCount("cat"));
        Assert.Equal("cat", PlayerPrefs.GetString("current-skin-name"));
        Assert.Equal("Cat Skin", Find<Text>("ItemText").text);
        Run("tap Canvas/CodeSuccessPopup(Clone)/CloseButton", "wait 2");
        Assert.Equal("MySkins", Scene);
    }
}
