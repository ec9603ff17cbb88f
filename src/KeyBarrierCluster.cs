/*
 * Runs a group of barrier pieces that a key following the player lowers and that can be raised
 * again. A four-state machine (idleUp, moveDown, idleDown, moveUp) is advanced by trigger
 * callbacks and by Update. Start must run Prepare first, and it builds one glow material copy
 * shared by every piece, so a single color change tints the whole cluster. OnTriggerEnter only
 * latches the cluster and hands it to the key through StartRemoveBarrier; the lowering itself
 * starts through the public MoveDown. Update then watches the first piece's up fraction to finish,
 * notify the key and fade the glow, while the SetLoad methods jump straight to an idle state when
 * loading.
 */
using BitCode;
using Welbelor.Save;
using UnityEngine;

public class KeyBarrierCluster : MonoBehaviour
{
    /// <summary>
    /// The state picks the Update branch that runs; lowering reacts only in idleUp, and the
    /// move-up-again trigger reacts only in idleDown.
    /// </summary>
    private enum MyState { idleUp, moveDown, idleDown, moveUp }

    public Transform parent_allKeyBarriers;

    /// <summary>
    /// Holds one reference transform per piece, matched by child index to parent_allKeyBarriers;
    /// Prepare consumes it, destroys it and nulls this field.
    /// </summary>
    public Transform parent_allKeyBarriers_Downrefs;

    /// <summary>
    /// Marked as activated when this cluster is triggered, so the linked cluster ignores its own
    /// trigger and skips the walk-away cancel in Update.
    /// </summary>
    public KeyBarrierCluster connected_keyBarrierCluster;

    private KeyBarrier[] allKeyBarriers;
    /// <summary>
    /// The player's distance to this transform at trigger time is the baseline for the walk-away
    /// cancel in Update.
    /// </summary>
    public Transform keyTargetWhenFarAway;

    public CollisionEvents trigger;
    public CollisionEvents customMoveUpTrigger;
    public CollisionEvents customMoveUpAgainIfNoKeyTrigger;
    public SetKeyTargetTrigger customKeyTargetAfterBarrier;
    public bool startDown;
    public bool moveUpTriggerRequiresPlayerCarryOrb;

    [Space]
    public Material glowMat;
    public Transform extraCollidersFolder;
    public GameObject deactivateWhenDown;
    private Collider[] extraColliders;
    /// <summary>
    /// Accumulates only while moving up; the glow fades back in during its first 0.5 s, and the
    /// state ends once it passes moveUpDuration.
    /// </summary>
    private float moveUpTimer; //Doesn't need to be serialized
    private float moveUpDuration = 1.5F;

    private Color offFogColor;

    //initialize 'sharedGlowMat' once at start and use it for all keys
    Universe universe;
    private Material sharedGlowMat;
    /// <summary>
    /// Base and fog colors read from the shared material in Start; fades lerp between these and
    /// black or offFogColor, and SetLoad_MovedUp restores them.
    /// </summary>
    private Color sharedStartColor1;
    private Color sharedStartColor2;

    [Header("Particles")]
    public ParticleSystem moveDownParticles;
    public ParticleSystem moveUpParticles;

    [Space]
    public AudioSourceController barrierMoveDownSound;
    public AudioSourceController barrierMoveUpSound;
    public AudioSourceController barrierStopDownSound;
    public AudioSourceController barrierStopUpSound;
    public AudioSourceController barrierBlinkAud;

    [Space]
    public AudioSourceController audAdditionalDown;
    /// <summary>
    /// Makes the blink sound play only on the first SetBlink call of this component's life,
    /// whatever the argument.
    /// </summary>
    private bool _hasBarrierBlinkAudPlayed;

    [Space]
    public RumbleSettings rumbleMoving;

    [Space]
    public bool triggerSave;
    public LoadGameStateSystem.GameStates gameState;

