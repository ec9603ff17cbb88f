/*
 * Moves a value toward a target as a damped spring, using a closed-form step rather than
 * integrating forces. CalcDampedSpringMotionParams turns frequency, damping and timestep into four
 * coefficients, and UpdateDampedSpringMotion applies them to the offset from the target and the
 * velocity. SpringPosition and SpringRotation run one Spring per component of a target's position
 * or quaternion. They compute the coefficients once per frame and share them across all
 * components, moving their own transform either in Update or when ManualUpdate is called.
 */
using UnityEngine;

public class Spring
{
    /// <summary>
    /// Overwritten on every call to the Update overload that takes only target and deltaTime.
    /// </summary>
    private DampedSpringMotionParams _cachedParams;
    private Current _current;

    public float angularFrequency = 1.0f;
    public float dampingRatio = 1.0f;

    public Spring(float angularFrequency, float dampingRatio)
    {
        this.angularFrequency = angularFrequency;
        this.dampingRatio = dampingRatio;
        _cachedParams = new DampedSpringMotionParams();
        _current = new Current();
    }

    /// <summary>
    /// Recomputes the coefficients on every call. Callers stepping several springs with the same
    /// settings and timestep can compute them once and use the overload below.
    /// </summary>
    public float Update(float target, float deltaTime)
    {
        CalcDampedSpringMotionParams(out _cachedParams, deltaTime, angularFrequency, dampingRatio);
        return Update(_cachedParams, target, deltaTime);
    }

    /// <summary>
    /// The step length comes only from cachedParams, which must have been computed for the timestep
    /// being taken.
    /// </summary>
    public float Update(DampedSpringMotionParams cachedParams, float target, float deltaTime)
    {
        _current = UpdateDampedSpringMotion(_current, target, cachedParams);
        return _current.position;
    }

    /// <summary>
    /// Replaces the spring's state outright; velocity 0 makes it start at rest at position.
    /// </summary>
    public void SetCurrent(float position, float velocity)
    {
        _current.position = position;
        _current.velocity = velocity;
    }

    /// <summary>
    /// Negative inputs are clamped to 0 first. Damping 0 therefore lands in the under-damped branch
    /// with no decay, giving an endless oscillation.
    /// </summary>
    public static void CalcDampedSpringMotionParams(out DampedSpringMotionParams pOutParams, float deltaTime, float angularFrequency, float dampingRatio)
    {
        if (dampingRatio < 0) dampingRatio = 0;
        if (angularFrequency < 0) angularFrequency = 0;

        // no angular frequency: the spring does not move
        if (angularFrequency < 0.0001f)
        {
            // Identity coefficients: offset and velocity carry over unchanged.
            pOutParams.m_posPosCoef = 1;
            pOutParams.m_posVelCoef = 0;
            pOutParams.m_velPosCoef = 0;
            pOutParams.m_velVelCoef = 1;
            return;
        }

        // over-damped
        if (dampingRatio > 1.0001f)
        {
            float decay = -angularFrequency * dampingRatio;
            // The two real roots are decay minus and plus spread, both negative, so both
            // exponentials decay.
            float spread = angularFrequency * Mathf.Sqrt(dampingRatio * dampingRatio - 1);
            float rootA = decay - spread;
            float rootB = decay + spread;
            float expA = Mathf.Exp(rootA * deltaTime);
            float expB = Mathf.Exp(rootB * deltaTime);
            // The 1.0001 threshold keeps spread away from zero, where this division would blow up.
            // Ratios between 0.9999 and 1.0001 use the critical branch.
            float invTwoSpread = 1 / (2 * spread);
            float expAOverTwoSpread = expA * invTwoSpread;
            float expBOverTwoSpread = expB * invTwoSpread;
            float rootAExpAOverTwoSpread = rootA * expAOverTwoSpread;
            float rootBExpBOverTwoSpread = rootB * expBOverTwoSpread;

            pOutParams.m_posPosCoef = expAOverTwoSpread * rootB - rootBExpBOverTwoSpread + expB;
            pOutParams.m_posVelCoef = -expAOverTwoSpread + expBOverTwoSpread;
            pOutParams.m_velPosCoef = (rootAExpAOverTwoSpread - rootBExpBOverTwoSpread + expB) * rootB;
            pOutParams.m_velVelCoef = -rootAExpAOverTwoSpread + rootBExpBOverTwoSpread;
            return;
        }

        // under-damped
        if (dampingRatio < 0.9999f)
        {
            float decay = angularFrequency * dampingRatio;
            // The 0.9999 threshold keeps dampedFrequency above zero for the division below.
            float dampedFrequency = angularFrequency * Mathf.Sqrt(1 - dampingRatio * dampingRatio);
            float expTerm = Mathf.Exp(-decay * deltaTime);
            float cosTerm = Mathf.Cos(dampedFrequency * deltaTime);
            float sinTerm = Mathf.Sin(dampedFrequency * deltaTime);
            float invDampedFrequency = 1 / dampedFrequency;
            float expSin = expTerm * sinTerm;
            float expCos = expTerm * cosTerm;
            float expDecaySinOverFrequency = expTerm * decay * sinTerm * invDampedFrequency;

            pOutParams.m_posPosCoef = expCos + expDecaySinOverFrequency;
            pOutParams.m_posVelCoef = expSin * invDampedFrequency;
            pOutParams.m_velPosCoef = -expSin * dampedFrequency - decay * expDecaySinOverFrequency;
            pOutParams.m_velVelCoef = expCos - expDecaySinOverFrequency;
            return;
        }

        // critically damped
        float criticalExp = Mathf.Exp(-angularFrequency * deltaTime);
        // Worked example with frequency 1 and deltaTime 0.1: criticalExp is about 0.9048 and
        // timeExp about 0.0905. The coefficients come out near 0.9953, 0.0905, -0.0905 and 0.8143.
        float timeExp = deltaTime * criticalExp;
        float timeExpFrequency = timeExp * angularFrequency;

        pOutParams.m_posPosCoef = timeExpFrequency + criticalExp;
        pOutParams.m_posVelCoef = timeExp;
        pOutParams.m_velPosCoef = -angularFrequency * timeExpFrequency;
        pOutParams.m_velVelCoef = -timeExpFrequency + criticalExp;
    }

