/*
 * Drives one boss leg: stepping procedurally on the ground, copying an animated leg's pose, or
 * holding a sticky IK pose, and handling its trigger contact with the player. Init must run first;
 * it builds two LimbIK components, reparents the ground and pivot transforms, and hooks the
 * collision events. OnUpdate places the step target and advances the state machine, then
 * UpdateIKSolvers sets the solver weights and solves. Legs coordinate through counters shared on
 * BulletBossAnim (legMovingCount, legStep, legMoveEven), which SetState adjusts when a leg leaves
 * or enters MOVING.
 */
using System.Linq;
using Gameplay.Bosses.Bullet;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Serialization;

public class BulletBossLeg : MonoBehaviour
{
    [SerializeField]
    State _state;
    public enum State
    {
        ON_GROUND, MOVING, FOLLOWING_ANIMATED_LEG, IK_ATTACHED, INACTIVE
    }

    public Transform[] jointList;
    public Transform ikTarget, ikPoleVector, ikStickyPoleVector, ikEndJoint, groundTransform, ikPivotTransform, legRotateTransform, lastJointTransform, defaultPosTransform, pivotParent;
    public AnimationCurve stepYCurve;
    /// <summary>
    /// Gait group for four-leg walking; compared against legMoveEven to decide which pair may step.
    /// </summary>
    public bool even = false;
    public Vector2 poleVectorZMinMax;
    public CollisionEvents[] collisionEvents;

    public AnimUtils.LerpWeight lerpWeight_IK, lerpWeight_IK2Override, lerpWeight_stepDistFromBodyScalar;
    [HideInInspector]public float topTransformTargetAngle;
    bool _canGrabPlayer = true;
    
    public bool followLastLeg = false;
    [HideInInspector]public bool isVulnerable = false;
    /// <summary>
    /// Ground height from groundTransform at Init; every step target and planted foot is flattened
    /// to this y.
    /// </summary>
    float _yGroundStart;
    Vector3 _stepTargetPosition;
    /// <summary>
    /// Horizontal pivot-to-foot offset when a step begins; subtracting it from the moving pivot
    /// makes the step's start travel with the body.
    /// </summary>
    Vector3 _stepStartOffsetFromPivot;
    float _stepFrac = 0;
    public float pivotDefaultOffsetLength { get; private set; }
    Vector3 _myDir;
    Transform _bossTransform;
    [HideInInspector]public bool detachedFromBody = false;
    LimbIK _limbIK, _limbIKSticky;

    float _lastJointLength;
    
    Vector3 _pivotDefaultOffset;
    /// <summary>
    /// 0 to 1 ramp of input, scaling how far ahead the step target sits.
    /// </summary>
    float _stepTargetSpeedFrac = 0;
    public Transform playerCaughtTransform { get; private set; }  = null;
    bool _playerIsAttached = false;
    float _distanceToField;
    [HideInInspector]public bool awakenFullyDone = false;
    int animID_awaken = Animator.StringToHash("Awaken");
    int animID_taunt = Animator.StringToHash("Taunt");
    /// <summary>
    /// Used in three-leg gait: this leg may start a step only when legStep equals it.
    /// </summary>
    internal int index;
    Transform[] _targetJoints;
    
    public CapsuleCollider legCollider;
    public AudioSourceController audStepAudio;
    public ParticleSystem wormSplashParticles;
    BulletBossAnim _bossAnimInterface;
    float timeIsVulnerable = 0;
    
