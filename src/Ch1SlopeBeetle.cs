/*
 * Lets the player pull a beetle up out of sand with a pull rotater, then ride it through a jump
 * cutscene started by a pressure plate. Each Update before the jump reads the raw pull fraction.
 * It fires one-shot events and effects at fixed thresholds, then feeds the animCurve-remapped
 * value to the animator and the audio parameters. At full pull it locks the rotater, closes the
 * zipper, and unseals the plate 0.85 seconds later. Each LateUpdate sets the colliders' state from
 * the pull fraction and the player's height above the sand. After a plate press it also runs the
 * jump on a timer, and LoadFinished skips straight to the post-jump state.
 */
using UnityEngine;
using DG.Tweening;

public class Ch1SlopeBeetle : MonoBehaviour {

	public PullRotater pullRotater;
	public Animator animator;
	public AnimationCurve animCurve;
	public Transform forwardTransform;
	public Transform rootBone;
	public Transform usedAtRuntime;
	public PressurePlateInteractive pressurePlateInteractive;
	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public ParticleSystem[] dustFallSystems;
	public ParticleSystem[] dustLands_objs;
	public ParticleSystem[] staticDustObvalor;
	public CameraShakeTest cameraShake;
	public Collider[] wallColliders;
	public Collider[] slopeColliders;
	public UniverseEvent eventSlightlyEmerged;
	/// <summary>
	/// Fires eventSlightlyEmerged once, the first frame the raw pull fraction exceeds 0.5.
	/// </summary>
	bool emergeEventTriggered;
	public UniverseEvent eventVoice;
	public UniverseEvent eventJump;
	public UniverseEvent eventJumpLand;
	public UniverseEvent eventChute;
	public UniverseEvent eventZipperShieldClose;


	[Space]
	public AudioSourceController emergeLoopAud;
	/// <summary>
	/// Lets Play and Stop run only when the pull orb changes between picked up and dropped, not on
	/// every frame.
	/// </summary>
	bool _isEmergeAudPlaying;
	AudioParameter emergeFracParam;
	AudioParameter emergeSpeedParam;
	public AudioSourceController fullyEmergedAud;
	AudioParameter fullyEmergedSpeedParam;
	public AudioSourceController plateOpenAud;
	bool _hasPlateOpenAudPlayed;
	public AudioSourceController jumpAud;

	[Space]
	public AudioSourceController pullOrbSnapshot;

	[Space]
	public RumbleSettings rumbleImpact;
	
	[Space]
	public Animator zipperAnimator;

	[Space]
	public Animator beetlesBelowAnimator;
	/// <summary>
	/// Compared against the raw pull fraction, before animCurve is applied; the
	/// beetlesBelowAnimator trigger fires once when this is reached.
	/// </summary>
	public float beetlesBelowFraction = 0.5f;
	bool beetlesBelowTriggered;

	int _closeZipper = Animator.StringToHash("_CloseZipper");
	int _normalizedTime = Animator.StringToHash("_normalizedTime");
	int _jump = Animator.StringToHash("_jump");
	int _allUp = Animator.StringToHash("_allUp");
    int _beetlesBelowPlay = Animator.StringToHash("Play");
    int _loadFinished = Animator.StringToHash("LoadFinished");

    /// <summary>
    /// Filled in Start and indexed in parallel with wallColliders. Walls are always placed relative
    /// to these positions, so repeated 1.5 unit drops never accumulate.
    /// </summary>
    Vector3[] wallCollidersStartPos;
    /// <summary>
    /// Created and registered with the camera pivot in Start; its externalOffset is eased toward
    /// (0, 0, -3) once the beetle is fully pulled.
    /// </summary>
    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    bool firstUpdate = true;

	/// <summary>
	/// Set by a plate press or by LoadFinished. Once true, Update skips the pull logic, LateUpdate
	/// runs the jump sequence, and the head colliders switch to their walkable setup.
	/// </summary>
	bool hasjumped;
	bool pullRotaterIsLocked;
	Vector3 prevPos;
	Quaternion prevRot;
	Vector3 prevPlayerLocPos;
	bool jumpFinished;
	/// <summary>
	/// Seconds since the jump began: dust stops after 0.2, the landing effects play after 1.5, and
	/// the jump ends after 1.65.
	/// </summary>
	float jumpTimer;
	bool staticDustPlayed;
	bool impactFxPlayed;

