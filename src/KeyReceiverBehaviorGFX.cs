/*
 * Drives the key receiver's visuals through material copies and animator triggers. Init dims
 * copied rod, clamp, eye and volume-light materials, and SetColorFrac brightens the rods from
 * outside. Activate starts the Update sequence that closes the clamps and flags the arms up after
 * 1.2 s. MoveDown then activates the door path and brings the eyes and volume light to full over
 * the next second. LoadFinished jumps straight to the end state, and OnDestroy destroys the
 * copies.
 */
using BitCode;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

public class KeyReceiverBehaviorGFX : UniverseBehaviour
{
    public KeyPathToDoor pathToDoor;

    private Animator anim;

    public Renderer amberRodsRenderer;

    private bool _isActive;

    public Renderer[] clamps;

    public MeshRenderer[] eyeRenderers;

    public Renderer volumeLightRenderer;

    private Material volumeLightMatInstance;

    public UniverseEvent evtDing;
    public UniverseEvent evtClose;

    private Material eyeLightMatInstance;

    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int FogColor = Shader.PropertyToID("_FogColor");
    
    private Material rodMaterialInstance;
    private Color rodMaterialTargetColor1;
    private Color rodMaterialTargetColor2;
    private Color rodMaterialStartColor1;
    private Color rodMaterialStartColor2;
    private Color volumeLightStartColor;
    private bool _initialized;

    private float timer;

    private bool animationFinished;

    private bool moveDownAnimActive;
    private bool armsAnimationsStarted;

