/*
 * Checks SpeedRunTimer's F1 to F4 hotkeys through scripted key presses and waits, reading its
 * timer and splits texts. It then checks that the timer survives a Home reload as the only
 * instance and keeps its best time over a Relaunch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SpeedRunTests : HostTest
{
    static SpeedRunTimer Timer => Object.FindObjectOfType<SpeedRunTimer>();

    [Fact]
    public void HotkeysStartStopResetSplitAndHideAndTheBestIsKept()
    {
        Host.Boot();
        var timer = Timer;
        Run("key F1", "wait 2", "key F1");
        Assert.Equal("00:02.050  (PB: 00:02.050)", timer.timerText.text);
        Run("key F2", "key F1", "wait 1", "key F3", "wait 0.5", "key F3", "key F1");
        // The second run, after F2, is shorter, so the PB drops to 00:01.600. After the relaunch a
        // new 00:02.050 run leaves that stored PB in place.
        Assert.Equal("00:01.600  (PB: 00:01.600)", timer.timerText.text);
        Assert.Equal(new[] { " 1. 00:01.033 (+00:01.033)", " 2. 00:01.566 (+00:00.533)", "" }, timer.splitsText.text.Split('\n'));

        // Kept across scenes with its texts; Home loaded again keeps this one alone.
        SceneManager.LoadScene("Home");
        Run("wait 0.5");
        Assert.Same(timer, Assert.Single(Object.FindObjectsOfType<SpeedRunTimer>()));
        Run("key F4");
        Assert.False(timer.timerText.gameObject.activeSelf || timer.splitsText.gameObject.activeSelf);

        Relaunch();
        Run("key F1", "wait 2", "key F1");
        Assert.Equal("00:02.050  (PB: 00:01.600)", Timer.timerText.text);
        NoErrors();
    }
}