    public void Init(BulletBossAnim animInterface)
    {
        _bossAnimInterface = animInterface;
        _bossTransform = _bossAnimInterface.transform;
        
        _yGroundStart = this.groundTransform.position.y;
        // Main solver: joints 1 to 3 reaching ikTarget and bending toward ikPoleVector. It is
        // disabled, so it solves only when UpdateIKSolvers calls Update.
        _limbIK = gameObject.AddComponent<LimbIK>();
        _limbIK.solver.SetChain(jointList[1],jointList[2],jointList[3], transform);
        _limbIK.solver.SetIKRotationWeight(0);
        _limbIK.solver.bendModifier = IKSolverLimb.BendModifier.TARGET;
        _limbIK.solver.bendGoal = ikPoleVector;
        _limbIK.solver.target = ikTarget;
        _limbIK.enabled = false;
        
        
        // Sticky solver: joints 0 to 2 aimed at the third sticky target, starting at zero position
        // weight.
        _limbIKSticky = gameObject.AddComponent<LimbIK>();
        _limbIKSticky.solver.SetChain(jointList[0],jointList[1],jointList[2], transform);
        _limbIKSticky.solver.SetIKRotationWeight(0);
        _limbIKSticky.solver.SetIKPositionWeight(0);
        _limbIKSticky.solver.bendModifier = IKSolverLimb.BendModifier.TARGET;
        _limbIKSticky.solver.bendGoal = ikStickyPoleVector;
        _limbIKSticky.solver.target = _bossAnimInterface._stickyIKTargets[2];
        _limbIKSticky.enabled = false;

        
        // Length of the final bone; OnUpdate places ikTarget this far from the ground point.
        _lastJointLength = Vector3.Distance( ikEndJoint.position, ikEndJoint.GetChild(0).position);
        
        //  Set up parents for Pivot and GroundTransform
        groundTransform.parent = _bossTransform.parent;
        // Default pivot offset is read before the pivot is reparented; OnUpdate keeps its
        // direction but rescales its length each frame.
        _pivotDefaultOffset = ikPivotTransform.localPosition;
        pivotDefaultOffsetLength = _pivotDefaultOffset.magnitude;
        // pivotParent takes this leg's rotation here and again at the start of every OnUpdate.
        pivotParent.rotation = this.transform.rotation;
        ikPivotTransform.parent = pivotParent;
        
        foreach (var c in collisionEvents)
        {
            c.OnTriggerEnterEvent += OnTriggerEnter;            
        }
        
        _stepTargetPosition = ikPivotTransform.position;
        _stepTargetPosition.y = _yGroundStart;

        // Must come after _bossAnimInterface is set, because the non-vulnerable branch reads its
        // debug flag.
        SetVulnerable(false);
        SetCanGrabPlayer(true);

        _targetJoints = followLastLeg ? _bossAnimInterface.animatedLastLegJoints : _bossAnimInterface.animatedLegJoints;

        
    }


    /// <summary>
    /// Runs exit handling for the old state, then entry handling for the new one, then stores it;
    /// every transition resets _stepFrac.
    /// </summary>
    public void SetState(State newState)
    {
        _stepFrac = 0;
        switch (_state)
        {
            case State.MOVING:

                
                // Leaving MOVING advances the shared step index. Parity flips when the index
                // reaches 2 or 4, and it wraps at the active leg count. With four legs, reaching 4
                // flips parity and then wraps to 0; with three legs it wraps at 3, so only 2
                // flips.
                _bossAnimInterface.legStep++;
                if (_bossAnimInterface.legStep == 2 || _bossAnimInterface.legStep == 4)
                {
                    _bossAnimInterface.legMoveEven = !_bossAnimInterface.legMoveEven;
                }
                if (_bossAnimInterface.legStep >= _bossAnimInterface.GetActiveLegCount())  _bossAnimInterface.legStep = 0;
                // Pairs with the increment made on entering MOVING, so the count reflects legs
                // currently mid-step.
                _bossAnimInterface.legMovingCount--;
                break;
            case State.ON_GROUND:
                break;
            case State.FOLLOWING_ANIMATED_LEG:
                // Leaving the animated pose plants the foot at the last step target at ground
                // height, restarts the main IK weight blend, and releases the player.
                Vector3 p = _stepTargetPosition;
                p.y = _yGroundStart;
                groundTransform.position = p;
                lerpWeight_IK.Start(1,0.4f);
                _playerIsAttached = false;
                break;
            case State.IK_ATTACHED:
                break;
        }

        switch (newState)
        {
            case State.ON_GROUND:
                // The step sound plays only when a step completes, not when entering ON_GROUND
                // from other states.
                if (_state == State.MOVING)
                {
                    Audio.Play(audStepAudio, this);
                }

                break;
            case State.MOVING:
                _bossAnimInterface.legMovingCount++;
                _stepStartOffsetFromPivot = ikPivotTransform.position - groundTransform.position;
                _stepStartOffsetFromPivot.y = 0;
                break;
            case State.FOLLOWING_ANIMATED_LEG:
                // The joint set is chosen again because followLastLeg may have changed since Init.
                _targetJoints = followLastLeg ? _bossAnimInterface.animatedLastLegJoints : _bossAnimInterface.animatedLegJoints;
                lerpWeight_IK.Start(0,.5f);
                break;
            case State.IK_ATTACHED:
                // Plants the ground point under the last joint, flattened to ground height.
                Vector3 p2 = lastJointTransform.position;
                p2.y = _yGroundStart;
                groundTransform.position = p2;
                break;
        }

        _state = newState;
    }

