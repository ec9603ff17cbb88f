/*
 * Runs a switch-combination puzzle as a state machine ticked in Update. Entering the arrival
 * trigger while carrying an orb raises the switch platform from the water. Each newly switched-on
 * switch is recorded in order and rotates the platform, and after the last one the order is
 * checked. The right order sinks the switches and reveals a lift and bridge; a wrong order runs a
 * timed reset for another try. Most phases are timelines on stateTimer whose one-shot events fire
 * on the frame the timer crosses a threshold. A save holding the secret jumps straight to the
 * finished layout.
 */
using Welbelor.Save;
using UnityEngine;

namespace Gameplay
{
    public class SwitchPassword : MonoBehaviour
	{
		#region Setup

		[Header("---- Setup ----")]
		public BulletSwitch[] allSwitches;
        /// <summary>
        /// Indexed by switch, so this needs at least as many entries as allSwitches. WaterSplash
        /// moves entry i under switch i horizontally and keeps the splash's own height.
        /// </summary>
        public ParticleSystem[] waterSplahes;
        /// <summary>
        /// All overlays share one material instance built from the first entry in Start, so one
        /// SetColor fades every overlay at once.
        /// </summary>
        public Renderer[] switchOverlays;
        public CameraBlendBoxTranslateFromPivot camPivot;
        public Animator secretMoonLift;
        public Animator[] hatches;
        public Animator bridge;
        public ExtendingBridge extendingBridge;
        public MoonChargeDevice moonChargeDevice;
        public Collider bridgeDoor;
        public Transform workerTowerPivot;
        public Renderer[] moonPylonTops;
        [Space]
        public Transform switchesHolder;
		public Transform switchesUp;
		public Transform switchesDown;
		/// <summary>
		/// Evaluated on the sinking timeline in CorrectState; 0 means the up position and 1 the
		/// down position.
		/// </summary>
		public AnimationCurve switchesDownCurve;
		public float switchesDownDuration;
        [Space]
        public float platformUpDuration;
        [Space]
        public Material swithShellSolidMaterial;
        public Material swithShellTranslucentMaterial;
        #endregion

        #region Appear
        [Header("---- Appear ----")]
        public CollisionEvents triggerArrive;
		/// <summary>
		/// Maps normalised appear time to a 0..1 blend from switchesDown to switchesUp.
		/// </summary>
		public AnimationCurve switchesUpCurve;
		public float switchesAppearDuration = 1.5f;
		public float appearSplashTime = 0.75f;
		public float appearAuraTime = 0.75f;
        #endregion

        #region ReceiveInput
        [Header("---- Receive Input ----")]
        [Space]
        public float rotateSpeed = 90f;
        /// <summary>
        /// The rotate curves return the absolute local Y angle, not a delta. SwitchHit picks the
        /// first three, and AlignState uses the fourth.
        /// </summary>
        public AnimationCurve firstRotateCurve;
        public float firstRotateDuration;
        [Space]
        public AnimationCurve secondRotateCurve;
        public float secondRotateDuration;
        [Space]
        public AnimationCurve thirdRotateCurve;
        public float thirdRotateDuration;
        [Space]
        public AnimationCurve fourthRotateCurve;
        public float fourthRotateDuration;
        #endregion

        #region Reset
        [Header("---- Reset ----")]
		public float resetDuration;
		public float resetVisualsTime;
		public float resetAuraTime;
        public AnimationCurve resetCurve;
        [Space]
        public float resetUnderwaterTimeScale = 0.07f;
        public float resetSplashDown;
        public float resetSplashUp;
        public ParticleSystem platformParticles;
        [Space]
        public float auraOffTime = 1.25f;
        public float swapMaterialTime = 1f;
        /// <summary>
        /// ResetState and CorrectState both ramp overlay alpha from 0 at 0.25 s to 1 at this time,
        /// and hide the switch shells when the timer reaches it.
        /// </summary>
        public float overlayFadeComplete = 0.65f;
        #endregion

