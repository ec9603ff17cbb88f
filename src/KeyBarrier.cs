/*
 * Animates a barrier rod between its authored up pose and a down pose stored by Prepare, driven by
 * isUpFrac moving at a fixed rate (faster and randomized for the organic version). MoveDown and
 * MoveUp start the motion after a delay, while LoadMovedUp and StartDown jump straight to the up
 * or down state. The collider turns off near the bottom and back on when moving up, and SetBlink
 * swaps the glow material.
 */
using UnityEngine;

public class KeyBarrier : MonoBehaviour
{
    public AnimationCurve animateCurve;
    public Renderer rodGlow;
    public Material offMaterial;

    public ParticleSystem effect;
    public Collider coll;
    public bool disableGlowBitsWhenDown;
    public bool disableTheEntireObjectWhenDown;
    public bool isOrganicVersion = false;

    public float delay = 0;

    private Vector3 startPos;
    private Quaternion startRot;

    private Material startMaterial;

    private float isUpFrac = 1;
    private float previousUpFraction = -1;
    private bool moveDown = false;

    [SerializeField]
    private bool isPrepared;

    [SerializeField]
    private Vector3 downLocalPos;

    [SerializeField]
    private Quaternion downLocalRot;

    private float delayTimer;

    private float organicVersionSpeedScale = 1;

    private void Awake()
    {
        // The collider is moved to the grandparent at the parent's sibling index, so it no longer
        // follows this rod's animated transform.
        coll.transform.parent = transform.parent.parent;
        coll.transform.SetSiblingIndex(transform.parent.GetSiblingIndex());

        startPos = transform.localPosition;
        startRot = transform.localRotation;
        startMaterial = rodGlow.sharedMaterial;

        if (isOrganicVersion)
        {
            // The rate multiplier 1 + 0.5 * scale lies between 1.5 and 1.75, so a full move takes
            // about 1.33 to 1.14 s instead of 2 s.
            organicVersionSpeedScale = UnityEngine.Random.Range(1f, 1.5f);
        }
    }

    public void LoadMovedUp()
    {
        if (disableGlowBitsWhenDown)
            rodGlow.enabled = true;

        // Setting the timer to delay makes Update skip the wait.
        delayTimer = delay;
        coll.enabled = true;
        moveDown = false;
        isUpFrac = 1;
    }

    /// <summary>
    /// Until this is called, Update never moves the transform.
    /// </summary>
    public void Prepare(Transform downReference)
    {
        downLocalPos = downReference.localPosition;
        downLocalRot = downReference.localRotation;

        isPrepared = true;
    }

    /// <summary>
    /// Snaps the pose without changing isUpFrac.
    /// </summary>
    public void PlaceDown()
    {
        transform.localPosition = downLocalPos;
        transform.localRotation = downLocalRot;
    }

    /// <summary>
    /// isUpFrac jumps to 0; Update turns the collider off on its first frame after the delay, since
    /// the fraction is below 0.1.
    /// </summary>
    public void StartDown()
    {
        isUpFrac = 0;
        moveDown = true;
        if (disableGlowBitsWhenDown)
            rodGlow.enabled = false;
    }

    public void MoveDown()
    {
        delayTimer = 0;
        moveDown = true;
        rodGlow.sharedMaterial = startMaterial;
        if (effect)
            effect.Play();
    }

    public void MoveUp()
    {
        if (disableGlowBitsWhenDown)
            rodGlow.enabled = true;

        delayTimer = 0;
        coll.enabled = true;
        moveDown = false;
        if (effect)
            effect.Play();
    }

    public float GetIsUpFrac()
    {
        return isUpFrac;
    }

    public void SetBlink(bool b)
    {
        if (b)
            rodGlow.sharedMaterial = startMaterial;
        else
            rodGlow.sharedMaterial = offMaterial;
    }

    public bool IsMovingDown()
    {
        return moveDown;
    }


    public void FinishedBarrierRemove()
    {

    }

    private void Update()
    {
        // Counts at twice real time, so a delay of 1 waits half a second.
        delayTimer += Time.deltaTime * 2f;
        if (delayTimer < delay)
            return;

        if (moveDown)
        {
            if (!isOrganicVersion)
            {
                isUpFrac = Mathf.MoveTowards(isUpFrac, 0, Time.deltaTime * 0.5f);
            }
            else
            {
                isUpFrac = Mathf.MoveTowards(isUpFrac, 0, Time.deltaTime * 0.5f * (1f + 0.5f * organicVersionSpeedScale));
            }

            // The collider goes off once the rod is below 10% of the way up.
            if (isUpFrac < 0.1f && coll.enabled)
            {
                coll.enabled = false;
                if (disableGlowBitsWhenDown)
                    rodGlow.enabled = false;
            }
            // Deactivation also stops this Update; the rod only comes back through an external
            // SetActive.
            if (disableTheEntireObjectWhenDown && isUpFrac <= 0.00001f)
                gameObject.SetActive(false);
        }
        else
        {
            if (!isOrganicVersion)
            {
                isUpFrac = Mathf.MoveTowards(isUpFrac, 1, Time.deltaTime * 0.5f);
            }
            else
            {
                isUpFrac = Mathf.MoveTowards(isUpFrac, 1, Time.deltaTime * 0.5f * (1f + 0.5f * organicVersionSpeedScale));
            }
        }

        // previousUpFraction starts at -1, so the first prepared frame always applies the pose;
        // unchanged fractions skip the work.
        if (isPrepared && Mathf.Abs(previousUpFraction - isUpFrac) > Mathf.Epsilon)
        {
            float frac = animateCurve.Evaluate(isUpFrac);
            transform.localPosition = Vector3.Lerp(downLocalPos, startPos, frac);
            transform.localRotation = Quaternion.Lerp(downLocalRot, startRot, frac);

            previousUpFraction = isUpFrac;
        }
    }
}
