/*
 * Drives an Animator that retracts and reappears a plant, either by the player's distance or, with
 * useWarpReact, by a warp aimed at warpPoint. The single isRetracted flag decides which trigger
 * can fire next, so each trigger fires only when the state flips.
 */
using UnityEngine;

/// <summary>
/// controls process of retracting and reappearing when the player's close and when warp begins
/// </summary>
public class PolyPlant : MonoBehaviour
{
    public bool useWarpReact;
    public WarpPoint warpPoint;
    public bool mute;

    /// <summary>
    /// Animator parameter ids are hashed once per instance and reused by every SetFloat and
    /// SetTrigger call.
    /// </summary>
    private int _cycleOffset = Animator.StringToHash("_cycleOffset");
    private int _retract = Animator.StringToHash("_retract");
    private int _retractInterupt = Animator.StringToHash("_retractInterupt");
    private int _reappear = Animator.StringToHash("_reappear");
    private int _reappearSpeedScale = Animator.StringToHash("_reappearSpeedScale");

    public float reactDistance = 3;
    public float reappearDistance = 4.5f;
    public float warpTimeReappear = 1;

    private Animator animator;
    private AudioGlobalEvents globalEvents;
    /// <summary>
    /// Starts well above 1.5 seconds, so the first retraction plays the full animation and sound.
    /// </summary>
    private float timeSinceReappear = 10000;
    private bool isRetracted;

    void Start()
    {
        animator = GetComponent<Animator>();

        animator.SetFloat(_cycleOffset, Random.Range(0, 1f));

        if (useWarpReact)
        {
            animator.SetFloat(_reappearSpeedScale, 3 / (1));
        }

        if (AudioSystem.instance != null) globalEvents = AudioSystem.instance.GetComponent<AudioGlobalEvents>();
    }

    private void UpdateDynamicReactToPlayer()
    {
        timeSinceReappear += Time.deltaTime;

        // Squared distance is compared with squared radii. The gap between 3 and 4.5 keeps the
        // plant from toggling back and forth at a single boundary.
        float distanceToPlayer = (Globals.player.transform.position - transform.position).sqrMagnitude;

        if (!isRetracted)
        {
            if (distanceToPlayer < reactDistance * reactDistance)
            {
                isRetracted = true;

                // Retracting within 1.5 seconds of reappearing uses the interrupt trigger and
                // plays no sound.
                if (timeSinceReappear > 1.5)
                {
                    if (globalEvents != null && !mute) globalEvents.PlayGlobalEvent(2, transform);

                    animator.SetTrigger(_retract); // normal animation
                }
                else
                {
                    // quick animation
                    animator.SetTrigger(_retractInterupt);
                }
            }
        }
        else if (distanceToPlayer > reappearDistance * reappearDistance)
        {
            if (globalEvents != null&& !mute) globalEvents.PlayGlobalEvent(3, transform);

            isRetracted = false;
            animator.SetTrigger(_reappear);
            animator.SetFloat(_cycleOffset, Random.Range(0, 1f)); // randomize animation positions
            timeSinceReappear = 0;
        }
    }

    void Update()
    {
        if (!useWarpReact)
        {
            UpdateDynamicReactToPlayer();
            return;
        }

        if (!isRetracted && Globals.warpManager.IsWarpActive() && Globals.warpManager.GetWarpTargetUniverse().GetCurrentWarpPoint() == warpPoint)
        {
            animator.SetTrigger(_retract);
            isRetracted = true;
        }
        // Reappears once time since warping out exceeds warpTimeReappear times 1.2 plus 0.5, which
        // is 1.7 seconds for the default of 1. Unlike the retract check, this does not test which
        // warp point was used.
        if (isRetracted && Globals.warpManager.GetTimeSinceWarpedOut() > warpTimeReappear * 1.2f + 0.5f) // add a short offset by 0.5 sec
        {
            isRetracted = false;
            animator.SetTrigger(_reappear);
        }
    }

}
