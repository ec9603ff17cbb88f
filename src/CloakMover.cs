/*
 * Moves an object between two transforms when a pressure plate, an interactive plate or an orb
 * switch fires, but only while its CloakToggleObject is fully cloaked. Start subscribes handlers
 * that set moveTo2 and reset the ease timer. Update picks the current target, ramps speed up over
 * one second and steps toward it with MoveTowards. When the object uncloaks close to its target, a
 * 0.25 s snap finishes the approach. Update also ties an orb switch's put-down and collider to the
 * cloak state, plays start and stop audio with forced stamp hover, and unlocks a locked
 * interactive plate on arrival.
 */
using BitCode;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public class CloakMover : MonoBehaviour
{
    public float moveSpeed = 3;
    /// <summary>
    /// Used in place of moveSpeed only when it is above zero and the destination is target2; at -1,
    /// moveSpeed applies.
    /// </summary>
    float customMoveTo2Speed = -1f;
    public PressurePlate pressurePlate;
    public PressurePlateInteractive pressurePlateInteractive;
    public OrbSwitch orbSwitch;
    public Transform target1;
    public Transform target2;
    public CloakToggleObject cloakToggleObject;
    /// <summary>
    /// Compared squared in OnCloakedEvent; with 1, uncloaking within 1 unit of the current target
    /// starts the snap.
    /// </summary>
    public float snapToTargetDistance = 1f;
    float distToTargetSqr = 0;
    bool moveTo2;
    /// <summary>
    /// When set, Update switches orbSwitchOrbContainer.disablePutDown and
    /// orbSwitchColliderToDisableWhenCloaked according to the cloak fraction.
    /// </summary>
    public bool orbSwitchIsCloaked;
    OrbContainer orbSwitchOrbContainer;
    public Collider orbSwitchColliderToDisableWhenCloaked;
    public CloakStamp[] stamps;

    [Header("Audio")]
    public AudioSourceController moverStartAud;
    public AudioSourceController moverStopAud;
    bool audioPlaying = false;

    bool snapToTargetDuringCloak;
    Vector3 snapStartPos;
    Vector3 snapTargetPos;
    float snapTimer;

    float easeTimer;

    bool forceHoverActive;

    void Start()
    {
        // Start and Update use cloakToggleObject without null checks, so one must be assigned or
        // present on this object.
        if (cloakToggleObject == null)
            cloakToggleObject = GetComponent<CloakToggleObject>();
        cloakToggleObject.cloakedEvent += OnCloakedEvent;
        if (pressurePlate)
        {
            pressurePlate.plateDown += MoveTo2;
            pressurePlate.plateUp += MoveTo1;
        }
        if (pressurePlateInteractive)
        {
            // Only plateDown is subscribed here, so each press flips the destination between the
            // two targets.
            pressurePlateInteractive.plateDown += MoveToOtherTarget;
        }
        if (orbSwitch)
        {
            orbSwitch.orbAttached += MoveTo2;
            orbSwitch.orbDetached += MoveTo1;
            orbSwitchOrbContainer = orbSwitch.GetComponent<OrbContainer>();
        }
    }
    private void OnCloakedEvent(bool isCloaked)
    {
        // Only uncloaking can start a snap; cloaking does nothing here.
        if (!isCloaked)
        {
            Vector3 target = target1.position;
            if(moveTo2)
                target = target2.position;

            // Squared distances are compared so no square root is needed.
            if (Vector3.SqrMagnitude(transform.position - target) < snapToTargetDistance * snapToTargetDistance)
            {
                snapToTargetDuringCloak = true;
                snapStartPos = transform.position;
                snapTargetPos = target;
                snapTimer = 0;
            }
        }
    }

    void MoveTo1()
    {
        moveTo2 = false;
        // Resetting easeTimer makes every new move start from zero speed and ramp up again.
        easeTimer = 0;
    }
    void MoveTo2()
    {
        moveTo2 = true;
        easeTimer = 0;
    }
    void MoveToOtherTarget()
    {
        if (moveTo2)
            MoveTo1();
        else
            MoveTo2();
    }

    private void Update()
    {
        Vector3 target = target1.position;
        if (moveTo2)
            target = target2.position;

        // The snap runs before the cloak check, so it keeps going while uncloaked, when the normal
        // movement below returns early; f reaches 1 after 0.25 s.
        if (snapToTargetDuringCloak)
        {
            snapTimer += Time.deltaTime;
            float f = Mathf.InverseLerp(0f, 0.25f, snapTimer);
            transform.position = Vector3.Lerp(snapStartPos, snapTargetPos, f);
            if (f >= 1)
                snapToTargetDuringCloak = false;
        }

        // While the cloak is not complete, easeTimer is held at 0, so movement eases in from rest
        // once it is. The orb container gets disablePutDown true and its collider is enabled.
        if (cloakToggleObject.GetCloakedFrac() < 1)
        {
            easeTimer = 0;
            if (orbSwitchIsCloaked)
            {
                if (orbSwitchOrbContainer)
                    orbSwitchOrbContainer.disablePutDown = true;
                if (orbSwitchColliderToDisableWhenCloaked)
                    orbSwitchColliderToDisableWhenCloaked.enabled = true;
            }
            return;
        }
        else
        {
            if (orbSwitchIsCloaked)
            {
                if (orbSwitchOrbContainer)
                    orbSwitchOrbContainer.disablePutDown = false;
                if (orbSwitchColliderToDisableWhenCloaked)
                    orbSwitchColliderToDisableWhenCloaked.enabled = false;
            }
        }

        easeTimer += Time.deltaTime;
        // easeFrac ramps from 0 to 1 over the first second; at 0.5 s with moveSpeed 3 the step is
        // 1.5 units per second.
        float easeFrac = Mathf.InverseLerp(0f, 1f, easeTimer);
        float speed = moveSpeed;
        if (customMoveTo2Speed > 0 && moveTo2)
            speed = customMoveTo2Speed;
        transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * speed * easeFrac);
        distToTargetSqr = (transform.position - target).sqrMagnitude;

        if (moverStartAud != null)
        {
            // The start sound plays only when more than 1 unit away (squared 1.0), so small
            // corrections stay silent; it also forces every stamp into hover.
            if (!audioPlaying && cloakToggleObject.IsCloaked() && distToTargetSqr > 1.0f)
            {
                Audio.Play(moverStartAud, this);
                audioPlaying = true;

                if (!forceHoverActive)
                {
                    forceHoverActive = true;
                    // stamps is iterated without a null check, so it must be assigned whenever
                    // moverStartAud is.
                    for (int i = 0; i < stamps.Length; i++)
                    {
                        stamps[i].SetForceHoverState(true);
                    }
                }
            }

            // Stop audio plays either when the cloak drops or on arrival within about 0.45 units
            // (squared 0.2); both paths clear forced hover on the stamps.
            if (audioPlaying)
            {
                if (!cloakToggleObject.IsCloaked())
                {
                    Audio.Play(moverStopAud, this);
                    audioPlaying = false;

                    if (forceHoverActive)
                    {
                        forceHoverActive = false;
                        for (int i = 0; i < stamps.Length; i++)
                        {
                            stamps[i].SetForceHoverState(false);
                        }
                    }
                }
                else if (distToTargetSqr < 0.2f)
                {
                    Audio.Play(moverStopAud, this);
                    audioPlaying = false;

                    if (forceHoverActive)
                    {
                        forceHoverActive = false;
                        for (int i = 0; i < stamps.Length; i++)
                        {
                            stamps[i].SetForceHoverState(false);
                        }
                    }
                }
            }
        }

        // Reached only while fully cloaked, since the earlier branch returns; the plate unlocks
        // within about 0.32 units (squared 0.1) of the target.
        if (pressurePlateInteractive != null && pressurePlateInteractive.GetIsLocked())
        {
            if(distToTargetSqr < 0.1f)
                pressurePlateInteractive.Unlock(true);
        }
    }
}
