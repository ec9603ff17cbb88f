using UnityEngine;

/// <summary>
/// Turns the collider off while the level's dash orb is dashing and back on otherwise.
/// </summary>
public class BossBulletColliderActiveWhenOnGround : MonoBehaviour
{
    public Gameplay.Bosses.Bullet.BossBulletLevelHandler levelHandler;
    public Collider thisCollider;
    // Start is called before the first frame update
    void Start()
    {
        if (levelHandler == null)
        {
            // Falls back to a handler on a parent when none was assigned.
            levelHandler = GetComponentInParent<Gameplay.Bosses.Bullet.BossBulletLevelHandler>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (levelHandler == null)
        {
            return;
        }

        if (thisCollider == null)
        {
            return;
        }

        // Reads dashOrb every frame, so the handler must have one assigned.
        thisCollider.enabled = !levelHandler.dashOrb.IsDashing;
    }
}
