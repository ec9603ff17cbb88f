/*
 * Plays a global audio event when this object is hit, optionally setting a velocity parameter from
 * the player's speed first. Start finds the global events component and, with physics on,
 * pre-initializes that parameter. Each collision decides by event type whether to play.
 * PlayCollisionSound then scales and filters the speed before playing at this transform.
 */
using UnityEngine;

public class AudioPhysicsImpact : MonoBehaviour
{
    [Header("Event Type")]
    public AudioGlobalEvents.GlobalEventType eventType;
    AudioGlobalEvents globalEvents;

    [Header("Physics")]
    public bool usePhysics;
    [Space(5)]
    public string velocityParameterName = "velocity";
    [Range(0f, 1f)]
    public float minVelocityThreshold = 0;
    const float maxVelocity = 7.95f;

    
    void Start()
    {
        if(AudioGlobals.instance != null)
        {
            globalEvents = AudioGlobals.instance.GetComponent<AudioGlobalEvents>();
            if(usePhysics)
            {
                globalEvents.PreInitializeParameter((int)eventType, velocityParameterName);
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Stays null when no audio globals existed at Start, so every collision is ignored.
        if(globalEvents == null)
        {
            return;
        }

        // The egg-pole type plays only for a collider carrying RemoteControlledOrbEggNew, and the
        // tube-spring type plays for any collision. Every other type plays only when the
        // collider's parent is the player's transform.
        if(eventType == AudioGlobalEvents.GlobalEventType.remoteEggPole && collision.gameObject.GetComponent<RemoteControlledOrbEggNew>() != null)
        {
            PlayCollisionSound();
        }
        else if(eventType == AudioGlobalEvents.GlobalEventType.TubeSpringImpact)
        {
            PlayCollisionSound();
        }
        else if(collision.collider.transform.parent == Globals.player.transform)
        {
            PlayCollisionSound();
        }
    }

    float GetNormalizedVelocity()
    {
        // Maps player speed into 0..1: a speed of 3.975 gives 0.5, and anything above 7.95 gives
        // 1.
        return Mathf.Clamp(Globals.player.GetVelocity().magnitude, 0, maxVelocity) / maxVelocity;
    }

    void PlayCollisionSound()
    {
        if(usePhysics)
        {
            float playerSpeedNormalized = GetNormalizedVelocity();
            // Speeds below the threshold skip the sound entirely, not just the parameter.
            if(playerSpeedNormalized < minVelocityThreshold)
            {
                return;
            }
            globalEvents.SetGlobalEventParameter((int)eventType, velocityParameterName, playerSpeedNormalized);
        }

        globalEvents.PlayGlobalEvent((int)eventType, this.transform);
    }
}