    private bool pathActivated;
    private float moveDownTimer;
    private bool armsAreUp;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        anim.keepAnimatorStateOnDisable = true;
    }

    void Start()
    {
        Init();
    }

    void OnDestroy()
    {
        
        if (rodMaterialInstance)
        {
            Destroy(rodMaterialInstance);
        }

        if (eyeLightMatInstance)
        {
            Destroy(eyeLightMatInstance);
        }

        if (volumeLightMatInstance)
        {
            Destroy(volumeLightMatInstance);
        }
    }

    void Init()
    {
        // Guarded because SetColorFrac and LoadFinished can call it before Start.
        if (_initialized)
            return;

        rodMaterialInstance = new Material(amberRodsRenderer.sharedMaterial);

        rodMaterialTargetColor1 = rodMaterialInstance.GetColor(BaseColor);
        rodMaterialTargetColor2 = rodMaterialInstance.GetColor(FogColor);
        
        rodMaterialStartColor1 = rodMaterialTargetColor1;
        rodMaterialStartColor2 = rodMaterialTargetColor2;

        // Start colours are the material's own colours darkened to 20% (base) and 7% (fog) with
        // alpha kept at 1; the originals become the targets.
        rodMaterialStartColor1 *= 0.2f;
        rodMaterialStartColor1.a = 1f;

        rodMaterialStartColor2 *= 0.07f;
        rodMaterialStartColor2.a = 1f;
        
        rodMaterialInstance.SetColor(BaseColor, rodMaterialStartColor1);
        rodMaterialInstance.SetColor(FogColor, rodMaterialStartColor2);

        amberRodsRenderer.sharedMaterial = rodMaterialInstance;

        for (int i = 0; i < clamps.Length; i++)
        {
            // Rods and clamps share one copy, so SetColorFrac recolours them together.
            clamps[i].sharedMaterial = rodMaterialInstance;
        }

        // The first eye's material is copied once and shared by all eyes, which start at the dim
        // rod colours.
        eyeLightMatInstance = new Material(eyeRenderers[0].sharedMaterial);

        for (int i = 0; i < eyeRenderers.Length; i++)
        {
            eyeRenderers[i].sharedMaterial = eyeLightMatInstance;
        }

        eyeLightMatInstance.SetColor(BaseColor, rodMaterialStartColor1);
        eyeLightMatInstance.SetColor(FogColor, rodMaterialStartColor2);

        volumeLightMatInstance = new Material(volumeLightRenderer.sharedMaterial);
        volumeLightRenderer.sharedMaterial = volumeLightMatInstance;

        volumeLightStartColor = volumeLightMatInstance.color;
        volumeLightMatInstance.color = Color.black;

        _initialized = true;
    }

    public void ActivateLamps()
    {
    }

    [Button]
    public void Activate()
    {
        _isActive = true;
        
        UniverseEvent.Trigger(evtDing, this, "evtDing");
    }

    public void SetColorFrac(float f)
    {
        if(!_initialized)
            Init();
        
        // Targets are 110% of the original colours: f 0 is the dim start, f 1 is brighter than the
        // material began, and 0.5 is halfway.
        rodMaterialInstance
            .SetColor(BaseColor,
                Color.Lerp(rodMaterialStartColor1, rodMaterialTargetColor1 * 1.1f, f));
        rodMaterialInstance
            .SetColor(FogColor, Color.Lerp(rodMaterialStartColor2, rodMaterialTargetColor2 * 1.1f, f));
    }

    public bool IsAnimationStarted()
    {
        return _isActive;
    }
    
    void Update()
    {
        if (_isActive && !animationFinished)
        {
            timer += Time.deltaTime;

            // timer is at least 0 after the add above, so the clamps close on the first active
            // frame.
            if (!armsAnimationsStarted && timer >= 0f)
            {
                armsAnimationsStarted = true;
                anim.SetTrigger("_CloseClamps");
            }

            if (!armsAreUp && timer > 1.2f)
            {
                armsAreUp = true;
            }

            // moveDownTimer only advances after MoveDown, and this whole block only runs after
            // Activate.
            if (moveDownAnimActive)
            {
                moveDownTimer += Time.deltaTime;
            }

            // The path starts on the first frame after MoveDown.
            if (!pathActivated && moveDownTimer > 0f)
            {
                pathActivated = true;
                
                if (pathToDoor)
                {
                    pathToDoor.ActivatePath();
                }
            }

            // Eyes and volume light fade in between 0.5 s and 1 s after MoveDown; 0.75 s gives
            // half brightness, and reaching 1 ends the sequence.
            float interpolateSpaceShipSpheres = Mathf.InverseLerp(0.5f, 1f, moveDownTimer);
            eyeLightMatInstance
                .SetColor(BaseColor,
                    Color.Lerp(rodMaterialStartColor1, rodMaterialTargetColor1 * 1.1f, interpolateSpaceShipSpheres));
            eyeLightMatInstance
                .SetColor(FogColor, Color.Lerp(rodMaterialStartColor2, rodMaterialTargetColor2 * 1.1f, interpolateSpaceShipSpheres));
            Color volumeColor = Color.Lerp(Color.black, volumeLightStartColor, interpolateSpaceShipSpheres);
            volumeLightMatInstance.color = volumeColor;

            if (interpolateSpaceShipSpheres >= 1f)
            {
                animationFinished = true;
            }
        }
    }

    [Button]
    public void MoveDown()
    {
        anim.SetTrigger("_Activate");
        moveDownAnimActive = true;
        
        UniverseEvent.Trigger(evtClose, this, "evtClose");
    }
    

    public void LoadFinished()
    {
        if(!_initialized)
            Init();
        
        anim.SetTrigger("_LoadFinished");

        // Sets the end colours directly, without the timed fade.
        eyeLightMatInstance
            .SetColor(BaseColor,
                rodMaterialTargetColor1 * 1.1f);
        eyeLightMatInstance
            .SetColor(FogColor, rodMaterialTargetColor2 * 1.1f);
        Color volumeColor = volumeLightStartColor;
        volumeLightMatInstance.color = volumeColor;

        animationFinished = true;
    }

    public void CheatActivateAndMoveDown()
    {
        // The move-down trigger is set at once, while the clamp trigger waits for the next Update.
        Activate();
        
        MoveDown();
    }

    public bool ArmsAreUp()
    {
        return armsAreUp;
    }

    public bool AnimationFinished()
    {
        return animationFinished;
    }
}
