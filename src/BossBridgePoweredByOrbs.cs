/*
 * Extends and retracts a bridge made of parts whose animator states are scrubbed by per-part
 * timers, depending on whether orbs are in place. Each Update first lets either the robot key
 * holes, when any are assigned, or the orb switches and covered containers decide bridgeActive
 * through SetBridgeActive. Then every BridgePart moves its timer toward 0 when extending or toward
 * totalLength when retracting, and crossfades its state to the matching normalized time. Trigger
 * exits and per-part trigger points retract parts behind the player. The first part's timer drives
 * the lock and unlock particles, and the parts' summed audio fractions drive the optional move
 * sound.
 */
using System;
using BitCode;
using Gameplay;
using UnityEngine;

public class BossBridgePoweredByOrbs : MonoBehaviour
{
    #region Variables

    public Animator animator;
    public CollisionEvents trigger;

    [Space]
    public BridgePart[] parts;
    public bool disableRetractTriggering;

    public float extendBlendSpeed = 5f;
    public bool initiallyExtended;
    public OrbSwitch[] orbSwitches;
    public OrbRobotKeyHole[] orbRobotKeyHoles;
    public OrbCable[] orbRobotKeyHolesCablesToDisable;
    public OrbSwitchForLiftAnimation[] orbContainersWithCover;
    private bool waitForBotHolesReady;
    private bool useOrbRobotKeyHoles;
    private bool bridgeActive;
    private bool openOrbOrbSwitchCovers;
    private float coverTimer;
    private bool coversOpened;

    #endregion


    private bool playerInside;
    private bool allBotHolesReady;
    private int botHolesReadyCounter;
    private bool bridgeTriggersDisabled;
    private bool cloakOrTeleportBossDefeated;

    [SerializeField, Min(0f)] private float unlockParticlesTime = 2.8f;
    [Space, SerializeField] private ParticleSystem[] unlockParticles;
    [SerializeField, Min(0f)] private float lockParticlesTime = 1.3f;
    [SerializeField] private ParticleSystem[] lockParticles;
    private float _prevParticleTime;

    #region Dynamic Audio

    [Header("Dynamic Audio")]
    public bool useInteractiveAudio;
    public AudioSourceController audMove;
    private bool isPlayingAudMove;
    private AudioParameter paramMoveFrac;

    /// <summary>
    /// Static, so this divisor is shared by every instance; UpdateInteractiveAudio divides the
    /// clamped sum of all parts' audioFrac by it.
    /// </summary>
    [Space] private static float maxCombinedFrac = 3.68f;

    private float previousCombinedFrac;

    private bool waitForplayerToExit;

    public Transform endOfBridge;

    #endregion

    #region Debug

    private bool _debugActivated;
    private float _lastInput;

    #endregion

    public Material disableOrbSwitchRingMaterial;

    private void Start()
    {
        animator.keepAnimatorStateOnDisable = true;

        if (useInteractiveAudio)
        {
            paramMoveFrac = new AudioParameter(audMove, "frac_filtered", this);
        }

        for (int index = 0, length = parts.Length; index < length; index++)
        {
            BridgePart part = parts[index];
            part.Setup(this);
            // Snaps each part to its starting state with no blend, so the scene begins fully
            // extended or fully retracted.
            part.SetExtend(initiallyExtended, false, true);

            if (useInteractiveAudio)
            {
                part.isDynamicAud = true;
            }
        }

        bridgeActive = initiallyExtended;

        if (orbRobotKeyHoles.Length != 0)
        {
            for (int i = 0; i < orbRobotKeyHoles.Length; i++)
            {
                orbRobotKeyHoles[i].transformToOrbContainerFinishedEvent += OrbBotHoleReady;
            }

            // Key-hole mode replaces the orb switch checks in Update, and activation also waits
            // until every key hole has reported ready through OrbBotHoleReady.
            waitForBotHolesReady = true;
            useOrbRobotKeyHoles = true;
        }

        trigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        trigger.OnTriggerExitEvent += OnOtherTriggerExit;
        if (disableRetractTriggering)
        {
            // With retract triggering disabled, trigger exits neither clear playerInside nor
            // retract parts, and UpdatePart never gets permission to retract.
            bridgeTriggersDisabled = true;
        }

        // Seeds the previous particle time from the first part, so the first UpdateParticles call
        // sees no change and plays nothing.
        _prevParticleTime = parts[0].extendTime;
        RefreshEndDelay();
    }