    /// <summary>
    /// A vulnerable leg gets a wider capsule of 1.75; otherwise 0.8, or 2 when the debug flag is
    /// set.
    /// </summary>
    public void SetVulnerable(bool state)
    {
        isVulnerable = state;
        

        if (state)
            legCollider.radius = 1.75f;
        else
        {
            if (_bossAnimInterface.debugHugeLegColliders)
                legCollider.radius = 2f;
            else
                legCollider.radius = 0.8f;
        }

    }
    
    public void OnUpdate(Vector3 inputVector, float bossSpeedMultiplier, bool startedFromStandStill)
    {
        if (this.gameObject.activeSelf == false)
            return;
        
        // Continuous vulnerable time, reset to 0 whenever the leg is not vulnerable;
        // OnTriggerEnter compares it with 0.42 seconds.
        if (isVulnerable)
            timeIsVulnerable += Time.deltaTime;
        else
            timeIsVulnerable = 0;
        

        pivotParent.rotation = this.transform.rotation;

        // Step reach ramps from 0 to 1 over one second of input, and back down over one second
        // without it.
        float speedT = inputVector != Vector3.zero ? 1 : 0;
        _stepTargetSpeedFrac = Mathf.MoveTowards(_stepTargetSpeedFrac, speedT, Time.deltaTime * 1);
        var bodySetup = _bossAnimInterface.GetCurrentBodySetup();
        // Turns toward input at up to 30 units per second and is renormalized; with zero input and
        // zero direction, the direction stays zero.
        _myDir = Vector3.MoveTowards(_myDir, inputVector,  Time.deltaTime * 30).normalized;
        // Target equals pivot plus direction times stepForwardDist times the speed ramp; for
        // example, a reach of 4 at ramp 0.5 sits 2 units ahead.
        _stepTargetPosition = ikPivotTransform.position + _myDir * (bodySetup.stepForwardDist * _stepTargetSpeedFrac);
        _stepTargetPosition.y = _yGroundStart;
        // Keeps the pivot's default direction from the leg, with its length set to legDistance
        // times the scalar weight.
        ikPivotTransform.localPosition = _pivotDefaultOffset.normalized * lerpWeight_stepDistFromBodyScalar.value * bodySetup.legDistance;

        int legCount = _bossAnimInterface.GetActiveLegCount();
        switch (_state)
        {
            
            case State.ON_GROUND:

                // Gait rules. With four legs, at most two move at once, only those whose parity
                // matches legMoveEven, and only if any single moving leg shares that parity. With
                // three legs, one moves at a time in index order. With two legs, one moves at a
                // time, and only once three times the check distance away. Otherwise, one moves at
                // a time.
                bool canBegin = false;
                if (legCount == 4)
                {
                    canBegin = _bossAnimInterface.legMovingCount < 2 && even == _bossAnimInterface.legMoveEven
                               && (_bossAnimInterface.GetSingleMovingOrAnimatingLeg() == null || _bossAnimInterface.GetSingleMovingOrAnimatingLeg().even == even);
                }
                else if (legCount == 3)
                {
                    canBegin = _bossAnimInterface.legMovingCount == 0 && index == _bossAnimInterface.legStep;
                }
                else if (legCount == 2)
                {
                    canBegin = _bossAnimInterface.legMovingCount == 0 && (_stepTargetPosition - groundTransform.position).Flattened().magnitude > bodySetup.stepCheckDist * 3;
                }
                else
                    canBegin = _bossAnimInterface.legMovingCount == 0;

                if (canBegin)
                {
                    Vector3 legDif = (_stepTargetPosition - groundTransform.position).Flattened();

                    float checkDist = bodySetup.stepCheckDist * _bossAnimInterface.lerpWeight_legCheckDistScalar.value;
                    float curDist = legDif.magnitude;
                    // Starting from a standstill skips the distance check, so the first step
                    // begins at once.
                    if (startedFromStandStill || curDist >= checkDist)
                    {
                        SetState(State.MOVING);
                    }
                }
                break;
            case State.MOVING:

                // The step's start point rides with the body through the stored pivot offset.
                Vector3 stepStartPos = ikPivotTransform.position - _stepStartOffsetFromPivot;
                stepStartPos.y = _yGroundStart;
                // Step speed doubles with two legs while a leg attack runs; a speed multiplier
                // below 1 never slows steps.
                if (legCount == 2 && _bossAnimInterface.isLegAttacking)
                {
                    _stepFrac += Time.deltaTime * (bodySetup.stepSpeed * Mathf.Max(1,bossSpeedMultiplier)) * 2;
                }
                else _stepFrac += Time.deltaTime * (bodySetup.stepSpeed * Mathf.Max(1,bossSpeedMultiplier));
                
                _stepFrac = Mathf.Clamp01(_stepFrac);
                
                // Horizontal progress follows stepLerpCurve and height adds stepYCurve to ground
                // level, both read at the same fraction.
                Vector3 p = Vector3.Lerp(stepStartPos, _stepTargetPosition, bodySetup.stepLerpCurve.Evaluate(_stepFrac));
                p.y = _yGroundStart + stepYCurve.Evaluate(_stepFrac);
                groundTransform.position = p;
                // The clamp lets the fraction land exactly on 1, so this exact comparison ends the
                // step.
                if (_stepFrac == 1)
                {
                    SetState(State.ON_GROUND);
                }
                break;
            
            
            case State.FOLLOWING_ANIMATED_LEG:
                break;
            case State.IK_ATTACHED:

                // In three-leg gait, an attached leg whose turn it is passes legStep on, so the
                // other legs are not left waiting on it.
                this.transform.rotation = _bossAnimInterface.GetRotationFromStickyField();
                
                if (legCount == 3 && _bossAnimInterface.legStep == index)
                {
                    _bossAnimInterface.legStep++;
                    if (_bossAnimInterface.legStep >= _bossAnimInterface.GetActiveLegCount()) 
                        _bossAnimInterface.legStep = 0;
                }
                
              break;
        }

        
        // After awakening, animated joints are copied while following the animation or while main
        // IK weight is below 1. Detached legs, and a leg that is the only one left, copy world
        // poses. Attached legs pin the root at defaultPosTransform and copy local poses.
        if (awakenFullyDone)
        {
            if (_state == State.FOLLOWING_ANIMATED_LEG || _limbIK.solver.IKPositionWeight < 1)
            {
                if (detachedFromBody || _bossAnimInterface.GetActiveLegCount() <= 1)
                {
                    for (int i = 0; i < jointList.Length; i++)
                    {
                        // Relies on _targetJoints having at least as many entries as jointList.
                        jointList[i].position = _targetJoints[i].position;
                        jointList[i].rotation = _targetJoints[i].rotation;
                    }
                }
                else
                {
                    for (int i = 0; i < jointList.Length; i++)
                    {
                        if (i == 0)
                        {
                            jointList[i].position = defaultPosTransform.position;
                            jointList[i].localRotation = _targetJoints[i].localRotation;
                        }
                        else
                        {
                            jointList[i].localPosition = _targetJoints[i].localPosition;
                            jointList[i].localRotation = _targetJoints[i].localRotation;
                        }
                    }
                }
            }
        }

        // Pole vector sits 16 up, and forward by the step-distance scalar.
        ikPoleVector.localPosition = new Vector3(0, 16, lerpWeight_stepDistFromBodyScalar.value * 1);
        

        Vector3 difStart = _limbIK.solver.bone1.transform.position - groundTransform.position;
        Vector3 difEnd = ikPoleVector.position - groundTransform.position;
        Vector3 dirSticky = Vector3.Lerp(difStart.normalized, difEnd.normalized,0.7f);
        // ikTarget lies one last-bone length from the ground point, in a direction 70% of the way
        // from the upper-bone direction to the pole direction.
        ikTarget.position = groundTransform.position + dirSticky.normalized * _lastJointLength;

        
    }

