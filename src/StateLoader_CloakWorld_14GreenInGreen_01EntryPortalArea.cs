/*
 * Restores the green-in-green entry area to one of three states. portalOpened moves the key
 * barrier up and finishes the pedestal, the multi-orb bridge and both container carriers.
 * ReachedKeyHive does all of that too, and first completes the stairs and the pressure plate.
 * inital leaves the scene unchanged.
 */
using UnityEngine;

public class StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea : MonoBehaviour
{
    public enum MyState
    {
        inital,
        portalOpened,
        ReachedKeyHive,
    }

    public Transform playerSpawn_greenInGreenStarted;
    public CameraBlendBox camBoxAtGreenInGreenStarted;
    public Ch1HUBMainPedestalAnimationLogic pedestalAnimationLogic;
    public KeyBarrierCluster keyBarrier;
    public MultiOrbBridge multiOrbBridge;
    public ContainerCarrier containerCarrier1;
    public ContainerCarrier containerCarrier2;
    public SlopeScaler stairs;
    public PressurePlateInteractive pressurePlateInteractive;

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.portalOpened:
                // Here the barrier is moved up rather than removed by key, as happens in other
                // loaders.
                keyBarrier.SetLoad_MovedUp();
                pedestalAnimationLogic.SetLoad_Finished();
                multiOrbBridge.LoadFinished();
                containerCarrier1.LoadFinished();
                containerCarrier2.LoadFinished();
                break;

            // This is a superset of portalOpened. The same five calls follow the stairs and the
            // plate.
            case MyState.ReachedKeyHive:
                stairs.LoadCompleted();
                pressurePlateInteractive.LoadCompleted();
                keyBarrier.SetLoad_MovedUp();
                pedestalAnimationLogic.SetLoad_Finished();
                multiOrbBridge.LoadFinished();
                containerCarrier1.LoadFinished();
                containerCarrier2.LoadFinished();
                break;
        }
    }
}
