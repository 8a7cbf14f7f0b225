/*
 * Keeps the signed-in player's PlayFab session and a local cache of their account data, and wraps
 * the server calls the game makes through PlayFab client APIs and CloudScript functions. Sign-in
 * starts in SignInAsync. It uses either Immutable Passport, whose passport id becomes the PlayFab
 * custom ID, or a locally generated username plus hash and secret. A successful login lands in
 * AfterSignIn, which fires the inventory, catalog, stats and title/player data requests that each
 * set a ready flag, and UserReady holds only once all four readiness flags are set. Coins, CHMB,
 * Inventory, ShopCatalog, TitleData, PlayerData and the quest queues are shared static state;
 * several methods change them locally first for a responsive UI and then re-fetch or roll back
 * when the server answers. The profile avatar URL carries a pipe-separated record that
 * UpdateAvatarAndLevelAsync writes and GetLeaderboard splits back into leaderboard rows.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using System.Threading.Tasks; 
using System.Globalization;

// Passport
using Immutable.Passport;
// PlayFab
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Ethereum
using UnityEngine.Networking;
using Nethereum.Contracts;
using Nethereum.Web3;
using Nethereum.Contracts.ContractHandlers;


public static class UserTools {
  /// <summary>
  /// Sent as TitleId with each LoginWithCustomID request. The two currency codes below are the keys
  /// read from GetUserInventory's VirtualCurrency dictionary, and the first is also the price
  /// currency used by GetItemPrice and PurchaseItem.
  /// </summary>
  private static string PlayFabTitleID = "YOUR_PLAYFAB_TITLE_ID";
  private static string VirtualCurrencyCode = "SC";
  private static string CHMBCurrencyCode = "CH";
  /// <summary>
  /// Exposed through ShowAccountUpgradePopup; the login success handler and the new-account error
  /// path both set it back to false.
  /// </summary>
  private static bool showAccountUpgradePopup = false;

  /// <summary>
  /// Backing fields for the readiness properties at the end of the class. AfterSignIn sets the
  /// first, and the inventory, stats and catalog fetches each set their own on success.
  /// GooglePlayGamesSignOut clears all four on Android.
  /// </summary>
  private static bool userSignedIn = false;
  private static bool inventoryReady = false;
  private static bool statsReady = false;
  private static bool catalogReady = false;

  /// <summary>
  /// Soft-currency balance cached from the "SC" inventory entry. RetryShinyChance and PurchaseItem
  /// compare prices against this field directly, and several calls adjust it before the server
  /// confirms. isUpdatingCoinCount stops a second UpdateCloudCoinCount from starting while one is
  /// in flight.
  /// </summary>
  private static int coins = 0;
  private static bool isUpdatingCoinCount = false;

  /// <summary>
  /// Sign-in stores the passport id or username in the first two. PlayFabGPGSignIn replaces
  /// PlayFabID with the real PlayFab id, but only for non-Passport logins. androidDeviceID is the
  /// custom ID tried by the device fallback in PlayFabGPGNewAccount.
  /// </summary>
  private static string playGamesID;
  private static string playFabID;
  private static string androidDeviceID;

  // PlayFab user play data
  private static List<ItemInstance> inventory;
  /// <summary>
  /// Both lists stay null until their first successful fetch; the lookups that loop over them
  /// assume that fetch has finished.
  /// </summary>
  private static List<CatalogItem> shopItems;

  // Internal Data
  private static ExecuteCloudScriptResult TitleData;
  /// <summary>
  /// Raw CloudScript results from getTitleData and getPlayerData. FunctionResult holds a JsonObject
  /// whose "Data" member the *DataValue readers and Add* writers navigate. Player entries are
  /// objects with a "Value" member, while title entries are plain values.
  /// </summary>
  private static ExecuteCloudScriptResult PlayerData;

  // Leaderboard cache
  public static int UserWeeklyLeaderboardPos;
  /// <summary>
  /// Written only by UpdateLeaderboardCache for the weekly, monthly and global boards. Positions
  /// are 1-based, and a reset time keeps its previous value when none is supplied.
  /// </summary>
  public static int UserMonthlyLeaderboardPos;
  public static int UserGlobalLeaderboardPos;
  public static int UserWeeklyLeaderboardScore;
  public static int UserMonthlyLeaderboardScore;
  public static int UserGlobalLeaderboardScore;
  public static DateTime UserWeeklyLeaderboardReset;
  public static DateTime UserMonthlyLeaderboardReset;
  public static DateTime UserGlobalLeaderboardReset;

  // Quests send and clear EOF update queue
  private static string completedQuestsString = "";
  /// <summary>
  /// Comma-separated queues of encoded quest titles waiting for CloudQuests, which empties both
  /// when its request answers. BuildQuestsString appends to them and refuses a title already
  /// present in either queue.
  /// </summary>
  private static string claimedQuestsString = "";
  /// <summary>
  /// Token balance of the linked external wallet, refreshed by UpdateWalletCHMBAsync and shown as
  /// "Your Wallet". The CHMB field further down holds the separate in-game "CH" currency balance.
  /// </summary>
  public static float WalletCHMB = 0;

  // Passport
  public static Passport passport;

  // EtherscanAPI
  public static EtherscanAPI etherscanAPI;

  // Initial Setup Pop
  private static bool CreateNewUsername = true;
  /// <summary>
  /// Failure callback of the CreateAccount=false logins. It ignores the error and logs in again
  /// with CreateAccount=true, so a missing account is created and then passes through
  /// PlayFabGPGSignIn like any other login. The custom ID is rebuilt the same way SignInAsync
  /// builds it. A failure here shows the offline popup.
  /// </summary>
  public static System.Action<PlayFabError> CreateNewPlayFabAccount = (error) => {
    Debug.Log("###### - PlayFab User NEW ACCOUNT");
    
    System.Action<PlayFabError> OnPlayFabError = (e) => {
      Debug.Log("###### - PlayFab new account ERROR: " + e.GenerateErrorReport());
      UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup, true, 0.06f);
      ShowAccountUpgradePopup = false;
    };

    // if passport login
    string passportLogin;
    // A stored passport id takes precedence even when the username keys also exist.
    if (PlayerPrefs.HasKey("passport-id")) {
      passportLogin = PlayerPrefs.GetString("passport-id");
    }else{
      passportLogin = PlayerPrefs.GetString("username-login") +  PlayerPrefs.GetString("username-login-hash") +  PlayerPrefs.GetString("username-login-secret");
    }
    PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
      CustomId = passportLogin,
      CreateAccount = true,
      TitleId = PlayFabTitleID
    }, PlayFabGPGSignIn, OnPlayFabError);

  };

  /// <summary>
  /// Starts one login attempt. With passportLogin it runs PassportInit unless persistent, hides the
  /// login popup after 2.5 s, and then either logs in with the passport id (falling back to
  /// CreateNewPlayFabAccount) or, with upgrade, moves the current PlayFab account onto the passport
  /// id. Without passportLogin it logs in with username + hash + secret, generating all three on
  /// first run. The PlayFab login result arrives through callbacks, not through the returned task.
  /// </summary>
  public static async Task SignInAsync(bool passportLogin = true, bool upgrade = false, bool persistent = false) {
    etherscanAPI = new EtherscanAPI();
    if (passportLogin) {
      try
      {
        // When persistent, no Passport login runs, and the PlayFab login below uses the
        // passport-id saved by an earlier PassportInit.
        if (!persistent) {
          // Call the initialization function
          await PassportInit();
        }

        // Hidden after 2.5 s whether or not the PlayFab login has answered by then.
        GameTools.DoAfter(() => {
           UIManager.Instance.ShowPopup(UIManager.Instance.LoginPopup, false, 0.06f);
        }, 2.5f);

        // An upgrade keeps the account that is already logged in, so no new login is made.
        if (!upgrade) {
          // Attempt PlayFab Sign In
          PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
            CustomId = PlayerPrefs.GetString("passport-id"),
            CreateAccount = false,
            TitleId = PlayFabTitleID
          }, PlayFabGPGSignIn, CreateNewPlayFabAccount);
        }

        // Not awaited: WalletCHMB changes whenever the balance request finishes.
        if (PlayerPrefs.HasKey("passport-external-wallet")) {
          UpdateWalletCHMBAsync();
        }

        // Moves the logged-in account from its username custom ID to the passport id. The link is
        // nested in the unlink's success callback, so it runs only after the old ID is removed;
        // with ForceLink false it does not take the ID from another account. The flags and IDs
        // below switch at once, without waiting for either request.
        if (upgrade) {
          // First, unlink current Custom ID from PlayFab account
          PlayFabClientAPI.UnlinkCustomID(new UnlinkCustomIDRequest(), 
            result => {
              // Then link the new Custom ID to the same PlayFab account
              PlayFabClientAPI.LinkCustomID(
                new LinkCustomIDRequest { 
                  CustomId = PlayerPrefs.GetString("passport-id"),
                  ForceLink = false  // Force is false because we've already unlinked
                },
                linkResult => {
                  Debug.Log("New Custom ID linked successfully");
                },
                error => Debug.LogError("Failed to link new Custom ID: " + error.GenerateErrorReport())
              );
            },
            error => Debug.LogError("Failed to unlink Custom ID: " + error.GenerateErrorReport())
          );

          // Toggle Login states
          PlayerPrefs.SetString("passport-logged-in", "true");
          PlayerPrefs.SetString("username-logged-in", "false");

          // With passport-logged-in now "true", PlayFabGPGSignIn and PlayFabDeviceIDSignIn leave
          // PlayFabID at the passport id.
          PlayGamesID = PlayerPrefs.GetString("passport-id");
          PlayFabID = PlayerPrefs.GetString("passport-id");

          // Update wallet CHMB
          UpdateWalletCHMBAsync();

          // Disable the rate us button
          GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "RateUsButton", true).interactable = false;
          GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "RateUsButton", true).GetComponentInChildren<Text>().text = "CONNECTED";
        }
      }
      catch (Exception ex)
      {
          // Exceptions from PassportInit or the steps after it are only logged. If PassportInit
          // throws, no PlayFab login is attempted.
          Debug.LogError("Failed to initialize Passport: " + ex.Message);
      }
    }else{
      // If not setup with a username yet, random username: "Hero12Little NumbersBIGNUMBERS -Little numbers"
      if (!PlayerPrefs.HasKey("username-login")) {
        // First run: the generated name is stored before logging in. The CreateAccount=false
        // attempt normally finds no account, so CreateNewPlayFabAccount creates one from the same
        // three keys, and NewlyCreated then makes AfterSignIn register the name.
        PlayerPrefs.SetString("username-login", RankManager.Instance.GenerateUsername(true));
        PlayGamesID = PlayerPrefs.GetString("username-login");
        PlayFabID = PlayerPrefs.GetString("username-login");
        // username-login-hash - little numbers AFTER username
        // username-login-secret - random hex digits at the end
        PlayerPrefs.SetString("username-login-hash", "#" + UnityEngine.Random.Range(1000, 10000).ToString());
        // Random.Range with int bounds excludes 10000, so the hash runs from "#1000" to "#9999".
        // The secret is "#" plus 32 hex characters from 16 random bytes. Both stay in PlayerPrefs
        // because they form part of the custom ID on every later login.
        PlayerPrefs.SetString("username-login-secret", "#" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)));
        // Attempt PlayFab Sign In
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
          CustomId = PlayerPrefs.GetString("username-login") +  PlayerPrefs.GetString("username-login-hash") +  PlayerPrefs.GetString("username-login-secret"),
          CreateAccount = false,
          TitleId = PlayFabTitleID
        }, PlayFabGPGSignIn, CreateNewPlayFabAccount);
      }else{
        // Username may be changed
        PlayGamesID = PlayerPrefs.GetString("username-login");
        // After a rename, SetUsername saves the new username-login and relinks the custom ID, so
        // this concatenation matches the current link.
        PlayFabID = PlayerPrefs.GetString("username-login");
        // Attempt PlayFab Sign In
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
          CustomId = PlayerPrefs.GetString("username-login") +  PlayerPrefs.GetString("username-login-hash") +  PlayerPrefs.GetString("username-login-secret"),
          CreateAccount = false,
          TitleId = PlayFabTitleID
        }, PlayFabGPGSignIn, CreateNewPlayFabAccount);
      }
      GameTools.DoAfter(() => {
        UIManager.Instance.ShowPopup(UIManager.Instance.LoginPopup, false, 0.06f);
      }, 2.5f);
      
    }
  }

  /// <summary>
  /// Runs the Passport PKCE login and saves what later steps read. The first linked wallet goes
  /// under passport-external-wallet. The passport id goes under passport-id and becomes
  /// PlayGamesID, PlayFabID and the PlayFab custom ID. SignInAsync awaits this before its PlayFab
  /// login, which reads passport-id. Init gets a 60000 ms (one minute) timeout.
  /// </summary>
  public static async Task PassportInit() {
    string clientId = "YOUR_PASSPORT_CLIENT_ID";
    string environment = "production";
    string redirectUri = "jellyjump://authcallback";
    string logoutUri = "jellyjump://logout";
    int timeoutMs = 60000;

    // Initialize the Passport SDK
    passport = await Passport.Init(clientId, environment, redirectUri, logoutUri, timeoutMs, null);

    // Attempt login
    await passport.LoginPKCE();

    // Retrieve the linked external wallets for the currently logged-in user.
    List<string> linkedAddresses = await passport.GetLinkedAddresses();
    // With no linked wallet the key is left as it was, so a wallet saved in an earlier session
    // stays in use.
    if (linkedAddresses.Count > 0) {
      // Assume the first linked address is the external wallet.
      PlayerPrefs.SetString("passport-external-wallet", linkedAddresses[0]);
    }

    // Get the CHMB balance
    UpdateWalletCHMBAsync();
    
    // A "user identifier" (passport_id) will be assigned to your users, will not change with currentWallet
    string identityResponse = await passport.GetPassportId();
    // need to store the identity
    PlayerPrefs.SetString("passport-id", identityResponse);

    PlayGamesID = identityResponse;
    PlayFabID = identityResponse;
  }

  /// <summary>
  /// Asks MoralisAPI for the token balance of the stored external wallet and caches it in
  /// WalletCHMB. Callers here start it without awaiting, so the field changes later.
  /// </summary>
  public static async Task UpdateWalletCHMBAsync() {
    WalletCHMB = await MoralisAPI.GetCHMBWalletBalance(PlayerPrefs.GetString("passport-external-wallet"));
  }

  // Google Play Games
  public static void PlayFabGPGSignIn(LoginResult result) {
    // Shared success handler for the custom-ID logins. The PlayFab id is saved to PlayerPrefs
    // unconditionally, and NewlyCreated decides whether AfterSignIn registers a username for a
    // fresh account.
    PlayerPrefs.SetString("playfab-id", result.PlayFabId);
    // Only set PlayFabID for Google and Username users so it does not overwrite for Passport (would happen on sign-in after MainMenu loaded)
    if (PlayerPrefs.GetString("passport-logged-in") != "true") {
      PlayFabID = result.PlayFabId;
    }
    ShowAccountUpgradePopup = false;
    CreateNewUsername = result.NewlyCreated;
    AfterSignIn();
  }

  // Device ID Fallback
  public static void PlayFabDeviceIDSignIn(LoginResult result) {
    // Only set PlayFabID for Google and Username users so it does not overwrite for Passport (would happen on sign-in after MainMenu loaded)
    if (PlayerPrefs.GetString("passport-logged-in") != "true") {
      PlayFabID = result.PlayFabId;
    }
    AfterSignIn();
  }

  /// <summary>
  /// Fallback after a failed login that tries the device ID as custom ID. If that account exists,
  /// UpgradePlayFabAccountToGPG links PlayGamesID to it. If not, CreateNewPlayFabAccount creates an
  /// account from the stored passport or username keys.
  /// </summary>
  public static void PlayFabGPGNewAccount(PlayFabError error) {
    Debug.Log("###### - PlayFab Sign in fail: " + error.ErrorMessage);

    System.Action<LoginResult> upgradeAccount = (result) => {
      UpgradePlayFabAccountToGPG();
    };

    // Sign in using Device ID as failover
    PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest() {
      CustomId = AndroidDeviceID,
      CreateAccount = false,
      TitleId = PlayFabTitleID
    }, upgradeAccount, CreateNewPlayFabAccount);

  }

  public static void PlayFabDeviceIDSignInFailure(PlayFabError error) {
    Debug.Log("###### - PlayFab Device ID User sign in ERROR");
  }

  /// <summary>
  /// Links PlayGamesID as a custom ID on the account currently logged in. Only a successful link
  /// continues to AfterSignIn; a failure is just logged.
  /// </summary>
  public static void UpgradePlayFabAccountToGPG() {
    Debug.Log("###### - PlayFab Device ID User ATTEMPT UPGRADE");
    Action<LinkCustomIDResult> OnLink = (res) => {
      Debug.Log("###### - PlayFab account upgrade SUCCESS");
      AfterSignIn();
    };
    Action<PlayFabError> OnLinkError = (err) => {
      Debug.Log("###### - PlayFab account upgrade FAIL");
    };
    // Link GPG to the new PlayFab account
    var linkReq = new LinkCustomIDRequest()
    {
      CustomId = PlayGamesID,
    };
    PlayFabClientAPI.LinkCustomID(linkReq, OnLink, OnLinkError);
  }
  
  /// <summary>
  /// Only clears local flags, and only on Android; elsewhere they stay set. Afterwards UserReady is
  /// false until a new AfterSignIn and the data fetches complete.
  /// </summary>
  public static void GooglePlayGamesSignOut() {
    if (!GameTools.IsAndroid()) {
      return;
    }
    UserSignedIn = false;
    InventoryReady = false;
    CatalogReady = false;
    StatsReady = false;
  }

  /// <summary>
  /// InternalDataReady is not part of this check.
  /// </summary>
  public static bool UserReady() {
    return (UserSignedIn && InventoryReady && CatalogReady && StatsReady);
  }

  /// <summary>
  /// Common continuation of the login paths. The four fetches are fired together and finish in any
  /// order, each setting its own ready flag; GetInternalData requests player data only after title
  /// data arrives. Login flags follow the presence of passport-id, so once a passport id is stored
  /// the player counts as a Passport user on later logins too. Name registration, the starter popup
  /// and the UI updates run immediately, before the fetches answer.
  /// </summary>
  public static void AfterSignIn() {
    UserSignedIn = true;
    GameStartController.Instance.IsSigningIn = false;

    // Removes these keys from GameTools' do-once list, so code keyed on them can run again after a
    // later disconnect.
    GameTools.RemoveFromDoOnce("net-disconnect");
    GameTools.RemoveFromDoOnce("re-connection-signin");

    // Get required data for user
    GetInternalData();
    UpdateLocalInventory();
    UpdateLocalShopCatalog();
    UpdateLocalStatsAndQuestData();

    // Update Login states
    if (PlayerPrefs.HasKey("passport-id") || PlayerPrefs.GetString("passport-logged-in") == "true") {
      PlayerPrefs.SetString("passport-logged-in", "true");
      PlayerPrefs.SetString("username-logged-in", "false");
    }else{
      PlayerPrefs.SetString("username-logged-in", "true");
      PlayerPrefs.SetString("passport-logged-in", "false");
    }

    // Set PlayFab username
    if (CreateNewUsername) {
      // Passport fresh player rename
      if (PlayerPrefs.HasKey("passport-id")) {
        // For a fresh Passport account, RankManager generates a name before the registration
        // below.
        RankManager.Instance.GenerateUsername(false);
      }
      // The display name becomes username-login + username-login-hash, for example "Hero12" +
      // "#4821" giving "Hero12#4821".
      SetUsername(PlayerPrefs.GetString("username-login"), PlayerPrefs.GetString("username-login-hash"), true);
    }

    // Show starter pop up if first load
    if (!PlayerPrefs.HasKey("starter")) {
      // Shown 0.3 s later, and only while no starter key exists. UpdateLocalStatsAndQuestData can
      // restore that key from the server, and GetPlayerData can select the stored starter for
      // Passport players.
      GameTools.DoAfter(() => {
        UIManager.Instance.SelectStarterPopup();
      }, 0.3f);
    }

    UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup, false, 0.06f);
    RectTransform RankOuter = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "RankOuter", true);
    if (RankOuter) {
      RankOuter.gameObject.SetActive(true);
    }

    // UpdatePlayerWallet sends nothing when no external wallet is stored.
    RankManager.Instance.UpdateHomeBadge();
    UpdatePlayerWallet();

    // Refresh NFTs if wallet connected
    NFTGalleryManager.Instance.RefreshNFTs(PlayerPrefs.GetString("passport-external-wallet"), false);
  }
  
  /// <summary>
  /// Marks each inventory item of class "skin" as owned. It needs Inventory loaded, which is why
  /// UpdateLocalInventory calls it right after assigning the list.
  /// </summary>
  public static void UpdateOwnedSkins() {
    foreach (ItemInstance item in Inventory) {
      if (item.ItemClass == "skin") {
        SkinManager.Instance.AddOwnedSkin(item.ItemId);
      }
    }
  }

  public static void WithdrawCHMB() {

    // Without a pass, the requirement popup opens and the method returns before touching the
    // balance popup.
    if (!HasValleyPass()) {
      UIManager.Instance.ShowPopup(UIManager.Instance.VPRequiredPopup, true, 0.06f);
      return;
    }

    UIManager.Instance.ShowPopup(UIManager.Instance.CHMBBalancePopup, false, 0.06f);

  }
  
  // Token Balance
  public static async Task<float> GetTokenBalanceViaRPC(string walletAddress) {
    // Reads balanceOf straight from the token contract over JSON-RPC with Nethereum, using a
    // one-function ERC-20 ABI. FromWei scales by 10^18 by default, so a raw 2500000000000000000
    // becomes 2.5. The decimal is then narrowed to float.
    var web3 = new Web3("https://bsc-dataseed.binance.org/");

    string contractAddress = "0x5492Ef6aEebA1A3896357359eF039a8B11621b45";
    // Minimal ERC-20 ABI to read balanceOf:
    string abi = @"[{""constant"":true,""inputs"":[{""name"":""_owner"",""type"":""address""}],""name"":""balanceOf"",""outputs"":[{""name"":""balance"",""type"":""uint256""}],""type"":""function""}]";

    var contract = web3.Eth.GetContract(abi, contractAddress);
    var balanceFunction = contract.GetFunction("balanceOf");

    float balance = (float)Web3.Convert.FromWei(await balanceFunction.CallAsync<System.Numerics.BigInteger>(walletAddress));
    Debug.Log("### BALANCE: " + balance);
    return balance;
  } 
  
  /// <summary>
  /// Ad removal comes from owning either "remove-ads" or "galactic-pass". The banner is initialised
  /// only when neither is present, and AdTools.AdsRemoved mirrors the result.
  /// </summary>
  public static void UpdateAdStatus() {
    bool hasRemoveAds = false;
    foreach (ItemInstance item in Inventory) {
      if (item.ItemId == "remove-ads" || item.ItemId == "galactic-pass") {
        hasRemoveAds = true;
      }
    }
    if (!hasRemoveAds) {
      AdTools.InitBannerAd();
    }
    if (hasRemoveAds && GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "RemoveAdsButton", true) != null) {
      GameTools.GetComponentByName<Button>(UIManager.Instance.UI, "RemoveAdsButton", true).gameObject.SetActive(false);
    }
    AdTools.AdsRemoved = hasRemoveAds;
  }

  /// <summary>
  /// Pulls the inventory and both currency balances, then rebuilds the state derived from them:
  /// owned skins, ad status, fuel-tank buttons, InventoryReady and the balance labels. The callback
  /// runs after success or failure, so GrantItem and PurchaseItem can chain UI steps onto a
  /// finished refresh either way. The whole list is replaced, which drops the placeholder items
  /// PurchaseItem adds.
  /// </summary>
  public static void UpdateLocalInventory(Action callback = null) {
    Action<GetUserInventoryResult> OnGetInventory = (result) => {
      // The server's "SC" and "CH" balances overwrite Coins and CHMB, replacing any optimistic
      // local changes.
      Coins = result.VirtualCurrency[VirtualCurrencyCode];
      CHMB = result.VirtualCurrency[CHMBCurrencyCode];
      Inventory = result.Inventory;
      UpdateOwnedSkins();
      UpdateAdStatus();
      if (ShopManager.Instance) {
        ShopManager.Instance.UpdateFuelTankButtons();
      }
      // InventoryReady is set before the pass check below. HasValleyPass also needs catalog and
      // stats readiness, so the celebration fires only once those have arrived too.
      InventoryReady = true;

      // New valley pass member celebration while the valley pass pop is still showing
      if (HasValleyPass() && UIManager.Instance.ValleyPassPopup && UIManager.Instance.ValleyPassPopup.activeSelf) {
          //Show PaymentMethodPopup with animations
          UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, false, 0.06f);
          
          // Pulse and slime burst
          UIManager.Instance.PulseObject(UIManager.Instance.ValleyPassPopup, 0.25f, 1.22f, 1, false);
          SlimeManager.Instance.SlimeBurst(new Vector3(1080, 608, 0));

          // Confetti burst and lucky stars
          UIManager.Instance.SpawnGoldConfetti(true);
          UIManager.Instance.LuckyStarsBurst(true);
          UIManager.Instance.ValleyPassPopupState();
      }

      // Both labels are rewritten only when CHMB is non-default and the BalanceGold text exists in
      // the UI.
      if (!GameTools.IsNullOrDefault(CHMB) && !GameTools.IsNullOrDefault(GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "BalanceGold", true))) {
        GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "BalanceGold", true).text = "Your Airdrop: " + NumberFormatUtil.FormatNumber(CHMB.ToString());
        GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "BalanceWhite", true).text = "Your Wallet: " + NumberFormatUtil.FormatNumber(WalletCHMB.ToString());
      }
      callback?.Invoke();
    };
    Action<PlayFabError> OnGetInventoryError = (error) => {
      Debug.Log("###### - Inventory update FAIL");
      callback?.Invoke();
    };
    PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), OnGetInventory, OnGetInventoryError);
  }

  /// <summary>
  /// Replaces ShopCatalog with the title's current catalog and marks CatalogReady. On failure the
  /// flag keeps its old value, which holds UserReady false on a first login.
  /// </summary>
  public static void UpdateLocalShopCatalog() {
      Action<GetCatalogItemsResult> OnGetCatalog = (result) => {
        ShopCatalog = result.Catalog;
        CatalogReady = true;
      };
      Action<PlayFabError> OnGetCatalogError = (error) => {
        Debug.Log("###### - Catalog update FAIL");
      };
      // Retrieve the current version of the catalog
      PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), OnGetCatalog, OnGetCatalogError);
  }

  // Get item instance count
  public static int GetItemCount(string itemID) {
    // Returns RemainingUses of the last matching inventory entry, or 0 when the item isn't owned;
    // counts are not summed across instances.
    int count = 0;
    foreach (ItemInstance item in Inventory) {
      if (item.ItemId == itemID) {
        // Assuming RemainingUses reflects consumed items; adjust if Inventory is a list of instances.
        count = item.RemainingUses.Value;
      }
    }
    return count;
  }

  // Cloud

  public static void ShinyChance(string _skinName, bool spinning = false, bool _shinyCharm = false) {

    // Asks the shinySkin CloudScript whether the skin turns shiny, passing whether a shiny charm
    // applies. Only a "GrantShiny" of "true" counts as a win; a missing key, another value or a
    // request error shows the non-shiny popup. Returned NewShinyData is written into the cached
    // PlayerData under "shinySkins", so later PlayerDataValue reads see it without a refetch.
    Action<PlayFabError> OnError = (e) => {
      SkinManager.Instance.ShinyPopup(false, _skinName, false, false, false);
      Debug.Log("ShinyChance FAIL" + e);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("ShinyChance Success");
      bool shinyStatus = GetJsonValue(r.FunctionResult, "GrantShiny", true) != null ? GetJsonValue(r.FunctionResult, "GrantShiny", true) == "true" ? true : false : false;
      string newShinyData = GetJsonValue(r.FunctionResult, "NewShinyData", true) != null ? GetJsonValue(r.FunctionResult,"NewShinyData",true) : "";
      if (newShinyData != "") {
        AddPlayerData("shinySkins", newShinyData);
      }
      SkinManager.Instance.ShinyPopup(shinyStatus, _skinName, false, spinning, false);

    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "shinySkin",
        FunctionParameter = new { SkinName = _skinName, shinyCharm = _shinyCharm },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);

  }

  /// <summary>
  /// Fire-and-forget CloudScript call; only the outcome is logged.
  /// </summary>
  public static void InitNFTFriendship(string id, string wallet) {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("InitNFTFriendship FAIL" + e);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("InitNFTFriendship SUCCESS: " + r);
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "initializeNFTFriendship",
        FunctionParameter = new { id = id, wallet = wallet},
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Fire-and-forget; no local state changes on either outcome.
  /// </summary>
  public static void UnlinkFriendshipCloud() {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("UnlinkFriendshipCloud FAIL" + e);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("UnlinkFriendshipCloud SUCCESS: " + r);
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "unlinkFriendship",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Fetches all of the player's NFT friendships and uses the entry for this id. Its
  /// friendshipLevel, or 0 when the id has no entry, is saved as friendship-level-&lt;id&gt;, shown
  /// in the heading and animated on the progress bar.
  /// </summary>
  public static void GetNFTFriendship(string id) {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("GetNFTFriendships FAIL" + e);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("GetNFTFriendships SUCCESS: " + r.FunctionResult);
      JObject fullObject = JObject.Parse(r.FunctionResult.ToString());
      JObject friendships = (JObject)fullObject["friendships"];
      JObject target = (JObject)friendships[id];
      int friendshipLevel = (target != null) ? (int)target["friendshipLevel"] : 0;

      PlayerPrefs.SetInt("friendship-level-" + id, friendshipLevel);
      GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "FriendshipLevelHeading", true).text = "Friendship Level: " + friendshipLevel.ToString();
      UIManager.Instance.StartCoroutine(RankManager.Instance.AnimateFriendshipProgressBar(friendshipLevel));
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "getPlayerNFTFriendships",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// With too few coins, for example 250 against a cost of 300, the button shakes and
  /// NotEnoughCoins appears 0.4 s later. Otherwise the cost comes off the private coins field
  /// before the cloud call so the balance reacts at once; the next UpdateLocalInventory replaces
  /// that figure with the server's balance.
  /// </summary>
  public static void RetryShinyChance(int cost, string skinName, Button button) {

    if (coins < cost) {

      // Button shake
      UIManager.Instance.ShakeButton(button, 0.30f);
      GameTools.DoAfter(() => { UIManager.Instance.NotEnoughCoins();}, 0.4f);
      return;
    }

    // Do the math on UI to make it more responsive
    coins = coins - cost;

    GameTools.DoAfter(() => {
      AudioManager.Instance.FadeIn("wheel", 0.6f);
    }, 0.5f);
    
    GameTools.GetComponentByName<Text>(button.gameObject, "Text", true).gameObject.SetActive(false);
    GameTools.GetComponentByName<RectTransform>(button.gameObject, "Loading", true).gameObject.SetActive(true);

    // Spend coins
    ShinyChance(skinName, true, false);

  }

  /// <summary>
  /// Registers a name through the createUsername CloudScript, which answers with a code: "error"
  /// (also assumed when the key is missing), "-1" for a taken name, "rude" for a rejected word, and
  /// otherwise the hash code to append. For an initial random name, failures stay silent and a new
  /// name is generated. A user-chosen name gets the matching popup. Accepted names go to
  /// SetUsername with the returned code.
  /// </summary>
  public static void CreateUsername(string _username, bool _initialRandName = false) {
    // Not awaited. It returns at once before sign-in and skips the upload when skin and level are
    // unchanged.
    UpdateAvatarAndLevelAsync(false);

    Action<PlayFabError> OnError = (e) => {
      Debug.Log("CreateUsername FAIL");
      if (!_initialRandName) {
        RankManager.Instance.UsernameServiceDown();
      }
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("CreateUsername Success");
      string code = GetJsonValue(r.FunctionResult, "code", true) != null ? GetJsonValue(r.FunctionResult, "code", true) : "error";
      bool usernameOk = true;
      if (code == "error") {
        usernameOk = false;
        if (!_initialRandName) {
          RankManager.Instance.UsernameServiceDown();
        }
      } else if (code == "-1") {
        usernameOk = false;
        if (!_initialRandName) {
          RankManager.Instance.UsernameAlreadyTaken();
        }
      } else if (code == "rude") {
        usernameOk = false;
        if (!_initialRandName) {
          RankManager.Instance.BadWordsWarningPopup();
        }
      }
      if (_initialRandName && !usernameOk) {
        RankManager.Instance.GenerateUsername(false);
      } else if (_initialRandName && usernameOk) {
        SetUsername(_username, code, true);
      }
      if (!_initialRandName && usernameOk) {
        SetUsername(_username, code, false);
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "createUsername",
        FunctionParameter = new { username = _username, initialRandName = _initialRandName },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Stores the chosen starter through the saveStarter CloudScript; either outcome is only logged.
  /// </summary>
  public static void SaveStarter(string _starter) {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("SaveStarter FAIL");
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("SaveStarter Success");
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "saveStarter",
        FunctionParameter = new { starter = _starter },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Sets the PlayFab display name to username + hashCode. On success it mirrors both parts into
  /// cached PlayerData, so GetLeaderboard can match this player's row. A failed initial name
  /// triggers a new random name. A user rename also saves username-login and, for non-Passport
  /// players, swaps the custom ID to the new username + hash + secret: unlink first, then link
  /// inside the unlink's success, because the old ID contains the old name.
  /// </summary>
  public static void SetUsername(string username, string hashCode, bool initialRandName = false) {
    Action<PlayFabError> OnError = (e) => {
      if (initialRandName) {
        RankManager.Instance.GenerateUsername(false);
      }
    };

    Action<UpdateUserTitleDisplayNameResult> OnSuccess = (r) => {
      Debug.Log("SetUsername WIN!");
      AddPlayerData("_username", username);
      AddPlayerData("_username-code", hashCode);
      if (!initialRandName) {
        AddPlayerData("_username-changed", "true");
        PlayerPrefs.SetString("username-login", username);
        RankManager.Instance.TrackUsernameChanges();
        RankManager.Instance.UsernameChangeSuccess();
        // Username logins use the username as Custom ID, so relink it
        if (PlayerPrefs.GetString("passport-logged-in") != "true") {
          PlayFabClientAPI.UnlinkCustomID(new UnlinkCustomIDRequest(),
            result => {
              PlayFabClientAPI.LinkCustomID(
                new LinkCustomIDRequest {
                  CustomId = PlayerPrefs.GetString("username-login") + PlayerPrefs.GetString("username-login-hash") + PlayerPrefs.GetString("username-login-secret"),
                  ForceLink = false
                },
                linkResult => {
                  Debug.Log("New Custom ID linked successfully");
                },
                error => Debug.LogError("Failed to link new Custom ID: " + error.GenerateErrorReport())
              );
            },
            error => Debug.LogError("Failed to unlink Custom ID: " + error.GenerateErrorReport())
          );
        }
      }
    };

    var request = new UpdateUserTitleDisplayNameRequest()
    {
        DisplayName = username + hashCode,
    };
    PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnSuccess, OnError);
  }

  /// <summary>
  /// First half of a two-step load. Title data is cached and then GetPlayerData is requested. A
  /// failure shows the offline popup, and player data is then never requested.
  /// </summary>
  public static void GetInternalData() {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Title Data fail: " + e.ErrorMessage);
      UIManager.Instance.ShowPopup(UIManager.Instance.OfflinePopup, true, 0.06f);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      TitleData = r;
      GetPlayerData();
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "getTitleData",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Caches player data, sets InternalDataReady and initialises RankManager. For Passport players a
  /// stored _username overwrites username-login, so the name follows the account, and an open
  /// starter popup is answered with the stored starter.
  /// </summary>
  public static void GetPlayerData() {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Player Data fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      PlayerData = r;
      InternalDataReady = true;
      RankManager.Instance.initRankManager();
      // Passport users restore their username from the cloud
      if (PlayerPrefs.GetString("passport-logged-in") == "true" && !GameTools.IsNullOrDefault(PlayerDataValue("_username"))) {
        PlayerPrefs.SetString("username-login", PlayerDataValue("_username"));
        PlayerPrefs.SetString("default-name-popup-shown", "true");
        if (UIManager.Instance.StarterPopup.gameObject.activeSelf && !GameTools.IsNullOrDefault(PlayerDataValue("starter"))) {
          UIManager.Instance.SelectStarter(PlayerDataValue("starter"), "LoginButton");
        }
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "getPlayerData",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Reads FunctionResult["Data"][key] as a string, or null when the key is absent; it depends on
  /// GetInternalData having succeeded.
  /// </summary>
  public static string TitleDataValue(string key) {
    JsonObject result = (JsonObject)TitleData.FunctionResult;
    object data = null;
    result.TryGetValue("Data", out data);
    JsonObject dataObject = (JsonObject)data;
    object val = null;
    dataObject.TryGetValue(key, out val);
    if (val == null) {
      return null;
    }
    return (string)val;
  }

  /// <summary>
  /// Changes only the local cache; nothing is sent to the server. Remove then Add replaces an
  /// existing key instead of failing on a duplicate.
  /// </summary>
  public static void AddTitleData(string key, string val) {
    JsonObject result = (JsonObject)TitleData.FunctionResult;
    object data = null;
    result.TryGetValue("Data", out data);
    JsonObject dataObject = (JsonObject)data;
    dataObject.Remove(key);
    dataObject.Add(key, val);
    result.Remove("Data");
    result.Add("Data", dataObject);
    TitleData.FunctionResult = result;
  }

  /// <summary>
  /// Player entries are wrapped objects, so the value is Data[key]["Value"]. Returns null before
  /// player data has loaded, for a missing key, or for a missing Value.
  /// </summary>
  public static string PlayerDataValue(string key) {
    if (GameTools.IsNullOrDefault(PlayerData)) {
      return null;
    }
    JsonObject result = (JsonObject)PlayerData.FunctionResult;
    object data = null;
    result.TryGetValue("Data", out data);
    JsonObject dataObject = (JsonObject)data;
    object entry = null;
    dataObject.TryGetValue(key, out entry);
    if (entry != null) {
      object val = null;
      ((JsonObject)entry).TryGetValue("Value", out val);
      if (val == null) {
        return null;
      }
      return (string)val;
    }
    return null;
  }

  /// <summary>
  /// Local-only update in the same {"Value": val} shape PlayerDataValue reads, so
  /// AddPlayerData("_username", "Hero12") makes PlayerDataValue("_username") return "Hero12". Does
  /// nothing before GetPlayerData has succeeded.
  /// </summary>
  public static void AddPlayerData(string key, string val) {
    if (PlayerData == null) {
      return;
    }
    JsonObject result = (JsonObject)PlayerData.FunctionResult;
    object data = null;
    result.TryGetValue("Data", out data);
    JsonObject dataObject = (JsonObject)data;
    JsonObject entry = new JsonObject();
    entry.Add("Value", val);
    dataObject.Remove(key);
    dataObject.Add(key, entry);
    result.Remove("Data");
    result.Add("Data", dataObject);
    PlayerData.FunctionResult = result;
  }

  /// <summary>
  /// Credits through the AddCH CloudScript. It is skipped entirely without an external wallet, and
  /// the wallet sent is the one stored in PlayerPrefs.
  /// </summary>
  public static void AddCHMB(string playerId, int amount, string wallet) {
    // No external wallet so no point in doing the rest
    if (!PlayerPrefs.HasKey("passport-external-wallet")) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("AddCHMB Failed: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("AddCHMB Success: " + (!GameTools.IsNullOrDefault(r) ? r.FunctionResult : ""));
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "AddCH",
        FunctionParameter = new { PlayerId = playerId, Amount = amount, Wallet = PlayerPrefs.GetString("passport-external-wallet") },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Writes the score as a player statistic named after the leaderboard; nothing is sent before
  /// sign-in.
  /// </summary>
  public static void SubmitToLeaderboard(int score, string leaderboard) {
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.LogWarning("Something went wrong with your API call. Here's some debug information:");
      Debug.LogError(e.GenerateErrorReport());
    };

    Action<UpdatePlayerStatisticsResult> OnSuccess = (updateResult) => {
      Debug.Log("Successfully submitted high score");
    };

    var request = new UpdatePlayerStatisticsRequest()
    {
        Statistics = new List<StatisticUpdate>() {
          new StatisticUpdate() { StatisticName = leaderboard, Value = score }
        }
    };
    PlayFabClientAPI.UpdatePlayerStatistics(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Fetches one page of a leaderboard with display names and avatar URLs, and turns each entry
  /// into a 12-slot string row for RankManager. An endPos below startPos is raised to startPos, and
  /// the count is clamped to 1..100. For example, startPos 0 and endPos 9 asks for 10 rows, while 0
  /// to 499 asks for 100.
  /// </summary>
  public static void GetLeaderboard(string leaderboard, int startPos, int endPos) {
    if (!UserSignedIn) {
      return;
    }
    if (endPos < startPos) {
      endPos = startPos;
    }
    int maxResults = Mathf.Clamp(endPos - startPos + 1, 1, 100);

    Action<PlayFabError> OnError = (e) => {
      Debug.Log("GetLeaderboard ERROR:\n" + e.GenerateErrorReport());
    };

    Action<GetLeaderboardResult> OnSuccess = (result) => {
      List<string[]> rows = new List<string[]>();
      List<PlayerLeaderboardEntry> entries = result != null ? result.Leaderboard : null;
      if (entries != null) {
        foreach (PlayerLeaderboardEntry entry in entries) {
          // Row: skin, level, position, score, name, tick, shiny, headpiece, coins, balance, NFT image, NFT id
          string[] row = new string[12];
          // Every slot starts as "???" so fields absent from the profile still render.
          for (int i = 0; i < row.Length; i++) {
            row[i] = "???";
          }
          PlayerProfileModel profile = entry != null ? entry.Profile : null;
          string displayName = profile?.DisplayName;
          string avatarUrl = profile?.AvatarUrl;
          row[RankManager.LEADERBOARD_NAME_INDEX] = string.IsNullOrEmpty(displayName) ? "???" : displayName;
          if (entry != null) {
            row[RankManager.LEADERBOARD_POS_INDEX] = entry.Position.ToString();
            row[RankManager.LEADERBOARD_SCORE_INDEX] = entry.StatValue.ToString();
          }

          // Avatar URL holds the profile values joined by "|"
          string skin = "raiden";
          string level = "???";
          string[] parts = null;
          // Fields follow the order UpdateAvatarAndLevelAsync joins them in: skin, level, shiny,
          // headpiece, tick, coins, combined balance, NFT image, NFT id. A missing skin falls back
          // to "raiden", and a shorter string leaves the later slots as "???".
          if (!string.IsNullOrEmpty(avatarUrl)) {
            parts = avatarUrl.Split('|');
          }
          if (parts != null && parts.Length > 0 && !string.IsNullOrEmpty(parts[0])) {
            skin = parts[0];
          }
          if (parts != null && parts.Length > 1 && !string.IsNullOrEmpty(parts[1])) {
            level = parts[1];
          }
          row[RankManager.LEADERBOARD_SKIN_INDEX] = skin;
          row[RankManager.LEADERBOARD_LEVEL_INDEX] = level;
          if (parts != null) {
            if (parts.Length > 2 && !string.IsNullOrEmpty(parts[2])) {
              row[RankManager.LEADERBOARD_SHINY_INDEX] = parts[2];
            }
            if (parts.Length > 3 && !string.IsNullOrEmpty(parts[3])) {
              row[RankManager.LEADERBOARD_HEADPIECE_INDEX] = parts[3];
            }
            if (parts.Length > 4 && !string.IsNullOrEmpty(parts[4])) {
              row[RankManager.LEADERBOARD_TICK_INDEX] = parts[4];
            }
            if (parts.Length > 5 && !string.IsNullOrEmpty(parts[5])) {
              // Slot 5 receives the coin count that UpdateAvatarAndLevelAsync writes in that
              // position.
              row[RankManager.LEADERBOARD_STARS_INDEX] = parts[5];
            }
            if (parts.Length > 6 && !string.IsNullOrEmpty(parts[6])) {
              row[RankManager.LEADERBOARD_CHMB_INDEX] = parts[6];
            }
            if (parts.Length > 7 && !string.IsNullOrEmpty(parts[7])) {
              row[RankManager.LEADERBOARD_LINKED_NFT_INDEX] = parts[7];
            }
            if (parts.Length > 8 && !string.IsNullOrEmpty(parts[8])) {
              row[RankManager.LEADERBOARD_LINKED_NFT_ID_INDEX] = parts[8];
            }
          }
          rows.Add(row);

          // Cache the current user's position if they appear in the list
          if (!string.IsNullOrEmpty(displayName)) {
            // The display name is name plus code, with the code starting at the first '#'. For
            // "Hero12#4821", namePart is "Hero12" and codePart is "#4821", which must equal
            // _username and _username-code in cached player data. A '#' at the start or as the
            // last character rules the entry out.
            int hashIndex = displayName.IndexOf('#');
            if (hashIndex > 0 && hashIndex < displayName.Length - 1) {
              string namePart = displayName.Substring(0, hashIndex);
              string codePart = displayName.Substring(hashIndex);
              string myName = PlayerDataValue("_username") ?? string.Empty;
              string myCode = PlayerDataValue("_username-code") ?? string.Empty;
              if (namePart == myName && codePart == myCode) {
                // PlayFab positions are zero-based, so Position 0 is cached as rank 1.
                int position = (entry != null ? entry.Position : 0) + 1;
                int score = entry != null ? entry.StatValue : 0;
                // The global board is cached without a reset time; the others take NextReset when
                // the server provides one.
                if (leaderboard != "Global Highscores" && result.NextReset.HasValue) {
                  UpdateLeaderboardCache(leaderboard, position, score, result.NextReset.Value);
                } else {
                  UpdateLeaderboardCache(leaderboard, position, score, default(DateTime));
                }
              }
            }
          }
        }
      }
      // Rows are passed on even when the page came back empty or without entries.
      if (RankManager.Instance != null) {
        RankManager.Instance.PopulateLeaderboardAsync(leaderboard, rows);
        if (leaderboard != "Global Highscores" && result != null && result.NextReset.HasValue) {
          RankManager.Instance.LeaderboardResetClock(result.NextReset.Value);
        }
      } else {
        Debug.Log("Skip UI populate: RankManager.Instance is null");
      }
    };

    var request = new GetLeaderboardRequest()
    {
        StatisticName = leaderboard,
        StartPosition = startPos,
        MaxResultsCount = maxResults,
        ProfileConstraints = new PlayerProfileViewConstraints() { ShowAvatarUrl = true, ShowDisplayName = true }
    };
    PlayFabClientAPI.GetLeaderboard(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Asks for the single entry around the player, which is the player's own. Only a positive score
  /// updates the cache, locks the three board buttons and scrolls the list to the player; a zero
  /// score changes nothing.
  /// </summary>
  public static void GetUserLeaderboardPosition(string leaderboard) {
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.LogWarning("Something went wrong with your API call. Here's some debug information:");
      Debug.LogError(e.GenerateErrorReport());
    };

    Action<GetLeaderboardAroundPlayerResult> OnSuccess = (result) => {
      PlayerLeaderboardEntry entry = result.Leaderboard[0];
      if (entry.StatValue > 0) {
        if (leaderboard != "Global Highscores") {
          UpdateLeaderboardCache(leaderboard, entry.Position + 1, entry.StatValue, result.NextReset.Value);
        } else {
          UpdateLeaderboardCache(leaderboard, entry.Position + 1, entry.StatValue, default(DateTime));
        }
        RankManager.Instance.WeeklyLeaderboardButton.interactable = false;
        RankManager.Instance.MonthlyLeaderboardButton.interactable = false;
        RankManager.Instance.GlobalLeaderboardButton.interactable = false;
        RankManager.Instance.ScrollLeaderboardToCurrentUser(leaderboard, entry.Position + 1, entry.StatValue);
      }
    };

    var request = new GetLeaderboardAroundPlayerRequest()
    {
        StatisticName = leaderboard,
        MaxResultsCount = 1,
        ProfileConstraints = new PlayerProfileViewConstraints() { ShowAvatarUrl = true, ShowDisplayName = true }
    };
    PlayFabClientAPI.GetLeaderboardAroundPlayer(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Wraps the callback API in a TaskCompletionSource so callers can await the player's weekly
  /// standing as (rank, score, next reset). The result is (-1, 0, null) before sign-in or on error;
  /// a non-positive score gives rank -1 and score 0 but still returns the reset time. Example:
  /// Position 4 with score 120 gives (5, 120, NextReset).
  /// </summary>
  public static Task<(int, int, DateTime?)> GetWeeklyLeaderboardPositionAsync() {
    var tcs = new TaskCompletionSource<(int, int, DateTime?)>();
    if (!UserSignedIn) {
      tcs.SetResult((-1, 0, null));
      return tcs.Task;
    }

    Action<GetLeaderboardAroundPlayerResult> OnSuccess = (result) => {
      PlayerLeaderboardEntry entry = result.Leaderboard[0];
      int position = -1;
      int score = 0;
      if (entry != null && entry.StatValue > 0) {
        position = entry.Position + 1;
        score = entry.StatValue;
      }
      tcs.TrySetResult((position, score, result.NextReset));
    };

    Action<PlayFabError> OnError = (error) => {
      Debug.LogWarning("GetWeeklyLeaderboardPositionAsync failed:");
      Debug.LogError(error.GenerateErrorReport());
      tcs.TrySetResult((-1, 0, null));
    };

    var request = new GetLeaderboardAroundPlayerRequest()
    {
        StatisticName = "Weekly Highscores",
        MaxResultsCount = 1,
        ProfileConstraints = new PlayerProfileViewConstraints() { ShowAvatarUrl = true, ShowDisplayName = true }
    };
    PlayFabClientAPI.GetLeaderboardAroundPlayer(request, OnSuccess, OnError);
    return tcs.Task;
  }

  /// <summary>
  /// Routes a result to the fields for one of the three known board names; any other name changes
  /// nothing. The reset is stored only when GameTools.IsNullOrDefault rejects it, and callers pass
  /// default(DateTime) for the global board.
  /// </summary>
  private static void UpdateLeaderboardCache(string leaderboard, int pos, int score, DateTime reset = default(DateTime)) {
    if (leaderboard == "Weekly Highscores") {
      UserWeeklyLeaderboardPos = pos;
    } else if (leaderboard == "Monthly Highscores") {
      UserMonthlyLeaderboardPos = pos;
    } else if (leaderboard == "Global Highscores") {
      UserGlobalLeaderboardPos = pos;
    }
    if (leaderboard == "Weekly Highscores") {
      UserWeeklyLeaderboardScore = score;
    } else if (leaderboard == "Monthly Highscores") {
      UserMonthlyLeaderboardScore = score;
    } else if (leaderboard == "Global Highscores") {
      UserGlobalLeaderboardScore = score;
    }
    if (!GameTools.IsNullOrDefault(reset)) {
      if (leaderboard == "Weekly Highscores") {
        UserWeeklyLeaderboardReset = reset;
      } else if (leaderboard == "Monthly Highscores") {
        UserMonthlyLeaderboardReset = reset;
      } else if (leaderboard == "Global Highscores") {
        UserGlobalLeaderboardReset = reset;
      }
    }
  }

  /// <summary>
  /// Publishes the player's profile summary as the PlayFab avatar URL, a pipe-joined record such as
  /// "raiden|12|false|true|gold|350|15.5|false|false" that GetLeaderboard splits back into row
  /// fields. An upload happens only when skin or level differ from the last upload, or when
  /// shinyButton forces it; the wallet balance is fetched before that check. It returns early
  /// before sign-in, or when an NFT is linked without a usable wallet, in which case the NFT is
  /// unlinked first.
  /// </summary>
  public static async Task UpdateAvatarAndLevelAsync(bool shinyButton = false)
  {
      if (!UserSignedIn) {
        return;
      }

      // Seems user somehow can link a blank wallet
      if (PlayerPrefs.HasKey("linked-nft-id")) {
        if (GameTools.IsNullOrDefault(PlayerPrefs.GetString("passport-external-wallet")) || PlayerPrefs.GetString("passport-external-wallet") == "" || PlayerPrefs.GetString("passport-external-wallet") == "(Pending)") {
          RankManager.Instance.UnlinkNFT();
          return;
        }
      }

      // Gather input data from the game
    string skin = SkinManager.Instance.GetCurrentSkinName();
    string level = RankManager.Instance.GetLevel().ToString(CultureInfo.InvariantCulture);
    // The skin's own shininess counts only without a linked NFT; a shiny linked NFT then forces
    // true.
    bool shinyState = PlayerPrefs.GetString(skin + "-shiny-enabled") == "true" && !PlayerPrefs.HasKey("linked-nft-id");

    if (PlayerPrefs.GetString("linked-nft-shiny") == "true") {
      shinyState = true;
    }
    
    string hasHeadpiece = SkinManager.Instance.hasHeadpiece().ToString().ToLowerInvariant();
    // New linked NFT img for avatar
    string linkedNFT = PlayerPrefs.HasKey("linked-nft-id") ? PlayerPrefs.GetString("linked-nft-img") : "false";
    string linkedNFTID =  PlayerPrefs.HasKey("linked-nft-id") ? PlayerPrefs.GetString("linked-nft-id") : "false";

      // New community tick
      string tick = GetTickStatus();

      // Combined wallet and in-game balance for the leaderboard
      float CHMBWhite = await MoralisAPI.GetCHMBWalletBalance(PlayerPrefs.GetString("passport-external-wallet"));
      float CHMBGold = CHMB;
      // Balances are added as decimals, so wallet 12.5 plus in-game 3 becomes "15.5" with
      // invariant formatting. The float-to-decimal conversion keeps about 7 significant digits.
      decimal wallet = Convert.ToDecimal(CHMBWhite);
      decimal game = Convert.ToDecimal(CHMBGold);
      decimal total = wallet + game;
      string total2Decimal = total.ToString(CultureInfo.InvariantCulture);

      // Build combined string
      string combined = string.Join("|", new string[] {
        skin,
        level,
        shinyState.ToString().ToLowerInvariant(),
        hasHeadpiece,
        tick,
        Coins.ToString(CultureInfo.InvariantCulture),
        total2Decimal,
        linkedNFT,
        linkedNFTID
      });

      // Skip the update when skin and level are unchanged
      if (!shinyButton && PrevSkinUpdate == skin && PrevLevelUpdate == level) {
        return;
      }

      // Activity is recorded only when an upload follows.
      UpdatePlayerActivity();
      // Build the update avatar URL request
      var updateAvatarRequest = new UpdateAvatarUrlRequest { ImageUrl = combined };

      // Define the success callback for updating the avatar
      Action<EmptyResponse> onUpdateAvatarSuccess = (result) => {
        // Indicate that the avatar was updated successfully
        Debug.Log("UpdateAvatarAndRank Success!");
      };
      // Define the error callback for updating the avatar
      Action<PlayFabError> onUpdateAvatarError = (e) => {
        Debug.LogWarning("UpdateAvatarAndLevelAsync Failed: " + e.ErrorMessage);
      };

      // Send the update avatar URL request to PlayFab
      PlayFabClientAPI.UpdateAvatarUrl(updateAvatarRequest, onUpdateAvatarSuccess, onUpdateAvatarError);
      // The previous values are recorded when the request is sent, not on success, so a failed
      // upload is not repeated until skin or level change.
      PrevSkinUpdate = skin;
      PrevLevelUpdate = level;
  }

   // Abbreviate number function
  public static string AbbreviateNumber(decimal n) {
    // Retrieve the absolute value of n
    decimal absValue = Math.Abs(n);

    // Threshold values in decimal
    decimal thresholdT = 1000000000000m; // 1,000,000,000,000
    decimal thresholdB = 1000000000m;    // 1,000,000,000
    decimal thresholdM = 1000000m;       // 1,000,000
    decimal thresholdK = 1000m;          // 1,000

    // Picks the largest threshold the absolute value reaches, so negatives scale like positives:
    // -1500 becomes "-1.5K". For 1250, 1250 / 1000 = 1.25, which rounds away from zero to 1.3,
    // giving "1.3K". For 2000 the result "2.0" is trimmed to "2K". Values below 1000 are rounded
    // to whole numbers, so 999.5 gives "1000" without a suffix.
    string suffix;
    decimal divisor;

    if (absValue >= thresholdT)
    {
        suffix = "T";
        divisor = thresholdT;
    }
    else if (absValue >= thresholdB)
    {
        suffix = "B";
        divisor = thresholdB;
    }
    else if (absValue >= thresholdM)
    {
        suffix = "M";
        divisor = thresholdM;
    }
    else if (absValue >= thresholdK)
    {
        suffix = "K";
        divisor = thresholdK;
    }
    else
    {
        // For values below 1,000, just round to an integer
        return Math.Round(n, 0, MidpointRounding.AwayFromZero)
                  .ToString("0", CultureInfo.InvariantCulture);
    }

    // Divide to get the scaled value
    decimal scaled = n / divisor;

    // Round to 1 decimal place
    scaled = Math.Round(scaled, 1, MidpointRounding.AwayFromZero);

    // Convert to string with exactly 1 decimal place
    string numberString = scaled.ToString("0.0", CultureInfo.InvariantCulture);

    // If it ends with ".0", remove the decimal portion (e.g. "2.0" -> "2")
    if (numberString.EndsWith(".0", StringComparison.InvariantCulture))
    {
        numberString = numberString.Substring(0, numberString.Length - 2);
    }

    // Finally, append the suffix
    return numberString + suffix;
  }

  /// <summary>
  /// Maps valley-pass items to a tick colour: noble is green, hero blue, king gold and god red,
  /// including the -1/-3/-6/-12 variants. Every item is checked and later matches overwrite earlier
  /// ones, so with several passes the last one in inventory order wins; "false" means none. It
  /// reads the inventory field directly and needs the inventory loaded.
  /// </summary>
  public static string GetTickStatus()  {

    // Check the inventory for the user's valley pass
    string tick = "false";
    foreach (ItemInstance item in inventory) {

      // Noble
      if (item.ItemId == "valley-pass-noble") {
        tick = "green";
      }

      if (item.ItemId == "valley-pass-noble-1") {
        tick = "green";
      }

      if (item.ItemId == "valley-pass-noble-3") {
        tick = "green";
      }

      if (item.ItemId == "valley-pass-noble-6") {
        tick = "green";
      }

      if (item.ItemId == "valley-pass-noble-12") {
        tick = "green";
      }
      // Hero
      if (item.ItemId == "valley-pass-hero") {
        tick = "blue";
      }

      if (item.ItemId == "valley-pass-hero-1") {
        tick = "blue";
      }

      if (item.ItemId == "valley-pass-hero-3") {
        tick = "blue";
      }

      if (item.ItemId == "valley-pass-hero-6") {
        tick = "blue";
      }

      if (item.ItemId == "valley-pass-hero-12") {
        tick = "blue";
      }
      // King
      if (item.ItemId == "valley-pass-king") {
        tick = "gold";
      } 

      if (item.ItemId == "valley-pass-king-1") {
        tick = "gold";
      }

      if (item.ItemId == "valley-pass-king-3") {
        tick = "gold";
      }
      
      if (item.ItemId == "valley-pass-king-6") {
        tick = "gold";
      }

      if (item.ItemId == "valley-pass-king-12") {
        tick = "gold";
      }
      // God
      if (item.ItemId == "valley-pass-god") {
        tick = "red";
      }

      if (item.ItemId == "valley-pass-god-1") {
        tick = "red";
      }

      if (item.ItemId == "valley-pass-god-3") {
        tick = "red";
      }

      if (item.ItemId == "valley-pass-god-6") {
        tick = "red";
      }

      if (item.ItemId == "valley-pass-god-12") {
        tick = "red";
      }
    }

    return tick;
  }

  /// <summary>
  /// Sends the stored external wallet to the updatePlayerWallet CloudScript; without one, nothing
  /// is sent.
  /// </summary>
  public static void UpdatePlayerWallet() {
    // No external wallet so no point in doing the rest
    if (!PlayerPrefs.HasKey("passport-external-wallet")) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("UpdatePlayerWallet Failed: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("UpdatePlayerWallet Success: " + (!GameTools.IsNullOrDefault(r) ? r.FunctionResult : ""));
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "updatePlayerWallet",
        FunctionParameter = new { ExternalWallet = PlayerPrefs.GetString("passport-external-wallet") },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Adds the collected coins and CHMB locally first, then reports them to collectCoins. If the
  /// result text lacks "true", both additions are undone; a request error leaves them in place.
  /// Calls before sign-in, with nothing collected, or while another update is pending return
  /// without changing anything. Example: 40 coins at 100 shows 140 at once and drops back to 100 on
  /// a rejected result.
  /// </summary>
  public static void UpdateCloudCoinCount(int coinsCollected, int chmbCollected, bool continueForCoins = false) {
    if (!UserSignedIn || ((coinsCollected < 1 && chmbCollected < 1) || IsUpdatingCoinCount)) {
      return;
    }
    IsUpdatingCoinCount = true;
    Coins += coinsCollected;
    CHMB += chmbCollected;

    Action<PlayFabError> OnError = (e) => {
      IsUpdatingCoinCount = false;
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      IsUpdatingCoinCount = false;
      // Acceptance is a substring test on the result's text, so any "true" in it counts.
      if (!r.FunctionResult.ToString().Contains("true")) {
        Coins -= coinsCollected;
      }
      if (!r.FunctionResult.ToString().Contains("true")) {
        CHMB -= chmbCollected;
      }

      // continueForCoins is requested only after the collection has answered successfully, not
      // after an error.
      if (continueForCoins) {
        ContinueForCoins();
      }

    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "collectCoins",
        FunctionParameter = new { CoinAmount = coinsCollected, CHMBAmount = chmbCollected },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Claims the daily pass reward at most once per interval: 30 s when opened from the pass popup,
  /// 300 s otherwise, and no wait right after a purchase. Example: with the last check at 100 s, a
  /// non-popup call at 250 s is skipped because 150 &lt; 300. The timestamp is taken before the
  /// request, so a failed request still starts the wait. Players without a pass never reach the
  /// request.
  /// </summary>
  public static void ValleyPassDailyRewards(bool fromPassPopup = false, bool purchased = false) {

    float minDelayBetweenVPChecks = fromPassPopup ? 30 : 300; // 5mins
    if (purchased) {
      minDelayBetweenVPChecks = 0;
    }

    if (!GameTools.IsNullOrDefault(lastGPDRCheck) && Time.realtimeSinceStartup - lastGPDRCheck < minDelayBetweenVPChecks) {
      return;
    }
    if (!HasValleyPass()) {
      return;
    }

    lastGPDRCheck = Time.realtimeSinceStartup;

    Action<PlayFabError> OnError = (e) => {
      Debug.Log("GalacticPassDailyRewards fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      bool grantRewards = (GetJsonValue(r.FunctionResult, "grantRewards", true) != null && GetJsonValue(r.FunctionResult, "grantRewards", true) != "") ? GetJsonValue(r.FunctionResult, "grantRewards", true) == "true" ? true : false : false;
      // Missing or empty amounts fall back to 0; on a grant, coins are added locally and the
      // inventory refresh then brings the server's balance.
      int coinAmount = (GetJsonValue(r.FunctionResult, "coinAmount", true) != null && GetJsonValue(r.FunctionResult, "coinAmount", true) != "") ? int.Parse(GetJsonValue(r.FunctionResult, "coinAmount", true)) : 0;
      int xpAmount = (GetJsonValue(r.FunctionResult, "xpAmount", true) != null && GetJsonValue(r.FunctionResult, "xpAmount", true) != "") ? int.Parse(GetJsonValue(r.FunctionResult, "xpAmount", true)) : 0;
      if (grantRewards) {
        Coins += coinAmount;
        UpdateLocalInventory();
        RankManager.Instance.AddXP(xpAmount);
        UIManager.Instance.LuckyStarsBurst(true);
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "galacticPassDailyRewards",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
    
  }

  /// <summary>
  /// Runs only for signed-in players on Android; the outcome is only logged.
  /// </summary>
  public static void CloudResetScoresAndStats() {
    if (!UserSignedIn || !GameTools.IsAndroid()) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("CloudResetScoresAndStats Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("CloudResetScoresAndStats Success!");
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "cloudResetScoresAndStats",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Android only. Adds the run's coins and CHMB locally, then sends them with the stats string to
  /// cloudGameOver; the local totals are not rolled back on error. First it advances a first-play
  /// gift chain: a played first game leads to GiveFreeChest, a received chest leads to
  /// GiveFreeCoins, and received coins set quests-tut-ready. The grant flags are set asynchronously
  /// and checked in reverse order, so each step can only fire on a later game over.
  /// </summary>
  public static void CloudGameOver(int coinsCollected, int chmbCollected, string stats) {
    if (!UserSignedIn || !GameTools.IsAndroid()) {
      return;
    }
    Coins += coinsCollected;
    CHMB += chmbCollected;

    // Sneaky offline gifts with first play bundle
    if (!PlayerPrefs.HasKey("quests-tut-ready") && PlayerPrefs.GetString("received-free-coins") == "true") {
      // Can now tell quest system to start tutorial
      PlayerPrefs.SetString("quests-tut-ready", "true");
    }
    // free-coins-ready becomes "true" only after a refused grant, which stops further requests on
    // later runs; the chest check below works the same way.
    if (PlayerPrefs.GetString("free-coins-ready") != "true" && PlayerPrefs.GetString("received-free-chest") == "true" && PlayerPrefs.GetString("received-free-coins") != "true") {
      // Free coins ready
      GiveFreeCoins();
    }
    if (PlayerPrefs.GetString("free-chest-ready") != "true" && PlayerPrefs.GetString("played-first-game") == "true" && PlayerPrefs.GetString("received-free-chest") != "true") {
      // Free chest ready
      GiveFreeChest();
    }
    
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("CloudGameOver Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "cloudGameOver",
        FunctionParameter = new { coins = coinsCollected, chmb = chmbCollected, AkJzTkKaStats = stats }, // Argument that is passed into the CloudScript, available on the Server object.
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }
  

  /// <summary>
  /// Sends only the values that are set, judged by GameTools.IsNullOrDefault: XP alone, Level
  /// alone, or both. With both unset, none of the branches runs and request is still null at the
  /// send. updateProfile chains an avatar refresh after success.
  /// </summary>
  public static void UpdateXPandLevel(float _xp = 0f, float _level = 0f, bool updateProfile = false) {

    // This function should not be called out of game and will potentially throw an error if it is
    if (!UserReady()) {
      return;
    }

    Action<PlayFabError> OnError = (e) => {
      Debug.Log("UpdateXPandLevel Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      if (updateProfile) {
        UpdateAvatarAndLevelAsync();
      }
    };

    ExecuteCloudScriptRequest request = null;
    if (!GameTools.IsNullOrDefault(_xp) && GameTools.IsNullOrDefault(_level)) {
      request = new ExecuteCloudScriptRequest()
      {
          FunctionName = "updateXPandLevel",
          FunctionParameter = new { XP = _xp }, // Argument that is passed into the CloudScript, available on the Server object.
      };
    } else if (GameTools.IsNullOrDefault(_xp) && !GameTools.IsNullOrDefault(_level)) {
      request = new ExecuteCloudScriptRequest()
      {
          FunctionName = "updateXPandLevel",
          FunctionParameter = new { Level = _level }, // Argument that is passed into the CloudScript, available on the Server object.
      };
    } else if (!GameTools.IsNullOrDefault(_xp) && !GameTools.IsNullOrDefault(_level)) {
      request = new ExecuteCloudScriptRequest()
      {
          FunctionName = "updateXPandLevel",
          FunctionParameter = new { XP = _xp, Level = _level}, // Argument that is passed into the CloudScript, available on the Server object.
      };
    }
    
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  public static void CloudQuests() {

    // The queue contents are logged before the guard, and nothing is sent when both queues are
    // empty.
    Debug.Log("###### User: " + UserSignedIn.ToString() + " compQuests: " + completedQuestsString + " claimedQuestsString: " + claimedQuestsString);
    if (!UserSignedIn || ((completedQuestsString == "" && claimedQuestsString == ""))) {
      return;
    }

    // Both queues are emptied when the request answers, success or failure, including titles
    // appended while it was in flight.
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("CloudQuests Fail: " + e.ErrorMessage);
      // Reset regardless
      completedQuestsString = "";
      claimedQuestsString = "";
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      // Reset
      completedQuestsString = "";
      claimedQuestsString = "";
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "cloudQuests",
        FunctionParameter = new { COMPQUESTS = completedQuestsString, CLAIMQUEST = claimedQuestsString }, // Argument that is passed into the CloudScript, available on the Server object.
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Queues an encoded title in the completed or claimed list unless either list already holds it.
  /// For example, "Jump High" is encoded to "Jump-High", and a completed queue of "A" becomes
  /// "A,Jump-High". A title queued as completed can't also be queued as claimed until CloudQuests
  /// flushes.
  /// </summary>
  public static void BuildQuestsString(string questTitle, bool completedString = true) {
    if (completedQuestsString.Split(',').Contains(EncodeQuestTitle(questTitle)) || claimedQuestsString.Split(',').Contains(EncodeQuestTitle(questTitle))) {
      // Cannot add duplicates
      return;
    }
    if (completedString) {
      if (completedQuestsString == "") {
        completedQuestsString = EncodeQuestTitle(questTitle);
      }else{
        completedQuestsString = completedQuestsString + "," + EncodeQuestTitle(questTitle);
      }
    }else{
      if (claimedQuestsString == "") {
        claimedQuestsString = EncodeQuestTitle(questTitle);
      }else{
        claimedQuestsString = claimedQuestsString + "," + EncodeQuestTitle(questTitle);
      }
    }
  }

  /// <summary>
  /// Adds quests whose -completed or -claimed PlayerPrefs flag is set but which are missing from
  /// the matching queue. Each list is topped up only when it already holds at least one title.
  /// </summary>
  public static void PreviouslySavedQuests() {
    // Some quests may have been completed or claimed immediately after logged in from recording the notifications
    if (completedQuestsString != "") {
      foreach (Quest quest in QuestsManager.Instance.Quests) {
        if (!completedQuestsString.Split(',').Contains(EncodeQuestTitle(quest.Title)) && PlayerPrefs.HasKey(quest.Title + "-completed")) {
          completedQuestsString = completedQuestsString + "," + EncodeQuestTitle(quest.Title);
        }
      }
    }
    if (claimedQuestsString != "") {
      foreach (Quest quest in QuestsManager.Instance.Quests) {
        if (!claimedQuestsString.Split(',').Contains(EncodeQuestTitle(quest.Title)) && PlayerPrefs.HasKey(quest.Title + "-claimed")) {
          claimedQuestsString = claimedQuestsString + "," + EncodeQuestTitle(quest.Title);
        }
      }
    }
  }

  // Spaces and commas are banned from PlayFab
  private static string EncodeQuestTitle(string questTitle) {
    // A null or default title is queued as the literal "null".
    if (GameTools.IsNullOrDefault(questTitle)) {
      return "null";
    }
    return questTitle.Replace(" ", "-").Replace(",", "~");
  }
  /// <summary>
  /// Inverse mapping used when server titles become PlayerPrefs keys, so "Jump-High" turns back
  /// into "Jump High".
  /// </summary>
  private static string DecodeQuestTitle(string questTitle) {
    return questTitle.Replace("-", " ").Replace("~", ",");
  }

  /// <summary>
  /// Restores server-side progress into PlayerPrefs and then sets StatsReady. stats is
  /// comma-separated "key|value" pairs stored as ints, so "a|5,b|12" sets a to 5 and b to 12. The
  /// quest lists are comma-separated encoded titles that become "&lt;title&gt;-completed" or
  /// "&lt;title&gt;-claimed" set to "true". A non-empty starter overwrites the local one, and an
  /// error leaves StatsReady unset.
  /// </summary>
  public static void UpdateLocalStatsAndQuestData() {
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("getStatsAndQuestData Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("getStatsAndQuestData Success!");
      string starter = (GetJsonValue(r.FunctionResult,"starter") != null && GetJsonValue(r.FunctionResult,"starter") != "") ? GetJsonValue(r.FunctionResult,"starter") : null;
      string[] stats = (GetJsonValue(r.FunctionResult, "stats") != null && GetJsonValue(r.FunctionResult, "stats") != "") ? GetJsonValue(r.FunctionResult, "stats").Split(',') : null;
      // Quest saving
      string[] completedQuests = (GetJsonValue(r.FunctionResult, "completedQuests") != null && GetJsonValue(r.FunctionResult, "completedQuests") != "") ? GetJsonValue(r.FunctionResult, "completedQuests").Split(',') : null;
      string[] claimedQuests = (GetJsonValue(r.FunctionResult, "claimedQuests") != null && GetJsonValue(r.FunctionResult, "claimedQuests") != "") ? GetJsonValue(r.FunctionResult, "claimedQuests").Split(',') : null;
      // Generic stats and data sorting
      if (stats != null) {
        foreach (string val in stats) {
            PlayerPrefs.SetInt(val.Split('|')[0], int.Parse(val.Split('|')[1]));
        }
      }
      // Quests sorting if applicable
      if (completedQuests != null) {
        foreach (string title in completedQuests) {
          PlayerPrefs.SetString(DecodeQuestTitle(title) + "-completed", "true");
        }
      }
      if (claimedQuests != null) {
        foreach (string title in claimedQuests) {
          PlayerPrefs.SetString(DecodeQuestTitle(title) + "-claimed", "true");
        }
      }

      // For restoring starter after lost playerprefs
      if (!GameTools.IsNullOrDefault(starter) && starter != "") {
        PlayerPrefs.SetString("starter", starter);
      }

      StatsReady = true;

    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "getStatsAndQuestData",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  // Promo code. Not the same as item
  public static void PromoCode(string theCode) {
    // The cloudPromoCode result carries codeResult ("error" on rejection, otherwise passed to
    // PromoCodeSuccess) and skinID ("null" when no skin is granted). A granted skin is equipped at
    // once; codeCallback goes to PromoCodeSuccess and, when run, opens the skin popup 1 s later.
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("PromoCode Fail: " + e.ErrorMessage);
      UIManager.Instance.PromoCodeError();
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("PromoCode function call Success!");
      string codeResult = GetJsonValue(r.FunctionResult, "codeResult", true);
      string skinID = GetJsonValue(r.FunctionResult, "skinID", true);
      Action codeCallback = null;
      if (codeResult != "error") {
        // Set as current skin and call notif pop
        if (skinID != "null") {
          SkinManager.Instance.SetCurrentSkin(skinID);
          codeCallback = () => {GameTools.DoAfter(()=> {SkinManager.Instance.ShinyPopup(false, skinID, true); }, 1f);};
        }
        UIManager.Instance.PromoCodeSuccess(codeResult, codeCallback);
        // Assume that promo codes contain currency item and update inventory
        UpdateLocalInventory();
      }else{
        UIManager.Instance.PromoCodeError();
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "cloudPromoCode",
        FunctionParameter = new { triedCode = theCode },
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Asks hasReceivedFreeChest for the chest. A "status" of "true" marks it received; anything else
  /// sets free-chest-ready, which stops CloudGameOver from asking again.
  /// </summary>
  public static void GiveFreeChest() {
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("GiveFreeChest Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("GiveFreeChest function call Success!");
      // Not granted
      if (GetJsonValue(r.FunctionResult, "status", true) != "true") {
        PlayerPrefs.SetString("free-chest-ready", "true");
      }else{
        PlayerPrefs.SetString("free-chest-ready", "false");
        PlayerPrefs.SetString("received-free-chest", "true");
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "hasReceivedFreeChest",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Same pattern as GiveFreeChest for the coin gift; received-free-coins later unlocks
  /// quests-tut-ready in CloudGameOver.
  /// </summary>
  public static void GiveFreeCoins() {
    if (!UserSignedIn) {
      return;
    }
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("GiveFreeCoins Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("GiveFreeCoins function call Success!");
      // Not granted
      if (GetJsonValue(r.FunctionResult, "status", true) != "true") {
        PlayerPrefs.SetString("free-coins-ready", "true");
      }else{
        PlayerPrefs.SetString("free-coins-ready", "false");
        PlayerPrefs.SetString("received-free-coins", "true");
      }
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "hasReceivedFreeCoins",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  /// <summary>
  /// Calls any argument-less CloudScript function by name when signed in, and only logs the
  /// outcome.
  /// </summary>
  public static void PlayFabCall(string functionName) {
    if (!UserSignedIn) {
      return;
    }

    Action<PlayFabError> OnError = (e) => {
      Debug.Log(functionName + " Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log(functionName + " function call Success!");
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = functionName,
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  public static int MAX_FRIENDSHIP_LEVEL = 30;
  /// <summary>
  /// Set by GetPlayerData once both title and player data are cached; GooglePlayGamesSignOut does
  /// not clear it.
  /// </summary>
  public static bool InternalDataReady = false;
  /// <summary>
  /// Skin and level of the last avatar upload, which UpdateAvatarAndLevelAsync compares against to
  /// skip unchanged uploads.
  /// </summary>
  private static string PrevSkinUpdate = "";
  private static string PrevLevelUpdate = "";

  /// <summary>
  /// Looks up a top-level member of a CloudScript FunctionResult, which must be a JsonObject, and
  /// returns it as text, or null when absent. Callers compare the text with "true" or pass it to
  /// int.Parse.
  /// </summary>
  private static string GetJsonValue(object obj, string valueName, bool serialize = true) {
      ISerializerPlugin serializer = PluginManager.GetPlugin<ISerializerPlugin>(PluginContract.PlayFab_Serializer);
      if (serialize) {
        serializer.SerializeObject(obj);
      }
      object val;
      if (((JsonObject)obj).TryGetValue(valueName, out val)) {
          return val.ToString();
      }
      return null;
  }

  /// <summary>
  /// realtimeSinceStartup of the last daily-reward request, 0 until the first one.
  /// </summary>
  private static float lastGPDRCheck = 0;
  /// <summary>
  /// In-game "CH" balance, loaded by UpdateLocalInventory and adjusted locally by coin collection
  /// and game over.
  /// </summary>
  public static float CHMB = 0;
  private static DateTime lastCallTime = DateTime.MinValue;

  /// <summary>
  /// Reached from UpdateCloudCoinCount when continueForCoins is set; the result is ignored.
  /// </summary>
  public static void ContinueForCoins() {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Continue Error");
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "continueForCoins",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  // bundle
  public static void PurchaseCoins(int bundleID) {
    // Both outcomes refresh the inventory, so the displayed balance ends up matching the server
    // after a bundle grant.
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Grant Coins Error, bundleID: " + bundleID);
      UpdateLocalInventory();
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      UpdateLocalInventory();
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "grantCoins",
        FunctionParameter = new { purchasedBundleID = bundleID }, // Argument that is passed into the CloudScript, available on the Server object.
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  // amount
  public static void GrantCurrency(int amount) {
    // As with PurchaseCoins, the inventory is refreshed whether the grant succeeds or fails.
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Grant Currency Error, amount: " + amount);
      UpdateLocalInventory();
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      UpdateLocalInventory();
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "grantCurrency",
        FunctionParameter = new { purchasedAmount = amount }, // Argument that is passed into the CloudScript, available on the Server object.
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  // quantity is optional
  public static void GrantItem(string itemID, Action callback = null, int qty = 1) {
    // The callback goes to UpdateLocalInventory, which runs it after the refresh whether or not
    // the grant worked.
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Grant Item Error, itemID: " + itemID);
      UpdateLocalInventory(callback);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      UpdateLocalInventory(callback);
      Debug.Log("###### Item Granted!");
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "grantItem",
        FunctionParameter = new { purchasedItemID = itemID, itemQty = qty }, // Argument that is passed into the CloudScript, available on the Server object.
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }
  
  /// <summary>
  /// Records activity through the recordPlayerActivity CloudScript; UpdateAvatarAndLevelAsync calls
  /// it before each avatar upload.
  /// </summary>
  public static void UpdatePlayerActivity() {
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("UpdatePlayerActivity Fail: " + e.ErrorMessage);
    };

    Action<ExecuteCloudScriptResult> OnSuccess = (r) => {
      Debug.Log("UpdatePlayerActivity Success: " + r.FunctionResult);
    };

    var request = new ExecuteCloudScriptRequest()
    {
        FunctionName = "recordPlayerActivity",
    };
    PlayFabClientAPI.ExecuteCloudScript(request, OnSuccess, OnError);
  }

  // Some items have special purpose in the inv and are important to check upon start
  public static bool HasFuelTankUpgrade(string tankID) {
    // Only "silver_fuel_tank" and "gold_fuel_tank" are recognised. Any other ID, no sign-in, or no
    // inventory gives false.
    if (!userSignedIn) {
      return false;
    }
    bool tank = false;
    if (!GameTools.IsNullOrDefault(Inventory) && (tankID == "silver_fuel_tank" || tankID == "gold_fuel_tank")) {
      foreach (ItemInstance item in Inventory) {
        if (item.ItemId == tankID) {
          tank = true;
          break;
        }
      }
    }
    return tank;
  }

  private static bool ValleyPassStatus = false;
  /// <summary>
  /// Returns false until UserReady. The scan covers the four base tiers and their -1/-3/-6/-12
  /// variants, and runs only while GameTools.IsNullOrDefault treats the cached status as unset;
  /// once a scan finds a pass, the cached true is returned without rescanning. Each scan also sets
  /// or deletes the has-valley-pass PlayerPrefs key.
  /// </summary>
  public static bool HasValleyPass() {
    if (!UserReady()) {
      return false;
    }
    if (GameTools.IsNullOrDefault(ValleyPassStatus)) {
      bool valleyPass = false;
      if (!GameTools.IsNullOrDefault(Inventory)) {
        foreach (ItemInstance item in Inventory) {
          if (item.ItemId == "valley-pass-noble") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-hero") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-king") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-god") {
            valleyPass = true;
            break;
          }
          // New
          if (item.ItemId == "valley-pass-noble-1") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-noble-3") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-noble-6") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-noble-12") {
            valleyPass = true;
            break;
          }

          if (item.ItemId == "valley-pass-hero-1") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-hero-3") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-hero-6") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-hero-12") {
            valleyPass = true;
            break;
          }

          if (item.ItemId == "valley-pass-king-1") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-king-3") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-king-6") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-king-12") {
            valleyPass = true;
            break;
          }

          if (item.ItemId == "valley-pass-god-1") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-god-3") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-god-6") {
            valleyPass = true;
            break;
          }
          if (item.ItemId == "valley-pass-god-12") {
            valleyPass = true;
            break;
          }
        }
      }
      // Passport ready can use this immediately
      if (valleyPass) {
        PlayerPrefs.SetString("has-valley-pass", "true");
      } else {
        // Paranoid reset
        PlayerPrefs.DeleteKey("has-valley-pass");
      }
      // Set the local var
      ValleyPassStatus = valleyPass;
      return valleyPass;
    }else{
      return ValleyPassStatus;
    }
  }

  public static void LogInFromSettings() {
  }

  /// <summary>
  /// Price in "SC" of the last catalog entry with this ID, or 0 when the item isn't in the catalog.
  /// </summary>
  public static int GetItemPrice(string itemID) {
    int itemPrice = 0;
    foreach (CatalogItem shopItem in ShopCatalog) {
      if (shopItem.ItemId == itemID) {
        itemPrice = (int)shopItem.VirtualCurrencyPrices[VirtualCurrencyCode];
      }
    }
    return itemPrice;
  }

  public static void OpenUrl(string url) {
    Application.OpenURL(url);
  }

  /// <summary>
  /// Durable means the catalog item has neither a usage count nor a usage period; unknown IDs count
  /// as not durable.
  /// </summary>
  public static bool itemIsDurable(string itemID) {
    bool isDurable = false;
    foreach (CatalogItem shopItem in ShopCatalog) {
      if (shopItem.ItemId == itemID) {
        isDurable = (shopItem.Consumable.UsageCount == null && shopItem.Consumable.UsagePeriod == null);
      }
    }
    return isDurable;
  }

  /// <summary>
  /// True when the matching catalog entry has ItemClass "skin"; unknown IDs give false.
  /// </summary>
  public static bool itemIsSkin(string itemID) {
    bool isSkin = false;
    foreach (CatalogItem shopItem in ShopCatalog) {
      if (shopItem.ItemId == itemID) {
        isSkin = (shopItem.ItemClass == "skin");
      }
    }
    return isSkin;
  }

  /// <summary>
  /// Returns the instance ID of the last matching inventory entry, or "" when there is none;
  /// ConsumeItem consumes from that instance.
  /// </summary>
  public static string GetItemInstanceID(string itemID) {
    // WARNING: Does not get first instance in inventory - ONLY for currency items etc
    string InstanceID = "";
    foreach (ItemInstance invItem in Inventory) {
      if (invItem.ItemId == itemID) {
        InstanceID = invItem.ItemInstanceId;
      }
    }
    return InstanceID;
  }

  /// <summary>
  /// Falls back to a placeholder text when the ID is not in the catalog.
  /// </summary>
  public static string GetItemDisplayName(string itemID) {
    string DisplayName = "Name Goes Here";
    foreach (CatalogItem shopItem in ShopCatalog) {
      if (shopItem.ItemId == itemID) {
        DisplayName = shopItem.DisplayName;
      }
    }
    return DisplayName;
  }

  /// <summary>
  /// These setters are not the only writers: GetTickStatus reads inventory directly, and
  /// RetryShinyChance changes coins directly.
  /// </summary>
  public static List<ItemInstance> Inventory {
      get { return inventory; }
      set { inventory = value; }
  }

  public static List<CatalogItem> ShopCatalog {
      get { return shopItems; }
      set { shopItems = value; }
  }

  public static string PlayGamesID {
      get { return playGamesID; }
      set { playGamesID = value; }
  }

  public static string PlayFabID {
      get { return playFabID; }
      set { playFabID = value; }
  }

  public static string AndroidDeviceID {
      get { return androidDeviceID; }
      set { androidDeviceID = value; }
  }

  public static bool UserSignedIn {
      get { return userSignedIn; }
      set { userSignedIn = value; }
  }

  public static bool InventoryReady {
      get { return inventoryReady; }
      set { inventoryReady = value; }
  }

  public static bool StatsReady {
      get { return statsReady; }
      set { statsReady = value; }
  }

  public static bool CatalogReady {
      get { return catalogReady; }
      set { catalogReady = value; }
  }

  public static bool ShowAccountUpgradePopup {
      get { return showAccountUpgradePopup; }
      set { showAccountUpgradePopup = value; }
  }

  public static int Coins {
      get { return coins; }
      set { coins = value; }
  }

  public static bool IsUpdatingCoinCount {
      get { return isUpdatingCoinCount; }
      set { isUpdatingCoinCount = value; }
  }

  /// <summary>
  /// Checks the cached coins against the catalog price, then buys with "SC" at that price. A
  /// durable item already owned (RemainingUses null) returns false. Otherwise a placeholder
  /// instance is added at once, so a second tap hits the ownership check while the purchase is
  /// pending. Skins are marked owned and their popup is shown 1.75 s later, before the server
  /// answers. Returns true once the request is sent, not on success; the refresh after either
  /// outcome replaces the placeholders.
  /// </summary>
  public static bool PurchaseItem(string itemID, Button purchaseButton) {
    int price = GetItemPrice(itemID);
    if (coins < price) {
      UIManager.Instance.ShakeButton(purchaseButton, 0.30f);
      GameTools.DoAfter(() => { UIManager.Instance.NotEnoughCoins();}, 0.4f);
      return false;
    }
    if (itemIsDurable(itemID)) {
      // Don't allow purchase of what user has already - this should not happen because purchase UI for these items are toggled off when applicable
      foreach (ItemInstance invItem in Inventory) {
        if (invItem.ItemId == itemID && invItem.RemainingUses == null) {
          return false;
        }
      }
      // Update our inventory so that the user can't keep clicking the same item while a request is pending
      ItemInstance item = new ItemInstance();
      item.ItemId = itemID;
      Inventory.Add(item);
    }
    if (itemIsSkin(itemID)) {
      ShopManager.Instance.EnableEquipButton(false);
      SkinManager.Instance.AddOwnedSkin(itemID);
      GameTools.DoAfter(()=> {
        SkinManager.Instance.ShinyPopup(false, itemID, true);
      }, 1.75f);
    }
    Action chestCallback = null;
    if (itemID.Contains("chest") || itemID.Contains("chests")) {
      // Chest IDs re-enable the open-chests button 0.5 s after the refreshed inventory arrives.
      chestCallback = () => {GameTools.DoAfter(()=> {UIManager.Instance.EnableOpenChestsButton(true);}, 0.5f);};
    }
    // Create Failure callback
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Grant Items Error, itemID: " + itemID + " error: " + e.ErrorMessage);
      UpdateLocalInventory(chestCallback);
    };
    // Create Success callback
    Action<PurchaseItemResult> Success = (r) => {
      UpdateLocalInventory(chestCallback);
    };
    var request = new PurchaseItemRequest();
    request.ItemId = itemID;
    request.Price = price;
    request.VirtualCurrency = VirtualCurrencyCode;
    PlayFabClientAPI.PurchaseItem(request, Success, OnError);
    return true;
  }

  /// <summary>
  /// Lowers RemainingUses locally for each matching entry, floored at 0, so 3 uses minus 5 leaves
  /// 0. The server consume targets the instance returned by GetItemInstanceID, and both outcomes
  /// resync the inventory.
  /// </summary>
  public static void ConsumeItem(string itemID, int numUses) {
    foreach (ItemInstance invItem in Inventory) {
      if (invItem.ItemId == itemID) {
        invItem.RemainingUses = (invItem.RemainingUses - numUses >= 0 ? invItem.RemainingUses - numUses : 0);
      }
    }
    // Create Failure callback
    Action<PlayFabError> OnError = (e) => {
      Debug.Log("Consume Item Error, itemID: " + itemID + " error: " + e.ErrorMessage);
      UpdateLocalInventory();
    };
    // Create Success callback
    Action<ConsumeItemResult> Success = (r) => {
      UpdateLocalInventory();
    };
    // Send API request
    var request = new ConsumeItemRequest();
    request.ItemInstanceId = GetItemInstanceID(itemID);
    request.ConsumeCount = numUses;
    PlayFabClientAPI.ConsumeItem(request, Success, OnError);
  }

  /// <summary>
  /// Uses Unity's JNI bridge to get the current Activity's Application and pass it to a static
  /// getAndroidID method on a Java helper class, returning that result's text. It works only in an
  /// Android player with that class in the build.
  /// </summary>
  public static string GetAndroidID() {
    AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
    AndroidJavaObject ua = currentActivity.Call<AndroidJavaObject>("getApplication");
    AndroidJavaClass secure = new AndroidJavaClass("com.garlevio.slimepunk.AndroidID");
    AndroidJavaObject ANDROID_ID = secure.CallStatic<AndroidJavaObject>("getAndroidID", ua);
    return ANDROID_ID.Call<String>("toString");
  }

}
