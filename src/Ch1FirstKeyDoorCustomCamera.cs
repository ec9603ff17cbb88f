/*
 * Runs a camera sequence around a key switch and a key door through two
 * ExternalCameraBlendBoxModifiers, one registered on each of two pivot handlers. Once the switch
 * turns on, Update ramps the offsets and zoom in over five seconds along blendInCurve. It adds
 * triggerUsedOffset over three seconds while the switch trigger reports use. After the door
 * triggers, post exposure and the door fog's alpha follow curves of the time since the door
 * opened. If the switch trigger reference does not resolve, Start deactivates the object.
 */
using UnityEngine;

public class Ch1FirstKeyDoorCustomCamera : MonoBehaviour
{
	public GuidReference keySwitchTriggerRef;

	public CameraBlendBoxTranslateFromPivot blendBox;

	public CameraBlendBoxTranslateFromPivot blendBox2;

	public Vector3 camOffset;

	public Vector3 camOffset2;

	public float camZoomOffset;

	public KeySwitchTrigger keySwitchTrigger;

	public Vector3 triggerUsedOffset;

	public AnimationCurve blendInCurve;

	private KeySwitch keySwitch;

	public AnimationCurve postExposureCurve;

	public AnimationCurve fogscaleCurve;

	public KeyDoorTrigger keyDoorTrigger;

	public GuidReference fogVolumeAtDoor_ref;

	private FogVolume fogVolumeAtDoor;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier2;

	private Color fogVolumeStartColor;

	private bool doorHasTriggered;

	private bool isOn;

	private float isOnTimer;

	private float keyTriggerTimer;

	private bool terminate;

	private float doorOpenTimer;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	public void LoadFinished()
	{
		isOn = true;
		// A timer far past five seconds makes the first Update apply the full blend and end the
		// ramp.
		isOnTimer = 100f;
	}

	private void Start()
	{
		if (keySwitchTriggerRef.gameObject != null)
		{
			keySwitchTrigger = keySwitchTriggerRef.gameObject.GetComponentNoAlloc<KeySwitchTrigger>();
		}
		else
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		keySwitch = keySwitchTrigger.keySwitch;
		keySwitch.switchOn += OnKeySWitchOn;
		externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		blendBox.AddExternalModifier(externalCameraBlendBoxModifier);
		externalCameraBlendBoxModifier2 = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		blendBox2.AddExternalModifier(externalCameraBlendBoxModifier2);
		keyDoorTrigger.doorTriggered += KeyDoorTrigger_doorTriggered;
		if ((bool)fogVolumeAtDoor_ref.gameObject)
		{
			fogVolumeAtDoor = fogVolumeAtDoor_ref.gameObject.GetComponentNoAlloc<FogVolume>();
			fogVolumeStartColor = fogVolumeAtDoor.color;
			// The fog starts at half its original alpha. The scale is always applied to the stored
			// start color, so repeated calls do not compound.
			SetFogVolumeAlphaScale(0.5f);
		}
	}

	private void SetFogVolumeAlphaScale(float s)
	{
		if (!fogVolumeAtDoor)
		{
			return;
		}
		Color color = fogVolumeStartColor;
		color.a *= s;
		fogVolumeAtDoor.color = color;
	}

	private void KeyDoorTrigger_doorTriggered()
	{
		doorHasTriggered = true;
	}

	private void OnDoorTriggered()
	{
	}

	private void OnKeySWitchOn()
	{
		isOn = true;
	}

	private void Update()
	{
		// Does nothing until the switch is on or its trigger has been used.
		if (keySwitchTrigger == null || (!isOn && !keySwitchTrigger.IsTriggerUsed()))
		{
			return;
		}
		if (doorHasTriggered)
		{
			// The door curves sit outside the terminate check, so they keep running after the ramp
			// has ended.
			doorOpenTimer += Time.deltaTime;
			externalCameraBlendBoxModifier.postExposure = postExposureCurve.Evaluate(doorOpenTimer);
			externalCameraBlendBoxModifier2.postExposure = postExposureCurve.Evaluate(doorOpenTimer);
			SetFogVolumeAlphaScale(fogscaleCurve.Evaluate(doorOpenTimer));
		}
		if (!terminate)
		{
			if (isOn)
			{
				isOnTimer += Time.deltaTime;
			}
			float blend = Mathf.InverseLerp(0f, 5f, isOnTimer);
			blend = blendInCurve.Evaluate(blend);
			// After this the offsets and zoom are no longer written, and the modifiers keep their
			// last values. With a linear curve and isOnTimer 2.5, the blend is 0.5 and gives half
			// of camOffset.
			if (blend >= 1f)
			{
				terminate = true;
			}
			externalCameraBlendBoxModifier.externalOffset = camOffset * blend;
			externalCameraBlendBoxModifier2.externalOffset = camOffset2 * blend;
			externalCameraBlendBoxModifier.externalZoom = camZoomOffset * blend;
			externalCameraBlendBoxModifier2.externalZoom = camZoomOffset * blend;
			if (keySwitchTrigger.IsTriggerUsed())
			{
				keyTriggerTimer += Time.deltaTime;
			}
			// The trigger-used share reaches full after three seconds of use, but it stops growing
			// once the ramp terminates.
			blend = Mathf.InverseLerp(0f, 3f, keyTriggerTimer);
			externalCameraBlendBoxModifier.externalOffset += triggerUsedOffset * blend;
			externalCameraBlendBoxModifier2.externalOffset += triggerUsedOffset * blend;
		}
	}
}
