/*
 * Watches the player inside a trigger and compares their height with the waterHeight transform's
 * y. It calls the footprint system only when the underwater state flips.
 */
using UnityEngine;

public class FootPrintsWaterTrigger : MonoBehaviour
{

    public Transform waterHeight;

    private bool playerInside = false;
    private bool underWater = false;


	// Use this for initialization
	void Start ()
    {


    }

    private void OnTriggerEnter(Collider coll)
    {

        if (coll == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = false;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (playerInside)
        {
            // The player counts as underwater when they are strictly below the marker's y.
            bool isCurrentlyUnderwater = (Globals.player.transform.position.y < waterHeight.position.y);

            if (!underWater && isCurrentlyUnderwater )
            {
                underWater = true;
                Globals.footPrintSystem.SetPlayerUnderWater(underWater);
            }
            else if (underWater && !isCurrentlyUnderwater)
            {
                underWater = false;
                Globals.footPrintSystem.SetPlayerUnderWater(underWater);
            }
            
        }
        else
        {
            // Leaving the trigger while underwater resets the state, so the footprint system is
            // never left in underwater mode.
            if (underWater)
            {
                underWater = false;
                Globals.footPrintSystem.SetPlayerUnderWater(underWater);
            }
        }
	}
}
