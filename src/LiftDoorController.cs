/*
 * With cheats on, O opens every lift door at a random playback speed, and R plays each door back
 * into closed_Idle; _isClosed makes the two keys alternate.
 */
using UnityEngine;


public class LiftDoorController : MonoBehaviour
{
    public Animator[] doorAnimators;
    
    // VARIABLES
    private bool _isClosed = true;

    //____________________________________________________________________________________________________________________

    private void Start ()
    {
    }


    private void Update()
    {
        if( _isClosed )
        {
            if ( Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.O) )
            {
                _isClosed = false;

                for (int i = 0; i < doorAnimators.Length; i++)
                {
                    // Randomize speed
                    var doorSpeed = Random.Range(0.65f, 1.25f);
                    // Each door draws its own speed between 0.65 and 1.25, so the doors finish out
                    // of step; R doesn't change the speed back.
                    doorAnimators[i].speed = doorSpeed;
                    
                    // Animate
                    doorAnimators[i].SetTrigger("_openDoor");
                }
            }
        }
        
        else if ( !_isClosed && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R) )
        {
            for (int i = 0; i < doorAnimators.Length; i++)
            {
                // Play switches to the named state at once, without a transition.
                doorAnimators[i].Play("closed_Idle");
            }
            
            _isClosed = true;
        }

    }
}
