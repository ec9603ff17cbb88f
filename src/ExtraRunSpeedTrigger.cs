/*
 * Trigger volume that tells the player's PlayerRunSpeedModifier when the player's collider enters
 * or leaves, passing itself so its maxSpeedoffset can be read.
 */
using UnityEngine;

public class ExtraRunSpeedTrigger : MonoBehaviour {
    public float maxSpeedoffset = 1;

    void OnTriggerEnter(Collider other) {
        if (other == Globals.player.collider) {
            Globals.player.GetComponentNoAlloc<PlayerRunSpeedModifier>().EnterExtraMaxSpeedTrigger(this);
        }
    }

    void OnTriggerExit(Collider other) {
        if (other == Globals.player.collider) {
            Globals.player.GetComponentNoAlloc<PlayerRunSpeedModifier>().ExitMaxSpeedTrigger(this);
        }
    }
}
