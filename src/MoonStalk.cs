/*
 * Animates one of five universe discs on an antenna stalk from a MoonChargeDevice's charge level
 * and events, then folds it away. Awake picks the disc and animation from myUniverseType. Update
 * sends the curved charge fraction to the Animator until moonActivated fires, then runs a timer
 * that triggers the fold-down. LateUpdate calls Move, which adds spin, breathing scale, wobble and
 * a staggered pop on top of the animated transforms. It stops one second after the fold starts.
 * loadFinished skips straight to the folded pose.
 */
using System;
using UnityEngine;

public class MoonStalk : MonoBehaviour
{
    public MoonChargeDevice moonChargeDevice;
    public Collider collider;
    public Animator animator;
    /// <summary>
    /// Maps the device's raw charge fraction to the Animator's _chargeFrac parameter. Move also
    /// uses it to speed up spin, so a value of 1 gives three times the base rate.
    /// </summary>
    public AnimationCurve animatorChargeCurve;
    /// <summary>
    /// Sampled with _activatedTimer to lift each disc's parent; the default key range of 0 to 3.75
    /// matches the fold-down threshold in Update.
    /// </summary>
    public AnimationCurve chargePopCurve = AnimationCurve.Linear(0, 0, 3.75f, 0);
    /// <summary>
    /// Starts at -1 so the first charge value differs from it and is always sent to the Animator.
    /// </summary>
    private float _previousChargeFrac = -1;
    public enum MyUniverseType { Transversium, Cloak, Bullet, Teleport, Sun }
    public MyUniverseType myUniverseType;
    /// <summary>
    /// Hashed once so SetFloat and Play avoid string lookups every frame.
    /// </summary>
    private static readonly int _chargeFrac = Animator.StringToHash("_chargeFrac");
    private static class Anims
    {
        public static readonly int Transversium = Animator.StringToHash("Transversium");
        public static readonly int Bullet = Animator.StringToHash("Bullet");
        public static readonly int Teleport = Animator.StringToHash("Teleport");
        public static readonly int Cloak = Animator.StringToHash("Cloak");
        public static readonly int Sun = Animator.StringToHash("Sun");
        public static readonly int FoldDown = Animator.StringToHash("FoldDown");
    }

    [Space]
    public Renderer transversiumDisc;
    public Renderer bulletDisc;
    public Renderer teleportDisc;
    public Renderer cloakDisc;
    public Renderer sunDisc;
    /// <summary>
    /// Degrees per second for the disc and the worlds, scaled by the charge speed multiplier; the
    /// _discRot and _worldRot fields accumulate the result.
    /// </summary>
    public Vector3 discRotation; private Quaternion _discRot = Quaternion.identity;
    public float discTranslationWobble = 0.005f;
    public float discBreathingLength = 3f;
    /// <summary>
    /// Its value minus 1 is added to every axis of the disc scale, so the default constant 1 leaves
    /// the scale unchanged.
    /// </summary>
    public AnimationCurve discBreathingCurve = AnimationCurve.Linear(0, 1, 1, 1);
    [Space]
    public Transform transversiumWorld;
    public Transform bulletWorld;
    public Transform teleportWorld;
    public Transform cloakWorld;
    public Transform sunWorld;
    public Vector3 worldRotation;  private Quaternion _worldRot = Quaternion.identity;
    private Vector3 _discScale = Vector3.one;
    [Header("Audio")]
    [Space]
    public AudioSourceController audAntennaHum;
    public AudioSourceController audAntennaDescend;

    private float _activatedTimer;
    private float _popTimer;
    /// <summary>
    /// Set only on the timed fold in Update; Move uses it to fade spin, scale and wobble over
    /// finishDuration seconds.
    /// </summary>
    private float _finishTime; private const float finishDuration = 1f;
    private bool _finished;
    private float _discBreathingTimer;

    private bool activated;