    /// <summary>
    /// Works on the offset from the target. It subtracts equilibriumPos, applies the coefficient
    /// matrix and adds the target back; velocity needs no shift. With position 5, target 3,
    /// velocity 0 and the critical coefficients above, the new position is about 4.99 and the
    /// velocity about -0.181.
    /// </summary>
    private Current UpdateDampedSpringMotion(Current current, float equilibriumPos, DampedSpringMotionParams motionParams)
    {
        float oldPosition = current.position - equilibriumPos;
        float oldVelocity = current.velocity;

        current.position = oldPosition * motionParams.m_posPosCoef + oldVelocity * motionParams.m_posVelCoef + equilibriumPos;
        current.velocity = oldPosition * motionParams.m_velPosCoef + oldVelocity * motionParams.m_velVelCoef;
        return current;
    }

    /// <summary>
    /// A struct, so UpdateDampedSpringMotion works on a copy and the caller must store the returned
    /// value.
    /// </summary>
    private struct Current
    {
        public float position;
        public float velocity;
    }

    /// <summary>
    /// A 2x2 matrix mapping old offset and velocity to new offset (posPos, posVel) and new velocity
    /// (velPos, velVel).
    /// </summary>
    public struct DampedSpringMotionParams
    {
        public float m_posPosCoef;
        public float m_posVelCoef;
        public float m_velPosCoef;
        public float m_velVelCoef;
    }
}

/// <summary>
/// Makes this transform trail targetTransform's position with three independent springs, one per
/// axis.
/// </summary>
public class SpringPosition : MonoBehaviour
{
    public float angularFrequency = 1.0f;
    public float dampingRatio = 1.0f;

    public Transform targetTransform;
    public bool updateManually;

    public Vector3 velocity { get; private set; }

    private Spring[] _springs = new Spring[3];
    private Spring.DampedSpringMotionParams _cachedParams;

    /// <summary>
    /// Requires targetTransform to be set. The springs start at the target with zero velocity, and
    /// the first Evaluate moves this transform there.
    /// </summary>
    void Awake()
    {
        _cachedParams = new Spring.DampedSpringMotionParams();

        for (int i = 0; i < _springs.Length; i++)
        {
            _springs[i] = new Spring(angularFrequency, dampingRatio);
        }

        _springs[0].SetCurrent(targetTransform.position.x, 0);
        _springs[1].SetCurrent(targetTransform.position.y, 0);
        _springs[2].SetCurrent(targetTransform.position.z, 0);
    }

