/*
 * Keeps static ad state and spaces interstitials apart by real time. ShowInterstitial stops the
 * current music, marks an ad as showing for SkipTime seconds through GameTools.DoAfter, and a
 * coroutine on UIManager waits for that flag to clear, restarts the cooldown and runs the caller's
 * callback. Rewards take two steps: SetReward records an id, then AdReward acts on it, clears it
 * and restarts music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public static class AdTools
{
    static string AppStoreGameID = "YOUR_APPSTORE_GAME_ID";
    static string AndroidGameID = "YOUR_ANDROID_GAME_ID";
    static string rewardAdID = "rewardedVideo";
    static string BannerAdID = "BannerAd";
    public static string RewardAdID { get => rewardAdID; }
    static string RewardID = "";
    static bool TestMode = true;
    /// <summary>
    /// Real-time seconds at which the cooldown last restarted; starting at 0, the first
    /// interstitial waits until AdFrequency seconds after startup.
    /// </summary>
    static float LastAdShowTime = 0;
    static float AdFrequency = 80;
    static float SkipTime = 5;
    static bool adIsShowing = false;
    public static bool AdsRemoved = false;
    public static bool BannerShowing = false;
    public static bool HasStartedPlaying = false;
    public static int NumSkinVideoWatchesNeeded = 5;

    public static void Initialize()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        // Without the received-free-coins key the gap grows from 80 to 300 seconds; an offline
        // device returns first and keeps 80.
        if (!PlayerPrefs.HasKey("received-free-coins"))
        {
            AdFrequency = 300;
        }
    }
    public static void ResetLastAdShowTime()
    {
        LastAdShowTime = Time.realtimeSinceStartup;
    }
    public static void InitBannerAd()
    {
        if (BannerShowing) return;
        BannerShowing = true;
        UIManager.Instance.StartCoroutine(ShowBannerWhenReady());
    }
    public static IEnumerator ShowBannerWhenReady()
    {
        yield return null;
    }
    public static void HideBanner(bool hide = true)
    {
        BannerShowing = !hide;
    }

    public static bool AdIsShowing()
    {
        return adIsShowing;
    }

    public static void ShowInterstitial(Action callback)
    {
        if (AdsRemoved || AdIsShowing()) { return; }
        // Example: with AdFrequency 80 and the last reset at 100 s, a call at 150 s returns (50 <
        // 80) and one at 181 s goes on.
        if(Time.realtimeSinceStartup - LastAdShowTime < AdFrequency)
        {
            return;
        }

        if (GameController.Instance != null)
            AudioManager.Instance.StopSounds("music-gameplay");
        else
            AudioManager.Instance.StopSounds("music-menu");

        adIsShowing = true;
        // Clearing the flag after SkipTime seconds ends the wait loop in AfterAdCallback.
        GameTools.DoAfter(() => adIsShowing = false, SkipTime);
        UIManager.Instance.StartCoroutine(AfterAdCallback(callback));
    }

    static IEnumerator AfterAdCallback(Action callback)
    {
        while (AdIsShowing())
        {
            yield return null;
        }
        // The cooldown restarts when the ad ends, not when it starts.
        ResetLastAdShowTime();
        callback();
    }
    public static void SetReward(string id)
    {
        // Only the first id is kept until AdReward or ResetReward clears it; later calls are
        // ignored.
        if (RewardID == "")
            RewardID = id;
    }

    public static void ResetReward()
    {
        RewardID = "";
    }
    

    public static void AdReward()
    {
        bool validReward = true;
        switch (RewardID)
        {
            case "continue":
                GameController.Instance.Continue();
                break;
            case "free-coins":
                UserTools.GrantCurrency(100);
                AudioManager.Instance.PlaySound("selectItem");
                UIManager.Instance.LuckyStarsBurst(true);
                break;
            case "free-chest":
                UIManager.Instance.OpenChest(false);
                break;
            case "double-coins":
                ShopManager.Instance.CoinPrizeClaim(true);
                AudioManager.Instance.PlaySound("selectItem");
                break;
            case "video-skin":
                // Example: with NumSkinVideoWatchesNeeded 5 and 3 stored watches, 4 < 5, so the
                // button shows 4 and the watch is stored; at 4 stored watches this one grants the
                // pumpkin skin.
                if (UserTools.GetItemCount("video-skin-watch") + 1 < NumSkinVideoWatchesNeeded)
                {
                    ShopManager.Instance.UpdateVideoSkinButton(UserTools.GetItemCount("video-skin-watch") + 1);
                    UserTools.GrantItem("video-skin-watch");
                    AudioManager.Instance.PlaySound("selectItem");
                }
                else
                {
                    UserTools.GrantItem("video-skin-watch");
                    SkinManager.Instance.GrantSkin("pumpkin", true);
                    UIManager.Instance.SpawnGoldConfetti(true);
                    AudioManager.Instance.PlaySound("selectItem");
                }
                break;
            // An unknown or empty id leaves RewardID and the music as they are.
            default:
                validReward = false;
                break;
        }
        
        if(validReward)
        {
            RewardID = "";
        }

        if (validReward)
        {
            if (GameController.Instance != null)
                AudioManager.Instance.PlayMusic("music-gameplay");
            else
                AudioManager.Instance.PlayMusic("music-menu");
        }
    }
}
