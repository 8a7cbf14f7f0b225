/*
 * Checks the perks of the valley-pass-noble item. Pass credits the item on the server, and the
 * client sees it only after the inventory refresh inside Pass. Each test signs in, applies the
 * pass and then checks one perk: a coin multiplier, golden skins, chests or the daily reward.
 */
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class ValleyPassTests : HostTest
{
    // The pass bought on its outside page: credited by the test alone, then seen on the next inventory refresh.
    void Pass()
    {
        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "valley-pass-noble");
        // Without this refresh the client would not see the item it was just credited.
        UserTools.UpdateLocalInventory();
        Run("wait 0.5");
    }

    /// <summary>
    /// Spawns a coin on the player so it is collected at once, and returns the coins that one
    /// pickup added, which is the multiplier.
    /// </summary>
    int PickUpACoin()
    {
        var game = GameController.Instance;
        int before = game.CoinsCollected;
        UnityEngine.Object.Instantiate(game.Coin, game.Player.transform.position, Quaternion.identity);
        Run("wait 0.1");
        return game.CoinsCollected - before;
    }

    [Fact]
    public void AnOwnerPicksUpTwiceTheCoinsAndThriceWithALinkedNft()
    {
        SignInWithPassport();
        Pass();
        StartRun();
        // The badge object keeps the name x2Boost even when it later reads x3.
        var badge = Find<Text>("x2Boost(Clone)");
        Assert.Equal(("Coins", "x2"), (badge.transform.parent.name, badge.text));
        Assert.Equal(2, PickUpACoin());
        // Setting the linked NFT id raises the next pickup to 3 without a relaunch.
        PlayerPrefs.SetString("linked-nft-id", "7");
        Assert.Equal(3, PickUpACoin());

        // A linked NFT is kept with a wallet (Passport); the next scene's badges read x3.
        Relaunch();
        Until(() => UserTools.HasValleyPass());
        StartRun();
        Assert.Equal("x3", Find<Text>("x2Boost(Clone)").text);
        NoErrors();
    }

    [Fact]
    public void GoldenSkinsAreOwnedAndWornOnlyWithThePass()
    {
        SignInAsGuest();
        SkinManager.Instance.SetCurrentSkin("gold-shuttle");
        // Without the pass the gold skin request is refused and the current skin stays "raiden".
        Assert.Equal("raiden", SkinManager.Instance.GetCurrentSkinName());
        Pass();
        Assert.True(SkinManager.Instance.OwnsSkin("gold-shuttle"));
        // Once the pass arrives the gold skin is current with no new request, so the earlier
        // choice takes effect.
        Assert.Equal("gold-shuttle", SkinManager.Instance.GetCurrentSkinName());
        Run("tap ShopButton");
        Until(() => Scene == "Shop" && ShopManager.Instance != null);
        Run("wait 1");
        Assert.Equal("gold-shuttle", ShopManager.Instance.GetSelectedSkinID());
        Assert.True(GameObject.Find("Tick") != null && GameObject.Find("GalacticPass") == null);
        NoErrors();
    }

    [Fact]
    public void AnOwnerOpensChestsWithoutOwningOne()
    {
        SignInAsGuest();
        Pass();
        Run("tap ChestsButton");
        Until(() => Scene == "ShopChests" && ShopManager.Instance != null);
        Run("wait 1");
        // The carousel holds exactly one chest even though none is owned.
        Assert.Single(UnityEngine.Object.FindObjectOfType<HorizontalScrollSnap>().ChildObjects);
        Run("tap OpenChestButton");
        Until(() => Scene == "OpenChest");
        Run("wait 8");
        // Opening consumes no chest item, yet a prize is still chosen.
        Assert.Equal(0, Me.ItemCount("chest"));
        Assert.NotNull(ShopManager.Instance.GetCurrentPrize());
        NoErrors();
    }

    [Fact]
    public void AnOwnerGetsTheDailyRewardOfCoinsAndXp()
    {
        SignInAsGuest();
        int coins = Me.Currency("SC");
        Pass();
        // The 2500 coins show up both on the server and in the local count.
        Assert.Equal((coins + 2500, coins + 2500), (Me.Currency("SC"), UserTools.Coins));
        Assert.Equal(500f, RankManager.Instance.GetXP());
        NoErrors();
    }
}
