/*
 * Moves a platform between the position it has in the scene and bridgeTarget, and switches its
 * wall and door colliders between solid and trigger as it arrives or leaves. Pressure plate, orb
 * switch and player-trigger events only set movingToStartPoint and reset timeSinceTargetChanged.
 * Each frame, Update reads both to pick the target, ramp speed up after a change and set the
 * inherited velocity. Wall switching runs before the move and uses the distance measured that
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;


public class Bridge : MovingGround
{
    public float speed = 3f;
    public Transform bridgeTarget;
    public bool startExtended = true;
    public PressurePlateInteractive pressurePlateInteractive;
    public OrbSwitch orbSwitch;
    public List<Collider> bridgeWalls;
    public Collider bridgeDoor;
    public CollisionEvents triggerToRetractBridge;
    /// <summary>
    /// Captured in Start before any move to bridgeTarget, so the start point is the bridge's
    /// position in the scene.
    /// </summary>
    private Vector3 startPos;
    private bool movingToStartPoint = true;
    /// <summary>
    /// Starts large so the bridge moves at full speed from the first frame, with no ramp-up.
    /// </summary>
    private float timeSinceTargetChanged = 100f;
    private bool wallsEnabled = true;


    private void Start()
    {
        startPos = transform.position;

        if (pressurePlateInteractive)
        {
            pressurePlateInteractive.plateDown += OnMoveToggle;
        }
        if (triggerToRetractBridge)
        {
            triggerToRetractBridge.OnTriggerEnterEvent += OnTriggerToRetractBridgeEnter;
        }
        if (orbSwitch)
        {
            orbSwitch.orbAttached += OnMoveToTarget;
            orbSwitch.orbDetached += OnMoveToStart;
        }

        if (startExtended)
        {
            movingToStartPoint = false;
            transform.position = bridgeTarget.position;
            if (bridgeDoor)
            {
                bridgeDoor.isTrigger = true;
            }
        }
        else if (bridgeDoor)
        {
            bridgeDoor.isTrigger = false;
        }
    }

    private void OnTriggerToRetractBridgeEnter(Collider coll)
    {
        // Retracts only a bridge that is heading to or resting at the target, so entering while it
        // is already retracting does not restart the ramp.
        if (coll == Globals.player.collider && !movingToStartPoint)
        {
            movingToStartPoint = true;
            timeSinceTargetChanged = 0f;
        }
    }

    private void OnMoveToggle()
    {
        movingToStartPoint = !movingToStartPoint;
        timeSinceTargetChanged = 0f;
    }

    public void OnMoveToTarget()
    {
        movingToStartPoint = false;
        timeSinceTargetChanged = 0f;
    }

    public void OnMoveToStart()
    {
        movingToStartPoint = true;
        timeSinceTargetChanged = 0f;
    }

    private void UpdateWallColliders(float distToTargetSqr)
    {
        // Walls become triggers, and so passable, once the bridge is within about 0.35 units of
        // its target (0.125 squared) and heading there. They turn solid again once it leaves that
        // range or heads back. wallsEnabled stops the loops from repeating every frame.
        if (wallsEnabled && distToTargetSqr < 0.125f && !movingToStartPoint)
        {
            wallsEnabled = false;
            foreach (Collider wall in bridgeWalls)
            {
                wall.isTrigger = true;
            }
            if (bridgeDoor)
            {
                bridgeDoor.isTrigger = true;
            }
        }
        else if (!wallsEnabled)
        {
            if (distToTargetSqr > 0.125f || movingToStartPoint)
            {
                wallsEnabled = true;
                foreach (Collider wall in bridgeWalls)
                {
                    wall.isTrigger = false;
                }
                if (bridgeDoor)
                {
                    bridgeDoor.isTrigger = false;
                }
            }
        }
    }

    private void Update()
    {
        timeSinceTargetChanged += Time.deltaTime;

        Vector3 targetPos = startPos;
        if(!movingToStartPoint)
        {
            targetPos = bridgeTarget.position;
        }

        Vector3 diffToTarget = targetPos - transform.position;
        float distToTargetSqr = diffToTarget.sqrMagnitude;

        UpdateWallColliders(distToTargetSqr);

        // The step ramps linearly from zero to full speed over the first second after a target
        // change, so at t = 0.25 it moves at a quarter of speed.
        Vector3 newPos = Vector3.MoveTowards(transform.position, targetPos, speed * Mathf.InverseLerp(0f, 1f, timeSinceTargetChanged) * Time.deltaTime);

        if (distToTargetSqr > 0.1f)
        {
            // Ramps from one third of speed at t = 0 (0.5 / 1.5) to full speed at t = 1, and is
            // zeroed within about 0.32 units of the target.
            velocity = diffToTarget.normalized * Mathf.InverseLerp(-0.5f, 1f, timeSinceTargetChanged) * speed;
        }
        else
        {
            velocity = Vector3.zero;
        }

        transform.position = newPos;
    }
}
