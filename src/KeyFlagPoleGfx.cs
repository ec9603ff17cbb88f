/*
 * Drives the visuals of one flag pole: a ring material that goes black and white, the antenna
 * renderers, and pole animators that extend or retract. KeyHiveFlagPole calls in for activation
 * and reset, and this class calls back into it when the white-ring moment is reached and during a
 * reset. Two timers in Update run the sequences. activeTimer turns the ring white after
 * activation. resetTimer drives the reset window and the later cool-down that IsResetActive
 * reports.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeyFlagPoleGfx : MonoBehaviour
{
    public Renderer circleRenderer;
    public Renderer circleDotRenderer;
    /// <summary>
    /// Its position and scale are copied from circleDotRenderer every frame in Update, so it can be
    /// rotated on its own while staying on the dot.
    /// </summary>
    public Transform circleDotRenderer_copy;
    public List<Renderer> antennaElements;
    public Animator groundElementsAnimator;
    public Animator anim;

    private Material circleMatInstance;
    private Color circleMatStartColor;

    private KeyHiveFlagPole flagPoleLogic;
    private bool antennaActivated;
    private float activeTimer;
    private bool turnedWhite;
    private bool resetActive;
    /// <summary>
    /// Starts high so IsResetActive is false until the first reset.
    /// </summary>
    private float resetTimer = 100f;
    private int resetIndex;

    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    void Start()
    {
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }
        anim.keepAnimatorStateOnDisable = true;

        if (groundElementsAnimator)
        {
            groundElementsAnimator.keepAnimatorStateOnDisable = true;
        }

        //clear all emission when it isn't active

        circleMatInstance = new Material(circleRenderer.sharedMaterial);
        circleRenderer.sharedMaterial = circleMatInstance;
        circleMatStartColor = circleMatInstance.color;

        SetCircleRingColor(Color.black);

        circleDotRenderer.sharedMaterial = circleMatInstance;

        circleDotRenderer_copy.GetComponent<Renderer>().sharedMaterial = circleMatInstance;
    }

    void OnDestroy()
    {
        if (circleMatInstance)
        {
            Object.Destroy(circleMatInstance);
        }
    }

    public void SetLoad_Finished()
    {
        SetCircleRingColor(circleMatStartColor);

        HideAntenna();

        //this should drop you in the timer
        if (groundElementsAnimator)
        {
            groundElementsAnimator.Play("ActiveIdle");
            // When ground elements exist, they play the idle and the pole animator object is
            // switched off entirely.
            anim.gameObject.SetActive(false);
        }
        else
        {
            anim.Play("Idle Retracted");
        }
    }

    public void SetAsTimerBased()
    {

        circleRenderer.enabled = false;
        anim = GetComponentInChildren<Animator>();
        anim.SetTrigger("_startInGround");

        if (groundElementsAnimator)
        {
            groundElementsAnimator.SetTrigger("_startInGround");
        }

    }

    public void MakeTimerPoleAppear()
    {
        anim.ResetTrigger("_retractFlagpole");
        anim.SetTrigger("_extendFlagpole");

        if (groundElementsAnimator)
        {
            groundElementsAnimator.ResetTrigger("_retractFlagpole");
            groundElementsAnimator.SetTrigger("_extendFlagpole");
        }

        ShowAntenna();
    }

    public void SetFlagPoleLogic(KeyHiveFlagPole logic)
    {
        flagPoleLogic = logic;
    }

    public void ActivateAntenna()
    {
        anim.ResetTrigger("_extendFlagpole");
        anim.SetTrigger("_retractFlagpole");

        if (groundElementsAnimator)
        {
            groundElementsAnimator.ResetTrigger("_extendFlagpole");
            groundElementsAnimator.SetTrigger("_retractFlagpole");
        }

        // activeTimer is not cleared here; ResetAntenna zeroes it, so a first activation and one
        // after a reset both count up from zero.
        antennaActivated = true;
        turnedWhite = false;

        //make it look at the key
        if (flagPoleLogic.GetKeyHive())
        {
            Vector3 dir = flagPoleLogic.GetKeyHive().transform.position - transform.position;
            dir.Normalize();

            // The look target is the copy's position minus the direction to the hive, so the
            // copy's forward axis points away from the hive.
            circleDotRenderer_copy.LookAt(circleDotRenderer_copy.position - dir);
        }
    }

    public void HideAntenna()
    {
        for (int i = 0; i < antennaElements.Count; i++)
        {
            antennaElements[i].enabled = false;
        }
    }

    public void ShowAntenna()
    {
        for (int i = 0; i < antennaElements.Count; i++)
        {
            antennaElements[i].enabled = true;
        }
    }

    public void ResetAntenna()
    {
        if (resetActive)
            return;

        resetActive = true;
        antennaActivated = false;
        // Starts below zero so the reset step waits a moment. At 1.5 units per second, zero is
        // reached after 0.5 s and the 0.55 end after about 0.87 s.
        resetTimer = -0.75f;

        activeTimer = 0;
        resetIndex = 0;
    }

    public bool IsResetActive()
    {
        // After UpdateReset ends the reset, resetTimer keeps rising at 1 per second in Update, so
        // this stays true for about 1.2 s more (0.55 to 1.75). During that time the pole ignores
        // touches.
        return resetActive || resetTimer < 1.75f;
    }

    private void UpdateReset()
    {
        resetTimer += Time.deltaTime * 1.5f;
        // resetIndex makes this one-shot step run only once per reset. It blackens the ring, turns
        // off the code light and plays the optional sound.
        if (resetTimer > 0f && resetTimer<.25f && resetIndex == 0)
        {
            resetIndex++;
            SetCircleRingColor(Color.black);
            flagPoleLogic.TurnOffCodeLight();

            if (flagPoleLogic.playResetSounds)
            {
                flagPoleLogic.PlayResetSound();
            }
        }

        float bottom = (.55f);

        if (resetTimer > bottom)
        {
            resetActive = false;
            SetCircleRingColor(Color.black);
            anim.SetTrigger("_extendFlagpole");
            if (groundElementsAnimator)
            {
                groundElementsAnimator.SetTrigger("_extendFlagpole");
            }
            turnedWhite = false;

            if (flagPoleLogic.playResetSounds)
            {
                flagPoleLogic.PlayBackUpFromSandSound();
            }
        }
    }

    void Update()
    {
        //hacky but easy way to ensure the copy is always in the same spot as the parent
        circleDotRenderer_copy.transform.position = circleDotRenderer.transform.position;
        circleDotRenderer_copy.transform.localScale = circleDotRenderer.transform.localScale;


        if(antennaActivated)
        {
            // At 1.45 per second the 0.9 threshold is reached about 0.62 s after activation. Only
            // then does the ring go white and poleActivated fire. turnedWhite keeps both from
            // repeating.
            activeTimer += Time.deltaTime * 1.45f;
            if(activeTimer>=.9f && turnedWhite == false)
            {
                turnedWhite = true;

                SetCircleRingColor(circleMatStartColor);
                flagPoleLogic.SendPoleActivatedEvent();

                flagPoleLogic.TurnOnCodeLight();
            }
        }

        if(resetActive)
        {
            UpdateReset();
        }
        else
        {
            resetTimer += Time.deltaTime;
        }
    }

    public void SetCircleRingColor(Color color)
    {
        circleMatInstance.color = color;
        // Base color and emission are both set, so black also removes the glow.
        circleMatInstance.SetColor(EmissionColor, color);
    }
}
