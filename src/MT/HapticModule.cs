using System;
using Melvezo;
using MoreMountains.NiceVibrations;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Turns the game's haptic kinds into the vibration plugin's patterns, unless haptics are muted.
    /// Triggers closer together than the interval are dropped.
    /// </summary>
    public class HapticModule : Module
    {
        static float lastTriggerTime = float.MinValue;

        public static void TriggerHaptic(HapticType type, float interval = 0.05f)
        {
            if (type == HapticType.None || BasicStorage.HapticMute)
                return;

            if (Time.realtimeSinceStartup - lastTriggerTime < interval)
                return;

            lastTriggerTime = Time.realtimeSinceStartup;
            Vibrate(ToHapticTypes(type));
        }

        /// <summary>
        /// The game-only kinds have no plugin pattern of their name: UI is a selection tick, the
        /// stage kinds are impacts of growing strength.
        /// </summary>
        static HapticTypes ToHapticTypes(HapticType type)
        {
            switch (type)
            {
                case HapticType.UI: return HapticTypes.Selection;
                case HapticType.StageDefault: return HapticTypes.LightImpact;
                case HapticType.DeployBomb: return HapticTypes.MediumImpact;
                case HapticType.ExplodeBomb: return HapticTypes.HeavyImpact;
                default: return (HapticTypes)Enum.Parse(typeof(HapticTypes), type.ToString());
            }
        }

        /// <summary>
        /// This host has no vibration motor; the pattern only goes to the log.
        /// </summary>
        static void Vibrate(HapticTypes pattern)
        {
            Debug.Log("Haptic: " + pattern);
        }
    }
}
