/*
 * Moves a rigidbody robot by a small state machine that MyUpdate runs from FixedUpdate: idle,
 * beingPulled, waitAndLegsAppear, crawlBack and stuckInPlace. While the player carries pullOrb's
 * orb, the robot is pushed against the orb's ground velocity. Once the orb is dropped, it pauses,
 * then crawls back to gotoTarget, sometimes by way of routeWaypoint first. The interactive
 * pressure plate puts it in stuckInPlace, which no case leaves. stateTimer is shared by all states
 * and reset on each change, so every time-based ramp counts from the latest transition.
 */
using DG.Tweening;
using UnityEngine;

public class OrbPullBot : MonoBehaviour
{
    /// <summary>
    /// Animator parameter hashes are computed once so SetFloat and SetTrigger avoid string lookups
    /// each step.
    /// </summary>
    private int _forward = Animator.StringToHash("_Forward");
    private int _right = Animator.StringToHash("_Right");
    private int _speed = Animator.StringToHash("_Speed");
    private int _shutDown = Animator.StringToHash("_ShutDown");

    public PullPhysicsOrb pullOrb;
    public OrbContainer orbContainer;
    public Transform invisibleStaticCollider;
    public float pullForce = 10f;
    [Space]
    public float crawlBackForce=20;
    public Vector3 idleLookDir = Vector3.back;

    public LookAt lookAt;
    public Transform lookAtRequirePlayerUnderY;

    public PressurePlateInteractive pressurePlateInteractive;
    public PressurePlate mypressurePlate;
    public PressurePlate otherpressurePlate;

    public Transform gotoTarget;
    public Renderer[] lightRings;
    public Color lightRingONColor;

    public Transform top;
    public Transform topTarget;


    public Transform bodyPartToRotate;
    public AnimationCurve topAnimCurve;
    public Animator animator;
    public Rigidbody staticSpringBodyTarget;
    public Transform topPartToRotateFromSpring;
    public HingeJoint targetSpringBody;

    public Transform transformToClearRotationOn;

    public UniverseEvent evtBeingPulled;
    public UniverseEvent evtReleased;
    public UniverseEvent evtShutdown;

    public Transform routeWaypoint;
    public Transform routeWaypoint_pivot;

    [Header("Audio")]
    public AudioSourceController audPlateDown;
    public AudioSourceController audPlateUp;
    public AudioSourceController audTalk;
    public AudioSourceController audShutdown;
    public AudioSourceController audWalking;
    public AudioSourceController audPipeHit;

    public BoxCollider pipeHitCollider;

    AudioParameter audMoveSpeedParam;
    bool audMovingBool;

    [Space]
    public RumbleSettings rumbleDrag;
    public RumbleSettings rumblePipeHit;
    bool isRumbling;

    Rigidbody myRigidBody;
    Rigidbody targetSpringBody_Rigidbody;

    /// <summary>
    /// Starts far above 1 so that, before any waypoint is reached, UpdateCrawlBack heads straight
    /// for gotoTarget.
    /// </summary>
    float timeCrawlToWayPointHasBeenOff = 1000;

    /// <summary>
    /// Both timers start large and are only read as elapsed time; the second is zeroed each step
    /// while being pulled.
    /// </summary>
    float timeNotBeingPulled = 10000f;
    float timeNotBeingPulledAndCloseToTarget = 10000f;


    MyState myState;
    enum MyState
    {
        idle,
        beingPulled,

        waitAndLegsAppear,
        crawlBack,

        stuckInPlace,
    }

    Material lightRinghMatInstance;
    Color lightRingOffColor;

    Vector3 topStartPos;

