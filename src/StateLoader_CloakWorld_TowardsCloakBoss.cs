/*
 * Restores the path toward the cloak boss through three cumulative states. platformRotated
 * finishes the rotating platform. bossDefeated adds the boss-defeated call on the orb-powered
 * bridge. finishedWithKeyBarrierRemoved also removes the key barrier cluster. Start has an empty
 * body.
 */
using UnityEngine;

public class StateLoader_CloakWorld_TowardsCloakBoss : MonoBehaviour
{
    public enum MyState
    {
        inital,
        platformRotated,
        bossDefeated,
        finishedWithKeyBarrierRemoved,
    }

    public Transform playerSpawnPos;
    public WarpPoint warpPoint;
    public Cloak_PullRotatingPlatform rotatingPlatform;
    public OrbContainer orbSwitch;
    public BossBridgePoweredByOrbs bossBridgePoweredByOrbs;
    public KeyBarrierCluster keyBarrierCluster;

    private void Start()
    {

    }

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.platformRotated:
                rotatingPlatform.LoadFinished();
                break;
            case MyState.bossDefeated:
                rotatingPlatform.LoadFinished();
                // This call is the same one used after either the cloak boss or the teleport boss
                // is defeated.
                bossBridgePoweredByOrbs.CloakOrTeleportBossDefeated();
                break;
            case MyState.finishedWithKeyBarrierRemoved:

                rotatingPlatform.LoadFinished();
                bossBridgePoweredByOrbs.CloakOrTeleportBossDefeated();
                keyBarrierCluster.SetLoad_RemovedByKey();
                break;
        }
    }
}
