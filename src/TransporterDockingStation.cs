/*
 * Drives a transporter dock's main and bridge animators from transporter proximity and dock
 * events, and hides an optional collider once docking is reported. Init snaps both animators to a
 * resting pose at once. Update keeps the main animator moving between Activate and Deactivate as
 * transporterIsInRange changes. PlayGrab, PlayRelease and PlayStressed play the matching
 * animations on request. When isAwakeningStation is set, every animator path is skipped, leaving
 * only the collider handling and the wait targets.
 */
using UnityEngine;

public class TransporterDockingStation : MonoBehaviour
{
    public enum DockDirection
    {
        NORTH,
        SOUTH
    }

    public DockDirection dockDirection;

    public bool isAwakeningStation;

    public Collider colliderToDisable;

    public Animator animator;

    public Animator bridgeAnimator;

    public SmoothPath flightPath;

    /// <summary>
    /// Wait points, one per engine slot; TransporterKey takes the one matching its slot as its last
    /// waypoint and waits there before attaching.
    /// </summary>
    [Header("KeyWaitTargets")]
    public Transform northEastTarget;

    public Transform southEastTarget;

    public Transform northWestTarget;

    public Transform southWestTarget;

    /// <summary>
    /// Read every frame by Update to choose between activating and deactivating the station.
    /// </summary>
    [HideInInspector]
    public bool transporterIsInRange;

    private MaterialPropertyBlock _activeMaterialProp;

    private MaterialPropertyBlock _dormantMaterialProp;

    private Renderer _renderer;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        _activeMaterialProp = new MaterialPropertyBlock();
        _dormantMaterialProp = new MaterialPropertyBlock();
        _dormantMaterialProp.SetColor("_EmissionColor", Color.white);
        _renderer = GetComponent<Renderer>();
    }

    public void Init(bool transporterIsHere)
    {
        if (!isAwakeningStation)
        {
            if (transporterIsHere)
            {
                animator.Play("Grab");
                // Update(0f) applies the played state immediately, so the pose is right this frame
                // instead of after the next animator tick.
                animator.Update(0f);
                bridgeAnimator.Play("BridgeUpIdle");
                bridgeAnimator.Update(0f);
            }
            else
            {
                animator.Play("Inactive");
                animator.Update(0f);
                bridgeAnimator.Play("BridgeDownIdle");
                bridgeAnimator.Update(0f);
            }
        }
    }

    public void TransporterHasDocked()
    {
        if ((bool)colliderToDisable)
        {
            colliderToDisable.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!isAwakeningStation)
        {
            if (transporterIsInRange)
            {
                // Activate restarts only from the off states, so a running Activate, Grab or
                // Release is left alone.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Inactive") || animator.GetCurrentAnimatorStateInfo(0).IsName("Deactivate"))
                {
                    animator.Play("Activate");
                }
                return;
            }
            // Out of range, Deactivate is forced from any state, including Grab or HoldingLoop,
            // but is not restarted while already playing.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Deactivate"))
            {
                animator.Play("Deactivate");
            }
        }
    }

    public void PlayGrab()
    {
        if (!isAwakeningStation)
        {
            animator.Play("Grab");
            float normalizedTransitionTime = 0.25f;
            // From a resting-down bridge the raise starts with no blend; otherwise it fades over
            // 0.25 seconds from whatever bridge state is playing.
            if (bridgeAnimator.GetCurrentAnimatorStateInfo(0).IsName("BridgeDownIdle"))
            {
                normalizedTransitionTime = 0f;
            }
            bridgeAnimator.CrossFadeInFixedTime("BridgeRaise", normalizedTransitionTime);
        }
    }

    public void PlayRelease()
    {
        if (!isAwakeningStation)
        {
            animator.Play("Release");
            float normalizedTransitionTime = 0.25f;
            // Same rule as PlayGrab, mirrored: no blend when the bridge is resting up.
            if (bridgeAnimator.GetCurrentAnimatorStateInfo(0).IsName("BridgeUpIdle"))
            {
                normalizedTransitionTime = 0f;
            }
            bridgeAnimator.CrossFadeInFixedTime("BridgeLower", normalizedTransitionTime);
        }
    }

    public void PlayStressed()
    {
        if (!isAwakeningStation)
        {
            animator.Play("HoldingLoop");
        }
    }
}
