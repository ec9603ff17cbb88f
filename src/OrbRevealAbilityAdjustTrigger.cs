/*
 * A trigger volume that blends the reveal ability's radius and orbit speed as the player crosses
 * it along local X from -0.5 to 0.5. Each blend runs from the previous trigger's targets, or from
 * the values first seen on the ability, to this trigger's targets. On exit, values close to either
 * end snap to it.
 */
using UnityEngine;

public class OrbRevealAbilityAdjustTrigger : MonoBehaviour
{
    public float targetRadius = 7;
    public float targetSpeed = 2;
    public OrbRevealAbilityAdjustTrigger previousTrigger;

    private float revealSphereStartRadius; 
    private float revealSphereStartSpeed; 

    private bool playerInside;

    private float frac;

    private bool startPropertiesAssigned;

    private Orbit orbit;

    /// <summary>
    /// Applies this trigger's full targets, first capturing the start values if they are not yet
    /// known.
    /// </summary>
    public void LoadActive()
    {
        if (!startPropertiesAssigned && Globals.orbRevealAbility != null)
        {
            orbit = Globals.orbRevealAbility.vfx.GetComponent<Orbit>();
            revealSphereStartRadius = Globals.orbRevealAbility.radius;
            revealSphereStartSpeed = orbit.speed;
            startPropertiesAssigned = true;
        }

        frac = 1;
        SetValues();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        { playerInside = true; }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        { 
            playerInside = false;

            // Fractions of 0.9 or more snap to 1, and fractions under 0.1 snap to 0. Anything in
            // between is kept as it is.
            if (frac >= 0.9f)
            {
                frac = 1;
            }

            else if (frac < 0.1f) {
                frac = 0;
            }

            SetValues();
        }
    }

    private void Update()
    {
        // Start values are captured once, in the first frame in which the reveal ability exists.
        if (!startPropertiesAssigned && Globals.orbRevealAbility != null)
        {
            orbit = Globals.orbRevealAbility.vfx.GetComponent<Orbit>();
            revealSphereStartRadius = Globals.orbRevealAbility.radius;
            revealSphereStartSpeed = orbit.speed;

            startPropertiesAssigned = true;
        }

        if (playerInside)
        {
           Vector3 posInLocalSpace = transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
           // Clamped to 0..1. For example, local x = 0.25 gives 0.75.
           frac = Mathf.InverseLerp(-0.5f, 0.5f, posInLocalSpace.x);

           SetValues();
        }
    }

    /// <summary>
    /// Needs orbit to be set, which happens only once the start values have been captured.
    /// </summary>
    void SetValues()
    {
        if (previousTrigger)
        {
            // With a previous target of 7, this target at 12 and frac 0.5, the radius becomes 9.5.
            Globals.orbRevealAbility.radius = Mathf.Lerp(previousTrigger.targetRadius, targetRadius, frac);
            orbit.speed = Mathf.Lerp(previousTrigger.targetSpeed, targetSpeed, frac);
        }
        else
        {
            Globals.orbRevealAbility.radius = Mathf.Lerp(revealSphereStartRadius, targetRadius, frac);
            orbit.speed = Mathf.Lerp(revealSphereStartSpeed, targetSpeed, frac);
        }
    }
}
