/*
 * Runs a warp point's reveal as a state machine stepped by Update. It waits in Idle until
 * SetActiveState is called, then spends delayBeforeBlink seconds in Active, blinkDuration seconds
 * in Blink and two more in Open before reaching Finished. Activation toggles the explosion object
 * lists and sets Globals.abilityUnlockActive. Blink flashes a private copy of the light material
 * and plays a sound, and Open triggers the cover plates, rumble and emerge audio. Only at the end
 * is the warp point allowed to warp and its trigger shown, after Start had hidden it.
 */
using UnityEngine;

public class BossWarpPointReveal : MonoBehaviour
{
    public enum State
    {
        Unknown,
        Idle,
        Active,
        Blink,
        Open,
        Finished,
    }
    
    public WarpPoint warpPoint;
    public GuidReference prepareUnlockCameraLogic_ref;
    public GameObject[] activateOnExplosion;
    public GameObject[] deactivateOnExplosion;
    public LookAt lookAt;

    [Space]
    public Animator coverPlatesAnimator;
    [Space]
    public Renderer[] lights;
    public Material lightMaterial;
    public AnimationCurve blinkCurve;
    public float delayBeforeBlink = 7;
    public float blinkDuration = 2;
    
    [Space]
    public RumbleSettings rumbleOpen;
    
    /// <summary>
    /// A copy made per component, so blinking changes only these lights and not every user of
    /// lightMaterial; OnDestroy frees it.
    /// </summary>
    private Material lightMaterialInstance;
    private float timer;
    private State state;
    
    private static int _activate = Animator.StringToHash("_Activate");

    [Header("Audio")]
    public AudioSourceController audBlink;
    [Range(0, 1)]
    public float blinkOnThreshold;
    [Range(0, 1)]
    public float blinkOffThreshold;
    private bool isBlinkLightOn;
    private bool scheduleEmergeAudio = false;
    public AudioSourceController audEmerge;
    private bool hasPlayedEmergeAud = false;

    #region UNITY

    private void Awake()
    {
        // Both colors start black so the lights read as off until the blink begins.
        lightMaterialInstance = new Material(lightMaterial);
        lightMaterialInstance.SetColor("_BaseColor", Color.black);
        lightMaterialInstance.SetColor(emissionColorId, Color.black);
        
        for (int i = 0; i < lights.Length; i++) {
            lights[i].sharedMaterial = lightMaterialInstance;
        }
        
        // Keeps the cover plates' animator state if the object is disabled, so an opened cover is
        // not reset.
        coverPlatesAnimator.keepAnimatorStateOnDisable = true;
        state = State.Idle;
    }

    private void Start()
    {
        warpPoint.trigger.gameObject.SetActive(false);
        warpPoint.DisableCanWarp();

        lookAt.DeactivateLookAt();
    }

    private void OnDestroy()
    {
        if (lightMaterialInstance) {
            Destroy(lightMaterialInstance);
        }
    }

    #endregion

    #region PUBLIC METHODS

    public void SetActiveState() {
        // Start active light ring effect
        lookAt.ActivateLookAt();
        for(int i = 0, count = activateOnExplosion.Length; i < count; i++) {
            activateOnExplosion[i].SetActive(true);
        }
        for(int j = 0, countJ = deactivateOnExplosion.Length; j < countJ; j++) {
            deactivateOnExplosion[j].SetActive(false);
        }
        Globals.abilityUnlockActive = true;
        timer = 0;
        state = State.Active;
    }

    #endregion
    
    #region PRIVATE STATES
    
    private void ActiveState() {
        timer += Time.deltaTime;
        
        // timer is zeroed on each state entry, so this counts seconds since SetActiveState.
        if (timer > delayBeforeBlink) {
            SetBlinkState();
        }
    }

    private void SetBlinkState() {
        timer = 0;
        
        state = State.Blink;
        
        //Disable Heavy Feedback Effects
        if (prepareUnlockCameraLogic_ref.gameObject) {
            var feedback = prepareUnlockCameraLogic_ref.gameObject.GetComponent<PrepareUnlockCameraLogic>();
            feedback.ActivateUnlockCamLogic(false);
        }
    }

    private void BlinkState() {
        timer += Time.deltaTime;

        // The curve is sampled in seconds since Blink began.
        float t = blinkCurve.Evaluate(timer);
        
        //Play sound before the white of the blink
        if (!isBlinkLightOn) {
            if (t >= blinkOnThreshold) {
                isBlinkLightOn = true;
                Audio.Play(audBlink, this);
            }
        }
        else if(t < blinkOffThreshold)
        {
            isBlinkLightOn = false;
        }

        // The lights snap instead of fading: curve values below 0.5 give black, all others white.
        Color newColor = t < 0.5f ? Color.black : Color.white;

        lightMaterialInstance.SetColor(emissionColorId, newColor);

        if (timer > blinkDuration) {
            SetOpenState();
        }
    }

    private void SetOpenState() {
        coverPlatesAnimator.SetTrigger(_activate);
        RumbleManager.Rumble(rumbleOpen, gameObject, false);
        timer = 0;
        state = State.Open;
        scheduleEmergeAudio = true;
    }

    private void OpenState() {
        // A trigger reads true until a transition consumes it, so the emerge sound waits until the
        // cover animation has actually started.
        if(scheduleEmergeAudio && !coverPlatesAnimator.GetBool(_activate))
        {
                Audio.Play(audEmerge, this);
                scheduleEmergeAudio = false;
        }

        timer += Time.deltaTime;
        // A fixed two-second wait after opening, separate from the inspector timings.
        if (timer > 2) {
            warpPoint.SetNextWarpToSlowWarp();
            warpPoint.EnableCanWarp();
            warpPoint.trigger.gameObject.SetActive(true);
            
            // Deactivate rotating arc
            lookAt.DeactivateLookAt();
            SetFinishedState();
        }
    }

    private void SetFinishedState() {
        state = State.Finished;
    }

    #endregion
    
    #region UPDATE

    void Update() {
        switch (state) {
            case State.Unknown:
            // Unknown is the field's default before Awake sets Idle, and like Idle and Finished it
            // does nothing per frame.
            case State.Idle: 
            case State.Finished:
                break;
            case State.Active:ActiveState();
                break;
            case State.Blink: BlinkState();
                break;
            case State.Open:OpenState();
                break;
        }
    }
    
    #endregion

    #region GET / SET

    public State GetState() {
        return state;
    }

    #endregion

    #region SHADER PROPERTIES

    /// <summary>
    /// Static initializers run before any instance code, so Awake can use this even though it is
    /// declared last.
    /// </summary>
    private static int emissionColorId = Shader.PropertyToID("_EmissionColor");

    #endregion
}
