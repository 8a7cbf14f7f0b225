/*
 * Builds a quest's state from PlayerPrefs counters, stored completion and claim flags, and the
 * quest, skin and rank singletons, and lets callers re-check it later through isCompleted. Most
 * quests compare a counter keyed by QuestType, or its "-last-run" variant for single-run quests,
 * with QuestAmount. A fixed set of titles uses its own rules instead, such as best score, owned
 * skins, chest state or weekly rank. A "complete-quests" quest counts completed entries in
 * QuestsManager's list. Newly reached completion writes the title's "-completed" flag and calls
 * UserTools.BuildQuestsString, and the singletons read must exist when a Quest is constructed or
 * checked.
 */
using UnityEngine;

public class Quest
{
    public bool Completed;
    public bool Claimed;
    public string Title;
    public string Id;
    public string QuestType;
    public bool SingleRun;
    /// <summary>
    /// Set only when completion is newly reached and no title rule flagged the quest; nothing here
    /// sets it back to false after construction.
    /// </summary>
    public bool WasCompletedThisRun;
    public int QuestAmount;
    public int XPAmount;
    public int QuestProgress;
    public string RewardType;
    public string RewardName;
    public int RewardAmount;
    public Sprite RewardIcon;

    public Quest(string theTitle, string theQuestType, bool isSingleRun, int theQuestAmount, int theXPAmount,
        string theRewardType, int theRewardAmount, Sprite theRewardIcon, string rewardName = "", string theId = "")
    {
        // The default empty theId makes the title the id; a null theId fails this test and leaves
        // Id null.
        if (theId == "")
        {
            Id = theTitle;
        }
        else
        {
            Id = theId;
        }
        Title = theTitle;
        QuestType = theQuestType;
        SingleRun = isSingleRun;
        WasCompletedThisRun = false;
        // For complete-quests, theQuestAmount is ignored and the target is the length of
        // QuestsManager's list at construction time.
        if (QuestType == "complete-quests")
        {
            QuestAmount = QuestsManager.Instance.Quests.Count;
        }
        else
        {
            QuestAmount = theQuestAmount;
        }
        XPAmount = theXPAmount;
        RewardType = theRewardType;
        RewardName = rewardName;
        RewardAmount = theRewardAmount;
        RewardIcon = theRewardIcon;

        if (QuestType != "complete-quests")
        {
            bool completedNow = false;
            bool doNotGive = false;

            // QuestProgress is not assigned until the end of the constructor, so here it is still
            // 0 and this matches only when QuestAmount is 0.
            if (QuestProgress == QuestAmount)
            {
                completedNow = true;
            }

            // A position of 0 is written back to the shared RankManager as 9999, so it cannot pass
            // the top-100, top-50 and top-10 checks below.
            if (RankManager.Instance.WeeklyLeaderboardPos == 0)
            {
                RankManager.Instance.WeeklyLeaderboardPos = 9999;
            }
            // The daily-play title completes only if a play was recorded for the current UTC day
            // and 24 hours have passed since its last saved claim, or it was never claimed;
            // doNotGive is set either way.
            if (theTitle == "Play Chumbi Jelly Jump daily")
            {
                if (PlayTimeTracker.IfPlayedToday() && QuestTimeUtil.MoreThanHoursSinceLastClaim(theTitle, 24))
                {
                    completedNow = true;
                }
                doNotGive = true;
            }
            // The title rules below compare a value held elsewhere with QuestAmount or a fixed
            // number, and for these titles only a match sets doNotGive.
            if (theTitle == "Get a score of 2,000 points" && PlayerPrefs.GetInt("Best_Score") >= QuestAmount)
            {
                completedNow = true;
                doNotGive = true;
            }
            if (theTitle == "Complete 2 quests in Jelly Jump" && QuestsManager.Instance.CompletedQuests().Count >= QuestAmount)
            {
                completedNow = true;
                doNotGive = true;
            }
            if (theTitle == "Unlock your first new Chumbi Skin in the shop" && SkinManager.Instance.GetOwnedSkins().Count >= 1)
            {
                completedNow = true;
                doNotGive = true;
            }
            // Unlike isCompleted, the chest rule here also requires 24 hours since the last claim.
            if (theTitle == "Open a Chest in Chumbi Jelly Jump" && QuestTimeUtil.MoreThanHoursSinceLastClaim(theTitle, 24) && GameTools.ChestOpenedRecently())
            {
                completedNow = true;
                doNotGive = true;
            }
            // With QuestAmount 1000, a last run of 1200 coins completes it once 24 hours have
            // passed since the last claim; doNotGive is set even without a match.
            if (theTitle == "Collect 1,000 Lucky Stars in Jelly Jump")
            {
                if (QuestTimeUtil.MoreThanHoursSinceLastClaim(theTitle, 24) && PlayerPrefs.GetInt("coins-last-run") >= QuestAmount)
                {
                    completedNow = true;
                }
                doNotGive = true;
            }
            if (theTitle == "Complete a Chumbi Skin quest in Jelly Jump" && SkinManager.Instance.GetOwnedSkins().Count >= 2)
            {
                completedNow = true;
                doNotGive = true;
            }
            if (theTitle == "Reach top 100" && RankManager.Instance.WeeklyLeaderboardPos <= 100)
            {
                completedNow = true;
                doNotGive = true;
            }
            if (theTitle == "Reach top 50" && RankManager.Instance.WeeklyLeaderboardPos <= 50)
            {
                completedNow = true;
                doNotGive = true;
            }
            if (theTitle == "Reach top 10" && RankManager.Instance.WeeklyLeaderboardPos <= 10)
            {
                completedNow = true;
                doNotGive = true;
            }

            if (completedNow == true)
            {
                Completed = true;
            }
            // When no rule matched, a stored "-completed" flag or a counter at or above
            // QuestAmount makes the quest Completed, and the counter case counts as newly reached
            // only while that flag is not yet "true".
            if (completedNow == false)
            {
                // Example: QuestAmount 5, counter 7 and no flag give Completed and completedNow
                // true; the next construction finds the flag and leaves completedNow false.
                if (SingleRun == false)
                {
                    Completed = false;
                    if (PlayerPrefs.GetString(Title + "-completed") == "true")
                    {
                        Completed = true;
                    }
                    if (PlayerPrefs.GetInt(QuestType) >= QuestAmount)
                    {
                        Completed = true;
                        if (PlayerPrefs.GetString(Title + "-completed") != "true")
                        {
                            completedNow = true;
                        }
                    }
                }
                else
                {
                    Completed = false;
                    if (PlayerPrefs.GetString(Title + "-completed") == "true")
                    {
                        Completed = true;
                    }
                    if (PlayerPrefs.GetInt(QuestType + "-last-run") >= QuestAmount)
                    {
                        Completed = true;
                        if (PlayerPrefs.GetString(Title + "-completed") != "true")
                        {
                            completedNow = true;
                        }
                    }
                }
            }
            // A title rule sets completedNow without checking the flag, so each construction that
            // matches one writes the flag and calls BuildQuestsString again.
            if (completedNow == true)
            {
                if (doNotGive == false)
                {
                    WasCompletedThisRun = true;
                }
                PlayerPrefs.SetString(Title + "-completed", "true");
                UserTools.BuildQuestsString(Title, true);
            }
        }
        else
        {
            // Complete when every listed quest reports completed, but once claimed and 24 hours
            // past that claim it reads as not completed.
            Completed = false;
            if (QuestsManager.Instance.CompletedQuests().Count == QuestsManager.Instance.Quests.Count)
            {
                Completed = true;
            }
            if (PlayerPrefs.GetString(Title + "-claimed") == "true" && QuestTimeUtil.MoreThanHoursSinceLastClaim(theTitle, 24))
            {
                Completed = false;
            }
        }
        // Claimed holds only while the flag is "true" and under 24 hours have passed since the
        // claim time saved under the title, so a claim 3 hours ago gives true, 30 hours ago gives
        // false, and no saved time gives false.
        Claimed = false;
        if (PlayerPrefs.GetString(Title + "-claimed") == "true")
        {
            Claimed = true;
        }
        if (QuestTimeUtil.MoreThanHoursSinceLastClaim(theTitle, 24))
        {
            Claimed = false;
        }
        if (QuestType != "complete-quests")
        {
            // Cumulative progress is capped at QuestAmount: with 5, a stored 3 shows 3 and a
            // stored 7 shows 5.
            if (SingleRun == false)
            {
                if (PlayerPrefs.GetInt(QuestType) <= QuestAmount)
                {
                    QuestProgress = PlayerPrefs.GetInt(QuestType);
                }
                else
                {
                    QuestProgress = QuestAmount;
                }
            }
            else
            {
                // Otherwise the last-run value is used uncapped; it is below QuestAmount, since a
                // higher value would have set Completed, or 0 with no recorded run.
                if (Completed == true)
                {
                    QuestProgress = QuestAmount;
                }
                else
                {
                    if (PlayerPrefs.HasKey(QuestType + "-last-run"))
                    {
                        QuestProgress = PlayerPrefs.GetInt(QuestType + "-last-run");
                    }
                    else
                    {
                        QuestProgress = 0;
                    }
                }
            }
        }
        else
        {
            QuestProgress = QuestsManager.Instance.CompletedQuests().Count;
        }
    }

