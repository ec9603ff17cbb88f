/*
 * Holds a group of amber pods back while the player is behind them, once the player has entered a
 * trigger. All pods are paused when none is more than one unit behind the player on z, and resumed
 * once one falls six units behind. When every pod has flown at least 72% of its path, all pods are
 * unpaused and the logic stops for good.
 */
using UnityEngine;

public class Bullet_AmberWaitLogic : MonoBehaviour
{
    public Bullet_AmberPod[] amberPods;
    public CollisionEvents enableWaitTriggerScript;

    bool waitLogicActive;
    bool finished;
    bool ambersPaused;
    void Start()
    {
        enableWaitTriggerScript.OnTriggerEnterEvent += EnableWaitTriggerScript_OnTriggerEnterEvent;
    }

    private void EnableWaitTriggerScript_OnTriggerEnterEvent(Collider coll)
    {
        if (finished)
            return;
        if (coll == Globals.player.collider)
            waitLogicActive = true;
    }

    void Update()
    {
        if (finished)
            return;

        if (waitLogicActive)
        {
            bool allWithinReach = true;
            for (int i = 0; i < amberPods.Length; i++)
            {
                // With an empty array this stays true, and the logic finishes at once.
                if (amberPods[i].GetFlyFrac() < .72f)
                    allWithinReach = false;
            }

            if (allWithinReach)
            {
                for (int i = 0; i < amberPods.Length; i++)
                {
                    amberPods[i].SetPaused(false);
                }
                finished = true;

                return;
            }

            Vector3 pos = Globals.player.transform.position;
            float minDist = float.MaxValue;
            for (int i = 0; i < amberPods.Length; i++)
            {
                // Smallest pod z minus player z. For example, pods at z 10 and 12 with the player
                // at 8 give 2, which causes a pause.
                minDist = Mathf.Min(minDist, amberPods[i].amberTransform.position.z - pos.z);
            }
            if (ambersPaused == false && minDist > -1)
            {
                for (int i = 0; i < amberPods.Length; i++)
                {
                    amberPods[i].SetPaused(true);
                }

                ambersPaused = true;
                return;
            }

            if (ambersPaused == true)
            {
                // The gap between -1 and -6 keeps the pods from toggling pause every frame near a
                // single threshold.
                if (minDist < -6)
                {
                    for (int i = 0; i < amberPods.Length; i++)
                    {
                        amberPods[i].SetPaused(false);
                    }

                    ambersPaused = false;
                }
            }
        }
    }
}
