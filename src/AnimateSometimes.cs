/*
 * Plays animator states picked at random by weight: once on Awake, and again each time a random
 * countdown runs out. When both audio controllers are assigned, each later play also triggers two
 * sounds, and the charge sound gets the wait until the next play.
 */
using System;
using UnityEngine;

public class AnimateSometimes : MonoBehaviour
{
    public Animator animator;
    public int initialNormalizedTime;
    [Space]
    public string[] stateNames;
    public float[] stateWeights;

    [Space]
    public float blendDuration;

    [Space]
    [Header("Audio")]
    public AudioSourceController audAnimationSound;
    public AudioSourceController audAnimChargeSound;

    private AudioParameter paramChargeTime;

    private int[] stateIds;
    private float timer;

    [Space]
    public float initalWaitMin = 2.0f;
    public float initalWaitMax = 20.0f;
    [Space]
    public float minWait = 10.0f;
    public float maxWait = 20.0f;

    void Awake()
    {
        // Names are hashed once so each pick passes an int id; the weight at index i selects the
        // name at index i.
        stateIds = new int[stateNames.Length];
        for (int i = 0, count = stateNames.Length; i < count; i++)
        {
            stateIds[i] = Animator.StringToHash(stateNames[i]);
        }

        int stateId = GetRandomStateId();
        animator.Play(stateId, 0, initialNormalizedTime);

        timer = UnityEngine.Random.Range(initalWaitMin, initalWaitMax);
    }

    void Start()
    {
        if (audAnimationSound && audAnimChargeSound)
        {
            paramChargeTime = new AudioParameter(audAnimChargeSound, "Stabilizer_ChargeTime", this);
        }
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0.0f)
            PlayAnimation();
    }

    public void PlayAnimation()
    {
        int stateId = GetRandomStateId();
        if (blendDuration <= 0)
        {
            animator.Play(stateId, 0, 0.0f);
        }
        else
        {
            animator.CrossFadeInFixedTime(stateId, blendDuration);
        }

        // The next wait is drawn before the sounds start, so the charge parameter receives the
        // time until the next play.
        timer = UnityEngine.Random.Range(minWait, maxWait);

        if (audAnimationSound && audAnimChargeSound)
        {
            Audio.Play(audAnimationSound, this);
            paramChargeTime.Set(timer);
            Audio.Play(audAnimChargeSound, this);
        }
    }

    private int GetRandomStateId()
    {
        float totalWeights = 0.0f;
        for (int i = 0, count = stateWeights.Length; i < count; i++)
        {
            totalWeights += stateWeights[i];
        }

        // Example: weights [1, 3] give a total of 4; a draw of 2.5 becomes 1.5 after the first
        // weight and -1.5 after the second, so the second state is chosen.
        float random = UnityEngine.Random.Range(0.0f, totalWeights);
        for (int i = 0, count = stateWeights.Length; i < count; i++)
        {
            random -= stateWeights[i];
            if (random < 0.0f)
                return stateIds[i];
        }

        // Reached when the draw equals the total, since Random.Range includes its upper bound for
        // floats.
        return stateIds[stateIds.Length - 1];
    }
}
