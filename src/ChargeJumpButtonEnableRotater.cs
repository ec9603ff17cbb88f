/*
 * Raises a charge jump pad through an aperture while an orb sits fully in orbContainer, and lowers
 * it when the orb leaves. Each frame, revealFraction is smoothed toward 1 or 0 and drives the
 * aperture animation, the pad's local height, whether the pad's trigger is enabled and a rotating
 * loop sound. Once a key is placed, both containers are empty and the player is over 5 flat units
 * away, the orb switch sinks and a small aperture closes. LoadFinished jumps straight to that
 * closed layout, after which Update does nothing.
 */
using UnityEngine;

public class ChargeJumpButtonEnableRotater : MonoBehaviour
{
    [Header("---- Orb Switch ----")]
    public OrbContainer orbContainer;

    public KeySwitch keySwitch;

    public OrbContainer ancestorRoomContainer;

    [Space]
    public float switchCloseDuration = 1f;

    [Space]
    public float switchHeightDown = 2f;

    public float switchDownFraction = 1f;

    public float switchUpFraction;
    public float apertureSmallEndFraction = 1f;

    public Animator apertureSmall;

    [Space]
    public float apertureSmallBeginFraction;

    /// <summary>
    /// One hashed state name drives both apertures. Each is scrubbed by passing a normalized time
    /// to CrossFade with zero duration.
    /// </summary>
    private static int _action = Animator.StringToHash("Action");


    [Space] public float revealSmoothTime = 1f;

    public float revealMaxSpeed = 1f;
    /// <summary>
    /// Seconds since the switch began closing, divided by switchCloseDuration to give its progress.
    /// </summary>
    private float switchCloseTimer;

    private bool switchClosing;

    private bool switchClosed;

    private bool keyInPlace;

    private Vector3 switchStartPos;


    [Header("---- Jump Pad ----")] public ChargeJumpButton chargeJumpButton;

    public Animator aperture;

    [Space] public float apertureBeginFraction = 0.2f;

    public float apertureEndFraction = 0.8f;

    [Space] public float jumpPadDownFraction;

    public float jumpPadUpFraction = 1f;

    public float jumpPadHeightDown = -1f;

    public float jumpPadHeightUp;

    private float revealFraction;
    private float revealVelocity;

    private Collider triggerCollider;

    [Header("---- Audio ----")] public AudioSourceController rotateLoopAud;
    private bool isLoopAudPlaying;

    private AudioParameter fracAud;

    [Space] public AudioSourceController upCompleteAud;

    [Space] public AudioSourceController startDownAud;

    public AudioSourceController startUpAud;

    [Space] public AudioSourceController audApertureClose;

    private bool hasPlayedAudApertureClose;


    private void Awake()
    {
        // Keeps each aperture's scrubbed pose when the object is disabled and re-enabled.
        aperture.keepAnimatorStateOnDisable = true;
        apertureSmall.keepAnimatorStateOnDisable = true;
    }

    private void Start()
    {
        keySwitch.keyInPlace += KeySwitch_keyInPlace;

        switchStartPos = orbContainer.transform.position;

        // The pad's trigger collider is enabled only once the pad is nearly fully raised.
        triggerCollider = chargeJumpButton.trigger.GetComponent<Collider>();

        fracAud = new AudioParameter(rotateLoopAud, "frac", this);
    }

    public void LoadFinished()
    {
        // Puts the pad at its lowered height, with its trigger off, as in the closed end state.
        var padStartPos = new Vector3(0f, jumpPadHeightDown, 0f);
        chargeJumpButton.transform.localPosition = padStartPos;
        triggerCollider.enabled = false;

        // With zero duration and normalized time 1, the aperture jumps straight to the end of its
        // animation.
        aperture.CrossFade(_action, 0f, 0, 1.0f);

        orbContainer.disablePutDown = true;

        var downPos = switchStartPos + Vector3.down * switchHeightDown;
        orbContainer.transform.position = downPos;

        apertureSmall.CrossFade(_action, 0f, 0, 1.0f);

        switchClosed = true;
    }

