/*
 * Plays a receiver's activation sequence once a linked key-switch graphic reports that its
 * animation has started, using a three-state machine. While idle it polls the switch every frame.
 * On the first report it stops the idle sound and plays the activation sound. It then cross-fades
 * to the arms-up clip after armsUpDelay seconds and to the arms-down clip after downDelay seconds,
 * and the state becomes finished. LoadCompleted jumps straight to the final looping clip and the
 * finished state, skipping the sequence.
 */
using UnityEngine;

public class GaldanexKeyReceiver : MonoBehaviour
{
    public KeyReceiverBehaviorGFX keySwitchGfx;
    public Animator animator;

    [Header("Audio")]
    public AudioSourceController audActivate;
    public AudioSourceController audIdle;

    public float armsUpDelay = 1.0f;
    public float downDelay = 3.0f;

    private bool armsUpAnimationPlayed;
    private bool downAnimationPlayed;

    private float stateTimer = 0.0f;

    private MyState myState = MyState.idle;

    private enum MyState
    {
        idle,
        animtionStarted,
        finished
    }

    void Awake()
    {
        // Keeps the animator's current state when the object is disabled, so re-enabling it does
        // not reset a finished receiver to its default clip.
        animator.keepAnimatorStateOnDisable = true;
    }

    public void LoadCompleted()
    {
        animator.Play("5_Done_Loop");
        myState = MyState.finished;
    }

    // Update is called once per frame
    void Update()
    {
        switch (myState)
        {
            case MyState.idle:
                if (keySwitchGfx.IsAnimationStarted())
                {
                    myState = MyState.animtionStarted;
                    Audio.Stop(audIdle, this);
                    Audio.Play(audActivate, this);
                }
                break;
            case MyState.animtionStarted:
                {
                    // stateTimer only advances in this state and is never reset, so each clip
                    // fires at most once; with the defaults, arms-up fires after about 1 s and
                    // arms-down after about 3 s.
                    stateTimer += Time.deltaTime;

                    if (!armsUpAnimationPlayed && stateTimer > armsUpDelay)
                    {
                        armsUpAnimationPlayed = true;
                        animator.CrossFade("2_ArmsUp", 0.1f);
                    }

                    // Checked independently of arms-up, so if downDelay is not above armsUpDelay
                    // both cross-fades can fire in the same frame, with arms-down issued last.
                    if (!downAnimationPlayed && stateTimer > downDelay)
                    {
                        downAnimationPlayed = true;
                        animator.CrossFade("4_ArmsDown", 0.05f);
                        myState = MyState.finished;
                    }
                }

                break;
        }
    }
}