    [Space]
    public UniverseEvent evtBarrierStopDown;
    public UniverseEvent evtBarrierStopUp;
    /// <summary>
    /// Resolved in Start into Orb components; an empty array means the move-up trigger has no orb
    /// condition.
    /// </summary>
    public GuidReference[] moveUpRequireTheseOrbsInSection_refs;
    private Orb[] moveUpRequireTheseOrbsInSection;
    public OrbContainer[] allContainersInSection;
    /// <summary>
    /// An orb held in any of these containers makes AreAllOrbsInSection fail at once.
    /// </summary>
    public OrbContainer[] ifOnTheseContainersDoNotCount;

    private bool cheatIsActive;

    public delegate void KeyBarrierClusterEvent();
    public KeyBarrierClusterEvent moveDownStartedEvent;
    public KeyBarrierClusterEvent moveUpStartedEvent;

    [Space]
    public bool isPartOfPair;
    public KeyBarrierCluster otherBarrierInPair;
    [HideInInspector] public bool isPairController; // Makes only one barrier in the pair, instead of both of them, play the move down sound
    /// <summary>
    /// Serialized so that once Prepare has run, including in the editor where it uses
    /// DestroyImmediate, the saved flag keeps it from running again.
    /// </summary>
    [SerializeField] private bool isPrepared;

    private MyState myState;

    /// <summary>
    /// Latches once a key starts removing this barrier or a connected one, so OnTriggerEnter
    /// ignores later entries; only the move-up-again trigger clears it.
    /// </summary>
    private bool moveDown_Activated = false;
    private float distanceToBarrierWhenTriggered;
    /// <summary>
    /// Set when the move-up trigger fires or a save state is applied, so OnMoveUpTriggerEnter
    /// raises the barrier at most once.
    /// </summary>
    private bool hasBeenMovedUp;
    [Space]
    public bool requireCorrectKey;
    /// <summary>
    /// Set by ConnectedRemoveBarrier; it turns off the walk-away cancel in Update for this cluster.
    /// </summary>
    private bool activatedFromOtherBarrier;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void OnDestroy()
    {
        // The material was created with new Material in Start, so this component destroys it.
        if (sharedGlowMat)
            Destroy(sharedGlowMat);
    }

    /// <summary>
    /// Pairs each piece with the downref child at the same index and passes that child to
    /// KeyBarrier.Prepare, then removes the whole downref hierarchy. The downref parent needs at
    /// least as many children as there are pieces, or GetChild throws. Later calls return at once.
    /// </summary>
    public void Prepare()
    {
        if (isPrepared) return;
        for (int b_i = 0, b_c = parent_allKeyBarriers.childCount; b_i < b_c; b_i++)
        {
            var keyBarrierPiece = parent_allKeyBarriers.GetChild(b_i)
                .GetComponent<KeyBarrier>();
            var downRef = parent_allKeyBarriers_Downrefs.GetChild(b_i);
            keyBarrierPiece.Prepare(downRef);
        }

        // Destroy is deferred and meant for play mode; DestroyImmediate is the editor-time path.
        if (Application.isPlaying)
            Destroy(parent_allKeyBarriers_Downrefs.gameObject);
        else
            DestroyImmediate(parent_allKeyBarriers_Downrefs.gameObject);

        // Cleared because the object is gone; isPrepared keeps a second call from dereferencing
        // it.
        parent_allKeyBarriers_Downrefs = null;
        isPrepared = true;
    }

