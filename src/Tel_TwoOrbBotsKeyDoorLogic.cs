using System.Linq;
using UnityEngine;
using Gameplay;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class Tel_TwoOrbBotsKeyDoorLogic : MonoBehaviour
{
    private enum State
    {
        Unknown,
        Idle,
        PathPulsing,
        PedestalsDown,
        PedestalsUp,
        Finished
    }

    public CollisionEvents doorTrigger;
    public CustomCam_TrekWithBots customCam_TrekWithBots;
    public KeyDoorBehavior keyDoor;
    public KeyPathToDoor pathToDoor;
    public BotWakeUpLogic botTrekLogic;
    public OrbBot orbBotLeft;
    public OrbBot orbBotRight;
    public CameraBlendBoxTranslateFromPivot camPivot;
    [Space]
    public Transform orbBotLeftTarget;
    public Transform orbBotRightTarget;
    public float botTargetAdjustAmount = 0.022476f;
    [Space]
    public Animator pedestalLeft;
    public Animator pedestalRight;
    public Animator pathway;
    [Space]
    public Animator robotDoorLeft;
    public Animator robotDoorRight;
    [Space]
    public RumbleSettings rumblePedestalDown;

    [Header("Audio")]
    public AudioSourceController audArmsDown;
    public AudioSourceController audArmsUp;
    public UniverseEvent evtArmsUp;

    private int pedestalDownAnim = Animator.StringToHash("Down");
    private int pedestalUpAnim = Animator.StringToHash("Up");
    private int robotDoorOpenAnim = Animator.StringToHash("Open");
    private int pathChangeAnim = Animator.StringToHash("Change");

    private Renderer[] _renderers = System.Array.Empty<Renderer>();

    private float orbBotTargetY;
    private bool orbBotsAttached = false;
    private bool isPlayerInside = false;
    private float timer;
    private State state = State.Unknown;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    
    private MaterialPropertyBlock _propertyBlock;
    private const float materialLerpT = 0.45f;
    private static readonly int IridecenceSpectrumAmplitude = Shader.PropertyToID("_IridecenceSpectrum_Amplitude");

    [Space]
    public float pedestalUpDelay = 1.5f;
    public float orbBotAwakeDelay = 3f;
    public float robotDoorOpenDelay = 3f;
    public float orbBotDetachDelay = 3.5f;
    public float dysonDoorOpenDelay = 3f;
    public float pathChangeDelay = 4f;


    private void Awake()
    {
        pedestalLeft.keepAnimatorStateOnDisable = true;
        pedestalRight.keepAnimatorStateOnDisable = true;
        robotDoorLeft.keepAnimatorStateOnDisable = true;
        robotDoorRight.keepAnimatorStateOnDisable = true;
        pathway.keepAnimatorStateOnDisable = true;

        orbBotTargetY = orbBotRightTarget.localPosition.y;

        SetIdleState();
    }

    void Start()
    {
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
        
        doorTrigger.OnTriggerEnterEvent += DoorTriggerEnter;
        doorTrigger.OnTriggerExitEvent += DoorTriggerExit;

        _renderers = robotDoorLeft.GetComponentsInChildren<Renderer>();
        _renderers = _renderers.Concat(robotDoorRight.GetComponentsInChildren<Renderer>()).ToArray();
        
        _propertyBlock = new MaterialPropertyBlock();
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetVector(IridecenceSpectrumAmplitude, Vector2.zero);
            _renderers[i].SetPropertyBlock(_propertyBlock);
        }
    }

    public void LoadDoorOpening()
    {
        orbBotsAttached = true;
        orbBotLeft.GetComponent<CullingObject>().enabled = false;
        orbBotRight.GetComponent<CullingObject>().enabled = false;

        pedestalLeft.Play(pedestalDownAnim, 0, 1);
        pedestalRight.Play(pedestalDownAnim, 0, 1);

        SetPedestalUpState(1.75f);
    }

    public void LoadCompleted()
    {
        orbBotsAttached = false;
        orbBotLeft.GetComponent<CullingObject>().enabled = true;
        orbBotRight.GetComponent<CullingObject>().enabled = true;

        SetFinishedState();
    }

    void SetIdleState()
    {
        orbBotsAttached = true;
        orbBotLeft.GetComponent<CullingObject>().enabled = false;
        orbBotRight.GetComponent<CullingObject>().enabled = false;

        state = State.Idle;
    }

    void IdleState()
    {
        if (pathToDoor.IsPulsing()) SetPathPulsingState();
    }

    void SetPathPulsingState()
    {
        state = State.PathPulsing;
    }

    void PathPulsingState()
    {
        if (isPlayerInside) SetPedestalDownState();
    }

    public void SetPedestalDownState()
    {
        pedestalLeft.Play(pedestalDownAnim);
        pedestalRight.Play(pedestalDownAnim);
        RumbleManager.Rumble(rumblePedestalDown, gameObject);

        state = State.PedestalsDown;
        Audio.Play(audArmsDown, this);
    }

    void PedestalDownState()
    {
        if (orbBotLeft.orbContainer.OrbFullyInPlace() && orbBotRight.orbContainer.OrbFullyInPlace()) SetPedestalUpState(0f);
    }

    void SetPedestalUpState(float delay)
    {
        orbBotLeft.SetClosedLidState(true);
        orbBotRight.SetClosedLidState(true);

        pathToDoor.FadePathBackToNormal();

        timer = -Mathf.Abs(delay);

        state = State.PedestalsUp;

        Audio.Play(audArmsUp, this);
        UniverseEvent.Trigger(evtArmsUp, this, "evtArmsUp");
    }

    void PedestalUpState()
    {
        float prevTimer = timer;

        timer += Time.deltaTime;

        float camFrac = Mathf.InverseLerp(0.0f, 3.5f, timer);

        externalCameraBlendBoxModifier.externalOffset = Vector3.forward * 4 * camFrac;
        externalCameraBlendBoxModifier.externalZoom = 1 * camFrac;

        if ((timer >= pedestalUpDelay) && (prevTimer < pedestalUpDelay))
        {
            pedestalLeft.Play(pedestalUpAnim);
            pedestalRight.Play(pedestalUpAnim);
        }

        if ((timer >= orbBotAwakeDelay) && (prevTimer < orbBotAwakeDelay))
        {
            orbBotLeft.WakeUpBot();
            orbBotRight.WakeUpBot();

            orbBotLeft.GetComponent<CullingObject>().enabled = true;
            orbBotRight.GetComponent<CullingObject>().enabled = true;
        }

        if ((timer > orbBotAwakeDelay) && (timer < orbBotDetachDelay))
        {
            var pos = orbBotRightTarget.localPosition;
            pos.y = Mathf.MoveTowards(orbBotRightTarget.localPosition.y, orbBotTargetY + botTargetAdjustAmount, 0.005f * Time.deltaTime);
            orbBotRightTarget.localPosition = pos;
        }

        if ((timer >= orbBotDetachDelay) && (prevTimer < orbBotDetachDelay))
        {
            orbBotsAttached = false;
            botTrekLogic.WakeUp();
        }

        if (timer >= robotDoorOpenDelay - materialLerpT - 0.5f)
        {
            float valueT = Mathf.InverseLerp(robotDoorOpenDelay - materialLerpT - 0.5f, robotDoorOpenDelay - 0.5f, timer);
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetVector(IridecenceSpectrumAmplitude, new Vector2(valueT, valueT * 4));
                _renderers[i].SetPropertyBlock(_propertyBlock);
            }
        }

        if ((timer >= robotDoorOpenDelay) && (prevTimer < robotDoorOpenDelay))
        {
            robotDoorLeft.Play(robotDoorOpenAnim);
            robotDoorRight.Play(robotDoorOpenAnim);
        }

        if ((timer >= dysonDoorOpenDelay) && (prevTimer < dysonDoorOpenDelay))
        {
            keyDoor.OpenDoor();
        }

        if ((timer >= pathChangeDelay) && (prevTimer < pathChangeDelay))
        {
            pathway.Play(pathChangeAnim);
            customCam_TrekWithBots.DysonDoorOpened();

            SetFinishedState();
        }
    }

    void SetFinishedState()
    {
        state = State.Finished;
    }

    void FixedUpdate()
    {
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;
            case State.PathPulsing:
                PathPulsingState();
                break;
            case State.PedestalsDown:
                PedestalDownState();
                break;
            case State.PedestalsUp:
                PedestalUpState();
                break;
        }
    }

    void LateUpdate()
    {
        if (orbBotsAttached)
        {
            orbBotLeft.transform.position = orbBotLeftTarget.position;
            orbBotLeft.animator.transform.rotation = orbBotLeftTarget.rotation;

            orbBotRight.transform.position = orbBotRightTarget.position;
            orbBotRight.animator.transform.rotation = orbBotRightTarget.rotation;
        }
    }

    private void DoorTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            isPlayerInside = true;
        }
    }

    private void DoorTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            isPlayerInside = false;
        }
    }
}
