/*
 * Checks Home: the worn skin read at launch, mute kept across relaunches, the buttons that need a
 * signed-in player, the coin counter format and coin purchases. Shown checks an element's own
 * active flag, not whether its parents are active.
 */
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HomeTests : HostTest
{
    static bool Shown(string name) => Find<RectTransform>(name).gameObject.activeSelf;

    [Fact]
    public void HomeShowsTheCurrentSkinAndMuteIsKeptAcrossLaunches()
    {
        SignInAsGuest();
        // The skin is added on the server and named current before the relaunch, so Home's player
        // loads it.
        Me.Inventory.Add(new Item { ItemId = "cat", ItemInstanceId = "C1", ItemClass = "skin" });
        PlayerPrefs.SetString("current-skin-name", "cat");
        Relaunch();
        Until(() => UserTools.UserReady() && GameObject.FindGameObjectWithTag("Player") != null);
        Assert.Equal("cat", GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().ItemID);

        Run("wait 2", "tap Sound");
        Assert.True(Shown("Mute") && !Shown("Sound"));
        Assert.All(AudioManager.Instance.sounds, s => Assert.True(s.source.mute));
        // A relaunch keeps the prefs file and the server, and mute survives it.
        Relaunch();
        Run("wait 5");
        Assert.True(Shown("Mute") && !Shown("Sound"));
        Assert.All(AudioManager.Instance.sounds, s => Assert.True(s.source.mute));
        Run("tap Mute");
        Assert.True(Shown("Sound"));
        Assert.All(AudioManager.Instance.sounds, s => Assert.False(s.source.mute));
        NoErrors();
    }

    [Fact]
    public void ShopQuestsLeaderboardAndChestsOpenOnlyForASignedInPlayer()
    {
        var buttons = new[] { ("ShopButton", "Shop"), ("QuestsButton", "Quests"), ("LeaderboardButton", "Leaderboard"), ("ChestsButton", "ShopChests") };
        // Booted without signing in, every guarded button keeps Home and shows the offline popup
        // instead.
        Host.Boot();
        Run("wait 2");
        foreach (var (button, _) in buttons)
        {
            Run("tap " + button, "wait 1");
            Assert.Equal("Home", Scene);
            Assert.True(UIManager.Instance.OfflinePopup.activeSelf, button);
            Run("tap OfflineOkButton", "wait 1");
        }
        Run("wait 1", "tap NextButton", "tap SkipButton");
        Until(() => UserTools.UserReady());
        Run("wait 1", "tap RaidenSelectButton", "wait 3");
        // After the guest sign-in each button opens its scene; Home is loaded directly between
        // buttons.
        foreach (var (button, scene) in buttons)
        {
            Run("tap " + button, "wait 1");
            Assert.Equal(scene, Scene);
            SceneManager.LoadScene("Home");
            Run("wait 2");
        }
        NoErrors();
    }

    [Fact]
    public void TheCoinCounterShowsThousandsSeparators()
    {
        SignInAsGuest();
        GiveCoins(1234567);
        Run("wait 0.1");
        Assert.Equal("1,234,567", Find<Text>("CoinCount").text);
    }

    [Fact]
    public void APurchaseFailsWithTooFewCoinsAndSucceedsWithEnough()
    {
        SignInAsGuest();
        var button = Find<Button>("ShopButton");
        // 1499 is one short of the magnet's price, so PurchaseItem returns false and offers coins;
        // 1500 buys it and leaves zero.
        GiveCoins(1499);
        Assert.False(UserTools.PurchaseItem("magnet", button));
        Run("wait 1");
        Assert.True(UIManager.Instance.GetCoinsPopup.activeSelf);
        Assert.Equal(0, Me.ItemCount("magnet"));

        GiveCoins(1500);
        Assert.True(UserTools.PurchaseItem("magnet", button));
        // PurchaseItem returns before the grant, so the local count is waited on.
        Until(() => UserTools.GetItemCount("magnet") == 1);
        Assert.Equal(1, Me.ItemCount("magnet"));
        Assert.Equal(0, Me.Currency("SC"));
        Assert.Equal(0, UserTools.Coins);
    }
}
