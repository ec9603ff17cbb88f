/*
 * Once the orb container is filled, moves this object from its start position to target, between 4
 * and 7 seconds later. It stops for good, clearing the custom key target, once a warp is active
 * while a key follows the player.
 */
using UnityEngine;

public class Ch1CustomKeyTargetFirstPortal : MonoBehaviour
{
    public Transform target;
    public SetKeyTargetTrigger keyTargetTrigger;
    public OrbContainer orbContainer;

    Vector3 startPOs;
    void Start()
    {
        startPOs = transform.position;
    }

    bool translateToPortal;
    float moveToPortalTimer;
    bool terminated;

    void Update()
    {
        if (terminated) return;
        if (translateToPortal == false)
        {
            // This latches, so removing the orb afterwards doesn't stop the move.
            if(orbContainer.OrbFullyInPlace())
                translateToPortal = true;
        }

        if (translateToPortal)
        {
            moveToPortalTimer += Time.deltaTime;
            // Before 4 s the object stays at its start and after 7 s it sits on target; for
            // example, a timer of 5.5 gives 0.5, halfway.
            float frac = Mathf.InverseLerp(4, 7, moveToPortalTimer);
            transform.position = Vector3.Lerp(startPOs, target.position, frac);
            if(Globals.warpManager.IsWarpActive() && Globals.player.GetKeyFollowingPlayer() != null )
            {
                Globals.keyTargetManager.ClearCustomTarget();
                terminated = true;
            }
        }
    }
}
