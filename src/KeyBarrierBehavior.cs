/*
 * With cheats on, U activates the barrier animation and D deactivates it. _active lets each key
 * work only from the opposite state, so the Animator never gets the same trigger twice in a row.
 */
using UnityEngine;


public class KeyBarrierBehavior : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    private bool _active;

    //____________________________________________________________________________________________________________________
    private void Awake ()
    {
        anim = GetComponent<Animator>();
    }


    private void Update()
    {
        // Activate
        //--------------------------------------------------
        if( Cheat.cheatsEnabled && (!_active && Input.GetKeyDown(KeyCode.U)) )
        {
            _active = true;
            anim.SetTrigger("_Activate");
            
        }
        
        // Deactivate
        //--------------------------------------------------
        if( Cheat.cheatsEnabled && (_active && Input.GetKeyDown(KeyCode.D)) )
        {
            _active = false;
            anim.SetTrigger("_Deactivate");
            
        }
        

    }
   
}
