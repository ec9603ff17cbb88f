/*
 * A pressure-plate-driven piston that extends along its up axis, carries a remote-controlled orb
 * egg riding on it, and launches the egg partway through the extension. It then waits with wall
 * colliders on, and retracts either automatically after a delay or on the next plate press. Once
 * back at its start it lands the egg, unlocks the plate and goes idle. The egg on board is tracked
 * by the trigger events and by an optional directly assigned egg checked in FixedUpdate. All
 * movement runs in FixedUpdate through Rigidbody.MovePosition.
 */
using UnityEngine;

public class PistonOrbEgg : MonoBehaviour {
    private enum State {
        /// <summary>
        /// Unknown lasts only until Start sets Idle; neither Unknown nor Idle does any work in
        /// FixedUpdate.
        /// </summary>
        Unknown,
        Idle,
        Extend,
        RetractDelay,
        Retract
    }

    public bool         showGizmos                      = false;

    [Space]
    public PressurePlateInteractive pressurePlateInteractive;
    public CollisionEvents          trigger;
    public Rigidbody                pistonRigidBody;
    public GameObject               wallColliders;

    [Header("---- Extend ----")]
    public float                extendDistance          = 3f;
    public AnimationCurve       extendCurve;
    public float                extendSpeed             = 2f;
    float                       extendTimer             = 0;    

    [Header("---- Launch ----")]
    public float                launchFraction          = 0.5f;
    public float                launchStrength          = 30;
    [Space]
    public bool                 autoAim                 = false;
    /// <summary>
    /// Only x and z are read, as a dead zone in piston-local space before aim correction begins.
    /// </summary>
    public Vector3              autoAimDistance         = Vector3.one;
    public float                autoAimFallOff          = 0.3f;
    public float                autoAimAmount           = 0.5f;

    /// <summary>
    /// Guarantees one launch per extension; the egg is carried with the piston only until then.
    /// </summary>
    bool                        launchComplete          = false;    

    [Header("---- Retract Delay ----")]
    public bool                 autoRetract             = false;
    public float                extendRetractDelay      = 0.5f;

    [Header("---- Retract  ----")]
    public float                retraceDuration         = 1.25f;

    float                       retractDelayTimer       = 0;
    float                       retractTimer            = 0;

    [Header("---- Audio  ----")]
    public AudioSourceController        extendAud;
    public AudioSourceController        extendCompleteAud;
    public AudioSourceController        retractAud;
    public AudioSourceController        retractCompleteAud;

    [Header("---- Audio  ----")]
    public RumbleSettings rumbleLaunch;

    State                       state                   = State.Unknown;
    Vector3                     initialPos;
    Vector3                     extendedPos;
    Vector3                     pistonPosPrevious;
    /// <summary>
    /// Assigned by the trigger events or by the directly set egg in FixedUpdate; null when nothing
    /// rides the piston.
    /// </summary>
    RemoteControlledOrbEggNew   orbEggInside            = null;

    public RemoteControlledOrbEggNew remoteControlledOrbEggNew_setDirectly;

    void Start() {
        trigger.OnTriggerEnterEvent     += TriggerEnter;
        trigger.OnTriggerExitEvent      += TriggerExit;

        pressurePlateInteractive.plateDown  += OnPlateDown;
                
        SetIdleState();
    }

    void SetIdleState() {
        wallColliders.SetActive(false);
        
        state = State.Idle;
    }

    void SetExtendState() {
        // The start position is captured at each extension, and retraction lerps back to it.
        initialPos                      = pistonRigidBody.position;
        pistonPosPrevious               = initialPos;
        extendTimer                     = 0;
        launchComplete                  = false;

        if (orbEggInside) {
            orbEggInside.SetFollowState();
        }
        
        extendAud.Play(this);
        RumbleManager.Rumble(rumbleLaunch, gameObject);

        state = State.Extend;
    }

    void ExtendState() {
        extendTimer             = extendTimer + extendSpeed * Time.deltaTime;

        float            pistonOffset   = extendCurve.Evaluate(extendTimer) * extendDistance;
        Vector3          newPos         = initialPos + transform.up * pistonOffset;

        pistonRigidBody.MovePosition(newPos);

        if (!launchComplete) {
            if (orbEggInside) {
                // Get movement delta
                Vector3 delta       = newPos - pistonPosPrevious;

                // Move orbEgg with piston (keeps the egg at the same relative position during piston's movement)
                Vector3 orbEggPos   = orbEggInside.myRigidbody.position + delta;
                orbEggInside.myRigidbody.MovePosition(orbEggPos);
            }

            // Completion audio plays and launchComplete is set even when no egg is aboard.
            if (extendTimer > launchFraction) {
                if (orbEggInside) {
                    Vector3 launchVector = transform.up * launchStrength;

                    if (autoAim) {
                        // Get egg position local to the piston
                        Vector3 local       = transform.InverseTransformPoint(orbEggInside.myRigidbody.position);

                        // Get x and z fractional intensities, negative factor will point it towards x axis
                        float x             = Mathf.Clamp01((Mathf.Abs(local.x) - autoAimDistance.x) / autoAimFallOff) * -Mathf.Sign(local.x);
                        float z             = Mathf.Clamp01((Mathf.Abs(local.z) - autoAimDistance.z) / autoAimFallOff) * -Mathf.Sign(local.z);    

                        // Get offset
                        Vector3 offset      = transform.right * x * autoAimAmount;
                               offset      += transform.forward * z * autoAimAmount;

                        // Add offset 
                        launchVector        += offset;
                    }

                    orbEggInside.SetFlyState(launchVector);                
                }
                
                extendCompleteAud.Play(this);
                launchComplete = true;
            }
        }

        // Update previousPosition
        pistonPosPrevious   = newPos;

        // The timer is not clamped, so the last step may evaluate the curve slightly past 1.
        if (extendTimer >= 1) {
            SetRetractDelayState();
        }
    }

