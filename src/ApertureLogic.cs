/*
 * Closes an aperture once the player has entered a prepare trigger and no orb is left in the main
 * or any additional container. Closing scrubs the Action animation and lowers the main container
 * along a delayed timeline, then hides the container. LoadCompleted jumps straight to that closed
 * state. Both paths set isComplete, after which Update does nothing.
 */
using System;

using UnityEngine;

public class ApertureLogic : MonoBehaviour
{
    private static int _action = Animator.StringToHash("Action");

    public Animator aperture;
    public OrbContainer orbContainer;
    public OrbContainer[] additionalOrbContainers;
    public GuidReference ref_triggerPrepare;

    public float closeDuration = 1.0f;
    public float closeDelay = 0.95f;
    [Space]
    public float apertureBeginFraction = 0.0f;
    public float apertureEndFraction = 1.0f;
    public float switchDownFraction = 1.0f;
    [Space]
    public float switchUpFraction = 0.0f;
    public float switchHeightDown = 2.0f;

    [Space]
    public AudioSourceController closeAud;

    Vector3 switchStartPos;
    float closeTimer;

    public bool triggerHit;
    bool isClosing;
    bool isComplete;

    void Awake()
    {
        aperture.keepAnimatorStateOnDisable = true;
        switchStartPos = orbContainer.transform.position;

        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        if (ref_triggerPrepare.gameObject)
            ref_triggerPrepare.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += TriggerEnter;
    }

    public void LoadCompleted()
    {
        // prepare for collapse
        orbContainer.disablePutDown = true;
        Vector3 switchStartPosDown = switchStartPos + Vector3.down * switchHeightDown;
        orbContainer.transform.position = switchStartPosDown;
        // A zero-length CrossFade with a normalized offset of 1 puts the Action state at its last
        // frame at once.
        aperture.CrossFade(_action, 0.0f, 0, 1.0f);

        orbContainer.gameObject.SetActive(false);

        isComplete = true; // prevent future ticks
    }

    void Update()
    {
        if (isComplete) return;

        if (isClosing)
        {
            closeTimer += Time.deltaTime;
            // Before closeDelay this is negative, and InverseLerp clamps it to 0, so nothing moves
            // yet. With the defaults, closeTimer 1.45 gives 0.5, which lowers the container half
            // of switchHeightDown (1 unit).
            float normalizedTime = (closeTimer - closeDelay) / closeDuration;
            Vector3 switchStartPosDown = switchStartPos + Vector3.down * switchHeightDown;
            float switchRelative = Mathf.InverseLerp(switchUpFraction, switchDownFraction, normalizedTime);
            orbContainer.transform.position = Vector3.Lerp(switchStartPos, switchStartPosDown, switchRelative);

            float apertureRelative = Mathf.InverseLerp(apertureBeginFraction, apertureEndFraction, normalizedTime);
            // A zero-duration CrossFade jumps to the given normalized time, so the animation is
            // scrubbed by this value rather than played.
            aperture.CrossFade(_action, 0.0f, 0, apertureRelative);

            // This is the same as normalizedTime reaching 1, which takes 1.95 seconds with the
            // defaults.
            if (closeTimer >= closeDuration + closeDelay)
            {
                orbContainer.gameObject.SetActive(false);
                isComplete = true;
                return;
            }

        }

        else if (triggerHit && !orbContainer.GetOrb())
        {
            // Stays true when additionalOrbContainers is null or empty, so then only the main
            // container decides.
            bool allNull = true;
            if (additionalOrbContainers != null)
            {
                for (int i = 0, count = additionalOrbContainers.Length; i < count; ++i)
                {
                    if (additionalOrbContainers[i].GetOrb())
                    {
                        allNull = false;
                        break;
                    }
                }
            }

            if (allNull)
            {
                Audio.Play(closeAud, this);
                // Stops an orb from being placed back while the aperture closes, as LoadCompleted
                // also does.
                orbContainer.disablePutDown = true;
                isClosing = true;
            }
        }
    }

    void TriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            triggerHit = true;
        }
    }
}
