/*
 * Switches the teleport boss fight's camera between one settings object per phase, using the base
 * class's HandleCamTransition. Init binds each phase's settings to the boss and the arena centre
 * before the base class initialises. Each Transition method first clears any queued transition, so
 * an explicit request replaces whatever was waiting.
 */
using System;
using AnimationCurveClamped;
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
  public class BossTeleportCameraHandler : BossCameraHandlerBase
  {
    /// <summary>
    /// Tutorial camera settings whose zoom eases toward a target set from outside.
    /// </summary>
    [Serializable]
    public class TutorialCameraSettings : CameraStateSettings
    {
      private float _currentCameraZoomTarget = 0;

      private float _currentZoomValue;
      public void SetZoom(float zoomVal)
      {
        _currentCameraZoomTarget = zoomVal;
      }

      public override float CameraZoom()
      {
        // Each call moves the zoom a Time.deltaTime share of the remaining gap, starting from 0
        // (at 60 fps about 1.7% per call). Because the value is kept between calls, calling it
        // more than once per frame speeds up the easing.
        return _currentZoomValue = Mathf.LerpUnclamped(_currentZoomValue, _currentCameraZoomTarget, Time.deltaTime);
      }
    }
    
    public CameraStateSettings battleCameraSettings;
    public CameraStateSettings bombLaunchedCameraSettings;
    public CameraStateSettings explodeCameraSettings;
    public CameraStateSettings initialCameraSettings;
    public TutorialCameraSettings tutorialCameraSettings;
    public CameraStateSettings bossIntroCameraSettings;

    public override void Init()
    {
      // Each settings object needs the boss and the arena centre before base.Init runs.
      battleCameraSettings.Init(bossTransform, arenaCenter);
      explodeCameraSettings.Init(bossTransform, arenaCenter);
      initialCameraSettings.Init(bossTransform, arenaCenter);
      tutorialCameraSettings.Init(bossTransform, arenaCenter);
      bossIntroCameraSettings.Init(bossTransform, arenaCenter);
      bombLaunchedCameraSettings.Init(bossTransform, arenaCenter);
      base.Init();
    }

    public void TransitionToExplodeCam(float transitionSpeed)
    {
      _queuedTransition = null;
      HandleCamTransition(explodeCameraSettings, transitionSpeed);
    }

    public void TransitionToBattleCam(float transitionSpeed = 3f)
    {
      _queuedTransition = null;
      HandleCamTransition(battleCameraSettings, transitionSpeed);
    }

    public void TempTransitionToInitialCam(float transitionSpeed = 3f)
    {
      _queuedTransition = null;
      print("initial camera");
      HandleCamTransition( initialCameraSettings, transitionSpeed);
    }

    public void TransitionToBossIntro( float transitionSpeed = 6f )
    {
      _queuedTransition = null;
      HandleCamTransition( bossIntroCameraSettings, transitionSpeed );
    }
    
    public void TransitionToBombLaunched( float transitionSpeed = 3f )
    {
      _queuedTransition = null;
      HandleCamTransition( bombLaunchedCameraSettings, transitionSpeed );
    }

    public void DisableBossCamera()
    {
      _queuedTransition = null;
      // Hands control to the base class's finalCameraSettings at a fixed speed of 7.
      HandleCamTransition(finalCameraSettings, 7);
    }
  }
}
