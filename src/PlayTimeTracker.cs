/*
 * Stores the current UTC calendar day in PlayerPrefs and reports whether the stored day equals
 * today, so the played-today check resets at UTC midnight, not local midnight.
 */
using UnityEngine;

public static class PlayTimeTracker
{
    private const string LastPlayKey = "LastPlayDate";

    public static void SavePlayToday()
    {
        string today = System.DateTime.UtcNow.Date.ToString("yyyy-MM-dd");
        PlayerPrefs.SetString(LastPlayKey, today);
        PlayerPrefs.Save();
    }

    public static bool IfPlayedToday()
    {
        if (!PlayerPrefs.HasKey(LastPlayKey))
            return false;

        string lastPlay = PlayerPrefs.GetString(LastPlayKey);
        string today = System.DateTime.UtcNow.Date.ToString("yyyy-MM-dd");

        return lastPlay == today;
    }
}
