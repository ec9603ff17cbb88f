/*
 * Widens this trigger on x and z from its start scale based on player motion, growing while the
 * player stomps if enabled, and otherwise only while the player is within 20 units and moving
 * faster than 5 units per second toward it.
 */
using UnityEngine;

public class StompTriggerScaler : MonoBehaviour
{
    const float extraScale = 2.5f;
    Vector3 startScale;

    Transform myTransform;
    public float towardObjectDotThreshold = 0.2f;
    public bool scaleUpIfStomping;

    void Start()
    {
        startScale = transform.localScale;
        myTransform = transform;
    }

    void Update()
    {
        Vector3 relativeVector;

        if (Globals.player.IsStomping())
        {
            if (scaleUpIfStomping)
            {
                // Dividing by the parent's x scale keeps the growth in world units; a parent scale
                // of 2 adds 0.75 + 0.5 = 1.25.
                Vector3 newScale = startScale + new Vector3(1f, 0, 1f) / transform.parent.lossyScale.x * 1.5f + new Vector3(0.5f, 0, 0.5f);
                myTransform.localScale = newScale;
            }
            // Returning here keeps the last scale while stomping.
            return;
        }

        relativeVector = myTransform.position - Globals.player.transform.position;
        relativeVector.y = 0;

        if (Mathf.Abs(relativeVector.x) < 20 &&
            Mathf.Abs(relativeVector.z) < 20)
        {
            Vector3 playerVelocity = Globals.player.GetVelocity();

            float multiplier = 1f;
            float dot = Vector3.Dot(playerVelocity.Flattened().normalized, relativeVector.normalized);
            if(playerVelocity.sqrMagnitude > 25f && dot > towardObjectDotThreshold)
            {
                multiplier = extraScale;
            }

            // A multiplier of 1 restores the start scale; 2.5 adds 1.5 divided by the parent's
            // scale.
            Vector3 newScale = startScale + new Vector3(1f, 0, 1f) / transform.parent.lossyScale.x * (multiplier - 1f);
            myTransform.localScale = newScale;
        }
    }

}