        #region Correct
        [Header("---- Correct ----")]
        public float correctSplashTime = 0.5f;
        #endregion

        /// <summary>
        /// Set per switch once its hit is recorded, so a switch that stays on is not counted twice.
        /// </summary>
        private bool[] switchesOn;
		/// <summary>
		/// Number of hits recorded so far, which is also the next free slot in input.
		/// </summary>
		private int inputIndex;
		/// <summary>
		/// Switch index of each hit, in hit order. The array starts as zeros and is filled with -1
		/// during a reset.
		/// </summary>
		private int[] input;
		private State state = State.ReceiveInput;
		/// <summary>
		/// Curve, duration and elapsed time of the rotation started by the latest hit; a zero
		/// duration means no rotation is pending.
		/// </summary>
		private AnimationCurve currentRotationCurve;
		private float rotateDuration;
		private float rotateTimer;
		private float currentRotateSpeed;
		/// <summary>
		/// Set from the fourth hit on, which is only possible with more than four switches; the
		/// platform then spins continuously instead of following a curve.
		/// </summary>
		private bool keepRotating;
		/// <summary>
		/// Seconds since the current state began; each state's timeline and threshold events read
		/// it.
		/// </summary>
		private float stateTimer;
        private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
        /// <summary>
        /// Camera translate offset captured when the moon activates; MoonActivatedState eases it to
        /// zero.
        /// </summary>
        private Vector3 camPivot1StartValues;
		private bool bridgeAnimActivated;
		private Material switchOverlayMaterialInstance;
		/// <summary>
		/// Base position the tower rises 5 units above.
		/// </summary>
		private Vector3 workerTowerPivot_startPos;

        [Header("---- Rumble ----")]
        public RumbleSettings platformRisingRumble;

        [Header("---- Audio ----")]
        public AudioSourceController audAppear;
        public AudioSourceController[] audSwitchSounds;
        public AudioSourceController audRotateNormal;
        public AudioSourceController audRotateLast;
        public AudioSourceController audRevealMelody;
        public AudioSourceController audResetDownSplash;
        public AudioSourceController audResetUpSplash;
        [Space]
        public AudioSourceController audComplete;
        private bool hasPlayedAudComplete;
        [Space]
        public AudioSourceController audAperturesClose;
        private bool hasPlayedFinalSwitchDown;


        [Range(0, 1)]
        public float revealMelodyPlayThreshold = 0.9f;

        /// <summary>
        /// Sets everything up before the first Update: sizes the input arrays to the switch count,
        /// attaches event handlers, creates shared material instances, and picks the starting state
        /// from the save.
        /// </summary>
        private void Start()
		{
			// Setup Switches Up/Down positions
			for (int i = 0, length = allSwitches.Length; i < length; i++)
			{
				allSwitches[i].Setup();
			}

			switchesOn = new bool[allSwitches.Length];
			input = new int[allSwitches.Length];
			triggerArrive.OnTriggerEnterEvent += OnTriggerArriveEnter;

            // External Modifier
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            // Through this modifier the script later pushes the camera offset during the reveal
            // and moon phases.
            camPivot.AddExternalModifier(externalCameraBlendBoxModifier);

            moonChargeDevice.moonActivated += MoonChargeDevice_moonActivated;

            workerTowerPivot_startPos = workerTowerPivot.transform.position;

            // One shared copy of the first pylon top's material, so the blink in Update recolours
            // every top with one call. The start colour is the level the blink fades back to.
            moonPylonTopsMatInstance = new Material( moonPylonTops[0].sharedMaterial );
            foreach (Renderer r in moonPylonTops)
                r.sharedMaterial = moonPylonTopsMatInstance;
            moonPylonTopColorStart = moonPylonTopsMatInstance.GetColor("_BaseColor");

            SetAura(false);

            // Setup material instance
            switchOverlayMaterialInstance = new Material(switchOverlays[0].sharedMaterial);
            for (int i = 0, length = switchOverlays.Length; i < length; i++)
            {
                var r = switchOverlays[i];
                r.sharedMaterial = switchOverlayMaterialInstance;
                r.enabled = false;
            }

            // so it stays in the end anim until the actual retract 
            secretMoonLift.keepAnimatorStateOnDisable = true;

            // A save that already holds the device's secret skips the puzzle and shows the
            // finished layout.
            if (SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound( moonChargeDevice.secret ))
            {
                LoadFinished();
            }
            else
            {
                SetIdleState();
            }
            
            if ( audSwitchSounds != null )
            {
                for ( int i = 0; i < audSwitchSounds.Length; i++ )
                {
                    // Each switch sound follows its switch, so allSwitches needs at least as many
                    // entries as audSwitchSounds.
                    audSwitchSounds[i].transformToFollow = allSwitches[i].transform;
                }
            }
        }

