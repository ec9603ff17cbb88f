/*
 * Animates one stalk that reacts to an amber object. When the amber's GameObject goes inactive,
 * the child Animators get a React trigger after a small random delay. The master stalk then fades
 * the group's shared pedestal material to its off colours. When the player's collider enters
 * flyOffTrigger, a fly-off sequence runs: after flyOffDelay the chosen fly trigger fires and
 * evtDetach is raised, and timeWhenDetaching later the base animator gets its detach trigger. The
 * master handler creates the shared material copy in Awake, and each stalk assigns it in Start.
 */
using UnityEngine;

public class KeyKillerStalk : MonoBehaviour
{
	public KeyKillerStalkGroup keyKillerStalkGroup;

	public KeyAmber amber;

	public bool isMasterMaterialHandler;

	public Color pedestalOffColor;

	public Renderer pedestalLights;

	public CollisionEvents flyOffTrigger;

	public int flyAnimIndex = 1;

	public float flyOffDelay;

	public float flyOffExtraTranslate = 2.5f;

	public Animator customBaseWithDetachAnimation;

	public float timeWhenDetaching;

	public UniverseEvent evtDetach;

	public bool useExtrATranslate;

	public Transform extraTranslateTransform;

	/// <summary>
	/// True only for the stalk that created the shared material; only that stalk animates its
	/// colours.
	/// </summary>
	private bool masterMaterialController;

	/// <summary>
	/// Random delay of up to 0.03 s that staggers the React triggers across stalks.
	/// </summary>
	private float reactDelay;

	private Vector3 startPos;

	private Color startColor1;

	private Color startColor2;

	private Animator[] myAnimators;

	private bool flyOffACtive;

	private float flyOffTimer;

	private bool flyOffAnimTriggered;

	private float blinkTimer;

	private bool blinkFinished;

	private bool hasReacted;

	private float reactTimer;

	private float translateTimer;

	private bool translateActive;

	private static readonly int _detach = Animator.StringToHash("_MoveDown");

	private static readonly int _random = Animator.StringToHash("_random");

	private static readonly int _fly1 = Animator.StringToHash("_Fly1");

	private static readonly int _fly2 = Animator.StringToHash("_Fly2");

	private static readonly int _fly3 = Animator.StringToHash("_Fly3");

	private static readonly int _react = Animator.StringToHash("_React");

	private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

	private static readonly int FogColor = Shader.PropertyToID("_FogColor");

	private void Awake()
	{
		// Only the first master handler creates the copy; when matInstance is already set,
		// masterMaterialController stays false.
		if (isMasterMaterialHandler && keyKillerStalkGroup.matInstance == null && (bool)pedestalLights)
		{
			keyKillerStalkGroup.matInstance = new Material(pedestalLights.sharedMaterial);
			masterMaterialController = true;
		}
		reactDelay = Random.Range(0f, 0.03f);
	}

	private void OnDestroy()
	{
		if (isMasterMaterialHandler && (bool)keyKillerStalkGroup.matInstance && (bool)pedestalLights)
		{
			// Materials created at runtime are not freed with the object, so the copy is destroyed
			// explicitly.
			Object.Destroy(keyKillerStalkGroup.matInstance);
		}
	}

	private void Start()
	{
		if (extraTranslateTransform != null)
		{
			startPos = extraTranslateTransform.position;
		}
		if ((bool)pedestalLights && (bool)keyKillerStalkGroup)
		{
			pedestalLights.sharedMaterial = keyKillerStalkGroup.matInstance;
		}
		if (masterMaterialController)
		{
			// Caches the lit colours, then shows the off colours until the amber goes inactive.
			startColor1 = keyKillerStalkGroup.matInstance.GetColor(BaseColor);
			startColor2 = keyKillerStalkGroup.matInstance.GetColor(FogColor);
			keyKillerStalkGroup.matInstance.SetColor(BaseColor, Color.black);
			keyKillerStalkGroup.matInstance.SetColor(FogColor, pedestalOffColor);
		}
		// Inactive children are included so that every animator gets keepAnimatorStateOnDisable,
		// even though the parameter setup skips them.
		myAnimators = GetComponentsInChildren<Animator>(includeInactive: true);
		float cycleOffset = Random.Range(0f, 1f);
		int cycleOffsetHash = Animator.StringToHash("CycleOffset");
		for (int i = 0; i < myAnimators.Length; i++)
		{
			myAnimators[i].keepAnimatorStateOnDisable = true;
			if (!myAnimators[i].gameObject.activeSelf)
			{
				continue;
			}
			// Searches the parameter list first, so animators without CycleOffset are skipped; all
			// matching children share one offset.
			for (int j = 0; j < myAnimators[i].parameterCount; j++)
			{
				if (myAnimators[i].parameters[j].nameHash == cycleOffsetHash)
				{
					myAnimators[i].SetFloat(cycleOffsetHash, cycleOffset);
					break;
				}
			}
		}
		float randomValue = Random.Range(0f, 1f);
		for (int k = 0; k < myAnimators.Length; k++)
		{
			Animator animator = myAnimators[k];
			animator.keepAnimatorStateOnDisable = true;
			if (!animator.gameObject.activeSelf)
			{
				continue;
			}
			for (int l = 0; l < myAnimators[k].parameterCount; l++)
			{
				if (myAnimators[k].parameters[l].nameHash == _random)
				{
					myAnimators[k].SetFloat(_random, randomValue);
					break;
				}
			}
		}
		if (customBaseWithDetachAnimation != null)
		{
			customBaseWithDetachAnimation.keepAnimatorStateOnDisable = true;
		}
		if ((bool)flyOffTrigger)
		{
			flyOffTrigger.OnTriggerEnterEvent += FlyOffTriggerEnter;
		}
	}

