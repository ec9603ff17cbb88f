/*
 * Runs a crane that wakes when the player first enters one trigger. It follows the player after
 * they enter a second trigger carrying an orb, takes the orb once it crosses the crane's attach
 * point, and carries it into a pipe entrance. Update advances the current state, then stores the
 * carried orb's position, or the player's, in prevPlayerPos for the next frame's grab check. After
 * each drop the crane returns to ready; idle has no update step.
 */
using UnityEngine;

public class OrbCrane : MonoBehaviour
{
    public AnimationCurve wakeUpMoveCurve;
    public AnimationCurve grabOrbMoveCurve;
    public Transform wakeUpAndMoveToPos;
    public Transform Left;
    public Transform Right;
    public Transform dropOrbPos;
    public PipeEntrance pipeEntrance;
    public Transform clawRotationTransform;
    public Transform clawTranslationTransform;
    public Transform clawTranslationStartPivotTransform;
    public Transform orbAttachPos;
    public CollisionEvents wakeUpTrigger;
    public CollisionEvents makeReadyTrigger;
    public OrbContainer orbContainer;

    enum MyState
    {
        idle, wakingUp, ready, grabOrb, hasOrb, dropOrb
    }
    MyState myState;
    Vector3 startPos;
    Vector3 claw_startLocPos;
    float stateTimer;
    bool isAwoken;
    float readyStartAngle = 30f;
    float hasOrbTimeScale = 1f;
    float angleWhenGrabbed;
    Vector3 posWhenGrabbed;
    Vector3 clawTranslationPosWhenGrabbed;
    Orb orbGrabbed;
    Vector3 prevPlayerPos;

    // Start is called before the first frame update
    void Start()
    {
        wakeUpTrigger.OnTriggerEnterEvent += OnAwakeTriggerEnter;
        makeReadyTrigger.OnTriggerEnterEvent += OnMakeReadyTriggerEnter;
        startPos = transform.position;
        claw_startLocPos = Vector3.zero;
    }

    /// <summary>
    /// isAwoken is never cleared in this class, so the crane wakes only once.
    /// </summary>
    void OnAwakeTriggerEnter(Collider coll)
    {
        if (isAwoken) return;
        if (coll == Globals.player.collider)
        {
            myState = MyState.wakingUp;
            stateTimer = 0f;
            isAwoken = true;
        }
    }

    /// <summary>
    /// Accepted only while waking up and only when the player carries an orb.
    /// </summary>
    void OnMakeReadyTriggerEnter(Collider coll)
    {
        if (myState != MyState.wakingUp) return;
        if (coll == Globals.player.collider && Globals.player.GetCarriedOrb() != null)
        {
            myState = MyState.ready;
            stateTimer = 0f;
            readyStartAngle = 30f;
        }
    }

    /// <summary>
    /// The timer runs at 1.25x, so the curve-eased move to wakeUpAndMoveToPos takes 2 seconds.
    /// </summary>
    void UpdateWakingUp()
    {
        stateTimer += Time.deltaTime*1.25f;

        float posTime = Mathf.InverseLerp(0f, 2.5f, stateTimer);

        Vector3 pos = Vector3.Lerp(startPos, wakeUpAndMoveToPos.position, wakeUpMoveCurve.Evaluate(posTime));
        transform.position = pos;

        float tClawTime = Mathf.InverseLerp(0.2f, 1.85f, stateTimer);

        Vector3 playerPos = Globals.player.transform.position + Vector3.up * 1f;
        float tClawYaw = Mathf.InverseLerp(8, 1, Mathf.Abs(transform.position.z - Globals.player.transform.position.z));
        Vector3 clawToPlayerPos = playerPos - clawRotationTransform.position;
        clawToPlayerPos.z = 0f;
        clawToPlayerPos.Normalize();
        float angle = Mathf.Atan2(clawToPlayerPos.y, clawToPlayerPos.x);
        // The result is 90 plus the direction's angle in degrees: a player straight below gives 0,
        // and one straight toward +x gives 90.
        angle = 90f - -angle * Mathf.Rad2Deg;
        // As the z distance shrinks from 8 to 1, the angle blends from a sweep toward 30 into the
        // aim angle; at a distance of 4.5 the two are mixed evenly.
        angle = Mathf.Lerp(30f * tClawTime, angle, tClawYaw);
        Vector3 clawRot = new Vector3(0f, 0f, angle);
        clawRotationTransform.localRotation = Quaternion.Euler(clawRot);
    }