        void OnDestroy()
        {
            // Start created this material with new Material, so this script frees it.
            if( switchOverlayMaterialInstance )
                Destroy( switchOverlayMaterialInstance );
        }

        /// <summary>
        /// Puts the scene straight into the end layout with the values RevealPlatformState reaches:
        /// switches down, tower 5 units up, camera offset (4,0,4), bridge extended and door
        /// collider off.
        /// </summary>
        void LoadFinished()
        {
            switchesHolder.position = switchesDown.position;
            workerTowerPivot.transform.position = workerTowerPivot_startPos + Vector3.up * 5;
            externalCameraBlendBoxModifier.externalOffset = new Vector3( 4, 0, 4);
            extendingBridge.SetBridgePos( true );
            bridgeDoor.enabled = false;
            // CrossFade with no blend and normalised time 1 shows the lift's End state on its last
            // frame at once.
            secretMoonLift.CrossFade( "End", 0, 0, 1 );
            SetCompleteState();
        }
        /// <summary>
        /// This event can arrive in any state. It captures the current camera offset and restarts
        /// stateTimer, so MoonActivatedState can blend both offsets to zero over one second.
        /// </summary>
        private void MoonChargeDevice_moonActivated()
        {
            stateTimer = 0;
            camPivot1StartValues = camPivot.translateOffset;
            state = State.MoonActivated;
        }

        #region State.Idle
        /// <summary>
        /// The switches wait hidden at the down position until the arrival trigger fires.
        /// </summary>
        private void SetIdleState()
		{
			state = State.Idle;
            switchesHolder.position = switchesDown.position;
		}

		private void IdleState()
		{
		}
		#endregion

		#region State.Appear
		private void SetAppearState()
		{
			// The negative start holds the switches down for 0.9 s while the hatches open, because
			// AppearState clamps normalised time below zero to 0.
			stateTimer = -0.9f;

            for (int i = 0; i < hatches.Length; i++)
            {
                hatches[i].SetTrigger("Open");
            }

			state = State.Appear;

            Audio.Play( audAppear, this );
        }

		/// <summary>
		/// With switchesAppearDuration 1.5, a timer of 0.75 feeds 0.5 to switchesUpCurve. The
		/// splash and the aura each fire once, on the frame the timer crosses their times, and
		/// input starts once the timer passes the duration.
		/// </summary>
		private void AppearState()
        {
            float lastStateTime = stateTimer;
			stateTimer += Time.deltaTime;
			float normalisedTime = stateTimer / switchesAppearDuration;
			if (normalisedTime <= 0)
			{
				normalisedTime = 0f;
			}

			float t = switchesUpCurve.Evaluate(normalisedTime);
			switchesHolder.position = Vector3.Lerp(switchesDown.position, switchesUp.position, t);

			if (lastStateTime < appearSplashTime && stateTimer >= appearSplashTime)
			{
				WaterSplash();
			}

			if (lastStateTime < appearAuraTime && stateTimer >= appearAuraTime)
			{
				SetAura(true);
			}

			if (stateTimer > switchesAppearDuration)
			{
				SetReceiveInputState();
			}
		}

