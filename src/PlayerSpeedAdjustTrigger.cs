/*
 * Scales player move speed while the player is inside this object's trigger or a separate extra
 * box. It blends between the speed captured at Start and targetSpeed. The extra box takes priority
 * and blends along the local X axis of a reference transform; otherwise speed depends on distance
 * from this object's centre. Leaving the last of the two volumes restores the captured speed.
 */
using UnityEngine;

public class PlayerSpeedAdjustTrigger : MonoBehaviour
{
    public float targetSpeed = 9.0f;
    public float innerRadius = 20.0f;

    public CollisionEvents extraInsideThisBoxBeFast;
    public Transform extraBoxBlendTransform_localX;
    public float extrablendBoxBlendDist = 20.0f;

    /// <summary>
    /// Player speed read once at Start, so values written later by other scripts are not tracked
    /// here.
    /// </summary>
    float normalPlayerSpeed;

    bool playerIsInsideExtraBox = false;
    bool playerInside = false;

    void Start()
    {
        normalPlayerSpeed = Globals.player.moveSpeed;
        extraInsideThisBoxBeFast.OnTriggerEnterEvent += ExtraInsideThisBoxBeFast_OnTriggerEnterEvent;
        extraInsideThisBoxBeFast.OnTriggerExitEvent += ExtraInsideThisBoxBeFast_OnTriggerExitEvent;
    }

    void ExtraInsideThisBoxBeFast_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerIsInsideExtraBox = true;
        }
    }

    void ExtraInsideThisBoxBeFast_OnTriggerExitEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerIsInsideExtraBox = false;

            if (!playerInside)
            {
                Globals.player.moveSpeed = normalPlayerSpeed;
            }
        }
    }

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
            if (!playerIsInsideExtraBox)
            {
                Globals.player.moveSpeed = normalPlayerSpeed;
            }
        }
    }

    void Update()
    {
        if (playerIsInsideExtraBox)
        {
            float playerXToBox = extraBoxBlendTransform_localX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
            // Example: with a blend distance of 20, a local X of 20 or more gives 0, 10 gives 0.5,
            // and 0 or less gives 1.
            float frac = Mathf.InverseLerp(extrablendBoxBlendDist, 0.0f, playerXToBox);
            
            Globals.player.moveSpeed = Mathf.Lerp(normalPlayerSpeed, targetSpeed, frac);
        }
        else if(playerInside)
        {
            float dist = (base.transform.position - Globals.player.transform.position).magnitude;
            
            // The outer edge is half the X scale. With a scale of 60 and innerRadius 20, a
            // distance of 25 yields 0.5, and full targetSpeed is reached at a distance of 20 or
            // less.
            float frac = Mathf.InverseLerp(base.transform.localScale.x * 0.5f, innerRadius, dist);
            Globals.player.moveSpeed = Mathf.Lerp(normalPlayerSpeed, targetSpeed, frac);
        }
    }
}
