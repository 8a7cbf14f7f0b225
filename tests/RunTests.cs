/*
 * Plays runs of the main game under test control. Hover pins the player in place so Place and
 * Slurp can put a pickup, hazard or fuel blob right on it and run the player loop until the
 * contact is handled, and EndRun empties the fuel and waits for the game over screen. The tests
 * then read the state of GameController and ScoreManager, the local PlayerPrefs and the account on
 * the server. They cover the tutorial, power-ups, pause, continue, play again, scoring streaks and
 * what game over saves.
 */
using System;
using System.Linq;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class RunTests : HostTest
{
    static GameController GC => GameController.Instance;
    static ScoreManager SM => ScoreManager.Instance;
    /// <summary>
    /// The player's position is read fresh on every use.
    /// </summary>
    static Vector3 At => GC.Player.transform.position;

    // The player stays where it is (no gravity, no speed), so what a test places there is met.
    static void Hover()
    {
        var rb = GC.Player.GetComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        rb.velocity = Vector2.zero;
    }

    static GameObject Place(GameObject prefab, float right = 0f)
    {
        // The object is placed to the right of the player by the given offset, and 0.2 seconds of
        // the loop let the contact happen. A collected pickup is destroyed, so Unity's == then
        // reports it as null.
        var placed = Object.Instantiate(prefab, At + new Vector3(right, 0f, 0f), Quaternion.identity);
        PlayerLoop.Run(0.2f);
        return placed;
    }

    // A fuel blob on the player, registered as the game registers the ones it spawns.
    static void Slurp()
    {
        var blob = SlimeManager.Instance.SpawnFuelSlimeBlob();
        GC.slimeBlobs.Add(blob.GetBlobID(), blob);
        blob.SetPosition(At);
        PlayerLoop.Run(0.2f);
    }

    static void EndRun()
    {
        // No fuel and normal gravity make the player fall until the run ends. The extra second
        // lets the game over work finish.
        GC.PlayerScript.Fuel = 0f;
        GC.PlayerScript.ResetGravity();
        Until(() => GC.GameOver && GC.GameOverScreen.activeSelf, 60f);
        PlayerLoop.Run(1f);
    }

    // ---- a run

    [Fact]
    public void FlingsMoveThePlayerAndTheRunEndsInGameOverWithTheScoreSaved()
    {
        SignInAsGuest();
        StartRun();
        float startY = GC.Player.transform.position.y;
        Fling(6);
        // Six flings lift the player more than 5 units.
        Assert.True(GC.Player.transform.position.y > startY + 5f);
        Until(() => GC.GameOver, 60f);
        Run("wait 3");
        // Game over saves the score.
        Assert.True(PlayerPrefs.HasKey("score"));
        NoErrors();
    }

    [Fact]
    public void FlingsBurnFuelAndASlimeWallFillsTheTankAndCountsOnce()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        float fuel = GC.PlayerScript.Fuel;
        // A drag from y 1200 to 700 over 0.2 seconds is one fling, which burns at least 10 fuel.
        Run("drag 540 1200 540 700 0.2", "wait 0.1");
        Assert.True(GC.PlayerScript.Fuel <= fuel - 10f);
        // The fling gave the player speed, so it is pinned again before the wall is placed.
        Hover();
        int score = SM.Score;
        SlimeManager.Instance.SpawnSlimeWall(At.y - 3f);
        Run("wait 1");
        // Reaching the wall refills the tank, counts the wall once and adds 200 to the score.
        Assert.Equal(GC.PlayerScript.MaxFuel, GC.PlayerScript.Fuel);
        Assert.Equal(1, GC.SlimeWallsReached);
        Assert.Equal(score + 200, SM.Score);
        NoErrors();
    }

    [Fact]
    public void CoinsAndCHMBAreCollectedAndADarkSquareBreaksTheStreakButNotTheRun()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        var coin = Place(GC.Coin);
        var chmb = Place(GC.CHMB);
        // Both pickups are destroyed, yet only the coin counts toward CoinsCollected and the coin
        // text.
        Assert.True(coin == null && chmb == null);
        Assert.Equal(1, GC.CoinsCollected);
        Assert.Equal("1", Find<Text>("CoinText").text);

        Slurp();
        // A slurp comes first, so there is a multiplier for the dark square to break.
        Assert.True(SM.scoreMultiplier > 0);
        var square = Place(GC.darkSquares[0]);
        Assert.True(square == null);
        Assert.Equal(1, GC.DarkSquaresSmashed);
        // The square resets the multiplier to 0 but leaves the run going.
        Assert.Equal(0, SM.scoreMultiplier);
        Assert.False(GC.GameOver);
        NoErrors();
    }

    [Fact]
    public void AFuelBlobPlacedAwayFromTheOriginKeepsItsPartsAroundIt()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        // The spot is five units right of the origin and twelve above the player.
        var spot = new Vector3(5f, At.y + 12f, 0f);
        var blob = SlimeManager.Instance.SpawnFuelSlimeBlob();
        GC.slimeBlobs.Add(blob.GetBlobID(), blob);
        blob.SetPosition(spot);
        // Every particle must stay within 1.5 units of the spot, both at once and half a second
        // later.
        void AroundSpot() => Assert.All(blob.slimeParticles, p => Assert.True(Vector3.Distance(p.transform.position, spot) < 1.5f, p.transform.position.ToString()));
        AroundSpot();
        Run("wait 0.5");
        AroundSpot();
        NoErrors();
    }

    [Fact]
    public void WithAnEmptyTankFlingsDoNothingAndTheRunEnds()
    {
        SignInAsGuest();
        StartRun();
        GC.PlayerScript.Fuel = 0f;
        var rb = GC.Player.GetComponent<Rigidbody2D>();
        Run("drag 540 1200 540 700 0.2");
        // With no fuel the drag adds no lift: the vertical speed keeps falling after it, and the
        // run ends within 10 seconds.
        float vy = rb.velocity.y;
        Run("wait 0.1");
        Assert.True(rb.velocity.y < vy);
        Until(() => GC.GameOver, 10f);
        NoErrors();
    }

    // ---- power-ups

    [Fact]
    public void MagnetAndShieldFromTheInventoryAreUsedUpOnTheServerAndLastTheirTime()
    {
        SignInAsGuest();
        // The given magnet and shield join the inventory, and the button shows 2 magnets before
        // use.
        GiveItems("magnet", "shield");
        StartRun();
        Hover();
        Assert.Equal("2", GC.MagnetButton.GetComponentInChildren<Text>().text);
        Run("tap MagnetButton", "tap ShieldButton", "wait 0.1");
        Assert.True(GC.MagnetActive && GC.ShieldActive);
        Assert.True(GC.Player.GetComponent<PointEffector2D>().enabled);
        // The magnet field pulls in a coin placed two units to the right.
        Assert.True(Place(GC.Coin, 2f) == null);
        // Using each item takes one off the count, both on the server and locally.
        Assert.Equal(1, Me.ItemCount("magnet"));
        Assert.Equal(1, Me.ItemCount("shield"));
        Assert.Equal(1, UserTools.GetItemCount("magnet"));

        // Both powers are still active at the end of the magnet's use time. Within 1.5 seconds
        // more both end, and the magnet button is then locked.
        Run("wait " + GameTools.MagnetItemUseTime);
        Assert.True(GC.MagnetActive && GC.ShieldActive);
        Run("wait 1.5");
        Assert.False(GC.MagnetActive || GC.ShieldActive);
        Assert.False(GC.Player.GetComponent<PointEffector2D>().enabled);
        Assert.False(GC.MagnetButton.interactable);

        // A magnet pickup in the run works without touching the inventory.
        Place(GC.MagnetPrefab);
        Assert.True(GC.MagnetActive && GC.Player.GetComponent<PointEffector2D>().enabled);
        Place(GC.MagnetPrefab);
        // The second pickup leaves MagnetActiveTime at 10 rather than adding to it, and spends no
        // inventory magnet.
        Assert.Equal(10, GC.MagnetActiveTime);
        Assert.Equal((1, 1), (GC.numMagnets, Me.ItemCount("magnet")));
        NoErrors();
    }

    // A corrupt hit ends the magnet at once; one picked up right after runs its own full time with the one field.
    [Fact]
    public void AMagnetPickedUpRightAfterACorruptHitLastsItsTimeWithOneField()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        Place(GC.MagnetPrefab);
        var corrupt = SlimeManager.Instance.SpawnCorruptSlimeBlob();
        GC.slimeBlobs.Add(corrupt.GetBlobID(), corrupt);
        corrupt.SetPosition(At);
        // Waits for the corrupt hit to end the first magnet.
        Until(() => !GC.MagnetActive);
        Place(GC.MagnetPrefab);
        // Four seconds into the new magnet, it is still active.
        Run("wait 4");
        Assert.True(GC.MagnetActive);
        Until(() => !GC.MagnetActive);
        // Once it ends, no MagnetField sprite is left behind.
        Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name == "MagnetField");
        NoErrors();
    }

    [Fact]
    public void ASingleArrowGivesTheBiggerPush()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        var rb = GC.Player.GetComponent<Rigidbody2D>();
        var arrow = Object.Instantiate(GC.BoosterPrefab, At, Quaternion.identity).GetComponent<BoostController>();
        // Setting Single and End before the booster's first frame picks the single-arrow push,
        // above 100 upward.
        arrow.Single = arrow.End = true;
        Until(() => rb.velocity.y > 1f);
        Assert.True(rb.velocity.y > 100f, rb.velocity.y.ToString());
        NoErrors();
    }

    [Fact]
    public void ASuperItemGivesEveryPowerForItsTimeWithoutUsingTheInventory()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        // Fuel starts at 10, so the later check shows a refill past half the tank.
        GC.PlayerScript.Fuel = 10f;
        Place(GC.SuperItemPrefab);
        Assert.True(GC.SuperItemActive && GC.MagnetActive && GC.ShieldActive);
        // The magnet comes with the super item, not from the inventory.
        Assert.Equal(0, GC.numMagnets);
        Run("wait " + GameTools.SuperItemUseTime);
        Assert.True(GC.SuperItemActive);
        Run("wait 1.5");
        Assert.False(GC.SuperItemActive);
        // When the super item ends, the shield stays on.
        Assert.True(GC.ShieldActive);
        Assert.True(GC.PlayerScript.Fuel > GC.PlayerScript.MaxFuel / 2);
        NoErrors();
    }

    // ---- first-run tutorial

    static bool Shown(string name) => GameTools.GetComponentByName<Transform>(GC.CameraContainer, name).gameObject.activeInHierarchy;

    [Fact]
    public void TheFirstRunTeachesFlingingThenTheBasicsThenStartsARealRun()
    {
        SignInAsGuest();
        Run("tap StartButton");
        Until(() => Scene == "Main" && GC != null);
        Run("wait 0.1");
        // The first run starts the tutorial with input off and no pause button.
        Assert.True(GC.TutorialRunning && !GC.InputEnabled);
        Assert.False(Shown("PauseButton"));
        Until(() => Shown("TutorialStep1"));
        // Step 1 freezes time until the player flings.
        Assert.Equal(0f, Time.timeScale);

        Run("wait 0.5", "drag 540 1200 540 700 0.2");
        // The fling moves the tutorial on to step 2 or step 3.
        Assert.True(GC.Tut2Running || GC.Tut3Running);
        Run("wait 1.5");
        Assert.True(Shown("TutorialStep3") && Shown("BasicsWelcome"));
        // Each basics button leads to the next page, ending on BasicsPlay.
        foreach (var (button, next) in new[] { ("WelcomeButton", "Basics1"), ("Basics1Next", "Basics2"), ("Basics2Next", "Basics3"), ("Basics3Next", "BasicsPlay") })
        {
            Run("tap " + button, "wait 0.5");
            Assert.True(Shown(next), next);
        }
        // The tutorial's GameController is kept so the wait can notice when the real run replaces
        // it.
        var tutorial = GC;
        Run("tap BasicsPlayButton");
        Until(() => GC != tutorial && GC != null);
        // Finishing the tutorial saves tutorial-completed, and the new run has no tutorial and
        // shows the pause button.
        Assert.Equal("true", PlayerPrefs.GetString("tutorial-completed"));
        Assert.False(GC.TutorialRunning);
        Assert.True(Shown("PauseButton"));
        NoErrors();
    }

    [Fact]
    public void SkippingTheTutorialShowsTheBasicsAtOnce()
    {
        SignInAsGuest();
        Run("tap StartButton");
        Until(() => Scene == "Main" && GC != null);
        // Skip ends step 1 and shows step 3 with the basics at once.
        Run("wait 0.5", "tap SkipTutorial", "wait 0.1");
        Assert.False(GC.Tut1Running);
        Assert.True(Shown("TutorialStep3") && Shown("BasicsWelcome"));
        NoErrors();
    }

    // ---- pause, continue, play again

    [Fact]
    public void PauseHoldsTheRunUntilResumed()
    {
        SignInAsGuest();
        StartRun();
        Run("tap PauseButton");
        Assert.True(GC.isPaused && Find<RectTransform>("PausePopup").gameObject.activeSelf);
        var y = At.y;
        Run("wait 2");
        // While paused, the player doesn't move for two seconds.
        Assert.Equal(y, At.y);
        Run("tap Resume", "wait 0.5");
        Assert.False(GC.isPaused);
        // Resume restores a time scale of 1 and the player moves again.
        Assert.Equal(1f, Time.timeScale);
        Assert.NotEqual(y, At.y);
        NoErrors();
    }

    [Fact]
    public void ContinuingCostsTheContinueCostOncePerRun()
    {
        SignInAsGuest();
        GiveCoins(1000);
        StartRun();
        Hover();
        // One coin is placed so game over has coins to count.
        Place(GC.Coin);
        EndRun();
        Run("tap ContinueButton");
        Assert.True(GC.ContinuePopup.activeSelf);
        // The balance is read after game over has counted the run and before paying.
        int coins = UserTools.Coins;
        Run("tap PayCoins", "wait 0.5");
        Assert.False(GC.GameOver || GC.GameOverScreen.activeSelf);
        // The continue revives the player with a shield and brings the game UI back.
        Assert.True(GC.ShieldActive && GC.Player.activeSelf && GC.GameUI.activeSelf);
        // Game over has counted the run's coins; the continue only takes its cost, here and on the server.
        Assert.Equal(coins - ShopTools.ContinueCost, UserTools.Coins);
        Assert.Equal(UserTools.Coins, Me.Currency("SC"));
        // A second call doesn't reopen the popup: there is one continue per run.
        GC.ShowContinuePopup();
        Assert.False(GC.ContinuePopup.activeSelf);
        // Gravity is restored and the wait lets the revived player settle before it is flung
        // again.
        GC.PlayerScript.ResetGravity();
        Run("wait 1.5");
        var y = At.y;
        Fling();
        Assert.True(At.y > y + 1f);
        EndRun();
        NoErrors();
    }

    [Fact]
    public void ContinuingWithTooFewCoinsSaysNotEnough()
    {
        SignInAsGuest();
        // The player is one coin short of the cost.
        GiveCoins(ShopTools.ContinueCost - 1);
        StartRun();
        EndRun();
        Run("tap ContinueButton", "tap PayCoins");
        // The popup says Not Enough and locks the pay button, the run stays over, and the server
        // balance is untouched.
        Assert.Equal("Not Enough", GameTools.GetComponentByName<Text>(GC.ContinuePopup, "CoinText").text);
        Assert.False(GameTools.GetComponentByName<Button>(GC.ContinuePopup, "PayCoins").interactable);
        Assert.True(GC.GameOver);
        Assert.Equal(ShopTools.ContinueCost - 1, Me.Currency("SC"));
        NoErrors();
    }

    [Fact]
    public void PlayAgainStartsAFreshRunThatEndsAgain()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        Place(GC.Coin);
        EndRun();
        var first = GC;
        Run("tap PlayAgain");
        // Play again builds a new GameController, so the wait holds until that instance's player
        // is ready.
        Until(() => GC != first && GC != null && GC.playerReady);
        Assert.False(GC.GameOver);
        Assert.Equal(0, GC.CoinsCollected);
        EndRun();
        // One failure haptic plays per game over, two in all.
        Assert.Equal(2, MoreMountains.NiceVibrations.MMVibrationManager.Played.Count(h => h == MoreMountains.NiceVibrations.HapticTypes.Failure));
        NoErrors();
    }

    // ---- scoring

    [Fact]
    public void SlurpsRaiseTheMultiplierAndTwoInARowPayADoubleSlurp()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        // Zeroing the slurp streak makes the first slurp a single one.
        SM.MultiSlurpStreak = 0;
        int score = SM.Score, mult = SM.scoreMultiplier;
        float fuel = GC.PlayerScript.Fuel = 50f;
        Slurp();
        Assert.Equal(mult + 1, SM.scoreMultiplier);
        // The slurp raises the multiplier and pays its new value: starting from 0, that is +1.
        Assert.Equal(score + mult + 1, SM.Score);
        Assert.True(GC.PlayerScript.Fuel > fuel);
        Slurp();
        // A second slurp in a row pays the next multiplier six times. Starting from 0, the slurps
        // pay 1, then 2 × 6 = 12, so 13 in all.
        Assert.Equal(score + (mult + 1) + (mult + 2) * 6, SM.Score);
        Assert.Equal(1, SM.NumDoubleSlurps);
        NoErrors();
    }

    [Fact]
    public void StreakMilestonesPayAShieldKeepsTheStreakAndABrokenOneLosesTheNextPerfectWall()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        // This breaks any streak, so counting starts from a multiplier of 0.
        SM.UpdateScoreStreak(false);
        for (int k = 1; k <= 20; k++)
        {
            int score = SM.Score;
            // Clearing the slurp streak each round keeps the double-slurp bonus out, and each new
            // Guid stands for a different blob.
            SM.MultiSlurpStreak = 0;
            SM.ScoreEvent("fuel", Guid.NewGuid());
            // Each event pays the new multiplier k, except the 20th, a milestone, which pays 40
            // instead of 20.
            Assert.Equal(k == 20 ? 40 : k, SM.Score - score);
        }
        var again = Guid.NewGuid();
        // Two events with the same Guid count once: 20 rounds and this pair give 21, not 22.
        SM.ScoreEvent("fuel", again);
        SM.ScoreEvent("fuel", again);
        Assert.Equal(21, SM.scoreMultiplier);

        // A shield keeps the streak through a break. Without it the multiplier drops to 0, while
        // the highest streak stays at 21.
        GC.UseShield(3, false);
        SM.UpdateScoreStreak(false);
        Assert.Equal(21, SM.scoreMultiplier);
        GC.DisableShield(false);
        SM.UpdateScoreStreak(false);
        Assert.Equal(0, SM.scoreMultiplier);
        Assert.Equal(21, SM.HighestStreak);

        // With the streak broken, the first perfect wall pays nothing and the next one pays 400.
        SlimeManager.Instance.numberOfSlimeWalls = 2;
        int before = SM.Score;
        SM.ScoreEvent("wall");
        Assert.Equal(before, SM.Score);
        SM.ScoreEvent("wall");
        Assert.Equal(before + 400, SM.Score);
        NoErrors();
    }

    // ---- game over

    // With a linked wallet (Passport) the game also reports the run's CHMB for the wallet: CH still counts them once.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GameOverSavesBestsXPAndCoinsLocallyAndOnTheServer(bool passport)
    {
        // The same checks run once signed in as a guest and once with Passport.
        if (passport) SignInWithPassport(); else SignInAsGuest();
        GiveCoins(1000);
        StartRun();
        Hover();
        Place(GC.Coin);
        Place(GC.Coin);
        Place(GC.CHMB);
        SM.ScoreEvent("StoneBreak");
        EndRun();
        int score = SM.Score;
        Assert.Equal(score, PlayerPrefs.GetInt("Best_Score"));
        Assert.Equal(score, PlayerPrefs.GetInt("score"));
        // Two coins and one CHMB are collected, and the game over counter adds the coins to the
        // 1000 given, showing 1,002.
        Assert.Equal(2, PlayerPrefs.GetInt("coins-last-run"));
        Assert.Equal(1, PlayerPrefs.GetInt("chmb-last-run"));
        Assert.Equal("1,002", GameTools.GetComponentByName<Text>(GC.GameOverScreen, "CoinCount").text);
        // XP is half the score plus half the highest streak, each rounded down. A score of 31 with
        // a streak of 3 gives 15 + 1 = 16.
        int xp = score / 2 + SM.HighestStreak / 2;
        Assert.Equal(xp, RankManager.Instance.GetXP());

        Run("wait 1");
        Assert.Equal(1002, Me.Currency("SC"));
        Assert.Equal((1, 1), (Me.Currency("CH"), UserTools.CHMB));
        // The score goes to all three boards.
        Assert.All(new[] { "Weekly Highscores", "Monthly Highscores", "Global Highscores" }, board => Assert.Equal(score, Me.StatisticValue(board)));
        // Last-run stats are saved in internal data in the form key|value.
        Assert.Contains("coins-last-run|2", Me.Internal["stats"]);
        Assert.Equal(xp.ToString(), Me.Data["playerXP"]);
        NoErrors();
    }

    // Continuing after game over and ending again credits only what came after the continue.
    [Fact]
    public void AContinuedRunCreditsItsCoinsAndCHMBOnce()
    {
        SignInWithPassport();
        GiveCoins(1000);
        StartRun();
        Hover();
        Place(GC.Coin);
        Place(GC.CHMB);
        EndRun();
        Run("tap ContinueButton", "tap PayCoins", "wait 0.5");
        Hover();
        Place(GC.Coin);
        EndRun();
        Run("wait 1");
        // The balance is the 1000 given plus two coins minus one continue. The CHMB from the first
        // leg counts once, both in CH and in the wallet's single entry.
        Assert.Equal(1000 + 2 - ShopTools.ContinueCost, Me.Currency("SC"));
        Assert.Equal(Me.Currency("SC"), UserTools.Coins);
        Assert.Equal(1, Me.Currency("CH"));
        Assert.Equal(1, Assert.Single(Me.WalletCHMB).Value);
        NoErrors();
    }

    [Fact]
    public void ALowerScoreKeepsTheBestsAndUnderTenPointsEarnsNoXP()
    {
        SignInAsGuest();
        StartRun();
        Hover();
        SM.ScoreEvent("StoneBreak");
        EndRun();
        // The first run's score is the best to beat.
        int best = SM.Score;
        float xp = RankManager.Instance.GetXP();
        var first = GC;
        Run("tap PlayAgain");
        Until(() => GC != first && GC != null && GC.playerReady);
        Hover();
        // The second run ends with no points added, scoring under 10.
        EndRun();
        Run("wait 1");
        Assert.True(SM.Score < 10);
        // The low score is saved as the last run, the best stays both locally and on the weekly
        // board, and XP is unchanged.
        Assert.Equal(SM.Score, PlayerPrefs.GetInt("score-last-run"));
        Assert.Equal(best, PlayerPrefs.GetInt("Best_Score"));
        Assert.Equal(best, Me.StatisticValue("Weekly Highscores"));
        Assert.Equal(xp, RankManager.Instance.GetXP());
        NoErrors();
    }
}