    public void UpdateIKSolvers()
    {
        if (this.gameObject.activeSelf == false)
            return;

        // Main IK weight shrinks as the sticky override rises; at an override of 1 the main solver
        // contributes nothing.
        _limbIK.solver.IKPositionWeight = lerpWeight_IK.value * (1 - lerpWeight_IK2Override.value);
        _limbIKSticky.solver.IKPositionWeight = lerpWeight_IK2Override.value;
        
        // Without the sticky override: aim the rotate transform at the target, solve, then turn
        // the hinge toward the ground point, using the outward horizontal as up, each blended by
        // the IK weight.
        if (_limbIKSticky.solver.IKPositionWeight == 0)
        {
            Quaternion originalLookRot = Quaternion.LookRotation(ikTarget.position - legRotateTransform.position) * Quaternion.Euler(-90,90,0) * Quaternion.Euler(0,10,0);
            Quaternion prevRot = legRotateTransform.rotation;
            legRotateTransform.rotation = Quaternion.Lerp(prevRot, originalLookRot, lerpWeight_IK.value);
            _limbIK.solver.Update();
            Transform hingeToRotate = _limbIK.solver.bone3.transform;
            Vector3 legVec = groundTransform.position - hingeToRotate.position;
            Vector3 fromCenterToGround = groundTransform.position - transform.parent.position;
            fromCenterToGround.y = 0;
            Quaternion lookRot = Quaternion.LookRotation(legVec, fromCenterToGround) * Quaternion.Euler(-90,90,0);
            Quaternion hingePrevRot = hingeToRotate.rotation;
            hingeToRotate.rotation = Quaternion.Lerp(hingePrevRot, lookRot, lerpWeight_IK.value);
        }
        else
        {
            // With the override: solve the sticky chain, then turn joints 2 and 3 toward sticky
            // targets 1 and 0, blended by the override weight.
            _limbIKSticky.solver.Update();
            var bone2 = jointList[2];
            Vector3 legVec2 = _bossAnimInterface._stickyIKTargets[1].position - bone2.position;
            Vector3 fromCenterToGround2 = ikPivotTransform.position - transform.parent.position;
            fromCenterToGround2.y = 0;
            Quaternion lookRot2 = Quaternion.LookRotation(legVec2, fromCenterToGround2) * Quaternion.Euler(-90,90,0);
            Quaternion hingePrevRot2 = bone2.rotation;
            bone2.rotation = Quaternion.Lerp(hingePrevRot2, lookRot2, lerpWeight_IK2Override.value);
            
            var bone3 = jointList[3];
            Vector3 legVec3 = _bossAnimInterface._stickyIKTargets[0].position - bone3.position;
            Vector3 fromCenterToGround3 = groundTransform.position - transform.parent.position;
            fromCenterToGround3.y = 0;
            Quaternion lookRot3 = Quaternion.LookRotation(legVec3, fromCenterToGround3) * Quaternion.Euler(-90,90,0);
            Quaternion hingePrevRot3 = bone3.rotation;
            bone3.rotation = Quaternion.Lerp(hingePrevRot3, lookRot3, lerpWeight_IK2Override.value);
            
        }
        
    }
    

