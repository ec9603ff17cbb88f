/*
 * Each frame, enables the listed colliders while the player carries an orb and disables them while
 * it does not. It touches them only when that state changes.
 */
using UnityEngine;

public class SafetyFenceCollider : MonoBehaviour
{
    public Collider[] colliders;
    /// <summary>
    /// Starts true, so on the first frame without an orb every collider is switched off.
    /// </summary>
    private bool collidersActive = true;

    void Update()
    {
        if (!collidersActive && Globals.player.GetCarriedOrb() != null)
        {
            collidersActive = true;
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = true;
            }
        }

        if (collidersActive && Globals.player.GetCarriedOrb() == null)
        {
            collidersActive = false;
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }
        }
    }
}
