/*
 * Drives the emission colour, tint fade and scrolling texture offset of a set of cable renderers
 * from whether an orb is fully in place in a linked container or a bot is attached at a key hole.
 * Start clones a material from the first cable, either one instance shared by all cables or one
 * per cable when turnOnInSequence is set. Update polls the key hole and then calls
 * UpdateCableColors, which picks an orb source, latches its colour, fades alpha in or out and
 * scrolls the texture. In sequence mode each cable begins fading in sequenceTimeBetweenEach
 * seconds after the one before it. OnDestroy destroys the cloned materials.
 */
using System;
using UnityEngine;

public class OrbCable : MonoBehaviour
{
	public float sequenceTimeBetweenEach = 0.02f;

	public float scrollSpeed = 1f;

	public OrbContainer orbContainer;

	public OrbRobotKeyHole orbBotKeyHole;

	public Renderer[] cables;

	public bool turnOnInSequence;

	public bool setCustomTiling;

	public Vector2 customTiling;

	private Material matInstance;

	private Material[] matSequenceInstance;

	private float[] currentSequenceAlpha;

	private bool orbBotKeyHoleAttached;

	private bool colorIsOn;

	private float timeSinceNoOrb;

	private float totalScrollTimer;

	private float currentAlpha;

	private Color lastColorInSwitch;

	private bool cableDisabled;

	private float colorIsOnTimer;

	public bool orbBotRequireOrbAttached;

	private void Start()
	{
		// The bool cast is Unity's liveness check; the event handler and the poll in Update both
		// set the same attachment flag.
		if ((bool)orbBotKeyHole)
		{
			orbBotKeyHole.botAttachedEvent += OrbBotKeyHole_botAttachedEvent;
		}
		if (!turnOnInSequence)
		{
			// cables[0] is the template in both modes, so at least one cable is required; with one
			// shared instance, each colour or offset write reaches every cable.
			matInstance = new Material(cables[0].sharedMaterial);
			for (int i = 0; i < cables.Length; i++)
			{
				cables[i].sharedMaterial = matInstance;
			}
			if (setCustomTiling)
			{
				matInstance.SetTextureScale("_MainTex", customTiling);
			}
		}
		else
		{
			matSequenceInstance = new Material[cables.Length];
			currentSequenceAlpha = new float[cables.Length];
			for (int j = 0; j < cables.Length; j++)
			{
				currentSequenceAlpha[j] = 0f;
				// Every cable is cloned from cables[0]'s material, not its own, so all cables
				// start from the same look.
				matSequenceInstance[j] = new Material(cables[0].sharedMaterial);
				cables[j].sharedMaterial = matSequenceInstance[j];
				if (setCustomTiling)
				{
					matSequenceInstance[j].SetTextureScale("_MainTex", customTiling);
				}
			}
		}
	}

	private void OnDestroy()
	{
		if (matInstance != null)
		{
			// Materials created with new Material are separate assets, so they are destroyed here
			// along with the component.
			UnityEngine.Object.Destroy(matInstance);
		}
		if (matSequenceInstance != null)
		{
			for (int i = 0; i < matSequenceInstance.Length; i++)
			{
				if (matSequenceInstance[i] != null)
				{
					UnityEngine.Object.Destroy(matSequenceInstance[i]);
				}
			}
		}
	}

	private void OrbBotKeyHole_botAttachedEvent(Gameplay.OrbBot orbBot)
	{
		orbBotKeyHoleAttached = true;
	}

	/// <summary>
	/// Nothing in this file clears cableDisabled, so this is one-way: the colour switches off and
	/// alpha falls at 2 per second instead of 8.
	/// </summary>
	public void DisableCable()
	{
		cableDisabled = true;
	}

	public bool CableIsFullyOn()
	{
		if (!turnOnInSequence)
		{
			return currentAlpha >= 1f;
		}
		// The last cable starts last, so its alpha reaching 1 means the whole sequence has
		// finished fading in.
		return currentSequenceAlpha[currentSequenceAlpha.Length - 1] >= 1f;
	}

