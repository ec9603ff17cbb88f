/*
 * Carries an orb grabbed by the linked OrbGrabber over to one of two containers, drops it there,
 * and flies back to where it started. Update advances a four-state machine whose timer is scaled
 * by cheatSpeedScale. A separate drop routine runs alongside whichever state is active until the
 * falling orb is taken or settles. The orb falls inside an invisible container that slides down to
 * the target, which is why the pickup and put-down flags on both containers are switched during
 * the drop.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class OrbGrabberDropAI : MonoBehaviour
{
    [FormerlySerializedAs("orbGrabber2")] public OrbGrabber orbGrabber;

    public OrbContainer orbContainerLeft;
    public OrbContainer orbContainerRight;

    public OrbContainer orbDropInvisibleContainer;
    public float speed = 5;
    public float minimumTravelTime = 2.0f;

    public float speedScaleInsideCheatTrigger = 1.1f;
    /// <summary>
    /// Multiplies the state timer's advance each frame; set to speedScaleInsideCheatTrigger when
    /// any collider enters the cheat trigger and back to 1 when any collider exits it.
    /// </summary>
    private float cheatSpeedScale = 1.0f;
    public float orbStolenConfusionTime = 1.0f;
    public AnimationCurve moveCurve;
    public AnimationCurve moveCurve_near;

    public CollisionEvents cheatSpeedTrigger;
    private Vector3 idleStartPos;

    private enum MyState
    {
        idle,
        moveToOrbContainer,
        moveBackToIdle,
        orbStolenConfusion
    }

    private MyState myState;
    private float stateTimer;
    private Vector3 moveStartPos;
    private float timeToTarget;
    private OrbContainer targetContainer;
    private bool orbDropped;
    private float orbDropTimer;
    /// <summary>
    /// Growth rate of the drop speed: orbDropTimer rises by 0.365 per second and the invisible
    /// container moves orbDropTimer * 55 units per second, so after one second of falling it moves
    /// about 20 units per second.
    /// </summary>
    private float dropGravityScale = 0.365f;
    /// <summary>
    /// Blend weight for the return path, from the near curve at 0 to the full move curve at 1; it
    /// is 1 after a finished drop and the reached fraction after the orb was taken mid-flight.
    /// </summary>
    private float fracWhenMoveBackSTarted;

    // Start is called before the first frame update
    void Start()
    {
        myState = MyState.idle;

        idleStartPos = transform.position;

        if (cheatSpeedTrigger)
        {
            cheatSpeedTrigger.OnTriggerEnterEvent += CheatSpeedTrigger_OnTriggerEnterEvent;
            cheatSpeedTrigger.OnTriggerExitEvent += CheatSpeedTrigger_OnTriggerExitEvent;
        }
    }

    private void CheatSpeedTrigger_OnTriggerEnterEvent(Collider coll)
    {
        cheatSpeedScale = speedScaleInsideCheatTrigger;
    }

    private void CheatSpeedTrigger_OnTriggerExitEvent(Collider coll)
    {
        cheatSpeedScale = 1;
    }

    private void SetMoveToContainerState()
    {
        // Starting at -1 keeps the clamped InverseLerp at 0 for the first second, so the mover
        // pauses before it leaves.
        stateTimer = -1;
        myState = MyState.moveToOrbContainer;
        moveStartPos = transform.position;

        if ( orbContainerLeft.GetOrb() == null)
        {
            targetContainer = orbContainerLeft;
        }
        else // right is null or the Grabber is trying to steal the left orb
        {
            targetContainer = orbContainerRight;
        }
        // use a point above the container to get closer to its attach pos (inside the hologram casing) and add time for slowdown easeIn
        float distance = (targetContainer.transform.position + Vector3.up * 6.0f - moveStartPos).magnitude;
        // Example: with speed 5 and the lifted point 30 units away, timeToTarget is 6 seconds of
        // stateTimer, after the one-second pause.
        timeToTarget = distance / speed;
    }

    private void UpdateIdle()
    {
        if (orbGrabber.IsOrbGrabbed())
        {
            SetMoveToContainerState();
        }
    }

    public void SetCheatSpeedScale(float s)
    {
        cheatSpeedScale = s;
    }

    private void UpdateMoveToContainer()
    {
        float frac = Mathf.InverseLerp(0, timeToTarget, stateTimer);
        frac = moveCurve.Evaluate(frac);

        //hack
        if (orbGrabber.orbContainer.GetOrb() == null)
        {
            // The grabber's container has lost its orb, so the delivery is abandoned; the fraction
            // reached so far is kept to shape the return.
            myState = MyState.orbStolenConfusion;
            stateTimer = 0;
            fracWhenMoveBackSTarted = frac;
            return;    
        }


        transform.position = Vector3.Lerp(moveStartPos, targetContainer.transform.position + Vector3.up * 6.75f, frac);

        if (frac >= 1.0f)
        {
            // A -0.5 start holds the mover in place for half a second while the drop begins.
            stateTimer = -0.5f;
            myState = MyState.moveBackToIdle;
            moveStartPos = transform.position;

            orbDropped = true;
            orbDropTimer = 0;
            fracWhenMoveBackSTarted = 1.0f;
            // Puts the grabber into its drop cooldown before the orb leaves the grabber's
            // container.
            orbGrabber.StartDrop(targetContainer);

            Orb orb = orbGrabber.GetOrb();

            // Offsets the invisible container so its attach point sits exactly on the orb's
            // current position, so attaching it does not make the orb jump.
            orbDropInvisibleContainer.transform.position = orb.transform.position -
                                                           (orbDropInvisibleContainer.orbAttachPos.position -
                                                            orbDropInvisibleContainer.transform.position);
            orbGrabber.orbContainer.ReleaseOrb();

            orbDropInvisibleContainer.AttachOrb(orb);
            orb.SetTransformToFollow(orbDropInvisibleContainer.orbAttachPos);
            // The falling orb can be picked up but nothing can be put into the invisible
            // container, and the target container refuses pickup until the drop ends.
            orbDropInvisibleContainer.disablePickUp = false;
            orbDropInvisibleContainer.disablePutDown = true;
            targetContainer.disablePickUp = true;


            // update the timeToTarget for the reverted move path
            float distance = (idleStartPos - transform.position).magnitude;
            timeToTarget = distance / speed;

        }
    }

    private void UpdateMoveBack()
    {
        float frac = Mathf.InverseLerp(0, timeToTarget, stateTimer);
        float moveFromTarget = moveCurve.Evaluate(frac);
        // lower the max height above the grabber, because the speed is slower down close and this makes
        // it get back to position faster
        frac = Mathf.Lerp(moveCurve_near.Evaluate(frac),moveFromTarget, fracWhenMoveBackSTarted);
        transform.position = Vector3.Lerp(moveStartPos, idleStartPos, frac);

        //High Chance the orb grabber could computed fraction to zero once passing finish up point in the curve
        if (frac < 0.75f && orbGrabber.IsOrbGrabbed())
        {
            // A new grab during the first three quarters of the return sends the mover straight
            // back toward a container.
            SetMoveToContainerState();
        }
        else if (frac >= 1.0)
        {
            stateTimer = 0;
            myState = MyState.idle;
        }
    }

    private void UpdateOrbStolenConfusion()
    {
        // After standing still for orbStolenConfusionTime, the return starts from the current
        // position and lasts at least minimumTravelTime even when the mover is already close.
        if (stateTimer >= orbStolenConfusionTime)
        {
            moveStartPos = transform.position;
            float distance = (idleStartPos - moveStartPos).magnitude;
            timeToTarget = distance / speed;
            if (timeToTarget < minimumTravelTime)
            {
                timeToTarget = minimumTravelTime;
            }

            stateTimer = 0;
            myState = MyState.moveBackToIdle;
        }
    }

    private void UpdateOrbDropped()
    {
        orbDropTimer += Time.deltaTime * dropGravityScale;
        orbDropInvisibleContainer.transform.position = Vector3.MoveTowards(orbDropInvisibleContainer.transform.position,
            targetContainer.transform.position, orbDropTimer * 55 * Time.deltaTime);

        // An empty invisible container means the orb was picked up mid-fall, so the drop ends and
        // both containers allow pickup again.
        if (orbDropInvisibleContainer.GetOrb() == null)
        {
            orbDropped = false;
            orbDropInvisibleContainer.disablePickUp = false;
            targetContainer.disablePickUp = false;
        }
        else
        {
            // in some cases, the distance of the drop is bigger than 0.1f, so we artificially compensate it.
            if ((targetContainer.transform.position - orbDropInvisibleContainer.transform.position).sqrMagnitude < 0.1f)
            {
                // Within about 0.32 units (squared distance under 0.1) the orb is handed to the
                // target container and follows its attach point.
                Orb orb = orbDropInvisibleContainer.GetOrb();

                orbDropInvisibleContainer.ReleaseOrb();
                targetContainer.AttachOrb(orb);
                orb.SetTransformToFollow(targetContainer.orbAttachPos);

                orbDropInvisibleContainer.disablePickUp = false;
                targetContainer.disablePickUp = false;

                orbDropped = false;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        stateTimer += Time.deltaTime * cheatSpeedScale;

        if (myState == MyState.moveBackToIdle)
        {
            // The return gains an extra 0.2 per second, so at a scale of 1 it runs 20% faster than
            // real time.
            stateTimer += Time.deltaTime * 0.2f;
        }

        switch (myState)
        {
            case MyState.idle:
                UpdateIdle();
                break;
            case MyState.moveToOrbContainer:
                UpdateMoveToContainer();
                break;
            case MyState.moveBackToIdle:
                UpdateMoveBack();
                break;
            case MyState.orbStolenConfusion:
                UpdateOrbStolenConfusion();
                break;
        }

        // The drop is updated apart from myState so the orb keeps falling while the mover flies
        // back.
        if (orbDropped)
        {
            UpdateOrbDropped();
        }
    }
}