	[Space]
	public Transform sandHeightTransform;
	public Collider headWall;
	public Collider headWalk;
	public Collider headEndPosWallksColl;
	public Collider blockWhenUnderIt;
	public CollisionEvents blockWhenUnderIt_TriggerDisable;
	public Collider extraFloorToAvoidPopWhenONit;
	public Transform aboveBlockTransform;
	public Collider[] blocksAfterFullPull;
	public Collider[] blocksAfterJump;
	public Transform moveThisColliderUpWhenFullyPulled;
	public Transform scaleThisColliderZWhenFullyPulled;
	public Collider disableThisFloorWhenUnderBeetle;
	public Collider[] whenFullyPulledDisableTheseWallsWhenOnSand;
	public Collider wallColliderToNOTmoveUpAndDown;
	public Collider[] footLongs;
	public Collider[] footSpheres;
	public Collider extraBodyWallWhenNotWalkingunderEnabled;
	public Collider extraBodyWallWhenNotWalkingunderEnabled2;
	/// <summary>
	/// Set when the jump ends; LateUpdate keeps snapping the player onto the beetle for another 0.5
	/// seconds, then releases physics.
	/// </summary>
	bool unfreezePlayer;
	float unfreezeTimer;
	public LayerMask groundLayerMask;

	void Start() {
		// Lock should happen before other listeners to avoid plateDown event
		pressurePlateInteractive.Lock();

		// These handlers only keep the player-inside flag current; UpdateWallAndSlopeColliders
		// reads it to decide on blockWhenUnderIt.
		blockWhenUnderIt_TriggerDisable.OnTriggerEnterEvent += BlockWhenUnderIt_TriggerDisable_OnTriggerEnterEvent;
		blockWhenUnderIt_TriggerDisable.OnTriggerExitEvent += BlockWhenUnderIt_TriggerDisable_OnTriggerExitEvent;

		pressurePlateInteractive.plateDown += OnPressurePlateDown;
		// Order matters: wallColliders must keep the same order as these saved positions.
		wallCollidersStartPos = new Vector3[wallColliders.Length];
		for (int i = 0; i < wallColliders.Length; i++)
			wallCollidersStartPos[i] = wallColliders[i].transform.localPosition;

		// Camera
		externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
		
		// Anims
		animator.keepAnimatorStateOnDisable = true; // Extra safe
		zipperAnimator.keepAnimatorStateOnDisable = true; // Extra safe

		// Each parameter binds a named parameter on an audio controller; Update and the full-pull
		// snap set their values.
		emergeFracParam = new AudioParameter(emergeLoopAud, "frac", this);
		emergeSpeedParam = new AudioParameter(emergeLoopAud, "speed", this);
		fullyEmergedSpeedParam = new AudioParameter(fullyEmergedAud, "speed", this);
	}

	/// <summary>
	/// While true, it disables blockWhenUnderIt whenever the pull fraction is 0.7 or more,
	/// overriding the side and height test.
	/// </summary>
	bool playerInsideBlockWhenUnderItDisableTrigger = false;
	void BlockWhenUnderIt_TriggerDisable_OnTriggerEnterEvent(Collider coll) {
		if (Globals.player.collider == coll) {
			playerInsideBlockWhenUnderItDisableTrigger = true;
		}
	}
	void BlockWhenUnderIt_TriggerDisable_OnTriggerExitEvent(Collider coll) {
		if (Globals.player.collider == coll) {
			playerInsideBlockWhenUnderItDisableTrigger = false;
		}
	}

