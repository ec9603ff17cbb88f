/*
 * Runs a timed room sequence around one orb container. Once the player comes within 20 units of
 * the container in this universe, a timer starts at -0.8. At fixed times it starts the claw, wakes
 * the ancestor, lowers the claw and unlocks pickup, while the camera pivot is pulled toward the
 * orb and the camera blend modifier is ramped up. Picking up the orb starts a second timer that
 * opens the room, extends the slope and eases the camera back. Each frame, the lighting logic dims
 * the universe's lights from a one-time snapshot and restores them after pickup.
 */
using UnityEngine;

namespace Gameplay
{
    public class AncestorRoomLogicGeneric : MonoBehaviour
    {
        public CameraBlendBoxTranslateFromPivot blendBoxPivotTranslate;
        
        /// <summary>
        /// Reshapes each 0..1 progress fraction for both the camera pivot and the blend modifier
        /// before it is applied.
        /// </summary>
        public AnimationCurve cameraZoomOutCurve;
        
        public float targetZoomOffset;

        public OrbContainer  orbContainer;
        public Animator      roomAnimator;
        public Animator      slopeAnimator;
        public Animator      ancestorAnimator;
        public Animator      clawAnimator;

        public Transform     camLockPivot;

        public UniverseEvent evtDissolve;

        public UniverseEvent evtClawOpen;
        public UniverseEvent evtClawDescend;

        public UniverseEvent evtGateOpen;
        public UniverseEvent evtBridgeExtend;

        public Transform     dummyCameraTransform;

        /// <summary>
        /// Trigger names are hashed once here so SetTrigger does not rehash the strings on every
        /// call.
        /// </summary>
        private     int _OpenRoom = Animator.StringToHash("_OpenRoom");
        private     int _ExtendSlope = Animator.StringToHash("_ExtendSlope");
        private     int _startClaw = Animator.StringToHash("_StartClaw");

        private     int _removeClaw = Animator.StringToHash("_RemoveClaw");
        private     int _removePedestal = Animator.StringToHash("_RemovePedestal");

        /// <summary>
        /// Seconds relative to room entry, offset by -0.8, so the claw start (timer &gt; 0) fires
        /// 0.8 s after the player arrives.
        /// </summary>
        private float   timer;
        /// <summary>
        /// Seconds since the orb was picked up; drives the room opening, the slope, the camera
        /// return and the light restore.
        /// </summary>
        private float orbPickedUpTimer = 0;
        
        private bool    openRoom;

        private bool    slopeExtended;

        private bool    playerEnteredRoom;

        private bool    ancestorAwoken;

        private bool    clawMovingDown;

        private bool    clawUpStarted;

        /// <summary>
        /// Light values are captured once when dimming begins, and every later frame scales from
        /// them, so the dimming does not compound frame after frame.
        /// </summary>
        private Color   _startAmbientLightColor;
        private float   _startSunLightIntensity;
        private float   _startSunLightIntensity_warm;
        private float   _startSunLightIntensity_rim;
        private bool    lightManipulationActive = false;

        public Collider    centerCollider;
        private bool orbPickedUp = false;

        private Universe   universe = null;

        private Renderer hubWorldFog;
        private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

        void Awake()
        {
            // Keeps each animator's triggered state when the object is disabled, so a re-enabled
            // room does not snap back to its first pose.
            roomAnimator.keepAnimatorStateOnDisable = true;
            slopeAnimator.keepAnimatorStateOnDisable = true;
            ancestorAnimator.keepAnimatorStateOnDisable = true;
            clawAnimator.keepAnimatorStateOnDisable = true;

            SceneActivator.SleepUntilScenesLoaded(this, null);
        }

        void Start()
        {
            // The pickup event is the only path that sets orbPickedUp and starts the second
            // timeline in Update.
            orbContainer.orbPickUpEvent += OnOrbPickedUp;
            universe = Universe.GetUniverseInParent(this);

            // Pickup stays locked until timer passes 22 in Update; nothing in this class enables
            // put-down again.
            orbContainer.disablePickUp = true;
            orbContainer.disablePutDown = true;

            if (hubWorldFog)
            {
                hubWorldFog.sharedMaterial = new Material(hubWorldFog.sharedMaterial);
            }

            // Update writes offset, zoom and angle into this modifier each frame, so it must be
            // registered with the blend box here.
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            blendBoxPivotTranslate.AddExternalModifier(externalCameraBlendBoxModifier);
        }


