/*
 * Shows or hides the BulletSwitch on this GameObject as the player moves through two trigger
 * volumes. Entering the first reveals the switch if the bullet ability is unlocked and the player
 * carries an orb. Leaving the second hides it while an orb is carried. Neither handler acts once
 * the switch is on or destroyed.
 */
using Gameplay;
using UnityEngine;
public class SunWorldBulletSwitchIntro : MonoBehaviour
{
    BulletSwitch bulletSwitch;
    public CollisionEvents triggerMoveUp = null;
    public CollisionEvents triggerExitMoveDown = null;

    void Start()
    {
        bulletSwitch = GetComponent<BulletSwitch>();
        triggerMoveUp.OnTriggerEnterEvent += TriggerMoveUp_OnTriggerEnterEvent;
        triggerExitMoveDown.OnTriggerExitEvent += TriggerExitMoveDown_OnTriggerExitEvent;
    }

    void TriggerMoveUp_OnTriggerEnterEvent(Collider coll)
    {
        if(bulletSwitch.IsSwitchOn() || bulletSwitch.IsSwitchDestroyed()) return;
        // Reveal is not repeated while already revealing, and not run after the switch has been
        // switched off.
        if(bulletSwitch.GetState() == BulletSwitch.State.Reveal || bulletSwitch.GetState() == BulletSwitch.State.SwitchedOff)
            return;
        if(coll == Globals.player.collider && Globals.bulletAbility.IsAbilityUnlocked() && Globals.player.GetCarriedOrb() != null)
            bulletSwitch.Reveal();
    }

    void TriggerExitMoveDown_OnTriggerExitEvent(Collider coll)
    {
        if(bulletSwitch.IsSwitchOn() || bulletSwitch.IsSwitchDestroyed())
            return;

        // Unlike the reveal, hiding does not check whether the bullet ability is unlocked.
        if(coll == Globals.player.collider && Globals.player.GetCarriedOrb() != null)
            bulletSwitch.Hide();
    }
}
