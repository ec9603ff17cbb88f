/*
 * Applies a chosen set of OrbBot changes when the selected kind of collider, player or bot, enters
 * this trigger. Each change is switched on by its own flag.
 */
using Gameplay;

using UnityEngine;

public class OrbBotChangeSettingsTrigger : MonoBehaviour
{
    public bool deactivateAfterTrigger;

    public OrbBot bot;

    public bool moveRobotWaypoint;

    public Transform newWaypointTransform;

    public bool setTrackTreshold;

    public float trackMinimumThreshold;

    public bool setRobotMoveSpeed;

    public float robotMoveSpeed;

    public bool setUseCustomWaypoint;

    public OrbBotTrigger triggeredBy;

    public enum OrbBotTrigger
    {
        Player,

        Bot
    }

    private void OnTriggerEnter(Collider other)
    {
        // A collider under the player counts only when triggeredBy is Player, and the same holds
        // for the bot.
        if (other.GetComponentInParent<Player>() != null && this.triggeredBy == OrbBotTrigger.Player)
        {
            this.DoTrigger();
            return;
        }
        if (other.GetComponentInParent<OrbBot>() != null && this.triggeredBy == OrbBotTrigger.Bot)
        {
            this.DoTrigger();
        }
    }

    private void DoTrigger()
    {
        if (this.setUseCustomWaypoint)
        {
            this.bot.customFollowTransform = this.newWaypointTransform;
        }
        // Moves the bot's current follow transform rather than replacing it.
        if (this.moveRobotWaypoint)
        {
            this.bot.customFollowTransform.position = this.newWaypointTransform.position;
        }
        // Deactivating here still lets the remaining steps of this call run.
        if (this.deactivateAfterTrigger)
        {
            base.gameObject.SetActive(false);
        }
        if (this.setTrackTreshold)
        {
            this.bot.trackMinimumThreshold = this.trackMinimumThreshold;
        }
        if (this.setRobotMoveSpeed)
        {
            // The second speed is always 2 less than the first, so 6 gives 6 and 4.
            this.bot.SetFollowSpeed(this.robotMoveSpeed, this.robotMoveSpeed - 2f);
        }
    }
}