        /// <summary>
        /// Disabling the center collider and removing the pedestal happen on the same frame as the
        /// pickup; the flag starts orbPickedUpTimer counting in Update.
        /// </summary>
        void OnOrbPickedUp()
        {
            orbPickedUp = true;
            centerCollider.enabled = false;
            clawAnimator.SetTrigger(_removePedestal);
        }

        /// <summary>
        /// Dims the scene's lights while the room is active and restores them over six seconds once
        /// the orb is taken, always multiplying the snapshot by Lerp(1, 0.15, fraction).
        /// </summary>
        void UpdateAlterGlobalsLights()
        {
            if (!lightManipulationActive)
            {
                // Dimming starts when the player enters, or when a warp-out is carrying this
                // container's own orb while the orb still sits in it.
                if (playerEnteredRoom || 
                    (Globals.warpManager.IsWarpOUTActive() &&
                    Globals.warpManager.GetOrbBeingWarped() == orbContainer.GetOrb() && 
                    Globals.warpManager.GetOrbBeingWarped().GetCurrentOrbContainer() == orbContainer))
                {
                    lightManipulationActive = true;

                    _startAmbientLightColor = universe.sceneAmbientLightColor;
                    _startSunLightIntensity = universe.sunLight.intensity;
                    _startSunLightIntensity_warm = universe.lightWarm.intensity;
                    _startSunLightIntensity_rim = universe.lightRim.intensity;

                    if (hubWorldFog)
                    {
                        hubWorldFog.sharedMaterial.SetFloat("_MaxOpacity", 0.1f);
                    }
                }
            }

            if (lightManipulationActive)
            {
                if (!orbPickedUp)
                {
                    // The default of 1 holds the lights at 15%; during a warp-out the warp
                    // fraction drives them instead, e.g. a fraction of 0.5 gives a multiplier of
                    // 0.575.
                    var updatedFracActive = 1.0f;

                    if (Globals.warpManager.IsWarpOUTActive())
                    {
                        updatedFracActive = Globals.warpManager.GetWarpFrac();
                    }

                    universe.sceneAmbientLightColor = _startAmbientLightColor * Mathf.Lerp(1.0f, 0.15f, updatedFracActive);
                    universe.sunLight.intensity = _startSunLightIntensity * Mathf.Lerp(1.0f, 0.15f, updatedFracActive);
                    universe.lightWarm.intensity = _startSunLightIntensity_warm * Mathf.Lerp(1.0f, 0.15f, updatedFracActive);
                    universe.lightRim.intensity = _startSunLightIntensity_rim * Mathf.Lerp(1.0f, 0.15f, updatedFracActive);
                }
                else
                {
                    // Goes from 1 at pickup to 0 at six seconds; at 3 s it is 0.5, so the lights
                    // are at 0.575 of the snapshot, and at 6 s they are fully back.
                    var orbPickedUpFrac = 1.0f - Mathf.InverseLerp(0.0f, 6, orbPickedUpTimer);
                    
                    universe.sceneAmbientLightColor = _startAmbientLightColor * Mathf.Lerp(1.0f, 0.15f, orbPickedUpFrac);
                    universe.sunLight.intensity = _startSunLightIntensity * Mathf.Lerp(1.0f, 0.15f, orbPickedUpFrac);
                    universe.lightWarm.intensity = _startSunLightIntensity_warm * Mathf.Lerp(1.0f, 0.15f, orbPickedUpFrac);
                    universe.lightRim.intensity = _startSunLightIntensity_rim * Mathf.Lerp(1.0f, 0.15f, orbPickedUpFrac);

                    var fogOpacity = Mathf.InverseLerp(0.0f, 6, orbPickedUpTimer);
                    
                    if (hubWorldFog)
                    {
                        hubWorldFog.sharedMaterial.SetFloat("_MaxOpacity", 0.1f + 0.9f * fogOpacity);
                    }

                    if (orbPickedUpFrac <= 0)
                    {
                        lightManipulationActive = false;
                    }
                }
            }
        }

