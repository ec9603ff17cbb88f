/*
 * Animates one walking leg of the transporter. It decides when the foot steps, moves a ground
 * marker along an arced step, and places the IK target for three LimbIK solvers. Init builds the
 * solvers and must run before OnUpdate, which is called each frame with the movement input. Legs
 * share static fields: MOVING_COUNT counts legs mid-step and MOVE_EVEN flips when it returns to
 * zero, so legs whose even flag matches take their step while the other group waits. Ground height
 * comes from a downward raycast against the Water layer.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class TransporterLeg : MonoBehaviour
{
    private enum State
    {
        ON_GROUND,
        MOVING,
        FINISHED_STEP
    }

    /// <summary>
    /// Shared by all legs: the number now in MOVING, raised on entering MOVING and lowered on
    /// FINISHED_STEP.
    /// </summary>
    private static int MOVING_COUNT;

    /// <summary>
    /// Legs whose even equals this may start a step; it flips when the last moving leg finishes.
    /// </summary>
    private static bool MOVE_EVEN;

    [SerializeField]
    private State _state;

    public Transform[] ikEndJoints;

    public Transform[] ikTargets;

    public Transform groundTransform;

    public Transform ikPivotTransform;

    public Transform legRotateTransform;

    public AnimationCurve stepYCurve;

    public AnimationCurve afterStepYCurve;

    public AnimationCurve groundedYCurveLoop;

    public float groundedYCurveLoopDuration = 1f;

    /// <summary>
    /// Longest step in units; also scales the threshold that starts a step.
    /// </summary>
    private float _stepMaxDist = 1.5f;

    public bool even;

    public Vector3 bodyRotationVector;

    [Header("DEBUG")]
    public bool debug_showTargets;

    public Transform debug_stepStartTransform;

    public Transform debug_stepTargetTransform;

    private float _yTargetOffsetFromGround;

    private float _yGroundStart;

    private float _yOffset;

    private float _animatedYOffset;

    private float _groundY;

    private Vector3 _stepTargetPosition;

    private Vector3 _stepStartOffsetFromPivot;

    private Vector3 _stepStartTransporterPosition;

    private float _stepSpeed;

    private float[] _chainLengths;

    private float _stateTimer;

    private float _afterStepTimer;

    private float _moveTimeFrac;

    private float _inputFrac;

    private Vector3 _transporterDir;

    private Vector3 _myDir;

    private Vector3 _xzOffsetFromPivot;

    private Transform _transporterTransform;

    private LimbIK[] _limbIKs;

    [HideInInspector]
    public float groundYRelative;

    [HideInInspector]
    public float groundYAbsolute;

    [HideInInspector]
    public float rotAngleX;

    [HideInInspector]
    public float rotAngleZ;

    public void Init(Transform transporterTransform)
    {
        _transporterTransform = transporterTransform;
        // Horizontal offset from the first IK target to the pivot at rest; subtracted later so the
        // target keeps this offset.
        _xzOffsetFromPivot = ikPivotTransform.position - ikTargets[0].position;
        _xzOffsetFromPivot.y = 0f;
        // Default foot height above the ground marker; OnUpdate lowers it toward 4.1 as speed
        // rises.
        _yTargetOffsetFromGround = 4.376f;
        _yGroundStart = groundTransform.position.y;
        _chainLengths = new float[3];
        _limbIKs = new LimbIK[3];
        for (int i = 0; i < _limbIKs.Length; i++)
        {
            // Each chain is the end joint with its parent and grandparent, a two-segment limb.
            Transform[] bones = (new Transform[3]
            {
                ikEndJoints[i].parent.parent,
                ikEndJoints[i].parent,
                ikEndJoints[i]
            });
            LimbIK limbIK = base.gameObject.AddComponent<LimbIK>();
            limbIK.solver.SetChain(bones[0], bones[1], bones[2], base.transform);
            limbIK.solver.SetIKRotationWeight(0f);
            limbIK.solver.bendModifier = IKSolverLimb.BendModifier.Goal;
            // Child 0 of each target is the bend goal that sets the knee direction.
            limbIK.solver.bendGoal = ikTargets[i].GetChild(0);
            limbIK.solver.target = ikTargets[i];
            // Disabled so the solvers run only when UpdateIKSolvers steps them.
            limbIK.enabled = false;
            _limbIKs[i] = limbIK;
            float upperLength = Vector3.Distance(bones[0].position, bones[1].position);
            float lowerLength = Vector3.Distance(bones[1].position, bones[2].position);
            // Full reach of the chain; a target farther than this from the root forces a step.
            _chainLengths[i] = upperLength + lowerLength;
        }
        MeshRenderer[] componentsInChildren = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in componentsInChildren)
        {
            if (!meshRenderer.transform.name.Contains("Debug_"))
            {
                // Renderers named with Debug_ are left alone; the rest show only with
                // debug_showTargets.
                meshRenderer.enabled = debug_showTargets;
            }
        }
        // The ground marker moves to the transporter's parent, so it stays planted while the body
        // moves.
        groundTransform.parent = _transporterTransform.parent;
        InitPositions();
    }

    private void SetState(State newState)
    {
        _stateTimer = 0f;
        switch (newState)
        {
            case State.ON_GROUND:
                break;
            case State.MOVING:
                MOVING_COUNT++;
                _groundY = groundTransform.position.y;
                _stepStartOffsetFromPivot = ikPivotTransform.position - groundTransform.position;
                _stepStartOffsetFromPivot.y = 0f;
                _stepStartTransporterPosition = _transporterTransform.position;
                debug_stepStartTransform.position = _stepStartOffsetFromPivot;
                break;
            case State.FINISHED_STEP:
                MOVING_COUNT--;
                if (MOVING_COUNT == 0)
                {
                    MOVE_EVEN = !MOVE_EVEN;
                }
                _afterStepTimer = 0f;
                break;
        }
        _state = newState;
    }

    private void InitPositions()
    {
        // Casts 100 units down from 50 above the marker, against Water only; on a miss the marker
        // and ground values keep their old values.
        Vector3 origin = groundTransform.position + Vector3.up * 50f;
        RaycastHit hitInfo;
        if (Physics.Raycast(origin, Vector3.down, out hitInfo, 100f, LayerMask.GetMask("Water")))
        {
            groundYAbsolute = hitInfo.point.y;
            groundYRelative = hitInfo.point.y - _yGroundStart - 0.1635f;
            groundTransform.position = hitInfo.point;
        }
        _groundY = Mathf.Lerp(_groundY, groundYAbsolute, _moveTimeFrac);
        // The target sits 40% of the way from pivot to ground marker, shifted by the rest offset,
        // at foot height above the ground.
        Vector3 position = Vector3.Lerp(ikPivotTransform.position, groundTransform.position, 0.4f) - _xzOffsetFromPivot;
        position.y = groundTransform.position.y + _yTargetOffsetFromGround;
        ikTargets[0].position = position;
    }

    public void OnUpdate(Vector3 inputVector, float transporterMoveSpeed, bool startedFromStandStill)
    {
        // Direction updates only above the input threshold, so legs keep the last direction when
        // input stops, while _inputFrac eases to 0 at 2 per second.
        if (Globals.player.InputIsOverMoveThreshold())
        {
            _transporterDir = inputVector;
        }
        _inputFrac = Mathf.MoveTowards(_inputFrac, inputVector.magnitude, Time.deltaTime * 2f);
        _myDir = Vector3.MoveTowards(_myDir, _transporterDir, Time.deltaTime * 4f);
        // Pivot plus direction times up to _stepMaxDist, scaled by input strength; flattened to y
        // 0, with height added during the step.
        _stepTargetPosition = ikPivotTransform.position + _myDir * (_stepMaxDist * _inputFrac);
        _stepTargetPosition.y = 0f;
        debug_stepTargetTransform.position = _stepTargetPosition;
        _stateTimer += Time.deltaTime;
        Vector3 origin = groundTransform.position + Vector3.up * 50f;
        RaycastHit hitInfo;
        if (Physics.Raycast(origin, Vector3.down, out hitInfo, 100f, LayerMask.GetMask("Water")))
        {
            groundYAbsolute = hitInfo.point.y;
            groundYRelative = hitInfo.point.y - _yGroundStart - 0.1635f;
        }
        switch (_state)
        {
            case State.ON_GROUND:
                // A leg may start only while fewer than four legs are moving and it is its group's
                // turn.
                if (MOVING_COUNT < 4 && even == MOVE_EVEN)
                {
                    Vector3 offsetFromRest = ikPivotTransform.position - ikTargets[0].position - _xzOffsetFromPivot;
                    offsetFromRest.y = 0f;
                    float sqrMagnitude = offsetFromRest.sqrMagnitude;
                    // 1.5 × 1.5 × 0.1 = 0.225 squared units, so a drift of about 0.47 units from
                    // rest starts a step.
                    float stepThresholdSqr = _stepMaxDist * _stepMaxDist * 0.1f;
                    Vector3 targetFromRoot = ikTargets[0].position - _limbIKs[0].solver.bone1.transform.position;
                    // A step also starts from a standstill, or when the target is beyond the
                    // chain's reach.
                    if (startedFromStandStill || sqrMagnitude >= stepThresholdSqr || targetFromRoot.sqrMagnitude >= _chainLengths[0] * _chainLengths[0])
                    {
                        SetState(State.MOVING);
                        _stepSpeed = 5f;
                    }
                }
                break;
            case State.MOVING:
                {
                    // The start point follows the pivot by the offset taken at step start, so it
                    // moves with the body.
                    Vector3 stepStart = ikPivotTransform.position - _stepStartOffsetFromPivot;
                    stepStart.y = 0f;
                    debug_stepStartTransform.position = stepStart;
                    // At speed 5 a step lasts 0.2 seconds; height eases toward the ray's ground
                    // while stepYCurve adds the lift.
                    _moveTimeFrac = Mathf.Clamp01(_stateTimer * _stepSpeed);
                    Vector3 stepPosition = Vector3.Lerp(stepStart, _stepTargetPosition, Mathf.SmoothStep(0f, 1f, _moveTimeFrac));
                    _groundY = Mathf.Lerp(_groundY, groundYAbsolute, _moveTimeFrac);
                    groundTransform.position = stepPosition + new Vector3(0f, _groundY + stepYCurve.Evaluate(_moveTimeFrac));
                    // Clamp01 lets the fraction reach exactly 1, which ends the step.
                    if (_moveTimeFrac == 1f)
                    {
                        SetState(State.FINISHED_STEP);
                    }
                    break;
                }
            case State.FINISHED_STEP:
                // A finished leg waits until MOVE_EVEN flips, once no leg is moving, before it may
                // step again.
                if (even != MOVE_EVEN)
                {
                    SetState(State.ON_GROUND);
                }
                break;
        }
        if (_state != State.MOVING)
        {
            float transporterStepDist = Vector3.Distance(_stepStartTransporterPosition, _transporterTransform.position);
            // The bob after a step scales with how far the body moved since the step began: 0.5
            // with no movement, 1 at _stepMaxDist or more.
            float stepFrac = Mathf.InverseLerp(0f, _stepMaxDist, transporterStepDist);
            stepFrac = stepFrac * 0.5f + 0.5f;
            _afterStepTimer += Time.deltaTime;
            _animatedYOffset = afterStepYCurve.Evaluate(_afterStepTimer) * stepFrac;
            // A looping idle bob of groundedYCurveLoopDuration seconds is added on top.
            _animatedYOffset += groundedYCurveLoop.Evaluate(Mathf.Repeat(_afterStepTimer, groundedYCurveLoopDuration) / groundedYCurveLoopDuration);
        }
        // Foot height runs from 4.376 at speed 2 or less to 4.1 at 12 or more; speed 7 gives
        // 4.238.
        _yTargetOffsetFromGround = Mathf.Lerp(4.376f, 4.1f, Mathf.InverseLerp(2f, 12f, transporterMoveSpeed));
        Vector3 v = Vector3.Lerp(ikPivotTransform.position, groundTransform.position, 0.4f) - _xzOffsetFromPivot;
        v.y = groundTransform.position.y + _yTargetOffsetFromGround + _animatedYOffset;
        ikTargets[0].position = v;
    }

    /// <summary>
    /// Sets each solver's position weight and steps it by hand; at weight 0 the solvers are not
    /// updated.
    /// </summary>
    public void UpdateIKSolvers(float weight)
    {
        for (int i = 0; i < _limbIKs.Length; i++)
        {
            _limbIKs[i].solver.IKPositionWeight = weight;
            if (weight > 0f)
            {
                _limbIKs[i].solver.Update();
            }
        }
    }
}
