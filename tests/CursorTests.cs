/*
 * Checks the in-game cursor for a Windows player in Main. During the tutorial the system cursor
 * stays visible and the hand and arrow stay hidden. After it, the hand replaces the cursor and
 * follows the mouse, and in the bottom zone it dims while the arrow appears.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CursorTests : HostTest
{
    // Main's cursor: the hand and the arrow on the game's canvas.
    static (Image hand, Image arrow) HandAndArrow() => (Find<Image>("Hand"), Find<Image>("Arrow"));

    [Fact]
    public void TheHandFollowsTheMouseAndDimsInTheBottomZoneOnceTheTutorialIsOver()
    {
        SignInAsGuest();
        // Switched to a desktop player before Main loads.
        Application.platform = RuntimePlatform.WindowsPlayer;
        Run("tap StartButton");
        Until(() => Scene == "Main" && GameController.Instance != null);
        var (hand, arrow) = HandAndArrow();
        Run("wait 1");
        Assert.True(Cursor.visible && !hand.gameObject.activeSelf && !arrow.gameObject.activeSelf);

        Run("wait 2", "tap SkipTutorial", "wait 1", "tap WelcomeButton", "wait 0.5", "tap Basics1Next", "wait 0.5", "tap Basics2Next", "wait 0.5", "tap Basics3Next", "wait 0.5", "tap BasicsPlayButton", "wait 1");
        (hand, arrow) = HandAndArrow();
        Input.SetMousePosition(new Vector3(300f, 1500f, 0f));
        Run("wait 1");
        Assert.False(Cursor.visible || arrow.gameObject.activeSelf);
        // The mouse at (300, 1500) puts the hand at (-240, 530); below, the mouse at (540, 100)
        // puts the arrow at (0, -770).
        Assert.Equal(new Vector2(-240f, 530f), hand.rectTransform.anchoredPosition);
        Assert.True(hand.color.a > 0.95f && hand.rectTransform.localScale.x > 1.1f);

        Input.SetMousePosition(new Vector3(540f, 100f, 0f));
        Run("wait 1");
        Assert.True(arrow.gameObject.activeSelf && hand.color.a < 0.35f);
        Assert.Equal(new Vector2(0f, -770f), ((RectTransform)arrow.transform).anchoredPosition);
        NoErrors();
    }
}
