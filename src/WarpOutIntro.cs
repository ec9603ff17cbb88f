/*
 * Runs a fixed-length warp-out intro. MyInit attaches an ExternalCameraBlendBoxModifier to a blend
 * box, and StartSequence then freezes the player and starts the animation and particles. Update
 * advances _timer and drives the camera angle, zoom, height offset and particle orbit from curves.
 * LateUpdate blends the player's position and rotation toward _playerBlendTarget. Once IsFinished
 * reports true and no warp is active, the component disables itself.
 */
using System;
using BitCode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class WarpOutIntro : MonoBehaviour
{

    [SerializeField] AnimationCurve _cameraAngleCurve;
    [SerializeField] AnimationCurve _cameraZoomCurve;
    [SerializeField] AnimationCurve _cameraYCurve;

    [SerializeField] ParticleSystem _particleSystem;
    [SerializeField] AnimationCurve _particlesOrbitAmountCurve;
    
    [Header("Player")]
    [SerializeField] Transform _playerBlendTarget;
    [SerializeField] AnimationCurve _playerBlendPositionCurve;
    [SerializeField] AnimationCurve _playerBlendRotationCurve;

    [SerializeField] bool _resetCameraTarget;
    [SerializeField] Transform _camTransform;

    [Header("Scene specific")]
    [SerializeField] LookAt _lookAtToDisable;
    
    ExternalCameraBlendBoxModifier _camModifier;


    float _timer;
    Vector3 _playerBlendStartPos;
    Quaternion _playerBlendStartRot;
    /// <summary>
    /// Gates Update and LateUpdate, so nothing is animated until StartSequence runs.
    /// </summary>
    public bool hasStarted { get; private set; }

    Vector3 camStartPos;

    void Start()
    {
        
    }

    /// <summary>
    /// Must run before the sequence starts, because Update writes to _camModifier on every frame.
    /// </summary>
    public void MyInit(CameraBlendBox cameraBlendBox)
    {
        _camModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        cameraBlendBox.GetComponent<CameraBlendBoxTranslateFromPivot>().AddExternalModifier(_camModifier);
    }
    public void StartSequence()
    {
        // A spare transform takes over as camera target at the current target's position. Update
        // then slides it to the player over 1 s and clears the target.
        if (_resetCameraTarget)
        {
            _camTransform.position = Globals.cameraScript.target.position;
            camStartPos = _camTransform.position;
            Globals.cameraScript.SetCameraTarget(_camTransform);
        }


        hasStarted = true;
        Globals.player.playerAnimation.PlayWarpOutIntro();
        _particleSystem.Play(true);

        Globals.player.SetCanStompUnfreeze(false);
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        _playerBlendStartPos = Globals.player.transform.position;
        _playerBlendStartRot = Globals.player.playerAnimation.transform.rotation;

        if (_lookAtToDisable)
        {
            _lookAtToDisable.isActive = false;
        }

        // Turns the player to face negative Z.
        Globals.player.SetDesiredLookAt(Globals.player.transform.position + new Vector3(0f, 0f, -1f));
    }

    void Update()
    {
        if (!hasStarted)
        {
            return;
        }

        _timer += Time.deltaTime;

        if (_resetCameraTarget && Globals.cameraScript.target == _camTransform)
        {
            // InverseLerp clamps _timer into 0..1; at 0.5 s the camera is halfway to the player.
            float t = Mathf.InverseLerp(0f, 1f, _timer);
            _camTransform.position =
                Vector3.Lerp(camStartPos, Globals.player.transform.position, t);

            if (t >= 1f)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
        }

        _camModifier.externalAngle = _cameraAngleCurve.Evaluate(_timer);
        _camModifier.externalZoom = _cameraZoomCurve.Evaluate(_timer);
        _camModifier.externalOffset = new Vector3(0, _cameraYCurve.Evaluate(_timer), 0);

        var velModule = _particleSystem.velocityOverLifetime;
        velModule.orbitalY = (ParticleSystem.MinMaxCurve) _particlesOrbitAmountCurve.Evaluate(_timer);

        if (IsFinished() && !Globals.warpManager.IsWarpActive())
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Zeroes the modifier's offsets.
    /// </summary>
    public void Reset()
    {
        _camModifier.externalAngle = 0;
        _camModifier.externalZoom = 0;
        _camModifier.externalOffset = Vector3.zero;
    }


    /// <summary>
    /// LateUpdate runs after every Update in the frame, so the blended pose is written last.
    /// </summary>
    void LateUpdate()
    {
        if (!hasStarted)
        {
            return;
        }

        Globals.player.transform.position = Vector3.Lerp(_playerBlendStartPos, _playerBlendTarget.position,
            _playerBlendPositionCurve.Evaluate(_timer));
        Globals.player.playerAnimation.transform.rotation = Quaternion.Slerp(
            _playerBlendStartRot, _playerBlendTarget.transform.rotation * Quaternion.Euler(90,0,0),
            _playerBlendRotationCurve.Evaluate(_timer));
    }


    public bool IsFinished()
    {
        if (!hasStarted)
        {
            return false;
        }

        // The sequence length is fixed at 2.33 s of _timer.
        if (_timer >= 2.33f)
        {
            return true;
        }

        return false;
    }
}