	private void UpdateCableColors()
	{
		if (!cableDisabled)
		{
			bool orbPresent = false;
			Orb orb = null;
			// A linked container takes precedence; the key hole is only consulted when the
			// container has no orb fully in place.
			if (orbContainer != null && orbContainer.OrbFullyInPlace())
			{
				orbPresent = true;
				orb = orbContainer.GetOrb();
			}
			else if (orbBotKeyHoleAttached && (!orbBotRequireOrbAttached || orbBotKeyHole.GetOrbBot().orbContainer.OrbFullyInPlace()))
			{
				// With orbBotRequireOrbAttached set, an attached bot counts only while the bot's
				// own container holds an orb fully in place.
				orbPresent = true;
				orb = orbBotKeyHole.GetOrb();
			}
			// Emission is written only on the off-to-on transition, so a different orb arriving
			// while colorIsOn stays true keeps the earlier colour.
			if (!colorIsOn && orbPresent)
			{
				colorIsOn = true;
				if (!turnOnInSequence)
				{
					matInstance.SetColor("_EmissionColor", orb.color * 1f);
				}
				else
				{
					for (int i = 0; i < cables.Length; i++)
					{
						matSequenceInstance[i].SetColor("_EmissionColor", orb.color * 1f);
					}
				}
				// Remembered so the tint can fade out in the last orb's colour after the orb is
				// gone.
				lastColorInSwitch = orb.color;
			}
			else if (colorIsOn && !orbPresent)
			{
				colorIsOn = false;
			}
		}
		else
		{
			colorIsOn = false;
		}
		if (orbContainer != null)
		{
			if (!orbContainer.OrbFullyInPlace())
			{
				// The counter grows at 2.5 per second while an orb is in place and resets to 0 as
				// soon as it is not.
				timeSinceNoOrb = 0f;
			}
			else
			{
				timeSinceNoOrb += Time.deltaTime * 2.5f;
			}
		}
		else if (orbBotKeyHole != null && orbBotKeyHoleAttached)
		{
			// On the key-hole path nothing resets the counter, so once a bot is attached the
			// scroll stays at full speed.
			timeSinceNoOrb += Time.deltaTime * 2.5f;
		}
		// InverseLerp clamps to 0..1, so scrolling ramps to full speed 0.4 s after the counter
		// starts (1 / 2.5).
		float scrollFrac = Mathf.InverseLerp(0f, 1f, timeSinceNoOrb);
		// The offset accumulates, so when scrollFrac drops to 0 the texture stops in place instead
		// of snapping back.
		totalScrollTimer += Time.deltaTime * scrollFrac;
		if (!turnOnInSequence)
		{
			matInstance.mainTextureOffset = new Vector2(totalScrollTimer * 0.1f, (0f - totalScrollTimer) * 0.46f * scrollSpeed);
		}
		else
		{
			for (int j = 0; j < cables.Length; j++)
			{
				matSequenceInstance[j].mainTextureOffset = new Vector2(totalScrollTimer * 0.1f, (0f - totalScrollTimer) * 0.46f * scrollSpeed);
			}
		}
		if (colorIsOn)
		{
			colorIsOnTimer += Time.deltaTime;
		}
		else
		{
			colorIsOnTimer = 0f;
		}
		if (!turnOnInSequence)
		{
			if (colorIsOn)
			{
				// Alpha jumps to at least 0.25 at once and then rises at 4 per second; for example
				// 0.25 reaches 1 in about 0.19 s.
				currentAlpha = Mathf.Max(0.25f, currentAlpha);
				currentAlpha = Mathf.MoveTowards(currentAlpha, 1f, Time.deltaTime * 4f);
			}
			else if (cableDisabled)
			{
				currentAlpha = Mathf.MoveTowards(currentAlpha, 0f, Time.deltaTime * 2f);
			}
			else
			{
				currentAlpha = Mathf.MoveTowards(currentAlpha, 0f, Time.deltaTime * 8f);
			}
			// At alpha 0 the colour is white; at alpha 1 it is 80% orb colour and 20% white, and
			// alpha goes into the colour's a channel too.
			Color color = Color.Lerp(Color.white, Color.Lerp(lastColorInSwitch, Color.white, 0.2f), currentAlpha);
			color.a = currentAlpha;
			matInstance.color = color;
			return;
		}
		for (int k = 0; k < cables.Length; k++)
		{
			if (colorIsOn)
			{
				// Cable k starts once colorIsOnTimer passes k × sequenceTimeBetweenEach; with
				// 0.02, cable 5 waits 0.1 s. Fading out has no stagger.
				if (colorIsOnTimer > sequenceTimeBetweenEach * k)
				{
					currentSequenceAlpha[k] = Mathf.Max(0.25f, currentSequenceAlpha[k]);
					currentSequenceAlpha[k] = Mathf.MoveTowards(currentSequenceAlpha[k], 1f, Time.deltaTime * 4f);
				}
			}
			else if (cableDisabled)
			{
				currentSequenceAlpha[k] = Mathf.MoveTowards(currentSequenceAlpha[k], 0f, Time.deltaTime * 2f);
			}
			else
			{
				currentSequenceAlpha[k] = Mathf.MoveTowards(currentSequenceAlpha[k], 0f, Time.deltaTime * 8f);
			}
			Color color = Color.Lerp(Color.white, Color.Lerp(lastColorInSwitch, Color.white, 0.2f), currentSequenceAlpha[k]);
			color.a = currentSequenceAlpha[k];
			matSequenceInstance[k].color = color;
		}
	}

	private void Update()
	{
		// Catches a bot that is already present without the event having fired; the flag is only
		// ever set to true in this file.
		if (!orbBotKeyHoleAttached && (bool)orbBotKeyHole && orbBotKeyHole.GetOrbBot() != null)
		{
			orbBotKeyHoleAttached = true;
		}
		UpdateCableColors();
	}
}