    void Start()
    {
        // Start re-parents two helpers to the robot's own parent, which keeps them from following
        // the robot's movement. The light rings are given one shared material copy, so a single
        // SetColor updates every ring; lightRings needs at least one entry.
        animator.keepAnimatorStateOnDisable = true;

        myRigidBody = GetComponent<Rigidbody>();
        targetSpringBody_Rigidbody = targetSpringBody.GetComponent<Rigidbody>();

        invisibleStaticCollider.parent = this.transform.parent;

        orbContainer.orbPickUpEvent += OnOrbPickUp;

        pressurePlateInteractive.plateDown += PressurePlateActivated;

        if (mypressurePlate)
        {
            mypressurePlate.plateDown += OnMyPlateDown;
            mypressurePlate.plateUp += OnMyPlateUp;
        }

        if (otherpressurePlate)
        {
            otherpressurePlate.plateDown += OnOtherPlateDown;
            otherpressurePlate.plateUp += OnOtherPlateUp;
        }

        lightRinghMatInstance = new Material(lightRings[0].sharedMaterial);
        for (int i = 0; i < lightRings.Length; ++i)
        {
            lightRings[i].sharedMaterial = lightRinghMatInstance;
        }
        lightRingOffColor = lightRinghMatInstance.GetColor("_EmissionColor");

        topStartPos = top.localPosition;

        myState = MyState.idle;

        staticSpringBodyTarget.transform.parent = this.transform.parent;
        // Places the spring target at the robot's sibling index, which moves the robot one slot
        // later among its siblings.
        staticSpringBodyTarget.transform.SetSiblingIndex(this.transform.GetSiblingIndex());

        audMoveSpeedParam = new AudioParameter(audWalking, "speed", this);
    }


    bool legsOut = false;
    bool crawlToWayPoint = false;


    /// <summary>
    /// Permanent shutdown: kinematic mode stops forces from moving the body, orb pickup is disabled
    /// and stateTimer restarts the top animation in UpdateStuckInPlace.
    /// </summary>
    void PressurePlateActivated()
    {
        lookAt.DeactivateLookAt();
        this.myState = MyState.stuckInPlace;
        myRigidBody.isKinematic = true;
        this.stateTimer = 0f;
        animator.SetTrigger(_shutDown);

        pullOrb.DisablePickUp();

        UniverseEvent.Trigger(evtShutdown, this, "evtShutdown");
        Audio.Play(audShutdown, this);
    }

    /// <summary>
    /// plateCounter counts pressed plates across both plates; a value of 2 means both are down,
    /// which sets softStunned and cuts crawl force by 20%.
    /// </summary>
    int plateCounter = 0;
    bool softStunned = false;
    bool thisIsOnPlate = false;
    void OnMyPlateDown()
    {
        thisIsOnPlate = true;

        plateCounter++;
        if (plateCounter == 2)
            softStunned = true;

        // The plate sounds only play within 2.5 units on press and 2 units on release of this
        // robot's own plate.
        if (Vector3.Distance(transform.position, mypressurePlate.transform.position) < 2.5f)
            Audio.Play(audPlateDown, this);
    }
    void OnMyPlateUp()
    {
        thisIsOnPlate = false;

        plateCounter--;
        softStunned = false;
        if (Vector3.Distance(transform.position, mypressurePlate.transform.position) < 2f)
            Audio.Play(audPlateUp, this);
    }



    void OnOtherPlateDown()
    {
        plateCounter++;
        if (plateCounter == 2)
            softStunned = true;
    }
    void OnOtherPlateUp()
    {
        thisIsOnPlate = false;

        plateCounter--;
        softStunned = false;
    }

    void OnOrbPickUp()
    {
    }

    void OnOrbPutDownEvent()
    {
    }


    /// <summary>
    /// Before entering beingPulled, the smoothed player position is seeded with the current one, so
    /// the body turn does not start from an old position.
    /// </summary>
    void UpdateIdle()
    {
        if (Globals.player.GetCarriedOrb() == pullOrb.pullOrb)
        {
            myState = MyState.beingPulled;
            playerPosLerpedForRotattionBody = Globals.player.transform.position;
            stateTimer = 0f;
            UniverseEvent.Trigger(evtBeingPulled, this, "evtBeingPulled");
        }
    }

