/*
 * Runs one key drone. When its pressure plate goes down, it flies up, follows a path to hover 7
 * units above its assigned slot on the platform, waits for the player to be near the platform,
 * then drops into the slot and reports it through KeySlotsIntoPlace. Update advances a shared
 * stateTimer before each state step, and each state resets it to 0 when handing off. LateUpdate
 * meanwhile pulls a custom camera target toward the drone and releases the camera once the drone
 * is in place or the player has moved far enough along a set axis.
 */
using UnityEngine;

public class TransporterBeetleKeyDrone : MonoBehaviour
{
    public float flyUpTime = 1.5f;
    public float flyTime = 10;
    public float slotInTime = 0.75f;

    public GuidReference transporterReference;

    public int keySlotIndex;
    public PressurePlateInteractive pressurePlateInteractive;

    public Collider coll;

    public SmoothPath smoothPath;
    public AnimationCurve flyUpCurve;
    public AnimationCurve flyCurve;
    public AnimationCurve slotInCurve;

    Renderer myRenderer;
    Vector3 startPos;

    TransporterBeetle transporter;

    /// <summary>
    /// Handed to the platform; only the drone that completes the fourth slot decides the platform's
    /// flight.
    /// </summary>
    public SmoothPath transporterFlyPath;
    public float transporterFlyTime;

    enum MyState
    {
        idle,
        flyUp,
        flyToTransporter,
        readyAtSlot,
        slotIntoPlace,
        inPlace,
    }
    MyState myState;

    float stateTimer;

    Transform prevCustomCameraTarget;
    public Transform customCameraTarget;
    public AnimationCurve customCamStrengthFade;

    float customCamTimer;

