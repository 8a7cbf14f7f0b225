/*
 * Checks the audio manager's sources through the host: which music plays in each scene, the pause
 * sound, and the forest sound fading in and out around the pass popup.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests : HostTest
{
    /// <summary>
    /// First throws if no sound has that name, which fails the test.
    /// </summary>
    static AudioSource Source(string name) => AudioManager.Instance.sounds.First(s => s.name == name).source;
    static bool Playing(string name) => Source(name).isPlaying;

    [Fact]
    public void MusicFollowsTheSceneAndEventsPlayTheirSounds()
    {
        SignInAsGuest();
        Assert.True(Playing("music-menu"));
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
        // One second in, the forest sound is audible but below 0.2; 7.5 seconds later it has
        // reached 0.75.
        Assert.True(forest.isPlaying && forest.volume > 0f && forest.volume < 0.2f);
        Run("wait 7.5");
        Assert.Equal(0.75f, forest.volume, 3);
        Run("tap CloseButton", "wait 0.3");
        Assert.True(forest.isPlaying && forest.volume > 0f && forest.volume < 0.75f);
        Run("wait 0.4");
        // Closing fades the sound out and stops it within 0.7 seconds, and its volume is back at
        // 0.75 for the next play.
        Assert.False(forest.isPlaying);
        Assert.Equal(0.75f, forest.volume, 3);
        NoErrors();
    }
}
