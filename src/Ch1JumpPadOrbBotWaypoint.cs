/*
 * Points an orb bot at a custom waypoint for 0.7 seconds after each charge jump. While the jump
 * button is in its jump state, it also turns the bot's orb pickup on or off depending on which
 * side of a reference transform the bot is on.
 */
using UnityEngine;

public class Ch1JumpPadOrbBotWaypoint : MonoBehaviour
{
    public Gameplay.OrbBot orbBot;
    public ChargeJumpButton chargeJumpButton;
    public Transform customJumpWaypoint;

    bool wayPointSet = false;
    public Transform disablePickupInJumpIfOrbBotPositiveOnThisX;
    private float timer;
    void Start()
    {
        // Jumped runs on each jump event and restarts the 0.7-second window.
        chargeJumpButton.jumpedEvent += Jumped;
    }

    void Jumped()
    {
        orbBot.customFollowTransform = customJumpWaypoint;
        wayPointSet = true;
        timer = 0;
    }

    void Update()
    {
        if (wayPointSet)
        {
            timer += Time.deltaTime;
            if (timer > 0.7f)
            {
                orbBot.customFollowTransform = null;
                wayPointSet = false;
            }
        }

        if (chargeJumpButton.GetJumpButtonState() == ChargeJumpButton.MyState.jump)
        {
            // Converts the bot's position into the reference transform's local space. A positive
            // local x disables pickup; zero or negative enables it.
            if (disablePickupInJumpIfOrbBotPositiveOnThisX.worldToLocalMatrix
                    .MultiplyPoint(orbBot.transform.position).x > 0)
            {
                orbBot.orbContainer.disablePickUp = true;
            }
            else
            {
                orbBot.orbContainer.disablePickUp = false;
            }
        }
    }
}