    private void Awake()
    {
        moonChargeDevice.moonActivated += MoonChargeDevice_moonActivated;
        moonChargeDevice.loadFinished += MoonChargeDevice_loadFinished;
        collider.enabled = true;
        // A negative start delays the fold-down by up to 0.35 seconds after activation, so stalks
        // do not fold in unison.
        _activatedTimer = UnityEngine.Random.Range(0, -0.35f);
        // Move only pops the discs while this is positive, so each stalk starts popping up to 0.05
        // seconds earlier or later than the others.
        _popTimer = UnityEngine.Random.Range(0.05f, -0.05f);
        // Starting at or below zero offsets each stalk's breathing phase by up to half a cycle.
        _discBreathingTimer = UnityEngine.Random.Range(-discBreathingLength * 0.5f, 0);
        switch (myUniverseType)
        {
            case MyUniverseType.Transversium:
                transversiumDisc.gameObject.SetActive(true);
                // A random normalized start time desynchronises the idle loop between stalks.
                animator.Play(Anims.Transversium, 0, UnityEngine.Random.Range(0f, 1f));
                // The accumulated spin starts at identity, so the disc's authored rotation stays as
                // the base. Move multiplies it onto localRotation every frame, so this value must
                // be set before the first LateUpdate.
                _discRot = Quaternion.identity;
                _worldRot = transversiumWorld.localRotation;
                break;
            case MyUniverseType.Cloak:
                cloakDisc.gameObject.SetActive(true);
                animator.Play(Anims.Cloak, 0, UnityEngine.Random.Range(0f, 1f));
                _discRot = Quaternion.identity;
                _worldRot = cloakWorld.localRotation;
                break;
            case MyUniverseType.Bullet:
                bulletDisc.gameObject.SetActive(true);
                animator.Play(Anims.Bullet, 0, UnityEngine.Random.Range(0f, 1f));
                _discRot = Quaternion.identity;
                _worldRot = bulletWorld.localRotation;
                break;
            case MyUniverseType.Teleport:
                teleportDisc.gameObject.SetActive(true);
                animator.Play(Anims.Teleport, 0, UnityEngine.Random.Range(0f, 1f));
                _discRot = Quaternion.identity;
                _worldRot = teleportWorld.localRotation;
                break;
            case MyUniverseType.Sun:
                sunDisc.gameObject.SetActive(true);
                animator.Play(Anims.Sun, 0, UnityEngine.Random.Range(0f, 1f));
                _discRot = Quaternion.identity;
                _worldRot = sunWorld.localRotation;
                break;
        }

        // Keeps the current animator state if the object is disabled, so the charge pose is not
        // reset.
        animator.keepAnimatorStateOnDisable = true;
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        // Skips the hum if loadFinished already fired before Start, which would leave a folded
        // antenna humming.
        if (!_finished)
        {
            Audio.Play(audAntennaHum, this);
        }
    }

    private void MoonChargeDevice_loadFinished()
    {
        // Marks the stalk finished without setting _finishTime, so LateUpdate runs Move only while
        // Time.time is under finishDuration.
        _finished = true;
        collider.enabled = false;
        // Jumps to normalized time 1 so the stalk appears already folded, with no transition.
        animator.Play(Anims.FoldDown, 0, 1f);
        Audio.Stop(audAntennaHum, this);
    }

    private void MoonChargeDevice_moonActivated()
    {
        activated = true;
    }

    private void Update()
    {
        if (_finished) return;
        if (!activated)
        {
            // Charge only drives the Animator before activation; after that the value is left as
            // it was last sent.
            float chargeFrac = animatorChargeCurve.Evaluate(moonChargeDevice.GetChargeFrac());
            // Avoids redundant SetFloat calls when the curved charge has not changed.
            if (!Mathf.Approximately(_previousChargeFrac, chargeFrac))
            {
                animator.SetFloat(_chargeFrac, chargeFrac);
                _previousChargeFrac = chargeFrac;
            }
        }
        else
        {
            // _popTimer advances alongside so that Move's pop gate opens once it passes zero.
            _activatedTimer += Time.deltaTime;
            _popTimer += Time.deltaTime;
            //If we go over a certain time, we can assume overall animation chain has finished and trigger
            //another animation.
            if (_activatedTimer > 3.75f)
            {
                // Setting _finished first stops further Update work and starts the one-second fade
                // in Move.
                _finished = true;
                _finishTime = Time.time; 
                animator.CrossFadeInFixedTime(Anims.FoldDown, 0.3f);
                collider.enabled = false;
                Audio.Play(audAntennaDescend, this);
                Audio.Stop(audAntennaHum, this);
            }
        }
    }

