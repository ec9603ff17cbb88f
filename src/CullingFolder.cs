using UnityEngine;

/// <summary>
/// Empty marker component.
/// </summary>
public class CullingFolder : MonoBehaviour {
	// Start is called before the first frame update
	void Start() {

	}
}
