/*
 * Ties a jump pad to an orb container. Seating an orb plays the pad's Reset animation at
 * resetSpeed and hides its collider; removing the orb activates the pad. If the reset had not got
 * far, the launch is forced part-way in. Update reacts only to changes in OrbFullyInPlace, and
 * brings the collider back once the pad has left Jump and the player is off it.
 */
using UnityEngine;

public class ControlledJumpPadSwitch : MonoBehaviour
{
    bool previousOrbInContainer = false;
    bool activateCollider = false;

    public ControlledJumpPad jumpPad;
    public OrbContainer orbContainer;
    public GameObject jumpPadCollider;

    public OrbEgg orbEgg;

    public float resetSpeed = 0.2f;
    public float resetCompleteFraction = 0.38f;
    public float launchCompleteFraction = 0.18f;

    // Start is called before the first frame update
    void Start()
    {
        // Starts in the launched pose with the collider on. Since previousOrbInContainer starts
        // false, an orb already seated triggers ResetJumpPad on the first Update.
        jumpPad.jumpPadAnimator.Play("Launch");
        jumpPadCollider.SetActive(true);
    }

    void ResetJumpPad()
    {
        jumpPad.jumpPadAnimator.speed = resetSpeed;
        jumpPad.jumpPadAnimator.Play("Reset");
        jumpPadCollider.SetActive(false);
        Audio.Play(jumpPad.resetAud, this);
    }

    void ActivatePad()
    {
        jumpPad.jumpPadAnimator.speed = 1;
        activateCollider = true;

        // Needs a clip playing on layer 0, or indexing the clip info throws.
        string clipName = jumpPad.jumpPadAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
        float launchOffsetFrac = 0.0f;

        if (clipName == "Reset")
        {
            float normalizedTime = jumpPad.jumpPadAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // The earlier the Reset animation, the larger the offset: a normalized time of 0 gives
            // 1, and 0.38 or more gives 0. At 0.19 the offset fraction is 0.5, so the launch
            // starts at 0.09, which is not quiet; at 0 it starts at 0.18, which is.
            launchOffsetFrac = Mathf.InverseLerp(resetCompleteFraction, 0.0f, normalizedTime);
        }

        if (launchOffsetFrac > 0.0f)
        {
            float cliplength = Mathf.Lerp(0.0f, launchCompleteFraction, launchOffsetFrac);
            jumpPad.ActivatePadForced(cliplength);
        }
        else
        {
            jumpPad.ActivatePad();
        }


        
    }

    // Update is called once per frame
    void Update()
    {
        // The collider waits until the launch is over and the player has stepped off.
        if(activateCollider && jumpPad.GetState() != ControlledJumpPad.MyState.Jump && jumpPad.GetPlayerInside() == false)
        {
            jumpPadCollider.SetActive(true);
            activateCollider = false;
        }

        bool isFullyInPlace = orbContainer.OrbFullyInPlace();
        if (isFullyInPlace != previousOrbInContainer)
        {
            if (isFullyInPlace)
            {
                ResetJumpPad();
            }
            else
            {
                ActivatePad();
            }
           
            previousOrbInContainer = isFullyInPlace;
        }
    }
}
