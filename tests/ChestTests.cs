using System.Collections.Generic;
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ChestTests : HostTest
{
    /// <summary>
    /// Sets the coins and waits for the game to read them, then opens the chest shop and lets it
    /// settle.
    /// </summary>
    void Give(int coins)
    {
        GiveCoins(coins);
        Run("wait 0.5", "tap ChestsButton");
        Until(() => Scene == "ShopChests" && ShopManager.Instance != null);
        Run("wait 1");
    }

    // On the chest scene just loaded, before its roll: only the given loot can be won (one unit of weight, so the pick must reach the first slot).
    static void OnlyWin(string id)
    {
        // Every loot entry is visited, so any id other than the given one gets weight zero.
        foreach (var l in ShopManager.Instance.Loot) l.GetComponent<_Data>().Percent = l.GetComponent<_Data>().ID == id ? 1 : 0;
    }

    static _Data Prize => ShopManager.Instance.GetCurrentPrize().GetComponent<_Data>();

    [Fact]
    public void AChestBoughtWithCoinsIsOpenedAndItsCoinPrizeClaimed()
    {
        SignInAsGuest();
        Give(5000);
        Run("tap OneChest", "tap PurchaseButton", "wait 2.5");
        // 5000 coins buy exactly one chest and leave nothing.
        Assert.Equal((0, 1), (Me.Currency("SC"), Me.ItemCount("chest")));
        Assert.Equal("You own 1 chest", Find<Text>("QtyOwned").text);
        Run("tap OwnedChests", "tap OpenChestButton");
        Until(() => Scene == "OpenChest" && ShopManager.Instance != null);
        // Only medium-coins can be drawn, so the prize is 1000 to 4999 coins; the balance was
        // zero, so claiming sets it to exactly that.
        OnlyWin("medium-coins");
        Run("wait 8");
        Assert.Equal(0, Me.ItemCount("chest"));
        Assert.Equal("medium-coins", Prize.ID);
        Assert.InRange(Prize.Qty, 1000, 4999);
        Run("tap ClaimButton2", "wait 1");
        Assert.Equal(Prize.Qty, Me.Currency("SC"));
        Run("tap BackToChestsButton");
        Until(() => Scene == "ShopChests");
        NoErrors();
    }

    [Fact]
    public void TenChestsAreBoughtAsOneBundle()
    {
        SignInAsGuest();
        Give(40000);
        Run("tap OneChest", "tap TenChests", "wait 1");
        // Ten chests are priced at 40,000 and take the whole balance.
        Assert.Equal("40,000", Find<Text>("Price").text);
        Run("tap PurchaseButton", "wait 2");
        Assert.Equal((0, 10), (Me.Currency("SC"), Me.ItemCount("chest")));
        Assert.True(GameObject.Find("OpenChestButton") != null);
        Assert.Equal("You own 10 chests", Find<Text>("QtyOwned").text);
        NoErrors();
    }

    [Fact]
    public void EachPrizeIsGrantedAsWhatItIs()
    {
        SignInAsGuest();
        int items = Me.Inventory.Count;
        // The corrupt prize shows no claim button, so that round leaves by the back button.
        foreach (var (id, claim) in new[] { ("shield", "ClaimButton"), ("gold_fuel_tank", "ClaimButton"), ("ghost", "ClaimButton"), ("corrupt", "BackToChestsButton") })
        {
            SceneManager.LoadScene("OpenChest");
            Until(() => Scene == "OpenChest" && ShopManager.Instance != null);
            OnlyWin(id);
            Run("wait 8");
            Assert.Equal(claim == "ClaimButton", GameObject.Find("ClaimButton") != null);
            Run("tap " + claim);
            Until(() => Scene == "ShopChests");
            Run("wait 2");
        }
        // The silver tank is never drawn yet is owned, so a prize also grants it; corrupt adds
        // nothing, which leaves four new entries and the ghost skin worn.
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { "shield", "silver_fuel_tank", "gold_fuel_tank", "ghost" }.Select(Me.ItemCount));
        Assert.Equal(items + 4, Me.Inventory.Count);
        Assert.Equal("ghost", SkinManager.Instance.GetCurrentSkinName());
        NoErrors();
    }

    [Fact]
    public void LootIsDrawnByWeightAndNeverAnOwnedSkinOrTank()
    {
        SignInAsGuest();
        var owned = new[] { "ghost", "skull", "silver_fuel_tank", "gold_fuel_tank" };
        // Skins and tanks the player already owns; each instance id reuses the item id.
        foreach (var id in owned) Me.Inventory.Add(new Item { ItemId = id, ItemClass = id.Contains("tank") ? "upgrade" : "skin", ItemInstanceId = id });
        UserTools.UpdateLocalInventory();
        Run("wait 0.5");
        var won = new List<string>();
        // 60 fresh rolls with the default weights; in each one, no loot object may carry an owned
        // id.
        for (int i = 0; i < 60; i++)
        {
            SceneManager.LoadScene("OpenChest");
            Run("wait 0.05");
            won.Add(Prize.ID);
            Assert.Empty(Object.FindObjectsOfType<_Data>().Select(d => d.ID).Intersect(owned));
        }
        // Over the 60 draws, small-coins must come up more than four times as often as
        // large-coins.
        Assert.True(won.Count(w => w == "small-coins") > 4 * won.Count(w => w == "large-coins"));
        NoErrors();
    }
}