    public void SetLoad_AllBotHolesReady()
    {
        // Load-state path: it marks every key hole ready and the covers already open, so
        // UpdateOrbBotKeyHoles skips both the ready wait and the cover timer.
        botHolesReadyCounter = orbRobotKeyHoles.Length;
        allBotHolesReady = true;
        coversOpened = true;
    }

    private void Update()
    {
        HandleDebugActivate();

        if (useOrbRobotKeyHoles)
        {
            UpdateOrbBotKeyHoles();
        }
        else if (orbSwitches.Length != 0 || orbContainersWithCover.Length != 0)
        {
            UpdateOrbSwtiches();
        }

        // Parts may retract themselves only while the bridge is active, triggers are enabled and
        // the player is inside the volume; each part then checks its own trigger point.
        bool allowBridgeRetract = bridgeActive && !bridgeTriggersDisabled && playerInside;
        for (int i = 0, length = parts.Length; i < length; i++)
        {
            parts[i].UpdatePart(allowBridgeRetract);
        }
        
        if (useInteractiveAudio)
        {
            bool hasCrossed = Globals.player.transform.position.z >= endOfBridge.position.z;
            UpdateInteractiveAudio( hasCrossed );
        }
        
        UpdateParticles();
    }

    private void UpdateOrbSwtiches()
    {
        if (cloakOrTeleportBossDefeated)
        {
            return;
        }

        // Starts true so the loop only has to find one empty holder. Orb switches, when any exist,
        // take priority over covered containers.
        bool allOrbSwitchesHaveOrbs = true;
        if (orbSwitches.Length != 0)
        {
            for (int i = 0; i < orbSwitches.Length; i++)
            {
                if (orbSwitches[i].GetOrbInSwitch() == null)
                {
                    allOrbSwitchesHaveOrbs = false;
                    break;
                }
            }
        }
        else if (orbContainersWithCover.Length != 0)
        {
            for (int j = 0; j < orbContainersWithCover.Length; j++)
            {
                if (orbContainersWithCover[j].orbContainer.GetOrb() == null)
                {
                    allOrbSwitchesHaveOrbs = false;
                    break;
                }
            }
        }

        if (!bridgeActive && allOrbSwitchesHaveOrbs)
        {
            if (orbContainersWithCover.Length != 0)
            {
                for (int k = 0; k < orbContainersWithCover.Length; k++)
                {
                    orbContainersWithCover[k].Close();
                }
            }

            SetBridgeActive(true);
            openOrbOrbSwitchCovers = true;
        }

        // Any empty holder retracts an active bridge in the same frame its orb goes missing.
        if (bridgeActive && !allOrbSwitchesHaveOrbs)
        {
            SetBridgeActive(false);
        }
    }

    private void UpdateInteractiveAudio(bool hasCrossed = false)
    {
        float combinedFrac = 0f;
        for (int i = 0; i < parts.Length; i++)
        {
            combinedFrac += parts[i].audioFrac;
        }

        // The sound plays only while the combined fraction changes between frames, the player is
        // outside the volume and the player is not past endOfBridge; a frame with no change stops
        // it.
        if (combinedFrac != previousCombinedFrac && !waitForplayerToExit && !playerInside && !hasCrossed)
        {
            // Example: a combined value of 1.84 gives 1.84 / 3.68 = 0.5, which inverts to 0.5. A
            // combined value of 0 sends 1, and any sum at or above 3.68 sends 0.
            float curCombinedFrac = Mathf.Clamp(combinedFrac, 0, maxCombinedFrac) / maxCombinedFrac;
            curCombinedFrac = (curCombinedFrac * -1) + 1;
            paramMoveFrac.Set(curCombinedFrac);
            
            if (!isPlayingAudMove)
            {
                Audio.Play(audMove, this);
                isPlayingAudMove = true;
            }
        }
        else if (isPlayingAudMove)
        {
            Audio.Stop(audMove, this);
            isPlayingAudMove = false;
        }

        // Checks if player is inside Bridge while playing sound
        if (playerInside && isPlayingAudMove)
        {
            // Entering mid-sound stops it and sets waitForplayerToExit, which blocks a restart
            // until a frame where the player is outside again.
            Audio.Stop(audMove, this);
            isPlayingAudMove = false;
            waitForplayerToExit = true;
        }

        if (waitForplayerToExit && !playerInside)
        {
            waitForplayerToExit = false;
        }
        previousCombinedFrac = combinedFrac;
    }

