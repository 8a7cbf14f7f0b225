/*
 * Plays the scene flow through taps and scripted waits. A tapped nav button turns non-interactable
 * and shows its Loading image while Home is still up. The next scene then loads with a MainNav
 * clone present, and the start path keeps Home under the loading screen before Main comes up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SceneTests : HostTest
{
    static Button Button(string name) => Find<Button>(name);
    /// <summary>
    /// True while the button's child named Loading is active, which marks its load as in progress.
    /// </summary>
    static bool Loading(Button b) => GameTools.GetComponentByName<Image>(b.gameObject, "Loading").gameObject.activeSelf;

    [Fact]
    public void ScenesLoadWithTheirButtonDisabledAndTheKeptManagersFollow()
    {
        SignInAsGuest();
        var quests = Button("QuestsButton");
        EventSystem.Tap(quests.gameObject);
        Assert.True(!quests.interactable && Loading(quests) && Scene == "Home");
        Run("wait 1");
        Assert.Equal("Quests", Scene);
        Assert.NotNull(Find<RectTransform>("MainNav(Clone)"));

        Run("tap HomeButton", "wait 2");
        Assert.Equal("Home", Scene);
        Assert.False(UIManager.Instance.LoadingScreen.activeSelf);
        Run("tap SettingsButton", "wait 0.5");
        Assert.True(Find<Toggle>("SoundsToggle").gameObject.activeInHierarchy);

        Run("tap CloseButton", "wait 0.5", "tap StartButton", "wait 3.5");
        Assert.True(Scene == "Home" && UIManager.Instance.LoadingScreen.activeSelf && !Button("StartButton").interactable && Loading(Button("StartButton")));
        Run("wait 1");
        Assert.Equal("Main", Scene);
        NoErrors();
    }
}
