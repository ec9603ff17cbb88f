/*
 * Turns an orb's rolling state into audio. Each frame it compares the orb's rolling flag with the
 * value it saw last and fires the start or stop event when the flag changes. While the orb rolls,
 * it keeps the roll sound's "pipe_mat" parameter matched to the material of the orb's current pipe
 * system.
 */
using FMODUnity;
using UnityEngine;

public class AudioOrbPipe : MonoBehaviour
{
    public Orb orb;

    public UniverseEvent evtRollStart;
    public UniverseEvent evtRollStop;
    public UniverseEvent evtHitContainer;

    [Range(0.1f, 10f)]
    public float speedScale = 1f;

    [Space]
    public AudioSourceController rollAud;

    private bool isRolling = false;
    Pipe.PipeMaterial currentPipeMaterial;
    /// <summary>
    /// Created in Start, so Update depends on Start having run first.
    /// </summary>
    AudioParameter paramPipeMaterial;

    void Start()
    {
        paramPipeMaterial = new AudioParameter(rollAud, "pipe_mat", this);
    }

    void Update()
    {
        bool isNowRolling = orb.GetIsRolling();
        if (isRolling != isNowRolling)
        {
            if (isNowRolling)
            {
                UniverseEvent.Trigger(evtRollStart, this, "evtRollStart");
                // Caching the material here means the check further down in the same frame sees no
                // change and skips a second Set.
                currentPipeMaterial = orb.GetCurrentPipeSystem().currentPipeMaterial;
                paramPipeMaterial.Set((float)currentPipeMaterial);
            }
            else
            {
                UniverseEvent.Trigger(evtRollStop, this, "evtRollStop");

                // A stop that leaves the orb in a container also fires the container-hit event.
                if(orb.GetCurrentOrbContainer() != null)
                {
                    UniverseEvent.Trigger(evtHitContainer, this, "evtHitContainer");
                }
            }

            isRolling = isNowRolling;
        }

        if(isRolling)
        {
            Pipe.PipeMaterial pipeMaterial = orb.GetCurrentPipeSystem().currentPipeMaterial;
            // The parameter is written only when the material changes, not on every frame of
            // rolling.
            if(pipeMaterial != currentPipeMaterial)
            {
                currentPipeMaterial = pipeMaterial;
                paramPipeMaterial.Set((float)pipeMaterial);
            }
        }
    }

}