    private void UpdateOrbBotKeyHoles()
    {
        if (cloakOrTeleportBossDefeated)
        {
            return;
        }

        if (openOrbOrbSwitchCovers && !coversOpened)
        {
            // Counts up only after an activation has set openOrbOrbSwitchCovers. Once past 2.2
            // seconds it opens the lid of each key hole's OrbBot, and it does so once, because
            // coversOpened then stays true.
            coverTimer += Time.deltaTime;
            if (coverTimer > 2.2f)
            {
                for (int i = 0; i < orbRobotKeyHoles.Length; i++)
                {
                    OrbBot orbBot = orbRobotKeyHoles[i].GetOrbBot();
                    if (orbBot != null)
                    {
                        orbBot.SetClosedLidState(false);
                    }
                }

                coversOpened = true;
            }
        }

        if (!bridgeActive)
        {
            // When waiting on readiness, activation needs every key hole to have reported ready
            // and every one to hold an orb fully in place.
            if (!waitForBotHolesReady || allBotHolesReady)
            {
                int filledKeyHoleCount = 0;
                for (int j = 0; j < orbRobotKeyHoles.Length; j++)
                {
                    // Like the deactivation check below, a missing OrbBot does not count.
                    if (orbRobotKeyHoles[j].GetOrbBot() != null && orbRobotKeyHoles[j].GetOrbBot().orbContainer.OrbFullyInPlace())
                    {
                        filledKeyHoleCount++;
                    }
                }

                if (filledKeyHoleCount == orbRobotKeyHoles.Length)
                {
                    SetBridgeActive(true);
                    openOrbOrbSwitchCovers = true;
                }
            }
        }

        // Debug activation skips this check, so a debug-activated bridge stays extended even with
        // empty key holes.
        if (bridgeActive && !_debugActivated)
        {
            int filledKeyHoleCount = 0;
            for (int k = 0; k < orbRobotKeyHoles.Length; k++)
            {
                OrbBot orbBot = orbRobotKeyHoles[k].GetOrbBot();
                if (orbBot != null && orbBot.orbContainer.OrbFullyInPlace())
                {
                    filledKeyHoleCount++;
                }
            }

            if (filledKeyHoleCount < orbRobotKeyHoles.Length)
            {
                SetBridgeActive(false);
            }
        }
    }

    private void UpdateParticles()
    {
        float extendTime = parts[0].extendTime;
        // No timer change means no threshold was crossed, so there is nothing to play.
        if (extendTime - _prevParticleTime == 0)
        {
            return;
        }

        // The timer falls while extending. With unlockParticlesTime 2.8, going from 2.9 to 2.7
        // crosses it and plays the unlock particles once.
        if (_prevParticleTime > unlockParticlesTime // unextended to extended
            && extendTime <= unlockParticlesTime) // triggered
        {
            foreach (var ps in unlockParticles)
            {
                ps.Play(true);
            }
        }

        // The timer rises while retracting. With lockParticlesTime 1.3, going from 1.2 to 1.4
        // plays the lock particles once.
        if (_prevParticleTime < lockParticlesTime // extended to unextended
            && extendTime >= lockParticlesTime) // triggered
        {
            foreach (var ps in lockParticles)
            {
                ps.Play(true);
            }
        }

        _prevParticleTime = extendTime;
    }

    [ContextMenu("Debug activate")]
    void HandleDebugActivate()
    {
        // Editor-only shortcut: releasing A twice within 0.5 seconds, while the flattened distance
        // to the player is under 10, activates the bridge and marks it debug-activated.
        if (!Application.isEditor)
        {
            return;
        }

        if (Input.GetKeyUp(KeyCode.A))
        {
            if ((Time.time < _lastInput + 0.5f) &&
                (Vector3.Distance(transform.position.Flattened(), Globals.player.transform.position.Flattened()) < 10f))
            {
                _debugActivated = true;
                SetBridgeActive(true);
            }

            _lastInput = Time.time;
        }
    }

