/*
 * Drives a camera pivot's forward offset and zoom during the bullet boss chase, once the player
 * enters the enable trigger; the reset trigger zeroes the offset and turns the helper off again.
 * Each enabled frame it checks the boss's death state. After death, a timer ramps the pull-back in
 * between 3.5 and 8 seconds. Once the orb has slammed, a second timer fades the effect out over 4
 * seconds. The result is also scaled by how far the player is along the pivot's local z.
 */
using UnityEngine;

public class BulletBossCameraHelper : MonoBehaviour
{
    public CameraBlendBoxTranslateFromPivot camPivot;
    public Gameplay.Bosses.Bullet.BossBulletStateChase bulletBoss;
    public CollisionEvents triggerReset;
    public CollisionEvents triggerEnable;
            
    /// <summary>
    /// Pivot z offset as authored, read once in Start before either trigger or Update changes it.
    /// </summary>
    float startPivotOffsetZ;
    bool camIsEnabled = false;
    bool fadeOutThisHelper = false;
    float fadeOutTimer = 0;
    bool bossIsDead = false;
    float bossIsDeadTimer = 0;

    bool fadeOutDeadHelper = false;
    float fadeOutDeadTimer = 0;
    
    void Start()
    {
        startPivotOffsetZ = camPivot.translateOffset.z;
        triggerReset.OnTriggerEnterEvent += TriggerReset_OnTriggerEnterEvent;
        triggerEnable.OnTriggerEnterEvent += TriggerEnable_OnTriggerEnterEvent;
    }

    private void TriggerEnable_OnTriggerEnterEvent(Collider coll)
    {
        // Only the player's own collider counts; anything else entering the trigger is ignored.
        if (coll == Globals.player.collider)
            camIsEnabled = true;
    }

    private void TriggerReset_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            camPivot.translateOffset.z = 0;
            camIsEnabled = false;
        }
    }
    
    public void FadeOutHelper()
    {
        fadeOutThisHelper = true;
    }

    void Update()
    {
        if (camIsEnabled)
        {
            if (fadeOutThisHelper)
            {
                fadeOutTimer -= Time.deltaTime;
                fadeOutTimer = Mathf.Clamp(fadeOutTimer, 0,3);
            }
            float f = Mathf.InverseLerp(3,0, fadeOutTimer);   
            
            if (!bossIsDead)
            {
                camPivot.translateOffset.z = Mathf.MoveTowards(camPivot.translateOffset.z, startPivotOffsetZ, Time.deltaTime * 4); 
                camPivot.translateOffset.z *= f;
            }


            if (bulletBoss.animInterface.IsDead())
                bossIsDead = true;

            if (bossIsDead)
                bossIsDeadTimer += Time.deltaTime;
                
            // Stays 0 until 3.5 seconds after death, then rises linearly to 1 at 8 seconds; for
            // example, 5.75 seconds gives 0.5.
            float deadFrac = Mathf.InverseLerp(3.5f, 8, bossIsDeadTimer);
          

            if (bulletBoss.animInterface.IsDeadAndOrbHasSlammed())
            {
                // Latched, so the fade keeps running even if the slam check later returns false.
                fadeOutDeadHelper = true;
            }
            
            if (fadeOutDeadHelper)
            {
                fadeOutDeadTimer += Time.deltaTime;   
            }
            // 1 when the slam fade starts, falling to 0 after 4 seconds, which brings both the
            // offset and the zoom back to zero.
            float fadeOutDeadFrac = Mathf.InverseLerp(4, 0, fadeOutDeadTimer);               
            
            
            
            // Player position in the pivot's local space: z of 10 or less gives 0, 40 or more
            // gives 1, and 25 gives 0.5.
            float playerZDis = Mathf.InverseLerp(10f, 40f, camPivot.pivot.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z);
            // All three factors multiply, so the full -18 pull-back and zoom of 3 need each factor
            // at 1; this assignment is what the pivot keeps for the frame.
            camPivot.translateOffset.z = -18 * deadFrac * playerZDis* fadeOutDeadFrac;
            camPivot.zoomOffset = 3 * deadFrac * playerZDis* fadeOutDeadFrac;
            
        }
    }
}