    void UpdateBeingPulled()
    {
        // Force goes opposite the orb's ground velocity and only when its speed is over 1.
        // Example: at speed 1.5, speedFrac is 0.333 and addedForceFrac is 0.15 + 0.85 × 0.333 ≈
        // 0.43. Drag drops to 2.5 above speed 2 so fast pulls carry the robot further.
        Vector3 dir = -pullOrb.GetGroundVelocity();

        if (Globals.player.GetCarriedOrb() == pullOrb.pullOrb)
        {
            if(dir.sqrMagnitude>1f)
            {
                float speedFrac = Mathf.InverseLerp(1.25f, 2f, dir.magnitude);
                float addedForceFrac = 0.15f + 0.85f * speedFrac;
                myRigidBody.AddForce(dir * pullForce * Time.deltaTime * addedForceFrac);
            }

            if (dir.sqrMagnitude > 2f*2f)
            {
                myRigidBody.drag = 2.5f;
            }
            else
            {
                myRigidBody.drag = 5f;
            }
        }


        if (Globals.player.GetCarriedOrb() != pullOrb.pullOrb)
        {
            myState = MyState.waitAndLegsAppear;
            stateTimer = 0f;
            myRigidBody.drag = 5f;
        }
    }

    /// <summary>
    /// Grabbing the orb again returns to beingPulled. Otherwise, after 0.33 s it switches to
    /// crawlBack.
    /// </summary>
    void UpdateWaitAndLegsAppear()
    {
        if (Globals.player.GetCarriedOrb() == pullOrb.pullOrb)
        {
            myState = MyState.beingPulled;
            stateTimer = 0f;
            legsOut = false;
        }

        if(legsOut==false)
        {
            if(stateTimer>0.4f)
            {
                legsOut = true;
            }
        }

        if (stateTimer > 0.33f)
        {
            myState = MyState.crawlBack;
            stateTimer = 0f;


            // The waypoint detour is chosen only when the robot is on the positive-x side of the
            // pivot and more than 3 units from the waypoint.
            if (routeWaypoint_pivot)
            {
                Vector3 pivotSpaceMe = routeWaypoint_pivot.worldToLocalMatrix.MultiplyPoint(this.transform.position);
                if (pivotSpaceMe.x >0)
                    if ((this.transform.position - routeWaypoint.position).sqrMagnitude > 3 * 3)
                        crawlToWayPoint = true; 
            }

            UniverseEvent.Trigger(evtReleased, this, "evtReleased");
        }
    }

