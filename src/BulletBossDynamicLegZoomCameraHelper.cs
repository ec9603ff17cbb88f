/*
 * Reshapes the bullet boss camera settings every frame from boss state and player distance. Start
 * records the base zoom and player-weight values of both damage settings and zeroes the arena
 * center offset. Update then lerps those values toward closer framing as a leg-stuck factor rises,
 * pushes a box modifier forward, tightens the battle zoom as the player nears the boss, and after
 * death slides the arena center back to its recorded offset. It also switches to the battle camera
 * 5.5 seconds after the boss stops being dormant.
 */
using Gameplay.Bosses.Bullet;
using UnityEngine;

public class BulletBossDynamicLegZoomCameraHelper : MonoBehaviour
{
    public BossBulletCameraHandler bossBulletCameraHandler;
    public Gameplay.Bosses.Bullet.BossBulletStateChase bulletBoss;
    public CameraBlendBoxTranslateFromPivot cameraBlendBoxTranslateFromPivot;
    public Transform cameraArenaCenter;

    float bossDamageMaxZoomStart;
    float bossDamageMinZoomStart;
    float playerWeightStart;

    float bossDamageMaxZoomStart_stilt;
    float bossDamageMinZoomStart_stilt;
    float playerWeightStart_stilt;
    
    Vector3 cameraActualCenterOffset;
    ExternalCameraBlendBoxModifier boxModifier;
    void Start()
    {
        // A modifier created and registered here; Update writes only its externalOffset, at the
        // end of each frame.
        boxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxTranslateFromPivot.AddExternalModifier(boxModifier);
        
        // Base values captured once, so each frame's lerps start from the authored settings
        // instead of compounding on earlier results.
        bossDamageMaxZoomStart = bossBulletCameraHandler.bossDamageCameraSettings.maxZoom;
        bossDamageMinZoomStart = bossBulletCameraHandler.bossDamageCameraSettings.minZoom;
        playerWeightStart = bossBulletCameraHandler.bossDamageCameraSettings.playerWeight;
        
        bossDamageMaxZoomStart_stilt = bossBulletCameraHandler.bossDamageCameraSettings_stilt.maxZoom;
        bossDamageMinZoomStart_stilt = bossBulletCameraHandler.bossDamageCameraSettings_stilt.minZoom;
        playerWeightStart_stilt = bossBulletCameraHandler.bossDamageCameraSettings_stilt.playerWeight;

        // Recorded, then zeroed, so the arena center sits on its parent until the boss dies.
        cameraActualCenterOffset = cameraArenaCenter.localPosition;
        cameraArenaCenter.localPosition = Vector3.zero;
    }

    float legStuckFrac = 0;
    Vector3 legStuckPos;
    float deadTimer = 0;
    float activeTimer = 0;
    bool blendToCombat = false;
    void Update()
    {
        // blendToCombat latches, so the battle transition is requested only once.
        if (!bulletBoss.animInterface.isDormant && !blendToCombat)
        {
            activeTimer += Time.deltaTime;
            if (activeTimer > 5.5f)
            {
                bossBulletCameraHandler.TransitionToBattleCamera(8f);
                blendToCombat = true;
            }
        }

        if (bulletBoss.animInterface.IsDead())
        {
            deadTimer += Time.deltaTime;
            float deadFrac = Mathf.InverseLerp(0, 4, deadTimer);
            // Returns the arena center to its recorded offset linearly over 4 seconds after death;
            // at 2 seconds it is halfway there.
            cameraArenaCenter.localPosition = cameraActualCenterOffset * deadFrac;
        }
        
        
        
        float dist = Vector3.Distance(Globals.player.transform.position, bulletBoss.transform.position);
        // 0 when the player is 40 or more units from the boss and 1 within 10, so zoom goes from
        // 7.3 to 5.5; at 25 units it is 6.4.
        float battleZoomFrac = Mathf.InverseLerp(40, 10, dist);
        bossBulletCameraHandler.battleCameraSettings.maxZoom = 7.3f - 1.8f * battleZoomFrac;
        bossBulletCameraHandler.battleCameraSettings.minZoom = 7.3f - 1.8f * battleZoomFrac;
        // Eases in over 2 seconds while a leg is stuck, and out over 4 seconds otherwise. It holds
        // while the boss is dead and the orb has not yet slammed.
        if (bulletBoss.animInterface.ObvalorIsLegStuck())
        {
            // The stuck position is kept after the leg frees, so the distance below still measures
            // to it.
            legStuckPos = bulletBoss.animInterface.GetPosOfStuckLeg();
            legStuckFrac = Mathf.MoveTowards(legStuckFrac,1, Time.deltaTime * 0.5f);
        }
        else if(!bulletBoss.animInterface.IsDead() || bulletBoss.animInterface.IsDeadAndOrbHasSlammed())
            legStuckFrac = Mathf.MoveTowards(legStuckFrac, 0,Time.deltaTime * .25f);
            
        float dis = Vector3.Distance(Globals.player.transform.position, legStuckPos);
        // 1 within 2 units of the stuck leg and 0 at 45 or more; death forces it to 1.
        float frac = Mathf.InverseLerp(45, 2, dis);
        if (bulletBoss.animInterface.IsDead())
            frac = 1;
        float finalFracZoom = frac * legStuckFrac;
        
        // At full factor, the standard zoom drops by 2.4 and the stilt zoom by 1.0, while player
        // weight moves to 0.9 and 0.7.
        bossBulletCameraHandler.bossDamageCameraSettings.maxZoom = Mathf.Lerp(bossDamageMaxZoomStart,bossDamageMaxZoomStart - 2.4f,finalFracZoom);
        bossBulletCameraHandler.bossDamageCameraSettings.minZoom = Mathf.Lerp(bossDamageMinZoomStart,bossDamageMinZoomStart - 2.4f,finalFracZoom);
        
        bossBulletCameraHandler.bossDamageCameraSettings_stilt.maxZoom = Mathf.Lerp(bossDamageMaxZoomStart_stilt,bossDamageMaxZoomStart_stilt - 1.0f,finalFracZoom);
        bossBulletCameraHandler.bossDamageCameraSettings_stilt.minZoom = Mathf.Lerp(bossDamageMinZoomStart_stilt,bossDamageMinZoomStart_stilt - 1.0f,finalFracZoom);
        
        
        bossBulletCameraHandler.bossDamageCameraSettings.playerWeight = Mathf.Lerp(playerWeightStart,0.9f,finalFracZoom);
        bossBulletCameraHandler.bossDamageCameraSettings_stilt.playerWeight = Mathf.Lerp(playerWeightStart_stilt,0.7f,finalFracZoom);

        float zoomOutValue = 4;
        // With one active leg or none, the box is pushed 6 units forward instead of 4, still
        // scaled by the same factor.
        if (bulletBoss.animInterface.GetActiveLegCount() <= 1)
            zoomOutValue = 6;
        boxModifier.externalOffset = Vector3.forward * zoomOutValue * finalFracZoom;
    }
}
