/*
 * With cheats enabled, A fires the lift's activate trigger and R jumps the animator back to
 * InactiveIdle. _isActivated lets each key act only in turn.
 */
using UnityEngine;

public class TelWorld1stLiftBehavior : MonoBehaviour
{
	public Animator liftAnim;
	private bool _isActivated = false;

	private void Update()
	{
		// Activate Lift
		if (_isActivated == false && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.A))
		{
			_isActivated = true;
			liftAnim.SetTrigger("_activate");
		}

		// Deactivate Lift
		if (_isActivated && Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.R))
		{
			liftAnim.Play("InactiveIdle");
			_isActivated = false;
		}
	}
}