    private void LateUpdate()
    {
        // Running after Update and animation lets Move's additive offsets stack on the transforms
        // written this frame.
        if (!_finished || Time.time < _finishTime + finishDuration)
        {
            Move();
        }
    }

    private void Move()
    {
        Transform disc;
        switch (myUniverseType)
        {
            case MyUniverseType.Transversium:
                disc = transversiumDisc.transform;
                break;
            case MyUniverseType.Cloak:
                disc = cloakDisc.transform;
                break;
            case MyUniverseType.Bullet:
                disc = bulletDisc.transform;
                break;
            case MyUniverseType.Teleport:
                disc = teleportDisc.transform;
                break;
            case MyUniverseType.Sun:
                disc = sunDisc.transform;
                break;
            default: throw new ArgumentOutOfRangeException();
        }

        // For example, a curved charge of 0.5 gives deltaTime × 2, so spin runs at twice the base
        // rate.
        float speedMult = Time.deltaTime * (1 + 2 * animatorChargeCurve.Evaluate(moonChargeDevice.GetChargeFrac()));
        // Goes from 0 at the fold toward 1 after finishDuration; it stays 0 while not finished.
        float finishFrac = _finished ? (Time.time - _finishTime) / finishDuration : 0;
        _discRot *= Quaternion.Euler(discRotation * speedMult);
        _worldRot *= Quaternion.Euler(worldRotation * speedMult);
        _discBreathingTimer += Time.deltaTime;
        // Restarting at a random negative time rather than zero adds a variable pause between
        // breaths.
        if (_discBreathingTimer > discBreathingLength) _discBreathingTimer = UnityEngine.Random.Range(-discBreathingLength * 0.5f,0);
        Vector3 discScale = disc.localScale;
        float addToDiscScale = discBreathingCurve.Evaluate(_discBreathingTimer / discBreathingLength);
        // Adds the curve's offset from 1 to the current scale; for example, a scale of 1 and a
        // curve value of 1.02 give 1.02 on each axis.
        _discScale = discScale + Vector3.one * addToDiscScale - Vector3.one;
        if (_finished)
        {
            _discRot = Quaternion.Slerp(_discRot, Quaternion.identity, finishFrac);
            // The doubled fraction brings the scale back to the unmodified value after half the
            // fade.
            _discScale = Vector3.Lerp(_discScale, discScale, finishFrac * 2);
        }

        // Three unrelated frequencies keep the jitter from looking periodic; it shrinks to zero as
        // finishFrac reaches 1.
        Vector3 wobble = (1 - finishFrac) * discTranslationWobble * 
                         new Vector3(Mathf.Sin(Time.time * 17.3f), Mathf.Sin(Time.time * 13.7f), Mathf.Cos(Time.time * 14.4f));

        disc.localPosition += wobble;
        disc.localRotation *= _discRot;
        disc.localScale = _discScale;

        // All five world transforms are rotated, not only the one for myUniverseType.
        transversiumWorld.localRotation = _worldRot * transversiumWorld.localRotation;
        cloakWorld.localRotation = _worldRot * cloakWorld.localRotation;
        bulletWorld.localRotation = _worldRot * bulletWorld.localRotation;
        teleportWorld.localRotation = _worldRot * teleportWorld.localRotation;
        sunWorld.localRotation = _worldRot * sunWorld.localRotation;

        // Each disc parent samples the pop curve 0.05 seconds later than the previous one, so they
        // rise in a staggered sequence.
        if (_popTimer > 0)
        {
            transversiumDisc.transform.parent.localPosition += Vector3.up *
                                                               chargePopCurve.Evaluate(_activatedTimer);
            bulletDisc.transform.parent.localPosition += Vector3.up *
                                                               chargePopCurve.Evaluate(_activatedTimer - 0.05f);
            teleportDisc.transform.parent.localPosition += Vector3.up *
                                                               chargePopCurve.Evaluate(_activatedTimer - 0.1f);
            cloakDisc.transform.parent.localPosition += Vector3.up *
                                                               chargePopCurve.Evaluate(_activatedTimer - 0.15f);
            sunDisc.transform.parent.localPosition += Vector3.up *
                                                               chargePopCurve.Evaluate(_activatedTimer - 0.2f);
        }
    }
}
