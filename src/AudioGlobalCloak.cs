/*
 * Plays cloak-toggle audio each time the rhythm ability raises its toggle event. Update polls
 * until Globals.orbRhythmAbility exists and then subscribes once. Each toggle finds the two
 * nearest cloak blocks within maxDistance and plays a sound at each, unless it is the block
 * registered as the player's. It then sets the block count and the normalized second-closest
 * distance on the main event and plays it. Other code can arm a one-shot drum by calling
 * PrepareForToggleRoomSwitchHit, and optionally SetRemoteSwitchTransform, before the next toggle;
 * both are cleared after that toggle.
 */
using UnityEngine;

public class AudioGlobalCloak : MonoBehaviour
{

    [Header("Config")]
    [Range(0f, 100f)]
    public float maxDistance = 50f;
    public float remoteSwitchMaxDistance = 40f;

    [Header("Global Cloak Main Event")]
    public AudioSourceController globalCloakAud;
    AudioParameter distanceToSecondClosestParam;
    AudioParameter nearbyBlocksCountParam;

    [Space]
    public AudioSourceController closeGlobalCloakAud01;
    public AudioSourceController closeGlobalCloakAud02;

    [Header("Remote Drum Event")]
    [Space(5)]
    public AudioSourceController globalCloakDrumAud;
    AudioParameter drumRemoteSwitchDistParam;
    [ReadOnly, SerializeField] Transform remoteSwitchTransform;
    [ReadOnly, SerializeField] float distanceToRemoteSwitch;
    bool isHookedToEvent;

    [Header("Debug")]
    [ReadOnly] public Transform playerCloakToggleTransform;
    [ReadOnly] public Transform closest;
    [ReadOnly] public Transform secondClosest;
    [Space]
    [ReadOnly, SerializeField] int closeObjectCount;
    [ReadOnly, SerializeField] float distanceToSecondClosest;
    /// <summary>
    /// Armed by PrepareForToggleRoomSwitchHit and consumed by the next ToggleObjectsEvent.
    /// </summary>
    bool isNextCloakToggleRoom;

    void Start()
    {
        nearbyBlocksCountParam = new AudioParameter(globalCloakAud, "nearby_cloak_blocks", this);
        distanceToSecondClosestParam = new AudioParameter(globalCloakAud, "normalized_dist_to_2nd_closest", this);
        drumRemoteSwitchDistParam = new AudioParameter(globalCloakDrumAud, "normalized_dist_to_switch", this);
    }

    void Update()
    {
        if (isHookedToEvent)
            return;

        // The rhythm ability may not exist yet, so keep trying until it does.
        if (Globals.orbRhythmAbility != null)
        {
            Globals.orbRhythmAbility.toggleObjectsEvent += ToggleObjectsEvent;
            isHookedToEvent = true;
        }
    }

    /// <summary>
    /// Unsubscribes only if Update subscribed, so a component destroyed before the ability appeared
    /// does nothing here.
    /// </summary>
    void OnDestroy()
    {
        if (Globals.orbRhythmAbility != null && isHookedToEvent)
            Globals.orbRhythmAbility.toggleObjectsEvent -= ToggleObjectsEvent;
    }


    void ToggleObjectsEvent()
    {
        var playerPos = Globals.player.transform.position;

        //Get closest/2nd closest
        var distanceAnalyzer = CloakToggleObject.distanceAnalyzer;
        // Analyze2Closest writes closest and secondClosest through the refs and returns the count
        // it found within maxDistance, which becomes the nearby-blocks parameter.
        closeObjectCount = distanceAnalyzer
            .Analyze2Closest(playerPos, maxDistance, ref closest, ref secondClosest);

        PlayNearCloakAudio(closest, closeGlobalCloakAud01);
        PlayNearCloakAudio(secondClosest, closeGlobalCloakAud02);

        //Set close cloak audio info
        nearbyBlocksCountParam.Set(closeObjectCount);

        //Play global cloak audio
        if (secondClosest != null) distanceToSecondClosest = Mathf.Clamp(Vector3.Distance(playerPos, secondClosest.transform.position), 0, maxDistance);
        else distanceToSecondClosest = maxDistance;
        // The distance is clamped to maxDistance and divided by it: with maxDistance 50, a block
        // 20 away gives 0.4, and having no second block gives 1.
        distanceToSecondClosestParam.Set(distanceToSecondClosest / (maxDistance));
        Audio.Play(globalCloakAud, this);

        
        //Remote Switch drums play if this was the toggle room
        if (remoteSwitchTransform != null && isNextCloakToggleRoom)
        {
            // Normalized the same way against remoteSwitchMaxDistance: 10 away with the default 40
            // gives 0.25. If no transform was set, the drum still plays with the previous
            // parameter value.
            distanceToRemoteSwitch = Mathf.Clamp(Vector3.Distance(playerPos, remoteSwitchTransform.position), 0f, remoteSwitchMaxDistance);
            drumRemoteSwitchDistParam.Set(distanceToRemoteSwitch / remoteSwitchMaxDistance);
        }
        if (isNextCloakToggleRoom) Audio.Play(globalCloakDrumAud, this);
        
        
        // Both arming values reset after every toggle, so each arming applies to one toggle only.
        isNextCloakToggleRoom = false;
        remoteSwitchTransform = null;
    }

    void PlayNearCloakAudio(Transform cloakBlockTransform, AudioSourceController asc)
    {
        if (cloakBlockTransform == null)
            return;

        // The block registered as the player's own gets no positional sound.
        if (cloakBlockTransform != playerCloakToggleTransform)
            Audio.PlayAtTransform(asc, cloakBlockTransform, this);
    }

    public void SetPlayerCloakBlock(CloakToggleObject cloakBlock)
    {
        playerCloakToggleTransform = cloakBlock.transform;
    }

    /// <summary>
    /// Clears only when the block matches the stored one, so removing a different block leaves the
    /// current one in place.
    /// </summary>
    public void RemovePlayerCloakBlock(CloakToggleObject cloakBlock)
    {
        if (cloakBlock.transform == playerCloakToggleTransform)
            playerCloakToggleTransform = null;
    }

    public void SetRemoteSwitchTransform(Transform trans)
    {
        remoteSwitchTransform = trans;
    }

    public void PrepareForToggleRoomSwitchHit()
    {
        isNextCloakToggleRoom = true;
    }
}
