/*
 * Tracks up to five bullets inside a trigger volume. Each frame it nudges them sideways toward a
 * target transform's position. It can also scale their flight speed while the bullet and the
 * player are in different universes. OnTriggerEnter puts each bullet into a free slot of the
 * shared bulletsInsideTrigger array, and Update reads and prunes that array. OnTriggerExit clears
 * the slot and, unless permaChangeSpeed is set, restores a speed scale of 1. The array exists only
 * after Start allocates it.
 */
using UnityEngine;

public class BulletCheatTrigger : MonoBehaviour
{
    public float translationSpeed = 0.5f;

    public float speedAdjustScale = 0.8f;

    public Transform translateToThisTransform;

    public bool translateX;

    public bool translateY;

    public bool translateZ;

    public bool slowDownBulletIfPlayerNoInSameWorld;

    public bool resetTimeoutTimer;

    public bool permaChangeSpeed;

    /// <summary>
    /// Fixed capacity of five slots, where a null entry is a free slot. A sixth overlapping bullet
    /// finds no free slot and is not tracked.
    /// </summary>
    private Gameplay.Bullet[] bulletsInsideTrigger;

    private void Start()
    {
        bulletsInsideTrigger = new Gameplay.Bullet[5];
    }

    private void Update()
    {
        if ((bool)translateToThisTransform)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                Gameplay.Bullet bullet = bulletsInsideTrigger[i];

                if (!(bullet == null))
                {
                    // Idle bullets are dropped from their slot here, so a bullet that goes idle
                    // frees its place even before any exit event.
                    if (bullet.IsInIdleState())
                    {
                        bulletsInsideTrigger[i] = null;
                    }
                    else
                    {
                        Vector3 currentDirection = bullet.GetCurrentDirection();

                        // X is corrected only when the bullet travels mostly along Z (|z| > 0.8),
                        // so only the sideways axis is pulled toward the target. The step is
                        // min(gap, speed × deltaTime) in the gap's direction. With speed 0.5 and
                        // deltaTime 0.02 the step is 0.01, and a remaining gap of 0.004 is closed
                        // exactly without overshoot.
                        if (translateX && Mathf.Abs(currentDirection.z) > 0.8f)
                        {
                            Vector3 bulletPosition = bullet.transform.position;
                            float gap = translateToThisTransform.position.x - bulletPosition.x;
                            float gapDistance = Mathf.Abs(gap);
                            bulletPosition.x += Mathf.Sign(gap) * Mathf.Min(gapDistance, translationSpeed * Time.deltaTime);
                            bullet.transform.position = bulletPosition;
                        }
                        // Y has no direction check, so it is pulled toward the target's height
                        // whichever way the bullet flies.
                        if (translateY)
                        {
                            Vector3 bulletPosition = bullet.transform.position;
                            float gap = translateToThisTransform.position.y - bulletPosition.y;
                            float gapDistance = Mathf.Abs(gap);
                            bulletPosition.y += Mathf.Sign(gap) * Mathf.Min(gapDistance, translationSpeed * Time.deltaTime);
                            bullet.transform.position = bulletPosition;
                        }
                        // Z is corrected only for bullets moving mostly along X, mirroring the X
                        // case above.
                        if (translateZ && Mathf.Abs(currentDirection.x) > 0.8f)
                        {
                            Vector3 bulletPosition = bullet.transform.position;
                            float gap = translateToThisTransform.position.z - bulletPosition.z;
                            float gapDistance = Mathf.Abs(gap);
                            bulletPosition.z += Mathf.Sign(gap) * Mathf.Min(gapDistance, translationSpeed * Time.deltaTime);
                            bullet.transform.position = bulletPosition;
                        }
                    }
                }
            }
        }

        // Does player exist in the same universe as bullet?
        if (slowDownBulletIfPlayerNoInSameWorld)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                var bullet = bulletsInsideTrigger[i];

                if (bullet == null) continue;

                var bulletUniverse = bullet.GetCurrentUniverse();
                var playerUniverse = Globals.warpManager.GetCurrentUniverse();

                // Speed is scaled only while the universes differ and no warp is running. The
                // scale is re-applied every frame and is not reset here when the universes match
                // again.
                if (bulletUniverse != playerUniverse && !Globals.warpManager.IsWarpActive())
                {
                    bullet.SetDynamicFlySpeedScale(speedAdjustScale);
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Gameplay.Bullet bulletFromCollider = Globals.bulletAbility.GetBulletFromCollider(other);
        if ((bool)bulletFromCollider)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                // The first free slot takes the bullet and the method returns, so each enter event
                // fills at most one slot.
                if (bulletsInsideTrigger[i] == null)
                {
                    bulletsInsideTrigger[i] = bulletFromCollider;
                    
                    // Optionally restarts the bullet's flight timer as it enters.
                    if(resetTimeoutTimer)
                        bulletFromCollider.ResetFlyTimer();
                    return;
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Gameplay.Bullet bulletFromCollider = Globals.bulletAbility.GetBulletFromCollider(other);
        if ((bool)bulletFromCollider)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                if (bulletsInsideTrigger[i] == bulletFromCollider)
                {
                    // With permaChangeSpeed set, the scaled speed survives leaving the trigger.
                    if (slowDownBulletIfPlayerNoInSameWorld && !permaChangeSpeed)
                    {
                        bulletFromCollider.SetDynamicFlySpeedScale(1f);
                    }
                    bulletsInsideTrigger[i] = null;
                }
            }
        }
    }
}
