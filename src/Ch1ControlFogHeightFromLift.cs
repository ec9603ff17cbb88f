/*
 * While the lift's container holds an orb, lowers the fog in proportion to how far the lift has
 * descended, scaled by followLiftScale. Without an orb, the fog stays where it was last set.
 */
using UnityEngine;

public class Ch1ControlFogHeightFromLift : MonoBehaviour
{
    public float followLiftScale = 0.5f;
    public OrbContainer orbContainerOnLift;
    public Transform fogTransform;
    public Transform lift;
    public Transform liftUp;
    public Transform liftDown;

    Vector3 fogStartpos;
    float dist;
    void Start()
    {
        fogStartpos = fogTransform.position;
        dist = liftUp.position.y - liftDown.position.y;
    }

    void Update()
    {
        if (orbContainerOnLift.GetOrb() == null)
            return;


        // The fraction is 0 at liftUp and 1 at liftDown. For example, a dist of 20 with a scale of
        // 0.5 and the lift halfway down puts the fog 5 units below its start.
        float frac = Mathf.InverseLerp(liftUp.position.y, liftDown.position.y, lift.position.y);

        fogTransform.position = fogStartpos + Vector3.down * dist * followLiftScale * frac;

    }
}
