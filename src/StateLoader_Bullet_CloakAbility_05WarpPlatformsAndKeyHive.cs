/*
 * Restores the warp-platform and key-hive area. The arrived state marks the rotating lift complete
 * and disables its trigger. The finished state only removes the key barrier cluster and does not
 * repeat the arrived steps.
 */
using UnityEngine;

public class StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive : MonoBehaviour
{
    public enum MyState
    {
        inital,
        arrived,
        finished,
    }

    public Transform playerSpawnPos;
    public CameraBlendBox cameraBlendBox;
    [Space]
    public Transform playerSpawnPosKeyHive;
    public CameraBlendBox cameraBlendBoxKeyHive;
    public OrbContainer orbContainer;
    public GameObject liftTrigger;
    public RotatingLift rotatingLift;
    [Space]
    public KeyHiveWithAmber keyHiveWithAmber;
    public KeyBarrierCluster keyBarrierCluster;

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.arrived:
                rotatingLift.LoadCompleted();
                // Turning the trigger off after the lift load keeps the lift from being set off
                // again from its completed position.
                liftTrigger.SetActive(false);
                break;
            case MyState.finished:
                keyBarrierCluster.SetLoad_RemovedByKey();
                break;
        }
    }
}
