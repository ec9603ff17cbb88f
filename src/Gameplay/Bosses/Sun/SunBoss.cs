/*
 * Drives the sun boss as a state machine over its behaviour and attack states, plus the body work
 * that runs beside them. Setup must be called first: it registers every state, sizes the pose
 * arrays, records the starting pose and enters InactiveState, and until then Update and
 * FixedUpdate return at once. While the boss is not inactive, each frame Update blends the pose,
 * runs the current state, turns the head by the look-at mode that states select, counts down
 * damage blinking and eases the eyelids. EnterStage must be called before PickNextMoveNew, which
 * asks the current stage for the next attack using a ten-entry ring of past attacks.
 */
using System.Collections.Generic;
using Gameplay;
using Gameplay.StateMachine;
using InControl;
using UnityEngine;

namespace Gameplay.Bosses.Sun {
  public class SunBoss : MiniStateMachine<SunBoss> {
    public bool showGizmos;
    public bool allowExperiments;

    [Header("--- Movement---")]
    public float moveSpeed = 2.5f;
    public float moveSpeedLinear = 30f;

    [Header("--- Timing---")]
    [Tooltip("After player completes a bullet charge, wait this duration before attacking")]
    public float afterChargeDuration = 1.25f;
    [Tooltip("When player charges a bullet beyond this fraction adjust idle timer")]
    public float playerChargeFraction = 0.3f;

    [Space]
    public Transform bossTransform;
    public Transform bossDownPos;
    [Space]
    public Transform head;
    public Transform[] poses;
    [Space]
    public GameObject bossVisualsCalm;
    public GameObject bossVisualsAggressive;
    public GameObject bossVisualsAttack;
    public GameObject bossVisualsCalmDefend;
    public GameObject bossVisualsDefend;
    [Space]
    public Transform eye;
    public GameObject eyePupil;
    public GameObject eyeWhite;
    public GameObject eyeRed;
    public GameObject eyeVulnerable;

    [Header("--- Eye ---")]
    public Transform eyeLidUpper;
    public Transform eyeLidLower;

    [Header("--- Damage ---")]
    public GameObject eyeCrack;
    public GameObject eyeDamage;
    public GameObject pilotDamage;

    [Header("--- Other---")]
    public float playerImpulseAmount = 100f;
    [Space]
    public float gravityObstacle = 2000f;
    /// <summary>
    /// Bodies pulled down in FixedUpdate and thrown upward by LaunchEverything.
    /// </summary>
    private List<Rigidbody> obstacles = new List<Rigidbody>();
    public float obstacleImpulse = 40f;
    public float obstacleImpulseVariation = 0.05f;

    [Header("--- Orbs ---")]
    public OrbContainer orbContainerReward;
    public OrbContainer[] orbContainers;
    public GuidReference[] orb_refs;

    [Header("--- Pose ---")]
    public Transform[] posePieces;
    public Vector3[] poseOpenArms;
    public AnimationCurve poseBlendCurve;
    [ReadOnly]
    [SerializeField]
    Vector3[] poseCurrent;
    [ReadOnly]
    [SerializeField]
    public Vector3[] poseOriginal;

    private bool poseBlendActive;
    private float poseBlendTimer;
    private float poseBlendDuration;
    /// <summary>
    /// Blend start angles, refilled from the pieces on every blended SetPose call.
    /// </summary>
    private Vector3[] poseFrom;
    /// <summary>
    /// Points at the caller's array, not a copy, so changing that array during a blend changes the
    /// target.
    /// </summary>
    private Vector3[] poseTo;

    [HideInInspector]
    public SunBossPlayerMovement player;
    [HideInInspector]
    public SunBossArenaHandler arenaHandler;

    private float damageBlinkDuration = 0.18f;
    private float damageBlinkTimer;

    [HideInInspector]
    public Quaternion targetRotationUpper;
    [HideInInspector]
    public Quaternion targetRotationLower;

