/*
 * Tracks up to five orbs inside a trigger volume. When the warp button is pressed, it grabs the
 * closest rolling orb within reach into an invisible orb container, which then carries it to the
 * player. Enter and exit callbacks from the CollisionEvents component fill and clear slots in a
 * fixed array, and Update scans those slots. A grab detaches the orb from its pipe system and sets
 * static flags that other code can read.
 */
using UnityEngine;

public class OrbGrabTrigger : MonoBehaviour
{
    public PipeSystem pipeSystem;
    public CollisionEvents trigger;
    public OrbContainer invisibleOrbContainer;
    /// <summary>
    /// Five fixed slots, where a null slot is free. An orb that enters while all five are taken is
    /// not tracked and cannot be grabbed here.
    /// </summary>
    private Orb[] orbArray;
    public static bool orbGrabbedFromTrigger;
    public static float grabFromTriggerTimeStamp;   //timestamp of last grab
    private void Start()
    {
        orbArray = new Orb[5];
        trigger.OnTriggerEnterEvent += OnEnterTrigger;
        trigger.OnTriggerExitEvent += OnExitTrigger;
        
        if (pipeSystem == null)
        {
            // Falls back to a parent lookup. The field may still be null, so the grab checks it
            // before use.
            pipeSystem = GetComponentInParent<PipeSystem>();
        }
        
    }

    private void OnEnterTrigger(Collider coll)
    {
        Orb orb;
        orb = coll.GetComponent<Orb>();
        if (orb)
        {
            for (int i = 0; i < orbArray.Length; i++)
            {
                if (orbArray[i] == null)
                {
                    orbArray[i] = orb;
                    return;
                }
            }
        }
    }
    
    private void OnExitTrigger(Collider coll)
    {
        Orb orb;
        orb = coll.GetComponent<Orb>();
        if (orb)
        {
            for (int i = 0; i < orbArray.Length; i++)
            {
                if (orbArray[i] == orb)
                {
                    orbArray[i] = null;
                    return;
                }
            }
        }
    }
    private void Update()
    {
        if (PlayerInput.GetWarpButtonPressed())
        {
            Orb orb = null;
            // This is compared against squared distances, so orbs farther than about 31.6 units
            // (the square root of 1000) are never candidates.
            float minDistance = 1000;
            
            for (int i = 0; i < orbArray.Length; i++)
            {
                if (orbArray[i] != null && orbArray[i].GetIsRolling())
                {
                    float tempDistance = (Globals.player.transform.position - orbArray[i].transform.position).sqrMagnitude;
                    if (tempDistance < minDistance)
                    {
                        orb = orbArray[i];
                        minDistance = tempDistance;
                    }
                }
            }

            // 4.84 is 2.2 squared, so the chosen orb must be within 2.2 units of the player, and
            // the player must not already carry an orb.
            if (orb != null && minDistance < 4.84f && Globals.player.GetCarriedOrb() == null)
            {
                if (pipeSystem)
                {
                    pipeSystem.OrbGrabbedFromPipeSystem();
                }
                
                Vector3 oldPos = invisibleOrbContainer.orbAttachPos.position;
                oldPos = orb.transform.position;
                invisibleOrbContainer.orbAttachPos.position = oldPos;

                orb.SetCurrentPipeSystem(null);
                invisibleOrbContainer.AttachOrb(orb);
                
                // Only the horizontal distance, with y zeroed, is passed to the pick-up.
                Vector3 distanceToPlayer = invisibleOrbContainer.transform.position - Globals.player.transform.position;
                distanceToPlayer.y = 0;
                float distanceToPlayerMagnitude = distanceToPlayer.magnitude;
                invisibleOrbContainer.StartPickUpOrb(distanceToPlayerMagnitude);
                orbGrabbedFromTrigger = true;
                grabFromTriggerTimeStamp = Time.time;   //set timestamp for grab
            }
        }
        else
        {
            // The flag stays true until the first frame the warp button reads as not pressed.
            orbGrabbedFromTrigger = false;
        }
    }
}
