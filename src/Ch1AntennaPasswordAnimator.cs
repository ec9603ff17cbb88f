/*
 * Cycles which antenna is visible in a four-second loop. For 3.5 s nothing moves; then the pivot
 * spins a full turn over 0.5 s, and the visible antenna is swapped at the half-turn, following the
 * index order in sequence and wrapping around.
 */
using UnityEngine;

public class Ch1AntennaPasswordAnimator : MonoBehaviour
{
    public Transform[] antennas;
    public int[] sequence;
    public Transform rotationPivot;

    Vector3 euler;
    void Start()
    {
        // Only the antenna whose index is sequence[0] starts visible; later switches step
        // through sequence to pick the next antenna.
        for (int i = 0; i < antennas.Length; i++)
        {
            if(sequence[0] == i)
                antennas[i].gameObject.SetActive(true);
            else
                antennas[i].gameObject.SetActive(false);
        }

        euler = rotationPivot.localRotation.eulerAngles;
    }

    

    float sequenceTimer;
    int sequenceCounter;

    const float sequenceWaitTime = 3.5f;
    const float sequenceSwitchTime = 0.5f;
    const float sequenceLength = sequenceWaitTime + sequenceSwitchTime;
    void Update()
    {
        // frac0 is the fraction before this frame's advance, so the swap below happens only on the
        // frame that crosses 0.5. For example, a timer going from 3.70 to 3.76 gives 0.4 and then
        // 0.52.
        float frac0 = Mathf.InverseLerp(sequenceWaitTime, sequenceLength, sequenceTimer);
        sequenceTimer += Time.deltaTime;
        float frac = Mathf.InverseLerp(sequenceWaitTime, sequenceLength, sequenceTimer);

        rotationPivot.localRotation = Quaternion.Euler(euler + new Vector3(0f, frac * 360f, 0f));

        if (frac0 < 0.5f && frac >= 0.5f)
        {
            antennas[sequence[sequenceCounter]].gameObject.SetActive(false);
            sequenceCounter++;

            if (sequenceCounter == sequence.Length)
                sequenceCounter = 0;

            antennas[sequence[sequenceCounter]].gameObject.SetActive(true);
        }

        if (frac >= 1)
            sequenceTimer -= (sequenceWaitTime + sequenceSwitchTime);
    }
}
