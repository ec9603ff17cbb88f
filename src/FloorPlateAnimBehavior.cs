/*
 * Drives a floor plate animation from cheat keys and hides each plate object as the animation
 * finishes with it. With cheats on, A fires the activate trigger once while closed, and R snaps
 * the Animator back to the closed idle state and reactivates every plate. The plateNend methods
 * are public and take no arguments, so they can be called as animation events, and each hides the
 * plate at its own index.
 */
using UnityEngine;
using UnityEngine.UI;


public class FloorPlateAnimBehavior : MonoBehaviour
{
    // VARIABLES
    public GameObject[] floorplates = new GameObject[9];
    private Animator anim;
    /// <summary>
    /// Makes the keys alternate: A works only while closed, and R works only after an activation.
    /// </summary>
    private bool _isClosed = true;
    //____________________________________________________________________________________________________________________

    private void Awake ()
    {
        anim = GetComponent<Animator>();
    }

    private void Update ()
    {
        // ACTIVATE FLOORPLATES
        //--------------------------------------------------
        if (Cheat.cheatsEnabled && _isClosed && Input.GetKeyDown(KeyCode.A))
        {
            anim.SetTrigger("_activate");
            _isClosed = false;
        }

        // RESET FLOORPLATES
        //--------------------------------------------------
        if (Cheat.cheatsEnabled && !_isClosed && Input.GetKeyDown(KeyCode.R))
        {
            // A zero-length cross fade jumps straight to the closed idle state without blending.
            anim.CrossFade("floorplate closed idle", 0);

            for (int i = 0; i < floorplates.Length; i++)
            {
                floorplates[i].SetActive(true);
            }
            _isClosed = true;
            
        }
        
    }
    
    //____________________________________________________________________________________________________________________

    public void plate0end()
    {
        floorplates[0].SetActive(false);
    }
    public void plate1end()
    {
        floorplates[1].SetActive(false);
    }
    public void plate2end()
    {
        floorplates[2].SetActive(false);
    }
    
    public void plate3end()
    {
        floorplates[3].SetActive(false);
    }
    
    
    public void plate4end()
    {
        floorplates[4].SetActive(false);
    }
    
    
    public void plate5end()
    {
        floorplates[5].SetActive(false);
    }
    
    
    public void plate6end()
    {
        floorplates[6].SetActive(false);
    }
    
    
    public void plate7end()
    {
        floorplates[7].SetActive(false);
    }
    
    
    public void plate8end()
    {
        floorplates[8].SetActive(false);
    }
    
}
