/*
 * Drives a pull sound from a PullPhysicsOrb, using the assigned one or else one found among the
 * parents in Start. While the orb is picked up, it sends the bend fraction and a stretch direction
 * every frame and starts the sound once. When the orb is released, it sends a final bend value and
 * stops the sound.
 */
using UnityEngine;

public class AudioPullOrb : MonoBehaviour
{
    public AudioSourceController pullAud;

    bool isPullAudioPlaying = false;

    AudioParameter pullParam;
    AudioParameter dirParam;
    float previousBendFrac;

    [Space]
    public PullPhysicsOrb pullPhysicsOrbScript;

    void Start()
    {
        pullParam = new AudioParameter(pullAud, "pull_amount", this);
        dirParam = new AudioParameter(pullAud, "pull_direction", this);

        if (pullPhysicsOrbScript != null) return;
        if (GetComponentInParent<PullPhysicsOrb>() != null)
        {
            pullPhysicsOrbScript = GetComponentInParent<PullPhysicsOrb>(); 
        }
    }

    void Update()
    {
        if (pullPhysicsOrbScript == null) return;

        if (pullPhysicsOrbScript.IsPickedUp())
        {
            float bendFrac = pullPhysicsOrbScript.GetCurrentBendFrac();
            pullParam.Set(bendFrac);

            // NOTE: this is for local stretch and unstretch
            bool toggleUnpull = true;
            // Direction is 0 only when the bend holds or shrinks and neither this value nor the
            // last one is 1. For example, 0.6 after 0.8 gives 0, 0.8 after 0.6 gives 1, and any
            // frame at or just leaving 1 gives 1.
            if (bendFrac <= previousBendFrac && bendFrac != 1f && previousBendFrac != 1f)
            {
                toggleUnpull = false;
            }
            if (toggleUnpull)
            {
                dirParam.Set(1f);
            }
            else
            {
                dirParam.Set(0f);
            }

            previousBendFrac = pullPhysicsOrbScript.GetCurrentBendFrac();

            if (!isPullAudioPlaying)
            {
                Audio.Play(pullAud, this);
                isPullAudioPlaying = true;
            }
        }
        else
        {
            if (isPullAudioPlaying)
            {
                pullParam.Set(pullPhysicsOrbScript.GetCurrentBendFrac());
                Audio.Stop(pullAud, this);
                // Reset so the next pickup starts the sound again.
                isPullAudioPlaying = false;
            }
        }
    }
}
