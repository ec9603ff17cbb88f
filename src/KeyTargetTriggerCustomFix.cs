/*
 * When the player leaves this trigger with local z below -0.4, the linked trigger's blend time
 * drops to a tiny value; otherwise it gets back the value read in Start.
 */
using UnityEngine;

public class KeyTargetTriggerCustomFix : MonoBehaviour {
    public SetKeyTargetTrigger trigger;
    float originalBlendTime;
    
    void Start()
    {
        originalBlendTime = trigger.blendTime;
    }

    private void OnTriggerExit(Collider other) {
        if (other == Globals.player.collider) {
            var playerPos = Globals.player.transform.position;
            var newBlend = transform.InverseTransformPoint(playerPos).z < -0.4f
                ? 0.0001f
                : originalBlendTime;
            trigger.blendTime = newBlend;
        }
    }
}
