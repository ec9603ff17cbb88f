/*
 * While the player is inside this trigger carrying an unlocked cloak orb, finds the nearest of its
 * CloakToggleObjects on the horizontal plane and reports that distance to
 * Globals.orbRhythmAbility. Enter and exit events track whether the player is inside; Update does
 * the search.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloakToggleAreaTrigger : MonoBehaviour
{
    public List<CloakToggleObject> cloakObjects;
    bool playerInside = false;

    Orb cloakOrb;

    /// <summary>
    /// These are shared by all triggers. The first Update in a new frame resets minDistanceSqr to
    /// float.MaxValue, and the initial -100 makes the very first frame reset it too.
    /// </summary>
    static float timestamp = -100;
    static float minDistanceSqr = 1e7f;

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInside = false;
        }
    }

    void Update()
    {
        if (Time.time > timestamp)
        {
            // reset the min dist
            timestamp = Time.time;
            minDistanceSqr = float.MaxValue;
        }

        if (playerInside)
        {
            // The first cloak orb carried inside is cached and reused on later frames without
            // checking again.
            if (cloakOrb == null && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Cloak)
            {
                cloakOrb = Globals.player.GetCarriedOrb();
            }


            if (cloakOrb == null || !cloakOrb.IsAbilityUnlocked())
                return;

            CloakToggleObject targetToggleObject = null;
            float newMinDist = minDistanceSqr;
            // Picks the closest object with y ignored; a horizontal offset of 3 and 4 gives 25. An
            // empty list leaves the target null, and then nothing is reported.
            for (int i = 0; i < cloakObjects.Count; i++)
            {
                Vector3 dist = cloakObjects[i].transform.position - cloakOrb.transform.position;
                dist.y = 0;
                float distSqr = dist.sqrMagnitude;
                if (distSqr < newMinDist)
                {
                    newMinDist = distSqr;
                    targetToggleObject = cloakObjects[i];
                }
            }

            if (Globals.orbRhythmAbility != null && targetToggleObject != null)
            {
                Vector3 newdist = targetToggleObject.transform.position - cloakOrb.transform.position;
                newdist.y = 0;
                // The reported value is the true distance, not the square; 5 in that example.
                float dist = newdist.magnitude;
                Globals.orbRhythmAbility.SetDistanceToCloakOjects(dist);
            }
        }

    }
}
