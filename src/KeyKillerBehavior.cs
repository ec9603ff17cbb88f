/*
 * With cheats on, each press of A fires the _amberKey trigger on the Animator found in this object
 * or its children at Awake, with no limit on repeats.
 */
using UnityEngine;


public class KeyKillerBehavior : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    private bool _isIdle = true;

    //____________________________________________________________________________________________________________________
    private void Awake ()
    {
        anim = GetComponentInChildren<Animator>();
    }
    
    private void Update()
    {
        if( Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.A) )
        {
            _isIdle = false;
            anim.SetTrigger("_amberKey");
        }
    }
   
}
