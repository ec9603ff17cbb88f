/*
 * Sends one lift segment from its parent into a socket, driven from LateUpdate by writing the
 * transform directly. A pressure-plate press while idle, or a call to StartFly, detaches the
 * segment and flies it along a path while it spins. It then hovers until the player enters a
 * trigger and goToSocketDelay has passed. Finally it rises 0.3 units, moves into the socket, plays
 * the aperture and opens the orb container's cover.
 */
using UnityEngine;

public class Tel_SplittingLift_segment : MonoBehaviour
{
    private enum MyState
    {
        idle,
        flyToTarget,
        hoverOverTarget,
        slotIntoTarget,
        finished
    }

    /// <summary>
    /// Added to a full turn, so the default -30 gives 330 degrees of yaw during flight.
    /// </summary>
    public float rotOffset = -30;

    public OrbSwitchForLiftAnimation orbContainerWithCover;
    public Transform socketTarget;

    public AnimationCurve goToSocketCurve;
    public float goToSocketTime;
    public float goToSocketDelay;
    /// <summary>
    /// Set only by the trigger during hover and never cleared.
    /// </summary>
    bool goToSocket;

    public PressurePlateInteractive pressurePlateInteractive;

    public SmoothPath flyPath;
    public AnimationCurve flyCurve;
    public float flyTime;

    public CollisionEvents goToSocketTrigger;

    public Collider groundHoleCollider;

    public Animator apertureAnimator;

    [Header("Audio")]
    public AudioSourceController audFlyEvent;
    public AudioSourceController audSlotEvent;

    Vector3 startRot;

    MyState myState;
    float stateTimer;

    bool apertureAnimationPlayed;
    private void Start()
    {
        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;

        goToSocketTrigger.OnTriggerEnterEvent += GoToSocketTrigger_OnTriggerEnterEvent;

        apertureAnimator.keepAnimatorStateOnDisable = true;
    }

    /// <summary>
    /// Reparents to the grandparent as StartFly does, then sets the local yaw to an absolute 90 and
    /// shows the aperture at its last frame.
    /// </summary>
    public void LoadFinished()
    {
        transform.parent = transform.parent.parent;

        transform.position = socketTarget.position;

        Vector3 tR = transform.localRotation.eulerAngles;

        tR.y = 90;

        transform.localRotation = Quaternion.Euler(tR);

        groundHoleCollider.enabled = false;

        apertureAnimator.Play("orBSwitchLiftAperture_anim", 0, 1);

        myState = MyState.finished;
    }

    private void GoToSocketTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Only the player counts, and only while hovering. stateTimer is reset so goToSocketDelay
        // is measured from this entry.
        if (coll == Globals.player.collider && myState == MyState.hoverOverTarget)
        {
            goToSocket = true;
            stateTimer = 0;
        }
    }

    private void PressurePlateInteractive_plateDown()
    {
        if (myState != MyState.idle)
            return;

        StartFly();
    }

    /// <summary>
    /// Has no state check of its own; only the plate handler limits it to idle.
    /// </summary>
    public void StartFly()
    {
        stateTimer = 0;
        myState = MyState.flyToTarget;
        transform.parent = transform.parent.parent;

        // Read after reparenting, because the local rotation is now relative to the new parent.
        startRot = transform.localRotation.eulerAngles;

        Audio.Play(audFlyEvent, this);
    }

    private void LateUpdate()
    {
        stateTimer += Time.deltaTime;

        switch (myState)
        {
            case MyState.flyToTarget:
                float animFrac = Mathf.InverseLerp(0, flyTime, stateTimer);
                animFrac = flyCurve.Evaluate(animFrac);

                transform.position = flyPath.GetPosition(animFrac);

                // The turn starts one second in: with flyTime 4 the spin runs from 1 s to 4 s.
                float turnFrac = Mathf.InverseLerp(1, flyTime, stateTimer);
                turnFrac = Mathf.SmoothStep(0, 1, turnFrac);
                Vector3 rot = startRot;

                rot.y += (360 + rotOffset) * turnFrac;

                transform.localRotation = Quaternion.Euler(rot);

                if (animFrac >= 1)
                {
                    myState = MyState.hoverOverTarget;
                    stateTimer = 0;
                }

                break;
            case MyState.hoverOverTarget:

                if(goToSocket && stateTimer > goToSocketDelay)
                {
                    myState = MyState.slotIntoTarget;
                    stateTimer = 0;
                }

                break;
            case MyState.slotIntoTarget:

                // The segment rises over 0.5 s, holds until 0.6 s, then moves toward the socket
                // over goToSocketTime.
                float moveFracFlyUp = Mathf.InverseLerp(0, 0.5f, stateTimer);
                moveFracFlyUp = Mathf.SmoothStep(0, 1, moveFracFlyUp);



                float moveFrac = Mathf.InverseLerp(0, goToSocketTime, stateTimer - 0.6f);
                moveFrac = goToSocketCurve.Evaluate(moveFrac);

                if (moveFracFlyUp < 1)
                {
                    transform.position = Vector3.Lerp(flyPath.GetPosition(1), flyPath.GetPosition(1) + Vector3.up * 0.3f, moveFracFlyUp);
                }
                else
                {
                    transform.position = Vector3.Lerp(flyPath.GetPosition(1) + Vector3.up * 0.3f, socketTarget.position, moveFrac);
                }


                // The aperture and slot sound fire once, at the halfway point of the approach
                // curve.
                if (!apertureAnimationPlayed && moveFrac > 0.5f)
                {
                    apertureAnimator.Play("orBSwitchLiftAperture_anim");
                    apertureAnimationPlayed = true;
                    Audio.Play(audSlotEvent, this);
                }

                // At the socket the segment opens the orb cover and disables the ground hole
                // collider.
                if(moveFrac >= 1)
                {
                    orbContainerWithCover.Open();

                    myState = MyState.finished;
                    stateTimer = 0;

                    groundHoleCollider.enabled = false;
                }

                break;
        }


    }

}