		/// <summary>
		/// Plays splash i at switch i's horizontal position, keeping the splash's own height.
		/// </summary>
		private void WaterSplash()
		{
			for (int i = 0, length = allSwitches.Length; i < length; i++)
			{
				var s = allSwitches[i];
				var p = waterSplahes[i];
				var pos = s.transform.position;
				pos.y = p.transform.position.y;
				p.transform.position = pos;
				p.Play();
			}
		}
		#endregion

		#region State.ReceiveInput
		/// <summary>
		/// Resets the input cursor and the rotation so a new attempt starts from the first curve;
		/// with rotateDuration 0, nothing rotates until the first hit.
		/// </summary>
		private void SetReceiveInputState()
		{
            stateTimer = 0;
            rotateDuration = 0;
            keepRotating = false;
            currentRotateSpeed = 0;
            inputIndex = 0;
            state = State.ReceiveInput;

        }

        /// <summary>
        /// Hits are checked only while no curve rotation is running, or during continuous spin, so
        /// a switch turned on mid-rotation is recorded when the rotation ends. Several switches
        /// found on in one frame are recorded in array order.
        /// </summary>
        private void ReceiveInputState()
        {
            if (keepRotating)
            {
                // Eases toward rotateSpeed by closing a 2 * deltaTime share of the gap each frame,
                // about 3% at 60 fps.
                currentRotateSpeed = Mathf.Lerp(currentRotateSpeed, rotateSpeed, 2 * Time.deltaTime);
                switchesHolder.Rotate(0, currentRotateSpeed * Time.deltaTime, 0);

                for (int i = 0, length = allSwitches.Length; i < length; i++)
                {
                    if (allSwitches[i].IsSwitchOn() && !switchesOn[i])
                    {
                        SwitchHit(i);
                        Audio.Play(audSwitchSounds[i], this);
                        Audio.Play(audRotateLast, this);
                    }
                }
            }
            else
            {
                // rotateTimer is advanced before the curve is read, so on the last frame the
                // normalised time can be slightly above 1.
                if (rotateTimer < rotateDuration)
                {
                    var e = switchesHolder.localEulerAngles;
                    rotateTimer += Time.deltaTime;
                    float normalisedTime = rotateTimer / rotateDuration;
                    e.y = currentRotationCurve.Evaluate(normalisedTime);
                    switchesHolder.localEulerAngles = e;
                }
                else
                {
                    // The count includes switches being recorded this frame, so a hit that brings
                    // the total to four or more plays the last-rotation sound instead of the
                    // normal one.
                    int switchesOnCount = 0;
                    // Count how many switches are currently on
                    for ( int i = 0; i < allSwitches.Length; ++i )
                    {
                        if (allSwitches[i].IsSwitchOn())
                            switchesOnCount += 1;
                    }

					for (int i = 0, length = allSwitches.Length; i < length; i++)
					{
						if (allSwitches[i].IsSwitchOn() && !switchesOn[i])
						{
							SwitchHit(i);

                            Audio.Play(audSwitchSounds[i], this);

                            if (switchesOnCount < 4)
                            {
                                Audio.Play(audRotateNormal, this);
                            }
                            else
                            {
                                Audio.Play(audRotateLast, this);
                            }
                        }
					}
				}
			}
		}
        #endregion

        #region State.Align
        private void SetAlignState()
        {
            stateTimer = 0;
            state = State.Align;
        }

