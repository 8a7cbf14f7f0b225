/*
 * Drives the leaderboard screen end to end. OtherPlayer seeds accounts on the PlayFab server, and
 * OpenLeaderboardWithScore signs in a guest, submits the guest's score and opens the board; Rows
 * and Text then read what the board laid out under LeaderboardContent. The asserts cover the
 * ranking order, the current-user highlight, the profile values shown from the avatar URL, the
 * reset countdown of each of the three boards and the cut after the top hundred.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests : HostTest
{
    /// <summary>
    /// These are the three statistics OtherPlayer writes, so every board button shows the same
    /// ranking of seeded players.
    /// </summary>
    static readonly string[] Boards = { RankManager.WEEKLY_LEADERBOARD, RankManager.MONTHLY_LEADERBOARD, RankManager.GLOBAL_LEADERBOARD };

    // Another player on the server, as the game leaves one: name, profile values and the same score on the three boards.
    static void OtherPlayer(string name, int score, string chmb = "0")
    {
        // Later calls act on the account logged in last, so the login must come first;
        // CreateAccount makes a new account for an unseen name. The display name gains a #1234 tag
        // that the board leaves off: UsernameText later reads ALPHA, not ALPHA#1234.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = name, CreateAccount = true }, null, null);
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name + "#1234" }, null, null);
        // The pipe-separated avatar URL carries the profile values the rows show. For ALPHA the
        // first test reads 12 as the level and 2500 as 2.5K coins, and chmb lands in the seventh
        // field.
        PlayFabClientAPI.UpdateAvatarUrl(new UpdateAvatarUrlRequest { ImageUrl = "atsu|12|false|false|false|2500|" + chmb + "|false|false" }, null, null);
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
        { Statistics = Boards.Select(b => new StatisticUpdate { StatisticName = b, Value = score }).ToList() }, null, null);
    }

    /// <summary>
    /// Children of LeaderboardContent come back in sibling order, so rows[0] is the top row.
    /// </summary>
    static List<GameObject> Rows() => GameObject.Find("LeaderboardContent").transform.Cast<Transform>().Select(t => t.gameObject).ToList();
    static string Text(GameObject row, string name) => GameTools.GetComponentByName<Text>(row, name).text;

    /// <summary>
    /// The one-second wait lets the submitted score land before the board is opened and queried.
    /// </summary>
    void OpenLeaderboardWithScore(int score)
    {
        SignInAsGuest();
        RankManager.Instance.SubmitToLeaderboard(score);
        Run("wait 1", "tap LeaderboardButton", "wait 2");
    }

    [Fact]
    public void TheWeeklyBoardRanksThePlayersAndCountsDownToItsReset()
    {
        OtherPlayer("ALPHA", 200);
        OtherPlayer("GAMMA", 100);
        OpenLeaderboardWithScore(150);
        Until(() => Rows().Count == 3);
        Run("wait 3");
        var rows = Rows();
        // The rows rank by score: ALPHA with 200, the guest with 150, then GAMMA with 100. The
        // guest is listed under the name saved as username-login.
        Assert.Equal(new[] { "ALPHA", PlayerPrefs.GetString("username-login"), "GAMMA" }, rows.Select(r => Text(r, "UsernameText")));
        Assert.Equal(new[] { "#1", "#2", "#3" }, rows.Select(r => Text(r, "PositionText")));
        Assert.Equal("150", Text(rows[1], "ScoreText"));
        // Only the guest's row lights its highlight.
        Assert.True(GameTools.GetComponentByName<Image>(rows[1], "CurrentUserHighlight").gameObject.activeSelf);
        Assert.False(GameTools.GetComponentByName<Image>(rows[0], "CurrentUserHighlight").gameObject.activeSelf);
        Assert.Equal(2, UserTools.UserWeeklyLeaderboardPos);
        Assert.Equal(("12", "2.5K"), (Text(rows[0], "LevelText"), Text(rows[0], "CoinCountLeaderboard")));
        // The heading counts the players on the board: the two seeded ones and the guest.
        Assert.Equal("3", Find<Text>("PlayersHeading").text);

        var now = DateTime.UtcNow;
        // This gives the days to the next Monday at midnight. (DayOfWeek + 6) % 7 counts the days
        // since Monday, so on a Wednesday (3) it is 2 and the target is 5 days ahead. On a Monday
        // it is 0 and the target is a full week ahead, never today.
        var left = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7) - DateTime.Now;
        Assert.Equal(left.Days.ToString("00"), Find<Text>("DaysValue").text);
        Assert.Equal(left.Hours.ToString("00"), Find<Text>("HoursValue").text);
        NoErrors();
    }

    [Fact]
    public void TheButtonsSwitchBoardsAndOnlyTheGlobalBoardHasNoReset()
    {
        OtherPlayer("ALPHA", 200);
        OpenLeaderboardWithScore(150);
        Until(() => Rows().Count == 2);
        Run("wait 3", "tap GlobalButton", "wait 3");
        Assert.Equal(2, Rows().Count);
        // The global board has no reset, so all three countdown fields stay at 00.
        Assert.Equal(new[] { "00", "00", "00" }, new[] { "DaysValue", "HoursValue", "MinutesValue" }.Select(t => Find<Text>(t).text));
        Run("tap MonthlyButton", "wait 3");
        Assert.Equal(2, Rows().Count);
        // The monthly reset is midnight on the first of next month; in December, AddMonths rolls
        // over into the next year.
        var reset = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(1) - DateTime.Now;
        Assert.Equal(reset.Days.ToString("00"), Find<Text>("DaysValue").text);
        Run("tap WeeklyButton", "wait 3");
        Assert.Equal(2, Rows().Count);
        Assert.Empty(Said);
        NoErrors();
    }

    [Fact]
    public void OnADeviceWithACommaDecimalTheCHMBCountKeepsItsThousands()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal mark and the period groups thousands, yet the row
        // must read 12.3K for 12345, with a period. The finally block restores the culture so
        // later tests run under the one they started with.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            OtherPlayer("ALPHA", 200, "12345");
            OpenLeaderboardWithScore(150);
            Until(() => Rows().Count == 2);
            Run("wait 3");
            Assert.Equal("12.3K", Text(Rows()[0], "CHMBCountLeaderboard"));
            NoErrors();
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void APlayerBelowTheTopHundredFollowsASeparatorRow()
    {
        // 101 other players scoring 1000 to 1100 fill and overflow the top hundred, so the guest's
        // 50 ranks 102nd.
        for (int i = 0; i < 101; i++) OtherPlayer("P" + i, 1000 + i);
        OpenLeaderboardWithScore(50);
        // The 102 rows are the top hundred, the separator row and the guest's own row. The limit
        // is longer because 101 accounts must be seeded and listed.
        Until(() => Rows().Count == 102, 60f);
        Run("wait 3");
        var rows = Rows();
        Assert.True(GameTools.GetComponentByName<RectTransform>(rows[100], "DotsCont").gameObject.activeSelf);
        Assert.Equal("#102", Text(rows[101], "PositionText"));
        Assert.True(GameTools.GetComponentByName<Image>(rows[101], "CurrentUserHighlight").gameObject.activeSelf);
        // The heading stops at 100 even though 102 players are ranked.
        Assert.Equal("100", Find<Text>("PlayersHeading").text);
        NoErrors();

        // The filler rows' names leave the guest's login as it was: the next launch signs in to the same account.
        var me = Me;
        Relaunch();
        Until(() => UserTools.UserReady());
        Assert.Equal(me.PlayFabId, UserTools.PlayFabID);
    }
}
