/*
 * Drives per-orb shader parameters through MaterialPropertyBlocks, so renderers that share
 * materials still get their own orb transform, fog colour, light colour and ability weights.
 * OnEnable saves the light colours and registers the orb in OrbGraphicsManager.allOrbs; OnDisable
 * restores the colours, clears the blocks and unregisters it. Each frame the manager calls
 * BeginFrameRenderingCustom with the orb's back-to-front index, then
 * BeginFrameRenderingIndicators. Update advances the blink that StartBulletBlink starts, and
 * currentBlinkFrac then drives light intensity, scale, flare and the opacity term.
 * SetTransformsForRendering, SetIsWarping and HackForGreenInGreen read each renderer's block,
 * change it and write it back, so values already set on it are kept.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class OrbGraphics : MonoBehaviour, IReadableMeshDependency
{
	/// <summary>
	/// Bound to the shader only if it is non-null when Start runs, because hasShadow is cached
	/// there.
	/// </summary>
	public Texture shadow;
	public Color color;

	/// <summary>
	/// noiseScale fills x, y and z of _NoiseScale. noiseSpeed is the y velocity, and noiseOffset
	/// times the static noiseOffsetFade goes into w of _NoiseVelocity.
	/// </summary>
	public float noiseScale = 0.2f;
	public float noiseOffset = 0.2f;
	public float noiseSpeed = 0.02f;

	public bool updateIndicatorsInOtherOrbs = true;

	/// <summary>
	/// opaque, transparent, unlock and active are packed into x, y, z and w of _Ability. The blink
	/// pulls opaque toward 1.
	/// </summary>
	[Range(0, 1)]
	public float opaque;
	[Range(0, 1)]
	public float transparent = 0f;
	[Range(0, 1)]
	public float unlock = 0f;
	[Range(0, 1)]
	public float active = 0f;

	public Light pointLight;
	public Light spotUp;
	public Light spotDown;
	public MeshRenderer flare;

	public MeshRenderer volumeLight;
	public MeshRenderer refraction;
	public MeshRenderer diorama;
	public MeshRenderer reflection;
	public MeshRenderer depth;

	public List<MeshRenderer> indicators;
	public List<MeshRenderer> indicatorsInOtherOrbs;

	/// <summary>
	/// Child renderers followed by the indicators. It stays null until Start has run, which is why
	/// OnDisable checks it.
	/// </summary>
	private Renderer[] renderers;

	private MaterialPropertyBlock propertyBlock;
	private MaterialPropertyBlock bridgePropertyBlock;
	private MaterialPropertyBlock flarePropertyBlock;
	private MaterialPropertyBlock indicatorsPropertyBlock;

	/// <summary>
	/// -1 lies outside the blink range 0..1 and below every index, so the first frame always counts
	/// as a change and sets the flare and the sorting orders.
	/// </summary>
	private float previousBlinkFrac = -1f;
	private int previousIndex = -1;

	/// <summary>
	/// Base colours captured in OnEnable. Blinking multiplies these rather than the current light
	/// colour, so repeated blinks don't compound, and OnDisable puts them back.
	/// </summary>
	private Color pointColor;
	private Color spotUpColor;
	private Color spotDownColor;

	private static readonly int flareColorID = Shader.PropertyToID("_Color");
	private static readonly int flareFadeId = Shader.PropertyToID("_FlareFade");
	private static readonly int shadowId = Shader.PropertyToID("_Shadow");
	private static readonly int noiseScaleId = Shader.PropertyToID("_NoiseScale");
	private static readonly int noiseVelocityId = Shader.PropertyToID("_NoiseVelocity");
	private static readonly int fogColorId = Shader.PropertyToID("_FogColor");
	private static readonly int pointLightColorId = Shader.PropertyToID("_PointLightColor");
	private static readonly int abilityId = Shader.PropertyToID("_Ability");
	private static readonly int warpID = Shader.PropertyToID("_WarpEnabled");

	private static readonly int innerFogColorId = Shader.PropertyToID("_InnerFogColor");
	private static readonly int innerPointLightColorId = Shader.PropertyToID("_InnerPointLightColor");

	private static readonly int orbToWorldID = Shader.PropertyToID("_OrbToWorld");
	private static readonly int worldToOrbId = Shader.PropertyToID("_WorldToOrb");

	/// <summary>
	/// Shared by every orb. It scales each orb's noiseOffset in w of _NoiseVelocity.
	/// </summary>
	public static float noiseOffsetFade = 1f;

	private void OnEnable()
	{
		if (pointLight)
		{
			pointColor = pointLight.color;
		}

		if (spotUp)
		{
			spotUpColor = spotUp.color;
		}

		if (spotDown)
		{
			spotDownColor = spotDown.color;
		}

		OrbGraphicsManager.allOrbs.Add(this);
	}

	private void OnDisable()
	{
		if (pointLight)
		{
			pointLight.color = pointColor;
		}

		if (spotUp)
		{
			spotUp.color = spotUpColor;
		}

		if (spotDown)
		{
			spotDown.color = spotDownColor;
		}

		if (renderers != null)
		{
			// An empty block removes the overrides, so the renderers fall back to their material
			// values.
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			for (int i = 0, count = renderers.Length; i < count; ++i)
			{
				renderers[i].SetPropertyBlock(block);
			}
		}

		OrbGraphicsManager.allOrbs.Remove(this);
	}

	private void Start()
	{
		propertyBlock = new MaterialPropertyBlock();
		bridgePropertyBlock = new MaterialPropertyBlock();
		flarePropertyBlock = new MaterialPropertyBlock();
		indicatorsPropertyBlock = new MaterialPropertyBlock();

		SetupRenderers();

		previousBlinkFrac = -1f;
		previousIndex = -1;
		hasShadow = shadow != null;
	}

	private void SetupRenderers()
	{
		if (flare)
		{
			// GetComponentsInChildren skips inactive objects here, so hiding the flare keeps its
			// renderer out of the array and leaves it on its own flare block.
			flare.gameObject.SetActive(false);
		}

		Renderer[] rs = GetComponentsInChildren<Renderer>();
		int rCount = rs.Length;

		// The indicators go after the child renderers, so they receive the shared block and the
		// bridge edits too.
		renderers = new Renderer[rCount + indicators.Count];

		for (int i = 0, count = rCount; i < count; ++i)
		{
			renderers[i] = rs[i];
		}

		for (int i = 0, count = indicators.Count; i < count; ++i)
		{
			renderers[rCount + i] = indicators[i];
		}

		if (flare)
		{
			flare.gameObject.SetActive(true);
		}
	}

	public void BeginFrameRenderingCustom(int index)
	{
		// Blink work, meaning light colours, scale and flare, is skipped while currentBlinkFrac
		// stays the same.
		bool blinkChanges = !Mathf.Approximately(currentBlinkFrac, previousBlinkFrac);

		if (blinkChanges)
		{
			// blink-shit. ens light blinker. der er lavet en ny properýblock der gør det muligt så dens materialer kan blinke, men ikke dens andre instancet versioner af orbmaterialet (ofc, med mindre de er instantiated.. men det er deres group der er connectede).

			float intensityFactor = 1f + currentBlinkFrac * blinkIntensity;

			if (pointLight)
			{
				pointLight.color = pointColor * intensityFactor;
			}

			if (spotUp)
			{
				spotUp.color = spotUpColor * intensityFactor;
			}

			if (spotDown)
			{
				spotDown.color = spotDownColor * intensityFactor;
			}

			// exp(0) = 1, so the orb returns to unit scale when the blink ends. With blinkScale
			// 0.2 and frac 1 the scale is about 1.22. This overwrites any other localScale.
			transform.localScale = Vector3.one * Mathf.Exp(currentBlinkFrac * blinkScale);
		}

		// Read after the blink update, so the shader sees the blinked light colour. Color.clear is
		// used when there is no point light or it is disabled.
		Color intensity = pointLight && pointLight.isActiveAndEnabled ? pointLight.color * pointLight.intensity : Color.clear;

		// The half scale means a point at distance 1 in orb space lands at local distance 0.5.
		Matrix4x4 orbToWorldMatrix = transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one / 2f);
		Matrix4x4 worldToOrbMatrix = orbToWorldMatrix.inverse;

		if (blinkChanges)
		{
			if (flare)
			{
				// The flare is not in renderers, so this is the only place its block is updated.
				flarePropertyBlock.SetColor(flareColorID, pointColor * blinkFlare);
				flarePropertyBlock.SetFloat(flareFadeId, currentBlinkFrac);

				UpdatePrimaryProperties(flarePropertyBlock, orbToWorldMatrix, worldToOrbMatrix, intensity);
				flare.SetPropertyBlock(flarePropertyBlock);
			}

			previousBlinkFrac = currentBlinkFrac;
		}

		// Each orb gets a band of 10 orders starting at 100: refraction +0, diorama +1, indicators
		// from +2, reflection +6 and depth +7. Index 2 gives 120, 121, 122…, 126 and 127. Four
		// indicators fit below reflection.
		if (index != previousIndex)
		{
			refraction.sortingOrder = index * 10 + 0 + 100;
			diorama.sortingOrder = index * 10 + 1 + 100;

			for (int i = 0, count = indicators.Count; i < count; ++i)
			{
				indicators[i].sortingOrder = (index * 10) + 2 + i + 100;
			}

			reflection.sortingOrder = index * 10 + 6 + 100;
			depth.sortingOrder = index * 10 + 7 + 100;

			previousIndex = index;
		}

		UpdatePrimaryProperties(propertyBlock, orbToWorldMatrix, worldToOrbMatrix, intensity);

		// SetPropertyBlock replaces the whole block, so each frame this discards values that the
		// bridge methods added since the last frame.
		for (int i = 0, count = renderers.Length; i < count; ++i)
		{
			//<HACK> EDIT: brød det ved at slå denne ud. bør bruge en unik blok for bridges og drage fordel af sortingordre: hvis effekten af fastrenderingen er indeni hvert materiale, så må religthedsberegningen af bridgematerialet have en separat block
			Renderer ren = renderers[i];
			ren.SetPropertyBlock(propertyBlock); // </HACK>
		}
	}

	/// <summary>
	/// Example: a point light of colour (1, 0.5, 0) and intensity 2 gives (2, 1, 0) / 8 = (0.25,
	/// 0.125, 0) for _PointLightColor. With opaque 0.2 and a blink of 0.5, _Ability.x becomes 0.6.
	/// </summary>
	private void UpdatePrimaryProperties(MaterialPropertyBlock block, Matrix4x4 orbToWorldMatrix, Matrix4x4 worldToOrbMatrix, Color intensity)
	{
		block.SetMatrix(orbToWorldID, orbToWorldMatrix);
		block.SetMatrix(worldToOrbId, worldToOrbMatrix);

		if (hasShadow)
		{
			block.SetTexture(shadowId, shadow);
		}

		block.SetVector(noiseScaleId, new Vector4(noiseScale, noiseScale, noiseScale, 0f));

		block.SetVector(noiseVelocityId, new Vector4(0, noiseSpeed, 0, noiseOffset * noiseOffsetFade));
		block.SetColor(fogColorId, color);

		block.SetColor(pointLightColorId, intensity / 8f);

		block.SetVector(abilityId, new Vector4(Mathf.Lerp(opaque, 1f, currentBlinkFrac), transparent, unlock, active));
	}

	/// <summary>
	/// Writes this orb's fog and light colour as the inner colours of its indicators that sit
	/// inside other orbs. The manager runs it after every orb's main pass, because that pass
	/// replaces whole blocks and would wipe these values. Getting the block first keeps the other
	/// orb's values.
	/// </summary>
	public void BeginFrameRenderingIndicators()
	{
		if (!updateIndicatorsInOtherOrbs)
		{
			return;
		}

		Color intensity = pointLight && pointLight.isActiveAndEnabled ? pointLight.color * pointLight.intensity : Color.clear;

		for (int i = 0, count = indicatorsInOtherOrbs.Count; i < count; ++i)
		{
			MeshRenderer indicator = indicatorsInOtherOrbs[i];

			indicator.GetPropertyBlock(indicatorsPropertyBlock);

			indicatorsPropertyBlock.SetColor(innerFogColorId, color);
			indicatorsPropertyBlock.SetColor(innerPointLightColorId, intensity / 8f);

			indicator.SetPropertyBlock(indicatorsPropertyBlock);
		}
	}

	/// <summary>
	/// Sampled across 1.5 seconds of blink time.
	/// </summary>
	public AnimationCurve blinkCurve;
	[Range(0, 1)]
	public float currentBlinkFrac = 0;

	private void Update()
	{
		if (blinkActive)
		{
			blinkTimer += Time.deltaTime;
			// InverseLerp clamps to 0..1, so at a timer of 0.75 the curve is read at 0.5, and
			// after 1.5 seconds it holds the curve's end value. The blink only stops once the
			// curve gives a value of 0 or less.
			float frac = blinkCurve.Evaluate(Mathf.InverseLerp(0, 1.5f, blinkTimer));
			currentBlinkFrac = frac;
			if (frac <= 0)
			{
				blinkActive = false;
			}
		}
	}

	private bool blinkActive = false;
	private float blinkTimer;

	private bool hasShadow;

	public float blinkFlare;
	public float blinkIntensity;
	public float blinkScale;

	/// <summary>
	/// Restarts from the beginning, even if a blink is already running.
	/// </summary>
	public void StartBulletBlink()
	{
		blinkTimer = 0;
		blinkActive = true;
	}

	/// <summary>
	/// Recomputes the same half-scale matrices from the current transform. The next main pass
	/// replaces the blocks, so these writes hold only until then.
	/// </summary>
	public void SetTransformsForRendering()
	{
		Matrix4x4 orbToWorldMatrix = transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one / 2f);
		Matrix4x4 worldToOrbMatrix = orbToWorldMatrix.inverse;

		for (int i = 0, count = renderers.Length; i < count; ++i)
		{
			Renderer ren = renderers[i];

			//kaldes af bridges
			ren.GetPropertyBlock(bridgePropertyBlock);
			bridgePropertyBlock.SetMatrix(orbToWorldID, orbToWorldMatrix);
			bridgePropertyBlock.SetMatrix(worldToOrbId, worldToOrbMatrix);
			ren.SetPropertyBlock(bridgePropertyBlock);
		}
	}

	public void SetIsWarping(bool enabled)
	{
		for (int i = 0, count = renderers.Length; i < count; ++i)
		{
			Renderer ren = renderers[i];

			//kaldes af bridges
			ren.GetPropertyBlock(bridgePropertyBlock);
			// Stored as a float, 1 or 0.
			bridgePropertyBlock.SetFloat(warpID, enabled ? 1 : 0);
			ren.SetPropertyBlock(bridgePropertyBlock);
		}
	}

	/// <summary>
	/// When sub is true, the opaque and transparent terms are zeroed; the blink can still push x
	/// toward 1, and unlock and active are kept. The change lasts until the next main pass replaces
	/// the block.
	/// </summary>
	public void HackForGreenInGreen(bool sub)
	{
		for (int i = 0, count = renderers.Length; i < count; ++i)
		{
			Renderer ren = renderers[i];
			ren.GetPropertyBlock(bridgePropertyBlock);

			bridgePropertyBlock.SetVector(abilityId, new Vector4(Mathf.Lerp(sub ? 0f : opaque, 1f, currentBlinkFrac), sub ? 0f : transparent, unlock, active));
			ren.SetPropertyBlock(bridgePropertyBlock);
		}
	}

	public Mesh[] GetAffectedMeshes()
	{
		// Returns an empty array when the reflection has no MeshFilter, otherwise its shared mesh.
		MeshFilter mf = reflection?.GetComponent<MeshFilter>();
		if (mf == null)
		{
			return new Mesh[] { };
		}

		return new Mesh[] { mf.sharedMesh };
	}
}
