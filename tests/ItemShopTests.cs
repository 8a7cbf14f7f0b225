/*
 * Buys shields and magnets in the item shop with 5000 coins. After each purchase it checks the
 * price text, the owned-count text with its plural, and the server's balance and counts.
 */
using UnityEngine.UI;
using Xunit;

public class ItemShopTests : HostTest
{
    [Fact]
    public void ShieldsAndMagnetsAreBoughtWithCoinsOneAtATime()
    {
        SignInAsGuest();
        GiveCoins(5000);
        Run("wait 0.5", "tap ShopButton");
        Until(() => Scene == "Shop");
        Run("wait 1", "tap ShopItemsButton");
        Until(() => Scene == "ShopItems" && ShopManager.Instance != null);
        Run("wait 1");
        Assert.Equal(("1,500", "You own 0 shields"), (Find<Text>("Price").text, Find<Text>("QtyOwned").text));
        // Two quick taps buy only one shield, leaving 3500, so a tap while a purchase is pending
        // buys nothing.
        Run("tap PurchaseButton", "tap PurchaseButton", "wait 1");
        Assert.Equal((3500, 1), (Me.Currency("SC"), Me.ItemCount("shield")));
        Assert.Equal("You own 1 shield", Find<Text>("QtyOwned").text);
        Run("wait 1.5", "tap MagnetItem", "tap PurchaseButton", "wait 2.5");
        Assert.Equal((2000, 1), (Me.Currency("SC"), Me.ItemCount("magnet")));
        Assert.Equal("You own 1 magnet", Find<Text>("QtyOwned").text);
        // A second shield leaves 500; switching items refreshes the owned text to the plural.
        Run("tap ShieldItem", "tap PurchaseButton", "wait 2.5", "tap MagnetItem", "tap ShieldItem");
        Assert.Equal((500, 2), (Me.Currency("SC"), Me.ItemCount("shield")));
        Assert.Equal("You own 2 shields", Find<Text>("QtyOwned").text);
        NoErrors();
    }
}