    /// <summary>
    /// Sets the flag first, then retargets every part. Parts blend toward the new state unless
    /// skipBlend snaps them there.
    /// </summary>
    public void SetBridgeActive(bool value, bool skipBlend = false)
    {
        bridgeActive = value;
        for (int i = 0, length = parts.Length; i < length; i++)
        {
            parts[i].SetExtend(value, false, skipBlend);
        }
    }

    [ContextMenu("test boss reset")]
    public void CloakBossBridgeReset()
    {
        SetBridgeActive(true, true);
        openOrbOrbSwitchCovers = true;
    }

    [ContextMenu("test activate")]
    public void Activate()
    {
        SetBridgeActive(value: true);
        openOrbOrbSwitchCovers = true;
    }

    public void ForceRetract()
    {
        SetBridgeActive(value: false);
    }

    public void CloakOrTeleportBossDefeated()
    {
        // Makes both orb update routines return early, so the bridge keeps its current state. The
        // switches' components, light rings and cables are turned off, and their base material is
        // swapped.
        cloakOrTeleportBossDefeated = true;

        for (int i = 0; i < orbSwitches.Length; i++)
        {
            orbSwitches[i].enabled = false;
            orbSwitches[i].lightRingRenderer.enabled = false;
            orbSwitches[i].lightRingRendererBase.sharedMaterial = disableOrbSwitchRingMaterial;

            for (int j = 0; j < orbSwitches[i].cableRenderers.Count; j++)
            {
                orbSwitches[i].cableRenderers[j].enabled = false;
            }
        }

        for (int i = 0; i < orbRobotKeyHolesCablesToDisable.Length; i++)
        {
            orbRobotKeyHolesCablesToDisable[i].DisableCable();
        }
    }

    public void SetBridgeTriggersDisabled(bool value)
    {
        bridgeTriggersDisabled = value;
    }

    public bool GetBridgeActive()
    {
        return bridgeActive;
    }

    private void OnOtherTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    private void OnOtherTriggerExit(Collider coll)
    {
        // Exits are ignored while triggers are disabled, which also leaves playerInside true.
        if (coll == Globals.player.collider && !bridgeTriggersDisabled)
        {
            playerInside = false;
            Transform triggerTransform = trigger.transform;
            float playerLocalZ = triggerTransform.InverseTransformPoint(Globals.player.transform.position).z;
            // A negative local Z on the trigger transform means the player left on that side. All
            // parts then retract at once, skipping their end delay.
            if (playerLocalZ < 0f)
            {
                for (int i = 0, length = parts.Length; i < length; i++)
                {
                    parts[i].SetExtend(false, true, false);
                }
            }
        }
    }

    private void OrbBotHoleReady(OrbBot orbBot)
    {
        botHolesReadyCounter++;
        // Counts readiness events and tests for equality with the key hole count.
        // SetLoad_AllBotHolesReady sets the counter straight to that count.
        if (botHolesReadyCounter == orbRobotKeyHoles.Length)
        {
            allBotHolesReady = true;
        }
    }

    private void RefreshEndDelay()
    {
        for (int i = 0, length = parts.Length; i < length; i++)
        {
            parts[i].CalculateEndDelay();
        }
    }

    #region Subclasses

    [Serializable]
    public class BridgePart
    {
        public string name;
        public int layer;
        public UniverseEvent audioEvent;
        public RumbleSettings rumbleRetract;

        [Space] public Transform triggerPoint;
        public GameObject collider;
        public float collisionFraction = 1f;

        [Space] public float animLength;
        public float animSpeed = 1f;
        [Space] public float startDelay;
        public float totalLength;
        [ReadOnly] public float endDelay;

        private int state;
        private BossBridgePoweredByOrbs bridge;

        private bool extend;
        private float extendTimer;
        private float extendAnimSpeed;

        public float extendTime => extendTimer;
        public float audioFrac { get; private set; }
        public bool isDynamicAud;