    /// <summary>
    /// Follow mode turns the head by this fraction per second, so it eases toward the player rather
    /// than turning at a fixed angular speed.
    /// </summary>
    private float currentLookAtSpeed = 3.0f;
    public enum LookAtState { Unknown, Stare, Follow, Align, Fixed, Up }
    private LookAtState lookAtState;
    private float lookAtAlignTimer = 0f;
    private float lookAtAlignDuration = 0f;
    private Quaternion lookAtAlignStart;
    private Vector3 previousLookAtPosition;

    [SerializeField]
    private InactiveState inactiveState;
    public WelcomeState welcomeState;
    public AggressiveState aggressiveState;
    public IdleState idleState;
    public BeamState beamState;
    public SweepState sweepState;
    public LavaState lavaState;
    public DefendState defendState;
    public VulnerableState vulnerableState;
    public DefeatedState defeatedState;
    public LaunchState launchState;
    public SpinState spinState;

    private Transform currentPose;
    private int poseIndex;

    [System.Serializable]
    public class InactiveState : MiniStateBase<SunBoss> {
      private Quaternion headRotationOriginal;
      private Quaternion eyeRotationOriginal;

      public override void OnInit() {
        headRotationOriginal = stateMachine.head.rotation;
        eyeRotationOriginal = stateMachine.eye.rotation;
      }

      public override void OnEnter() {
        stateMachine.head.rotation = headRotationOriginal;
        stateMachine.eye.rotation = eyeRotationOriginal;
        stateMachine.SetLookAtStareState();
        stateMachine.SetEyeVisuals(stateMachine.eyePupil);
        stateMachine.currentPose = stateMachine.poses[stateMachine.poseIndex];
      }
    }

    private bool isHurt;
    [HideInInspector]
    public float orbitSpeedFactor = 1f;
    private bool initialized;
    public float arenaSize = 52f;

    /// <summary>
    /// Ring of the last ten attack types; attackHistoryIndex marks the newest entry.
    /// </summary>
    private SunBossAttack[] attackHistory = new SunBossAttack[10];
    private int attackHistoryIndex;

    private SunBossStage currentStage;

    public void Setup(SunBossArenaHandler arenaHandlerSet, SunBossPlayerMovement playerSet) {
      arenaHandler = arenaHandlerSet;
      player = playerSet;

      AddState(welcomeState, this);
      AddState(aggressiveState, this);
      AddState(inactiveState, this);
      AddState(idleState, this);
      AddState(beamState, this);
      AddState(sweepState, this);
      AddState(lavaState, this);
      AddState(defendState, this);
      AddState(vulnerableState, this);
      AddState(defeatedState, this);
      AddState(launchState, this);
      AddState(spinState, this);

      // Default eyelid targets of ±70° about X, which Update eases toward; they are public, so
      // other code can replace them.
      targetRotationUpper = Quaternion.Euler(-70f, 0, 0);
      targetRotationLower = Quaternion.Euler(70f, 0, 0);

      poseOriginal = new Vector3[posePieces.Length];
      poseCurrent = new Vector3[posePieces.Length];
      poseFrom = new Vector3[posePieces.Length];
      poseTo = new Vector3[posePieces.Length];
      for (int i = 0, l = posePieces.Length; i < l; i++) {
        poseOriginal[i] = posePieces[i].localEulerAngles;
      }

      // Entering InactiveState here also sets currentPose, which experiment movement in Update
      // reads.
      ChangeState<InactiveState>();

      initialized = true;
    }

    public void Respawn() {
      ChangeState<InactiveState>();
    }

    /// <summary>
    /// Resets damage visuals, blink timer, extra idle time, orbit speed and the hurt flag for a new
    /// fight; it does not change state.
    /// </summary>
    public void InitiateBattle() {
      eyeCrack.SetActive(false);
      eyeDamage.SetActive(false);
      pilotDamage.SetActive(false);
      eye.gameObject.SetActive(true);
      idleState.idleIncrease = 0f;
      damageBlinkTimer = 0f;
      orbitSpeedFactor = 1f;
      isHurt = false;
    }

