/*
 * Tests reading CHMB balances and NFTs from wallet addresses, and linking an NFT as the profile
 * picture. The fixed addresses each map to an expected balance. SignInWithWallet waits for the
 * balance read, OpenTheGallery fills the link popup, and Gallery collects its entries. The linking
 * tests then check PlayerPrefs, the server account's Internal data and Friendships, and the
 * visible UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WalletTests : HostTest
{
    /// <summary>
    /// Expected balances are 2500 for Rich, 150 for Part (which holds 150.5, as the node check
    /// logs) and 0 for NoChmb.
    /// </summary>
    const string Rich = "0x5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e", Part = "0x1234567890abcdef1234567890abcdef12345678", NoChmb = "0x0000000000000000000000000000000000000e0e";

    // A first launch signed in with Passport, once its linked wallet (the ledger's richest) has been read.
    void SignInWithWallet()
    {
        SignInWithPassport();
        // A balance above zero shows the linked wallet has been read.
        Until(() => UserTools.WalletCHMB > 0);
    }

    // The profile's edit popup opens the link popup, whose refresh fills the gallery from the wallet.
    void OpenTheGallery()
    {
        Run("tap ProfileDisplayPic", "wait 2", "tap EditUsername", "wait 1", "tap LinkNFT", "wait 1", "tap RefreshButton");
        Until(() => Gallery().Count == 2);
    }

    /// <summary>
    /// Passing true includes inactive children, so hidden entries are counted too.
    /// </summary>
    static List<_Data> Gallery() => GameTools.GetComponentByName<RectTransform>(UIManager.Instance.LinkNFTPopup, "Content").GetComponentsInChildren<_Data>(true).ToList();

    [Fact]
    public void APassportSignInShowsTheLinkedWalletsWholeChmb()
    {
        SignInWithWallet();
        Assert.Equal(Rich, PlayerPrefs.GetString("passport-external-wallet"));
        Assert.Equal(2500f, UserTools.WalletCHMB);
        Run("wait 3", "tap CHMBCountButton", "wait 1");
        // The whole balance is shown with a thousands separator.
        Assert.Equal("Your Wallet: 2,500", Find<Text>("BalanceWhite").text);
        NoErrors();
    }

    [Fact]
    public void BalancesAreTruncatedToWholeChmbAndZeroWithoutChmbOrAnswer()
    {
        Host.Boot();
        // A malformed address and a wallet with no CHMB both give 0, and Part's 150.5 is truncated
        // to 150.
        foreach (var (wallet, chmb) in new[] { (NoChmb, 0f), ("0xbad", 0f), (Rich, 2500f), (Part, 150f) })
        {
            var balance = MoralisAPI.GetCHMBWalletBalance(wallet);
            Until(() => balance.IsCompleted);
            Assert.Equal(chmb, balance.Result);
        }
    }

    [Fact]
    public void TheBscNodeCheckLogsTheWalletsChmb()
    {
        var logs = new List<string>();
        Action<string, string, LogType> log = (m, s, t) => logs.Add(m);
        // The handler is removed in finally so later tests do not keep collecting log messages.
        Application.logMessageReceived += log;
        try
        {
            var check = new GameObject("Balance").AddComponent<TokenBalanceCoroutine>();
            check.CheckBalance(Rich);
            check.CheckBalance(Part);
            Until(() => logs.Count(l => l.StartsWith("CHMB Balance")) == 2);
            Assert.Contains(string.Format("CHMB Balance: {0}", 2500.0), logs);
            // Unlike MoralisAPI, the node check logs the unrounded 150.5.
            Assert.Contains(string.Format("CHMB Balance: {0}", 150.5), logs);
        }
        finally { Application.logMessageReceived -= log; }
    }

    [Fact]
    public void AnNftIsLinkedAsTheProfilePictureAndUnlinked()
    {
        SignInWithWallet();
        OpenTheGallery();
        var nfts = Gallery();
        Assert.Equal(new[] { "1024", "77" }, nfts.Select(n => n.ID));
        // The fields are image, "Shiny", "Large" and a flag. The flag reads "false" here and
        // "true" for the chest NFT 77.
        Assert.Equal(new[] { "https://nft.example/img/friend-1024.png", "Shiny", "Large", "false" }, nfts[0].OtherData);
        Assert.Equal("true", nfts[1].OtherData[3]);
        // Waits for every image to load before tapping.
        Until(() => nfts.All(n => GameTools.GetComponentByName<Image>(n.gameObject, "NFTImage").sprite != null));
        // Tapping by name hits the first entry, 1024.
        Run("tap NFTItem(Clone)", "tap LinkButton", "wait 2");
        Assert.Equal(("1024", "https://nft.example/img/friend-1024.png", "true", "Large"), (PlayerPrefs.GetString("linked-nft-id"),
            PlayerPrefs.GetString("linked-nft-img"), PlayerPrefs.GetString("linked-nft-shiny"), PlayerPrefs.GetString("linked-nft-size")));
        var account = PlayFabServer.LoggedIn;
        Assert.Equal("1024", account.Internal["linkedNft"]);
        // Linking starts the friendship at 0.
        Assert.Equal(0, account.Friendships["1024"]);
        Until(() => RankManager.Instance.LinkedNFTSprite != null);
        Assert.Same(RankManager.Instance.LinkedNFTSprite, Find<SpriteRenderer>("ProfileChumbi").sprite);

        Run("tap ProfileDisplayPic", "wait 1", "tap UnlinkButton", "wait 2");
        Assert.False(PlayerPrefs.HasKey("linked-nft-id") || PlayerPrefs.HasKey("linked-nft-img"));
        Assert.False(account.Internal.ContainsKey("linkedNft"));
        Assert.Equal("Profile", Scene);
        NoErrors();
    }

    [Fact]
    public void FriendshipWithTheLinkedNftGrowsOnEachDayOfPlay()
    {
        SignInWithWallet();
        OpenTheGallery();
        Run("tap NFTItem(Clone)", "tap LinkButton", "wait 2");
        // Moving the server clock one day ahead makes the relaunch count as a new day of play, so
        // the friendship goes from 0 to 1.
        PlayFabServer.Clock = () => DateTime.UtcNow.AddDays(1);
        Relaunch();
        Until(() => UserTools.UserReady() && GameStartController.Instance != null);
        Run("wait 3", "tap ProfileDisplayPic", "wait 3");
        Assert.Equal(1, PlayFabServer.LoggedIn.Friendships["1024"]);
        Assert.Equal("Friendship Level: 1", Find<Text>("FriendshipLevelHeading").text);
        Assert.Equal(1, PlayerPrefs.GetInt("friendship-level-1024"));
        NoErrors();
    }

    [Fact]
    public void AChestNftIsLinkedWithoutAFriendship()
    {
        SignInWithWallet();
        OpenTheGallery();
        // Tapped directly because a tap by name would select the first entry rather than chest NFT
        // 77.
        EventSystem.Tap(Gallery()[1].gameObject);
        Run("tap LinkButton", "wait 3");
        Assert.Equal(("77", "true"), (PlayerPrefs.GetString("linked-nft-id"), PlayerPrefs.GetString("linked-nft-is-chest")));
        Assert.Empty(PlayFabServer.LoggedIn.Friendships);
        Assert.False(Find<RectTransform>("FriendshipCont").gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void TheGalleryEmptiesWithoutAWalletAndStaysWhenTheWalletCannotBeRead()
    {
        SignInAsGuest();
        // Order matters: the unreadable "0xbad" keeps the 2 entries that Rich loaded, while an
        // empty address clears them to 0.
        foreach (var (wallet, count) in new[] { (Rich, 2), ("0xbad", 2), ("", 0) })
        {
            var refresh = NFTGalleryManager.Instance.RefreshNFTs(wallet);
            Until(() => refresh.IsCompleted);
            // Gives the UI a moment to rebuild before counting.
            Run("wait 0.1");
            Assert.Equal(count, Gallery().Count);
        }
    }
}
