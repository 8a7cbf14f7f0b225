using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CursorTests : HostTest
{
    // Not in any scene: held by an object on the run's canvas, as a desktop build's scene would hold it.
    static (Image hand, Image arrow) AddCursor()
    {
        var canvas = GameController.Instance.GameUI.GetComponentInParent<Canvas>().gameObject;
        var cursor = Kit.Add(canvas, "CustomCursor:CustomCursorController");
        Kit.Add(canvas, "CustomCursor/Hand:Image");
        Kit.Add(canvas, "CustomCursor/Arrow:Image");
        var parts = (Kit.Get(cursor, "Hand").GetComponent<Image>(), Kit.Get(cursor, "Arrow").GetComponent<Image>());
        Kit.Fields(cursor.GetComponent<CustomCursorController>(), "handCursor", parts.Item1, "arrowIndicator", parts.Item2);
        return parts;
    }

    [Fact]
    public void TheHandFollowsTheMouseAndDimsInTheBottomZoneOnceTheTutorialIsOver()
    {
        SignInAsGuest();
        Application.platform = RuntimePlatform.WindowsPlayer;
        Run("tap StartButton");
        Until(() => Scene == "Main" && GameController.Instance != null);
        var (hand, arrow) = AddCursor();
        Run("wait 1");
        Assert.True(Cursor.visible && !hand.gameObject.activeSelf && !arrow.gameObject.activeSelf);

        Run("wait 2", "tap SkipTutorial", "wait 1", "tap WelcomeButton", "wait 0.5", "tap Basics1Next", "wait 0.5", "tap Basics2Next", "wait 0.5", "tap Basics3Next", "wait 0.5", "tap BasicsPlayButton", "wait 1");
        (hand, arrow) = AddCursor();
        Input.SetMousePosition(new Vector3(300f, 1500f, 0f));
        Run("wait 1");
        Assert.False(Cursor.visible || arrow.gameObject.activeSelf);
        Assert.Equal(new Vector2(-240f, 530f), hand.rectTransform.anchoredPosition);
        Assert.True(hand.color.a > 0.95f && hand.rectTransform.localScale.x > 1.1f);

        Input.SetMousePosition(new Vector3(540f, 100f, 0f));
        Run("wait 1");
        Assert.True(arrow.gameObject.activeSelf && hand.color.a < 0.35f);
        Assert.Equal(new Vector2(0f, -770f), ((RectTransform)arrow.transform).anchoredPosition);
        NoErrors();
    }
}
