/*
 * With cheats enabled, O fires the open trigger on every door animator and R plays each animator's
 * closed idle state at once. _isClosed lets each key act only when the other one acted last.
 */
using UnityEngine;

public class TelWorld1stDoorBehavior : MonoBehaviour
{
	public Animator[] doorAnims;

	bool _isClosed = true;

	private void Update()
	{
		// Open Door
		if (_isClosed && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.O))
		{            
            _isClosed = false;
			for (int i = 0; i < doorAnims.Length; i++)
			{
				doorAnims[i].SetTrigger("_openDoor");
			}
		}

        // Close Door
        if (_isClosed == false && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R))
        {            
            for (int i = 0; i < doorAnims.Length; i++)
            {
                doorAnims[i].Play("doorClosed_Idle");
            }
            _isClosed = true;
        }
	}	
}
