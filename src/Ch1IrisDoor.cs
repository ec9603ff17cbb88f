/*
 * Opens and closes an iris door animator depending on whether the linked orb switch holds an orb,
 * using a four-state machine polled in Update. Reversing mid-motion starts the opposite clip at
 * the mirrored point, so the door doesn't jump. The blocking collider is off only in the open
 * state, which is reached after openTime seconds of uninterrupted opening.
 */
using UnityEngine;

public class Ch1IrisDoor : MonoBehaviour
{
    #region Public Fields

    public OrbSwitch orbSwitch;
    public Animator irisDoor;
    public Collider irisDoorCollider;
    public UniverseEvent evtOpen;
    public UniverseEvent evtClose;
  
    
    //Audio
    public AudioSourceController openAudRef;

    #endregion

    #region Private and Serialized Fields
    /// <summary>
    /// Used as the duration of both opening and closing.
    /// </summary>
    public float openTime = 1f;
    
    private float timer;
    #endregion

    #region State Machine

    private MyState myState;

    private enum MyState
    {
        closing,
        closed,
        opening,
        open
    }


    #endregion

    #region Unity Methods

    // Start is called before the first frame update
    void Start()
    {
        irisDoor.keepAnimatorStateOnDisable = true;

        myState = MyState.closed;
    }

    /// <summary>
    /// Skips the timed opening, plays the "Open" state directly and leaves the door passable.
    /// </summary>
    public void LoadComplete()
    {
        irisDoor.Play("Open");
        irisDoorCollider.enabled = false;
        myState = MyState.open;        
    }

    // Update is called once per frame
    void Update()
    {
        //All states:
        //If the door is closed
        if (myState == MyState.closed)
        {
            // evtOpen fires only when opening from fully closed, not when reversing out of
            // closing.
            if (orbSwitch.GetOrbInSwitch() != null)
            {
                myState = MyState.opening;
                timer = 0;
                PlayOpenAnim();
                UniverseEvent.Trigger(evtOpen, this, nameof(evtOpen));
            }
        }
        else if (myState == MyState.opening)
        {
            timer += Time.deltaTime;
            if (orbSwitch.GetOrbInSwitch() == null)
            {
                myState = MyState.closing;
                timer = 0;
                PlayCloseAnim();
                // The collider is re-enabled as soon as closing starts, not when it finishes.
                irisDoorCollider.enabled = true;
            }
            else if (timer >= openTime)
            {
                irisDoorCollider.enabled = false;
                myState = MyState.open;
            }
        }
        else if (myState == MyState.closing)
        {
            timer += Time.deltaTime;

            if (orbSwitch.GetOrbInSwitch() != null)
            {
                myState = MyState.opening;
                timer = 0;
                PlayOpenAnim();
            }
            else if (timer >= openTime)
            {
                irisDoorCollider.enabled = true;
                myState = MyState.closed;
            }

            // Stops the opening audio once the animator has reached its "Closed" state.
            if(irisDoor.GetCurrentAnimatorStateInfo(0).shortNameHash == Closed)
            {
                Audio.Stop(openAudRef, this);
            }
        }
        else if (myState == MyState.open)
        {
            if (orbSwitch.GetOrbInSwitch() == null)
            {
                myState = MyState.closing;
                timer = 0;
                PlayCloseAnim();
                irisDoorCollider.enabled = true;
                // evtClose fires only when closing from fully open.
                UniverseEvent.Trigger(evtClose, this, nameof(evtClose));
            }
        }
    }
    #endregion



    #region Private Methods

    private void PlayOpenAnim()
    {
        AnimatorStateInfo currentStateInfo = irisDoor.GetCurrentAnimatorStateInfo(0);
        // Mirrors progress. Closing at normalizedTime 0.3 restarts opening at 0.7, assuming both
        // clips have the same length.
        if (currentStateInfo.shortNameHash == ClosingAnim)
        {
            irisDoor.Play(OpeningAnim, 0, 1 - currentStateInfo.normalizedTime);
        }
        else
        {
            irisDoor.Play(OpeningAnim);
        }
    }

    private void PlayCloseAnim()
    {
        AnimatorStateInfo currentStateInfo = irisDoor.GetCurrentAnimatorStateInfo(0);
        if (currentStateInfo.shortNameHash == OpeningAnim)
        {
            // The same mirroring applies in reverse. Opening at 0.8 starts closing at 0.2.
            irisDoor.Play(ClosingAnim, 0, 1 - currentStateInfo.normalizedTime);
        }
        else
        {
            irisDoor.Play(ClosingAnim);
        }
    }
    #endregion

    private readonly int Closed = Animator.StringToHash("Closed");
    private readonly int OpeningAnim = Animator.StringToHash("OpeningAnim");
    private readonly int ClosingAnim = Animator.StringToHash("ClosingAnim");
    private readonly int Open = Animator.StringToHash("Open");
}
