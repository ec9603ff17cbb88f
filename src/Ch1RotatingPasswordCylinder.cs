/*
 * Drives a cylinder from a PullRotater: its position slides from down to up and its rotation about
 * y adds a full turn as the fraction goes from 0 to 1. Start gives each symbol its own material
 * copy, so each symbol's emission can glow independently. Two optional objects swap at fraction
 * 0.5. Updates are skipped while the player is more than 50 units away on x or z.
 */
using UnityEngine;

public class Ch1RotatingPasswordCylinder : MonoBehaviour
{
	public float fadeColorVectorZValue = 0.8f;
	public float fadeColorVWhiteScale = 0.66f;

	public PullRotater pullRotater;

	public Transform down, up;
	public GameObject disableMeWhenAboveFrac50;
	public GameObject enableMeWhenAboveFrac50;

	public Transform[] symbols;

	Material[] symbolMaterialInstances;
	Vector3 startRotEuler;

	void Start()
	{
		startRotEuler = (transform.localRotation).eulerAngles;
		symbolMaterialInstances = new Material[symbols.Length];
		for (int i = 0; i < symbols.Length; i++)
		{
			symbolMaterialInstances[i] = new Material(symbols[i].GetComponentNoAlloc<Renderer>().sharedMaterial);
			symbols[i].GetComponentNoAlloc<Renderer>().sharedMaterial = symbolMaterialInstances[i];
		}
	}

	void Update()
	{
		Vector3 relPos = transform.position - Globals.player.transform.position;
		if (Mathf.Abs(relPos.x) > 50 || Mathf.Abs(relPos.z) > 50)
		{
			return;
		}

		transform.position = Vector3.Lerp(down.position, up.position, pullRotater.GetPullFracValue());
		transform.localRotation = Quaternion.Euler(new Vector3(startRotEuler.x, startRotEuler.y + 360 * pullRotater.GetPullFracValue(), startRotEuler.z));

		for (int i = 0; i < symbols.Length; i++)
		{
			// Symbols glow as they face negative z. With the default 0.8, a forward z of -0.9
			// gives 0.5, and the emission becomes white times 0.33.
			float fadeIn = Mathf.InverseLerp(-fadeColorVectorZValue, -1, symbols[i].forward.z);
			symbolMaterialInstances[i].SetColor("_EmissionColor", Color.white * fadeColorVWhiteScale * fadeIn);
		}

		if (disableMeWhenAboveFrac50)
		{
			// At exactly 0.5 neither branch runs, so the object keeps its current state.
			if (disableMeWhenAboveFrac50.activeSelf && pullRotater.GetPullFracValue() > 0.5f)
			{
				disableMeWhenAboveFrac50.SetActive(false);
			}
			else if (!disableMeWhenAboveFrac50.activeSelf && pullRotater.GetPullFracValue() < 0.5f)
			{
				disableMeWhenAboveFrac50.SetActive(true);
			}
		}

		if (enableMeWhenAboveFrac50)
		{
			if (enableMeWhenAboveFrac50.activeSelf && pullRotater.GetPullFracValue() < 0.5f)
			{
				enableMeWhenAboveFrac50.SetActive(false);
			}
			else if (!enableMeWhenAboveFrac50.activeSelf && pullRotater.GetPullFracValue() > 0.5f)
			{
				enableMeWhenAboveFrac50.SetActive(true);
			}
		}
	}
}
