/*
 * Restores the area before the bullet boss. In the about-to-enter state, every amber pod is set
 * ready to move into the gun. After the boss is defeated, every pod is deactivated instead. Both
 * states disable the trigger that moves the lift back.
 */
using UnityEngine;

public class StateLoader_PreBulletBoss : MonoBehaviour
{
    public enum MyState
    {
        inital,
        aboutToEnterBossArena,
        bossDefeated
    }

    public Transform playerSpawnPos;
    public CameraBlendBox activeCameraAtPlayerSpawn;

    public GameObject liftMoveBackTrigger;

    [Space]
    public Bullet_AmberPod[] amberpods;
    [Space]
    public OrbContainer orbContainerBehindFence;

    public void LoadSceneState(MyState myState)
    {
        switch(myState)
        {
            default: break;
            case MyState.aboutToEnterBossArena:
                // An empty pods array skips this loop and only disables the trigger.
                for (int i = 0; i < amberpods.Length; i++)
                {
                    amberpods[i].SetLoad_ReadyToMoveIntoGun();
                }

                liftMoveBackTrigger.SetActive(false);

                break;

            case MyState.bossDefeated:

                for (int i = 0; i < amberpods.Length; i++)
                {
                    // Here the pods are switched off rather than set to a load state.
                    amberpods[i].gameObject.SetActive(false);
                }

                liftMoveBackTrigger.SetActive(false);

                break;
        }
    }
}
