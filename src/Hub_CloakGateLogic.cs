/*
 * Opens a gate when a pressure plate is pressed, then eases two cameras' framing over five
 * seconds. Start subscribes to the plate and registers one external modifier with each camera
 * blend box. OnPlateDown fires the animator trigger, sound, rumble and particles, and sets
 * doorTriggered. From then on, Update drives both modifiers from a growing timer shaped by
 * cameraBlendCurve.
 */
using UnityEngine;

public class Hub_CloakGateLogic : MonoBehaviour
{
    public Animator animator;
    public ParticleSystem particles;

    public PressurePlateInteractive pressurePlateInteractive;
    public CameraBlendBoxTranslateFromPivot cameraBlendBoxTranslateFromPivot;
    public CameraBlendBoxTranslateFromPivot cameraBlendBoxTranslateFromPivot2;
    public AnimationCurve cameraBlendCurve;

    [Space]
    public AudioSourceController audGateOpen;

    [Space]
    public RumbleSettings rumbleOpen;

    public float extraZoom = 2.33f;
    public float extraZOffset = 5.5f;
    public float extraXOffset = -1.5f;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier1;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier2;

    private bool doorTriggered = false;
    private float timer = 0f;

    private int _OpenDoor = Animator.StringToHash("_OpenDoor");

    private void Start()
    {
        // Keeps the animator's current state if the object is disabled and enabled again, so the
        // opened state is not lost.
        animator.keepAnimatorStateOnDisable = true;
        pressurePlateInteractive.plateDown += OnPlateDown;

        // Each modifier is added as a component on this object and handed to its blend box; Update
        // writes their zoom and offset values.
        externalCameraBlendBoxModifier1 = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxTranslateFromPivot.AddExternalModifier(externalCameraBlendBoxModifier1);

        externalCameraBlendBoxModifier2 = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBoxTranslateFromPivot2.AddExternalModifier(externalCameraBlendBoxModifier2);
    }

    private void OnPlateDown()
    {
        animator.SetTrigger(_OpenDoor);

        Audio.Play(audGateOpen, this);
        RumbleManager.Rumble(rumbleOpen, gameObject);

        // particles is optional; when it is null the effect is skipped.
        if (particles != null)
        {
            particles.Play(true);
        }

        // Nothing in this class clears doorTriggered or resets timer, so the camera blend runs
        // once and then holds its final values.
        doorTriggered = true;
    }

    private void Update()
    {
        if (doorTriggered)
        {
            timer += Time.deltaTime;

            // Example: a timer of 2.5 gives 0.5 before the curve. InverseLerp clamps, so from 5
            // seconds onward the input to the curve stays 1.
            float frac = Mathf.InverseLerp(0f, 5f, timer);

            frac = cameraBlendCurve.Evaluate(frac);

            externalCameraBlendBoxModifier1.externalZoom = (extraZoom * frac);
            // The second camera gets half the zoom (2.33 × 0.5 = 1.165 when the curve returns 1)
            // and no offset.
            externalCameraBlendBoxModifier2.externalZoom = (extraZoom * frac * 0.5f);
            externalCameraBlendBoxModifier1.externalOffset = new Vector3(extraXOffset, 0f, extraZOffset) * frac; 
        }
    }
}
