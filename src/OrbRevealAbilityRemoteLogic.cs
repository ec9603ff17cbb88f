/*
 * Each frame it compares horizontal distances from the transversium orb against the reveal
 * ability's render radius. Bridge station doors, the bridge floor colliders and the orb bot's
 * footing are each opened or removed depending on whether they fall inside that revealed circle.
 * If the floor vanishes under the player, a scripted fall takes over: the player is frozen,
 * slowed, animated, pushed past pivot planes and unfrozen after landing. Start wires the trigger
 * events and resolves references, and Update reads them unguarded. Nothing in Update runs until
 * the culling flag is true.
 */
using BitCode;
using UnityEngine;

public class OrbRevealAbilityRemoteLogic : MonoBehaviour {
    /// <summary>
    /// Gates all of Update; Start clears it only when an enable trigger is assigned, so the logic
    /// stays idle until something enters that trigger.
    /// </summary>
    bool _cullingIsEnabled = true;
    /// <summary>
    /// Mirrors the enabled state of every bridgeFloorCollider entry, so the colliders are toggled
    /// once per change instead of every frame.
    /// </summary>
    bool _bridgeFloorActive = true;
    public bool requireRolling = false;

    public GuidReference tranversiumOrb_Ref;
    public CollisionEvents culling_enableScriptTrigger;
    public CollisionEvents culling_disableScriptTrigger;
    public InvisibleBridgeStation[] bridgesStations;
    /// <summary>
    /// Indexed in parallel with bridgesStations, so it needs at least as many entries; a positive
    /// bias opens that door before the reveal radius actually reaches it.
    /// </summary>
    public float[] bridgesStationEnableRadiusBias;
    public Collider[] bridgeFloorCollider;
    public GuidReference orbBotRef;    

    Orb _tranversiumOrb = null;
    Gameplay.OrbBot _orbBot = null;    

