/*
 * Calls the assigned detector's GetCurrentMaterial every frame and discards the result.
 */
using UnityEngine;

public class TestAudioMaterialDetector : MonoBehaviour
{
	public AudioMaterialDetector detector;

    private void Update()
    {
		detector.GetCurrentMaterial();
	}
}
