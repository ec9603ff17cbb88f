using UnityEngine;


/// <summary>
/// Hive animations driven only by debug hotkeys.
/// </summary>
public class KeyHiveBehavior : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    private bool _isClosed = true;

    //____________________________________________________________________________________________________________________
    private void Awake ()
    {
        anim = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        // if cheats NOT enabled skip all key frame animation triggers.  Important for event triggers
        if ( !Cheat.cheatsEnabled )
        {
            // With debug mode off, no hotkey can fire an animation trigger, so event-driven
            // sequences are left alone.
            return;
        }


        // SEQUENCE TRIGGERS
        //----------------------------------------

        if ( Input.GetKeyDown(KeyCode.A) )
        {
            // This key works in any state, open or closed.
            anim.SetTrigger("_releaseAmber");
        }


        // OPEN HIVE
        if ( _isClosed && Input.GetKeyDown(KeyCode.H) )
        {
            anim.SetTrigger("_openHive");
            _isClosed = false;
        }

        // RESET HIVE
        if (!_isClosed && Input.GetKeyDown(KeyCode.R))
        {
            // Zero-length cross-fade snaps straight to the closed idle pose.
            anim.CrossFade("Idle Closed", 0);
            _isClosed = true;
        }

    }
   
}