    void Update()
    {
        // With updateManually set, a caller must invoke ManualUpdate, once per frame, since each
        // step uses Time.deltaTime.
        if (updateManually) return;

        Evaluate();
    }

    public void SetCurrentToTarget()
    {
        _springs[0].SetCurrent(targetTransform.position.x, 0);
        _springs[1].SetCurrent(targetTransform.position.y, 0);
        _springs[2].SetCurrent(targetTransform.position.z, 0);
    }

    public void ManualUpdate()
    {
        Evaluate();
    }

    void Evaluate()
    {
        for (int i = 0; i < _springs.Length; i++)
        {
            // Keeps each spring's own settings in step with the inspector values, although the
            // step below uses the shared coefficients.
            _springs[i].angularFrequency = angularFrequency;
            _springs[i].dampingRatio = dampingRatio;
        }

        // Computed once per frame and shared by all three axes, since they use the same settings
        // and timestep.
        Spring.CalcDampedSpringMotionParams(out _cachedParams, Time.deltaTime, angularFrequency, dampingRatio);

        Vector3 currentPosition = new Vector3(_springs[0].Update(_cachedParams, targetTransform.position.x, Time.deltaTime),
            _springs[1].Update(_cachedParams, targetTransform.position.y, Time.deltaTime),
            _springs[2].Update(_cachedParams, targetTransform.position.z, Time.deltaTime));

        // Previous position minus new position, per frame and not divided by deltaTime. Moving
        // from (0,0,0) to (0,1,0) gives (0,-1,0).
        velocity = transform.position - currentPosition;

        transform.position = currentPosition;
    }
}

/// <summary>
/// Makes this transform trail targetTransform's rotation by springing the four quaternion
/// components x, y, z and w independently. The defaults (8, 0.2) are under-damped, so it overshoots
/// and wobbles.
/// </summary>
public class SpringRotation : MonoBehaviour
{
    public float angularFrequency = 8.0f;
    public float dampingRatio = 0.2f;

    public Transform targetTransform;
    public bool updateManually;

    public Vector3 velocity { get; private set; }

    private Spring[] _springs = new Spring[4];
    private Spring.DampedSpringMotionParams _cachedParams;

    void Awake()
    {
        _cachedParams = new Spring.DampedSpringMotionParams();

        for (int i = 0; i < _springs.Length; i++)
        {
            _springs[i] = new Spring(angularFrequency, dampingRatio);
        }

        // Starts each component spring at the target's matching quaternion component, at rest.
        _springs[0].SetCurrent(targetTransform.rotation.x, 0);
        _springs[1].SetCurrent(targetTransform.rotation.y, 0);
        _springs[2].SetCurrent(targetTransform.rotation.z, 0);
        _springs[3].SetCurrent(targetTransform.rotation.w, 0);
    }

    void Update()
    {
        if (updateManually) return;

        Evaluate();
    }

    public void SetCurrentToTarget()
    {
        _springs[0].SetCurrent(targetTransform.rotation.x, 0);
        _springs[1].SetCurrent(targetTransform.rotation.y, 0);
        _springs[2].SetCurrent(targetTransform.rotation.z, 0);
        _springs[3].SetCurrent(targetTransform.rotation.w, 0);
    }

    public void ManualUpdate()
    {
        Evaluate();
    }

    void Evaluate()
    {
        for (int i = 0; i < _springs.Length; i++)
        {
            _springs[i].angularFrequency = angularFrequency;
            _springs[i].dampingRatio = dampingRatio;
        }

        Spring.CalcDampedSpringMotionParams(out _cachedParams, Time.deltaTime, angularFrequency, dampingRatio);

        // Each component is sprung toward the target's matching component, and the four results
        // are combined into the new rotation.
        Quaternion currentRotation = new Quaternion(_springs[0].Update(
                _cachedParams, targetTransform.rotation.x, Time.deltaTime),
            _springs[1].Update(_cachedParams, targetTransform.rotation.y, Time.deltaTime),
            _springs[2].Update(_cachedParams, targetTransform.rotation.z, Time.deltaTime),
            _springs[3].Update(_cachedParams, targetTransform.rotation.w, Time.deltaTime));

        transform.rotation = currentRotation;
    }
}
