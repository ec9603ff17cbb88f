/*
 * Fires an animator trigger when the player's collider enters, limited by a cooldown.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Serialization;

public class BeetlesTrigger : MonoBehaviour
{
    public Animator animator;
    public float    cooldown; //set to 0 for one-time use
    private float activationTime;

    private void OnTriggerEnter(Collider collider)
    {
        if (collider != Globals.player.collider)
            return;

        // With a cooldown, the trigger fires once time since load passes the last activation plus
        // the cooldown: activated at 12 with cooldown 5, it can fire again after 17.
        if ((cooldown > 0f && Time.timeSinceLevelLoad > (activationTime + cooldown)) || (cooldown <= 0f && activationTime <= 0f))
            ActivateBeetles();
    }

    private static int animPlay = Animator.StringToHash("Play");
    private void ActivateBeetles()
    {
        animator.SetTrigger(animPlay);
        activationTime = Time.timeSinceLevelLoad;
    }
}