    // Use this for initialization
    private void Start()
    {
        Prepare();
        if (extraCollidersFolder)
        {
            extraColliders = extraCollidersFolder.GetComponentsInChildren<Collider>();
        }
        else
        {
            extraColliders = new Collider[0];
        }
        offFogColor = new Color(15F / 255F, 15F / 255F, 5F / 255F, 1F);

        if (glowMat != null)
        {
            // Copying the material means the color changes below touch only this cluster's rods,
            // not other users of glowMat.
            sharedGlowMat = new Material(glowMat);
        }
        else
        {
            // Without glowMat, the first piece's rod renderer supplies the template, so the
            // cluster needs at least one piece here.
            sharedGlowMat = new Material(parent_allKeyBarriers.GetChild(0).GetComponent<KeyBarrier>().rodGlow.GetComponent<Renderer>().sharedMaterial);
        }

        sharedStartColor1 = sharedGlowMat.GetColor("_BaseColor");
        sharedStartColor2 = sharedGlowMat.GetColor("_FogColor");

        allKeyBarriers = new KeyBarrier[parent_allKeyBarriers.childCount];
        for (int i = 0; i < allKeyBarriers.Length; i++)
        {
            var keyBarrier = parent_allKeyBarriers.GetChild(i).GetComponent<KeyBarrier>();
            // Every rod gets the same instance, so one SetColor call tints the whole cluster.
            keyBarrier.rodGlow.sharedMaterial = sharedGlowMat;
            allKeyBarriers[i] = keyBarrier;
        }

        if (startDown)
        {
            for (int i = 0; i < extraColliders.Length; i++)
            {
                extraColliders[i].enabled = false;
            }

            if (deactivateWhenDown)
                deactivateWhenDown.SetActive(false);

            myState = MyState.idleDown;

            for (int i = 0; i < allKeyBarriers.Length; i++)
            {
                var keyBarrier = allKeyBarriers[i];
                keyBarrier.PlaceDown();
                keyBarrier.StartDown();
            }

            // Lerp with t = 1 returns the target exactly, so a cluster that starts down shows its
            // glow fully off.
            sharedGlowMat.SetColor("_BaseColor", Color.Lerp(sharedStartColor1, Color.black, 1F));
            sharedGlowMat.SetColor("_FogColor", Color.Lerp(sharedStartColor2, offFogColor, 1F));
        }
        else
        {
            myState = MyState.idleUp;
        }

        universe = Universe.GetUniverseInParent(this);

        // Subscribed without a null check, so trigger must be assigned.
        trigger.OnTriggerEnterEvent += OnTriggerEnter;

        if (customMoveUpTrigger)
        {
            customMoveUpTrigger.OnTriggerEnterEvent += OnMoveUpTriggerEnter;
        }

        if (customMoveUpAgainIfNoKeyTrigger)
        {
            customMoveUpAgainIfNoKeyTrigger.OnTriggerEnterEvent += CustomMoveUpAgainIfNoKeyTrigger_OnTriggerEnterEvent;
        }

        // section barrier stuff
        if (moveUpRequireTheseOrbsInSection_refs.Length > 0)
        {
            // Resolved once here; later changes to the refs are not picked up.
            moveUpRequireTheseOrbsInSection = new Orb[moveUpRequireTheseOrbsInSection_refs.Length];
            for (int r_i = 0; r_i < moveUpRequireTheseOrbsInSection_refs.Length; r_i++)
            {
                moveUpRequireTheseOrbsInSection[r_i] = moveUpRequireTheseOrbsInSection_refs[r_i].gameObject.GetComponentNoAlloc<Orb>();
            }
        }
        else
        {
            moveUpRequireTheseOrbsInSection = new Orb[0];
        }

        if (isPartOfPair)
        {
            // The first of a pair to run Start becomes controller, because its partner's flag is
            // still false at that point. The partner then sees true and stays non-controller, so
            // only one of the two plays the move-down sound in MoveDown.
            if (otherBarrierInPair.isPairController == false)
                isPairController = true;
        }
    }

