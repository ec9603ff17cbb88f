/*
 * On the player's first entry, sends the lift back to its other target and multiplies its pathTime
 * by 1.5 if its pressure plate is locked. Either way, it flags the world state loader with
 * SetStolenByMegaPuzzle and shuts down the end-of-chapter music machine.
 */
using UnityEngine;

public class Bullet_LiftMoveBackAtPreBossTrigger : MonoBehaviour
{
    public Lift lift;

    bool triggered;
    void OnTriggerEnter(Collider other)
    {
        if (triggered)
            return;

        if (other == Globals.player.collider)
        {

            triggered = true;
            if (lift.pressurePlateInteractive.GetIsLocked())
            {
                lift.GoToOtherTarget();
                lift.pathTime *= 1.5f;
            }

            Universe.GetUniverseInParent(this).GetComponentNoAlloc<StateLoader_BulletWorld>().SetStolenByMegaPuzzle();
            AudioGlobals.instance.musicEndOfChapterMachine.Shutdown();
        }

    }
}
