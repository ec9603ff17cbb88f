/*
 * Eases a float from its value at Start toward a target over a duration. Call Start once, then
 * Update every frame while isOnGoing is true, and read value.
 */
namespace AnimUtils {
    using UnityEngine;

    public class LerpWeight
    {
        private float _start;
        private float _target;
        private float _duration;

        public float value { get; private set; }
        public bool isOnGoing {get;private set;}
        public float timer {get;private set;}

        public AnimationCurve lerpCurve;

        public LerpWeight(float startValue) {
            value = startValue;
            _start = startValue;
            _target = startValue;
            lerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        public void Start(float target, float duration) {
            _target = target;
            Start(duration);
        }

        public void Start (float duration) {
            // Starting from the current value lets a restart mid-blend continue without a jump.
            _start = value;
            _duration = duration;
            timer = 0f;
            isOnGoing = true;
        }

        public void SetTarget(float target) {
            _target = target;
        }

        public void SetCurrentValue(float newValue) {
            value = newValue;
        }

        public void Update () {
            timer += Time.deltaTime;
            // SmoothStep clamps its input to 0..1, so value settles exactly on the target. With a
            // duration of 2, after 1 second t is 0.5 and value is halfway.
            float t = Mathf.SmoothStep(0f, 1f, timer / _duration);
            value = Mathf.Lerp(_start, _target, t);
            // Cleared only after timer reaches the duration, so the final frame still writes the
            // target value.
            isOnGoing = (timer < _duration);
        }
    }
}
