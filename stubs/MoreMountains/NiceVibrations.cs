// Stand-in for MoreMountains NiceVibrations (the device's haptics): Haptic logs the call and records it in Played.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Warning, Failure, LightImpact }

    public static class MMVibrationManager
    {
        /// <summary>Stand-in only: every haptic played, oldest first (tests may clear it).</summary>
        public static readonly List<HapticTypes> Played = new List<HapticTypes>();

        public static void Haptic(HapticTypes type)
        {
            Played.Add(type);
            Debug.Log($"[Haptic] {type}");
        }
    }
}
