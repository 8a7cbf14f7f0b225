/*
 * Checks the date and time records kept in PlayerPrefs. PlayTimeTracker marks the UTC day as
 * played, and QuestTimeUtil stores a claim time under each quest key. PlayerPrefs.Reload between
 * the save and the read shows the values survive a reload.
 */
using System;
using UnityEngine;
using Xunit;

public class PlayTimeTests : GameTest
{
    [Fact]
    public void PlayCountsOnlyOnTheDayItWasSaved()
    {
        Assert.False(PlayTimeTracker.IfPlayedToday());
        PlayTimeTracker.SavePlayToday();
        PlayerPrefs.Reload();
        Assert.True(PlayTimeTracker.IfPlayedToday());

        // A date one UTC day back, in the same yyyy-MM-dd form, no longer counts as today.
        PlayerPrefs.SetString("LastPlayDate", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
        Assert.False(PlayTimeTracker.IfPlayedToday());
    }

    [Fact]
    public void QuestClaimTimeIsKeptAndMeasuredInHours()
    {
        Assert.True(QuestTimeUtil.MoreThanHoursSinceLastClaim("daily", 24));
        QuestTimeUtil.SaveQuestClaimTime("daily");
        string saved = PlayerPrefs.GetString("QuestClaim_daily");
        PlayerPrefs.Reload();
        Assert.Equal(saved, PlayerPrefs.GetString("QuestClaim_daily"));
        Assert.False(QuestTimeUtil.MoreThanHoursSinceLastClaim("daily", 24));

        PlayerPrefs.SetString("QuestClaim_daily", DateTime.UtcNow.AddHours(-13).ToString("o"));
        // Thirteen hours is past the default limit but under 24, so the default is shorter than a
        // day and already reached at 13 hours.
        Assert.True(QuestTimeUtil.MoreThanHoursSinceLastClaim("daily"));
        Assert.False(QuestTimeUtil.MoreThanHoursSinceLastClaim("daily", 24));
    }
}
