/*
 * Opens a door in a timed sequence when the orb robot attaches to its keyhole. Attachment takes
 * target colours from the keyhole's orb and starts the timer. While open, Update blends the lights
 * from the bottom up, starts the door animations after gateOpenDelay and narrows the door
 * colliders. After openTime it marks the door finished, and a later fade moves the lights toward
 * their off colours. LoadCompleted jumps straight to the opened end state.
 */
using UnityEngine;
using Gameplay;

public class Tel_FirstDoor : MonoBehaviour
{
	private static class Anims
	{
		public static readonly int Idle = Animator.StringToHash("Idle");

		public static readonly int Open = Animator.StringToHash("Open");
	}

	private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

	private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

	public Animator[] doorAnims;

	public OrbRobotKeyHole botKeyHole;

	public OrbCable orbCable;

	public Transform leftDoorColliderScaler;

	public Transform rightDoorColliderScaler;

	[Space]
	public float animationSpeed = 1f;

	[Space]
	public float gateOpenDelay;

	[Space]
	public float lightDuration = 1f;

	[Range(0f, 1f)]
	public float lightBlendSpeed = 0.25f;

	[Space]
	public float colliderScaleDelay = 1.75f;

	public float colliderScaleComplete = 5f;

	public float colliderScaleMin = 0.2f;

	public float openTime = 4f;

	[Space]
	public float lightFadeDelay = 0.5f;

	public float lightFadeDuration = 1f;

	[Space]
	public Color initialColor;

	public Color emissionOffColor;

	public Color baseOffColor;

	public Material doorLightsMaterial;

	[Tooltip("The door light material index order from the bottom of the door to the top.")]
	public int[] doorLightMaterialIndexOrder;

	public SkinnedMeshRenderer doorMeshLeft;

	public SkinnedMeshRenderer doorMeshRight;

	private Material[] doorLightsMaterialInstances;

	private Color emissionColorTarget;

	private Color baseColorTarget;

	private bool open;

	private float timer;

	private bool fadeLights;

	private float lightFadeTimer;

	private bool finished;

	[Space]
	public AudioSourceController openDoorAud;

	[Space]
	public RumbleSettings rumbleOpen;

	public GameObject rumbleTarget;

	private bool doorAnimHasPlayed;

	private void Start()
	{
		// Without both meshes nothing is set up, including the attach subscription, so the door
		// never opens.
		if (doorMeshLeft == null || doorMeshRight == null)
		{
			return;
		}
		botKeyHole.botAttachedEvent += OnOrbBotAttached;
		doorLightsMaterialInstances = doorMeshLeft.materials;
		int i = 0;
		for (int count = doorLightMaterialIndexOrder.Length; i < count; i++)
		{
			int materialIndex = doorLightMaterialIndexOrder[i];
			// Each listed slot gets its own copy of the light material. The same array goes to
			// both meshes, so one SetColor changes the matching light on both doors.
			doorLightsMaterialInstances[materialIndex] = new Material(doorLightsMaterial);
			doorLightsMaterialInstances[materialIndex].SetColor(EmissionColor, initialColor);
			doorLightsMaterialInstances[materialIndex].SetColor(BaseColor, baseOffColor);
		}
		doorMeshLeft.materials = doorLightsMaterialInstances;
		doorMeshRight.materials = doorLightsMaterialInstances;
		for (int j = 0; j < doorAnims.Length; j++)
		{
			Animator animator = doorAnims[j];
			// Keeps the animation pose if the animator is disabled.
			animator.keepAnimatorStateOnDisable = true;
			animator.speed = animationSpeed;
			animator.Play(Anims.Idle);
		}
	}

	public void LoadCompleted()
	{
		for (int i = 0; i < doorAnims.Length; i++)
		{
			// Normalized time 1 jumps straight to the end of the Open clip.
			doorAnims[i].Play(Anims.Open, 0, 1f);
			doorAnimHasPlayed = true;
		}
		lightFadeTimer -= Time.deltaTime;
		int j = 0;
		for (int count = doorLightMaterialIndexOrder.Length; j < count; j++)
		{
			int materialIndex = doorLightMaterialIndexOrder[j];
			doorLightsMaterialInstances[materialIndex].SetColor(BaseColor, baseOffColor);
			doorLightsMaterialInstances[materialIndex].SetColor(EmissionColor, emissionOffColor);
		}
		// Lerp clamps t to 1, so colliderScaleComplete (default 5) gives colliderScaleMin, the
		// fully narrowed width.
		float colliderScaleX = Mathf.Lerp(1f, colliderScaleMin, colliderScaleComplete);
		Vector3 colliderScale = new Vector3(colliderScaleX, 1f, 1f);
		leftDoorColliderScaler.localScale = colliderScale;
		rightDoorColliderScaler.localScale = colliderScale;
		botKeyHole.LoadCompleted();
		orbCable.DisableCable();
	}

