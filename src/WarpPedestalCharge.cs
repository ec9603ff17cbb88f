/*
 * Tints a pedestal's charge rings from its chargeFrac, each ring lighting over its own band of the
 * curved charge. Start replaces each ring's shared material with its own copy, so tinting touches
 * no other renderer, and OnDestroy destroys those copies. An instance whose WarpPedestalGfx has a
 * mirrorParent skips both setup and updates.
 */
using System.Collections.Generic;
using UnityEngine;

public class WarpPedestalCharge : MonoBehaviour
{
	public WarpPedestal warpPedestal;

	public List<Renderer> chargeRings;

	private Material[] chargeRingMaterialInstances;

	public AnimationCurve chargeRingsChargeCurve;

	public Color ringChargedColor = Color.white;

	public Color ringColor = Color.black;

	private void Start()
	{
		if (!(bool)GetComponent<WarpPedestalGfx>().mirrorParent)
		{
			chargeRingMaterialInstances = new Material[chargeRings.Count];
			for (int i = 0; i < chargeRings.Count; i++)
			{
				chargeRingMaterialInstances[i] = new Material(chargeRings[i].sharedMaterial);
				chargeRings[i].sharedMaterial = chargeRingMaterialInstances[i];
			}
		}
	}

	private void OnDestroy()
	{
		if (chargeRingMaterialInstances == null)
		{
			return;
		}
		for (int i = chargeRingMaterialInstances.Length - 1; i >= 0; i--)
		{
			Material material = chargeRingMaterialInstances[i];
			if ((bool)material)
			{
				Object.Destroy(material);
			}
		}
	}

	private void Update()
	{
		if ((bool)GetComponent<WarpPedestalGfx>().mirrorParent)
		{
			return;
		}
		if (!Globals.warpManager.IsWarpINActive())
		{
			// Ring 0 lights over 0–0.2 of the curved charge, ring 1 over 0.2–0.4, ring 2 over
			// 0.4–0.7 and ring 3 over 0.7–1. A curved value of 0.55 gives rings 0 and 1 full, ring
			// 2 at 0.5, and ring 3 at its base colour. Rings past index 3 stay at ringColor, and
			// colours are left unchanged during warp-in.
			float chargeFrac = warpPedestal.GetChargeFrac();
			for (int i = 0; i < chargeRingMaterialInstances.Length; i++)
			{
				float t = 0f;
				if (i == 0)
				{
					t = Mathf.InverseLerp(0f, 0.2f, chargeRingsChargeCurve.Evaluate(chargeFrac));
				}
				else if (i == 1)
				{
					t = Mathf.InverseLerp(0.2f, 0.4f, chargeRingsChargeCurve.Evaluate(chargeFrac));
				}
				else if (i == 2)
				{
					t = Mathf.InverseLerp(0.4f, 0.7f, chargeRingsChargeCurve.Evaluate(chargeFrac));
				}
				else if (i == 3)
				{
					t = Mathf.InverseLerp(0.7f, 1f, chargeRingsChargeCurve.Evaluate(chargeFrac));
				}
				chargeRingMaterialInstances[i].SetColor("_EmissionColor", Color.Lerp(ringColor, ringChargedColor, t));
			}
		}
	}
}
