using UnityEngine;
using Xunit;

public class RunTests : HostTest
{
    [Fact]
    public void FlingsMoveThePlayerAndTheRunEndsInGameOverWithTheScoreSaved()
    {
        SignInAsGuest();
        StartRun();
        float startY = GameController.Instance.Player.transform.position.y;
        Fling(6);
        Assert.True(GameController.Instance.Player.transform.position.y > startY + 5f);
        Until(() => GameController.Instance.GameOver, 60f);
        Run("wait 3");
        Assert.True(PlayerPrefs.HasKey("score"));
        NoErrors();
    }
}
