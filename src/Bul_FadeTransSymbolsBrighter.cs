/*
 * Slowly brightens the symbols' shared base color once the player enters while carrying a
 * Transversium orb.
 */
using UnityEngine;

public class Bul_FadeTransSymbolsBrighter : MonoBehaviour
{
	public Renderer[] myRenderers;

	public float amount = 0.3f;

	private Material matInstance;

	private Color startColor;

	private bool playerHasEnteredArea;

	private float timer;

	private void Start()
	{
		// All renderers share one copied material, so one SetColor tints them all and the original
		// asset stays unchanged.
		matInstance = new Material(myRenderers[0].sharedMaterial);
		foreach (Renderer renderer in myRenderers)
		{
			renderer.sharedMaterial = matInstance;
		}
		startColor = matInstance.GetColor("_BaseColor");
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!playerHasEnteredArea && other == Globals.player.collider && Globals.player.GetCarriedOrb() != null && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
		{
			playerHasEnteredArea = true;
			// Starting at 30 gives t = 30/180 ≈ 0.17 on entry, and full brightness (startColor ×
			// (1 + amount)) comes 150 s later.
			timer = 30f;
		}
	}

	private void Update()
	{
		if (playerHasEnteredArea)
		{
			timer += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, 180f, timer);
			matInstance.SetColor("_BaseColor", startColor * (1f + amount * t));
		}
	}
}
