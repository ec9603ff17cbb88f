using UnityEngine;

public class CustomCam_UniverseBridgeWarpLiftCamLogic : MonoBehaviour
{
    public WarpOutSettings warpOutSettings;
    
    public CameraBlendBox leftBlendBox;
    public CameraBlendBox rightBlendBox;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so the blend box picked after the warp matches whichever side of this
        // object the warp settings are on.
        if (warpOutSettings.transform.position.x < transform.position.x)
        {
            warpOutSettings.customCameraBlendBoxActiveAfterWarp = leftBlendBox;
        }
        else
        {
            warpOutSettings.customCameraBlendBoxActiveAfterWarp = rightBlendBox;
        }
    }
}