    /// <summary>
    /// Picks the target: the waypoint until within 1 unit of it. Then, over the next second, a
    /// point that slides from the waypoint to 5 units past it toward gotoTarget, and after that
    /// gotoTarget itself.
    /// </summary>
    void UpdateCrawlBack()
    {
        Vector3 target = gotoTarget.position;

        if (routeWaypoint)
        {
            if(crawlToWayPoint)
            {
                if ((this.transform.position - routeWaypoint.position).sqrMagnitude < 1f)
                {
                    crawlToWayPoint = false;
                    timeCrawlToWayPointHasBeenOff = 0f;
                }
                else
                {
                    target = routeWaypoint.position;
                }
            }

            if (!crawlToWayPoint)
                timeCrawlToWayPointHasBeenOff += Time.deltaTime;

            if (!crawlToWayPoint)
            {
                if (timeCrawlToWayPointHasBeenOff < 1)
                {
                    target = Vector3.Lerp(routeWaypoint.position, routeWaypoint.position + (gotoTarget.position - routeWaypoint.position).normalized*5f, timeCrawlToWayPointHasBeenOff);
                }
                else
                {
                    target = gotoTarget.position;
                }
            }
            else
            {
                target = routeWaypoint.position;
            }
        }
            
        // The direction is flattened and normalized, so its magnitude is 1 (or 0), speedFrac is 0
        // and addedForceFrac stays 0.15, or 0.12 when soft-stunned.
        Vector3 hmm = target-this.transform.position;
        hmm.y = 0f;

        float distTotarget_sqr = hmm.sqrMagnitude;

        hmm = hmm.normalized * 1f;


        float speedFrac = Mathf.InverseLerp(1.25f, 2f, hmm.magnitude);
        float addedForceFrac = 0.15f + 0.85f * speedFrac;

        if (softStunned)
            addedForceFrac = addedForceFrac * 0.8f;


        // Ramps from 0.25 to 1 over the first second of crawling. With the default pullForce 10
        // and crawlBackForce 20, full force is 10 × 20 × 0.15 = 30 per second along the direction.
        float startForceFrac = 0.25f + 0.75f * Mathf.InverseLerp(0f, 1f, stateTimer);

        myRigidBody.AddForce(hmm * pullForce * Time.deltaTime * addedForceFrac * crawlBackForce* startForceFrac);




        // The arrival radius grows with speed so a fast robot does not overshoot. At 0.75 m/s it
        // is 0.05 + 0.25 × 0.5 = 0.175 units.
        float zipperDist = 0.05f + 0.25f * Mathf.InverseLerp(0, 1.5f, myRigidBody.velocity.magnitude);
        if (distTotarget_sqr < zipperDist* zipperDist)
        {
            myState = MyState.idle;
            legsOut = false;

            stateTimer = 0f;
        }



        // Checked after arrival, so if the orb is grabbed in the same step as arrival, beingPulled
        // wins over idle.
        if (Globals.player.GetCarriedOrb() == pullOrb.pullOrb)
        {
            myState = MyState.beingPulled;
            legsOut = false;

            stateTimer = 0f;

            Audio.Play(audTalk, this);
        }
    }

    float lightsOnFrac = 0f;
    float softLockLightsFrac = 0f;
    /// <summary>
    /// Rings fade toward the on color when stuck, rising at 12 per second (full in about 0.08 s)
    /// and falling at 6. At full, the base color is 80% of the way to the on color plus a white
    /// pulse at 21 rad/s, with alpha forced to 1.
    /// </summary>
    void UpdateLightRings()
    {
        if (thisIsOnPlate)
            lightsOnFrac = Mathf.MoveTowards(lightsOnFrac, 1f, Time.deltaTime * 12f);
        else
            lightsOnFrac = Mathf.MoveTowards(lightsOnFrac, 0f, Time.deltaTime * 6f);

        if (myState == MyState.stuckInPlace)
            softLockLightsFrac = Mathf.MoveTowards(softLockLightsFrac, 1f, Time.deltaTime * 12f);
        else
            softLockLightsFrac = Mathf.MoveTowards(softLockLightsFrac, 0f, Time.deltaTime * 6f);

        lightRinghMatInstance.SetColor("_EmissionColor", Color.Lerp(lightRingOffColor, lightRingONColor, softLockLightsFrac));

        Color newcolor = Color.Lerp(Color.white, lightRingONColor + Color.white * 0.5f * Mathf.Sin(Time.time * 21f), 0.8f * softLockLightsFrac);
        newcolor.a = 1f;

        lightRinghMatInstance.color = newcolor;
    }

