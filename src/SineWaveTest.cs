/*
 * Sways the object's local yaw around its starting rotation as a sine of elapsed time.
 */
using UnityEngine;

public class SineWaveTest : MonoBehaviour {
	
    public float amblitude = 1;
	public float frequency = 1;
	
	Quaternion startRot;
	Vector3 eulerStartRot;
	Orb orbContainingMe;
	
	void Start () {
		Universe univ = Universe.GetUniverseInParent(this);
		if (univ) {
			orbContainingMe = univ.GetOrb();
		}
		
		startRot = transform.localRotation;
		eulerStartRot = startRot.eulerAngles;
	}
	
	float totalTime;
	
	void Update () {
		totalTime += Time.deltaTime;
		// Adding world x shifts the phase, so objects at different x sway out of step; amblitude
		// is in degrees.
		transform.localRotation = Quaternion.Euler(eulerStartRot.x,eulerStartRot.y + Mathf.Sin(totalTime*frequency + transform.position.x)*amblitude,eulerStartRot.z);
	}
}
