/*
 * Animates a set of child drones from a single 0–1 progress value, and also runs in the editor.
 * OnEnable either samples each child of _droneParent into _drones or keeps the stored samples.
 * Each sample holds the start pose, a forward travel distance, the outward direction from the mid
 * point and a ground normal. LateUpdate rebuilds every drone's position, rotation and emission
 * from those samples, two rise transforms and the animation curves. OnDisable puts the sampled
 * rotations back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IntroSequenceDrones : MonoBehaviour {

    [SerializeField] private Transform _droneParent;
    [SerializeField] private Transform _riseTransform;
    [SerializeField] private Transform _riseTransform2;
    [SerializeField] private Transform _droneMidPosTransform;
    [SerializeField] private AnimationCurve _droneOffsetCurve;
    [SerializeField] private AnimationCurve _droneRotateCurve;
    [SerializeField] private AnimationCurve _droneRotateToDirCurve;
    [SerializeField] private AnimationCurve _droneXYMultiplierCurve;
    [SerializeField] private AnimationCurve _droneZCompensateCurve;
    [SerializeField] float _scatterSpread;
    [SerializeField] bool _useEmission;
    [SerializeField] float _emissionStrength;

    [SerializeField] bool visibleInEditor;
    [SerializeField] bool resampleOnEnable;

    [Range(0f, 1f)]
    public float progress;

    [System.Serializable]
    public class Drone
    {
        public Transform transform;
        public Quaternion startRotation;
        public Vector3 startPosition;
        public Vector3 localStartPosition;
        public Vector3 startUpVector;
        public float startOffset;
        public float moveDist;
        public Vector3 moveDir;
        public MeshRenderer renderer;
    }
    /// <summary>
    /// Serialized so the sampled data survives without resampling; entry 0 is a placeholder and
    /// every loop starts at 1.
    /// </summary>
    public Drone[] _drones;

    private MaterialPropertyBlock _materialBlock;

    void OnEnable()
    {
        dronMidPos = _droneMidPosTransform.position;
        if (resampleOnEnable)
        {
            // GetComponentsInChildren also returns _droneParent's own Transform first, which is
            // why slot 0 only gets an empty Drone.
            Transform[] child = _droneParent.GetComponentsInChildren<Transform>();
            _drones = new Drone[child.Length];

            _drones[0] = new Drone();

            for (int i = 1; i < _drones.Length; i++)
            {
                _drones[i] = new Drone();
                _drones[i].transform = child[i];
                _drones[i].startPosition = _drones[i].transform.position;
                _drones[i].localStartPosition = _drones[i].transform.localPosition;
                _drones[i].startRotation = _drones[i].transform.rotation;
                // Maps local z to a forward travel of 2 to 4 units: z=1 gives 0.5*2+2=3, z≤0 gives
                // 2 and z≥2 gives 4.
                _drones[i].moveDist = Mathf.InverseLerp(0, 2, _drones[i].localStartPosition.z) * 2 + 2;
                _drones[i].renderer = child[i].GetComponent<MeshRenderer>();

                // Outward direction in the XY plane only; a drone exactly at the mid point's XY
                // ends up with a zero vector.
                _drones[i].moveDir = _drones[i].startPosition - dronMidPos;
                _drones[i].moveDir.z = 0.0f;
                _drones[i].moveDir.Normalize();

                float length = (_drones[i].startPosition - dronMidPos).magnitude;
                _drones[i].startOffset = Mathf.InverseLerp(2.0f, 0.0f, length);

                RaycastHit hit;
                // Casts from 3 units above the drone down its own up axis; on a miss startUpVector
                // keeps its previous value, which is zero for a new Drone.
                if (Physics.Raycast(child[i].position + (child[i].up * 3.0f), -child[i].up, out hit, float.MaxValue))
                {
                    _drones[i].startUpVector = hit.normal;
                }
            }
        }
        else
        {
            for (int i = 1; i < _drones.Length; i++)
            {
                // Keeps the serialized samples and only resets rotations from startRotation.
                _drones[i].transform.localRotation = _drones[i].startRotation;
            }
        }

        // One block is shared by all drones; LateUpdate sets the emission value on it before each
        // SetPropertyBlock call.
        if (_materialBlock == null) _materialBlock = new MaterialPropertyBlock();
    }

    void OnDisable()
    {
        if (_drones != null)
        {
            for (int i = 1; i < _drones.Length; i++)
            {
                _drones[i].transform.rotation = _drones[i].startRotation;
            }
        }
    }

    static readonly int emissionId = Shader.PropertyToID("_Emission");

    /// <summary>
    /// Captured only in OnEnable, so moving _droneMidPosTransform later has no effect until the
    /// component is re-enabled.
    /// </summary>
    Vector3 dronMidPos;
    Vector3 risePos;
    float riseScaleX;

    Vector3 rise2Pos;
    float rise2ScaleX;


    void LateUpdate()
    {
        // In edit mode the drones only move while visibleInEditor is set.
        if(Application.isPlaying || visibleInEditor)
        {
            risePos = _riseTransform.position;
            riseScaleX = _riseTransform.localScale.x;

            rise2Pos = _riseTransform2.position;
            rise2ScaleX = _riseTransform2.localScale.x;


            for (int i = 1, c=_drones.Length; i < c; i++)
            {
                Drone drone = _drones[i];
                Vector3 dronePos = drone.transform.position;
                Vector3 dronToMidPos = dronePos - dronMidPos;
                Vector3 riseToDrone = risePos - dronePos;
                riseToDrone = _riseTransform.InverseTransformVector(riseToDrone);

                Vector3 rise2ToDrone = rise2Pos - dronePos;
                rise2ToDrone = _riseTransform2.InverseTransformVector(rise2ToDrone);

                float emissive1 = 0;
                float emissive2 = 0;
                // Glow only while the local z is positive; it is 1 on the rise's local z axis and
                // fades to 0 at |x| = its x scale. For example, scale 2 and |x| 0.5 give 0.75.
                if (riseToDrone.z > 0)
                {
                    emissive1 = Mathf.InverseLerp(riseScaleX, 0.0f, Mathf.Abs(riseToDrone.x));
                }

                if (rise2ToDrone.z > 0)
                {
                    emissive2 = Mathf.InverseLerp(rise2ScaleX, 0.0f, Mathf.Abs(rise2ToDrone.x));
                }

                // Pitches up to 45° as the combined glow grows (SmoothStep clamps the sum to
                // 0..1), plus a ±8° yaw wobble that varies with height.
                Quaternion rotToRise = drone.startRotation * Quaternion.Euler(45*Mathf.SmoothStep(0,1, emissive1+emissive2), Mathf.Sin(Time.time * 2 - dronePos.y) * 8, 0);

                // Per-drone delay: greater local z starts later. Progress 0.5 with z 0 gives 2 and
                // timeProg 0.5; progress 1, z 1 and spread 0.5 give 3 and timeProg 1.
                float uniProg = (progress * 2 - drone.localStartPosition.z*_scatterSpread)*2;


                float timeProg = Mathf.InverseLerp(1f, 3f, uniProg);

                // Only the z of this lerp is used below.
                Vector3 startPos = Vector3.Lerp(drone.startPosition, drone.startPosition + Vector3.forward * drone.moveDist, timeProg);
                Vector3 posOffset;

                float offset = _droneOffsetCurve.Evaluate(timeProg) *
                    _droneXYMultiplierCurve.Evaluate(drone.localStartPosition.z);

                Vector3 dir = (dronePos - dronMidPos);
                Vector3 moveDir = drone.moveDir;

                float dot = Vector3.Dot(moveDir, Vector3.up);
                float dot2 = 0.5f;
                // Directions within 60° of straight up are bent sideways. Blend runs 0..1 as dot
                // goes 0.5..1, and factor runs from 0.5 at 1.5 units to 1 at 4 units from the mid
                // point. A far drone is pushed toward (±1,0,0) and a near one toward (±0.5,0.5,0);
                // an x of exactly 0 takes the negative side.
                if(dot > dot2)
                {
                    float blend = Mathf.InverseLerp(dot2, 1.0f, dot);
                    Vector3 normalizedDir = dir;
                    float distance = normalizedDir.magnitude;
                    float factor = Mathf.InverseLerp(1.5f, 4.0f, distance) * 0.5f + 0.5f;
                    moveDir = Vector3.Lerp(moveDir, new Vector3( moveDir.x > 0? factor :-factor, 1.0f - factor, 0), blend);
                }

                dir.z = 0;
                dir = dir.normalized;

                // Adds up to half the offset of extra lift for drones lying above the mid point,
                // starting at 60° from vertical.
                float yY = Mathf.InverseLerp(0.5f, 1f, Mathf.Clamp01(Vector3.Dot(Vector3.up, dir)));

                Vector2 vec = new Vector2(moveDir.x, moveDir.y + yY * 0.5f) * offset; 

                posOffset = new Vector3(drone.startPosition.x + vec.x, drone.startPosition.y + vec.y, startPos.z + _droneZCompensateCurve.Evaluate(timeProg));


                // Final pull to the mid point's XY; it starts at timeProg 0.5 for z=0 and at 0.75
                // for z=1.
                float timeProg2 = Mathf.InverseLerp(0.5f+ drone.localStartPosition.z * 0.25f, 1.0f, timeProg);
                drone.transform.position = Vector3.Lerp(posOffset, new Vector3(dronMidPos.x, dronMidPos.y, posOffset.z), timeProg2);

                Quaternion lookRot = Quaternion.Euler(0, Mathf.Sin(Time.time * 20 + i*0.1f) * 12, 0);
                // Faces away from the mid point, using the position from before this frame's move.
                Quaternion rot = Quaternion.LookRotation((dronToMidPos).normalized, drone.startUpVector);

                float zRotProg = Mathf.InverseLerp(2, -2, drone.transform.localPosition.z);
                // Weight comes from uniProg, not timeProg, so this curve's keys lie on the
                // unclamped delay range.
                drone.transform.rotation = Quaternion.Slerp(rotToRise, rot * Quaternion.Euler(_droneRotateCurve.Evaluate(zRotProg), 0, 0) * lookRot , _droneRotateToDirCurve.Evaluate(uniProg));

                if (_useEmission)
                {
                    _materialBlock.SetFloat(emissionId, Mathf.Max(emissive1, emissive2) * _emissionStrength);
                }
                else
                {
                    _materialBlock.SetFloat(emissionId, 0.0f);
                }
                drone.renderer.SetPropertyBlock(_materialBlock);
            }
        }
    }
}
