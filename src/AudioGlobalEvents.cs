/*
 * Holds an inspector-configured table of global sound events tagged with a GlobalEventType and
 * plays them by index. Callers map a type to an index with GetIndexFromType. With that index they
 * can play the entry, set a parameter on it, or ask whether it has been played.
 */
using System;
using UnityEngine;

public class AudioGlobalEvents : MonoBehaviour
{

    public GlobalEvent[] globalEvents;

    [Serializable]
    public class GlobalEvent
    {
        public AudioSourceController audioEvent;
        public GlobalEventType eventType;
        public AudioParameter audioparam;
        bool eventPlayed;

        public void SetupParameter(string paramName, MonoBehaviour mono)
        {
            audioparam = new AudioParameter(audioEvent, paramName, mono);
        }

        public void EventPostPlay()
        {
            eventPlayed = true;
        }

        public bool HasPlayed()
        {
            return eventPlayed;
        }
    }

    /// <summary>
    /// Returns the first entry with the given type. A type with no entry yields 0, which is the
    /// first entry's index.
    /// </summary>
    public int GetIndexFromType(GlobalEventType type)
    {
        for (int i = 0; i < globalEvents.Length; i++)
        {
            if (globalEvents[i].eventType == type)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// An entry without an audio event returns early and is not marked as played. Otherwise it
    /// plays at playPosition when one is given, and through Audio.Play when none is given.
    /// </summary>
    public void PlayGlobalEvent(int index, Transform playPosition = null)
    {
        if (globalEvents[index].audioEvent == null)
        {
            return;
        }

        if (playPosition != null)
        {
            Audio.PlayAtTransform(globalEvents[index].audioEvent, playPosition, this);
            globalEvents[index].EventPostPlay();
            return;
        }
        Audio.Play(globalEvents[index].audioEvent, this);
        globalEvents[index].EventPostPlay();
    }

    /// <summary>
    /// The parameter is bound once, to the first name given. Later calls here or in
    /// SetGlobalEventParameter with a different name still set that first parameter.
    /// </summary>
    public void PreInitializeParameter(int eventIndex, string parameterName)
    {
        if (globalEvents[eventIndex].audioparam == null)
        {
            globalEvents[eventIndex].SetupParameter(parameterName, this);
        }
    }

    public void SetGlobalEventParameter(int index, string parameterName, float value)
    {
        if (globalEvents[index].audioparam == null)
        {
            globalEvents[index].SetupParameter(parameterName, this);
        }

        globalEvents[index].audioparam.Set(value);
    }

    public bool GlobalEventHasPlayed(int index)
    {
        return globalEvents[index].HasPlayed();
    }

    public enum GlobalEventType
    {
        TallGrassStep,
        PhysicsRockImpact,
        CoralRetract,
        CoralReappear,
        TubeSpringImpact,
        teleportOrbPickup,
        teleportEggGrow,
        remoteEggPole,
        warpPointLandSolid,
        warpPointLandWet,
        buttonSealOff,
        buttonSealOn
    }
}
