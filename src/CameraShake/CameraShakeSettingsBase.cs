/*
 * Defines camera shake presets as ScriptableObject assets that CameraShakeManager samples by
 * elapsed time. The abstract base exposes a done test, a rotation vector and a field-of-view
 * offset. The impulse and rumble classes each hold one oscillator per axis and answer these by
 * sampling each axis at the same time value. In both classes, the preset counts as done once time
 * passes the longest axis duration.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


namespace CameraShake
{
    public abstract class CameraShakeSettingsBase : ScriptableObject
    {
        public abstract class ShakeBase
        {
            public abstract float Sample(float x);
            public abstract float GetTotalDuration();
        }
        
        public abstract bool GetIsDone(float t);
        public abstract Vector3 GetRotationValues(float t);
        public abstract float GetFovValues(float t);

        /// <summary>
        /// Both subclasses override this with the largest of their axis durations, and their
        /// GetIsDone compares time with it.
        /// </summary>
        protected virtual float GetShakeDuration() { return 0; }
    }
	
    [CreateAssetMenu(fileName = "New CameraShakeImpulse",
        menuName = "Universe/Camera Shake Impulse", order = 51)]
    public class CameraShakeSettingsImpulse : CameraShakeSettingsBase
    {
        [Serializable]
        public class Shake : ShakeBase
        {
            public float scale;
            public float oscillatorFrequency;
            public float oscillatorOffset;
			
            public AnimationCurve impulseCurve;
            public float duration;

            public override float Sample( float x )
            {
                // The impulse curve is read on normalised time: 0 at the start and 1 at the
                // duration.
                float impulse = impulseCurve.Evaluate(x/duration);
                // Taking the log of x+1 slows the oscillation as time grows. At x 0 the phase is
                // just the offset, and with frequency 1 the first full cycle ends only when x
                // reaches e−1, about 1.72.
                return Mathf.Sin( ( Mathf.Log(x+1) * oscillatorFrequency + oscillatorOffset ) * 2 * Mathf.PI ) * impulse * scale;
            }

            public override float GetTotalDuration()
            {
                return duration;
            }
        }

        public Shake fov;
        public Shake x;
        public Shake y;
        public Shake z;

        protected override float GetShakeDuration()
        {
            // Starts at 0 and keeps the largest of the four axis durations; the fov axis counts
            // here too.
            float duration = 0;
            if( x.GetTotalDuration() > duration )
                duration = x.GetTotalDuration();
            if( y.GetTotalDuration() > duration )
                duration = y.GetTotalDuration();
            if( z.GetTotalDuration() > duration )
                duration = z.GetTotalDuration();
            if( fov.GetTotalDuration() > duration )
                duration = fov.GetTotalDuration();
            return duration;
        }

        public override bool GetIsDone( float t )
        {
            // The comparison is strict, so at t equal to the duration the shake is still sampled.
            return t > GetShakeDuration();
        }

        public override Vector3 GetRotationValues( float t )
        {
            return new Vector3( x.Sample( t ), y.Sample( t ), z.Sample( t ) );
        }

        public override float GetFovValues( float t )
        {
            return fov.Sample( t );
        }
    }
	
    [CreateAssetMenuAttribute(fileName = "New CameraShakeRumble",
        menuName = "Universe/Camera Shake Rumble", order = 51)]
    public class CameraShakeSettingsRumble : CameraShakeSettingsBase
    {
        [Serializable]
        public class Rumble : ShakeBase
        {
            [FormerlySerializedAs("amount")] public float scale;
            public float oscillatorFrequency;
            public float oscillatorOffset;
            
            public float fadeInDuration;
            public float duration;
            public float fadeOutDuration;

            private float _rumbleTime;
            
            public override float Sample( float time )
            {
              // Stores the time for Envelope to read, so Envelope gives a current value only after
              // this assignment.
              _rumbleTime = time;
              return Mathf.Sin((time * oscillatorFrequency + oscillatorOffset) * Mathf.PI * 2) * Envelope() * scale;
            }
            
            private float Envelope()
            {
              // Example with fade in 0.5, duration 2 and fade out 1: t 0.25 gives 0.5, t 1 gives
              // 1, t 2.5 gives 0.5, and from t 3 on the result is 0. The hold ends at duration
              // measured from time 0, not from the end of the fade-in.
              if (_rumbleTime < fadeInDuration)
              {
                return Mathf.InverseLerp(0, fadeInDuration, _rumbleTime);
              }
              else if (_rumbleTime > duration)
              {
                return Mathf.InverseLerp(duration + fadeOutDuration, duration, _rumbleTime);
              }
              else
              {
                return 1;
              }
            }

            public override float GetTotalDuration()
            {
                // Sums all three phases, and the longest axis total decides when GetIsDone turns
                // true.
                return fadeInDuration + duration + fadeOutDuration;
            }
        }


        public Rumble x;
        public Rumble y;
        public Rumble z;
        
        
        protected override float GetShakeDuration()
        {
            float duration = 0;
            if( x.GetTotalDuration() > duration )
                duration = x.GetTotalDuration();
            if( y.GetTotalDuration() > duration )
                duration = y.GetTotalDuration();
            if( z.GetTotalDuration() > duration )
                duration = z.GetTotalDuration();
            return duration;
        }

        public override bool GetIsDone(float t)
        {
            return t > GetShakeDuration();
        }
        
        public override Vector3 GetRotationValues(float t)
        {
            return new Vector3(x.Sample( t ), y.Sample( t ), z.Sample( t ));
        }

        public override float GetFovValues(float t)
        {
            // Rumbles never change the field of view.
            return 0;
        }

    }
}
