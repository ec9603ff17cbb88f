/*
 * Drives one stamp's colours and animations from its CloakToggleObject. Start swaps in a per-stamp
 * copy of the material named CloakStampMaterial, finds the cloak object and records the stamp's
 * scaled height within it as _heightFrac. Each Update eases a hover fraction up while the player
 * is inside with the cloak orb, while the player is being lifted or while hover is forced. It
 * blends base and emission colours by the cloak fraction, plays a React animation staggered
 * through the shared randomIndex, and starts the Cloak animation once a transition passes a point
 * that depends on the stamp's height.
 */
using BitCode;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CloakStamp : MonoBehaviour
{
    private static readonly int _reactID = Animator.StringToHash("React");
    private static readonly int _cloakID = Animator.StringToHash("Cloak");

    private static readonly int _isPlayerInRangeID = Animator.StringToHash("isPlayerInRange");
    private static readonly int offset = Animator.StringToHash("offset");
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    public CloakToggleObject cloakObject;
    public Renderer myRenderer;
    public Renderer flare;
    public Animator animator;
    public Color activeColor;
    public Color hoverColor;

    /// <summary>
    /// Shared across all stamps so each new reaction starts 0.05 s after the previous one;
    /// CloakToggleObject resets it when the player enters a block's area.
    /// </summary>
    public static int randomIndex;

    public float noCollider_cloakObjectHeight = 10;
    /// <summary>
    /// Compresses the height fraction into a quarter of the range used by the lift thresholds in
    /// Update.
    /// </summary>
    private float _heightFracScaler = 1f/4;

    public bool forceUseNoColliderHeight;

    float lightStartIntensity;
    float currentLightIntensity;

    /// <summary>
    /// 1000 stands for "not lifted recently", which lets the hover colour fade straight away.
    /// </summary>
    float timeSinceLiftingPlayer = 1000;

    Material materialInstance;
    Color matStartColor;

    float _reactOffsetTimer = 0;
    float _reactOffsetTime;
    bool _hasStartedLiftAnimation;
    bool _hasStartedReactAnimation;
    bool _wasPlayerInsideLastFrame;
    float _heightFrac;
    float _cloakFracLastFrame;
    float hoverColorFrac;
    float _hoverColorFracLastFrame;

    // forces the stamp into its hover state, e.g. while a mover carrying it is travelling
    bool forceHoverState;

    Color overridedStartEmissionColor;
    bool overridedStartEmissionColorSet;

    void Start()
    {
        Material[] materials = myRenderer.sharedMaterials;
        for (int i = 0; i < materials.Length; i++)
        {
            // Only a material with exactly this name is copied; Update writes to materialInstance,
            // so the renderer must carry one.
            if (materials[i].name == "CloakStampMaterial")
            {
                materialInstance = new Material(materials[i]);
                matStartColor = materialInstance.GetColor(BaseColor);
                materials[i] = materialInstance;
            }
        }

        myRenderer.sharedMaterials = materials;
        currentLightIntensity = lightStartIntensity;

        

        if (cloakObject == null)
            cloakObject = GetComponentInParent<CloakToggleObject>();

        // Without a cloak object, Start stops before subscribing and before computing _heightFrac,
        // and Update returns at its null check.
        if (cloakObject == null)
            return;

        // Each stamp gets a random animator offset in the range 0 to 1.
        animator.SetFloat(offset, UnityEngine.Random.Range(0f, 1f));
        animator.SetBool(_isPlayerInRangeID, _wasPlayerInsideLastFrame);
        cloakObject.cloakedEvent += StartTransition;
        Transform toTransform = cloakObject.transform;

        // Example: a stamp 2 units above the cloak object's pivot with a collider 4 units tall
        // gives 0.5, which the scaler below turns into 0.125.
        if (cloakObject.myCollider && !forceUseNoColliderHeight)
            _heightFrac = (transform.position.y - toTransform.position.y) / cloakObject.myCollider.bounds.size.y;
        else
            _heightFrac = (transform.position.y - toTransform.position.y) / noCollider_cloakObjectHeight;

        this._heightFrac *= this._heightFracScaler;
    }


    void OnDestroy()
    {
        // The copy made in Start belongs to this stamp, so it is destroyed with it.
        if (materialInstance != null)
            Destroy(materialInstance);
    }

    void StartTransition(bool isCloaked)
    {
        // Each cloak event re-arms the lift animation for the new transition.
        _hasStartedLiftAnimation = false;
    }

    public void SetForceHoverState(bool b)
    {
        forceHoverState = b;
    }

    public void SetOverridedStartEmissionColor(Color c)
    {
        overridedStartEmissionColorSet = true;
        overridedStartEmissionColor = c;
    }

    void Update()
    {
        if (ObjectUtils.IsNull(cloakObject))
            return;

        if (cloakObject.IsLiftingPlayer())
            timeSinceLiftingPlayer = 0;
        else
            timeSinceLiftingPlayer += Time.deltaTime;

        float cloakFrac = cloakObject.GetCloakedFrac();
        bool playerInsideWithCloak = cloakObject.IsPlayerInsideWithCloakOrb();

        if (forceHoverState)
            playerInsideWithCloak = true;

        // More than 0.1 s after lifting ends with the player not inside, the timer jumps to 1000,
        // so the hover colour fades at once instead of after 2 s.
        if (timeSinceLiftingPlayer > 0.1f && !playerInsideWithCloak)
            timeSinceLiftingPlayer = 1000;

        

        if (playerInsideWithCloak || cloakObject.IsLiftingPlayer())
        {
            float currentLightt = Mathf.Lerp(currentLightIntensity, lightStartIntensity, Time.deltaTime * 5);
            if(Mathf.Abs(currentLightIntensity - currentLightt) > Mathf.Epsilon)
                currentLightIntensity = currentLightt;
            // A per-frame ease toward 1 at a rate of about 5 per second, so the result depends on
            // frame rate.
            hoverColorFrac = Mathf.Lerp(hoverColorFrac, 1, Time.deltaTime * 5);

            // Holding the timer at 0 while hovering makes the 2 s fade delay count from the moment
            // hovering ends.
            timeSinceLiftingPlayer = 0;
        }
        else
        {
            float toLight = 0;
            float currentLightt = Mathf.Lerp(currentLightIntensity, toLight, Time.deltaTime * 15);
            if(Mathf.Abs(currentLightIntensity - currentLightt) > Mathf.Epsilon)
                currentLightIntensity = currentLightt;

            if (timeSinceLiftingPlayer > 2)
            {
                hoverColorFrac = Mathf.Lerp(hoverColorFrac, 0, Time.deltaTime * 5);
            }
        }

        Color color = Color.Lerp(activeColor, hoverColor, hoverColorFrac);
        Color emissionStartColor = Color.black;
        if(overridedStartEmissionColorSet)
            emissionStartColor = overridedStartEmissionColor;
        
        // Colours are rewritten only when the cloak or hover fraction changed, or every frame once an
        // emission override is set.
        if (cloakFrac != _cloakFracLastFrame || hoverColorFrac != _hoverColorFracLastFrame || overridedStartEmissionColorSet)
        {
            // Base colour runs from the material's original colour to the active/hover mix as
            // cloakFrac goes from 0 to 1; emission starts from black or the override.
            materialInstance.SetColor(BaseColor, Color.Lerp(matStartColor, color, cloakFrac));
            materialInstance.SetColor(EmissionColor, Color.Lerp(emissionStartColor, color, cloakObject.GetCloakedFrac()));
        }

        if (playerInsideWithCloak && !cloakObject.IsLiftingPlayer())
        {
            // On entry each stamp takes the next shared slot; the third stamp to react waits 0.1
            // s.
            if (!_wasPlayerInsideLastFrame)
            {
                _hasStartedReactAnimation = false;
                _reactOffsetTime = randomIndex * 0.05f;
                randomIndex++;
            }

            if (!_hasStartedReactAnimation)
            {
                if (_reactOffsetTimer >= _reactOffsetTime)
                {
                    _hasStartedReactAnimation = true;
                    animator.CrossFadeInFixedTime(_reactID, 0.05f);
                }
            }
            // _reactOffsetTimer is never reset in this class, so it keeps accumulating across
            // visits.
            _reactOffsetTimer += Time.deltaTime;
        }

        // Runs only during a transition, when the fraction is strictly between 0 and 1.
        if (cloakObject.GetCloakedFrac() > 0 && cloakObject.GetCloakedFrac() < 1)
        {
            
            if (!_hasStartedLiftAnimation)
            {
                float inverseCloakFrac = 1 - cloakObject.GetCloakedFrac();

                // With _heightFrac 0.125, cloaking starts the animation once cloakFrac exceeds
                // 0.125, and uncloaking starts it once cloakFrac falls below 0.875.
                if (cloakObject.IsCloaked() && (inverseCloakFrac < _heightFrac + (1 - _heightFracScaler)))
                {
                    _hasStartedLiftAnimation = true;
                    animator.Play(_cloakID, 0, 0f);
                }
                else if(!cloakObject.IsCloaked() && (inverseCloakFrac > _heightFrac))
                {
                    _hasStartedLiftAnimation = true;
                    animator.Play(_cloakID, 0, 0f);
                }
            }
        }
        else if (_hasStartedLiftAnimation)
        {
            // After the transition ends, the trigger is re-armed and the animator scale is reset.
            _hasStartedLiftAnimation = false;
            animator.transform.localScale = Vector3.one;
        }

        // The animator bool is written only when the value changes.
        if (playerInsideWithCloak != _wasPlayerInsideLastFrame)
        {
            animator.SetBool(_isPlayerInRangeID, playerInsideWithCloak);
            _wasPlayerInsideLastFrame = playerInsideWithCloak;
        }

        _cloakFracLastFrame = cloakObject.GetCloakedFrac();
        _hoverColorFracLastFrame = hoverColorFrac;
    }
}