        void Update()
        {
            UpdateAlterGlobalsLights();

            // The proximity test runs only while this room's universe is current, and only until
            // the player has entered.
            if (Globals.warpManager.GetCurrentUniverse() == universe && !playerEnteredRoom)
            {
                // Comparing squared distance with 20 * 20 avoids a square root and gives a 20-unit
                // radius.
                if ((orbContainer.transform.position - Globals.player.transform.position).sqrMagnitude < 20 * 20)
                {
                    playerEnteredRoom = true;
                    timer = -0.8f;
                    camLockPivot.position = Globals.player.transform.position;
                }
            }

            if (playerEnteredRoom)
            {
                timer += Time.deltaTime;

                if (!clawUpStarted && timer > 0)
                {
                    clawAnimator.SetTrigger(_startClaw);
                    clawUpStarted = true;
                }
                
                // Maps the first second after entry (timer -0.8 to 0.2) onto 0..1; the pivot then
                // moves at most 66% of the way from the player to the orb attach point.
                var frac = Mathf.InverseLerp(-0.8f, 0.19999999f, timer);
                frac = cameraZoomOutCurve.Evaluate(frac);

                camLockPivot.position = Vector3.Lerp(Globals.player.transform.position, orbContainer.orbAttachPos.position, frac* 0.66f);

                // Adding 0.8 turns timer into seconds since entry, so the ramp runs from 0.5 s to
                // 4.5 s and ends at an offset of 3 forward, a zoom of 0.1 and an angle of -5.
                var frac2 = Mathf.InverseLerp(0.5f, 4.5f, timer + 0.8f);
                frac2 = cameraZoomOutCurve.Evaluate(frac2);

                externalCameraBlendBoxModifier.externalOffset = Vector3.forward * 3.0f * frac2;
                externalCameraBlendBoxModifier.externalZoom = 0.1f * frac2;
                externalCameraBlendBoxModifier.externalAngle = -5.0f * frac2;

                // Fires at timer 2, which is 2.8 s after entry.
                if (!ancestorAwoken && timer >= 2)
                {
                    ancestorAwoken = true;
                    ancestorAnimator.SetTrigger("_Awaken");

                    UniverseEvent.Trigger(evtDissolve, this, "evtDissolve");
                }

                if (!clawMovingDown && timer >= 21f)
                {
                    clawAnimator.SetTrigger(_removeClaw);
                    clawMovingDown = true;
                    UniverseEvent.Trigger(evtClawDescend, this, "evtDescend");
                }

                // Pickup unlocks at timer 22, one second after the claw starts descending at 21.
                if (orbContainer.disablePickUp && timer > 22)
                {
                    orbContainer.disablePickUp = false;
                    
                    UniverseEvent.Trigger(evtClawOpen, this, "evtOpenClaw");
                }
            }

            if (orbPickedUp)
            {
                orbPickedUpTimer += Time.deltaTime;

                // The bounds are reversed, so the value is 1 at pickup and 0 after 2.5 s, moving
                // the pivot back onto the player. Because this block runs after the entry block,
                // its pivot position overwrites the one set above.
                var frac2 = Mathf.InverseLerp(2.5f,0,orbPickedUpTimer);
                frac2 = cameraZoomOutCurve.Evaluate(frac2);
                
                camLockPivot.position = Vector3.Lerp(Globals.player.transform.position, orbContainer.orbAttachPos.position,frac2* 0.66f);
                
                // orbPickedUpTimer has already been advanced by deltaTime, so this fires on the
                // first frame after pickup.
                if (!openRoom && orbPickedUpTimer > 0)
                {
                    openRoom = true;
                    roomAnimator.SetTrigger(_OpenRoom);

                    UniverseEvent.Trigger(evtGateOpen, this, "evtGateOpen");
                }

                // The slope extends two seconds after pickup, after the room has opened.
                if (!slopeExtended && orbPickedUpTimer > 2)
                {
                    slopeExtended = true;
                    slopeAnimator.SetTrigger(_ExtendSlope);

                    UniverseEvent.Trigger(evtBridgeExtend, this, "evtBridgeExtend");
                }
            }
        }
    }
}