    float idleSwayScale = 1f;
    float timeInIdleState = 0f;
    /// <summary>
    /// Sway fades in at 0.33 per second, starting only after 3.5 s of idle, and fades out at 1 per
    /// second in any other state. The top part blends between the hinge body's rotation and a
    /// ±0.66° roll; EulerRotation takes radians, hence Deg2Rad.
    /// </summary>
    void LateUpdate()
    {
        transformToClearRotationOn.localRotation = Quaternion.identity;

        if(myState == MyState.idle)
        {
            timeInIdleState += Time.deltaTime;

            if (timeInIdleState > 3.5f)
            {
                idleSwayScale = Mathf.MoveTowards(idleSwayScale, 1f, Time.deltaTime*0.33f);                
            }
        }
        else
        {
            idleSwayScale = Mathf.MoveTowards(idleSwayScale, 0f, Time.deltaTime * 1f);            
            timeInIdleState = 0f;
        }

        Quaternion idleRotation = Quaternion.EulerRotation(0f,0f, 0.66f * Mathf.Sin(Time.time*1f ) * Mathf.Deg2Rad);
        topPartToRotateFromSpring.localRotation = Quaternion.Lerp(targetSpringBody.transform.localRotation, idleRotation, idleSwayScale);
    }

    float stateTimer = 0f;
    void UpdateStuckInPlace()
    {
        // Over 0.7 s the curve drives the top toward topTarget. The start point itself rises 1
        // unit between 0.2 s and 0.3 s.
        float topLerp = Mathf.InverseLerp(0f, 0.7f, this.stateTimer);
        topLerp = topAnimCurve.Evaluate(topLerp);

        Vector3 endpos = (this.topStartPos + Vector3.up * Mathf.InverseLerp(0.2f, 0.3f, this.stateTimer));
        top.localPosition = Vector3.Lerp(endpos, topTarget.localPosition, topLerp);
    }

    Vector3 playerPosLerpedForRotattionBody;
    void UpdateBodyPart()
    {
        // The player position is smoothed at a rate of 8 per second. bodyLookLerp then limits how
        // far the body turns toward it during the first 1.5 s after a state change.
        playerPosLerpedForRotattionBody = Vector3.Lerp(playerPosLerpedForRotattionBody, Globals.player.transform.position, Time.deltaTime * 8f);

        Vector3 target = playerPosLerpedForRotattionBody - transform.position;
        target.y = 0f;
        target.Normalize();

        float bodyLookLerp = Mathf.InverseLerp(0f, 1.5f, stateTimer);
        target = Vector3.Slerp(bodyPartToRotate.forward, target, bodyLookLerp);

        if (myState == MyState.beingPulled)
        {
            bodyPartToRotate.LookAt(bodyPartToRotate.transform.position + target );

            timeNotBeingPulledAndCloseToTarget = 0f;
        }
        else
        {
            // Outside beingPulled, the close timer grows only within 3 flat units of gotoTarget,
            // and the body returns to idleLookDir only after more than 1 s of it.
            Vector3 dist = gotoTarget.position - base.transform.position;
            dist.y = 0f;
            if (dist.sqrMagnitude < 3f*3f)
            {
                timeNotBeingPulledAndCloseToTarget += Time.deltaTime;
            }

            Vector3 currentTarget = bodyPartToRotate.forward;

            float currentTargetAndIdleLookAngle = Vector3.Angle(currentTarget, idleLookDir);
            float frac1 = Mathf.InverseLerp(0f,90f, currentTargetAndIdleLookAngle);
            float frac2 = Mathf.InverseLerp(1f,2f, timeNotBeingPulledAndCloseToTarget);
            // Turn rate is 2 rad/s scaled by totalFrac, which ranges from 0.1 to 1. Example: at
            // 45° off and a timer of 1.5 s, it is 0.1 + 0.9 × 0.5 × 0.5 = 0.325, about 0.65 rad/s.
            float totalFrac = 0.1f +0.9f*frac1 * frac2;


            currentTarget = Vector3.RotateTowards(currentTarget, this.idleLookDir, 2f* Time.deltaTime*totalFrac, 0f);

            if (this.timeNotBeingPulledAndCloseToTarget > 1f)
            {
                bodyPartToRotate.LookAt(bodyPartToRotate.transform.position + currentTarget);
            }
        }
    }

