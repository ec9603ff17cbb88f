/*
 * Each frame writes the camera-to-player distance to a global audio parameter, mapped from
 * minDistance..maxDistance into 0..1, or -1 when Start found no camera.
 */
using FMODUnity;
using UnityEngine;

public class AudioPlayerDistance : MonoBehaviour
{
    Camera mainCamera;
    [Space]
    public float minDistance;
    public float maxDistance;

    [Space]
    [ParamRef]
    public string distanceToPlayerParameter;
    AudioParameterGlobal distanceGlobalParam;

    [Header("Debug")]
    [ReadOnly, SerializeField]
    private float distance;
    [ReadOnly, SerializeField]
    private float distanceNormalized;

    void Start()
    {
        mainCamera = Globals.cameraScript.GetComponent<Camera>();

        var audioSystem = AudioGlobals.instance.system;
        distanceGlobalParam = audioSystem.GetGlobalParameter(distanceToPlayerParameter);
    }
    
    void Update()
    {
        if(mainCamera != null)
        {
            distance = Vector3.Distance(mainCamera.transform.position, Globals.player.transform.position);

            float range = maxDistance - minDistance;
            // Clamping before scaling keeps the result within 0..1. With min 5 and max 25, a
            // distance of 15 gives (15-5)/20 = 0.5, and a distance of 40 gives 1.
            distanceNormalized = (Mathf.Clamp(distance, minDistance, maxDistance) - minDistance) / range;
            distanceGlobalParam.Set(distanceNormalized);
        }
        else
        {
            // -1 lies outside the normal 0..1 range.
            distanceGlobalParam.Set(-1);
        }
    }
}