    private void Update()
    {
        // After closing, nothing here runs again.
        if (switchClosed) return;

        float revealTarget = orbContainer.OrbFullyInPlace() ? 1f : 0f;

        revealFraction = Mathf.SmoothDamp(revealFraction, revealTarget, ref revealVelocity, revealSmoothTime,
            revealMaxSpeed);

        // f runs opposite to revealFraction. With the defaults it is 1 up to a reveal of 0.2 and 0
        // from 0.8. For example, a reveal of 0.35 gives (0.35 - 0.8) / (0.2 - 0.8) = 0.75.
        float f = Mathf.InverseLerp(apertureEndFraction, apertureBeginFraction, revealFraction);

        aperture.CrossFade(_action, 0f, 0, f);

        if (!isLoopAudPlaying)
        {
            // The loop starts only while the aperture is mid-travel. The one-shot played with it
            // depends on which half f is in.
            if (f > 0.01f && f < 0.95f)
            {
                if (f > 0.5f)
                    Audio.Play(startDownAud, this);
                else
                    Audio.Play(startUpAud, this);

                fracAud.Set(f);
                Audio.Play(rotateLoopAud, this);

                isLoopAudPlaying = true;
            }
        }

        else
        {
            fracAud.Set(f);
            
            // The loop stops at either end of the travel, so it can restart on the next movement.
            if (f <= 0.01f)
            {
                Audio.Stop(rotateLoopAud, this);

                isLoopAudPlaying = false;
            }

            if (f >= 0.95f)
            {
                Audio.Stop(rotateLoopAud, this);

                isLoopAudPlaying = false;
            }
        }


        Vector3 padPos = Vector3.zero;
        // Maps revealFraction onto the pad's lowered and raised heights. With the default
        // fractions 0 and 1, the height follows revealFraction directly.
        float fPad = Mathf.InverseLerp(jumpPadDownFraction, jumpPadUpFraction, revealFraction);
        padPos.y = Mathf.Lerp(jumpPadHeightDown, jumpPadHeightUp, fPad);

        chargeJumpButton.transform.localPosition = padPos;
        // The pad can only be entered above 0.9 reveal.
        triggerCollider.enabled = revealFraction > 0.9f;

        // Closing starts once: the key is in place, neither container holds an orb and the player
        // is more than 5 units away on the horizontal plane.
        if (!switchClosing && keyInPlace && orbContainer.GetOrb() == null && ancestorRoomContainer.GetOrb() == null &&
            Vector3Extensions.DistanceFlat(orbContainer.transform.position, Globals.player.transform.position) > 5f)
        {
            // Blocks putting an orb down again once closing has begun.
            orbContainer.disablePutDown = true;

            switchClosing = true;
        }


        if (switchClosing)
        {
            switchCloseTimer += Time.deltaTime;
            var switchF = switchCloseTimer / switchCloseDuration;

            var downPos = switchStartPos + Vector3.down * switchHeightDown;
            // switchUpFraction and switchDownFraction set when the switch's descent starts and
            // ends within the close duration.
            var f2 = Mathf.InverseLerp(switchUpFraction, switchDownFraction, switchF);
            orbContainer.transform.position = Vector3.Lerp(switchStartPos, downPos, f2);


            // The small aperture closes over its own window of the same close progress.
            var f3 = Mathf.InverseLerp(apertureSmallBeginFraction, apertureSmallEndFraction, switchF);
            apertureSmall.CrossFade(_action, 0f, 0, f3);

            if (!hasPlayedAudApertureClose)
            {
                Audio.Play(audApertureClose, this);
                hasPlayedAudApertureClose = true;
            }

            // Both the close progress and the main aperture value must reach their ends before
            // switchClosed stops all updates.
            if (switchF >= 1f && f <= 0.005f)
                switchClosed = true;
        }
    }

    private void KeySwitch_keyInPlace()
    {
        keyInPlace = true;
    }
}
