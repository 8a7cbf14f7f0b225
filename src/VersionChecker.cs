/*
 * Clears the game's saved PlayerPrefs once whenever the stored version string differs from
 * CURRENT_VERSION, while carrying a few chosen entries across the wipe. On first launch it only
 * records the version. On a version change it reads the login entries, the tutorial flags and the
 * per-skin "slime god reached" flags into locals, deletes everything, writes those values back,
 * and then stores the new version. The reads have to come before DeleteAll, because nothing can be
 * recovered once it has run.
 */
using UnityEngine;

public class VersionChecker : MonoBehaviour
{
    private const string LAST_VERSION_KEY = "LastGameVersion";
    private const string CURRENT_VERSION = "1.15"; // Your current game version

    /// <summary>
    /// Running in Awake means the prefs are settled before any Start in the loaded scene reads
    /// them.
    /// </summary>
    void Awake()
    {
        CheckAndClearPlayerPrefs();
    }

    private void CheckAndClearPlayerPrefs()
    {
        string lastVersion = PlayerPrefs.GetString(LAST_VERSION_KEY, "");
        string currentVersion = CURRENT_VERSION;

        // An empty stored version is treated the same as a missing one, so it counts as a first
        // launch and nothing is deleted.
        if (string.IsNullOrEmpty(lastVersion))
        {
            // First launch
            Debug.Log("First launch detected. Setting version to " + currentVersion);
            PlayerPrefs.SetString(LAST_VERSION_KEY, currentVersion);
            PlayerPrefs.Save();
        }
        else if (lastVersion != currentVersion)
        {
            // Version has changed
            Debug.Log("Version changed from " + lastVersion + " to " + currentVersion + ". Clearing PlayerPrefs...");

            // Get the values you want to preserve before clearing
            bool hasUsernameLogin = PlayerPrefs.HasKey("username-login");
            // GetString returns an empty string for missing keys, but these values are only
            // written back when "username-login" existed.
            string usernameLogin = PlayerPrefs.GetString("username-login");
			string usernameLoginHash = PlayerPrefs.GetString("username-login-hash");
			string usernameLoginSecret = PlayerPrefs.GetString("username-login-secret");

	        // Check for tutorial flags
	        string tutorialCompleted = PlayerPrefs.GetString("tutorial-completed") == "true" ? "true" : "";
	        // Only a stored value of exactly "true" survives; any other value becomes "" and that
	        // key stays deleted.
	        string chmbTutShown = PlayerPrefs.GetString("CHMB-tut-shown") == "true" ? "true" : "";
	        string questsTutDone = PlayerPrefs.GetString("quests-tut-done") == "true" ? "true" : "";
	        string doubleCoinTut1 = PlayerPrefs.GetString("double-coin-tut1-shown") == "true" ? "true" : "";
	        string doubleCoinTut2 = PlayerPrefs.GetString("double-coin-tut2-shown") == "true" ? "true" : "";
	        string defaultNamePopupShown = PlayerPrefs.GetString("default-name-popup-shown") == "true" ? "true" : "";

            // Get owned skins and check if they have slime god reached status
            System.Collections.Generic.List<string> slimeGodReachedKeys = new System.Collections.Generic.List<string>();
            if (PlayerPrefs.HasKey("owned-skins-pref"))
            {
                string ownedSkins = PlayerPrefs.GetString("owned-skins-pref");
                // Entries are not trimmed, so "red,blue" checks "red-slime-god-reached" and
                // "blue-slime-god-reached".
                string[] skinNames = ownedSkins.Split(',');
                
                foreach (string skinName in skinNames)
                {
                    string slimeGodKey = skinName + "-slime-god-reached";
                    if (PlayerPrefs.GetString(slimeGodKey) == "true")
                    {
                        // Only the key name is kept, because every key kept here is restored with
                        // the value "true".
                        slimeGodReachedKeys.Add(slimeGodKey);
                    }
                }
            }

            // Clear all PlayerPrefs
            PlayerPrefs.DeleteAll();

            // Restore the preserved values
	        if (hasUsernameLogin)
	        {
	            // This also sets "username-logged-in", which was never read before the wipe.
	            PlayerPrefs.SetString("username-logged-in", "true");
	            PlayerPrefs.SetString("username-login", usernameLogin);
	            PlayerPrefs.SetString("username-login-hash", usernameLoginHash);
	            PlayerPrefs.SetString("username-login-secret", usernameLoginSecret);
	        }

            // Restore slime god reached status
            foreach (string slimeGodKey in slimeGodReachedKeys)
            {
                PlayerPrefs.SetString(slimeGodKey, "true");
            }

            // Restore tutorial flags
            if (tutorialCompleted != "") PlayerPrefs.SetString("tutorial-completed", tutorialCompleted);
            if (chmbTutShown != "") PlayerPrefs.SetString("CHMB-tut-shown", chmbTutShown);
            if (questsTutDone != "") PlayerPrefs.SetString("quests-tut-done", questsTutDone);
            if (doubleCoinTut1 != "") PlayerPrefs.SetString("double-coin-tut1-shown", doubleCoinTut1);
            if (doubleCoinTut2 != "") PlayerPrefs.SetString("double-coin-tut2-shown", doubleCoinTut2);
            if (defaultNamePopupShown != "") PlayerPrefs.SetString("default-name-popup-shown", defaultNamePopupShown);

            // Update the version number
            PlayerPrefs.SetString(LAST_VERSION_KEY, currentVersion);
            // The version is written after all restores, so Save persists the restored entries and
            // the new version together.
            PlayerPrefs.Save();

            Debug.Log("PlayerPrefs cleared successfully!");
        }
        else
        {
            Debug.Log("Version unchanged (" + currentVersion + "). PlayerPrefs retained.");
        }
    }
}
