/*
 * Tests the shiny wheel offered after buying the anko skin. BuyAnko signs in and sets
 * PlayFabServer.ShinyChance to 1 for a sure win or 0 for a sure loss. It then funds the account
 * and buys anko. Each test then taps the wheel's buttons and checks the account's shinySkins data
 * and SC balance, PlayerPrefs and the material on the selected skin.
 */
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShinyTests : HostTest
{
    // Signs in with the coins given, buys anko in the shop and waits for its shiny wheel.
    void BuyAnko(int coins, double shinyChance)
    {
        SignInAsGuest();
        PlayFabServer.ShinyChance = shinyChance;
        GiveCoins(coins);
        Run("wait 0.5", "tap ShopButton");
        Until(() => Scene == "Shop" && ShopManager.Instance != null);
        Run("wait 1", "tap atsu(Clone)", "tap nami(Clone)", "tap moku(Clone)", "tap anko(Clone)", "tap PurchaseButton", "wait 2.5");
        Assert.True(Shown("SpinButton"));
    }

    static bool Shown(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// Empty when the account has no shinySkins entry. The tests expect values such as
    /// anko|0|false, whose middle number goes from 0 to 1 after one paid retry.
    /// </summary>
    static string Shiny => Me.Data.TryGetValue("shinySkins", out var v) ? v : "";
    /// <summary>
    /// Unity gives an instantiated material an ' (Instance)' suffix, which is stripped so the plain
    /// material name can be compared.
    /// </summary>
    static string Material => ShopManager.Instance.GetSelectedSkinObject().GetComponent<SpriteRenderer>().material.name.Replace(" (Instance)", "");

    [Fact]
    public void AWinningSpinIsFreeAndMakesTheSkinShinyWhichTheSparklyButtonTurnsOffAndOn()
    {
        BuyAnko(10000, 1);
        Run("tap SpinButton", "wait 7");
        // 10,000 coins less the 10,000 price leaves 0, so the winning spin itself charged nothing.
        Assert.Equal(("anko|0|true", 0), (Shiny, Me.Currency("SC")));
        Assert.Equal("true", PlayerPrefs.GetString("anko-shiny-enabled"));
        Assert.True(Shown("SparklyButton") && !Shown("NoSparklyButton"));
        Assert.True(!Shown("ShinyPopup(Clone)") && Material == "Shiny");
        Run("tap SparklyButton");
        Assert.Equal(("false", "Sprites-Default"), (PlayerPrefs.GetString("anko-shiny-enabled"), Material));
        Run("tap SparklyButton");
        Assert.Equal(("true", "Shiny"), (PlayerPrefs.GetString("anko-shiny-enabled"), Material));
        NoErrors();
    }

    [Fact]
    public void ALosingSpinOffersRetriesThatCostTwiceAsMuchEachTimeUntilTheCoinsRunShort()
    {
        BuyAnko(11000, 0);
        Run("tap SpinButton", "wait 6");
        // 11,000 less the 10,000 price leaves 1,000. The first retry costs 500 and leaves 500. The
        // next costs 1,000, which 500 cannot cover, so the balance stays and GetCoinsPopup opens.
        Assert.Equal(("anko|0|false", 1000), (Shiny, Me.Currency("SC")));
        Assert.Equal("500", Find<Text>("RetryCost").text);
        Assert.True(Shown("RetryButton") && Shown("CharmButton") && Shown("GiveUpButton"));
        Run("tap RetryButton", "wait 6");
        Assert.Equal(("anko|1|false", 500), (Shiny, Me.Currency("SC")));
        Assert.Equal("1,000", Find<Text>("RetryCost").text);
        Run("tap RetryButton", "wait 2");
        Assert.Equal(("anko|1|false", 500), (Shiny, Me.Currency("SC")));
        Assert.True(Shown("GetCoinsPopup(Clone)"));
        Assert.Equal("Sprites-Default", Material);
        NoErrors();
    }

    [Fact]
    public void TheCharmButtonLeadsToTheItemsShopWithoutACharmAndMakesTheSkinShinyWithOne()
    {
        BuyAnko(10000, 0);
        Run("tap SpinButton", "wait 6", "tap CharmButton", "wait 1");
        Assert.Equal("ShopItems", Scene);
        PlayFabServer.CreditPaidItem(UserTools.PlayFabID, "shiny-charm");
        UserTools.UpdateLocalInventory();
        Run("wait 0.5", "tap ShopSkinsButton");
        Until(() => Scene == "Shop" && ShopManager.Instance != null);
        // Back in the skin shop, NoSparklyButton reopens the retry offer, still priced at 500.
        Run("wait 1", "tap NoSparklyButton", "wait 1");
        Assert.Equal("500", Find<Text>("RetryCost").text);
        Run("tap CharmButton", "wait 2");
        // The charm makes anko shiny with the retry count still 0 and uses up the single charm.
        Assert.Equal(("anko|0|true", 0), (Shiny, Me.ItemCount("shiny-charm")));
        Assert.True(Shown("SparklyButton"));
        Assert.Equal("Shiny", Material);
        NoErrors();
    }
}
