/*
 * Wraps the Animator found in the object's children. Each Play method fires one hashed trigger.
 * The two react methods play a clip on layer 3 at full weight, and LateUpdate holds that weight
 * for 2.33 seconds, then fades it to zero at 2 per second.
 */
using UnityEngine;

public class KeyKillerAnimationLogic : MonoBehaviour
{
    public Transform animatorPod1;
    public Transform animatorPod2;

    Animator animator;
    bool _isIdle = true;

    private int _lockRings = Animator.StringToHash("_LockRings");
    private int _unlockRings = Animator.StringToHash("_UnlockRings");

    private int _gillsFast = Animator.StringToHash("_GillsFast");
    private int _gillsNormal = Animator.StringToHash("_GillsNormal");

    private int _antennasFoldIn = Animator.StringToHash("_AntennasFoldIn");
    private int _antennasFoldOut = Animator.StringToHash("_AntennasFoldOut");

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        // Keeps the animation state when the object is disabled, so hidden killers resume where
        // they left off.
        animator.keepAnimatorStateOnDisable = true;

    }

    public void PlayLockRings()
    {
        animator.SetTrigger(_lockRings);
    }

    public void PlayUnlockRings()
    {
        animator.SetTrigger(_unlockRings);
    }

    public void PlayGillsFast()
    {
        animator.SetTrigger(_gillsFast);
    }

    public void PlayGillsNormal()
    {
        animator.SetTrigger(_gillsNormal);
    }
    public void PlayAntennasFoldIn()
    {
        animator.SetTrigger(_antennasFoldIn);
    }

    public void PlayAntennasFoldOut()
    {
        animator.SetTrigger(_antennasFoldOut);
    }


    bool _didStartReact;
    float _reactTimer;
    float _reactLayerWeight;
    /// <summary>
    /// Starts the clip immediately on layer 3. PlayPlayerWalkUnderReact instead crossfades over
    /// 0.33 s.
    /// </summary>
    public void PlayPlayerWarpInWithKeyReact()
    {

        animator.Play("PlayerWarpInWithKeyReact", 3);
        _reactTimer = 2.33f;
        _didStartReact = true;
        _reactLayerWeight = 1f;
        animator.SetLayerWeight(3, _reactLayerWeight);

    }

    public void PlayPlayerWalkUnderReact()
    {
        animator.CrossFade("PlayerWalkUnderReact", 0.33f, 3);
        _reactTimer = 2.33f;
        _didStartReact = true;
        _reactLayerWeight = 1f;
        animator.SetLayerWeight(3, _reactLayerWeight);
    }

    void Update()
    {
    }

    void LateUpdate()
    {
        // The fade from 1 takes 0.5 s. Afterwards _didStartReact stays true, so the weight is
        // rewritten as 0 every frame.
        if (_didStartReact)
        {
            _reactTimer -= Time.deltaTime;
            if(_reactTimer <= 0)
            {
                _reactLayerWeight = Mathf.MoveTowards(_reactLayerWeight, 0f, Time.deltaTime * 2f);
            }
            animator.SetLayerWeight(3, _reactLayerWeight);
        }
    }
}
