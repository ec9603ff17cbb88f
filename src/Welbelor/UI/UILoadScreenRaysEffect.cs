using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welbelor.UI
{
    /// <summary>
    /// Builds _rayCount rays spaced evenly round a circle and waves their rotation and width each
    /// frame.
    /// </summary>
    public class UILoadScreenRaysEffect : MonoBehaviour
    {
        [SerializeField] private GameObject _rayPrefab;
        [SerializeField] private RectTransform _raysRoot;
        [SerializeField] private int _rayCount;
        [SerializeField] private float _amplitude;
        
        [SerializeField,Min(0)] private float _scaleMin = 0.5f;
        [SerializeField] private float _scaleFreq1 = 1f;
        [SerializeField] private float _scaleFreq2 = 1.73f;
        [SerializeField] private float _scaleSpeed = 0.3f;
        [SerializeField] private float _scaleVariation = 1f; // How much each ray should have a different variation
        [Space, SerializeField] private float _scaleAmplitude;
        [Space, SerializeField] private bool _refresh;

        private List<Transform> _rays = new List<Transform>();
        /// <summary>
        /// This variation is a vertical offset to the wave, so the rays don't have the same scale pattern
        /// </summary>
        private float[] _variation;
        private const float TWO_PI = 2 * Mathf.PI;
        /// <summary>
        /// Timer control to make waves
        /// </summary>
        private float _timer = 0f;

        private void Start()
        {
            GenerateRays();
        }

        private void GenerateRays()
        {
            //Clear if need to clear old references (for editing it on play mode, mainly)
            for (int i = _raysRoot.childCount - 1; i >= 0; i--)
                Destroy(_raysRoot.GetChild(i)
                    .gameObject); //need to destroy it first, as the reference _rays are on edit mode too

            _rays.Clear();
            _rays.Capacity = _rayCount;

            // Angle between neighbours, e.g. 12 rays gives 30 degrees; _rayCount zero divides by
            // zero here.
            float startAngle = 360f / _rayCount;

            for (int i = 0; i < _rayCount; i++)
            {
                //the gameobject with the root rotation
                var go = Instantiate(_rayPrefab, _raysRoot);
                // The outer object holds the fixed angle; the child in _rays takes the wave, so
                // the prefab must have a child.
                go.transform.localRotation = Quaternion.Euler(0f, 0f, i * startAngle);
                //the inner gameobject that will have the rotations on it
                _rays.Add(go.transform.GetChild(0));
            }

            _variation = new float[_rayCount];
            for (int i = 0; i < _rayCount; i++)
            {
                // A random per-ray factor in 0 to 1 shrinking the scale amplitude by up to
                // _scaleVariation.
                _variation[i] = UnityEngine.Random.Range(0f, 1f);
            }
        }

        private void Update()
        {
            // Setting _refresh in the inspector rebuilds rays during play.
            if (_refresh)
            {
                GenerateRays();
                _refresh = false;
            }

            // Unscaled time keeps the rays moving on a paused loading screen.
            _timer += Time.unscaledDeltaTime;

            //Waves pattern on rotation
            for (int i = 0; i < _rays.Count; i++)
            {
                Transform ray = _rays[i];
                // A phase step of 0.05 per ray makes the wave travel round the circle.
                var v = i * 0.05f;
                var rotationvalue = Mathf.Sin(_timer + v);
                ray.localRotation = Quaternion.Euler(0f, 0f, rotationvalue * _amplitude);

                //Waves pattern on local scale
                float value = FastSin(_timer * _scaleSpeed + v) / 2f + 1f
                              + FastSin(_scaleFreq1 + v)
                              + FastSin(_scaleFreq2 + v + 7.73f);
                // Width is _scaleMin plus a wave-driven share of _scaleAmplitude reduced by the
                // ray's variation.
                value = _scaleMin + ((value / 2f + 1f) / 2f) * _scaleAmplitude * (1-_scaleVariation * _variation[i]);
                Vector3 scale = ray.localScale;
                scale.x = value;
                ray.localScale = scale;
            }
        }

        //This one will approximate Sin(x).
        private static float FastSin(float x)
        {
            //Overflow
            if (x >= 0)
                x = x % TWO_PI - Mathf.PI;
            else
                x = -(-x % TWO_PI - Mathf.PI);

            // Parabola 4/pi x minus 4/pi squared x|x| matching sine at 0, pi/2 and pi, with error
            // of a few hundredths between.
            return -(1.2732395f * x + -0.4052847f * x * (x < 0 ? -x : x));
        }
    }
}