	/// <summary>
	/// Puts the scene straight into its post-jump state without playing the cutscene. The animator
	/// jumps to normalized time 1, and one manual update with AlwaysAnimate applies that pose even
	/// if the object is culled. The original culling mode is then restored.
	/// </summary>
	public void LoadFinished() {
		// Set now so all animator references use final state
		var cull = animator.cullingMode;
		animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animator.Play(_loadFinished, 0, 1);
		animator.Update(Time.deltaTime);
		animator.cullingMode = cull;
		blockWhenUnderIt.gameObject.SetActive(false);

        // Same collider swap as at the end of the jump in LateUpdate, so a loaded scene ends up
        // with the same blocking setup.
        for (int i = 0; i < blocksAfterJump.Length; i++) {
            blocksAfterJump[i].isTrigger = false;
        }
        for (int i = 0; i < blocksAfterFullPull.Length; i++) {
            blocksAfterFullPull[i].isTrigger = true;
        }

        pressurePlateInteractive.SetIsSealedOff(false);
        pressurePlateInteractive.LoadCompleted();
		beetlesBelowTriggered = true;

        pullRotater.LoadCompleted();
		pullRotater.Lock();

		// Zipper
		zipperAnimator.SetTrigger(_closeZipper);

		hasjumped = true; // To make sure UpdateWallAndSlopeColliders() behaves correctly.

		UpdateWallAndSlopeColliders();

		// Update and LateUpdate stop after this, so the collider states from the single call above
		// stay as they are.
		enabled = false;
	}

	void OnPressurePlateDown() {
		// Start cutscene
		animator.SetTrigger(_jump);
		hasjumped = true;

        Globals.player.FreezePhysics();

        // The anchor is parented to the animated root bone so it follows the beetle. It starts at
        // the player's position, and LateUpdate then snaps it down onto the beetle by raycast.
        usedAtRuntime.parent = rootBone;
        usedAtRuntime.transform.position = Globals.player.transform.position;
        Vector3 lookDir = Globals.player.GetLookDir();
        lookDir.y = 0;
        lookDir.Normalize();

        // Example: a look direction 90 degrees to one side of the beetle's forward gives
        // InverseLerp(-180, 180, 90) = 0.75 as the blend fraction; straight ahead gives 0.5.
        float signedAngleToLookDir = Vector3.SignedAngle(lookDir, forwardTransform.forward, Vector3.up);
        float signedAngleToLookDirMapped = Mathf.InverseLerp(-180, 180, signedAngleToLookDir); // [-180, 180] -> [0, 1]
        Globals.player.playerAnimation.SetCutSceneStandOnBug();
        Globals.player.playerAnimation.SetCutSceneStandOnBug_Frac(signedAngleToLookDirMapped);

        UniverseEvent.Trigger(eventJump, this);

        Audio.Play(jumpAud, this);
	}
	bool openButton;
	float openButtonTimer;
	bool buttonHasBeenOpened;
	void Update() {
		#region Static dust

		// Plays once, as soon as the raw pull fraction passes 2 percent.
		if (!staticDustPlayed && pullRotater.GetPullFracValue() > 0.02f) {
			for (int i = 0; i < staticDustObvalor.Length; i++)
				staticDustObvalor[i].Play();
			staticDustPlayed = true;
		}

		#endregion

		#region Button open (NEW)

		// openButton is set at full pull; the plate opens once this timer has summed more than
		// 0.85 seconds of frame time.
		if (openButton && !buttonHasBeenOpened) {
			openButtonTimer += Time.deltaTime;

			if (!_hasPlateOpenAudPlayed) {
				Audio.Play(plateOpenAud, this);
				_hasPlateOpenAudPlayed = true;
			}

			// Lazy timer
			if (openButtonTimer > 0.85f) {
				pressurePlateInteractive.SetIsSealedOff(false);
				pressurePlateInteractive.Unlock(true);
				buttonHasBeenOpened = true;
				UniverseEvent.Trigger(eventVoice, this, "eventVoice");
			}
		}

		#endregion

		if (!hasjumped) {

			#region Pull Slope

			float pullFrac = pullRotater.GetPullFracValue();

			if (!emergeEventTriggered && pullFrac > 0.5f) {
				UniverseEvent.Trigger(eventSlightlyEmerged, this, "eventSlightlyEmerged");
				emergeEventTriggered = true;
			}

			if (!beetlesBelowTriggered && pullFrac >= beetlesBelowFraction) {
				beetlesBelowTriggered = true;
				if (beetlesBelowAnimator) {
					beetlesBelowAnimator.SetTrigger(_beetlesBelowPlay);
				}
			}


			// Only the values below this line use the remapped fraction: the animator, the
			// full-pull snap, the camera offset and the audio. The emerge and beetles-below
			// thresholds above used the raw value.
			pullFrac = animCurve.Evaluate(pullFrac);

			animator.SetFloat(_normalizedTime, pullFrac);

			// Runs once, because pullRotaterIsLocked is set inside and never cleared.
			if (pullFrac >= 1 && !pullRotaterIsLocked) {
				// Snap
				fullyEmergedSpeedParam.Set(pullRotater.GetNormalizedPullSpeed());
				Audio.Play(fullyEmergedAud, this);

				pullRotaterIsLocked = true;
				pullRotater.Lock();

				zipperAnimator.SetTrigger(_closeZipper);

				openButton = true;
				// A one-time collider adjustment: 0.4 units up in world space and a z scale of
				// 0.8, guarded by the lock flag above.
				moveThisColliderUpWhenFullyPulled.Translate(Vector3.up * 0.4f, Space.World);
				Vector3 scale = scaleThisColliderZWhenFullyPulled.localScale;
				scale.z = 0.8f;
				scaleThisColliderZWhenFullyPulled.localScale = scale;
				animator.SetTrigger(_allUp);

				UniverseEvent.Trigger(eventZipperShieldClose, this, "eventZipperShieldClose");
			}

			if (pullFrac >= 1 && Globals.player.GetCarriedOrb() == null) {
				// Eases at a rate proportional to player speed: at speed 4 it moves 4 × 0.15 = 0.6
				// units per second, and a standing player leaves the offset where it is.
				externalCameraBlendBoxModifier.externalOffset = Vector3.MoveTowards(externalCameraBlendBoxModifier.externalOffset, -Vector3.forward * 3, Time.deltaTime * Globals.player.GetVelocity().magnitude * 0.15f);
			}

            if (pullRotater.pullPhysics.IsPickedUp()) {

				if (!_isEmergeAudPlaying) {
					Audio.Play(emergeLoopAud, this);
					Audio.Play(pullOrbSnapshot, this);
					_isEmergeAudPlaying = true;
				}
			} else {
				if (_isEmergeAudPlaying) {
					Audio.Stop(emergeLoopAud, this);
					// After the lock, the snapshot stays on through the jump; the landing step in
					// LateUpdate stops it.
					if (!pullRotaterIsLocked)
						Audio.Stop(pullOrbSnapshot, this);
					_isEmergeAudPlaying = false;
				}
			}

			emergeFracParam.Set(pullFrac);
			emergeSpeedParam.Set(pullRotater.GetNormalizedPullSpeed());

            #endregion
        }
	}

