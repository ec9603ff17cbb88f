/*
 * Shows the renderer only while its bounds lie near the reveal sphere around the orbRevealAbility
 * clone. When invisibleWall is set, it also makes the collider solid while the player carries that
 * ability's orb with the ability unlocked, and a trigger otherwise. Awake hands the component to
 * SceneActivator until scenes load, and Start picks the collider and layer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InvisibleBridge : MonoBehaviour
{

    const bool useStaticInstances = true;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    public float alpha = 0.25f;

    public bool invisibleWall;
    bool willBeRenderedThisFrame;


    public Collider useThisAsWallCollider;
    private Collider myCollider;
    private Renderer myRenderer;

    const bool setLayerHack = true;

    bool wallEnabled;

    // Use this for initialization
    void Start()
    {
        myRenderer = GetComponent<Renderer>();

        gameObject.layer = LayerMask.NameToLayer("Boss");

        if (useThisAsWallCollider)
        {
            myCollider = useThisAsWallCollider.GetComponentNoAlloc<Collider>();
        }
        else
        {
            myCollider = GetComponent<Collider>(); ;
        }

        // A non-wall whose renderer starts disabled switches this component off, so Update never
        // runs for it.
        if (!invisibleWall && myRenderer.enabled == false)
        {
            enabled = false;
        }

    }

    void UpdateWallCollisionState()
    {
        if (Globals.orbRevealAbility == null) return;

        if (!wallEnabled && Globals.player.GetCarriedOrb() == Globals.orbRevealAbility.GetOrb() && Globals.player.GetCarriedOrb().IsAbilityUnlocked())
        {
            myCollider.isTrigger = false;

            wallEnabled = true;
        }
        else if (wallEnabled && Globals.player.GetCarriedOrb() != Globals.orbRevealAbility.GetOrb() || Globals.orbRevealAbility.GetOrb().IsAbilityUnlocked() == false)
        {
            myCollider.isTrigger = true;

            wallEnabled = false;
        } 
    }

    public float extraCullDistance;

    void UpdateRendererVisibility()
    {
        if (Globals.orbRevealAbility == null || myRenderer == null) return;


        PortalClone clone = Globals.orbRevealAbility.transversiumOrbClone;
        // Uses the bridge offset position when the clone reported one last frame, otherwise the
        // clone's own position.
        Vector3 cloneSpherePos = clone.WasBridgeOffsetLastFrame ? clone.LastBridgeOffset : clone.transform.position;      

        // With radius 3 and extraCullDistance 0 this gives 5, compared as 25 against SqrDistance,
        // which is 0 inside the bounds.
        float cullDistance = Globals.orbRevealAbility.radius + 2 + extraCullDistance;
        float sqrDist = myRenderer.bounds.SqrDistance(cloneSpherePos);

        bool sphereIntersectsRendererBounds = sqrDist <= (cullDistance * cullDistance);

        myRenderer.enabled = sphereIntersectsRendererBounds;
    }

    // Update is called once per frame
    void Update()
    {
        if (invisibleWall == true)
        {
            UpdateWallCollisionState();
        }
        UpdateRendererVisibility();

    }
}