    void MyUpdate()
    {
        // stateTimer advances before the state handlers run, so a state's first step already sees
        // one fixed step of time.
        stateTimer += Time.deltaTime;


        UpdateBodyPart();
        UpdateLightRings();
        switch (this.myState)
        {
            case MyState.idle:
                UpdateIdle();
            break;
            case MyState.beingPulled:
                UpdateBeingPulled();
            break;
            case MyState.waitAndLegsAppear:
                UpdateWaitAndLegsAppear();
                break;
            case MyState.crawlBack:
                UpdateCrawlBack();
            break;
            case MyState.stuckInPlace:
                UpdateStuckInPlace();
            break;
        }



        if (myState != MyState.stuckInPlace)
        {
            // LookAt is active only when the player carries no orb and stands below the reference
            // height. The stuck state skips this so its shutdown deactivation holds.
            if (Globals.player.GetCarriedOrb() == null && Globals.player.transform.position.y < lookAtRequirePlayerUnderY.position.y)
            {
                lookAt.ActivateLookAt();
            }
            else
            {
                lookAt.DeactivateLookAt();
            }
        }

                

        // Animator blend values use world x and z of the flattened velocity, scaled by speed
        // clamped from 0 to 1.5 m/s into 0–1.
        Vector3 moveDir = myRigidBody.velocity;
        moveDir.y = 0f;
        float moveSpeedMax01 = Mathf.InverseLerp(0f, 1.5f, moveDir.magnitude);
        moveDir.Normalize();

        animator.SetFloat(_forward, moveDir.z * moveSpeedMax01);
        animator.SetFloat(_right, moveDir.x * moveSpeedMax01);
        animator.SetFloat(_speed, moveSpeedMax01);

        //Audio
        if (moveSpeedMax01 > 0.1f)
        {
            // audMovingBool makes the walking sound start and stop only when speed crosses 0.1,
            // not on every step.
            if(!audMovingBool)
            {
                Audio.Play(audWalking, this);
                audMovingBool = true;
            }

            audMoveSpeedParam.Set(moveSpeedMax01);
        }
        else
        {
            if(audMovingBool)
            {
                Audio.Stop(audWalking, this);
                audMovingBool = false;
            }
        }


        //do rumble
        {
            // Rumble starts or stops only when the wanted state changes, tracked in isRumbling.
            bool rumbleNow = myState == MyState.beingPulled && moveSpeedMax01 > 0.5f;

            if(rumbleNow != isRumbling)
            {
                if (rumbleDrag != null)
                {
                    if (rumbleNow)
                    {
                        RumbleManager.Rumble(rumbleDrag, this.gameObject, false);
                    }
                    else
                    {
                        RumbleManager.StopRumble(rumbleDrag, this.gameObject);
                    }
                }
                isRumbling = rumbleNow;
            }            
        }
    }    

    private void FixedUpdate()
    {
        if (staticSpringBodyTarget)
        {
            // Rolls the static spring target by the robot's sideways velocity, 1.45° per m/s, so
            // the hinged body swings behind it. A zero sleep threshold keeps that body simulated.
            Vector3 rot = staticSpringBodyTarget.transform.localRotation.eulerAngles;
            rot.z = myRigidBody.velocity.x*1.45f;
            staticSpringBodyTarget.MoveRotation(Quaternion.Euler(rot));

            targetSpringBody_Rigidbody.sleepThreshold = 0f;
        }


        // The whole state machine runs here, so Time.deltaTime inside it is the fixed time step.
        MyUpdate();
    }


    void OnCollisionEnter(Collision collision)
    {
        // Only hits on pipeHitCollider with a relative speed over 1 play the sound and rumble.
        if(collision.collider == pipeHitCollider)
        {
            if (collision.relativeVelocity.magnitude > 1f)
            {
                Audio.Play(audPipeHit, this);
                RumbleManager.Rumble(rumblePipeHit, this.gameObject, false);
            }
        }
    }
}