    private void FixedUpdate() {
      if (!initialized) {
        return;
      }

      base.FixedUpdate();

      // Apply custom gravity to obstacles
      for (int i = 0, l = obstacles.Count; i < l; i++) {
        // In FixedUpdate Time.deltaTime is the fixed step, and AddForce uses its default force
        // mode, so the acceleration this pull gives is divided by each body's mass.
        obstacles[i].AddForce(Vector3.down * gravityObstacle * Time.deltaTime);
      }
    }

    private void Update() {
      // While inactive, the head, eyelids and pose are left untouched.
      if (!initialized || (GetCurrentState() == inactiveState)) {
        return;
      }

      BlendPose();

      if (allowExperiments) {
        if (InputManager.ActiveDevice.Action2.WasPressed || Input.GetKeyDown(KeyCode.X)) {
          LaunchEverything();
        }

        // Cycles through poses, wrapping from the last back to index 0.
        if (InputManager.ActiveDevice.Action3.WasPressed) {
          poseIndex++;
          if (poseIndex >= poses.Length) {
            poseIndex = 0;
          }
          currentPose = poses[poseIndex];
        }

        // Move
        bossTransform.position = Vector3.Lerp(bossTransform.position, currentPose.position, moveSpeed * Time.deltaTime);
        // After the eased step, a linear step of up to 30 units/s at default speed keeps the boss
        // moving as the eased step shrinks near the pose.
        bossTransform.position = Vector3.MoveTowards(bossTransform.position, currentPose.position, moveSpeedLinear * Time.deltaTime);
      }

      base.Update();

      UpdateLookAt();
      UpdateDamage();

      // Each lid moves a fraction 15·deltaTime toward its target per frame, about a quarter of the
      // remaining turn per frame at 60 fps.
      eyeLidUpper.localRotation = Quaternion.Slerp(eyeLidUpper.localRotation, targetRotationUpper, 15f * Time.deltaTime);
      eyeLidLower.localRotation = Quaternion.Slerp(eyeLidLower.localRotation, targetRotationLower, 15f * Time.deltaTime);
    }

    /// <summary>
    /// Hides all four eye variants, then shows the one passed; null leaves every variant hidden.
    /// </summary>
    public void SetEyeVisuals(GameObject activeEye) {
      eyePupil.SetActive(false);
      eyeWhite.SetActive(false);
      eyeRed.SetActive(false);
      eyeVulnerable.SetActive(false);
      if (activeEye) {
        activeEye.SetActive(true);
      }
    }

    public LookAtState GetLookAtState() {
      return lookAtState;
    }

    /// <summary>
    /// Unsigned angle, 0 to 180 degrees, between where the head faces and the direction to the
    /// global player.
    /// </summary>
    public float GetLookAtAngleBetween() {
      Vector3 directionTarget = (Globals.player.transform.position - head.position).normalized;
      return Vector3.Angle(head.forward, directionTarget);
    }

    public float PointToLineDistance(Vector3 point, Vector3 lineOrigin, Vector3 lineDirection) {
      // Equals the perpendicular distance only when lineDirection has unit length; otherwise the
      // result is scaled by that length.
      return Vector3.Cross(lineDirection, point - lineOrigin).magnitude;
    }

    public bool LookAtAlignComplete() {
      // Outside Align mode there is nothing to wait for, so callers see the alignment as finished.
      if (lookAtState != LookAtState.Align) {
        return true;
      }
      return lookAtAlignTimer >= lookAtAlignDuration;
    }

    public void SetLookAtStareState() {
      lookAtState = LookAtState.Stare;
    }

    public void SetLookAtFollow() {
      lookAtState = LookAtState.Follow;
    }

