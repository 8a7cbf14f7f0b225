using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AudioTests : HostTest
{
    static AudioSource Source(string name) => AudioManager.Instance.sounds.First(s => s.name == name).source;
    static bool Playing(string name) => Source(name).isPlaying;
    static bool Muted(bool music) => AudioManager.Instance.sounds.Where(s => s.name.StartsWith("music-") == music).All(s => s.source.mute);

    [Fact]
    public void MusicFollowsTheSceneAndMuteIsKept()
    {
        SignInAsGuest();
        Assert.True(Playing("music-menu"));
        Run("tap Sound");
        Assert.True(Muted(true) && Muted(false));
        Relaunch();
        Run("wait 4");
        Assert.True(Muted(true) && Muted(false) && Find<Button>("Mute").gameObject.activeSelf);
        Run("tap Mute");
        Assert.False(Muted(true) || Muted(false));

        Until(() => UserTools.UserReady());
        StartRun();
        Assert.True(Playing("music-gameplay") && !Playing("music-menu"));
        Run("tap PauseButton");
        Assert.True(Playing("pause"));
        NoErrors();
    }

    [Fact]
    public void FadesRaiseAndLowerTheVolumeAndAFadedOutSoundStops()
    {
        SignInAsGuest();
        var forest = Source("forest");
        Run("tap GalacticPassButton", "wait 1");
        Assert.True(forest.isPlaying && forest.volume > 0f && forest.volume < 0.2f);
        Run("wait 7.5");
        Assert.Equal(0.75f, forest.volume, 3);
        Run("tap CloseButton", "wait 0.3");
        Assert.True(forest.isPlaying && forest.volume > 0f && forest.volume < 0.75f);
        Run("wait 0.4");
        Assert.False(forest.isPlaying);
        Assert.Equal(0.75f, forest.volume, 3);
        NoErrors();
    }
}
