/*
 * Swings a door between two end positions depending on which orb switch holds an orb: the left
 * switch drives it toward frac 0 and the right switch toward frac 1. The orb handlers only set the
 * target and reset the bounce state. Update turns that into a speed, integrates it into frac,
 * bounces off each end with a camera shake, and hands frac to the animator as a normalized time.
 * When an orb is detached the target speed becomes 0, so the door coasts to a stop.
 */
using UnityEngine;

public class Ch1FirstHUBRotatingDoor : MonoBehaviour
{
    private void Start()
    {
        orbSwitchLeft.orbAttached += OnOrbAttachedLeft;
        orbSwitchLeft.orbDetached += OnOrbDetachedLeft;
        orbSwitchRight.orbAttached += OnOrbAttachedRight;
        orbSwitchRight.orbDetached += OnOrbDetachedRight;
        // The second door starts mirrored, so the default frac of 0.25 becomes 0.75.
        if (isSecondDoor)
            frac = 1f - frac;
    }

    private void OnOrbAttachedLeft()
    {
        orbIsAttached = true;
        targetFrac = 0f;
        timeSinceOrbAttached = 0f;
        stoppedMoving = false;
        hitTheEndSpeedScale = 1f;
    }

    private void OnOrbDetachedLeft()
    {
        orbIsAttached = false;
    }

    private void OnOrbAttachedRight()
    {
        orbIsAttached = true;
        targetFrac = 1f;
        timeSinceOrbAttached = 0f;
        stoppedMoving = false;
        hitTheEndSpeedScale = 1f;
    }

    private void OnOrbDetachedRight()
    {
        orbIsAttached = false;
    }

    private void StartCamShake()
    {
        var toPlayer = Globals.player.transform.position - transform.position;
        toPlayer.y = 0f;
        // 900 is a squared distance measured with height removed, so the shake only starts when
        // the player is within 30 units horizontally.
        if (toPlayer.sqrMagnitude < 900f)
            cameraShake.StartShake();
    }

    private void Update()
    {
        startUpTimer += Time.deltaTime;
        timeSinceOrbAttached += Time.deltaTime;
        var targetSpeed = 0f;
        // Moving toward 0 uses speed -1 and moving toward 1 uses openSpeedScale. Once frac sits
        // exactly on the target end, the target speed is 0.
        if (targetFrac == 0f && frac > 0f)
            targetSpeed = -1f;
        else if (targetFrac == 1f && frac < 1f)
            targetSpeed = 1f * openSpeedScale;
        if (!orbIsAttached)
            targetSpeed = 0f;
        // t ramps from 0 to 1 over the first second after each bounce, which resets startUpTimer.
        // With t at 1 and accel 0.5, reaching speed 1 takes 2 s, and at that speed frac crosses
        // 0..1 in time (6 s by default).
        var t = Mathf.InverseLerp(0f, 1f, startUpTimer);
        currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed * hitTheEndSpeedScale, Time.deltaTime * accel * t * hitTheEndSpeedScale);
        frac += currentSpeed * Time.deltaTime / time;
        // stoppedMoving stays true until an orb attaches for the first time, so before then ends
        // are neither clamped nor bounced.
        if (!stoppedMoving)
        {
            if (frac >= 1f)
            {
                frac = 1f;
                // On a bounce the speed reverses at 80% and the target and acceleration are scaled
                // by 0.8. Because t restarts at 0, the door drifts back off the stop before it
                // slowly accelerates toward it again.
                currentSpeed = -currentSpeed * 0.8f;
                hitTheEndSpeedScale = 0.8f;
                startUpTimer = 0f;
                // The shake is skipped when the orb was attached 0.2 s ago or less.
                if (timeSinceOrbAttached > 0.2f)
                    StartCamShake();
            }
            else if (frac <= 0f)
            {
                frac = 0f;
                currentSpeed = -currentSpeed * 0.8f;
                hitTheEndSpeedScale = 0.8f;
                startUpTimer = 0f;
                if (timeSinceOrbAttached > 0.2f)
                    StartCamShake();
            }
        }

        // frac 0 maps to 0.95 and frac 1 maps to 0.05, which keeps the animation off its very
        // first and last frames.
        animator.SetFloat(_normalizedTime, 1f - Mathf.Lerp(0.05f, 0.95f, frac));
    }

    public Animator animator;
    public OrbSwitch orbSwitchLeft;
    public OrbSwitch orbSwitchRight;
    public bool isSecondDoor;
    public CameraShakeTest cameraShake;
    private bool orbIsAttached;
    private float targetFrac;
    public float accel = 0.5f;
    public float time = 6f;
    public float openSpeedScale = 1.1f;
    private float currentSpeed;
    private int _normalizedTime = Animator.StringToHash("_NormalizedTime");
    private float timeSinceOrbAttached = 10000f;
    private float frac = 0.25f;
    private float startUpTimer = 100f;
    private bool stoppedMoving = true;
    private float hitTheEndSpeedScale = 1f;
}
