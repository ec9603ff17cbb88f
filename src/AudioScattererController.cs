/*
 * A trigger volume that takes over an AudioScatterer's interval range when the player first
 * enters. After waitForSeconds, it lerps the scatterer's min and max gap from their values at
 * entry to finalMinValue and finalMaxValue over lerpTime, then stops. Awake forces the required
 * BoxCollider into trigger mode so OnTriggerEnter fires.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class AudioScattererController : MonoBehaviour
{
    public AudioScatterer scatterer;

    public bool isOneshot = true;
    bool hasBeenTriggered;
    bool controlScatterer;

    [Header("Delay")]
    public float waitForSeconds;
    float waitTimer;

    [Header("Time")]
    public float lerpTime;
    float lerpTimer;

    [Header("Final Values")]
    public float finalMinValue;
    public float finalMaxValue;

    float startMinValue;
    float startMaxValue;

    private void Awake()
    {
        if (!GetComponent<BoxCollider>().isTrigger)
        {
            GetComponent<BoxCollider>().isTrigger = true;
        }
    }

    void Update()
    {
        if (!controlScatterer)
        {
            return;
        }

        // The wait runs first, and the lerp timer only starts counting once the wait is over.
        if (waitTimer < waitForSeconds)
        {
            waitTimer += Time.deltaTime;
        }
        else
        {
            lerpTimer += Time.deltaTime;

            // Once lerpTime is reached, the final values are written exactly and control ends. For
            // example, going from 10..20 to 2..4, the halfway point gives 6..12.
            if (lerpTimer >= lerpTime)
            {
                scatterer.SetIntervalMinMax(finalMinValue, finalMaxValue);
                controlScatterer = false;
            }
            else
            {
                float minValue = Mathf.Lerp(startMinValue, finalMinValue, lerpTimer / lerpTime);
                float maxValue = Mathf.Lerp(startMaxValue, finalMaxValue, lerpTimer / lerpTime);
                scatterer.SetIntervalMinMax(minValue, maxValue);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            // hasBeenTriggered is never cleared, so later entries by the player are ignored.
            if (!hasBeenTriggered)
            {
                //Update float curve
                controlScatterer = true;

                //Get start values
                startMinValue = scatterer.minTimeInterval;
                startMaxValue = scatterer.maxTimeInterval;

                hasBeenTriggered = true;
                scatterer.isBeingControlled = true;
            }
        }
    }
}