    /// <summary>
    /// Eases toward 1.5 units left of the player, clamped between Left and Right, or toward Left
    /// when the player has no orb or is left of Left. The rate rises from 0.5 to 3 as the z
    /// distance shrinks from 16 to 1, and it fades in over the first 0.75 s.
    /// </summary>
    void UpdateReady()
    {
        stateTimer += Time.deltaTime;

        float readyYPosTime = Mathf.InverseLerp(0f, 0.75f, stateTimer);
        Vector3 desPos = startPos;
        float pPosXMinusSome = Globals.player.transform.position.x - 1.5f;
        if (Globals.player.GetCarriedOrb() == null || Globals.player.transform.position.x < Left.transform.position.x)
        {
            pPosXMinusSome = Left.position.x;
        }
        desPos.x = Mathf.Clamp(pPosXMinusSome, Left.position.x, Right.position.x);
        float posTPlayerZ = Mathf.InverseLerp(16, 1, Mathf.Abs(transform.position.z - Globals.player.transform.position.z));
        if (Globals.player.GetCarriedOrb() == null)
        {
            posTPlayerZ = 0f;
        }
        float cranePosLerpTime = Mathf.Lerp(0.5f, 3f, posTPlayerZ);
        transform.position = Vector3.Lerp(transform.position, desPos, Time.deltaTime * cranePosLerpTime * readyYPosTime);

        Vector3 playerPos = Globals.player.transform.position + Vector3.up * 1.694415f + Vector3.forward * 0.2899f;
        Vector3 clawToPlayerPos = playerPos - clawTranslationStartPivotTransform.position;
        clawToPlayerPos.z = 0f;
        clawToPlayerPos.Normalize();
        float angle = Mathf.Atan2(clawToPlayerPos.y, clawToPlayerPos.x);
        angle = 90f - -angle * Mathf.Rad2Deg;
        // The fallback angle eases from readyStartAngle to 30 over 2 s. After a drop,
        // readyStartAngle is 0 and the timer starts at -1, so both clamped ramps stay at 0 for a
        // second: the crane holds its position and the fallback angle stays 0.
        angle = Mathf.Lerp(Mathf.Lerp(readyStartAngle, 30f, stateTimer * 0.5f), angle, posTPlayerZ);
        Vector3 clawRot = new Vector3(0f, 0f, angle);
        clawRotationTransform.localRotation = Quaternion.Euler(clawRot);

        Vector3 diffVec = clawTranslationStartPivotTransform.position - playerPos;
        diffVec.z = 0f;


        // The claw extends toward the aim point but stops 2.166171 units short of it, and it
        // extends further as the z distance shrinks from 11 to 1.
        float maxPullBack = diffVec.magnitude - 2.166171f;
        float tPullBackDoorClose = Mathf.InverseLerp(11, 1, Mathf.Abs(transform.position.z - Globals.player.transform.position.z));
        if (Globals.player.GetCarriedOrb() != null && Globals.player.transform.position.x >= Left.transform.position.x)
        {
            clawTranslationTransform.localPosition = claw_startLocPos + (Vector3.down * maxPullBack * tPullBackDoorClose);

            float signOrb = Mathf.Sign(orbContainer.orbAttachPos.position.z - Globals.player.GetCarriedOrb().transform.position.z);
            // A grab fires when the orb is on a different z side of the attach point than last
            // frame's stored position, meaning it has just crossed that point.
            float signPlayer = Mathf.Sign(orbContainer.orbAttachPos.position.z - prevPlayerPos.z);
            if(signOrb != signPlayer && Globals.player.GetCarriedOrb() != null)
            {
                myState = MyState.hasOrb;
                stateTimer = 0f;
                orbGrabbed = Globals.player.GetCarriedOrb();
                orbContainer.AttachOrb(orbGrabbed);
                orbGrabbed.SetTransformToFollow(orbContainer.orbAttachPos);
                angleWhenGrabbed = angle;
                posWhenGrabbed = transform.position;
                Globals.player.RemoveOrb();
                myState = MyState.hasOrb;
                stateTimer = 0f;
                clawTranslationPosWhenGrabbed = clawTranslationTransform.localPosition;
                // Far drops run slower: an x gap of 6 or less keeps the scale at 1, 11 or more
                // gives 0.8, and 8.5 gives 0.9.
                hasOrbTimeScale = 1f - 0.2f * Mathf.InverseLerp(6, 11, Mathf.Abs(orbGrabbed.transform.position.x - dropOrbPos.position.x));
            }
        }
    }

