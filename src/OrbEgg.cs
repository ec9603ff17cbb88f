/*
 * Runs an egg-shaped shell that holds the hologram ability's orb in an OrbContainer. Once the
 * ability is unlocked (or startActive is set), Update waits a random delay and then plays the
 * shell's Grow animation. At 40% of that clip the egg becomes active and gives the orb to the
 * container. While the player is in this egg's universe, interactability follows the active state
 * and what the player carries; it gates pickup, the mist effect and the player's list of nearby
 * holograms. A pickup or grab hides the orb and plays Hide, and LateUpdate then times a Reset that
 * regrows the egg when autoSpawnNewEgg is set.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public class OrbEgg : MonoBehaviour
{
    public OrbContainer orbContainer;
    public Animator shellAnimator;
    public Transform optional_translateScaleUpFromHere;
    public GameObject shellParentObject;
    public Transform shellMeshTransform;
    public Collider myCollider;
    public RemoteControlledOrbEggNew optionalRemoteEggReference;
    public bool autoSpawnNewEgg = true;
    public bool startActive;
    private bool _isInteractable = false;
    private bool _isActive = false;
    private float _currentEggScale;
    /// <summary>
    /// The same hash is used to play Grow and to check, through shortNameHash in Update, whether
    /// Grow is the current state.
    /// </summary>
    int animID_grow = Animator.StringToHash("Grow");
    [FormerlySerializedAs("isActiveEffect")]
    public ParticleSystem interactiveParticles;
    public ParticleSystem eggMistVfx;
    private bool pickupFollowActive;
    private Orb _orbToHide;
    private float _hideOrbTimer;
    [FormerlySerializedAs("popDuration")]
    public float scaleDownDuration = 0.5f;
    public float resetIdleDuration;
    /// <summary>
    /// Starts at -0.5, so the first delay lasts half a second longer than its target: with
    /// startActive the target is 0, so the egg appears after about 0.5 s.
    /// </summary>
    private float firstDelayTimer = -0.5f;
    [Space]
    public RumbleSettings rumblePickup;
    Orb hologramOrb;
    Universe universe;
    AudioGlobalEvents audGlobalEvents;
    int pickupAudGlobalEventIndex;
    int growAudGlobalEventIndex;
    bool growAudHasPlayed;
    Vector3 colliderStartPos;
    /// <summary>
    /// Set by Reset and AbilityUnlocked, and cleared once Grow passes 40%, so each grow activates
    /// the egg exactly once.
    /// </summary>
    bool setActiveWhenScaleUp;
    bool abilityUbnlocked;
    bool delayFirstEggBlowUpActive;
    float firstDelayTarget;
    bool mistActive;
    bool addedToPlayerList;

    void Start()
    {
        universe = Universe.GetUniverseInParent(gameObject);
        hologramOrb = Globals.orbHologramAbility.GetOrb();
		
		// Keeps the Grow or Hide state when the object is disabled, so the shell does not restart
		// its animation when it is enabled again.
		shellAnimator.keepAnimatorStateOnDisable = true;
		
        orbContainer.orbPickUpEvent += OrbPickUpEvent;
        // The collider stays off until AbilityUnlocked or Reset turns it on.
        myCollider.enabled = false;
        // World position that the collider lerps toward during Grow when
        // optional_translateScaleUpFromHere is set.
        colliderStartPos = myCollider.transform.position;

        shellParentObject.gameObject.SetActive(false);
        SetIsActive(false);

        // startActive skips the ability-unlocked check and starts the spawn delay with a target of
        // zero.
        if (startActive)
        {
            delayFirstEggBlowUpActive = true;
            firstDelayTarget = 0;
        }

        if (Application.isEditor)
        {
            shellParentObject.gameObject.AddComponent<Annotation>().type = Annotation.Type.Custom;
        }

        // Without AudioGlobals, audGlobalEvents stays null and every sound call below is skipped.
        if (AudioGlobals.instance != null)
        {
            audGlobalEvents = AudioGlobals.instance.GetComponent<AudioGlobalEvents>();
            pickupAudGlobalEventIndex = audGlobalEvents.GetIndexFromType(AudioGlobalEvents.GlobalEventType.teleportOrbPickup);
            growAudGlobalEventIndex = audGlobalEvents.GetIndexFromType(AudioGlobalEvents.GlobalEventType.teleportEggGrow);
        }
    }

    /// <summary>
    /// Subscribed in Start and raised by the container when the player takes the orb.
    /// </summary>
    private void OrbPickUpEvent()
    {
        if (audGlobalEvents != null)
        {
            audGlobalEvents.PlayGlobalEvent(pickupAudGlobalEventIndex, transform);
        }

        RumbleManager.Rumble(rumblePickup, gameObject, false);

        HideOrb();

        // The collider stays off until Reset runs.
        myCollider.enabled = false;
        interactiveParticles.Play();
    }

    /// <summary>
    /// Same hiding path as a pickup, but this method releases the orb from the container itself and
    /// tells the optional remote egg. It plays no sound and no rumble.
    /// </summary>
    public void GrabEggViaOrbGRabber()
    {
        HideOrb();
        orbContainer.ReleaseOrb();

        myCollider.enabled = false;
        interactiveParticles.Play();

        if (optionalRemoteEggReference)
        {
            optionalRemoteEggReference.OrbGrabberGrabbedEgg();
        }
    }

    /// <summary>
    /// Hides the orb's graphics and marks the egg hidden with the timer at zero. LateUpdate then
    /// shows the graphics again and counts toward Reset.
    /// </summary>
    public void HideOrb()
    {
        pickupFollowActive = true;
        _orbToHide = Globals.orbHologramAbility.GetOrb();
        _orbToHide.GetOrbGraphicsController().gameObject.SetActive(false);
        _hideOrbTimer = 0f;

        SetIsActive(false);
        shellAnimator.Play("Hide");
    }

    public bool IsActive()
    { return _isActive; }

    private void SetIsInteractable(bool state)
    {
        if (_isInteractable == state)
        { return; }

        _isInteractable = state;

        // Pickup is blocked whenever the egg is not interactable.
        orbContainer.disablePickUp = !_isInteractable;
    }

    private void SetIsActive(bool state)
    {
        if (state == _isActive)
        { return; }

        _isActive = state;

        // Each time the egg becomes active, the hologram orb is placed back into this egg's
        // container.
        if (state)
        { orbContainer.SetTeleportOrb(Globals.orbHologramAbility); }
    }

    public bool IsHidden()
    {
        return pickupFollowActive;
    }

    /// <summary>
    /// Clears the hidden flag, so LateUpdate stops following the orb, and restarts Grow. The egg
    /// becomes active again only when Update sees Grow pass 40%.
    /// </summary>
    public void Reset()
    {
        pickupFollowActive = false;
        
        shellParentObject.transform.localPosition = Vector3.zero;
        setActiveWhenScaleUp = true;

        if (optional_translateScaleUpFromHere)
        {
            // Starts the collider at the scale-up origin, which matches the Lerp in Update at
            // scale zero.
            myCollider.transform.position = optional_translateScaleUpFromHere.transform.position;
        }

        myCollider.enabled = true;

        shellAnimator.Play(animID_grow);

        growAudHasPlayed = false;
    }

    /// <summary>
    /// First appearance of the egg: shows the shell, enables the collider and starts Grow with a
    /// random animator _offset.
    /// </summary>
    public void AbilityUnlocked()
    {
        setActiveWhenScaleUp = true;

        abilityUbnlocked = true;
        myCollider.enabled = true;
        shellParentObject.SetActive(true);

        shellAnimator.Play(animID_grow);
        shellAnimator.SetFloat("_offset", UnityEngine.Random.Range(0f, 1f));
    }

    /// <summary>
    /// mistActive remembers the last state, so Play and Stop are called only when interactability
    /// changes.
    /// </summary>
    void UpdateMistVfx()
    {
        if (!mistActive && _isInteractable)
        {
            mistActive = true;
            eggMistVfx.Play();
        }
        else if (mistActive && !_isInteractable)
        {
            mistActive = false;
            eggMistVfx.Stop();
        }
    }

    void OnEnable()
    {
        // Restarts the mist if it was on when the object was disabled.
        if (mistActive)
        { eggMistVfx.Play(); }
    }

    private void Update()
    {
        // Spawn and interactability logic runs only while the player is in this egg's universe.
        // Collider scaling during Grow runs in any universe.
        bool isInSameUniverse = Globals.warpManager.GetCurrentUniverse() == universe;

        if (isInSameUniverse)
        {
            UpdateMistVfx();

            if (!abilityUbnlocked && !delayFirstEggBlowUpActive && hologramOrb.IsAbilityUnlocked() && autoSpawnNewEgg)
            {
                delayFirstEggBlowUpActive = true;
                // Each egg waits a random 1.5 to 4.5 s so that eggs do not all appear at once.
                firstDelayTarget = UnityEngine.Random.Range(1.5f, 4.5f);
            }

            if (delayFirstEggBlowUpActive)
            {
                firstDelayTimer += Time.deltaTime;
                if (firstDelayTimer > firstDelayTarget)
                {
                    delayFirstEggBlowUpActive = false;

                    AbilityUnlocked();
                }
            }

            // Before the first appearance, interactability is never updated and stays false.
            if (!abilityUbnlocked)
            { return; }

            if (!_isActive)
            {
                SetIsInteractable(false);
            }
            else if (Globals.player.GetCarriedOrb() != null && Globals.player.GetCarriedOrb() != hologramOrb)
            {
                SetIsInteractable(false);
            }
            else
            {
                SetIsInteractable(true);
            }
        }

        var stateInfo = shellAnimator.GetCurrentAnimatorStateInfo(0);

        if (stateInfo.shortNameHash == animID_grow)
        {
            // The shell mesh's X scale is the egg scale used for the collider, the sound and the
            // hologram list.
            _currentEggScale = shellMeshTransform.localScale.x;

            if (audGlobalEvents != null)
            {
                // The grow sound waits until the pickup event has played and the shell is still
                // below 0.2 scale, so it starts near the beginning of a regrow.
                if (_currentEggScale < 0.2f && !growAudHasPlayed && audGlobalEvents.GlobalEventHasPlayed(pickupAudGlobalEventIndex))
                {
                    audGlobalEvents.PlayGlobalEvent(growAudGlobalEventIndex, transform);
                    growAudHasPlayed = true;
                }
            }

            if (setActiveWhenScaleUp && stateInfo.normalizedTime >= 0.4f)
            {
                setActiveWhenScaleUp = false;
                SetIsActive(true);
            }

            shellParentObject.transform.localPosition = Vector3.zero;

            // The collider follows the egg's scale. With a translate origin it instead moves from
            // that origin to its start position as the scale goes from 0 to 1: at scale 0.5 it
            // sits halfway, at unit scale.
            myCollider.transform.localScale = Vector3.one * _currentEggScale;

            if (optional_translateScaleUpFromHere)
            {
                myCollider.transform.position = Vector3.Lerp(optional_translateScaleUpFromHere.position, colliderStartPos, _currentEggScale);
                myCollider.transform.localScale = Vector3.one;
            }
        }

        // _currentEggScale changes only during Grow, so after growing it keeps its last value and
        // the list check keeps running.
        if (isInSameUniverse && _currentEggScale > 0)
        {
            UpdateAddToPlayerHologramList();
        }
    }

    /// <summary>
    /// Keeps the player's hologram list up to date using a square area on X and Z. The egg is added
    /// within 10 units and removed only beyond 11 units or when it is not interactable. For
    /// example, at an X distance of 10.5 it stays in the list if it was already added, but is not
    /// added otherwise.
    /// </summary>
    void UpdateAddToPlayerHologramList()
    {
        float playerToEggDifferenceX = math.abs(Globals.player.transform.position.x - transform.position.x);
        float playerToEggDifferenceZ = math.abs(Globals.player.transform.position.z - transform.position.z);
        if (!addedToPlayerList && playerToEggDifferenceX < 10 && playerToEggDifferenceZ < 10 && _isInteractable)
        {
            Globals.player.AddOrbHologramToList(this);
            addedToPlayerList = true;
        }
        else if (addedToPlayerList)
        {
            if (playerToEggDifferenceX > 11 || playerToEggDifferenceZ > 11 || !_isInteractable)
            {
                Globals.player.RemoveOrbHologramFromList(this);
                addedToPlayerList = false;
            }
        }
    }

    private void LateUpdate()
    {
        if (!abilityUbnlocked)
        { return; }

        if (!pickupFollowActive)
        { return; }

        // From the second hidden frame on, the shell follows the hidden orb's position.
        if (_hideOrbTimer > 0f)
        {
            shellParentObject.transform.position = _orbToHide.transform.position;
        }

        // Shows the orb's graphics again one frame after HideOrb hid them.
        if (!_orbToHide.GetOrbGraphicsController().gameObject.activeSelf)
        {
            _orbToHide.GetOrbGraphicsController().gameObject.SetActive(true);
        }

        if (_hideOrbTimer <= 0f || _orbToHide.GetOrbGraphicsController().gameObject.activeSelf)
        {
            _hideOrbTimer += Time.deltaTime;
        }

        // For example, with scaleDownDuration 0.5 and resetIdleDuration 2, Reset runs about 2.5 s
        // after the orb was hidden.
        if (_hideOrbTimer > scaleDownDuration + resetIdleDuration && autoSpawnNewEgg)
        {
            Reset();
        }
    }

    public float GetEggScale()
    {
        return _currentEggScale;
    }
}