        public void Setup(BossBridgePoweredByOrbs setBridge)
        {
            bridge = setBridge;
            state = Animator.StringToHash(name);
            CalculateEndDelay();
        }

        public void CalculateEndDelay()
        {
            // Example: totalLength 5, animLength 2, animSpeed 1 and startDelay 0.5 give endDelay
            // 2.5. The animation plays while the timer is between 2.5 and 4.5, holding for 0.5 at
            // the top and 2.5 at the bottom.
            endDelay = totalLength - (animLength / animSpeed) - startDelay;
        }

        public void UpdatePart(bool allowBridgeRetract)
        {
            if (allowBridgeRetract && extend)
            {
                // If the player is behind this part's trigger point, in the point's own local
                // space, the part starts retracting without waiting out the end delay.
                float playerLocalZ = triggerPoint.InverseTransformPoint(Globals.player.transform.position).z;
                if (playerLocalZ < 0f)
                {
                    SetExtend(false, true, false);
                }
            }

            if (extend)
            {
                // Speed eases between -1 and +1 rather than flipping; with extendBlendSpeed 5, a
                // full reversal takes 0.4 seconds.
                extendAnimSpeed = Mathf.MoveTowards(extendAnimSpeed, -1f, bridge.extendBlendSpeed * Time.deltaTime);
            }
            else
            {
                extendAnimSpeed = Mathf.MoveTowards(extendAnimSpeed, 1f, bridge.extendBlendSpeed * Time.deltaTime);
            }

            extendTimer += extendAnimSpeed * Time.deltaTime;
            extendTimer = Mathf.Clamp(extendTimer, 0f, totalLength);
            UpdateAnim();
        }

        public void SetExtend(bool value, bool skipEndDelay, bool skipBlend)
        {
            // Snapping sets the timer and speed to the end state and updates the animation now.
            // UpdateAnim runs before extend is assigned at the end, so its collider check sees the
            // previous extend value.
            if (skipBlend)
            {
                if (value)
                {
                    extendAnimSpeed = -1f;
                    extendTimer = 0f;
                }
                else
                {
                    extendAnimSpeed = 1f;
                    extendTimer = totalLength;
                }

                UpdateAnim();
            }
            else
            {
                if (skipEndDelay)
                {
                    // Retracting from here jumps the timer up to endDelay, so the animation starts
                    // moving at once instead of idling through the end delay.
                    if (!value)
                    {
                        extendAnimSpeed = 1f;
                        if (extendTimer < endDelay)
                        {
                            extendTimer = endDelay;
                        }
                    }

                    UpdateAnim();
                }

                if (value)
                {
                    // At a clamped end the speed flips immediately, because easing from the
                    // opposite sign would keep the timer pinned at the bound for the whole blend.
                    if (extendTimer >= totalLength)
                    {
                        extendAnimSpeed = -1f;
                    }
                }
                else if (extendTimer <= 0f)
                {
                    extendAnimSpeed = 1f;
                }

                if (value != extend)
                {
                    // Rumble and audio fire only on a real change of direction. With dynamic
                    // audio, the one-shot event is raised only while the player is inside.
                    RumbleManager.Rumble(rumbleRetract, triggerPoint.gameObject);
                    if (!isDynamicAud
                        || bridge.playerInside)
                    {
                        UniverseEvent.Trigger(audioEvent, bridge);
                    }
                }
            }

            extend = value;
        }

        private void UpdateAnim()
        {
            // InverseLerp clamps, so timers below endDelay give 0 and timers past the window give
            // 1. A zero-duration crossfade at this normalized time scrubs the state on its layer
            // every frame.
            float time = Mathf.InverseLerp(endDelay, endDelay + (animLength / animSpeed), extendTimer);
            audioFrac = time;
            bridge.animator.CrossFade(state, 0f, layer, time);

            if (ObjectUtils.HasObjectValue(collider))
            {
                bool colliderActive;
                if (extend)
                {
                    // While extending, the collider turns on only near the end: a
                    // collisionFraction of 0.25 requires time above 0.75. While retracting, it
                    // stays on.
                    colliderActive = time > (1f - collisionFraction);
                }
                else
                {
                    colliderActive = true;
                }

                collider.SetActive(colliderActive);
            }
        }
    }
    #endregion
}
