/*
 * Cycles four mirrors through four poses on each press of a pressure plate. Index 1 raises mirrors
 * 1 and 2, index 2 raises all four, index 3 lowers 1 and 2 with 3 and 4 still up, and index 0
 * lowers all. Each press records the current positions as the start of a move that lasts
 * animationDuration and is shaped by the curves. Top and bottom spotlight pairs fade toward
 * targets with a pulsing intensity. The plate is re-enabled 0.15 s after a press and unlocked at
 * 0.5 s.
 */
using UnityEngine;

public class ControlledMirrorSet : MonoBehaviour
{
    [Header("Movement")]
    [Space]
    public float blinkSpeed = 1.25f;
    public AnimationCurve blinkCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    [Space]
    public float moveUpDistance = 6.9f;
    public float moveSpeed = 20.0f;
    /// <summary>
    /// Keeps the divisor of the animation fraction above zero.
    /// </summary>
    [Min(0.001f)]
    public float animationDuration = 0.35f;

    [Space] 
    public AnimationCurve moveUpCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    public AnimationCurve moveDownCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    [Space] 
    public float rotationAmount = 5.0f;
    public AnimationCurve rotationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.0f);


    public Transform mirrorTransform1;
    public Transform mirrorTransform2;
    public Transform mirrorTransform3;
    public Transform mirrorTransform4;

    public Transform mirrorSubTransform1;
    public Transform mirrorSubTransform2;
    public Transform mirrorSubTransform3;
    public Transform mirrorSubTransform4;

    public PressurePlateInteractive pressurePlateInteractive;
    /// <summary>
    /// These are moved to this object's parent in Start.
    /// </summary>
    public Transform[] reparent;

    public Light[] spotLightsTop;
    public Light[] spotLightsBottom;
    public Color cableColorOn;
    public Color topColorOff;
    public Color bottomColorOff;

    [Header("Audio")]
    [Space]
    public AudioSourceController mirrorsBackUpAud;
    public AudioSourceController mirrorsBackDownAud;
    public AudioSourceController mirrorsFrontUpAud;
    public AudioSourceController mirrorsFrontDownAud;

    Color currentColorTop;
    Color currentColorBottom;

    Vector3 initialPos1, pressPos1;
    Vector3 initialPos2, pressPos2;
    Vector3 initialPos3, pressPos3;
    Vector3 initialPos4, pressPos4;

    /// <summary>
    /// The pose number, 0 to 3; the press handler increments it first, so the first press goes to
    /// 1.
    /// </summary>
    int index;
    float timeSincePress;
    float animationTime;
    bool _isMoving = true;
    bool allowedInteraction = true;

    Material materialInstanceTop;
    float currentTopLightFraction;
    float targetTopLightFraction;
    Material materialInstanceBottom;
    float currentBottomLightFraction;

    float targetBottomLightFraction;

    float spotLightIntensityTarget_top;
    float spotLightIntensityTarget_bottom;

    // Start is called before the first frame update
    void Start()
    {

        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
        for (int i = 0, ni = reparent.Length; i < ni; i++)
        {
            reparent[i].parent = transform.parent;
        }
        initialPos1 = pressPos1 = mirrorTransform1.position;
        initialPos2 = pressPos2 = mirrorTransform2.position;
        initialPos3 = pressPos3 = mirrorTransform3.position;
        initialPos4 = pressPos4 = mirrorTransform4.position;
        
        timeSincePress    = 0.0f;
        // Infinite time keeps _isMoving false until the first press resets it to zero.
        animationTime     = float.PositiveInfinity;
        _isMoving         = false;

        // Both arrays need at least two lights. The top lights' starting intensity becomes their
        // peak, and the bottom lights start dark.
        spotLightIntensityTarget_top = spotLightsTop[0].intensity;
        spotLightIntensityTarget_bottom = spotLightsBottom[0].intensity;

        spotLightsBottom[0].intensity = 0;
        spotLightsBottom[1].intensity = 0;
    }

    private void PressurePlateInteractive_plateDown()
    {
        index++;
        if (index == 4)
        {
            index = 0;
        }

        // Odd poses aim the bottom lights on; even poses aim the top lights on.
        if (index == 1 || index == 3)
        {
            targetTopLightFraction = 0f;
            targetBottomLightFraction = 1.0f;
        }
        else
        {
            targetTopLightFraction = 1f;
            targetBottomLightFraction = 0;
        }

        timeSincePress    = 0.0f;
        animationTime     = 0.0f;
        allowedInteraction = false;

        // Starting from the current positions lets a press during a move carry on from where the
        // mirrors are.
        pressPos1 = mirrorTransform1.position;
        pressPos2 = mirrorTransform2.position;
        pressPos3 = mirrorTransform3.position;
        pressPos4 = mirrorTransform4.position;

        switch(index)
        {
            case 0: Audio.Play(mirrorsFrontDownAud, this); break;
            case 1: Audio.Play(mirrorsBackUpAud, this); break;
            case 2: Audio.Play(mirrorsFrontUpAud, this); break;
            case 3: Audio.Play(mirrorsBackDownAud, this); break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        timeSincePress += Time.deltaTime;
        animationTime  += Time.deltaTime;

        // Lock / Unlock pressure plate
        if (pressurePlateInteractive.GetIsLocked())
        {
            if(timeSincePress > 0.15f && !allowedInteraction)
            {
                pressurePlateInteractive.AllowInteraction();
                allowedInteraction = true;
            }

            if (timeSincePress > 0.5f)
            {
                pressurePlateInteractive.Unlock(true);
            }
        }
        else if(index == 1 || index == 3)
        {
            if(Mathf.Abs(currentBottomLightFraction - targetBottomLightFraction) < 0.01f)
            {
                targetBottomLightFraction = targetBottomLightFraction > 0.5f ? 0.0f : 1.0f;
            }
        }
        else if (Mathf.Abs(currentTopLightFraction - targetTopLightFraction) < 0.01f)
        {
            targetTopLightFraction = targetTopLightFraction > 0.5f ? 0.0f : 1.0f;
        }

        // For the first 0.05 s after a press, both targets are forced to zero, overriding the
        // press handler's targets.
        if(timeSincePress < 0.05f)
        {
            targetTopLightFraction = 0.0f;
            targetBottomLightFraction = 0.0f;
        }

        // Fading out runs at 1000 per second and fading in at 150, so lights drop almost at once
        // but rise gradually.
        float fadeInSpeedTop = 150.0f;
        if (targetTopLightFraction <= 0.0f)
        {
            fadeInSpeedTop = 1000.0f;
        }

        float fadeInSpeedBottom = 150.0f;
        if (targetBottomLightFraction <= 0.0f)
        {
            fadeInSpeedBottom = 1000.0f;
        }

        // The pulse is 0.7 + 0.65·cos(6t), which ranges from 0.05 to 1.35 with a period of about
        // 1.05 s and starts at its peak. The bottom lights use ±0.25, giving 0.45 to 0.95.
        spotLightsTop[0].intensity = Mathf.MoveTowards(spotLightsTop[0].intensity, targetTopLightFraction * spotLightIntensityTarget_top * (0.7f + 0.65f * Mathf.Sin(timeSincePress * 6.0f + Mathf.PI * 0.5f)), Time.deltaTime * fadeInSpeedTop);

        spotLightsTop[1].intensity = spotLightsTop[0].intensity;

        spotLightsBottom[0].intensity = Mathf.MoveTowards(spotLightsBottom[0].intensity, targetBottomLightFraction * spotLightIntensityTarget_bottom * (0.7f + 0.25f * Mathf.Sin(timeSincePress * 6.0f + Mathf.PI * 0.5f)), Time.deltaTime * fadeInSpeedBottom);

        spotLightsBottom[1].intensity = spotLightsBottom[0].intensity;



        if(_isMoving)
        {
            Vector3    translation       = Vector3.up * moveUpDistance;

            // compute the animation fraction a...
            float a      = animationTime / animationDuration;
            float aUp    = moveUpCurve.  Evaluate(a);
            float aDown  = moveDownCurve.Evaluate(a);

            // The two rotations tilt in opposite directions about x. The default rotationCurve is
            // zero at both ends, so there is no tilt unless it is edited.
            Quaternion rotationAngle1 = Quaternion.Euler(-rotationCurve.Evaluate(a) * rotationAmount, 0.0f, 0.0f);
            Quaternion rotationAngle2 = Quaternion.Euler( rotationCurve.Evaluate(a) * rotationAmount, 0.0f, 0.0f);

            switch (index)
            {
                case 0:
                    mirrorTransform1.position = Vector3.LerpUnclamped(pressPos1, initialPos1, aDown);
                    mirrorTransform2.position = Vector3.LerpUnclamped(pressPos2, initialPos2, aDown);
                    mirrorTransform3.position = Vector3.LerpUnclamped(pressPos3, initialPos3, aDown);
                    mirrorTransform4.position = Vector3.LerpUnclamped(pressPos4, initialPos4, aDown);
                    mirrorSubTransform3.localRotation = rotationAngle2;
                    mirrorSubTransform4.localRotation = rotationAngle2;
                    break;
                case 1:
                    mirrorTransform1.position = Vector3.LerpUnclamped(pressPos1, initialPos1 + translation, aUp);
                    mirrorTransform2.position = Vector3.LerpUnclamped(pressPos2, initialPos2 + translation, aUp);
                    mirrorTransform3.position = Vector3.LerpUnclamped(pressPos3, initialPos3, aDown);
                    mirrorTransform4.position = Vector3.LerpUnclamped(pressPos4, initialPos4, aDown);
                    mirrorSubTransform1.localRotation = rotationAngle1;
                    mirrorSubTransform2.localRotation = rotationAngle1;
                    break;
                case 2:
                    mirrorTransform1.position = Vector3.LerpUnclamped(pressPos1, initialPos1 + translation, aUp);
                    mirrorTransform2.position = Vector3.LerpUnclamped(pressPos2, initialPos2 + translation, aUp);
                    mirrorTransform3.position = Vector3.LerpUnclamped(pressPos3, initialPos3 + translation, aUp);
                    mirrorTransform4.position = Vector3.LerpUnclamped(pressPos4, initialPos4 + translation, aUp);
                    mirrorSubTransform3.localRotation = rotationAngle1;
                    mirrorSubTransform4.localRotation = rotationAngle1;
                    break;
                case 3:
                    mirrorTransform1.position = Vector3.LerpUnclamped(pressPos1, initialPos1, aDown);
                    mirrorTransform2.position = Vector3.LerpUnclamped(pressPos2, initialPos2, aDown);
                    mirrorTransform3.position = Vector3.LerpUnclamped(pressPos3, initialPos3 + translation, aUp);
                    mirrorTransform4.position = Vector3.LerpUnclamped(pressPos4, initialPos4 + translation, aUp);
                    mirrorSubTransform1.localRotation = rotationAngle2;
                    mirrorSubTransform2.localRotation = rotationAngle2;
                    break;
            }


        }

        // Set after the move, so the first frame after a press does not move. The frame on which
        // time passes the duration still moves, using a ≥ 1.
        _isMoving = animationTime < animationDuration;
    }
}