	public void LoadCompleted(bool flyPathComplete)
	{
		// Marks the stalk as already reacted, so the React trigger in Update never fires.
		hasReacted = true;
		if (flyPathComplete)
		{
			for (int i = 0; i < myAnimators.Length; i++)
			{
				myAnimators[i].gameObject.SetActive(value: false);
			}
			if (customBaseWithDetachAnimation != null)
			{
				// A normalized time of 1 places the base at the end of its Down Idle clip.
				customBaseWithDetachAnimation.Play("Down Idle", 0, 1f);
			}
		}
	}

	private void FlyOffTriggerEnter(Collider coll)
	{
		// Only the player's collider starts the fly-off.
		if (coll == Globals.player.collider)
		{
			flyOffACtive = true;
		}
	}

	private void LateUpdate()
	{
		if (translateActive)
		{
			translateTimer += Time.deltaTime;
			// The extra move runs from 6 to 13 s after fly-off starts, eased by SmoothStep; at 9.5
			// s it has covered half of flyOffExtraTranslate.
			float translateFrac = Mathf.InverseLerp(6f, 13f, translateTimer);
			translateFrac = Mathf.SmoothStep(0f, 1f, translateFrac);
			extraTranslateTransform.position = startPos + Vector3.forward * (flyOffExtraTranslate * translateFrac);
		}
	}

	private void Update()
	{
		// Once the colour fade is done, react logic stops updating unless fly-off is active.
		if (blinkFinished && !flyOffACtive)
		{
			return;
		}
		if (flyOffACtive)
		{
			if (useExtrATranslate)
			{
				translateActive = true;
			}
			flyOffTimer += Time.deltaTime;
			if (!flyOffAnimTriggered && flyOffTimer >= flyOffDelay)
			{
				flyOffAnimTriggered = true;
				for (int i = 0; i < myAnimators.Length; i++)
				{
					// Indices 1 and 2 pick their own trigger, and any other value uses _Fly3.
					if (flyAnimIndex == 1)
					{
						myAnimators[i].SetTrigger(_fly1);
					}
					else if (flyAnimIndex == 2)
					{
						myAnimators[i].SetTrigger(_fly2);
					}
					else
					{
						myAnimators[i].SetTrigger(_fly3);
					}
				}
				UniverseEvent.Trigger(evtDetach, this, "evtDetach");
			}
			// The detach trigger fires timeWhenDetaching after the fly animation. Clearing
			// flyOffACtive here lets the early return take over once the fade is done.
			if (flyOffTimer >= timeWhenDetaching + flyOffDelay && (bool)customBaseWithDetachAnimation)
			{
				customBaseWithDetachAnimation.SetTrigger(_detach);
				flyOffACtive = false;
			}
		}
		if (amber == null)
		{
			return;
		}
		// Fires React once, after reactDelay has elapsed since the amber was seen inactive.
		if (!hasReacted && !amber.gameObject.activeSelf)
		{
			reactTimer += Time.deltaTime;
			if (reactTimer > reactDelay)
			{
				for (int j = 0; j < myAnimators.Length; j++)
				{
					myAnimators[j].SetTrigger(_react);
				}
				hasReacted = true;
			}
		}
		if (masterMaterialController && !amber.gameObject.activeSelf)
		{
			blinkTimer += Time.deltaTime;
			// The lit colours hold for the first second, then fade to the off colours by 2.75 s;
			// at 1.875 s they are halfway.
			float fadeFrac = Mathf.InverseLerp(1f, 2.75f, blinkTimer);
			keyKillerStalkGroup.matInstance.SetColor(BaseColor, Color.Lerp(startColor1, Color.black, fadeFrac));
			keyKillerStalkGroup.matInstance.SetColor(FogColor, Color.Lerp(startColor2, pedestalOffColor, fadeFrac));
			if (fadeFrac >= 1f)
			{
				blinkFinished = true;
			}
		}
	}
}
