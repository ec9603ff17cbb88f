/*
 * Every frame, activates a trigger object while the lift is at a smaller world X than this object
 * and deactivates it while larger. At equal X the object keeps its current state.
 */
using UnityEngine;

public class Tel_LiftTogglesKeyBarrierUpTrigger : MonoBehaviour
{
	public GameObject keyBarrierUpTrigger;

	public Transform liftTransform;

	private void Update()
	{
		if (!keyBarrierUpTrigger.activeSelf)
		{
			if (liftTransform.position.x < base.transform.position.x)
			{
				keyBarrierUpTrigger.SetActive(true);
			}
		}
		else if (keyBarrierUpTrigger.activeSelf && liftTransform.position.x > base.transform.position.x)
		{
			keyBarrierUpTrigger.SetActive(false);
		}
	}
}
