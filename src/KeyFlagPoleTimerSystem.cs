/*
 * Keeps a count of touches across a set of flag poles. Each time any pole reports timedOut, it
 * resets every pole in the set. It subscribes to each pole's poleTouched and timedOut events once,
 * in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeyFlagPoleTimerSystem : MonoBehaviour
{
    public List<KeyHiveFlagPole> flagPoles;

    private int sequenceIndex = 0;

    void Start()
    {
        for (int i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].poleTouched += OnPoleActived;
            flagPoles[i].timedOut += OnTimedOut;
        }
    }

    void OnPoleActived(KeyHiveFlagPole pole)
    {
        sequenceIndex++;
    }

    void OnTimedOut(KeyHiveFlagPole pole)
    {
        for (int i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].Reset();
        }
        // Starts counting from zero again after every pole has been told to reset.
        sequenceIndex = 0;
    }

    void Update()
    {
    }
}