    void UpdateGrabOrb()
    {

    }

    /// <summary>
    /// Retracts the claw over 1.25 scaled seconds, levels it over 0.9, and travels to dropOrbPos
    /// over 2. The travel's start point keeps drifting toward the follow point beside the player,
    /// so the path bends with the player while the curve is still near its start.
    /// </summary>
    void UpdateHasOrb()
    {
        stateTimer += Time.deltaTime * hasOrbTimeScale;
        float tOrbAttachedToLocPos = Mathf.InverseLerp(0f, 1.25f, stateTimer);
        clawTranslationTransform.localPosition = Vector3.Lerp
            (clawTranslationPosWhenGrabbed, Vector3.zero, tOrbAttachedToLocPos);
        float tTotalEval = Mathf.InverseLerp(0.0f, 0.9f, stateTimer);
        tTotalEval = grabOrbMoveCurve.Evaluate(tTotalEval);
        
        float tPitch = Mathf.Lerp(angleWhenGrabbed, 0f, tTotalEval);
        Vector3 clawRot = new Vector3(0f, 0f, tPitch);
        clawRotationTransform.localRotation = Quaternion.Euler(clawRot);

        float posTime = Mathf.InverseLerp(0f, 2f, stateTimer);

        var desPos = startPos;
        float pPosXMinusSome = Globals.player.transform.position.x - 1.5f;
        desPos.x = Mathf.Clamp(pPosXMinusSome, Left.position.x, Right.position.x);

        posWhenGrabbed = Vector3.Lerp(posWhenGrabbed, desPos, Time.deltaTime*3f);

        Vector3 pos = Vector3.Lerp(posWhenGrabbed, dropOrbPos.position, grabOrbMoveCurve.Evaluate(posTime));
        transform.position = pos;

        // The container releases the orb and the orb stops following it, so UpdateDropOrb can
        // place it directly.
        if (posTime >= 1f)
        {
            myState = MyState.dropOrb;
            stateTimer = 0f;
            orbContainer.SetOrbToNull();
            orbGrabbed.SetTransformToFollow(null);
        }
    }

    /// <summary>
    /// Slides the orb into the pipe entrance over 0.2 s, then hands it to the pipe's container with
    /// its collider turned back on.
    /// </summary>
    void UpdateDropOrb()
    {
        stateTimer += Time.deltaTime;

        float movetoE = Mathf.InverseLerp(0f, 0.2f, stateTimer);

        orbGrabbed.transform.position = Vector3.Lerp(orbContainer.orbAttachPos.position, pipeEntrance.attachPoint1.position, movetoE);

        if (movetoE >= 1f)
        {
            pipeEntrance.orbContainer.AttachOrb(orbGrabbed);
            orbGrabbed.TurnOnCollider();
            
            myState = MyState.ready;
            readyStartAngle = 0f;
            stateTimer = -1f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        switch(myState)
        {
            case MyState.wakingUp:
                UpdateWakingUp();
                break;
            case MyState.ready:
                UpdateReady();
                break;
            case MyState.grabOrb:
                UpdateGrabOrb();
                break;
            case MyState.hasOrb:
                UpdateHasOrb();
                break;
            case MyState.dropOrb:
                UpdateDropOrb();
                break;
        }
        // This runs after the state step, so the next frame's grab check compares against this
        // frame's position.
        if (Globals.player.GetCarriedOrb())
        {
            prevPlayerPos = Globals.player.GetCarriedOrb().transform.position;
        }
        else
        {
            prevPlayerPos = Globals.player.transform.position;
        }
    }
}
