/*
 * Runs the altar sequence at the sun boss as a chain of states, Idle, Absorb, Reveal, Travel,
 * Awaken and Finished, where each state method checks its exit condition and calls the matching
 * Set method, which resets the timer where needed and moves on. Placing the orb starts a growing
 * black sphere; after that three orbs are attached to their containers and carried off by lift
 * carriers while pickup opens again. Once the player carries the orb the container is hidden, the
 * bridge switches on when the player is near it, and after all carriers finish their paths the
 * intro boss moves from its rest to its approach pose and opens its eyes.
 */
using UnityEngine;

public class SunBossAlter : MonoBehaviour
{
    private enum State
    {
        Idle,
        Absorb,
        Reveal,
        Travel,
        Awaken,
        Finished
    }

    public OrbContainer orbContainer;
    public GameObject blackSphere;

    [Space]
    public BossBridgePoweredByOrbs bossBridgePoweredByOrbs;
    public float bridgeActivateDistance = 18f;

    [Space]
    // Orb Carriers
    public SunLiftOrbCarrier orbCarrierTransversium;
    public SunLiftOrbCarrier orbCarrierCloak;
    public SunLiftOrbCarrier orbCarrierTeleport;

    [Space]
    public OrbContainer orbContainerTransversium;
    public OrbContainer orbContainerCloak;
    public OrbContainer orbContainerTeleport;

    [Space]
    public GuidReference transversiumOrb_ref;
    public GuidReference cloakOrb_ref;
    public GuidReference teleportOrb_ref;

    private Orb transversiumOrb;
    private Orb cloakOrb;
    private Orb teleportOrb;

    // Boss intro
    [Header("---- Awaken ----")]
    public Transform introBoss;
    public Transform introBossRestPos;
    public Transform introBossApproachPos;
    public Transform[] eyes;
    [Space]
    public float awakeDuration = 5.0f;
    public AnimationCurve awakeCurve;

    public bool test;
    [ReadOnly] public bool teleportReady;

    /// <summary>
    /// Keeps Activate to one call even though the distance test stays true while the player is
    /// near.
    /// </summary>
    private bool bossBridgeActivated;

    /// <summary>
    /// Seconds spent in the current state; reset on entering Absorb, Reveal and Awaken but not
    /// Travel, which does not use it.
    /// </summary>
    private float stateTimer;
    private State state;

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void IdleState()
    {
        if (orbContainer.OrbFullyInPlace())
        {
            SetAbsorbState();
        }
    }

    private void SetAbsorbState()
    {
        orbContainer.disablePickUp = true;

        stateTimer = 0f;
        state = State.Absorb;
    }

    private void AbsorbState()
    {
        stateTimer += Time.deltaTime;

        blackSphere.SetActive(true);
        // Scale eases toward 2.25 by 3·dt of the remaining gap each frame, an exponential approach
        // that never exactly reaches it.
        blackSphere.transform.localScale = Vector3.Lerp(blackSphere.transform.localScale, 2.25f * Vector3.one, 3f * Time.deltaTime);

        if (stateTimer > 1.5f)
        {
            SetRevealState();
        }
    }

    private void SetRevealState()
    {
        orbContainerTransversium.AttachOrb(transversiumOrb);
        CarrierFlyUp(transversiumOrb, orbCarrierTransversium);

        orbContainerCloak.AttachOrb(cloakOrb);
        CarrierFlyUp(cloakOrb, orbCarrierCloak);

        orbContainerTeleport.AttachOrb(teleportOrb);
        CarrierFlyUp(teleportOrb, orbCarrierTeleport);

        stateTimer = 0;
        state = State.Reveal;
    }

    private void RevealState()
    {
        // Keeping the previous time makes pickup re-enable only on the frame the timer crosses 2
        // s, not every frame after.
        var prevstateTimer = stateTimer;
        stateTimer += Time.deltaTime;

        if (stateTimer > 1.6f)
        {
            blackSphere.transform.localScale = Vector3.Lerp(blackSphere.transform.localScale, Vector3.zero, 2f * Time.deltaTime);
        }

        if (stateTimer > 2f && prevstateTimer <= 2.0f)
        {
            orbContainer.disablePickUp = false;
        }

        if (Globals.player.IsOrbFullyCarried())
        {
            SetTravelState();
        }
    }

    private void SetTravelState()
    {
        orbContainer.disablePutDown = true;
        // Put-down is blocked and the container hidden, so the carried orb cannot go back on the
        // altar.
        orbContainer.gameObject.SetActive(false);

        state = State.Travel;
    }

    private void TravelState()
    {
        var dist = Vector3.Distance(Globals.player.transform.position, bossBridgePoweredByOrbs.transform.position);
        if (!bossBridgeActivated && dist < bridgeActivateDistance)
        {
            bossBridgePoweredByOrbs.Activate();
            bossBridgeActivated = true;
        }

        // Awaken starts only when all three carriers are at 95% or more of their paths.
        if (orbCarrierTransversium.GetPathFraction() >= 0.95f
        && orbCarrierCloak.GetPathFraction() >= 0.95f
        && orbCarrierTeleport.GetPathFraction() >= 0.95f)
        {
            SetAwakenState();
        }
    }

    private void SetAwakenState()
    {
        stateTimer = 0f;
        state = State.Awaken;
    }

    private void AwakenState()
    {
        stateTimer += Time.deltaTime;

        // With awakeDuration 5, eyes start opening after 3.5 s (0.7), teleportReady turns true
        // after 4.5 s (0.9), and Finished follows at 5 s.
        var fraction = stateTimer / awakeDuration;
        var curve = awakeCurve.Evaluate(fraction);

        introBoss.position = Vector3.Lerp(introBossRestPos.position, introBossApproachPos.position, curve);
        introBoss.rotation = Quaternion.Slerp(introBossRestPos.rotation, introBossApproachPos.rotation, curve);

        if (fraction > 0.7f)
        {
            // Open up eyes
            for (int i = 0, n = eyes.Length; i < n; i++)
            {
                var eye = eyes[i].transform;
                // Each eye eases toward unit scale by 0.5·dt of the remaining gap per frame, so
                // opening continues slowly.
                eye.transform.localScale = Vector3.Lerp(eye.transform.localScale, Vector3.one, 0.5f * Time.deltaTime);
            }
        }

        if (!teleportReady && fraction > 0.9f)
        {
            teleportReady = true;
        }

        if (fraction >= 1f)
        {
            SetFinishedState();
        }
    }

    private void SetFinishedState()
    {
        state = State.Finished;
    }

    /// <summary>
    /// Places the orb at the main container's attach point, hands it to the carrier, and starts the
    /// fly-up from the first point of the carrier's ground path.
    /// </summary>
    private void CarrierFlyUp(Orb orb, SunLiftOrbCarrier carrier)
    {
        orb.transform.position = orbContainer.orbAttachPos.position;

        carrier.SetOrb(orb);

        var startPos = carrier.groundPath.path.GetPosition(0);
        carrier.SetFlyUpState(startPos, carrier.groundPath, 1.5f, 2.0f);
    }

}
