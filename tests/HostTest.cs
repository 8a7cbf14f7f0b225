using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Immutable.Passport;
using MoreMountains.NiceVibrations;
using PlayFab.StandIn;
using StandIns.Web3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Base of the tests that drive the game as the host does: the example's scenes, its typed input and the
/// player loop in simulated time, against a fresh PlayFab stand-in and the replacement web3 server.</summary>
public abstract class HostTest : GameTest
{
    protected readonly Host Host;
    protected readonly List<string> Said = new List<string>();

    protected HostTest()
    {
        PlayFabServer.Reset();
        Passport.ResetStandIn();
        MMVibrationManager.Played.Clear();
        Web3Server.StartAndMapHosts();
        Host = new Host(seconds => PlayerLoop.Run(seconds)) { Output = Said.Add };
    }

    /// <summary>Runs typed commands, as the host reads them; a tap or type that finds nothing fails the test.</summary>
    protected void Run(params string[] commands)
    {
        foreach (var c in commands)
        {
            Assert.True(Host.Run(c));
            Assert.DoesNotContain(Said, line => line.StartsWith("no active"));
        }
    }

    /// <summary>Runs the loop until the condition holds (web requests are answered in real time).</summary>
    protected static void Until(Func<bool> condition, float seconds = 30f) => Assert.True(PlayerLoop.RunUntil(condition, seconds), "timed out");

    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static T Find<T>(string name) where T : Component => GameTools.GetComponentByName<T>(UIManager.Instance.UI, name);
    protected static Account Me => PlayFabServer.FindByPlayFabId(UserTools.PlayFabID);

    /// <summary>A new launch of the program: same PlayerPrefs file and server, everything else new.</summary>
    protected void Relaunch()
    {
        Restart();
        Host.Boot();
    }

    /// <summary>A first launch: welcome and login popups passed to a guest sign-in, the starter picked, Home ready.</summary>
    protected void SignInAsGuest() => FirstSignIn("SkipButton");

    /// <summary>The same first launch signed in with Passport (its stand-in user and linked wallet).</summary>
    protected void SignInWithPassport() => FirstSignIn("LoginButton");

    /// <summary>A launch up to a signed-in player: the welcome popup passed, then the login popup's button tapped.</summary>
    protected void SignInAtLaunch(string loginPopupButton)
    {
        Host.Boot();
        Run("wait 4", "tap NextButton", "tap " + loginPopupButton);
        Until(() => UserTools.UserReady());
    }

    void FirstSignIn(string loginPopupButton)
    {
        SignInAtLaunch(loginPopupButton);
        Run("wait 1", "tap RaidenSelectButton");
        Until(() => PlayerPrefs.HasKey("starter") && Scene == "Home" && GameStartController.Instance != null);
        Run("wait 2");
    }

    /// <summary>From Home, a run in Main with the tutorial already done.</summary>
    protected void StartRun()
    {
        PlayerPrefs.SetString("tutorial-completed", "true");
        Run("tap StartButton");
        Until(() => Scene == "Main" && GameController.Instance != null);
        Run("wait 1.5");
    }

    /// <summary>Sets the player's coins on the server and waits until the game has read them.</summary>
    protected static void GiveCoins(int coins)
    {
        Me.Currencies["SC"] = coins;
        UserTools.UpdateLocalInventory();
        Until(() => UserTools.Coins == coins);
    }

    /// <summary>Items (two uses each) put on the player's server account, loaded as the game loads its inventory.</summary>
    protected static void GiveItems(params string[] items)
    {
        foreach (var id in items) Me.Inventory.Add(new Item { ItemId = id, ItemInstanceId = id + Me.Inventory.Count, ItemClass = "powerup", RemainingUses = 2 });
        UserTools.UpdateLocalInventory();
        Until(() => UserTools.Inventory.Count == Me.Inventory.Count);
    }

    protected void Fling(int times = 1)
    {
        for (int i = 0; i < times; i++) Run("drag 540 1200 540 700 0.2", "wait 0.9");
    }

    protected static void NoErrors() => Assert.True(PlayerLoop.Errors.Count == 0, string.Join("\n", PlayerLoop.Errors.Select(e => e.ToString())));
}