    /// <summary>
    /// Starts a timed turn from the head's current rotation toward the player over alignDuration
    /// seconds, advanced in UpdateLookAt.
    /// </summary>
    public void SetLookAtAlignState(float alignDuration) {
      lookAtAlignTimer = 0f;
      lookAtAlignDuration = alignDuration;
      lookAtAlignStart = head.rotation;
      lookAtState = LookAtState.Align;
    }

    public Vector3 GetBossPosition() {
      return bossTransform.position;
    }

    public void SetLookAtFixed() {
      lookAtState = LookAtState.Fixed;
    }

    public void SetLookAtUp() {
      lookAtState = LookAtState.Up;
    }

    private void UpdateLookAt() {
      Quaternion original = head.rotation;
      Quaternion output = original;

      Vector3 target;
      // Once the player has no hit points, the head keeps aiming at the last target instead of
      // tracking the body.
      if (player.GetHitPoints() <= 0) {
        target = previousLookAtPosition;
      } else {
        target = GetLookTargetAdjusted(Globals.player.transform.position);
      }

      Quaternion targetRot = Quaternion.LookRotation((target - head.position).normalized);
      // Compute output based on state
      switch (lookAtState) {
        case LookAtState.Follow:
          output = Quaternion.Slerp(original, targetRot, currentLookAtSpeed * Time.deltaTime);
          break;
        case LookAtState.Align:
          lookAtAlignTimer += Time.deltaTime;
          // With a zero duration the timer is already above zero, so the division gives infinity
          // and Clamp01 makes it 1, snapping the head.
          float t = Mathf.Clamp01(lookAtAlignTimer / lookAtAlignDuration);
          // Always blends from the rotation saved at SetLookAtAlignState, so a moving target is
          // still reached exactly when t reaches 1.
          output = Quaternion.Slerp(lookAtAlignStart, targetRot, t);
          break;
        case LookAtState.Fixed:
          output = targetRot;
          break;
        case LookAtState.Up:
          // Aims 95% of the way from the flattened forward toward world up, keeping a little of
          // the current heading, and turns there slowly at 0.45 per second.
          Vector3 up = Vector3.Lerp(head.forward.Flattened().normalized, Vector3.up, 0.95f);
          Quaternion upRot = Quaternion.LookRotation(up);
          output = Quaternion.Slerp(original, upRot, 0.45f * Time.deltaTime);
          break;
        case LookAtState.Stare:
          break;
      }
      // Assign output
      head.rotation = output;
      // Saved every frame so it can be reused once the player has no hit points.
      previousLookAtPosition = target;
    }

    public void LaunchEverything() {
      for (int i = 0, l = obstacles.Count; i < l; i++) {
        // VelocityChange ignores mass, so each body gains 40 units/s upward at default settings,
        // varied by a random factor between 0.95 and 1.05.
        obstacles[i].AddForce(Vector3.up * obstacleImpulse * Random.Range(1 - obstacleImpulseVariation, 1 + obstacleImpulseVariation), ForceMode.VelocityChange);
      }

      var impulseDir = playerImpulseAmount * Vector3.up;
      player.Launch(impulseDir);
    }

    public Vector3 GetPlayerPosition() {
      return player.GetPlayerPosition();
    }

    public float GetBossDistanceFraction(Vector3 pos, bool flat) {
      var bossPos = bossTransform.position;
      float distance;
      if (flat) {
        distance = (pos - bossPos).Flattened().magnitude;
      } else {
        distance = Vector3.Distance(pos, bossPos);
      }
      // Example: 26 units from the boss with arenaSize 52 gives 0.5, and anything beyond 52 clamps
      // to 1; with flat set, height difference is ignored.
      return Mathf.Clamp01(distance / arenaSize);
    }

