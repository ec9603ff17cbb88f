/*
 * Counts bomb orb hits on a cocoon and switches child objects on or off to match. Entry N of
 * impactStatesArray holds the active states for N hits. The third hit plays the dissolve animation
 * and returns before any new state is applied.
 */
using UnityEngine;

public class BossTeleportCocoon : MonoBehaviour {
	private int _impactCount;
	[System.Serializable]
	public struct ActivationState {
		public GameObject gameObject;
		public bool activationState;
	}

	[System.Serializable]
	public struct ImpactStates {
		public ActivationState[] activationStates;
	}

	public ImpactStates[] impactStatesArray;

	private bool _dissolve;

	public Animator animator;

	void Start() {
		_impactCount = 0;
		HandleImpactState();
	}

	public void ReceiveBombOrb(Vector3 impactDirection) {
		_impactCount++;
		if (_impactCount == 3) {
			animator.Play("BossTeleportCocoonDissolve");
			return;
		}
		else {
			animator.Play("BossTeleportCocoonImpact");
		}
		
		HandleImpactState();
	}

	private void HandleImpactState() {
		// Only indices 0 to 2 are read: 0 from Start, then 1 and 2 after the first two hits.
		foreach (ActivationState activationState in impactStatesArray[_impactCount].activationStates) {
			activationState.gameObject.SetActive(activationState.activationState);
		}
	}

	public void SetIsActive(bool state) {
		gameObject.SetActive(state);
	}
	
}
