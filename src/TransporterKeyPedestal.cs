/*
 * Runs a pedestal that opens for a nearby player, takes an orb, charges and launches a
 * TransporterKey. Update steps through states: the two idle states toggle on player distance, a
 * fully placed orb closes the cover and starts a 2.5 second charge, and the launch phase wakes the
 * key. After the cover reopens, removing the orb deflates the pod and ends in done. Cover
 * animations use animator layer 1, the pod layer 0, and layer 2's weight is faded during launch
 * and deflate.
 */
using UnityEngine;

public class TransporterKeyPedestal : MonoBehaviour
{
    private enum MyState
    {
        idleClosed,
        idleOpen,
        closedWithOrb,
        shootOutKey,
        finishedOpen,
        finishedDeflate,
        done
    }

    public Animator animator;

    public OrbContainer orbContainer;

    public TransporterKey transporterKey;

    private MyState myState;

    private float chargeTimer;

    private float openTimer;

    private float deflateTimer;

    /// <summary>
    /// Compared against the current state's shortNameHash on the cover and pod layers.
    /// </summary>
    private int _animID_CoverClosed = Animator.StringToHash("CoverClosed");

    private int _animID_CoverOpened = Animator.StringToHash("CoverOpened");

    private int _animID_BallPodLaunch = Animator.StringToHash("BallPodLaunch");

    private int _animID_BallPodDeflate = Animator.StringToHash("BallPodDeflate");

    private int _animID_BallPodDeflated = Animator.StringToHash("BallPodDeflated");

    private void Start()
    {
        CoverClose();
    }

    private void CoverOpen()
    {
        animator.CrossFadeInFixedTime("CoverOpen", 0.1f, 1);
    }

    private void CoverClose()
    {
        animator.CrossFadeInFixedTime("CoverClose", 0.1f, 1);
        // Closing also locks the orb container, so no orb is taken or placed while the cover is
        // shut or moving.
        orbContainer.disablePickUp = true;
        orbContainer.disablePutDown = true;
    }

    private void Update()
    {
        switch (myState)
        {
            case MyState.idleClosed:
                {
                    Vector3 toPlayer = base.transform.position - Globals.player.transform.position;
                    // 121 is 11 squared, so the cover opens within 11 units; it closes again only
                    // beyond 13 units (169), and the 2 unit gap stops flicker at the edge.
                    if (toPlayer.sqrMagnitude < 121f)
                    {
                        myState = MyState.idleOpen;
                        CoverOpen();
                    }
                    break;
                }
            case MyState.idleOpen:
                // A placed orb is handled before the distance check on that frame.
                if (orbContainer.OrbFullyInPlace())
                {
                    CoverClose();
                    myState = MyState.closedWithOrb;
                    break;
                }
                {
                    Vector3 toPlayer = base.transform.position - Globals.player.transform.position;
                    if (toPlayer.sqrMagnitude > 169f)
                    {
                        myState = MyState.idleClosed;
                        CoverClose();
                    }
                    // The container is unlocked only once layer 1 has settled in CoverOpened.
                    if (animator.GetCurrentAnimatorStateInfo(1).shortNameHash == _animID_CoverOpened)
                    {
                        orbContainer.disablePickUp = false;
                        orbContainer.disablePutDown = false;
                    }
                    break;
                }
            case MyState.closedWithOrb:
                {
                    chargeTimer += Time.deltaTime;
                    // t runs 0 to 1 over 2.5 seconds. Lerp clamps t*1.5, so wriggle speed tops out
                    // at 10 from t of about 0.67; at 1 second t is 0.4 and the speed 6.4. Wave
                    // amount fades from 1 to 0.
                    float t = Mathf.InverseLerp(0f, 2.5f, chargeTimer);
                    animator.SetFloat("WriggleSpeed", Mathf.Lerp(1f, 10f, t * 1.5f));
                    animator.SetFloat("WaveAmount", 1f - t);
                    if (t >= 1f)
                    {
                        myState = MyState.shootOutKey;
                        animator.Play("BallPodLaunch", 0);
                        animator.SetFloat("WriggleSpeed", 1f);
                    }
                    break;
                }
            case MyState.shootOutKey:
                {
                    openTimer += Time.deltaTime;
                    // Over the first second, layer 2's weight falls from 1 to 0.5 and the wave
                    // amount rises from 0 to 0.2; both hold after that.
                    float layerWeight = Mathf.Lerp(1f, 0.5f, openTimer);
                    float waveAmount = Mathf.Lerp(0f, 0.2f, openTimer);
                    animator.SetLayerWeight(2, layerWeight);
                    animator.SetFloat("WaveAmount", waveAmount);
                    // At 0.11 seconds the key is woken; ActiveKey takes it out of DORMANT, so
                    // IsDormant lets this run once.
                    if (openTimer >= 0.11f && transporterKey.IsDormant())
                    {
                        transporterKey.ActiveKey(base.transform);
                    }
                    // 1.25 seconds after launch the cover reopens, with pickup locked until it is
                    // fully open, so the orb can then be removed.
                    if (openTimer > 1.25f)
                    {
                        myState = MyState.finishedOpen;
                        CoverOpen();
                        orbContainer.disablePickUp = true;
                    }
                    break;
                }
            case MyState.finishedOpen:
                if (animator.GetCurrentAnimatorStateInfo(1).shortNameHash == _animID_CoverOpened)
                {
                    orbContainer.disablePickUp = false;
                }
                // Taking the orb away starts the deflate, cross-faded by hash on layer 0.
                if (orbContainer.GetOrb() == null)
                {
                    myState = MyState.finishedDeflate;
                    CoverClose();
                    animator.CrossFadeInFixedTime(_animID_BallPodDeflate, 0.1f, 0);
                }
                break;
            case MyState.finishedDeflate:
                deflateTimer += Time.deltaTime;
                // Layer 2's weight fades from 0.5 to 0 over a second; the state ends when layer 0
                // reaches BallPodDeflated.
                animator.SetLayerWeight(2, Mathf.Lerp(0.5f, 0f, deflateTimer));
                if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _animID_BallPodDeflated)
                {
                    myState = MyState.done;
                }
                break;
            case MyState.done:
                break;
        }
    }
}