    bool fadeOutCamera = false;
    float fadeOutCameraTimer;
    public Transform customFadeOutCameraTransform_xAxis;
    public float customFadeOutDistance = 10;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }
    void Start()
    {
        startPos = transform.position;

        myRenderer = GetComponent<Renderer>();

        transporter = transporterReference.gameObject.GetComponent<TransporterBeetle>();

        pressurePlateInteractive.plateDown += OnActivate;

        myState = MyState.idle;
    }

    /// <summary>
    /// Switches the camera to follow customCameraTarget, starting from the previous target's
    /// position so the view does not jump.
    /// </summary>
    void OnActivate()
    {
        stateTimer = 0;
        myState = MyState.flyUp;

        prevCustomCameraTarget = Globals.cameraScript.target;
        Globals.cameraScript.target = customCameraTarget;
        customCameraTarget.position = prevCustomCameraTarget.position;
    }

    /// <summary>
    /// Rises from the start position to the path's start over flyUpTime. The spin is 360 degrees
    /// per second at first and slows to 180 degrees per second as frac reaches 1. The collider is
    /// disabled once the path flight begins.
    /// </summary>
    void UpdateFlyUp()
    {
        float frac = Mathf.InverseLerp(0, flyUpTime, stateTimer);
        frac = flyUpCurve.Evaluate(frac);
        transform.position = Vector3.Lerp(startPos, smoothPath.GetPosition(0), frac);
        transform.Rotate(Vector3.up, 180f * Time.deltaTime + 180f * (1 - frac) * Time.deltaTime);
        
        if (frac >= 1)
        {
            stateTimer = 0;
            myState = MyState.flyToTransporter;
            coll.enabled = false;
        }
    }
    /// <summary>
    /// Past path fraction 0.8, two blends by endFrac run: endPos moves from the 0.8 path point to
    /// the hover point, and pos moves from the path toward endPos. At frac 0.9 (endFrac 0.5), the
    /// drone sits midway between the path point and a point halfway to the hover point; at 1, it is
    /// exactly on the hover point.
    /// </summary>
    void UpdateFlyToTransporter()
    {
        float frac = Mathf.InverseLerp(0, flyTime, stateTimer);
        frac = flyCurve.Evaluate(frac);
        Vector3 pos = smoothPath.GetPosition(frac);

        if(frac>0.8f)
        {
            Vector3 endPosPath1 = smoothPath.GetPosition(0.8f);
            float endFrac = Mathf.InverseLerp(0.8f, 1, frac);
            Vector3 endPosPath2 = transporter.keySlots[keySlotIndex].position + Vector3.up * 7;
            Vector3 endPos = Vector3.Lerp(endPosPath1, endPosPath2, endFrac);

            pos = Vector3.Lerp(pos, endPos, endFrac);
        }

        transform.position = pos;
        transform.Rotate(Vector3.up, 180f * Time.deltaTime);

        UpdateSetPlayerIsAtTranspoter();

        if (frac >= 1)
        {
            stateTimer = 0;
            myState = MyState.readyAtSlot;
        }
    }

    bool playerIsAtTranspoter;

    /// <summary>
    /// Latches true once the player is within 9 units of the platform, or 22 while either orb
    /// container holds an orb, and never clears. It is also checked during the flight, so a player
    /// who is already waiting is caught early.
    /// </summary>
    void UpdateSetPlayerIsAtTranspoter()
    {
        float radius = 9;
        if (transporter.orbContainerWithCover1.orbContainer.GetOrb() != null || transporter.orbContainerWithCover2.orbContainer.GetOrb() != null)
        {
            radius = 22;
        }
        if (!playerIsAtTranspoter)
        {
            playerIsAtTranspoter = (Globals.player.transform.position - transporter.transform.position).sqrMagnitude < radius * radius;
        }
    }

    /// <summary>
    /// Bobs 1 unit up and down above the slot, following the sine of 1.5 times stateTimer, until
    /// the player has been near the platform.
    /// </summary>
    void UpdateReadyAtSlot()
    {
        Vector3 pos = transporter.keySlots[keySlotIndex].position + Vector3.up * 7;
        pos += Vector3.up * Mathf.Sin(stateTimer * 1.5f);

        transform.position = pos;
        UpdateSetPlayerIsAtTranspoter();

        if (playerIsAtTranspoter)
        {
            stateTimer = 0;
            myState = MyState.slotIntoPlace;
            posWhenSlotInStart = transform.position;
        }
    }

    Vector3 posWhenSlotInStart;

    /// <summary>
    /// During the first second, the drone climbs 4 units via flyUpCurve. From second 1 it moves
    /// into the slot over slotInTime, with the clamp holding frac at 0 until then, and its rotation
    /// eases to identity by frac squared. On arrival it hides and notifies the platform once,
    /// because inPlace has no Update case.
    /// </summary>
    void UpdateSlotIntoPlace()
    {
        float frac = Mathf.InverseLerp(0f, slotInTime, stateTimer-1);
        frac = slotInCurve.Evaluate(frac);

        float fracMoveUp = Mathf.InverseLerp(0, 1, stateTimer);
        fracMoveUp = flyUpCurve.Evaluate(fracMoveUp);

        transform.position = Vector3.Lerp(posWhenSlotInStart + Vector3.up * 4 * fracMoveUp, transporter.keySlots[keySlotIndex].position, frac);
        transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.identity, frac * frac);

        if (frac >= 1)
        {
            myRenderer.enabled = false;
            transporter.KeySlotsIntoPlace(keySlotIndex, transporterFlyPath, transporterFlyTime);
            stateTimer = 0;
            myState = MyState.inPlace;
        }
    }

    /// <summary>
    /// Acts only while the camera still follows customCameraTarget. The target is offset from the
    /// player toward the drone by 20 percent of their horizontal separation. That separation is
    /// capped at 20 units, plus up to 10 more through customCamStrengthFade between 20 and 30
    /// units; for example, a drone 15 units away gives a 3 unit offset. The offset ramps in over 1
    /// second and is scaled down by a 1 second fade after slotting in and by the player's local x
    /// over customFadeOutDistance. When either fade reaches 1, the camera target is cleared.
    /// </summary>
    void UpdateCustomCamera()
    {
        if(Globals.cameraScript.target == customCameraTarget)
        {
            if(myState == MyState.inPlace)
            {
                fadeOutCamera = true;
            }

            customCamTimer += Time.deltaTime;

            Vector3 toDrone = transform.position - Globals.player.transform.position;
            toDrone.y = 0;
            float toDroneDist = toDrone.magnitude;
            if (toDroneDist > 20)
            {
                toDrone = toDrone.normalized * 20;
                float frac = Mathf.InverseLerp(20, 30, toDroneDist);
                toDrone += toDrone.normalized * 10 * customCamStrengthFade.Evaluate(frac);
            }

            float camStrengthFrac = Mathf.InverseLerp(0, 1, customCamTimer);

            if (fadeOutCamera)
            {
                fadeOutCameraTimer += Time.deltaTime;
            }

            float fadeOutCamFrac = Mathf.InverseLerp(0, 1, fadeOutCameraTimer);
            float fadeOutCamFrac2 = 0;
            if (customFadeOutCameraTransform_xAxis)
            {
                Vector3 toPlayer = customFadeOutCameraTransform_xAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
                fadeOutCamFrac2 = Mathf.InverseLerp(0, customFadeOutDistance, toPlayer.x);
            }
            customCameraTarget.transform.position = Globals.player.transform.position + toDrone * 0.2f * camStrengthFrac * (1 - fadeOutCamFrac) * (1 - fadeOutCamFrac2);


            if(fadeOutCamFrac>=1 || fadeOutCamFrac2 >= 1)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
        }
    }

    void Update()
    {
        stateTimer += Time.deltaTime;
        switch (myState)
        {
            case MyState.flyUp:
                {
                    UpdateFlyUp();
                }
                break;
            case MyState.flyToTransporter:
                {
                    UpdateFlyToTransporter();
                }
                break;
            case MyState.readyAtSlot:
                {
                    UpdateReadyAtSlot();
                }
                break;
            case MyState.slotIntoPlace:
                {
                    UpdateSlotIntoPlace();
                }
                break;
        }
    }
    private void LateUpdate()
    {
        UpdateCustomCamera();
    }
}
