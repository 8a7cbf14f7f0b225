/*
 * Covers purchases paid on pages opened outside the game. The tests tap through the shop or the
 * pass screen, read the last URL the app opened for the player's PlayFab ID and the item, then
 * credit the item with PlayFabServer.CreditPaidItem and wait for the game to pick the credit up.
 * Opening a page grants nothing by itself: balances, owned tanks and the pass change only after
 * the credit, and not at all once the waiting has run past its limit. OpenShop handles the scene
 * changes the shop tests share.
 */
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PaymentTests : HostTest
{
    void OpenShop(string nav, string scene)
    {
        // The first wait lets the Shop scene settle before the sub-page button is tapped; the last
        // one lets ShopManager fill the page.
        Run("tap ShopButton");
        Until(() => Scene == "Shop");
        Run("wait 1", "tap " + nav);
        Until(() => Scene == scene && ShopManager.Instance != null);
        Run("wait 1");
    }

    /// <summary>
    /// LastOrDefault gives null when nothing has been opened, so a Contains check against it fails
    /// instead of passing.
    /// </summary>
    static string Opened => Application.OpenedURLs.LastOrDefault();
    /// <summary>
    /// GameObject.Find only finds active objects, so a hit also means the object is shown.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void ACardPaymentOpensThePlayersPaymentPageAndTheStarsComeOnlyWithTheCredit()
    {
        SignInAsGuest();
        int coins = Me.Currency("SC");
        OpenShop("ShopCoinsButton", "ShopCoins");
        Run("tap PurchaseButton", "wait 1");
        Assert.True(Shown("PaymentMethodPopup(Clone)"));
        Run("tap CardButton");
        // The card page carries the PlayFab ID and the pack name joined by an underscore, as in
        // <id>_10000luckystars.
        Assert.Contains("client_reference_id=" + UserTools.PlayFabID + "_10000luckystars", Opened);
        // Thirty seconds without a credit leave the balance unchanged, both on the server and in
        // the game.
        Run("wait 30");
        Assert.Equal((coins, coins), (Me.Currency("SC"), UserTools.Coins));
        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "10000luckystars");
        // 5.5 seconds after the credit, the game has added the 10000 stars and redrawn the counter
        // with group separators.
        Run("wait 5.5");
        Assert.Equal(coins + 10000, UserTools.Coins);
        Assert.Equal((coins + 10000).ToString("n0"), Find<Text>("CoinCount").text);
        NoErrors();
    }

    [Fact]
    public void CryptoPaymentsNameThePlayerAndThePack()
    {
        SignInAsGuest();
        OpenShop("ShopCoinsButton", "ShopCoins");
        Run("tap Coins50k", "wait 1", "tap PurchaseButton", "wait 1", "tap CryptoButton", "wait 1");
        Assert.True(Shown("CryptoOptionsPopup(Clone)"));
        Run("tap CHMBPaymentButton");
        // Both crypto pages get the same query: the player, the pack name and its price, which is
        // 4.99 for the 50k pack.
        Assert.Contains("CHMB.html?playfab-id=" + UserTools.PlayFabID + "&item-name=50000luckystars&item-price=4.99", Opened);
        Run("tap USDCPaymentButton");
        Assert.Contains("USDC.html?playfab-id=" + UserTools.PlayFabID + "&item-name=50000luckystars&item-price=4.99", Opened);
        NoErrors();
    }

    [Fact]
    public void TheCharmAndTheJellyTanksArePaidOutsideAndAnOwnedTankIsNotSoldAgain()
    {
        SignInAsGuest();
        OpenShop("ShopItemsButton", "ShopItems");
        // Selecting the charm after another item shows its CHMB price, $7.49.
        Run("tap MagnetItem", "tap ShinyCharmItem", "wait 1");
        Assert.Equal("$7.49", GameTools.GetComponentByName<Text>(GameObject.Find("CHMBPurchaseButton"), "Price").text);
        Run("tap CHMBPurchaseButton");
        Assert.Contains("playfab-id=" + UserTools.PlayFabID + "&item-name=shiny-charm", Opened);
        Run("tap SilverTankItem", "wait 1", "tap CHMBPurchaseButton");
        Assert.Contains("playfab-id=" + UserTools.PlayFabID + "&item-name=silver_fuel_tank", Opened);
        Run("tap GoldTankItem", "wait 1");
        // The gold tank needs the silver one first, so only the disabled button shows.
        Assert.True(Shown("DisabledButton") && !Shown("CHMBPurchaseButton"));
        Assert.Equal("You must upgrade to the silver jelly tank first.", Find<Text>("SkinSubHeading").text);
        Run("wait 10");
        // Opening the pages granted nothing on the server.
        Assert.Equal(0, Me.ItemCount("shiny-charm") + Me.ItemCount("silver_fuel_tank"));

        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "silver_fuel_tank");
        Run("wait 5.5", "tap SilverTankItem", "wait 1");
        // Once credited, the silver tank is owned: it can't be bought again and its button reads
        // Owned, while the gold tank becomes purchasable.
        Assert.True(UserTools.HasFuelTankUpgrade("silver_fuel_tank"));
        Assert.True(Shown("DisabledButton") && !Shown("CHMBPurchaseButton"));
        Assert.Equal("Owned", Find<Button>("DisabledButton").GetComponentInChildren<Text>().text);
        Run("tap GoldTankItem", "wait 1");
        Assert.True(Shown("CHMBPurchaseButton") && !Shown("DisabledButton"));
        NoErrors();
    }

    [Fact]
    public void TheValleyPassIsPaidOutsideAndTakesHoldWhenCredited()
    {
        SignInAsGuest();
        // Each pass tier opens its own card page, with the tier in the item part of the ID.
        Run("tap GalacticPassButton", "wait 1", "tap JoinNowButton", "wait 1", "tap NoblePaymentButton", "wait 1", "tap CardButton");
        Assert.Contains("client_reference_id=" + UserTools.PlayFabID + "_valley-pass-noble", Opened);
        Run("wait 1", "tap CloseButton", "wait 1", "tap JoinNowButton", "wait 1", "tap GodPaymentButton", "wait 1", "tap CardButton");
        Assert.Contains("client_reference_id=" + UserTools.PlayFabID + "_valley-pass-god", Opened);
        Run("wait 10");
        // Ten seconds after both pages opened, no pass is held.
        Assert.False(UserTools.HasValleyPass());
        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "valley-pass-noble");
        Run("wait 5.5");
        // Crediting the noble tier alone is enough to hold the pass. It is also saved locally and
        // switches the pass screen to its active content.
        Assert.True(UserTools.HasValleyPass());
        Assert.Equal("true", PlayerPrefs.GetString("has-valley-pass"));
        Assert.True(Find<RectTransform>("ActiveContent").gameObject.activeSelf && !Find<RectTransform>("MainContent").gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void ThePaymentPollerGivesUpAfterTwoMinutes()
    {
        SignInAsGuest();
        int coins = UserTools.Coins;
        OpenShop("ShopCoinsButton", "ShopCoins");
        // The credit comes 125 seconds after the card page opened; arriving that late, it is not
        // picked up and the balance stays as it was.
        Run("tap PurchaseButton", "wait 1", "tap CardButton", "wait 125");
        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "10000luckystars");
        Run("wait 10");
        Assert.Equal(coins, UserTools.Coins);
        NoErrors();
    }
}
