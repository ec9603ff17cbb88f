/*
 * Drives camera tweaks for a puzzle built around an orb bot, a pipe and a carried orb. LateUpdate
 * eases the bot camera controller's maximum distance toward a target set by an enter/exit trigger,
 * and offsets it sideways by the bot's X position relative to a reference transform. Update runs
 * two latched stages that both write the translate pivot's externalOffset2. After the bot holds an
 * orb, it zooms in and, once the player carries an orb, pulls the camera back, fading that out
 * after a second trigger. While an orb has entered the pipe, it shifts the camera left until the
 * player walks fadeOutDist along this object's X axis.
 */
using Gameplay;
using UnityEngine;

public class CustomCam_BotAndCloakPuzzle : MonoBehaviour
{
    public PipeEntrance pipeEntrance;

    public float fadeOutDist = 22f;

    public CameraBlendBoxTranslateFromPivot cameraTransPivot;

    public Gameplay.OrbBot orbBot;

    public CollisionEvents increaseOrbBotTrackDistanceTrigger;

    public CollisionEvents triggerDisabledookDownFavor;

    public float camTranslateTime = 6f;

    private OrbBotCameraController customBotCameraLogic;

    private float targetBotTrackDistance = 28f;

    private bool downFavorDisabled;

    private bool lookLeftActive;

    private float camActiveTimer;

    private bool lookLeftTerminated;

    private bool orbBotReceivedOrbFromPipe;

    private float orbBotZoomTimer;

    public Transform customOverride_locX;

    private bool cloakOrbPickedUp;

    private float cloakPickedUpTimer;

    private float removeDownFavorTimer;

    private void Start()
    {
        triggerDisabledookDownFavor.OnTriggerEnterEvent += TriggerDisabledookDownFavor_OnTriggerEnterEvent;
        customBotCameraLogic = orbBot.GetComponent<OrbBotCameraController>();
        increaseOrbBotTrackDistanceTrigger.OnTriggerEnterEvent += IncreaseOrbBotTrackDistanceTrigger_OnTriggerEnterEvent;
        increaseOrbBotTrackDistanceTrigger.OnTriggerExitEvent += IncreaseOrbBotTrackDistanceTrigger_OnTriggerExitEvent;
    }

    private void IncreaseOrbBotTrackDistanceTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            targetBotTrackDistance = 35f;
        }
    }

    private void IncreaseOrbBotTrackDistanceTrigger_OnTriggerExitEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            targetBotTrackDistance = 28f;
        }
    }

    private void TriggerDisabledookDownFavor_OnTriggerEnterEvent(Collider coll)
    {
        if (!downFavorDisabled && cloakOrbPickedUp && coll == Globals.player.collider)
        {
            downFavorDisabled = true;
        }
    }

    private void LateUpdate()
    {
        // Moves at 3 units per second, so a switch from 28 to 35 takes about 2.3 seconds.
        customBotCameraLogic.camMaxDistance = Mathf.MoveTowards(customBotCameraLogic.camMaxDistance, targetBotTrackDistance, Time.deltaTime * 3f);
        float x = customOverride_locX.worldToLocalMatrix.MultiplyPoint(orbBot.transform.position).x;
        if (x > 0f)
        {
            // Bot local X from 0 to 20 maps to an offset of 0 to 2; at or left of the pivot the
            // offset is 0.
            float botSideFrac = Mathf.InverseLerp(0f, 20f, x);
            customBotCameraLogic.offsetX = botSideFrac * 2f;
        }
        else
        {
            customBotCameraLogic.offsetX = 0f;
        }
    }

    private void Update()
    {
        // Latches once the bot's container holds any orb; removing the orb later does not undo it.
        if (!orbBotReceivedOrbFromPipe && orbBot.orbContainer.GetOrb() != null)
        {
            orbBotReceivedOrbFromPipe = true;
        }
        if (orbBotReceivedOrbFromPipe)
        {
            orbBotZoomTimer += Time.deltaTime;
            // Zoom ramps to 0.5 over 3 seconds.
            cameraTransPivot.externalZoom2 = 0.5f * Mathf.InverseLerp(0f, 3f, orbBotZoomTimer);
            if (!cloakOrbPickedUp && Globals.player.GetCarriedOrb() != null)
            {
                cloakOrbPickedUp = true;
            }
            if (cloakOrbPickedUp)
            {
                if (downFavorDisabled)
                {
                    removeDownFavorTimer += Time.deltaTime;
                }
                cloakPickedUpTimer += Time.deltaTime;
                // A backward offset of 2 fades in over 2 seconds after pickup. It fades out over
                // 2.5 seconds once the down-favor trigger has fired, so 1.25 seconds after that
                // trigger the factor is 0.5.
                cameraTransPivot.externalOffset2 = -Vector3.forward * 2f * Mathf.InverseLerp(0f, 2f, cloakPickedUpTimer) * Mathf.InverseLerp(2.5f, 0f, removeDownFavorTimer);
            }
        }
        if (lookLeftTerminated)
        {
            return;
        }
        // While this stage is active, it runs after the pull-back code and overwrites
        // externalOffset2 every frame.
        if (!lookLeftActive && (bool)pipeEntrance.GetOrbInsidePipe())
        {
            lookLeftActive = true;
        }
        if (lookLeftActive)
        {
            camActiveTimer += Time.deltaTime;
            float camTranslateFrac = Mathf.InverseLerp(0f, camTranslateTime, camActiveTimer);
            float x = base.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
            // Player local X of 0 keeps the full shift, and fadeOutDist or more removes it.
            float lookLeftFade = Mathf.InverseLerp(fadeOutDist, 0f, x);
            cameraTransPivot.externalOffset2 = Vector3.left * 2f * camTranslateFrac * lookLeftFade;
            // Ends the look-left stage for good once the fade hits 0; its last write was a zero
            // offset.
            if (lookLeftFade <= 0f)
            {
                lookLeftTerminated = true;
            }
        }
    }
}
