/*
 * When the linked jump pad enters Jump, takes the orb out of a container and flies it to a target
 * over airTime seconds. The path is a straight line lifted by heightCurve. On arrival the orb is
 * attached to the pipe entrance's container and/or a target container.
 */
using UnityEngine;

public class ControlledJumpPadOrbShoot : MonoBehaviour
{
    public ControlledJumpPad controlledJumpPad;
    public OrbContainer orbContainer;
    public Transform target;
    public float airTime = 2.0f;
    public PipeEntrance pipeEntrance;
    public OrbContainer targetNormalOrbContainer;
    public AnimationCurve heightCurve;

    bool orbShootActive = false;
    Orb orb = null;
    Vector3 startJumpPos;
    float jumpTimer = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // This starts whenever no flight is running and the pad is in Jump. If a flight ends while
        // the pad is still jumping, another pass starts with whatever the container holds then.
        if(orbShootActive == false && controlledJumpPad.GetState() == ControlledJumpPad.MyState.Jump)
        {
            orbShootActive = true;
            if (orbContainer.GetOrb())
            {
                orb = orbContainer.GetOrb();
                orbContainer.ReleaseOrb();
                // Clears the orb's follow target so the positions written below are not
                // overridden.
                orb.SetTransformToFollow(null);
                startJumpPos = orb.transform.position;
            }
            else
            {
                orb = null;
            }

            jumpTimer = 0.0f;
        }

        if (orbShootActive)
        {
            jumpTimer += Time.deltaTime;
            // With airTime 2, at 0.5 s the fraction is 0.25: the orb sits a quarter of the way
            // along the line, raised by heightCurve(0.25).
            float completeFraction = Mathf.InverseLerp(0.0f, airTime, jumpTimer);

            if (orb)
            {
                orb.transform.position = Vector3.Lerp(startJumpPos, target.position, completeFraction) + Vector3.up * heightCurve.Evaluate(completeFraction);
            }

            // Fly orb
            if (completeFraction >= 1.0f)
            {
                orbShootActive = false;

                if (orb)
                {
                    // If both destinations are assigned, both attach calls are made, in this
                    // order.
                    if (pipeEntrance)
                    {
                        pipeEntrance.orbContainer.AttachOrb(orb);
                    }

                    if (targetNormalOrbContainer)
                    {
                        targetNormalOrbContainer.AttachOrb(orb);
                    }
                }

                orb = null;
            }
        }
    }
}
