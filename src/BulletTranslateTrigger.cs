/*
 * Tracks up to five bullets in a trigger volume. While a target transform is set and any required
 * orb container holds an orb, it slides each non-idle bullet that flies roughly along the target's
 * forward axis toward the target's local x = 0 plane. OnTriggerEnter and OnTriggerExit fill and
 * clear slots in the shared array, and Update reads it. A linked bullet switch deactivates the
 * whole GameObject when it fires, which stops all of this.
 */
using Gameplay;
using UnityEngine;

public class BulletTranslateTrigger : MonoBehaviour
{
    public float translationSpeed = 0.5f;

    public bool bothForwardAndBackwards = true;

    public Transform translateToThisTransform;

    public BulletSwitch disableWhenBulletSwitchHit;
    
    public OrbContainer requireOrbContainer;

    /// <summary>
    /// Five slots, with null meaning free; bullets beyond five are not tracked.
    /// </summary>
    private Bullet[] bulletsInsideTrigger;

    private void Start()
    {
        bulletsInsideTrigger = new Bullet[5];
        if ((bool)disableWhenBulletSwitchHit)
        {
            // Subscribed once in Start; the handler only deactivates this object.
            disableWhenBulletSwitchHit.switchActivated += DisableWhenBulletSwitchHit_switchActivated;
        }
    }

    private void DisableWhenBulletSwitchHit_switchActivated()
    {
        base.gameObject.SetActive(false);
    }

    private void Update()
    {
        if ((bool)translateToThisTransform)
        {
            // With no container assigned, the pull is always on; with one assigned, it runs only
            // while GetOrb returns an orb.
            if (requireOrbContainer == null ||
                requireOrbContainer.GetOrb() != null)
            {
                for (int i = 0; i < bulletsInsideTrigger.Length; i++)
                {
                    Bullet bullet = bulletsInsideTrigger[i];
                    if (bullet == null)
                    {
                        continue;
                    }
                    if (bullet.IsInIdleState())
                    {
                        bulletsInsideTrigger[i] = null;
                    }
                    else
                    {
                        Vector3 currentDirection = bullet.GetCurrentDirection();

                        // A dot above 0.8 means the bullet flies within about 37 degrees of the
                        // target's forward. With bothForwardAndBackwards, the absolute value also
                        // admits bullets flying the opposite way.
                        float dot = Vector3.Dot(translateToThisTransform.forward, currentDirection.normalized);
                        if (bothForwardAndBackwards)
                        {
                            dot = Mathf.Abs(dot);
                        }
                        if (dot > 0.8f)
                        {
                            // Working in the target's local space moves the bullet only along the
                            // target's local x and leaves its progress along forward untouched.
                            // MoveTowards caps each step at translationSpeed × deltaTime and never
                            // overshoots 0. Because the matrices include scale, that speed is in
                            // the target's local units.
                            Vector3 localPosition = translateToThisTransform.worldToLocalMatrix.MultiplyPoint(
                                bullet.transform.position);
                            localPosition.x = Mathf.MoveTowards(localPosition.x, 0.0f,
                                translationSpeed * Time.deltaTime);
                            Vector3 vector =
                                translateToThisTransform.localToWorldMatrix.MultiplyPoint(localPosition);
                            bullet.transform.position = vector;
                        }
                    }
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Bullet bulletFromCollider = Globals.bulletAbility.GetBulletFromCollider(other);
        if ((bool)bulletFromCollider)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                if (bulletsInsideTrigger[i] == null)
                {
                    bulletsInsideTrigger[i] = bulletFromCollider;
                    return;
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Bullet bulletFromCollider = Globals.bulletAbility.GetBulletFromCollider(other);
        if ((bool)bulletFromCollider)
        {
            for (int i = 0; i < bulletsInsideTrigger.Length; i++)
            {
                if (bulletsInsideTrigger[i] == bulletFromCollider)
                {
                    bulletsInsideTrigger[i] = null;
                }
            }
        }
    }
}