        /// <summary>
        /// Runs after the last hit: the fourth curve sets the platform angle and the order is
        /// checked every frame. A correct order leaves on the first Align frame; a wrong one resets
        /// 0.2 s after the curve ends.
        /// </summary>
        private void AlignState()
		{
			float lastStateTime = stateTimer;
			stateTimer += Time.deltaTime;
			float normalisedTime = stateTimer / fourthRotateDuration;
			var e = switchesHolder.localEulerAngles;
			e.y = fourthRotateCurve.Evaluate(normalisedTime);
			switchesHolder.localEulerAngles = e;

			if (lastStateTime < auraOffTime && stateTimer >= auraOffTime)
			{
				SetAura(false);
			}
			bool finishedAlignment = stateTimer > fourthRotateDuration + 0.2f;
			bool correctCombination = true;
			// The order is correct only if switch i was the i-th hit: with five switches,
			// {0,1,2,3,4} passes and {1,0,2,3,4} fails.
			for (int i = 0, length = input.Length; i < length; i++)
			{
				if (input[i] != i)
				{
					correctCombination = false;
					break;
				}
			}

			if (correctCombination)
			{
				SetCorrectState();
			}
			else if (finishedAlignment)
			{
				SetResetState();
			}
		}
		#endregion

		#region State.Reset
		/// <summary>
		/// Turns the overlays on fully transparent so ResetState can fade them in over the switch
		/// shells.
		/// </summary>
		private void SetResetState()
        {
            stateTimer = 0;
            // Overlays
            Color col = Color.white;
			col.a = 0;

			switchOverlayMaterialInstance.SetColor( overlayColorId, col );
			for (int i = 0, length = switchOverlays.Length; i < length; i++)
			{
				switchOverlays[i].enabled = true;
			}

			state = State.Reset;

            Audio.Play(audResetDownSplash, this);
        }

        /// <summary>
        /// On the reset timeline, overlays fade in and hide the shells, and resetCurve sinks the
        /// switches (0 up, 1 down) and later raises them. Threshold events splash, swap shell
        /// materials, clear input and rotation, and restore the auras. The timer advances at
        /// _resetTimeScale, so every threshold is in scaled seconds.
        /// </summary>
        private void ResetState()
        {
			float lastStateTime = stateTimer;
			stateTimer += Time.deltaTime * _resetTimeScale;

            Color col = Color.white;
			// With overlayFadeComplete 0.65, alpha is 0 up to 0.25 s, 0.5 at 0.45 s and 1 from
			// 0.65 s.
			float t = Mathf.InverseLerp(0.25f, overlayFadeComplete, stateTimer);
			col.a = t;
			switchOverlayMaterialInstance.SetColor( overlayColorId, col );

            // Materials
            if (lastStateTime < overlayFadeComplete && stateTimer >= overlayFadeComplete)
			{
				for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
					allSwitches[i].shellActiveRenderer.enabled = false;
				}
			}

            var normalisedTime = stateTimer / resetDuration;
            var alpha = resetCurve.Evaluate(normalisedTime);
            // After the input is cleared, time slows to the underwater scale while the curve holds
            // the switches at the bottom. When the curve starts raising them, normal speed returns
            // and the up-splash sound plays once.
            if (alpha > 0.99f && _hasResetSwitchedOff)
            {
                _resetTimeScale = resetUnderwaterTimeScale;
            }
            else
            {
                _resetTimeScale = 1;

                if (_hasResetSwitchedOff && !_hasUpSplashAudioPlayed)
                {
                    Audio.Play(audResetUpSplash, this);
                    _hasUpSplashAudioPlayed = true;
                }
            }

            if (!_hasResetMelodyPlayed && revealMelodyPlayThreshold >= alpha)
            {
                Audio.Play(audRevealMelody, this);
                _hasResetMelodyPlayed = true;
            }

            switchesHolder.position = Vector3.Lerp(switchesUp.position, switchesDown.position, alpha);

            if (lastStateTime < resetSplashDown && stateTimer >= resetSplashDown ||
                lastStateTime < resetSplashUp && stateTimer >= resetSplashUp)
            {
                WaterSplash();
            }

