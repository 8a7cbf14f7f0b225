using Example;
using UnityEngine;
using Xunit;

public class SpeedRunTests : HostTest
{
    // Not in any scene: a root object of the boot scene holds it.
    static SpeedRunTimer AddTimer() => (SpeedRunTimer)Kit.Comp(Kit.Root("SpeedRunTimer:SpeedRunTimer"), ":SpeedRunTimer");

    [Fact]
    public void HotkeysStartStopResetSplitAndHideAndTheBestIsKept()
    {
        Host.Boot();
        var timer = AddTimer();
        Run("wait 2", "key F1");
        Assert.Equal("00:02.016  (PB: 00:02.016)", timer.timerText.text);
        Run("key F2", "key F1", "wait 1", "key F3", "wait 0.5", "key F3", "key F1");
        Assert.Equal("00:01.600  (PB: 00:01.600)", timer.timerText.text);
        Assert.Equal(new[] { " 1. 00:01.033 (+00:01.033)", " 2. 00:01.566 (+00:00.533)", "" }, timer.splitsText.text.Split('\n'));
        Run("key F4");
        Assert.False(timer.timerText.gameObject.activeSelf || timer.splitsText.gameObject.activeSelf);

        Relaunch();
        timer = AddTimer();
        Run("wait 2", "key F1");
        Assert.Equal("00:02.016  (PB: 00:01.600)", timer.timerText.text);
        NoErrors();
    }
}
