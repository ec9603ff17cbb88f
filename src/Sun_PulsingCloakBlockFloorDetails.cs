/*
 * Blinks this renderer's emission and, slightly delayed, the emission start colour of each listed
 * cloak stamp. Blinking begins once the toggle room reports ready and ends when the player enters
 * the stop trigger. The state only moves idle → blinking → stopped, and stopped has no way back.
 * For two seconds after a warp the brightness gets a small boost.
 */
using UnityEngine;

public class Sun_PulsingCloakBlockFloorDetails : MonoBehaviour
{
    public GuidReference        toggleRoom_ref;
    public float                blinkAmount = 0.2f;
    public float                blinkSpeed = 2.5f;
    public CollisionEvents      stopPulsingTrigger;
    public CloakStamp[]         cloakStamps;
    public float                cloakStampAmount = 0.5f;
    public float                cloakStampoffset = 0.3f;

    ToggleRoomTransformLogic    toggleRoom;
    Material                    materialInstance;
    /// <summary>
    /// Starts far above two seconds so that no post-warp boost applies at load.
    /// </summary>
    float                       timeSinceWarp = 10000f;
    MyState                     myState = MyState.idle;
    float                       blinkTimer = 0f;

    enum MyState
    {
        idle,
        blinking,
        stopped
    }

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        toggleRoom = toggleRoom_ref.gameObject.GetComponent<ToggleRoomTransformLogic>();
        myState = MyState.idle;
        var R = GetComponent<Renderer>();
        materialInstance = new Material(R.sharedMaterial);
        R.sharedMaterial = materialInstance;
        stopPulsingTrigger.OnTriggerEnterEvent += StopPulsingTrigger_OnTriggerEnterEvent;
    }

    void StopPulsingTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // A stop only counts while blinking; entering the trigger while idle changes nothing, so
        // blinking can still start later.
        if (coll == Globals.player.collider && myState == MyState.blinking)
        {
            myState = MyState.stopped;
            // Only this material goes dark; the cloak stamp overrides keep the last value set
            // while blinking.
            materialInstance.SetColor("_EmissionColor", Color.black);
        }
    }

    void Update()
    {
        // Warp timing is tracked in every state, so the boost is current when blinking begins.
        if (Globals.warpManager.IsWarpActive())
            timeSinceWarp = 0f;
        else
            timeSinceWarp += Time.deltaTime;

        switch (myState)
        {
            case MyState.idle:
                if (toggleRoom.IsRoomReady())
                    myState = MyState.blinking;
                // Returning here delays the first blink until the next frame.
                return;

            case MyState.blinking:
                break;

            default:
                return;
        }
 
        // Boost example: right after a warp, InverseLerp(2, 0, 0) = 1 gives weight 1.25; at 1 s it
        // gives 0.5, so 1.125; from 2 s on the weight is 1.
        float weight = 1f + 0.25f * Mathf.InverseLerp(2.0f, 0f, timeSinceWarp);
        blinkTimer += Time.deltaTime * blinkSpeed;
        float lerpVal = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(blinkTimer));
        // With blinkSpeed 2.5 a cycle lasts about 2.5 s, and the peak emission is white × 0.2 ×
        // weight.
        materialInstance.SetColor("_EmissionColor", Color.white * blinkAmount * lerpVal * weight);

        // The stamps run behind the floor by cloakStampoffset radians; at the default speed, 0.3 /
        // 2.5 = 0.12 s.
        float cloakStampsWeight = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(blinkTimer - cloakStampoffset));
        foreach (var cloakStamp in cloakStamps)
            cloakStamp.SetOverridedStartEmissionColor(Color.white * cloakStampAmount * cloakStampsWeight * weight);
    }
}
