/*
 * Runs a flag-pole puzzle hive. Each pole press is checked against requiredOrder, read forwards,
 * backwards, or cyclically from any starting entry. Once as many presses as there are poles have
 * come in, a correct sequence opens the hive and a wrong one resets the poles if reset is active.
 * Opening starts a timer that flies the amber from its start pose to above the key spawn point and
 * drives its light, camera offsets and an optional lock camera. Pole subscriptions and hiding the
 * key wait for the first Update, so AddKeyToHive must run before that frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyHiveWithAmber : UniverseBehaviour
{
    public KeyAmber amber;
    public KeySpawnPoint keySpawnPoint;
    public AnimationCurve flyCurve;
    public List<KeyHiveFlagPole> flagPoles;
    public List<int> requiredOrder;

    /// <summary>
    /// Nothing in this class changes this value, so a backwards entry is always accepted.
    /// </summary>
    bool acceptReverseOrder = true;

    public UniverseEvent soundOpen;
    public UniverseEvent soundReleaseAmber;

    public List<Renderer> chargeRings;
    public AnimationCurve chargeRingsChargeCurve;
    public CameraBlendBoxTranslateFromPivot camTranslateScript;
    public Vector3 externalCamPosOffset;
    public float externalCamZoomOffset;

    public Transform customCamLockPivot;
    public AnimationCurve customLockAnimCurve;
    public Transform customBlendOutLockCamXAxis;
    public float customBlendOutLockCamXAxis_distance;


    /// <summary>
    /// Only OpenHive changes this, and Reset does not set it back, so once the hive opens every
    /// later pole press is ignored.
    /// </summary>
    bool _isClosed = true;
    public bool cyclicPassword;
    public Animator anim;
    public LookAt extraExternalLookAtToDisableOpen;

    [System.NonSerialized]
    Universe universe;
    [System.NonSerialized]
    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    /// <summary>
    /// Holds the requiredOrder position where a cyclic run began. Reset does not clear it; the
    /// first press of the next cyclic run overwrites it.
    /// </summary>
    int _passwordIndexOffset;
    [System.NonSerialized]
    public System.Action onReset;

    bool _resetActive;
    public float amberFlyTime = 3.2f;

    Vector3 amberStartPos;
    Quaternion startRotation;

    Material chargeRingMaterialInstance;
    Color chargeRingStartColor;
    bool correctOrder = true;

    bool firstUpdate = true;
    /// <summary>
    /// The rings all share one copy of the first ring's material, so a single colour write in
    /// Update recolours every ring and the shared asset is left alone. This needs at least one
    /// ring. The amber start pose is stored before any flight moves it.
    /// </summary>
    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);

        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }        
        anim.keepAnimatorStateOnDisable = true;
        amberStartPos = amber.transform.position;
        startRotation = amber.transform.localRotation;
        chargeRingMaterialInstance = new Material(chargeRings[0].sharedMaterial);
        chargeRingStartColor = chargeRingMaterialInstance.color;
        for (var i = 0; i < chargeRings.Count; i++)
        {
            chargeRings[i].sharedMaterial = chargeRingMaterialInstance;
        }

        SceneActivator.SleepUntilScenesLoaded(this);

        _resetActive = true;
    }

    /// <summary>
    /// The material copy made in Awake belongs to this hive and is destroyed with it. The hive also
    /// deregisters from the universe it joined in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (chargeRingMaterialInstance != null)
        {
            Destroy(chargeRingMaterialInstance);
        }
        if (universe != null) { universe.RemoveKeyHive(this); }
    }

    /// <summary>
    /// Puts the hive straight into its finished look: the amber is hidden, the clamp animation on
    /// layer 1 is shown open, and every pole is told to show its finished state.
    /// </summary>
    public void SetLoad_Finished()
    {
        amber.gameObject.SetActive(false);
        anim.SetTrigger("_loadFinished");
        anim.Play("AmberClamps Open", 1);


        for (var i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].SetLoad_Finished();
        }
        if (extraExternalLookAtToDisableOpen)
        {
            extraExternalLookAtToDisableOpen.DeactivateLookAt();
        }
    }

    Key key;

    public void AddKeyToHive(Key key)
    {
        this.key = key;
        amber.AddKeyToAmber(key);
    }

    public Key GetKeyInHive()
    {
        return key;
    }

    public void SetResetActive(bool state)
    {
        _resetActive = state;
    }

    /// <summary>
    /// The amber flight ends 5.6 units above the key spawn point.
    /// </summary>
    public Vector3 GetTargetAmberPos()
    {
        return keySpawnPoint.transform.position + Vector3.up * 5.6f;
    }

    private void Start()
    {

        // Registers with the nearest universe in the parents. OnDestroy removes the hive again.
        universe = Universe.GetUniverseInParent(this);
        universe.AddKeyHive(this);


        keySpawnPoint.DontReset();
        for (var i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].SetHive(this.transform);
        }
        // The amber light starts at zero range so that it can grow during the flight.
        amber.pointLight.range = 0;

        // The modifier only exists when camTranslateScript is set, and Update checks the same
        // reference before writing to it.
        if (camTranslateScript)
        {
            externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            camTranslateScript.AddExternalModifier(externalCameraBlendBoxModifier);
        }
    }

    /// <summary>
    /// Maps a pole to its step in the solution in two lookups: first the pole's position in
    /// flagPoles, then where that position appears in requiredOrder. With flagPoles [A,B,C] and
    /// requiredOrder [2,0,1], pole A is position 0, found at requiredOrder[1], so the result is 1.
    /// A pole that is not in the list is treated as position 0. A position missing from
    /// requiredOrder gives -1.
    /// </summary>
    int GetSolutionIndex(KeyHiveFlagPole pole)
    {
        var index = 0;
        //Get the index based on the pole Iteration number
        for (var i = 0; i < flagPoles.Count; i++)
        {
            if (flagPoles[i] == pole)
            {
                index = i;
                break;
            }
        }

        //search for the pole index in the hive solution order configuration
        for (var i = 0; i < requiredOrder.Count; i++)
        {
            if (requiredOrder[i] == index)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Counts presses since the last Reset. It is compared with flagPoles.Count, not
    /// requiredOrder.Count.
    /// </summary>
    int acivationCounter;

    bool reversedOrderActive;
    /// <summary>
    /// Every press is checked, but a wrong press only clears correctOrder. The result is acted on
    /// once the counter reaches the number of poles.
    /// </summary>
    void OnPoleActivated(KeyHiveFlagPole pole)
    {
        if (!_isClosed) { return; }

        if (cyclicPassword)
        {
            if (acivationCounter == 0)
            {
                _passwordIndexOffset = GetSolutionIndex(pole);
            }

            if (acivationCounter == 1)
            {
                // Second pole of a cyclic run: if it is the entry just before the starting one in
                // requiredOrder, the player is going backwards and the reverse check below takes
                // over. Mathf.Repeat wraps the offset, e.g. offset 0 with 4 entries gives index 3.
                var index = (int)Mathf.Repeat(_passwordIndexOffset - 1, requiredOrder.Count);
                if (acceptReverseOrder)
                {
                    if (flagPoles[requiredOrder[index]] == pole)
                    {
                        reversedOrderActive = true;
                    }
                }
            }
        }

        // In a non-cyclic run, starting on the last entry of requiredOrder switches to backwards
        // checking.
        if (acceptReverseOrder)
        {
            if (!cyclicPassword)
            {
                if (acivationCounter == 0)
                {
                    if (requiredOrder.Count > 0)
                    {
                        if (pole == flagPoles[requiredOrder[requiredOrder.Count - 1]])
                        {
                            reversedOrderActive = true;
                        }
                    }
                }
            }
        }

        if (!reversedOrderActive)
        {
            // The forward check expects the entry at counter plus offset, wrapped. With 4 entries
            // and offset 2, the third press (counter 2) expects requiredOrder[0].
            var index = (int)Mathf.Repeat(acivationCounter + _passwordIndexOffset, requiredOrder.Count);

            if (requiredOrder.Count > 0)
            {
                if (pole != flagPoles[requiredOrder[index]])
                {
                    correctOrder = false;
                }
            }
        }
        else
        {
            // Backwards without wrapping: counter 0 expects the last entry. In a cyclic run it
            // steps back from the start instead; offset 1, counter 2 and 4 entries give index 3.
            var index = requiredOrder.Count - 1 - acivationCounter;
            if (cyclicPassword)
            {
                index = (int)Mathf.Repeat(_passwordIndexOffset - acivationCounter, requiredOrder.Count);
            }


            if (requiredOrder.Count > 0)
            {
                if (pole != flagPoles[requiredOrder[index]])
                {
                    correctOrder = false;
                }
            }
        }

        acivationCounter++;

        if (acivationCounter == flagPoles.Count)
        {
            // An empty requiredOrder opens the hive for any sequence of presses.
            if (requiredOrder.Count == 0 || correctOrder)
            {
                OpenHive();
            }
            else
            {
                if (_resetActive)
                {
                    Reset();
                }
            }
        }
    }

    /// <summary>
    /// Clears the press count and order flags, resets every pole and raises onReset. It does not
    /// close the hive or move the amber back.
    /// </summary>
    public void Reset()
    {
        for (var i = 0; i < flagPoles.Count; i++)
        {
            flagPoles[i].Reset();
        }
        correctOrder = true;
        reversedOrderActive = false;
        acivationCounter = 0;

        if (onReset != null) onReset();
    }

    public bool IsOpenOrOpening()
    {
        return !_isClosed;
    }

    /// <summary>
    /// Setting _openTimer to 0 starts the amber flight in Update. The lock camera only runs when
    /// customCamLockPivot is also set. The pivot is moved onto the player before the camera is
    /// retargeted to it.
    /// </summary>
    [Button]
    public void OpenHive()
    {
        {
            if (extraExternalLookAtToDisableOpen)
            {
                extraExternalLookAtToDisableOpen.DeactivateLookAt();
            }

            anim.SetTrigger("_openHive");
            _isClosed = false;
            _openTimer = 0;
            lockCamActive = true;

            if (customCamLockPivot != null)
            {
                customCamLockPivot.position = Globals.player.transform.position;
                Globals.cameraScript.SetCameraTarget(customCamLockPivot);
            }
            UniverseEvent.Trigger(soundOpen, this);

            if (AudioGlobals.instance != null)
            {
                AudioGlobals.instance.StartMusicDuckingKeyHive();
            }
        }
    }

    /// <summary>
    /// Gives 0 until 6.4 seconds after opening and 1 at 6.4 + amberFlyTime. With the default of
    /// 3.2, the flight ends at 9.6 seconds.
    /// </summary>
    public float GetAmberFlyFrac()
    {
        return Mathf.InverseLerp(6.4f, 6.4f + amberFlyTime, _openTimer);
    }

    float _openTimer;
    /// <summary>
    /// lockCamFrac climbs at 0.3 per second, about 3.3 seconds to full, and falls at 1.75 per
    /// second once the lock ends or the amber explodes. The pivot is pushed from the player toward
    /// the amber on the player's height, up to 5 units when the amber is 25 or more units away. For
    /// example, 10 units away gives 2 units, scaled by the curve and by blendOut.
    /// </summary>
    void UpdateLockCam()
    {
        if (amber.IsExploding())
        {
            exploded = true;
        }

        if (lockCamActive && !exploded)
        {
            lockCamFrac = Mathf.MoveTowards(lockCamFrac, 1, Time.deltaTime * 0.3f);
        }
        else
        {
            lockCamFrac = Mathf.MoveTowards(lockCamFrac, 0, Time.deltaTime * 1.75f);
        }
        var target = customLockAnimCurve.Evaluate(lockCamFrac);
        var amberPos = amber.transform.position;
        amberPos.y = Globals.player.transform.position.y;
        var dir = amberPos - Globals.player.transform.position;

        var dirMagFrac = Mathf.Lerp(0, 5, Mathf.InverseLerp(0, 25, dir.magnitude));
        var blendOut = 1f;
        if (customBlendOutLockCamXAxis)
        {
            var localPos = customBlendOutLockCamXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
            // blendOut is 1 when the player's local x is at 1 and 0 at the configured distance. At
            // zero or below, the camera is handed back.
            blendOut = Mathf.InverseLerp(customBlendOutLockCamXAxis_distance, 1, localPos.x);
            if (blendOut <= 0)
            {
                lockCamActive = false;
                Globals.cameraScript.SetCameraTarget(null);
            }
        }

        customCamLockPivot.transform.position = Globals.player.transform.position + dir.normalized * dirMagFrac * target * blendOut;
        if (exploded && lockCamFrac <= 0)
        {
            lockCamActive = false;
            Globals.cameraScript.SetCameraTarget(null);
        }
    }

    bool lockCamActive;
    private void Update()
    {
        // Pole events are hooked up here, and the key is hidden here, which fails if AddKeyToHive
        // has not supplied a key yet.
        if (firstUpdate)
        {
            for (var i = 0; i < flagPoles.Count; i++)
            {
                flagPoles[i].poleActivated += OnPoleActivated;
            }
            key.gameObject.SetActive(false);
            firstUpdate = false;
        }
        if (customCamLockPivot && lockCamActive)
        {
            UpdateLockCam();
        }

        // Once the amber reaches the spawn point its position, light and camera offsets stay at
        // their final values; the charge-ring colour below keeps following the charge.
        if (!_isClosed && !amberAtSpawnPoint)
        {
            _openTimer += Time.deltaTime;

            var frac = GetAmberFlyFrac();
            amber.amberWobble.frac = frac;
            // The raw fraction drives the wobble. The curved fraction drives the light, position,
            // rotation and camera offsets.
            frac = flyCurve.Evaluate(frac);
            amber.pointLight.range = Mathf.Lerp(0, amber.GetPointLightStartRange(), frac);

            amber.pointLight.transform.position = amber.transform.position + Vector3.down * Mathf.Lerp(0, 3, frac);

            // The release animation, pulsing and sound fire once, on the first frame the curved
            // fraction rises above zero.
            if (!amberReleased && frac > 0)
            {
                amberReleased = true;
                anim.SetTrigger("_releaseAmber");
                amber.ActivatePulsing();
                UniverseEvent.Trigger(soundReleaseAmber, this);
            }

            if (!amberAtSpawnPoint)
            {
                if (frac >= 1)
                {
                    amberAtSpawnPoint = true;
                    amber.ReadyToCharge();
                    keySpawnPoint.AddAmberToSpawnPoint(amber);
                }
            }

            var target = GetTargetAmberPos();
            // amberCurvePos bends the path. The intermediate target starts at that transform's
            // horizontal position, at the final height, and slides to the real target. Lerping
            // from the start pose toward this moving target traces a curve.
            if (amberCurvePos)
            {
                var pos = amberCurvePos.position;
                pos.y = target.y;
                target = Vector3.Lerp(pos, target, Mathf.InverseLerp(0, 1, frac));
            }

            var newPos = Vector3.Lerp(amberStartPos, target, frac);
            amber.transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.identity, frac);
            amber.transform.position = newPos;

            if (camTranslateScript)
            {
                var f = frac;
                externalCameraBlendBoxModifier.externalOffset = externalCamPosOffset * f;
                externalCameraBlendBoxModifier.externalZoom = externalCamZoomOffset * f;
            }
        }

        // This runs every frame, even while closed, so the rings follow the amber's charge at all
        // times.
        chargeRingMaterialInstance.color = Color.Lerp(chargeRingStartColor, Color.white, chargeRingsChargeCurve.Evaluate(amber.GetChargeFrac()));
    }

    public Transform amberCurvePos;
    bool amberReleased;
    bool amberAtSpawnPoint;

    bool exploded;

    float lockCamFrac;
}