	/// <summary>
	/// Recomputes the same look-to-beetle mapping as OnPressurePlateDown every frame of the jump,
	/// so the stand-on-bug blend follows the player's look direction.
	/// </summary>
	void UpdateCutSceneRotFrac() {
		Vector3 lookDir = Globals.player.GetLookDir();
		lookDir.y = 0;
		lookDir.Normalize();

		float signedAngleToLookDir = Vector3.SignedAngle(lookDir, forwardTransform.forward, Vector3.up);
		float signedAngleToLookDirMapped = Mathf.InverseLerp(-180, 180, signedAngleToLookDir); // [-180, 180] -> [0, 1]
		Globals.player.playerAnimation.SetCutSceneStandOnBug_Frac(signedAngleToLookDirMapped);
	}

	/// <summary>
	/// Called from every LateUpdate and once from LoadFinished. Each block switches colliders on
	/// fixed raw pull-fraction bands (0.4, 0.55, 0.7, 0.75 and 1), some combined with the player's
	/// height relative to the sand or the block.
	/// </summary>
	void UpdateWallAndSlopeColliders() {
		extraFloorToAvoidPopWhenONit.enabled = 
			pullRotater.GetPullFracValue() >= 1 &&
			Globals.player.transform.position.y > aboveBlockTransform.transform.position.y + 0.1f;

		// The first wall's enabled state stands for the whole set, so walls and slopes flip only
		// when the fraction crosses 0.4; wallColliders must not be empty.
		if (wallColliders[0].enabled && pullRotater.GetPullFracValue() <= 0.4) { // Disable wall colliders if sloper is down
			for (int i = 0; i < wallColliders.Length; i++)
				wallColliders[i].enabled = false;
			for (int i = 0; i < slopeColliders.Length; i++)
				slopeColliders[i].enabled = true;
		} else if (!wallColliders[0].enabled && pullRotater.GetPullFracValue() > 0.4) { // Enable wall colliders if sloper is up
			for (int i = 0; i < wallColliders.Length; i++)
				wallColliders[i].enabled = true;
			for (int i = 0; i < slopeColliders.Length; i++)
				slopeColliders[i].enabled = false;
		}
		// Move walls down so player does not get stuck under
		if (pullRotater.GetPullFracValue() <= 0.7 && Globals.player.transform.position.y < sandHeightTransform.position.y + 0.2f) {
			for (int i = 0; i < wallColliders.Length; i++) {
				var w = wallColliders[i];
				if (w != wallColliderToNOTmoveUpAndDown) {
					w.transform.localPosition = wallCollidersStartPos[i] + Vector3.down * 1.5f;
				}
			}
		} else {
			for (int i = 0; i < wallColliders.Length; i++) {
				var w = wallColliders[i];
				if (w != wallColliderToNOTmoveUpAndDown) {
					w.transform.localPosition = wallCollidersStartPos[i];
				}
			}
		}

		// Update extraBodyWallWhenNotWalkingunderEnabled
		if (pullRotater.GetPullFracValue() > 0.4 && pullRotater.GetPullFracValue() <= 0.7f) {
			extraBodyWallWhenNotWalkingunderEnabled.enabled = true;
			extraBodyWallWhenNotWalkingunderEnabled2.enabled = true;
		} else {
			extraBodyWallWhenNotWalkingunderEnabled.enabled = false;
			extraBodyWallWhenNotWalkingunderEnabled2.enabled = false;
		}

		// Walk colliders
		if (hasjumped) {
			headWall.enabled = false;
			headWalk.enabled = true;
			headEndPosWallksColl.enabled = true;
		} else {
			headWalk.enabled = false;
			headEndPosWallksColl.enabled = false;
		}

		if (pullRotater.GetPullFracValue() >= 0.7) {
			// The player is moved into the block's local space; a positive x picks out one side of
			// the block as the side where it blocks.
			var playerLocalPos = aboveBlockTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
			if (playerInsideBlockWhenUnderItDisableTrigger) {
				blockWhenUnderIt.enabled = false;
			} else if (playerLocalPos.x > 0 && Globals.player.transform.position.y < sandHeightTransform.position.y + 0.2f) {
				blockWhenUnderIt.enabled = true;
			} else {
				blockWhenUnderIt.enabled = false;
			}

			if (Globals.player.transform.position.y < sandHeightTransform.position.y + 0.2f) {
				disableThisFloorWhenUnderBeetle.enabled = false;
			} else {
				disableThisFloorWhenUnderBeetle.enabled = true;
			}
		}
		else {
			blockWhenUnderIt.enabled = false;
			disableThisFloorWhenUnderBeetle.enabled = true;
		}

		// This method switches these colliders on at full pull and never switches them off again.
		if (pullRotater.GetPullFracValue() >= 1) {
			for (int i = 0; i < blocksAfterFullPull.Length; i++) {
				blocksAfterFullPull[i].enabled = true;
			}

			if (Globals.player.transform.position.y < sandHeightTransform.position.y + 0.2f) {
				for (int i = 0; i < whenFullyPulledDisableTheseWallsWhenOnSand.Length; i++) {
					whenFullyPulledDisableTheseWallsWhenOnSand[i].enabled = false;
				}
			} else {
				for (int i = 0; i < whenFullyPulledDisableTheseWallsWhenOnSand.Length; i++) {
					whenFullyPulledDisableTheseWallsWhenOnSand[i].enabled = true;
				}
			}


		}

		// The foot colliders hand over at 0.75: at 0.6 only footLongs are on, at 0.8 only
		// footSpheres, and below 0.55 neither set is.
		if (pullRotater.GetPullFracValue() >= 0.55f && pullRotater.GetPullFracValue() < 0.75f) {
			for (int i = 0; i < footLongs.Length; i++) {
				footLongs[i].enabled = true;
			}
		}
		else {
			for (int i = 0; i < footLongs.Length; i++) {
				footLongs[i].enabled = false;
			}
		}

		if (pullRotater.GetPullFracValue() >= 0.75f) {
			for (int i = 0; i < footSpheres.Length; i++) {
				footSpheres[i].enabled = true;
			}
		}
		else {
			for (int i = 0; i < footSpheres.Length; i++) {
				footSpheres[i].enabled = false;
			}
		}
	}

