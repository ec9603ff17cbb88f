/*
 * Holds per-scene warp-out overrides: a Y distance to ground and a camera blend box for after the
 * warp. Start resolves the blend box from its GUID reference when no direct one is set.
 */
using UnityEngine;

public class WarpOutSettings : MonoBehaviour
{
    public float customYDistanceToGround;

    public CameraBlendBox customCameraBlendBoxActiveAfterWarp;
    public GuidReference customCameraBlendBoxActiveAfterWarp_ref;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        if (customCameraBlendBoxActiveAfterWarp == null && customCameraBlendBoxActiveAfterWarp_ref.gameObject != null)
        {
            customCameraBlendBoxActiveAfterWarp = customCameraBlendBoxActiveAfterWarp_ref.gameObject.GetComponentNoAlloc<CameraBlendBox>();
        }
    }
}