    void Awake() {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start() {
        if (culling_enableScriptTrigger) {
            _cullingIsEnabled = false;
            culling_enableScriptTrigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        }

        if (culling_disableScriptTrigger) {
            culling_disableScriptTrigger.OnTriggerEnterEvent += OnOtherTriggerExit;
        }

        // Update dereferences _tranversiumOrb without a null check, so this reference must
        // resolve.
        _tranversiumOrb = tranversiumOrb_Ref.gameObject.GetComponentNoAlloc<Orb>();

        if (orbBotRef.gameObject != null) {
            _orbBot = orbBotRef.gameObject.GetComponent<Gameplay.OrbBot>();
        }

        // Station doors are driven only by OpenDoor and CloseDoor from Update from here on.
        for (int i = 0; i < bridgesStations.Length; i++) {
            bridgesStations[i].DisableCollisionHandling();
        }
    }

    void OnOtherTriggerEnter(Collider coll) {
        _cullingIsEnabled = true;
    }

    void OnOtherTriggerExit(Collider coll) {
        _cullingIsEnabled = true;
    }

    /// <summary>
    /// True only while the aura is showing and its radius fraction is above 0.4; a fraction of 0.5
    /// passes, exactly 0.4 does not.
    /// </summary>
    bool IsAuraHalfOut() {
        return Globals.orbRevealAbility.GetShowingAura() && Globals.orbRevealAbility.GetRadiusFrac() > 0.4f;
    }

    void OpenDoor(InvisibleBridgeStation invisibleBridgeStation) {
        // Disabling the door and its nav mesh obstacle lets both the player and the bot's
        // pathfinding pass.
        invisibleBridgeStation.door.enabled = false;

        if (invisibleBridgeStation.navMeshObstacle) {
            invisibleBridgeStation.navMeshObstacle.enabled = false;
        }
    }

    void CloseDoor(InvisibleBridgeStation invisibleBridgeStation) {
        invisibleBridgeStation.door.enabled = true;

        // With a Transversium orb in the bot's container the obstacle stays off so it can path
        // across; otherwise it is enabled only beyond 3 units of flat distance, and within 3 units
        // it keeps whatever state it had.
        if (invisibleBridgeStation.navMeshObstacle && _orbBot != null) {
            Orb orb = _orbBot.orbContainer.GetOrb();
            
            float distance = Vector3.Distance(_orbBot.transform.position.Flattened(), invisibleBridgeStation.navMeshObstacle.transform.position.Flattened());
            
            if (orb != null && orb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) {
                invisibleBridgeStation.navMeshObstacle.enabled = false;
            }
            else if (distance > 3f) {
                invisibleBridgeStation.navMeshObstacle.enabled = true;
            }
        }
    }

    // Timers for fall timings
    public Transform[]  fallDownMinimumXPivots;
    bool                playerIsFalling         = false;
    float               timeOnGround            = 0;

    bool    playerLanded    = false;
    float   fallTimer       = 0;    
    
    void Update() {
        if (!_cullingIsEnabled) {
            return;
        }
        
        // Fall time
        if (playerIsFalling) {
            fallTimer += Time.deltaTime;
            
            for (int i = 0; i < fallDownMinimumXPivots.Length; i++) {
                if (fallDownMinimumXPivots[i].worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x < 0) {
                    Globals.player.transform.position += fallDownMinimumXPivots[i].right * Time.deltaTime * 2.5f;
                    Vector3 vel = Globals.player.GetVelocity();
                    vel.x = 0;
                    vel.z = 0;
                    Globals.player.SetVelocity(vel);
                }
            }
            
            // The 0.1 s minimum keeps the first frames of the fall, when the player may still read
            // as grounded, from counting as a landing; the land animation plays once.
            if (Globals.player.IsOnGround && fallTimer > 0.1f) {
                timeOnGround += Time.deltaTime;

                if (playerLanded == false) {
                    playerLanded = true;
                    Globals.player.playerAnimation.PlayLand(0);
                    Globals.player.SetPlayerIsJumping(false);
                }
            }

            // timeOnGround is not reset if the player leaves the ground again, so the fall ends
            // after 0.31 s of total grounded time.
            if (timeOnGround > 0.31f) {
                playerIsFalling = false;
                Globals.player.UnFreeze();
            }
        }

        float radius = Globals.orbRevealAbility.GetTransversiumRenderRadius();

        for (int i = 0; i < bridgesStations.Length; i++) {
            // Height is dropped so the test is a flat circle; squared values avoid a square root,
            // e.g. radius 4 and bias 1 open the door while the squared distance is under 25.
            Vector3 offsetToOrb = _tranversiumOrb.transform.position - bridgesStations[i].door.transform.position;
            offsetToOrb.y       = 0;
            if (IsAuraHalfOut() && offsetToOrb.sqrMagnitude < (radius + bridgesStationEnableRadiusBias[i]) * (radius + bridgesStationEnableRadiusBias[i])) {
                OpenDoor(bridgesStations[i]);
            }
            else {
                CloseDoor(bridgesStations[i]);
            }
        }

        Vector3 dir = _tranversiumOrb.transform.position - Globals.player.transform.position;
        dir.y       = 0;
        // While the player carries the orb itself, the floor is kept on unconditionally.
        if (Globals.player.GetCarriedOrb() != _tranversiumOrb) {
            if (IsAuraHalfOut() && dir.sqrMagnitude < (radius + 0.5f) * (radius + 0.5f)) {
                // The floor only comes back once the player has some ground collider; otherwise
                // this is retried next frame.
                if (!_bridgeFloorActive && Globals.player.GetCurrentGroundCollider() != null) {
                    _bridgeFloorActive = true;
                    for (int i = 0; i < bridgeFloorCollider.Length; i++) {
                        bridgeFloorCollider[i].enabled = true;
                    }
                }
            }
            else {
                if (_bridgeFloorActive) {
                    // The player counts as on the bridge only if the current ground collider is
                    // one of the bridge colliders; the fall must start before they are disabled
                    // below.
                    bool playerIsOnBridge = false;
                    for (int i = 0; i < bridgeFloorCollider.Length; i++) {
                        if (Globals.player.GetCurrentGroundCollider() == bridgeFloorCollider[i]) {
                            playerIsOnBridge = true;
                        }
                    }

                    if (playerIsOnBridge) {
                        fallTimer         = 0;
                        playerIsFalling   = true;
                        playerLanded      = false;
                        timeOnGround      = 0;
                        Globals.player.Freeze();
                        Globals.player.SetPlayerIsJumping(true);
                        // Velocity is halved and the player frozen so the scripted fall, not
                        // normal control, moves them until the landing timer above finishes.
                        Globals.player.SetVelocity(Globals.player.GetVelocity() * 0.5f);
                        Globals.player.playerAnimation.PlayFall(0.05f);
                    }

                    _bridgeFloorActive = false;
                    for (int i = 0; i < bridgeFloorCollider.Length; i++) {
                        bridgeFloorCollider[i].enabled = false;
                    }                                    
                }
            }
        }
        else {
            if (!_bridgeFloorActive) {
                _bridgeFloorActive = true;
                for (int i = 0; i < bridgeFloorCollider.Length; i++) {
                    bridgeFloorCollider[i].enabled = true;
                }
            }
        }

        if (_orbBot != null && _orbBot.gameObject.activeInHierarchy) {
            // The bot is only checked when active and not holding a Transversium orb; a 3-unit
            // downward ray on its ground layer, ignoring triggers, decides whether it stands on
            // the bridge.
            if (_orbBot.orbContainer.GetOrb() == null || _orbBot.orbContainer.GetOrb().orbAbility != OrbAbility.OrbAbilityTypes.Transversium) {
                bool orbBotOnBridge = false;
                RaycastHit hit;

                if (Physics.Raycast(_orbBot.transform.position, Vector3.down, out hit, 3f, _orbBot.groundLayer, QueryTriggerInteraction.Ignore)) {
                    for (int i = 0; i < bridgeFloorCollider.Length; i++) {
                        if (bridgeFloorCollider[i] == hit.collider) {
                            orbBotOnBridge = true;
                        }
                    }
                }

                Vector3 dir2 = _tranversiumOrb.transform.position - _orbBot.transform.position;
                dir2.y = 0;

                // Uses the same radius plus 0.5 margin as the player, and calls the bot's fall on
                // every frame the condition holds.
                if (orbBotOnBridge && IsAuraHalfOut() && dir2.sqrMagnitude > (radius + 0.5f) * (radius + 0.5f)) {     
                    _orbBot.StartFallFromTransversiumBridge();
                }                
            }
        }
    }
}