	#region Jump

	void RayCastSnapPlayerToBeetle() {
		RaycastHit hit;
		// Casts from 1 unit above the anchor, 2 units down, against groundLayerMask and ignoring
		// triggers; the hit point becomes the anchor position and the player position.
		Physics.Raycast(usedAtRuntime.position + Vector3.up, Vector3.down, out hit, 2, groundLayerMask, QueryTriggerInteraction.Ignore);
		usedAtRuntime.position = hit.point;

		// Player
		Globals.player.transform.position = usedAtRuntime.position;
	}

	void LateUpdate() {
		// Runs after the animator has updated this frame, so the collider choices and player
		// snapping use the beetle's current pose.
		UpdateWallAndSlopeColliders();

        if (unfreezePlayer) {
            RayCastSnapPlayerToBeetle();
            unfreezeTimer += Time.deltaTime;
            if (unfreezeTimer > 0.5f) {
                Globals.player.UnFreezePhysics();
                unfreezePlayer = false;
            }
        }

		if (hasjumped) {
			if (jumpFinished)
				return;

			// Rotate player
			Vector3 onPlane = -forwardTransform.forward;
			onPlane.y = 0;
			onPlane.Normalize();
			// Example: a beetle facing +x gives onPlane (-1, 0, 0), Atan2(0, -1) = 180 degrees, so
			// the target is 270 degrees. The player's angle turns toward it by at most 180 degrees
			// per second.
			float targetRot = Mathf.Atan2(onPlane.z, onPlane.x) * Mathf.Rad2Deg + 90; // Angle around the y axis. We add 90 because Atan2 assumes "Vector3.right" as zero.
			var playerEuler = Globals.player.gfx.localRotation.eulerAngles;
			playerEuler.z = Mathf.MoveTowardsAngle(playerEuler.z, targetRot, 180 * Time.deltaTime);
			Globals.player.gfx.localRotation = Quaternion.Euler(playerEuler);

			// Rotation state az
			UpdateCutSceneRotFrac();

			RayCastSnapPlayerToBeetle();

			jumpTimer += Time.deltaTime;
			// The first system's playing state stands for all the dust-fall systems, so they are
			// stopped once after 0.2 seconds.
			if (dustFallSystems[0].isPlaying && jumpTimer > 0.2f) {
				for (int i = 0; i < dustFallSystems.Length; i++)
					dustFallSystems[i].Stop();
			}
			if (!impactFxPlayed && jumpTimer > 1.5f) {

				UniverseEvent.Trigger(eventJumpLand, this, "eventJumpLand");

				// The snapshot started when the orb was picked up; when the pull reached its lock,
				// the drop-out branch in Update left it running until this landing.
				if (pullRotaterIsLocked)
					Audio.Stop(pullOrbSnapshot, this);

				RumbleManager.Rumble(rumbleImpact, gameObject);
				impactFxPlayed = true;
				cameraShake.StartShake();
				for (int i = 0; i < dustLands_objs.Length; i++) {
					var d = dustLands_objs[i];
					d.gameObject.SetActive(true);
					d.Play();
				}
			}

			// Ends the jump 0.15 seconds after the landing effects. It swaps the blockers as
			// LoadFinished does, faces the player along the beetle's forward, and leaves the
			// unfreeze step to finish the hand-off.
			if (jumpTimer > 1.65f) {
				jumpFinished = true;
				blockWhenUnderIt.gameObject.SetActive(false);

                for (int i = 0; i < blocksAfterJump.Length; i++) {
                    blocksAfterJump[i].isTrigger = false;
                }
                for (int i = 0; i < blocksAfterFullPull.Length; i++) {
                    blocksAfterFullPull[i].isTrigger = true;
                }

                Globals.player.SetDesiredLookAt(Globals.player.transform.position + forwardTransform.forward);
                unfreezePlayer = true;

				UniverseEvent.Trigger(eventChute, this, "eventChute");

            }
        }
	}

	#endregion
}
//EOF
