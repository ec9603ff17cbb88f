/*
 * Drives an iris door through two states, Closing and Opening, depending on whether the orb switch
 * holds an orb, and swaps which colliders are active on each change. timer tracks seconds of
 * progress through the current clip, up to clipLength. Each transition cross-fades into the other
 * clip at the mirrored point, clipLength - timer, so a reversal continues from where the door is.
 */
using UnityEngine;

public class Ch1IrisDoorAncestor : MonoBehaviour
{
    #region Serialized Fields

    public float clipLength = .5f;
    public float fadeDuration = .4f;
    /// <summary>
    /// Added to the closing start point, so closing begins further into its clip.
    /// </summary>
    public float closeFadeAdjust = .2f;
    public OrbSwitch orbSwitch;
    public Animator irisDoor;
    public Collider irisDoorCollider;
    public Collider irisDoorHoleCollider; 
    public Collider stairsCollider;
    public UniverseEvent evtOpen;
    public UniverseEvent evtClose;
    #endregion

    #region Private Fields
    private AudioSourceController openAudRef;
    private readonly int _animOpen = Animator.StringToHash("OpeningAnim");
    private readonly int _animClose = Animator.StringToHash("ClosingAnim");
    
    private bool isPlayingOpeningAud;
    private int closingFrameCount;
    private MyState myState = MyState.Closing;
    

    private float timer = 0;
    #endregion

    #region State Machine

    private enum MyState
    {
        Closing,
        Opening
    }
    #endregion

    #region Unity Methods

    // Start is called before the first frame update
    void Start()
    {
        irisDoor.keepAnimatorStateOnDisable = true;

        // With instant, timer becomes clipLength. With the defaults the start point is Clamp(0.5 -
        // 0.5 + 0.2, 0, 0.5) = 0.2 seconds.
        SetClosingState(true);

        openAudRef = evtOpen.GetComponent<AudioSourceController>();
    }

    #endregion

    #region State and State Transition Logic

    private void SetClosingState(bool instant=false)
    {
        irisDoorCollider.enabled = true;
        irisDoorHoleCollider.enabled = false;
        stairsCollider.enabled = false;
        
        if (instant) 
            timer = clipLength;
            
        //Move the animation back to the start	
        float time = Mathf.Clamp(  clipLength - timer + closeFadeAdjust, 0, clipLength);
        irisDoor.CrossFadeInFixedTime(_animClose, fadeDuration, 0, time);
        timer = time;

        myState = MyState.Closing;
        closingFrameCount = Time.frameCount;
    }

    private void ClosingState()
    {
        // Progress while closing runs 1.5 times faster than while opening.
        if (timer < clipLength)
            timer += 1.5f*Time.deltaTime;
        if (orbSwitch.GetOrbInSwitch() != null)
        {
            // evtOpen fires only if the close had completed. A reversal mid-motion raises no
            // event.
            if(timer >= clipLength) UniverseEvent.Trigger(evtOpen, this, nameof(evtOpen));
            SetOpeningState();
        }

        // The audio check runs only during the first few frames after closing starts, and stops
        // the sound if the closing clip has already finished.
        if (closingFrameCount + 4 >= Time.frameCount)
        {
            
            if(irisDoor.GetCurrentAnimatorStateInfo(0).shortNameHash == _animClose)
            {
                if (irisDoor.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    Audio.Stop(openAudRef, this);
                }
            }
        }
    }

    private void SetOpeningState()
    {
        //Set the Collider to false
        irisDoorCollider.enabled = false;
        irisDoorHoleCollider.enabled = true;
        stairsCollider.enabled = true;
        //Open animation is triggered
        float time = Mathf.Clamp(clipLength - timer, 0, clipLength);
        irisDoor.CrossFadeInFixedTime(_animOpen, fadeDuration, 0, time);
        timer = time;
        myState = MyState.Opening;
    }

    private void OpeningState()
    {
        if (timer < clipLength)
            timer += Time.deltaTime;
        if(orbSwitch.GetOrbInSwitch() == null)
        {
            // evtClose likewise fires only once the opening had completed.
            if(timer >= clipLength) UniverseEvent.Trigger(evtClose, this, nameof(evtClose));
            SetClosingState(false);
        }
    }

    #endregion

    #region Unity Refresh

    // Update is called once per frame
    void Update()
    {
        switch (myState)
        {
            case MyState.Closing:
                ClosingState();
                break;
            case MyState.Opening:
                OpeningState();
                break;
        }
    }

    #endregion
}
