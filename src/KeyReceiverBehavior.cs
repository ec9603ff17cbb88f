/*
 * With cheats on, R starts a retraction sequence: the clamps close at once, and after
 * timeBeforeRetraction seconds the _Activate trigger fires. The coroutine clears _isOpen before
 * its first wait and nothing here sets it back, so the sequence can run only once per component.
 */
using System.Collections;
using UnityEngine;



public class KeyReceiverBehavior : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    private bool _isOpen = true;
    public float timeBeforeRetraction = 3;
    

    //____________________________________________________________________________________________________________________
    private void Awake ()
    {
        anim = GetComponent<Animator>();
    }
    

    

    private void Update ()
    {
        // RESET Sequence
        //--------------------------------------------------
        if (Cheat.cheatsEnabled && _isOpen && Input.GetKeyDown(KeyCode.R))
        {
            StartCoroutine( Timer(timeBeforeRetraction) );
        }

    }
    
    IEnumerator Timer(float waitT)
    {
        _isOpen = false;
        anim.SetTrigger("_CloseClamps");
        
        yield return new WaitForSeconds(waitT);
        
        anim.SetTrigger("_Activate");
    }
}
