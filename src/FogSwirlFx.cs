/*
 * Tints a per-instance copy of this renderer's material from colorLit to colorNeutral as the orb
 * moves from minimumDist to maximumDist away from the centre. Beyond maximumDist, the
 * squared-distance test skips the square root.
 */
using UnityEngine;

public class FogSwirlFx : MonoBehaviour {
	public  Transform        center;
	public  GuidReference    orbRef;
	
	public  Color            colorLit;
	public  Color            colorNeutral;

	public  float            minimumDist;
	public  float            maximumDist;
	
	private Material         matInstance;
	private Renderer         myRenderer;
	
	private Transform        orbTransform;

	private void Awake ()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start () {
		myRenderer = GetComponent<Renderer>();
		matInstance = new Material(myRenderer.sharedMaterial);
		myRenderer.sharedMaterial = matInstance;

		orbTransform = orbRef.gameObject.GetComponentNoAlloc<Transform>();
	}

	
	private void OnDestroy() {
		if (matInstance) {
			Destroy(matInstance);
		}
	}

	void Update () {

		if (Vector3.SqrMagnitude(center.position - orbTransform.position) > maximumDist * maximumDist) {
			matInstance.color = colorNeutral;
		} else {
			float dist = Vector3.Magnitude(center.position - orbTransform.position);
			// For example, with minimum 2, maximum 10 and distance 6, the result is a halfway mix
			// of the two colours.
			Color col = Color.Lerp(colorLit, colorNeutral, Mathf.InverseLerp(minimumDist, maximumDist, dist));
			matInstance.color = col;
		}
	}
}
