/*
 * Applies every active camera shake to the camera once per frame. The static Shake method wraps a
 * settings asset in a ShakeContainer and adds it to the single instance registered in Awake.
 * LateUpdate advances each container's time, drops those whose settings report done, and adds the
 * rest, scaled by their fade-out factor, onto the camera's base pitch and the initial field of
 * view. StopAllShakes starts a fade-out on each container rather than removing it, so a stopped
 * shake stays listed, with zero weight once faded, until its settings report done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CameraShake
{
    public class CameraShakeManager : MonoBehaviour
    {
        [Serializable]
        public class ShakeContainer
        {
            public CameraShakeSettingsBase shakeSettingsSettings;
            /// <summary>
            /// Seconds since the shake started, accumulated from Time.deltaTime in LateUpdate,
            /// while the fade-out uses Time.time.
            /// </summary>
            public float time;
            private float _stopDuration;
            /// <summary>
            /// A value of -1 marks a shake that has not been stopped.
            /// </summary>
            private float _stopTime = -1;

            public ShakeContainer( CameraShakeSettingsBase shakeSettingsSettings)
            {
                this.shakeSettingsSettings = shakeSettingsSettings;
                time = 0;
            }

            public float GetFadeOutValue()
            {
                if ( _stopTime >= 0 )
                {
                    // Falls linearly from 1 at the stop moment to 0 once the duration has passed,
                    // then stays clamped at 0. Example: a shake stopped at time 10 with duration 2
                    // gives 0.5 at time 11. With duration 0, InverseLerp gets equal bounds and
                    // returns 0, so the shake is muted at once.
                    return	Mathf.InverseLerp( _stopTime+_stopDuration, _stopTime, Time.time );
                }
                else
                {
                    return 1;
                }
            }

            public void StopShake(float duration = 1.0f)
            {
                _stopTime = Time.time;
                _stopDuration = duration;
            }
        }

        public List<ShakeContainer> shakes = new List<ShakeContainer>();

        /// <summary>
        /// Set in Awake. Shake and StopAllShakes use it directly, while GetShakes falls back to a
        /// new empty list when it is missing.
        /// </summary>
        private static CameraShakeManager _instance;
        public static void Shake( CameraShakeSettingsBase cameraShakeSettings )
        {
            if ( cameraShakeSettings == null )
                return;
            _instance.shakes.Add( new ShakeContainer( cameraShakeSettings ) );
        }

        public static void StopAllShakes( float fadeOutDuration = 1.0f )
        {
            foreach (var shake in _instance.shakes)
            {
                shake.StopShake(fadeOutDuration);
            }
        }

        private CameraScript _cameraScript;
        private Camera _camera;
        private float _initialFov;
        private void Awake()
        {
            _instance = this;
        }
        void Start()
        {
            _cameraScript = Globals.cameraScript;
            _camera = _cameraScript.GetComponent<Camera>();
            // Captured once here; while shakes run, the field of view is overwritten with this
            // value plus the offsets.
            _initialFov = _camera.GetComponent<CompositorParams>().fieldOfView;
        }

        void LateUpdate()
        {
            // With no shakes, the camera rotation and field of view are left untouched.
            if ( shakes.Count == 0 )
                return;

            // Offsets are added to the camera script's current pitch, so the shake rides on top of
            // it.
            Vector3 pos = new Vector3(_cameraScript.GetCurrentAngle(),0,0);
            float fov = _initialFov;

            // Reverse order lets Remove shrink the list during the loop.
            for ( int s = shakes.Count-1; s >=0; s-- )
            {
                var shake = shakes[s];
                shake.time += Time.deltaTime;

                if ( shake.shakeSettingsSettings.GetIsDone( shake.time ) )
                {
                    // A shake that reports done contributes nothing on the frame it is removed.
                    shakes.Remove( shake );
                    if ( shakes.Count == 0 )
                    {
                        _cameraScript.transform.localRotation = Quaternion.Euler( new Vector3(_cameraScript.GetCurrentAngle(),0,0) );
                    }
                    continue;
                }

                pos += shake.shakeSettingsSettings.GetRotationValues( shake.time ) * shake.GetFadeOutValue();
                fov += shake.shakeSettingsSettings.GetFovValues( shake.time ) * shake.GetFadeOutValue();
            }
            _cameraScript.transform.localRotation = Quaternion.Euler( pos );
            // On the frame the last shake is removed, the loop adds nothing, so this writes back
            // the initial value.
            _camera.GetComponent<CompositorParams>().fieldOfView = fov;
        }

        public static List<ShakeContainer> GetShakes()
        {
            if( _instance == null )
                return new List<ShakeContainer>();
            return _instance.shakes;
        }
    }
}
