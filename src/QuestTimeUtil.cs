/*
 * Saves a UTC timestamp per quest key under a "QuestClaim_" prefix and measures hours since it;
 * until SaveQuestClaimTime runs for a key, the elapsed check returns true.
 */
using System;
using UnityEngine;

public static class QuestTimeUtil
{
    public static void SaveQuestClaimTime(string questKey)
    {
        string timestamp = DateTime.UtcNow.ToString("o"); // ISO 8601 format
        PlayerPrefs.SetString(GetQuestClaimKey(questKey), timestamp);
        PlayerPrefs.Save();
    }

    public static bool MoreThanHoursSinceLastClaim(string questKey, double hours = 12)
    {
        string timestampKey = GetQuestClaimKey(questKey);

        if (!PlayerPrefs.HasKey(timestampKey))
            return true; // Never claimed gives reward

        string lastClaimString = PlayerPrefs.GetString(timestampKey);
        // RoundtripKind keeps the UTC kind written by the "o" format, so subtracting from UtcNow
        // is not shifted by the local offset.
        DateTime lastClaimTime = DateTime.Parse(lastClaimString, null, System.Globalization.DateTimeStyles.RoundtripKind);

        double hoursSinceClaim = (DateTime.UtcNow - lastClaimTime).TotalHours;

        return hoursSinceClaim >= hours;
    }

    private static string GetQuestClaimKey(string questKey)
    {
        return "QuestClaim_" + questKey;
    }
}