    /// <summary>
    /// Returns true only if every required orb is either with the player or inside a section
    /// container, and none sits in an excluded container. An orb counts as with the player when it
    /// is the carried orb, lies directly in the carried orb's universe, or lies one level deeper. A
    /// container counts when its orb is the required orb, or the required orb lies in that orb's
    /// universe or one level deeper. Example: orb A inside container C's universe is found; an
    /// empty required list gives true.
    /// </summary>
    private bool AreAllOrbsInSection()
    {
        for (int r_i = 0; r_i < moveUpRequireTheseOrbsInSection.Length; r_i++)
        {
            for (int c_i = 0; c_i < ifOnTheseContainersDoNotCount.Length; c_i++)
            {
                // An excluded container fails the whole check even when the orb would otherwise
                // count.
                if (ifOnTheseContainersDoNotCount[c_i].GetOrb() == moveUpRequireTheseOrbsInSection[r_i])
                    return false;
            }
            // CHECK IF CARRIED BY THE PLAYER
            if (moveUpRequireTheseOrbsInSection[r_i] == Globals.player.GetCarriedOrb()) continue;
            if (Globals.player.GetCarriedOrb() != null && moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse() == Globals.player.GetCarriedOrb().GetUniverse()) continue;
            // Walks up one extra level (parent universe's orb's parent universe); the null check
            // covers orbs that have no parent universe.
            if (Globals.player.GetCarriedOrb() != null && moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse() != null && moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse().GetOrb().GetParentUniverse() == Globals.player.GetCarriedOrb().GetUniverse()) continue;


            // Now, in case wasn't 'broken', check if the container is in any of the allContainersInSection!  
            bool foundContainerInSection = false;
            for (int c_i = 0; c_i < allContainersInSection.Length; c_i++)
            {
                // Empty containers are skipped because the checks below dereference the
                // container's orb.
                if (allContainersInSection[c_i].GetOrb() == null) continue;
                if (moveUpRequireTheseOrbsInSection[r_i] == allContainersInSection[c_i].GetOrb())
                {
                    foundContainerInSection = true;
                    // This continue only moves to the next container and the flag stays set, so
                    // one matching container is enough.
                    continue;
                }
                if (moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse() == allContainersInSection[c_i].GetOrb().GetUniverse())
                {
                    foundContainerInSection = true;
                    continue;
                }

                if (moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse() != null && moveUpRequireTheseOrbsInSection[r_i].GetParentUniverse().GetOrb().GetParentUniverse() == allContainersInSection[c_i].GetOrb().GetUniverse()) foundContainerInSection = true;
            }
            if (foundContainerInSection == false)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Restores a saved raised barrier without animation: colliders on, pieces placed up, original
    /// glow colors and idleUp, with hasBeenMovedUp blocking the move-up trigger. It relies on Start
    /// having filled extraColliders and allKeyBarriers.
    /// </summary>
    public void SetLoad_MovedUp()
    {
        hasBeenMovedUp = true;
        for (int i = 0; i < extraColliders.Length; i++)
        {
            extraColliders[i].enabled = true;
        }

        for (var i = 0; i < allKeyBarriers.Length; i++)
        {
            allKeyBarriers[i].LoadMovedUp();
        }

        sharedGlowMat.SetColor("_BaseColor", sharedStartColor1);
        sharedGlowMat.SetColor("_FogColor", sharedStartColor2);

        myState = MyState.idleUp;
    }

    /// <summary>
    /// Restores a saved lowered barrier with both latches set and the glow off. Only the
    /// move-up-again trigger can still act afterwards, because it checks idleDown rather than the
    /// latches.
    /// </summary>
    public void SetLoad_RemovedByKey()
    {
        hasBeenMovedUp = true;
        moveDown_Activated = true;
        for (int i = 0; i < extraColliders.Length; i++)
        {
            extraColliders[i].enabled = false;
        }

        for (var i = 0; i < allKeyBarriers.Length; i++)
        {
            allKeyBarriers[i].StartDown();

            // Pieces flagged to vanish when down are deactivated and their collider is disabled.
            if (allKeyBarriers[i].disableTheEntireObjectWhenDown)
            {
                allKeyBarriers[i].gameObject.SetActive(false);
                allKeyBarriers[i].coll.enabled = false;
            }
        }

        if (deactivateWhenDown)
            deactivateWhenDown.SetActive(false);

        sharedGlowMat.SetColor("_BaseColor", Color.black);
        sharedGlowMat.SetColor("_FogColor", offFogColor);

        myState = MyState.idleDown;
    }

    /// <summary>
    /// Raises the barrier once, only for the player collider and only when the orb conditions hold;
    /// hasBeenMovedUp is set before the save point and MoveUp.
    /// </summary>
    private void OnMoveUpTriggerEnter(Collider coll)
    {
        if (hasBeenMovedUp)
            return;

        // With this flag set, entering without a carried orb does nothing for this entry.
        if (
                moveUpTriggerRequiresPlayerCarryOrb
            && Globals.player.GetCarriedOrb() == null)
            return;
        // An empty required list short-circuits, so AreAllOrbsInSection is not called.
        if (moveUpRequireTheseOrbsInSection.Length == 0 || AreAllOrbsInSection() == true)
        {
            if (Globals.player.collider == coll)
            {
                hasBeenMovedUp = true;
                if (triggerSave)
                    SaveSystem.Instance.TriggerSavePoint(gameState, false);
                MoveUp();
            }
        }
    }

    /// <summary>
    /// Brings a lowered barrier back up if the player enters without a key, and clears
    /// moveDown_Activated so a key can lower it again. It ignores hasBeenMovedUp, so this can
    /// repeat.
    /// </summary>
    private void CustomMoveUpAgainIfNoKeyTrigger_OnTriggerEnterEvent(Collider coll)
    {
        {
            if (Globals.player.collider == coll)
            {
                if (myState == MyState.idleDown)
                {
                    if (Globals.player.GetKeyFollowingPlayer() == null)
                    {
                        moveDown_Activated = false;
                        MoveUp();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enters moveUp and starts the piece animations, particles, sound, rumble and the event;
    /// Update then drives the glow fade and ends the state after moveUpDuration.
    /// </summary>
    private void MoveUp()
    {
        myState = MyState.moveUp;

        for (int i = 0; i < extraColliders.Length; i++)
        {
            extraColliders[i].enabled = true;
        }

        for (var i = 0; i < allKeyBarriers.Length; i++)
        {
            allKeyBarriers[i].MoveUp();
        }

        if (moveUpParticles != null)
        {
            // Stopping emission before Play restarts the effect even if a previous burst is still
            // running.
            moveUpParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            moveUpParticles.Play(true);
        }

        Audio.Play(barrierMoveUpSound, this);

        RumbleManager.Rumble(rumbleMoving, this.gameObject);

        if (moveUpStartedEvent != null)
            moveUpStartedEvent();
    }

    /// <summary>
    /// Starts lowering only when not latched, the first piece is at least half up, the cluster
    /// idles up, the player collider entered and a key follows the player. With requireCorrectKey,
    /// the key's cluster list must contain this one. It reads allKeyBarriers[0], so the cluster
    /// needs at least one piece.
    /// </summary>
    private void OnTriggerEnter(Collider coll)
    {
        if (moveDown_Activated)
            return;

        float isUpFrac = allKeyBarriers[0].GetIsUpFrac();
        // Example: an up fraction of 0.4 is ignored, so a barrier that is still mostly down can't
        // be triggered.
        if (isUpFrac < 0.5F)
        {
            return;
        }

        if (myState == MyState.idleUp) //only if player is not already triggering another key
            if (Globals.player.collider == coll)
                if (Globals.player.GetKeyFollowingPlayer() != null)
                {
                    bool execute = true;
                    if (requireCorrectKey)
                    {
                        execute = false;
                        foreach (KeyBarrierCluster barrier in Globals.player.GetKeyFollowingPlayer().GetKeyBarrierClusters())
                        {
                            if (barrier == this)
                            {
                                execute = true;
                                break;
                            }
                        }
                    }

                    if (execute)
                    {
                        // The latch is set before calling the key, so entries during the key's
                        // approach are ignored.
                        moveDown_Activated = true;

                        Globals.player.GetKeyFollowingPlayer().StartRemoveBarrier(this);
                        // Update cancels the key's aim if the player moves 9 units farther from
                        // keyTargetWhenFarAway than this.
                        distanceToBarrierWhenTriggered = (Globals.player.transform.position - keyTargetWhenFarAway.position).magnitude;
                        // Making the other linked barrier move as well
                        if (connected_keyBarrierCluster != null)
                        {
                            connected_keyBarrierCluster.ConnectedRemoveBarrier();
                        }
                    }
                }
    }

    /// <summary>
    /// Marks a linked cluster as triggered without its own trigger checks; it then ignores its
    /// trigger and skips the walk-away cancel. Its lowering is not started here.
    /// </summary>
    public void ConnectedRemoveBarrier()
    {
        moveDown_Activated = true;
        activatedFromOtherBarrier = true;
    }

    private void CheatRemoveBarrier()
    {
        cheatIsActive = true;
        myState = MyState.moveDown;
        moveDown_Activated = true;

        var key = Globals.player.GetKeyFollowingPlayer();
        if (key != null)
            key.StartRemoveBarrier(this);
        distanceToBarrierWhenTriggered = (Globals.player.transform.position - keyTargetWhenFarAway.position).magnitude;

        MoveDown();
    }

    public Universe GetUniverse()
    {
        return universe;
    }

    /// <summary>
    /// True only when fully down; moving states count as closed, and a cluster with no pieces never
    /// counts as open.
    /// </summary>
    public bool IsCriticalPathOpen()
    {
        if (allKeyBarriers.Length == 0) return false;
        if (myState == MyState.idleDown) return true;

        return false;
    }

    /// <summary>
    /// Public entry that actually lowers the barrier. It turns off the blockers, starts the piece
    /// animations and effects, and raises the event; Update detects the finish through the first
    /// piece's up fraction.
    /// </summary>
    public void MoveDown()
    {
        myState = MyState.moveDown;

        for (int i = 0; i < extraColliders.Length; i++)
        {
            extraColliders[i].enabled = false;
        }

        if (deactivateWhenDown)
            deactivateWhenDown.SetActive(false);

        for (var i = 0; i < allKeyBarriers.Length; i++)
        {
            allKeyBarriers[i].MoveDown();
        }

        if (moveDownParticles != null)
        {
            moveDownParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            moveDownParticles.Play(true);
        }

        // In a pair only the controller plays, at whichever barrier is nearer the player, so the
        // sound is heard once. Example: 3 units from this one and 8 from the partner plays it
        // here.
        if (isPartOfPair)
        {
            if (isPairController)
            {
                if (Vector3.Distance(Globals.player.transform.position, transform.position) < Vector3.Distance(Globals.player.transform.position, otherBarrierInPair.transform.position))
                    Audio.PlayAtTransform(barrierMoveDownSound, transform, this);
                else
                    Audio.PlayAtTransform(barrierMoveDownSound, otherBarrierInPair.transform, this);
            }
        }
        else
        {
            Audio.Play(barrierMoveDownSound, this);
        }


        if (audAdditionalDown)
            Audio.Play(audAdditionalDown, this);

        RumbleManager.Rumble(rumbleMoving, this.gameObject);


        if (moveDownStartedEvent != null)
            moveDownStartedEvent();
    }

    /// <summary>
    /// Forwards the blink state to every piece.
    /// </summary>
    public void SetBlink(bool b)
    {
        if (!_hasBarrierBlinkAudPlayed)
        {
            Audio.Play(barrierBlinkAud, this);
            _hasBarrierBlinkAudPlayed = true;
        }

        for (var i = 0; i < allKeyBarriers.Length; i++)
        {
            allKeyBarriers[i].SetBlink(b);
        }
    }

    private void Update()
    {
        if (myState == MyState.moveUp)
        {
            moveUpTimer += Time.deltaTime;
            // InverseLerp clamps to 0..1: at 0.25 s colorLerp is 0.5, and from 0.5 s on it is 1.
            // The glow goes from off back to its start colors in the first half second and holds
            // until the state ends.
            float colorLerp = Mathf.InverseLerp(0, 0.5F, moveUpTimer);

            //remove color while moving up
            sharedGlowMat.SetColor("_BaseColor", Color.Lerp(sharedStartColor1, Color.black, 1 - colorLerp));
            sharedGlowMat.SetColor("_FogColor", Color.Lerp(sharedStartColor2, offFogColor, 1 - colorLerp));

            // With moveUpDuration at 1.5, the stop event fires and the state returns to idleUp
            // once more than 1.5 s have accumulated.
            if (moveUpTimer > moveUpDuration)
            {

                UniverseEvent.Trigger(evtBarrierStopUp, this, "evtBarrierStopUp");

                RumbleManager.StopRumble(rumbleMoving, this.gameObject);

                myState = MyState.idleUp;
            }
        }
        if (myState == MyState.moveDown)
        {
            // Walk-away cancel: if triggered at 4 units, the key's aim is cancelled once the
            // player is past 13. It fires at most once, and clusters lowered through a connected
            // barrier skip it.
            if (breakCancelled == false && activatedFromOtherBarrier == false)
                if ((Globals.player.transform.position - keyTargetWhenFarAway.position).magnitude > (distanceToBarrierWhenTriggered + 9))
                {
                    breakCancelled = true;
                    Globals.player.GetKeyFollowingPlayer().CancelAimBreak();
                }

            // Only the first piece is checked, and the others are taken to finish with it.
            if (allKeyBarriers[0].GetIsUpFrac() <= 0)
            {
                myState = MyState.idleDown;
                for (int i = 0; i < allKeyBarriers.Length; i++)
                {
                    allKeyBarriers[i].FinishedBarrierRemove();

                    // Put back on the shared material after FinishedBarrierRemove, so the fade
                    // below reaches every rod.
                    allKeyBarriers[i].rodGlow.sharedMaterial = sharedGlowMat;
                }

                // The glow fade runs in the following frames, separately from the state machine.
                fadeOutGlowColor = true;

                if (customKeyTargetAfterBarrier)
                {
                    customKeyTargetAfterBarrier.SetCustomTarget();
                }

                var key = Globals.player.GetKeyFollowingPlayer();
                // The key is notified only if one is still following the player.
                if (key != null)
                    key.BarrierClusterRemoved();

                UniverseEvent.Trigger(evtBarrierStopDown, this, "evtBarrierStopDown");

                RumbleManager.StopRumble(rumbleMoving, this.gameObject);
            }
        }

        // Over 0.5 s the glow fades to off while the key's leg quad alpha goes from 1 to 0; at
        // 0.25 s both are halfway, with alpha 0.5.
        if (fadeOutGlowColor)
        {
            fadeColorTimer += Time.deltaTime;
            var colorLerp = Mathf.InverseLerp(0, 0.5F, fadeColorTimer);
            sharedGlowMat.SetColor("_BaseColor", Color.Lerp(sharedStartColor1, Color.black, colorLerp));
            sharedGlowMat.SetColor("_FogColor", Color.Lerp(sharedStartColor2, offFogColor, colorLerp));

            float keyAlpha = 1F - colorLerp;
            var key = Globals.player.GetKeyFollowingPlayer();
            if (key != null)
            {
                key.SetLegQuadAlphaFrac(keyAlpha);
            }

            if (colorLerp >= 1)
            {
                fadeOutGlowColor = false;
                cheatIsActive = false;
            }
        }
    }

    /// <summary>
    /// Set when the walk-away cancel fires, so it happens at most once.
    /// </summary>
    private bool breakCancelled;


    bool fadeOutGlowColor; //wait to let glow be visible before deleting material transition
    /// <summary>
    /// Elapsed time of the glow fade; it drives colorLerp in Update.
    /// </summary>
    float fadeColorTimer;
}