			if (lastStateTime < swapMaterialTime && stateTimer >= swapMaterialTime)
			{
				for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
                    var r = allSwitches[i].shellActiveRenderer;
					r.sharedMaterial = swithShellSolidMaterial;
                    r.enabled = true;
				}

				for (int i = 0, length = switchOverlays.Length; i < length; i++)
				{
					switchOverlays[i].enabled = false;
				}
			}
			// The clearing step unlocks the switches, sets every input slot to -1, clears the hit
			// flags and turns the platform back to angle 0.
			if (lastStateTime < resetVisualsTime && stateTimer >= resetVisualsTime)
			{
                _hasResetSwitchedOff = true;

                for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
					allSwitches[i].UnlockSwitch();
				}

				for (int i = 0, length = input.Length; i < length; i++)
				{
					input[i] = -1;
				}

				for (int i = 0, length = switchesOn.Length; i < length; i++)
				{
					switchesOn[i] = false;
				}

				var e = switchesHolder.localEulerAngles;
				e.y = 0;
				switchesHolder.localEulerAngles = e;

				// Shells get the translucent material here. If swapMaterialTime is crossed later,
				// the solid material set there replaces it.
				for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
					allSwitches[i].shellActiveRenderer.sharedMaterial = swithShellTranslucentMaterial;
				}
			}

			if (lastStateTime < resetAuraTime && stateTimer >= resetAuraTime)
			{
				for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
					var s = allSwitches[i];
					s.SetAuraOn(s.auraInactiveMaterial, 1);
				}
			}

			// Returns to input. The one-shot flags are cleared so the next failed attempt replays
			// its sounds and slowdown.
			if (stateTimer > resetDuration)
			{
				SetReceiveInputState();

                _hasResetSwitchedOff = false;
                _hasResetMelodyPlayed = false;
                _hasUpSplashAudioPlayed = false;
            }
		}





        #endregion

        #region State.Correct
        /// <summary>
        /// Turns the auras off, starts the platform particles if assigned, and shows the overlays
        /// at zero alpha for CorrectState to fade in.
        /// </summary>
        private void SetCorrectState()
		{
            stateTimer = 0;
            // Aura
            SetAura(false);

            // Play particles
            if (platformParticles != null)
                platformParticles.Play(true);

            // Overlays
            Color col = Color.white;
			col.a = 0;
			switchOverlayMaterialInstance.SetColor(overlayColorId, col);
			for (int i = 0, length = switchOverlays.Length; i < length; i++)
			{
				switchOverlays[i].enabled = true;
			}

			state = State.Correct;
		}

		/// <summary>
		/// Uses the same overlay fade and shell hiding as ResetState, then sinks the switches along
		/// switchesDownCurve after a 0.25 s delay. The splash and the move to RevealPlatform use
		/// that delayed time too.
		/// </summary>
		private void CorrectState()
		{
            // This flag is never cleared, so the sound plays once for the component's lifetime.
            if (!hasPlayedFinalSwitchDown)
            {
                Audio.Play(audResetDownSplash, this);
                hasPlayedFinalSwitchDown = true;
            }

            float lastStateTime = stateTimer;
			stateTimer += Time.deltaTime;

            // Overlays
            Color col = Color.white;
			float t = Mathf.InverseLerp(0.25f, overlayFadeComplete, stateTimer);
			col.a = t;
			switchOverlayMaterialInstance.SetColor(overlayColorId, col);

            // Hide shells after overlay fade
            if (lastStateTime < overlayFadeComplete && stateTimer >= overlayFadeComplete)
			{
				for (int i = 0, length = allSwitches.Length; i < length; i++)
				{
					allSwitches[i].shellActiveRenderer.enabled = false;
				}
			}

			//platform Down (delay)
			float normalisedTime = Mathf.InverseLerp(0, switchesDownDuration, stateTimer - 0.25f);
            float alpha = switchesDownCurve.Evaluate(normalisedTime);
            var newPos = Vector3.Lerp(switchesUp.position, switchesDown.position, alpha);
            switchesHolder.position = newPos;

            // Splash
            if (lastStateTime - 0.25f < correctSplashTime && stateTimer - 0.25f >= correctSplashTime)
			{
				WaterSplash();
			}

            // Next state
            if (stateTimer - .25f >= switchesDownDuration)
			{
				SetRevealPlatformState();
			}
		}

		/// <summary>
		/// Starts the lift animation, closes the hatches, rumbles at the charge device, and
		/// restarts stateTimer for the tower and bridge timings.
		/// </summary>
		private void SetRevealPlatformState()
		{
            stateTimer = 0;
			state = State.RevealPlatform;
            secretMoonLift.SetTrigger( "Initiate" );
			for (int i = 0; i < hatches.Length; i++)
			{
				hatches[i].SetTrigger("Close");
			}

            RumbleManager.Rumble( platformRisingRumble, moonChargeDevice.gameObject, false );

            Audio.Play(audAperturesClose, this);
        }

        /// <summary>
        /// Stays in this state until the moon-activated event. The tower rise and the camera offset
        /// share one smoothed 0..1 value. With platformUpDuration 4, a timer of 2 gives 0.5, which
        /// SmoothStep keeps at 0.5, so the tower is 2.5 units up and the offset is (2,0,2).
        /// </summary>
        private void RevealPlatformState()
        {
            if (!hasPlayedAudComplete)
            {
                Audio.Play(audComplete, this);
                hasPlayedAudComplete = true;
            }


            stateTimer += Time.deltaTime;

            float normalisedTime = stateTimer / platformUpDuration;
            if (normalisedTime >= 1f)
            {                
                normalisedTime = 1f;
            }

            normalisedTime = Mathf.SmoothStep(0f, 1f, normalisedTime);

            workerTowerPivot.transform.position = workerTowerPivot_startPos + Vector3.up * 5 * normalisedTime;

            externalCameraBlendBoxModifier.externalOffset = new Vector3( 4, 0, 4) * normalisedTime;

            // The bridge extends and the door collider turns off once each, at 5.75 s and 6 s into
            // this state.
            if( !bridgeAnimActivated && stateTimer > 5.75f )
            {
                extendingBridge.SetExtended( true );
                bridge.SetTrigger("Unfold");
                bridgeAnimActivated = true;
            }

            if( bridgeDoor.enabled && stateTimer > 6f )
            {
                bridgeDoor.enabled = false;
            }
        }

        /// <summary>
        /// InverseLerp(0, 1, t) clamps the timer to 0..1, so both camera offsets reach zero after
        /// one second and the state becomes Complete.
        /// </summary>
        private void MoonActivatedState()
        {
            stateTimer += Time.deltaTime;
            var normTime = Mathf.InverseLerp( 0, 1, stateTimer );

            externalCameraBlendBoxModifier.externalOffset = new Vector3( 4, 0, 4) * (1-normTime);

			// reset camera
			camPivot.translateOffset = camPivot1StartValues * (1-normTime);

			if ( normTime >= 1)
            {
                SetCompleteState();
            }
        }

        /// <summary>
        /// Complete has an empty tick; only the moon-activated event changes the state from here.
        /// </summary>
        private void SetCompleteState()
        {
            stateTimer = 0;
            state = State.Complete;
        }

        private void CompleteState()
        {
        }
        #endregion

        /// <summary>
        /// Cached shader property ID for the overlay colour, so fades skip a string lookup each
        /// frame.
        /// </summary>
        private static readonly int overlayColorId = Shader.PropertyToID("_BaseColor");

        /// <summary>
        /// Multiplier on reset time; ResetState sets it each frame to 1 or to
        /// resetUnderwaterTimeScale.
        /// </summary>
        float _resetTimeScale = 1f;

        /// <summary>
        /// One-shot flags for the reset timeline, cleared when the reset ends.
        /// </summary>
        bool _hasResetSwitchedOff;
        bool _hasResetMelodyPlayed;
        bool _hasUpSplashAudioPlayed;

        public float blinkAmount = .5f;
        public float blinkSpeed = 1;
        /// <summary>
        /// Blink progress scaled by blinkSpeed. It starts at 100 so the pylon tops begin unlit, and
        /// SwitchHit sets it to 0.
        /// </summary>
        float timeSinceSwitchHit = 100;
        Material moonPylonTopsMatInstance;
        Color moonPylonTopColorStart;

        private enum State
        {
            Idle,
            Appear,
            ReceiveInput,
            Align,
            Reset,
            Correct,
            RevealPlatform,
            MoonActivated,
            Complete,
        }

        private void Update()
        {
            timeSinceSwitchHit += Time.deltaTime * blinkSpeed;
            // Color.Lerp clamps, so on a hit the tops jump to the start colour plus blinkAmount of
            // white and fade back over 1 / blinkSpeed seconds, which is 1 s at blinkSpeed 1.
            moonPylonTopsMatInstance.SetColor( "_BaseColor", Color.Lerp( moonPylonTopColorStart + Color.white * blinkAmount, moonPylonTopColorStart, timeSinceSwitchHit ) );
            // One state method runs per frame; a state set inside it runs from the next frame on.
            switch (state)
			{
                case State.Idle: IdleState(); break;
                case State.Appear: AppearState(); break;
                case State.ReceiveInput: ReceiveInputState(); break;
                case State.Align: AlignState(); break;
                case State.Reset: ResetState(); break;
                case State.Correct: CorrectState(); break;
                case State.RevealPlatform: RevealPlatformState(); break;
                case State.MoonActivated: MoonActivatedState(); break;
                case State.Complete: CompleteState(); break;
            }
        }

        /// <summary>
        /// Stores switchIndex in the next input slot and sets up the next motion. Hits 1 to 3 pick
        /// the first to third rotate curves, later hits before the last turn on continuous spin,
        /// and the hit that fills input starts Align. With four switches, the fourth hit goes
        /// straight to Align.
        /// </summary>
        private void SwitchHit(int switchIndex)
		{
            timeSinceSwitchHit = 0;
            switchesOn[switchIndex] = true;
			input[inputIndex] = switchIndex;
			inputIndex += 1;
			if (inputIndex < input.Length)
			{
				rotateTimer = 0;
				if (inputIndex == 1)
				{
					currentRotationCurve = firstRotateCurve;
					rotateDuration = firstRotateDuration;
				}
				else if (inputIndex == 2)
				{
					currentRotationCurve = secondRotateCurve;
					rotateDuration = secondRotateDuration;
				}
				else if (inputIndex == 3)
				{
					currentRotationCurve = thirdRotateCurve;
					rotateDuration = thirdRotateDuration;
				}
				else
				{
					keepRotating = true;
				}
			}
			else
			{
				SetAlignState();
			}
		}

		private void SetAura(bool value)
		{
			for (int i = 0, length = allSwitches.Length; i < length; i++)
			{
				var s = allSwitches[i];
				if (value)
				{
					s.auraParticles.Play();
				}
				else
				{
					s.auraParticles.Stop();
				}
				// playOnAwake is set to match, so a particle system that is re-enabled keeps the
				// chosen aura state.
				var m = s.auraParticles.main;
				m.playOnAwake = value;
			}
		}

		#region Collissions
		private void OnTriggerArriveEnter(Collider coll)
		{
			// The puzzle starts only from Idle and while the player carries an orb; any other
			// entry is ignored.
			if (state == State.Idle && Globals.player.GetCarriedOrb() != null)
			{
				SetAppearState();
			}
		}
		#endregion
	}
}
