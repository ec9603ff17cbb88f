/*
 * Tracks whether the OrbContainer on the same object holds an orb fully in place, and lights the
 * switch in that orb's colour. FixedUpdate detects when the orb arrives or leaves, records its
 * colour and raises orbAttached or orbDetached. Update then fades the ring, cables and lamps in or
 * out each frame and scrolls their texture. Start must run before either loop, because it replaces
 * the renderers' shared materials with private copies, and OnDestroy destroys those copies.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbSwitch : MonoBehaviour
{
	/// <summary>
	/// Listeners get no arguments and can call GetOrbInSwitch to learn which orb arrived.
	/// </summary>
	public delegate void OrbSwitchEvent();

	/// <summary>
	/// When true, FixedUpdate never switches off, so orbInSwitch is never cleared, the lights stay
	/// lit and orbDetached is never raised.
	/// </summary>
	public bool onlyTurnOn;

	public Renderer lightRingRendererBase;

	public Renderer lightRingRenderer;

	public List<Renderer> cableRenderersBase = new List<Renderer>();

	public List<Renderer> cableRenderers = new List<Renderer>();

	public List<Renderer> lampRenderers = new List<Renderer>();

	/// <summary>
	/// With the default 0.75, a fully faded-in ring or cable has alpha 0.75.
	/// </summary>
	public float ringAlphaScale = 0.75f;

	public float uvScrollSpeedScale = 0.5f;

	/// <summary>
	/// Alphas stay within 0..1, so the -1 sentinel always differs by more than Epsilon and forces
	/// Update to write the colours; FixedUpdate resets it to -1 when an orb attaches.
	/// </summary>
	private float previousRingAlpha = -1f;

	private float previousCableAlpha = -1f;

	/// <summary>
	/// Seconds the cables wait after attach before fading in, so they light after the ring.
	/// </summary>
	private readonly float cableDelay = 0.16f;

	private readonly float ringFadeSpeed = 8f;

	private readonly float cableFadeSpeed = 4f;

	private bool switchIsOn;

	private Orb orbInSwitch;

	private float currentRingAlpha;

	private float currentCableAlpha;

	private float timeSinceEmpty;

	private float totalScrollTimer;

	private Color lastColorInSwitch;

	private Color ringStartColor;

	private OrbContainer orbContainer;

	private Orb orbContainingMe;

	private Material ringMaterialInstance;

	private Material lightRingMaterialInstance;

	private Material cableMaterialInstance;

	private Material[] cableBaseMaterialInstances;

	private Material lampMatInstance;

	private Material lampQuadMatInstance;

	private float cableTimer;

	public event OrbSwitchEvent orbAttached;

	public event OrbSwitchEvent orbDetached;

	private void Start()
	{
		orbContainer = GetComponent<OrbContainer>();
		// Each renderer gets its own copy so colour changes do not reach other objects sharing the
		// asset.
		ringMaterialInstance = new Material(lightRingRenderer.sharedMaterial);
		lightRingRenderer.sharedMaterial = ringMaterialInstance;
		lightRingMaterialInstance = new Material(lightRingRendererBase.sharedMaterial);
		lightRingRendererBase.sharedMaterial = lightRingMaterialInstance;
		// Queue 2999 is one below Unity's Transparent queue (3000), so the bases draw before the
		// transparent ring and cables.
		lightRingRendererBase.sharedMaterial.renderQueue = 2999;
		// Copied from the ring's instance, then shared by every cable renderer, so all cables
		// change colour together.
		cableMaterialInstance = new Material(lightRingRenderer.sharedMaterial);
		for (int i = 0; i < cableRenderers.Count; i++)
		{
			cableRenderers[i].sharedMaterial = cableMaterialInstance;
		}
		cableBaseMaterialInstances = new Material[cableRenderersBase.Count];
		for (int j = 0; j < cableRenderersBase.Count; j++)
		{
			Renderer renderer = cableRenderersBase[j];
			Material material = new Material(renderer.sharedMaterial);
			cableBaseMaterialInstances[j] = material;
			renderer.sharedMaterial = material;
			renderer.sharedMaterial.renderQueue = 2999;
		}
		if (lampRenderers.Count > 0)
		{
			lampMatInstance = new Material(lampRenderers[0].sharedMaterial);
			// The quad renderer comes from each lamp's first child, and every lamp and quad reuses
			// the materials copied from the first lamp.
			lampQuadMatInstance = new Material(lampRenderers[0].transform.GetChild(0).GetComponentNoAlloc<Renderer>().sharedMaterial);
			for (int k = 0; k < lampRenderers.Count; k++)
			{
				lampRenderers[k].sharedMaterial = lampMatInstance;
				lampRenderers[k].transform.GetChild(0).GetComponentNoAlloc<Renderer>().sharedMaterial = lampQuadMatInstance;
			}
		}
		// The original ring colour is the colour faded from, and alpha 0 makes the ring and cables
		// start invisible.
		ringStartColor = ringMaterialInstance.color;
		Color color = ringStartColor;
		color.a = 0f;
		ringMaterialInstance.color = color;
		cableMaterialInstance.color = color;
	}

	private void OnDestroy()
	{
		if ((bool)ringMaterialInstance)
		{
			Object.Destroy(ringMaterialInstance);
		}
		if ((bool)cableMaterialInstance)
		{
			Object.Destroy(cableMaterialInstance);
		}
		if ((bool)lightRingMaterialInstance)
		{
			Object.Destroy(lightRingMaterialInstance);
		}
		if (cableBaseMaterialInstances != null)
		{
			for (int i = cableBaseMaterialInstances.Length - 1; i >= 0; i--)
			{
				Material material = cableBaseMaterialInstances[i];
				if (material != null)
				{
					Object.Destroy(material);
					cableBaseMaterialInstances[i] = null;
				}
			}
		}
		if ((bool)lampMatInstance)
		{
			Object.Destroy(lampMatInstance);
		}
		if ((bool)lampQuadMatInstance)
		{
			Object.Destroy(lampQuadMatInstance);
		}
	}

	public Orb GetOrbInSwitch()
	{
		return orbInSwitch;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		// When empty, both alphas fall at 8 per second, so going from full to dark takes 0.125 s.
		if (orbInSwitch.IsNull())
		{
			if (currentRingAlpha > 0f)
			{
				currentRingAlpha = Mathf.MoveTowards(currentRingAlpha, 0f, Time.deltaTime * 8f);
			}
			if (currentCableAlpha > 0f)
			{
				currentCableAlpha = Mathf.MoveTowards(currentCableAlpha, 0f, Time.deltaTime * 8f);
			}
		}
		else
		{
			// The ring reaches full in 0.125 s. The cables wait 0.16 s on cableTimer and then rise
			// at 4 per second, so they are full about 0.41 s after attach.
			if (currentRingAlpha < 1f)
			{
				currentRingAlpha = Mathf.MoveTowards(currentRingAlpha, 1f, Time.deltaTime * ringFadeSpeed);
			}
			if (currentCableAlpha < 1f)
			{
				cableTimer += Time.deltaTime;
				if (cableTimer > cableDelay)
				{
					currentCableAlpha = Mathf.MoveTowards(currentCableAlpha, 1f, Time.deltaTime * cableFadeSpeed);
				}
				else
				{
					currentCableAlpha = Mathf.MoveTowards(currentCableAlpha, 0f, Time.deltaTime * 8f);
				}
			}
		}
		// Materials are written only when alpha changed. The target is the orb colour moved 20%
		// toward white; at alpha 0.5 the colour is halfway there, with alpha 0.5 × 0.75 = 0.375.
		if (Mathf.Abs(currentRingAlpha - previousRingAlpha) > Mathf.Epsilon)
		{
			Color targetColor = Color.Lerp(lastColorInSwitch, Color.white, 0.2f);
			Color color = Color.Lerp(ringStartColor, targetColor, currentRingAlpha);
			color.a = currentRingAlpha * ringAlphaScale;
			ringMaterialInstance.color = color;
			if (lampMatInstance != null)
			{
				lampMatInstance.color = Color.Lerp(Color.black, lastColorInSwitch * 1.25f, currentRingAlpha);
				Color lampQuadColor = Color.Lerp(Color.black, lastColorInSwitch * 1.25f, currentRingAlpha);
				lampQuadColor.a = 0.55f * currentRingAlpha;
				lampQuadMatInstance.color = lampQuadColor;
			}
			previousRingAlpha = currentRingAlpha;
		}
		if (Mathf.Abs(currentCableAlpha - previousCableAlpha) > Mathf.Epsilon)
		{
			Color targetColor = Color.Lerp(lastColorInSwitch, Color.white, 0.2f);
			Color cableColor = Color.Lerp(ringStartColor, targetColor, currentCableAlpha);
			cableColor.a = currentCableAlpha * ringAlphaScale;
			cableMaterialInstance.color = cableColor;
			previousCableAlpha = currentCableAlpha;
		}
		if (orbInSwitch.IsNull())
		{
			timeSinceEmpty = 0f;
			return;
		}
		// Scroll speed ramps up over 0.4 s; for example, 0.2 s after attach t is 0.5, so
		// totalScrollTimer advances at half rate.
		timeSinceEmpty += deltaTime * 2.5f;
		float t = Mathf.InverseLerp(0f, 1f, timeSinceEmpty);
		totalScrollTimer += deltaTime * t;
		// With uvScrollSpeedScale 0.5, at full rate the offset moves 0.05 in x and -0.23 in y per
		// second.
		Vector2 mainTextureOffset = new Vector2(totalScrollTimer * 0.1f * uvScrollSpeedScale, (0f - totalScrollTimer) * 0.46f * uvScrollSpeedScale);
		ringMaterialInstance.mainTextureOffset = mainTextureOffset;
		cableMaterialInstance.mainTextureOffset = mainTextureOffset;
	}

	private void FixedUpdate()
	{
		if (orbContainingMe.IsNull())
		{
			orbContainingMe = Universe.GetUniverseInParent(this).GetOrb();
		}
		// On the rising edge, cableTimer restarts the cable delay, and the -1 alphas make Update
		// repaint with the new orb's tint.
		if (!switchIsOn && orbContainer.OrbFullyInPlace())
		{
			switchIsOn = true;
			orbInSwitch = orbContainer.GetOrb();
			cableTimer = 0f;
			if (orbInSwitch != null)
			{
				ringMaterialInstance.SetColor("_EmissionColor", orbInSwitch.color);
				ringMaterialInstance.color = Color.Lerp(orbInSwitch.color, Color.white, 0.2f);
				cableMaterialInstance.SetColor("_EmissionColor", orbInSwitch.color);
				cableMaterialInstance.color = Color.Lerp(orbInSwitch.color, Color.white, 0.2f);
				if (lampMatInstance != null)
				{
					lampMatInstance.color = orbInSwitch.color * 1.25f;
					Color color = lampMatInstance.color;
					color.a = 0.55f;
					lampMatInstance.color = color;
				}
				lastColorInSwitch = orbInSwitch.color;
				previousRingAlpha = -1f;
				previousCableAlpha = -1f;
			}
			if (this.orbAttached != null)
			{
				this.orbAttached();
			}
		}
		// On the falling edge, clearing orbInSwitch makes Update fade everything out.
		if (!onlyTurnOn && switchIsOn && !orbContainer.OrbFullyInPlace())
		{
			switchIsOn = false;
			orbInSwitch = null;
			if (this.orbDetached != null)
			{
				this.orbDetached();
			}
		}
	}
}