	private void OnOrbBotAttached(OrbBot bot)
	{
		emissionColorTarget = orbCable.orbBotKeyHole.GetOrb().color;
		// The base target is 75% of the way from white to the orb colour, with alpha forced to 1.
		baseColorTarget = Color.Lerp(Color.white, emissionColorTarget, 0.75f);
		baseColorTarget.a = 1f;
		open = true;
		Audio.Play(openDoorAud, this);
		RumbleManager.Rumble(rumbleOpen, rumbleTarget, false);
	}

	private void Update()
	{
		if (finished)
		{
			// Once the fade timer has run out, nothing more is updated.
			if (!(lightFadeTimer > 0f))
			{
				return;
			}
			lightFadeTimer -= Time.deltaTime;
			// t starts at (duration + delay) / duration and falls to 0, and Lerp clamps values
			// above 1. With duration 1 and delay 0.5, the lights hold their target colour for 0.5
			// s, then fade over 1 s.
			float t = lightFadeTimer / lightFadeDuration;
			Color emissionFadeColor = Color.Lerp(emissionOffColor, emissionColorTarget, t);
			Color baseFadeColor = Color.Lerp(baseOffColor, baseColorTarget, t);
			int i = 0;
			for (int count = doorLightMaterialIndexOrder.Length; i < count; i++)
			{
				int materialIndex = doorLightMaterialIndexOrder[i];
				doorLightsMaterialInstances[materialIndex].SetColor(BaseColor, baseFadeColor);
				doorLightsMaterialInstances[materialIndex].SetColor(EmissionColor, emissionFadeColor);
			}
		}
		else
		{
			if (!open)
			{
				return;
			}
			timer += Time.deltaTime;
			float lightProgress = timer / lightDuration;
			int j = 0;
			for (int count = doorLightMaterialIndexOrder.Length; j < count; j++)
			{
				int materialIndex = doorLightMaterialIndexOrder[j];
				// Light j starts 0.2 j into lightProgress and blends over lightBlendSpeed × 0.2.
				// With lightDuration 1 and speed 0.25, light 2 starts at 0.4 s and finishes at
				// 0.45 s. Negative t clamps to the initial colour.
				float lightStartOffset = j / 5f;
				float t2 = (lightProgress - lightStartOffset) / (lightBlendSpeed * 0.2f);
				Color emissionBlendColor = Color.Lerp(initialColor, emissionColorTarget, t2);
				Color baseBlendColor = Color.Lerp(baseOffColor, baseColorTarget, t2);
				doorLightsMaterialInstances[materialIndex].SetColor(BaseColor, baseBlendColor);
				doorLightsMaterialInstances[materialIndex].SetColor(EmissionColor, emissionBlendColor);
			}
			if (!doorAnimHasPlayed && timer >= gateOpenDelay)
			{
				for (int k = 0; k < doorAnims.Length; k++)
				{
					doorAnims[k].Play(Anims.Open);
				}
				doorAnimHasPlayed = true;
			}
			// With delay 1.75 and complete 5, the X scale stays 1 until 1.75 s, then shrinks
			// linearly to colliderScaleMin at 5 s.
			float colliderScaleFrac = Mathf.InverseLerp(colliderScaleDelay, colliderScaleComplete, timer);
			float colliderScaleX = Mathf.Lerp(1f, colliderScaleMin, colliderScaleFrac);
			Vector3 colliderScale = new Vector3(colliderScaleX, 1f, 1f);
			leftDoorColliderScaler.localScale = colliderScale;
			rightDoorColliderScaler.localScale = colliderScale;
			// Crossing openTime arms the fade timer and ends this branch. The fade starts on the
			// next frame.
			if (timer > openTime)
			{
				lightFadeTimer = lightFadeDuration + lightFadeDelay;
				botKeyHole.GetOrbBot().SetClosedLidState(false);
				orbCable.DisableCable();
				finished = true;
			}
		}
	}
}
