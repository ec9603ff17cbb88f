/*
 * Fades a group of renderers between their material's start colours and a fixed faded look. Start
 * copies the first renderer's shared material and assigns the copy to all of them, so each
 * SetColor updates the whole group without touching the original asset. StartFadeOut and
 * StartFadeIn set the direction, and Update steps the fraction at 5 per second, so a full fade
 * takes 0.2 s.
 */
using UnityEngine;

public class FadeTransversiumLogic : MonoBehaviour {
	public Renderer[] transversiumRenderers;
	
	private Material materialInstance;

	private Color _BaseColorStart;
	private Color _FogColorStart;

	private Color fadedBaseColor;

	/// <summary>
	/// 1 shows the start colours; 0 shows fadedBaseColor with a black fog colour.
	/// </summary>
	private float fadeFrac = 1;

	private bool fadingOut;
	private bool fadingIn;
	
	private void Start () {
		materialInstance = new Material(transversiumRenderers[0].sharedMaterial);
		for (int i = 0; i < transversiumRenderers.Length; i++) {
			transversiumRenderers[i].sharedMaterial = materialInstance;
		}

		_BaseColorStart = materialInstance.GetColor("_BaseColor");
		_FogColorStart = materialInstance.GetColor("_FogColor");

		fadedBaseColor = new Color(144f / 255f, 93f / 255f, 80f / 255f, 0.85f);
	}

	private void OnDestroy() {
		if (materialInstance) {
			// The copy was created with new Material in Start, so it is destroyed here.
			Destroy(materialInstance);
		}
	}

	public void StartFadeOut() {
		fadingIn = false;
		fadingOut = true;
	}

	public void StartFadeIn() {
		fadingIn = true;
		fadingOut = false;
	}

	private void Update () {
		if (fadingOut) {
			fadeFrac = Mathf.MoveTowards(fadeFrac, 0, Time.deltaTime * 5);
			materialInstance.SetColor("_BaseColor", Color.Lerp(fadedBaseColor, _BaseColorStart, fadeFrac));
			materialInstance.SetColor("_FogColor", Color.Lerp(Color.black, _FogColorStart, fadeFrac));


			if (fadeFrac <= 0) {
				fadingOut = false;
			}

		} else if (fadingIn) {
			fadeFrac = Mathf.MoveTowards(fadeFrac, 1, Time.deltaTime * 5);
			materialInstance.SetColor("_BaseColor", Color.Lerp(fadedBaseColor, _BaseColorStart, fadeFrac));
			materialInstance.SetColor("_FogColor", Color.Lerp(Color.black, _FogColorStart, fadeFrac));

			if (fadeFrac >= 1) {
				fadingIn = false;
			}
		}
	}
}
