/*
 * Once activated, blends a set of pivot handlers toward per-handler target zoom, angle, offset and
 * post exposure over blendTime seconds. Start adds one ExternalCameraBlendBoxModifier per handler
 * to this GameObject and registers it, and the handler then adds that modifier's values to its
 * blend box. Activation comes from the player entering the trigger, optionally only with a key
 * following, or from a bullet switch or pressure plate event. Update then raises a smoothstepped
 * fraction and writes fraction times each target into the modifiers. LoadFinished jumps straight
 * to the full values.
 */
using UnityEngine;

public class CameraChangeOverTimeTrigger : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot[] cameraZonesPivotHandlers;

	/// <summary>
	/// The four target arrays run in step with cameraZonesPivotHandlers. An empty array leaves that
	/// property of each modifier untouched; a non-empty one needs at least one entry per handler.
	/// </summary>
	public float[] targetExternalZoomValues;

	public float[] targetExternalAngleValues;

	public Vector3[] targetExternalOffsetValues;

	public float[] targetPostExposureValues;

	public float blendTime;

	public Gameplay.BulletSwitch activateViaBulletSwitch;

	public PressurePlateInteractive activateViaPressurePlateInteractive;

	public bool requirePlayerHasKey;

	private ExternalCameraBlendBoxModifier[] externalCameraBlendBoxModifiers;

	private bool blendIsActive;

	private float blendTimer;

	private bool isFinished;

	private void Start()
	{
		externalCameraBlendBoxModifiers = new ExternalCameraBlendBoxModifier[cameraZonesPivotHandlers.Length];
		for (int i = 0; i < cameraZonesPivotHandlers.Length; i++)
		{
			// One modifier component per handler, each added to this GameObject, so handlers never
			// share an instance.
			externalCameraBlendBoxModifiers[i] = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			cameraZonesPivotHandlers[i].AddExternalModifier(externalCameraBlendBoxModifiers[i]);
		}
		if ((bool)activateViaBulletSwitch)
		{
			activateViaBulletSwitch.switchActivated += ActivateViaBulletSwitch_switchActivated;
		}
		if ((bool)activateViaPressurePlateInteractive)
		{
			// The pressure plate uses the same handler as the bullet switch, because both only
			// need to start the blend.
			activateViaPressurePlateInteractive.plateDown += ActivateViaBulletSwitch_switchActivated;
		}
	}

	public void LoadFinished()
	{
		// Marking the blend finished stops Update from restarting it from zero after the full
		// values are applied.
		SetCameraValues(1f);
		isFinished = true;
	}

	private void ActivateViaBulletSwitch_switchActivated()
	{
		blendIsActive = true;
	}

	private void OnTriggerEnter(Collider other)
	{
		// blendIsActive is never cleared, so leaving the trigger does not reverse a blend that has
		// started.
		if (other == Globals.player.collider)
		{
			if (!requirePlayerHasKey)
			{
				blendIsActive = true;
			}
			else if (Globals.player.GetKeyFollowingPlayer() != null)
			{
				blendIsActive = true;
			}
		}
	}

	private void SetCameraValues(float frac)
	{
		if (targetExternalZoomValues.Length != 0)
		{
			for (int i = 0; i < cameraZonesPivotHandlers.Length; i++)
			{
				externalCameraBlendBoxModifiers[i].externalZoom = frac * targetExternalZoomValues[i];
			}
		}
		if (targetExternalAngleValues.Length != 0)
		{
			// This loop runs over the handler list, so extra angle entries are ignored.
			for (int j = 0; j < cameraZonesPivotHandlers.Length; j++)
			{
				externalCameraBlendBoxModifiers[j].externalAngle = frac * targetExternalAngleValues[j];
			}
		}
		if (targetExternalOffsetValues.Length != 0)
		{
			for (int k = 0; k < cameraZonesPivotHandlers.Length; k++)
			{
				externalCameraBlendBoxModifiers[k].externalOffset = frac * targetExternalOffsetValues[k];
			}
		}
		if (targetPostExposureValues.Length != 0)
		{
			for (int l = 0; l < cameraZonesPivotHandlers.Length; l++)
			{
				externalCameraBlendBoxModifiers[l].postExposure = frac * targetPostExposureValues[l];
			}
		}
	}

	private void Update()
	{
		if (!isFinished && blendIsActive)
		{
			blendTimer += Time.deltaTime;
			// A blendTime of zero applies the targets at once.
			float frac = (blendTime > 0f) ? Mathf.InverseLerp(0f, blendTime, blendTimer) : 1f;
			// SmoothStep eases both ends. With blendTime 2 and timer 0.5, InverseLerp gives 0.25
			// and SmoothStep gives 0.15625; at timer 1 both give 0.5.
			frac = Mathf.SmoothStep(0f, 1f, frac);
			SetCameraValues(frac);
			// After this the modifiers keep the full target values, because nothing writes them
			// again.
			if (frac >= 1f)
			{
				isFinished = true;
			}
		}
	}
}