    public State GetState()
    {
        return _state;
    }

    public float GetStepFrac()
    {
        return _stepFrac;
    }


    /// <summary>
    /// Goes through SetState so exit handling runs, then zeroes the shared counters outright and
    /// restores the root joint's default local pose.
    /// </summary>
    public void Reset()
    {
        if (_state != State.ON_GROUND)
            SetState(State.ON_GROUND);
        _bossAnimInterface.legMovingCount = 0;
        _bossAnimInterface.legStep = 0;
        _canGrabPlayer = true;
        detachedFromBody = false;
        lerpWeight_IK.Start(1,0);
        jointList[0].localPosition = defaultPosTransform.localPosition;
        jointList[0].localRotation = defaultPosTransform.localRotation;
    }

    public void SetPlayerAttached()
    {
        _playerIsAttached = true;
        // The caught player is tracked at the last joint's parent.
        playerCaughtTransform = lastJointTransform.parent;
    }
    

    public void ResetAfterOnlyAttached()
    {
        _playerIsAttached = false;
    }

    /// <summary>
    /// Aligns the animated rig's root with this leg so the copied pose starts from the leg's own
    /// facing, then follows that animation.
    /// </summary>
    public void StartThrowAnimation()
    {
        _playerIsAttached = true;
        playerCaughtTransform = lastJointTransform.parent;
        if (followLastLeg)
        {
            _bossAnimInterface.animatedLastLegJoints[0].parent.rotation = this.transform.rotation;
        }
        else
        {
            _bossAnimInterface.animatedLegJoints[0].parent.rotation = this.transform.rotation;
        }
        _bossAnimInterface.PlayPlayerCaughtInLeg();
        SetState(State.FOLLOWING_ANIMATED_LEG);
    }

