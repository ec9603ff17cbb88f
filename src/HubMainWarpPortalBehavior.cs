/*
 * Controls a warp portal's Animator. With cheats on, O opens the cover and R snaps the portal back
 * to its shielded idle state. Objects on layer 8 that enter or leave the trigger fire step-on or
 * step-off triggers, and _hoverActive keeps entries and exits paired so repeated entries don't
 * stack triggers.
 */
using UnityEngine;

public class HubMainWarpPortalBehavior : MonoBehaviour
{
    // VARIABLES
    private Animator anim;
    public Animator emittersAnimator;
    private bool _isCovered = true;
    private bool _hoverActive = false;
    //____________________________________________________________________________________________________________________

    private void Awake ()
    {
        anim = GetComponent<Animator>();
    }

    private void Start ()
    {
    }

    private void Update ()
    {
        // ACTIVATE OPEN COVER
        //--------------------------------------------------
        if (Cheat.cheatsEnabled && _isCovered && Input.GetKeyDown(KeyCode.O))
        {
            anim.SetTrigger("_OpenCover");
        }
        
        // RESET _isCovered = TRUE;
        //--------------------------------------------------
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R))
        {
            // A zero-duration cross fade jumps straight to the shielded idle state; clearing
            // _hoverActive lets the next layer 8 entry fire again.
            anim.CrossFade("portal shielded Idle", 0);
            _isCovered = true;
            _hoverActive = false;
        }
        
    }


    private void OnTriggerEnter(Collider col)
    {
        // Each step-on also fires the pedestal clamp trigger, so both animator parameters are set
        // in the same frame.
        if (col.gameObject.layer == 8 && !_hoverActive) {
            _hoverActive = true;
            anim.SetTrigger("_StepOn");
            anim.SetTrigger("_OpenPedestalClamps");
        }
    }
    
    private void OnTriggerExit(Collider col)
    {
        if (col.gameObject.layer == 8 && _hoverActive) {
            _hoverActive = false;
            anim.SetTrigger("_StepOff");
            anim.SetTrigger("_ClosePedestalClamps");
        }
    }
}
