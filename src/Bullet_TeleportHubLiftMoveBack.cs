/*
 * Update waits for the lift to move while its covered container holds an orb and the player
 * carries an orb. It then arms the move-back by disabling the unlock pressure plate and making the
 * cover auto-close when the orb is removed. After that, the player entering this trigger while the
 * container is empty sends the lift down once.
 */
using UnityEngine;

public class Bullet_TeleportHubLiftMoveBack : MonoBehaviour
{
    public RotatingLift rotatingLift;

    bool preparedToMoveBack;
    bool moveBackStarted;
    void Start()
    {
        
    }

    void OnTriggerEnter(Collider other)
    {
        if (moveBackStarted)
            return;

        if (other == Globals.player.collider)
        {
            if (preparedToMoveBack == true)
            {
                if (rotatingLift.orbContainerWithCover.orbContainer.GetOrb() == null)
                {
                    moveBackStarted = true;
                    rotatingLift.MoveDown();
                }

            }
        }
    }

    void Update()
    {
        if (moveBackStarted)
            return;

        if (rotatingLift.IsMoving() && rotatingLift.orbContainerWithCover.orbContainer.GetOrb() != null && Globals.player.GetCarriedOrb() != null)
        {
            // This re-runs on every frame the conditions hold, until the move-back starts.
            preparedToMoveBack = true;

            rotatingLift.DisableUnlockPressurePlate();
            rotatingLift.orbContainerWithCover.autoCloseWhenOrbRemoved = true;
        }
    }
}