    /// <summary>
    /// Clears followLastLeg, so the next animated follow uses the regular joint set.
    /// </summary>
    public void ResetAfterThrowAnimation()
    {
        if (followLastLeg)
        {
            _bossAnimInterface.animatedLastLegJoints[0].parent.localRotation = Quaternion.identity;
        }
        else
        {
            _bossAnimInterface.animatedLegJoints[0].parent.localRotation = Quaternion.identity;
        }

        _bossAnimInterface.BossAI.bossBulletDashOrb.SetCaughtByBossFoot(false);
        _playerIsAttached = false;
        followLastLeg = false;
        SetState(State.ON_GROUND);
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the player carrying an orb counts, and not while the boss is dormant, has already
        // caught the player, or this leg holds the player. Because && binds tighter than ||, the
        // last test blocks only while attacking in the animated state.
        if (other != Globals.player.collider || Globals.player.GetCarriedOrb() == null || _bossAnimInterface.isDormant ||
            _bossAnimInterface.BossAI.BossCaughtPlayer || _playerIsAttached || _isAttacking && _state == State.FOLLOWING_ANIMATED_LEG) return;
        var orbParent = Globals.player.GetCarriedOrb().GetComponentInParent<BossBulletDashOrb>();
        if (orbParent == null || orbParent.IsCrashing) return;
        
        // A vulnerable leg is destroyed only by a dashing orb, and when it is the last leg only
        // after 0.42 seconds of continuous vulnerability. Failing that, nothing happens. A
        // non-vulnerable leg grabs the player if allowed.
        if(isVulnerable)
        {
            if (_bossAnimInterface.GetActiveLegCount() > 1 || timeIsVulnerable > 0.42f)
            {
                if(orbParent.IsDashing == false)
                    return;
                _bossAnimInterface.BossAI.FootDestroyed();
                isVulnerable = false;
            }
        }
        else if(_canGrabPlayer)
        {
            _bossAnimInterface.BossAI.LegCatchPlayer(this);
        }
    }

    public void SetCanGrabPlayer(bool state)
    {
        _canGrabPlayer = state;
    }

    /// <summary>
    /// Set and cleared through SetAttackStart and SetAttackEnd; while true in the animated state,
    /// it blocks trigger handling.
    /// </summary>
    public bool IsAttacking => _isAttacking;
    bool _isAttacking = false;
    
    public void SetAttackStart()
    {
        _isAttacking = true;
    }

    public void SetAttackEnd()
    {
        _isAttacking = false;

    }
}