    /// <summary>
    /// Returns true for a progress match, a title rule match or a newly reached counter completion;
    /// a quest completed only through its stored flag returns false while Completed ends true, and
    /// complete-quests always returns false with Completed untouched.
    /// </summary>
    public bool isCompleted()
    {
        bool returnBool = false;

        if (QuestType != "complete-quests")
        {
            bool doNotGive = false;

            if (QuestProgress == QuestAmount)
            {
                returnBool = true;
            }
            if (RankManager.Instance.WeeklyLeaderboardPos == 0)
            {
                RankManager.Instance.WeeklyLeaderboardPos = 9999;
            }
            // Daily-play and star titles depend on Claimed here instead of the constructor's time
            // checks, so a claim within the last 24 hours counts as completed.
            if (Title == "Play Chumbi Jelly Jump daily" && Claimed)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Get a score of 2,000 points" && PlayerPrefs.GetInt("Best_Score") >= QuestAmount)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Complete 2 quests in Jelly Jump" && QuestsManager.Instance.CompletedQuests().Count >= QuestAmount)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Unlock your first new Chumbi Skin in the shop" && SkinManager.Instance.GetOwnedSkins().Count >= 1)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Open a Chest in Chumbi Jelly Jump" && GameTools.ChestOpenedRecently())
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Collect 1,000 Lucky Stars in Jelly Jump")
            {
                if (Claimed == true)
                {
                    returnBool = true;
                }
                doNotGive = true;
            }
            if (Title == "Complete a Chumbi Skin quest in Jelly Jump" && SkinManager.Instance.GetOwnedSkins().Count >= 2)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Reach top 100" && RankManager.Instance.WeeklyLeaderboardPos <= 100)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Reach top 50" && RankManager.Instance.WeeklyLeaderboardPos <= 50)
            {
                returnBool = true;
                doNotGive = true;
            }
            if (Title == "Reach top 10" && RankManager.Instance.WeeklyLeaderboardPos <= 10)
            {
                returnBool = true;
                doNotGive = true;
            }

            if (returnBool == true)
            {
                Completed = true;
            }
            // Matches whenever the "spent-money" key exists, whatever its value; the constructor
            // has no rule for this title.
            if (Title == "Spend $0.99 on stars in the shop" && PlayerPrefs.HasKey("spent-money"))
            {
                returnBool = true;
                doNotGive = true;
            }

            if (returnBool == true)
            {
                Completed = true;
            }
            if (returnBool == false)
            {
                if (SingleRun == false)
                {
                    Completed = false;
                    if (PlayerPrefs.GetString(Title + "-completed") == "true")
                    {
                        Completed = true;
                    }
                    if (PlayerPrefs.GetInt(QuestType) >= QuestAmount)
                    {
                        Completed = true;
                        if (PlayerPrefs.GetString(Title + "-completed") != "true")
                        {
                            returnBool = true;
                        }
                    }
                }
                else
                {
                    Completed = false;
                    if (PlayerPrefs.GetString(Title + "-completed") == "true")
                    {
                        Completed = true;
                    }
                    if (PlayerPrefs.GetInt(QuestType + "-last-run") >= QuestAmount)
                    {
                        Completed = true;
                        if (PlayerPrefs.GetString(Title + "-completed") != "true")
                        {
                            returnBool = true;
                        }
                    }
                }
            }
            if (returnBool == true)
            {
                if (doNotGive == false)
                {
                    WasCompletedThisRun = true;
                }
                PlayerPrefs.SetString(Title + "-completed", "true");
                UserTools.BuildQuestsString(Title, true);
            }
        }
        return returnBool;
    }
}
