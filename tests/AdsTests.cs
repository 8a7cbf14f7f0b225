/*
 * Drives the ad flow through the host with a guest sign-in, idle simulated time and interstitial
 * requests whose callback is counted. Relaunches reuse the same PlayerPrefs and server account.
 * One test checks that remove-ads arrives only when the server credits it, and that it then hides
 * the banner and blocks interstitials. The other checks how long interstitials are held back
 * before and after the free-coins flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests : HostTest
{
    /// <summary>
    /// Incremented by the callback given to ShowInterstitial, so it counts the ads whose callback
    /// has run.
    /// </summary>
    int shown;
    void Interstitial() => AdTools.ShowInterstitial(() => shown++);
    static void Idle(float seconds) => PlayerLoop.Run(seconds, 2f);

    [Fact]
    public void RemoveAdsComesOnlyWithItsPaymentIsKeptFromTheInventoryAndStopsAds()
    {
        SignInAsGuest();
        Assert.True(AdTools.BannerShowing);
        // Tapping purchase alone grants nothing; the item count stays zero until the server
        // credits the paid item below.
        Run("tap RemoveAdsButton", "wait 0.5", "tap RemoveAdsPurchaseButton", "wait 1");
        Assert.Equal(0, Me.ItemCount("remove-ads"));
        PlayFab.StandIn.PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "remove-ads");
        Relaunch();
        Until(() => UserTools.UserReady());
        Run("wait 1");
        Assert.True(AdTools.AdsRemoved);
        Assert.False(AdTools.BannerShowing || Find<Button>("RemoveAdsButton").gameObject.activeSelf);
        // 400 idle seconds exceed every gap the other test shows, so only the removal can keep
        // this ad from showing.
        Idle(400f);
        Interstitial();
        Assert.False(AdTools.AdIsShowing());
        NoErrors();
    }

    [Fact]
    public void InterstitialsAreSpacedLongerForNewPlayers()
    {
        SignInAsGuest();
        // For a new player, 250 seconds is too short for an interstitial, but 310 in total (after
        // the next 60) is enough.
        Idle(250f);
        Interstitial();
        Assert.False(AdTools.AdIsShowing());
        Idle(60f);
        Interstitial();
        Assert.True(AdTools.AdIsShowing());
        Assert.False(AudioManager.Instance.IsPlaying("music-menu"));
        // The callback has not run 4.5 seconds after the ad starts but has by 5.5, so it fires
        // when the ad ends, not when it shows.
        Run("wait 4.5");
        Assert.Equal(0, shown);
        Run("wait 1");
        Assert.Equal(1, shown);

        // With free coins marked as received, the spacing after the relaunch is shorter: 70
        // seconds is too short, 84 is enough, and a request 5.5 seconds after an ad is refused.
        PlayerPrefs.SetString("received-free-coins", "true");
        Relaunch();
        Idle(70f);
        Interstitial();
        Assert.False(AdTools.AdIsShowing());
        Idle(14f);
        Interstitial();
        Assert.True(AdTools.AdIsShowing());
        Run("wait 5.5");
        Interstitial();
        Assert.False(AdTools.AdIsShowing());
        Assert.Equal(2, shown);
    }
}