    private void UpdateDamage() {
      // Counts down the blink started by Damage.
      if (damageBlinkTimer > 0f) {
        damageBlinkTimer -= Time.deltaTime;

        if (damageBlinkTimer <= 0f) {
          int phase = 0;
          switch (phase) {
            case 1:
              eyeDamage.SetActive(false);
              eyeCrack.SetActive(true);
              break;
            case 2:
              eyeDamage.SetActive(false);
              eyeCrack.SetActive(false);
              eye.gameObject.SetActive(false);
              break;
            case 3:
              pilotDamage.SetActive(false);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Restarts the blink timer at 0.18 s, switches the eye to the plain pupil and marks the boss
    /// hurt until EnterStage or InitiateBattle clears it.
    /// </summary>
    public void Damage() {
      damageBlinkTimer = damageBlinkDuration;

      SetEyeVisuals(eyePupil);

      int phase = 0;
      switch (phase) {
        case 1:
          eyeDamage.SetActive(true);
          break;
        case 2:
          eyeDamage.SetActive(true);
          break;
        case 3:
          pilotDamage.SetActive(true);
          break;
      }

      isHurt = true;
    }

    public void EnterStage(SunBossStage nextStage) {
      currentStage = nextStage;
      // Prepare is called on every entry, even when the same stage object is entered again.
      currentStage.Prepare();
      idleState.idleIncrease = 0f;
      isHurt = false;
    }

    public bool IsVulnerable() {
      return (GetCurrentState() == vulnerableState);
    }

    public bool IsHurt() {
      return isHurt;
    }

    public void CancelAttack() {
      // Only attack states can be cancelled; any other current state is left alone.
      var state = GetCurrentState() as SunBossAttackState;
      if (state != null) {
        state.CancelAttack();
      }
    }

    public float GetAngleDifference() {
      var bossPos = GetBossPosition();
      var headForward = head.forward.Flattened().normalized;
      // Signed angle in degrees, -180 to 180, from the flat direction to the player to the flat
      // head forward, measured about world up.
      return Vector3.SignedAngle(((GetPlayerPosition() - bossPos).Flattened()).normalized, headForward, Vector3.up);
    }

    public bool IsPlayerChargingBullet() {
      return (player.GetBulletChargeFraction() > 0f);
    }

    public void PickNextMoveNew() {
      // Check for passive
      if (arenaHandler.bossPassive) {
        return;
      }

      float playerHeight = player.GetPlayerHeight();
      float groundSurface = player.GetSurfacePos().y;
      var groundGoals = currentStage.GroundGoalsLeft(groundSurface);
      SunBossAttackBase nextAttack = currentStage.PickNextAttack(attackHistory, attackHistoryIndex, playerHeight, groundGoals);
      if (nextAttack == null) {
        return;
      }

      // Add to history
      attackHistoryIndex++;
      // The index moves before the write, so after each write it marks the newest entry; from 9 it
      // wraps to 0 and overwrites the oldest.
      if (attackHistoryIndex >= attackHistory.Length) {
        attackHistoryIndex = 0;
      }
      attackHistory[attackHistoryIndex] = nextAttack.type;

      nextAttack.EnterAttackState(this);
    }

    // Set the pose with conditional blend using a curve
    public void SetPose(Vector3[] pose, float blendDuration = 0f) {
      // With a positive duration the blend runs over later frames in BlendPose; otherwise every
      // piece is set now. pose needs at least one entry per pose piece.
      if (blendDuration > 0f) {
        // Store "from" as current angles
        for (int i = 0, l = posePieces.Length; i < l; i++) {
          poseFrom[i] = posePieces[i].localEulerAngles;
        }
        // Set "to" as target
        poseTo = pose;
        poseBlendTimer = 0f;
        poseBlendDuration = blendDuration;
        poseBlendActive = true;
      } else {
        // Instant set
        for (int i = 0, l = posePieces.Length; i < l; i++) {
          posePieces[i].localEulerAngles = pose[i];
        }
      }
    }

    // Update interpolation if blending active
    private void BlendPose() {
      if (poseBlendActive) {
        poseBlendTimer += Time.deltaTime;
        // t may pass 1 on the last frame; the curve value at that t is applied and the blend then
        // stops.
        float t = poseBlendTimer / poseBlendDuration;
        float curveT = poseBlendCurve.Evaluate(t);

        for (int i = 0, l = posePieces.Length; i < l; i++) {
          Vector3 from = poseFrom[i];
          Vector3 to = poseTo[i];

          // Shortest angle interpolation
          Vector3 blended = new Vector3(
            Mathf.LerpAngle(from.x, to.x, curveT),
            Mathf.LerpAngle(from.y, to.y, curveT),
            Mathf.LerpAngle(from.z, to.z, curveT)
          );

          // LerpAngle takes the short way round: blending 350° to 10° passes through 0°, a 20°
          // turn, not 340°.
          posePieces[i].localEulerAngles = blended;
        }

        if (t >= 1f) {
          poseBlendActive = false;
        }
      }

      // Always update poseCurrent based on current localEulerAngles
      for (int i = 0, l = posePieces.Length; i < l; i++) {
        // poseCurrent mirrors the pieces every frame, blending or not, so it shows the live
        // angles.
        poseCurrent[i] = posePieces[i].localEulerAngles;
      }
    }

    public bool GetBlendActive() {
      return poseBlendActive;
    }

    public void AttachOrbs() {
      if (arenaHandler.orbitExperiment) {
        return;
      }

      // orb_refs is read with the same index as orbContainers, so it needs at least as many
      // entries; orbit experiments skip attaching.
      for (int i = 0, l = orbContainers.Length; i < l; i++) {
        var orbObject = orb_refs[i].gameObject;
        var orb = orbObject.GetComponentNoAlloc<Orb>();
        orbContainers[i].AttachOrb(orb);
        orb.SetTransformToFollow(orbContainers[i].orbAttachPos);
      }
    }

    public MiniStateBase<SunBoss> GetState() {
      return GetCurrentState();
    }

    private Vector3 GetLookTargetAdjusted(Vector3 target) {
      var position = head.position;
      var targetFlat = (target - position).Flattened();

      // Targets closer than 35 units horizontally are pushed out to 35 along the same heading at
      // the target's height, which limits how steeply the head pitches. Example: a player 10 units
      // away at height 2 gives a point 35 units away at height 2.
      var limit = 35f;
      if (targetFlat.magnitude < limit) {
        var posFrom = position + targetFlat.normalized * limit;
        posFrom.y = target.y;
        return posFrom;
      }

      return target;
    }

    public void OnDrawGizmos() {
      if (!showGizmos || !Globals.player) {
        return;
      }

      var lookTarget = GetLookTargetAdjusted(Globals.player.transform.position);
      Gizmos.color = Color.magenta;
      // Shows the adjusted look target, not the raw player position.
      Gizmos.DrawSphere(lookTarget, 1.5f);
    }

    public Vector2 DrawGUI(Vector2 guiPos) {
      if (!showGizmos) {
        return guiPos;
      }

      guiPos.y += 20f;
      guiPos = SunBossArenaHandler.DrawLabel("---- Sun Boss ----", guiPos);
      guiPos = SunBossArenaHandler.DrawLabel("State " + GetCurrentState()?.ToString(), guiPos);
      guiPos = idleState.DrawGUI(guiPos);
      guiPos = beamState.DrawGUI(guiPos);
      guiPos = vulnerableState.DrawGUI(guiPos);

      // Debug
      guiPos = SunBossArenaHandler.DrawLabel("- Attack History -", guiPos);
      // Walks backward from the newest entry, wrapping from 0 to the last slot, so the labels run
      // from newest to oldest.
      int i = attackHistoryIndex;
      for (int n = 0, l = attackHistory.Length; n < l; n++) {
        var attack = attackHistory[i];
        guiPos = SunBossArenaHandler.DrawLabel("Attack [" + i.ToString() + "] " + attack.ToString(), guiPos);
        i--;
        if (i < 0) {
          i = attackHistory.Length - 1;
        }
      }
      guiPos = SunBossArenaHandler.DrawLabel("Extra Idle Time " + idleState.idleIncrease.ToString(), guiPos);

      return guiPos;
    }
  }
}
