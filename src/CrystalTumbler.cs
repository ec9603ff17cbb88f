/*
 * Spins each listed transform continuously around two random axes at a random speed chosen per
 * object.
 */
using UnityEngine;

public class CrystalTumbler : MonoBehaviour
{
    [SerializeField] Transform[] transforms;
    [SerializeField] float rotationSpeed = 45;
    [SerializeField, Range(0f, 1f)] float speedVariation;

    Vector3[] _axis1 = System.Array.Empty<Vector3>();
    Vector3[] _axis2 = System.Array.Empty<Vector3>();
    float[] _rotationSpeeds = System.Array.Empty<float>();

    void Awake()
    {
        // If placed in sleeper scene, sleep until all required scenes are loaded.
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        _axis1 = new Vector3[transforms.Length];
        _axis2 = new Vector3[transforms.Length];
        _rotationSpeeds = new float[transforms.Length];

        for (var i = 0; i < transforms.Length; i++)
        {
            _axis1[i] = Random.onUnitSphere;
            _axis2[i] = Random.onUnitSphere;
            // The speed is drawn within ±speedVariation of rotationSpeed. For example, 45 with 0.2
            // gives 36 to 54 degrees per second.
            _rotationSpeeds[i] = Random.Range(rotationSpeed - rotationSpeed * speedVariation, rotationSpeed + rotationSpeed * speedVariation);
        }
    }

    void Update()
    {
        for (var i = 0; i < transforms.Length; i++)
        {
            var angle1 = _rotationSpeeds[i] * Time.deltaTime;
            // The second axis turns at 0.73 of the first. The combined step is appended to the
            // local rotation every frame, so the object tumbles rather than turning about one
            // axis.
            var angle2 = angle1 * 0.73f;
            transforms[i].localRotation *= Quaternion.AngleAxis(angle1, _axis1[i]) * Quaternion.AngleAxis(angle2, _axis2[i]);
        }
    }
}
