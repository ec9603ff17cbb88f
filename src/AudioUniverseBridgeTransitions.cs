/*
 * Stores one inspector-edited settings entry per bridge transition. Each entry pairs an outside
 * and an inside ambience zone mixer with the zone that mixer should apply. UpdateAmbienceZones
 * pushes those zones to their mixers immediately, and falls back to a mixer's default settings
 * when no zone is set.
 */
using System;
using UnityEngine;
using FMODUnity;

public class AudioUniverseBridgeTransitions : MonoBehaviour
{
    public enum UniverseBridgeTransition
    {
        TransversiumToBullet,
        TeleportToCloak,
        SunToTransversium
    }

    [Serializable]
    public class TransitionSettings
    {
        /// <summary>
        /// Names which bridge transition this entry configures.
        /// </summary>
        public UniverseBridgeTransition transition;
        [Space]
        public AudioParameterZoneMixer  outsideAmbienceZoneMixer;
        public AudioParameterZoneMixer  insideAmbienceZoneMixer;
        [Space]
        public AudioAmbienceZone        outsideAmbienceZone;
        public AudioAmbienceZone        insideAmbienceZone;

        public void UpdateAmbienceZones()
        {
            // Force zone activation to avoid lag
            if (outsideAmbienceZoneMixer != null)
            {
                // A missing mixer is skipped entirely, while a missing zone makes the mixer revert
                // to its default settings.
                if (outsideAmbienceZone != null)
                {
                    outsideAmbienceZoneMixer.ForceApplyZoneSettings(outsideAmbienceZone);
                }
                else
                {
                    outsideAmbienceZoneMixer.ForceApplyDefaultSettings();
                }
            }

            // The inside pair is handled the same way, after the outside pair.
            if (insideAmbienceZoneMixer != null)
            {
                if (insideAmbienceZone != null)
                {
                    insideAmbienceZoneMixer.ForceApplyZoneSettings(insideAmbienceZone);
                }
                else
                {
                    insideAmbienceZoneMixer.ForceApplyDefaultSettings();
                }
            }
        }
    }

    /// <summary>
    /// One entry per configured transition, each identified by its transition field.
    /// </summary>
    public TransitionSettings[] settings;

}
