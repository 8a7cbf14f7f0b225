/*
 * Drives the skin shop: OpenShop taps ShopButton and waits for ShopManager before the tests act.
 * The tests buy anko with enough or too few coins, equip from MySkins and start a run, check what
 * each skin shows in place of a price, page through before a starter is picked, and check that
 * only an owned skin is worn. Results come from the account, PlayerPrefs, SkinManager and which
 * named objects are found.
 */
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class SkinShopTests : HostTest
{
    void OpenShop()
    {
        Run("tap ShopButton");
        Until(() => Scene == "Shop" && ShopManager.Instance != null);
        Run("wait 1");
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so this tells whether a named object is shown
    /// right now.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void ASkinBoughtWithCoinsIsOwnedAndEquippedAndItsShinyWheelOpens()
    {
        SignInAsGuest();
        GiveCoins(12000);
        Run("wait 0.5");
        OpenShop();
        Run("tap atsu(Clone)", "tap nami(Clone)", "tap moku(Clone)", "tap anko(Clone)");
        Assert.Equal("10,000", Find<Text>("Price").text);
        Run("tap PurchaseButton", "wait 1");
        // 12,000 coins less the 10,000 price leaves 2,000, with one anko owned.
        Assert.Equal((2000, 1), (Me.Currency("SC"), Me.ItemCount("anko")));
        Assert.Equal("anko", PlayerPrefs.GetString("current-skin-name"));
        Assert.Equal("2,000", Find<Text>("CoinCount").text);
        // The ShinyPopup appears after a delay: it is absent just after the purchase and present
        // one second later.
        Assert.True(Shown("Tick") && !Shown("ShinyPopup(Clone)"));
        Run("wait 1");
        Assert.True(Shown("ShinyPopup(Clone)"));
        NoErrors();
    }

    [Fact]
    public void ShortOfCoinsTheSkinIsNotSoldAndTheGetCoinsPopupOpens()
    {
        SignInAsGuest();
        // 9,999 is one coin short of the 10,000 price, so no coins are taken and the current skin
        // stays raiden.
        GiveCoins(9999);
        Run("wait 0.5");
        OpenShop();
        Run("tap atsu(Clone)", "tap nami(Clone)", "tap moku(Clone)", "tap anko(Clone)", "tap PurchaseButton", "wait 2");
        Assert.Equal((9999, 0), (Me.Currency("SC"), Me.ItemCount("anko")));
        Assert.Equal("raiden", SkinManager.Instance.GetCurrentSkinName());
        Assert.True(Shown("GetCoinsPopup(Clone)") && !Shown("ShinyPopup(Clone)"));
        NoErrors();
    }

    [Fact]
    public void MySkinsHoldsTheOwnedSkinsAndEquipsTheOneChosenThenPlaysIt()
    {
        SignInAsGuest();
        GiveCoins(10000);
        Run("wait 0.5");
        OpenShop();
        Run("tap atsu(Clone)", "tap nami(Clone)", "tap moku(Clone)", "tap anko(Clone)", "tap PurchaseButton", "wait 3");
        Run("tap MySkinsButton");
        Until(() => Scene == "MySkins" && ShopManager.Instance != null);
        Run("wait 1");
        // Puts raiden first whatever order FindObjectsOfType gives, since false sorts before true
        // and the key is false only for raiden.
        Assert.Equal(new[] { "raiden", "anko" }, Object.FindObjectsOfType<Player>().Select(p => p.ItemID).OrderBy(id => id != "raiden"));
        // Here PurchaseButton equips the selected skin on the first tap and starts a run on the
        // second.
        Run("tap raiden(Clone)", "tap PurchaseButton");
        Assert.Equal("raiden", PlayerPrefs.GetString("current-skin-name"));
        Run("tap PurchaseButton");
        Until(() => Scene == "Main" && GameController.Instance?.Player != null);
        Assert.Equal("raiden", GameController.Instance.Player.GetComponent<Player>().ItemID);
        NoErrors();
    }

    [Fact]
    public void SkinsGotOtherwiseShowTheWayToGetThemInsteadOfAPrice()
    {
        SignInAsGuest();
        OpenShop();
        foreach (var (skin, way) in new[] { ("atsu", "QuestSkinsButton"), ("nami", ""), ("moku", ""), ("anko", "PurchaseButton"), ("kaze", ""), ("denki-mi", ""), ("unicorn", ""),
            ("cat", "InstagramButton"), ("slime", "InviteButton"), ("pumpkin", "VideoSkinButton"), ("gold-shuttle", "GalacticPass"), ("ghost", "FoundInChestsButton") })
        {
            Run($"tap {skin}(Clone)");
            if (way == "") continue;
            // Only anko, the coin skin, may show PurchaseButton, and each skin with a way must
            // show that object. Skins with an empty way are tapped past without a check.
            Assert.True(way == "PurchaseButton" == Shown("PurchaseButton"), skin);
            Assert.True(Shown(way), skin);
        }
        Assert.Equal("0/" + AdTools.NumSkinVideoWatchesNeeded, GameTools.GetComponentByName<Text>(Find<Button>("VideoSkinButton").gameObject, "Price").text);
        NoErrors();
    }

    [Fact]
    public void OpenedBeforeAStarterIsPickedTheShopPagesPastItsEmptyPages()
    {
        SignInAtLaunch("SkipButton");
        Run("wait 1");
        OpenShop();
        // Skipping the starter leaves the first page without a Player. Tapping pages one to four
        // must still select anko and create no object named 'null'.
        var pages = Object.FindObjectOfType<HorizontalScrollSnap>().ChildObjects;
        Assert.Null(pages[0].GetComponentInChildren<Player>());
        for (int page = 1; page <= 4; page++)
        {
            EventSystem.Tap(pages[page]);
            Run("wait 0.5");
        }
        Assert.Equal("anko", ShopManager.Instance.GetSelectedSkinID());
        Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), g => g.name == "null");
        NoErrors();
    }

    [Fact]
    public void ASkinIsWornOnlyWhileOwned()
    {
        SignInAsGuest();
        // Asking for unowned anko leaves raiden worn. Once anko is in the inventory and refreshed,
        // anko is worn without a second call.
        SkinManager.Instance.SetCurrentSkin("anko");
        Assert.Equal("raiden", SkinManager.Instance.GetCurrentSkinName());
        Me.Inventory.Add(new Item { ItemId = "anko", ItemClass = "skin", ItemInstanceId = "anko-1" });
        UserTools.UpdateLocalInventory();
        Run("wait 0.5");
        Assert.Equal("anko", SkinManager.Instance.GetCurrentSkinName());
    }
}
