/*
 * Opens a cocoon in stages. Holding both pressure plates down unseals and unlocks an interactive
 * plate, and pressing that plate fires every opening animator and starts a 9-second camera and
 * scene sequence. Camera framing goes through an ExternalCameraBlendBoxModifier that Start adds
 * and registers with the blend box.
 */
using UnityEngine;

public class AncestorCocoonLogic : MonoBehaviour
{
	public Animator[] animators;

	public PressurePlateInteractive pressurePlateInteractive;

	public PressurePlate pressurePlate1;

	public PressurePlate pressurePlate2;

	public CameraBlendBoxTranslateFromPivot cameraTransPivot;

	public AnimationCurve openCamCurve;

	public GameObject[] veinsToDisable;

	public PressurePlateCable[] cables;

	private int _open = Animator.StringToHash("_Open");

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private float timer;

	private bool isOpening;

	/// <summary>
	/// Counts plates that are currently down, kept in step by the PlateDown and PlateUp handlers.
	/// </summary>
	private int platesDownCount;

	private bool veinsDisabled;

	private bool cablesFadedOut;

	private bool enableZoomOverTime;

	public float extraZoomOverTimer = 0.6f;

	private void Start()
	{
		pressurePlateInteractive.plateDown += OnPressurePlateDown;
		pressurePlate1.plateDown += PlateDown;
		pressurePlate1.plateUp += PlateUp;
		pressurePlate2.plateDown += PlateDown;
		pressurePlate2.plateUp += PlateUp;
		pressurePlateInteractive.Lock();
		externalCameraBlendBoxModifier = base.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		cameraTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
	}

	private void PlateDown()
	{
		platesDownCount++;
		// Only the change to exactly two plates unlocks. Lifting either plate relocks right away
		// in PlateUp.
		if (platesDownCount == 2)
		{
			pressurePlateInteractive.SetIsSealedOff(s: false);
			pressurePlateInteractive.Unlock();
		}
	}

	private void PlateUp()
	{
		platesDownCount--;
		pressurePlateInteractive.SetIsSealedOff(s: true);
		pressurePlateInteractive.Lock();
	}

	private void OnPressurePlateDown()
	{
		for (int i = 0; i < animators.Length; i++)
		{
			animators[i].SetTrigger(_open);
		}
		isOpening = true;
	}

	private void Update()
	{
		if (!enableZoomOverTime)
		{
			if (pressurePlate1.GetISBotOnPlateCounter() || pressurePlate2.GetISBotOnPlateCounter())
			{
				enableZoomOverTime = true;
			}
		}
		if (enableZoomOverTime && !isOpening)
		{
			// The zoom rate grows with the square of player speed, so at speed 10 it moves 100 ×
			// 0.002 = 0.2 per second.
			externalCameraBlendBoxModifier.externalZoom = Mathf.MoveTowards(externalCameraBlendBoxModifier.externalZoom, extraZoomOverTimer, Globals.player.GetVelocity().sqrMagnitude * 0.002f * Time.deltaTime);
		}
		if (isOpening)
		{
			timer += Time.deltaTime;
			// Sequence progress runs over 9 s, so at 4.5 s the curve is sampled at 0.5.
			float time = Mathf.InverseLerp(0f, 9f, timer);
			time = openCamCurve.Evaluate(time);
			externalCameraBlendBoxModifier.externalAngle = -2.5f * time;
			externalCameraBlendBoxModifier.externalZoom = extraZoomOverTimer + 0.2f * time;
			// The flags make the cable fade at 2 s and the vein removal at 5.25 s each happen only
			// once.
			if (timer > 2f && !cablesFadedOut)
			{
				cablesFadedOut = true;
				for (int i = 0; i < cables.Length; i++)
				{
					cables[i].FadeOut();
				}
			}
			if (timer > 5.25f && !veinsDisabled)
			{
				veinsDisabled = true;
				for (int j = 0; j < veinsToDisable.Length; j++)
				{
					veinsToDisable[j].SetActive(value: false);
				}
			}
		}
	}
}