    void SetRetractDelayState() {
        // Wall colliders are active only during the delay and retraction; Idle turns them off.
        wallColliders.SetActive(true);

        retractDelayTimer = extendRetractDelay;

        // In manual mode the plate is unlocked here so a press can trigger retraction; in auto
        // mode it is unlocked only when retraction completes.
        if (autoRetract == false) {
            pressurePlateInteractive.Unlock(false);
        }

        state = State.RetractDelay;
    }

    void RetractDelayState() {
        // With autoRetract off the countdown still runs out, but the state just waits for
        // OnPlateDown.
        if (retractDelayTimer > 0) {
            retractDelayTimer = retractDelayTimer - Time.deltaTime;

            if (retractDelayTimer <= 0 && autoRetract) {
                SetRetractState();
            }
        }
    }

    void SetRetractState() {
        retractTimer              = 0;
        // The lerp starts from the nominal full extension, while pistonPosPrevious takes the
        // actual rigidbody position, so the first egg delta absorbs any difference.
        extendedPos               = initialPos + transform.up * extendDistance;

        pistonPosPrevious         = pistonRigidBody.position;

        if (orbEggInside) {
            orbEggInside.SetFollowState();
        }

        retractAud.Play(this);

        state                     = State.Retract;
    }

    void RetractState() {
        retractTimer             += Time.deltaTime;

        // With 1.25 s duration, 0.625 s in gives 0.5, the halfway point.
        float            fraction      = Mathf.Clamp01(retractTimer / retraceDuration);

        Vector3          newPos        = Vector3.Lerp(extendedPos, initialPos, fraction);

        pistonRigidBody.MovePosition(newPos);

        if (orbEggInside) {
            // Get movement delta
            Vector3 delta       = newPos - pistonPosPrevious;

            // Move orbEgg with piston (keeps the egg at the same relative position during piston's movement)
            Vector3 orbEggPos   = orbEggInside.myRigidbody.position + delta;
            orbEggInside.myRigidbody.MovePosition(orbEggPos);
        }

        pistonPosPrevious         = newPos;

        if (fraction >= 1) {
            if (orbEggInside) {
                orbEggInside.SetLandState();
            }
            
            // The plate becomes usable again only once the piston is fully home.
            pressurePlateInteractive.Unlock(false);

            retractCompleteAud.Play(this);

            SetIdleState();
        }
    }

    void FixedUpdate() {
        // Force the orb egg rider when it is set directly and stands on this piston
        if (orbEggInside == remoteControlledOrbEggNew_setDirectly) {
            orbEggInside = null;
        }
        if (remoteControlledOrbEggNew_setDirectly != null && remoteControlledOrbEggNew_setDirectly.movingGround == pistonRigidBody) {
            orbEggInside = remoteControlledOrbEggNew_setDirectly;
        }

        switch (state) {
            case State.Extend:
                ExtendState();
                break;

            case State.RetractDelay:
                RetractDelayState();
                break;

            case State.Retract:
                RetractState();
                break;

            
        }
    }

    /// <summary>
    /// The lines are drawn only when showGizmos is set: red and blue mark the x and z dead zones,
    /// yellow their fall-off distance.
    /// </summary>
    void OnDrawGizmos() {
        if (showGizmos == false) {
            return;
        }

        Vector3 offset      = transform.position + transform.up * 0.1f;

        // Draw autoAim X boundry and falloff
        Vector3 colXPos     = offset + transform.right * autoAimDistance.x;
        Debug.DrawLine(offset, colXPos, Color.red);   
        Debug.DrawLine(colXPos, colXPos + transform.right * autoAimFallOff, Color.yellow);                

        // Draw autoAim Z boundry and falloff
        Vector3 colZPos     = offset + transform.forward * autoAimDistance.z;
        Debug.DrawLine(offset, colZPos, Color.blue);
        Debug.DrawLine(colZPos, colZPos + transform.forward * autoAimFallOff, Color.yellow);                
    }

    void OnPlateDown() {
        // Presses during Extend, Retract, or RetractDelay with autoRetract on are ignored.
        if (state == State.Idle) {
            SetExtendState();
            return;
        }
        
        if (state == State.RetractDelay && autoRetract == false) {
            SetRetractState();
        }
    }

    void TriggerEnter(Collider coll) {
        // The eggs should never touch, so we get the mainRigidBody directly
        if (coll.attachedRigidbody == false) {
            return;
        }
        
        RemoteControlledOrbEggNew e = coll.attachedRigidbody.GetComponentInParent<RemoteControlledOrbEggNew>();

        // Only the egg's primary collider counts, so its other colliders cannot set the tracked
        // egg; a later egg replaces an earlier one.
        if (e && e.primaryCollider == coll) {
            orbEggInside = e;
        }   
    }

    void TriggerExit(Collider coll) {
        // The eggs should never touch, so we get the mainRigidBody directly
        if (coll.attachedRigidbody == false) {
            return;
        }
        
        RemoteControlledOrbEggNew e = coll.attachedRigidbody.GetComponentInParent<RemoteControlledOrbEggNew>();

        // Clears the tracked egg when any egg's primary collider leaves.
        if (e && e.primaryCollider == coll) {
            orbEggInside = null;
        }    
    }
}
