/*
 * Scales an object from its starting scale to targetScale once the pedestal logic reports the
 * opening state. The scaling runs between 4.5 and 6.5 seconds after that state is first seen.
 */
using UnityEngine;

public class Tel_portalTissueScaler : MonoBehaviour
{
    public Ch1HUBMainPedestalAnimationLogic ch1HUBMainPedestalAnimationLogic;

    public Vector3 targetScale;

    public AnimationCurve animationCurve;


    Vector3 startScale;

    bool isActive;

    bool isFinished;


    float timer;

    private void Start()
    {
        startScale = transform.localScale;
    }

    public void LoadFinished()
    {
        transform.localScale = targetScale;

        isFinished = true;
    }

    private void Update()
    {
        if (isFinished)
            return;

        // Latches on: after the first opening state is seen, the timer keeps running even if the
        // state changes.
        if (!isActive && ch1HUBMainPedestalAnimationLogic.myState == Ch1HUBMainPedestalAnimationLogic.MyState.opening)
        {
            isActive = true;
        }

        if (isActive)
        {
            timer += Time.deltaTime;
            // Before 4.5 s the fraction clamps to 0, holding the start scale.
            float animFrac = Mathf.InverseLerp(4.5f, 6.5f, timer);
            float animFracCurved = animationCurve.Evaluate(animFrac);

            transform.localScale = Vector3.Lerp(startScale, targetScale, animFracCurved);

            if (animFrac >= 1)
                isFinished = true;
        }
    }
}
