/*
 * A balloon or crystal that, once hit, animates for explodeDelay seconds and then explodes: it
 * hides itself, shows bulletField, plays particles and arms every instance within explodeDistance.
 * Start subscribes OnBulletHit to the target's OnBulletImpact. OnBulletHit arms a timer that
 * Update advances; crossing the delay calls Explode. _hasExploded makes both the explosion and
 * later hits one-time.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay
{
    public class BulletFieldExplodable : MonoBehaviour
    {
        public GameObject bulletField;
        [FormerlySerializedAs("initialGameObject")]
        public GameObject balloonGameObject;

        public ParticleSystem particleSystem;

        public float explodeDelay;

        public Renderer balloonRenderer;
        public Color balloonInitialColor, balloonBurstColor;
        public float explodeDistance;

        public BulletAbilityBulletTarget bulletAbilityBulletTarget;

        public GameObject beforeExplosion;

        [Header("--- Crystal ---")]
        public bool crystal = false;
        public AnimationCurve heightCurve;
        public AnimationCurve rotateCurve;

        bool _shouldExplode, _hasExploded;

        float _timer;

        MaterialPropertyBlock _materialPropertyBlock;

        Vector3 _balloonInitialScale;

        BulletFieldExplodable[] _allBulletFields;

        Vector3 originalPos;

        void Start()
        {
            // The instance list is built once, so instances created or activated after this Start
            // are not included.
            if (_allBulletFields == null || _allBulletFields.Length == 0)
                _allBulletFields = FindObjectsOfType<BulletFieldExplodable>();

            bulletField.SetActive(false);
            balloonGameObject.SetActive(true);
            originalPos = balloonGameObject.transform.position;

            _materialPropertyBlock = new MaterialPropertyBlock();
            // Reads the renderer's current block so its existing per-renderer values are kept when
            // the color is set later.
            balloonRenderer.GetPropertyBlock(_materialPropertyBlock);

            _balloonInitialScale = balloonGameObject.transform.localScale;

            bulletAbilityBulletTarget.OnBulletImpact += OnBulletHit;
            // For crystals, the inspector start color is replaced by the _BaseColor already
            // applied, taken from the block if set there, else from the shared material.
            if (crystal)
                balloonInitialColor = _materialPropertyBlock.HasColor("_BaseColor")
                    ? _materialPropertyBlock.GetColor("_BaseColor")
                    : balloonRenderer.sharedMaterial.GetColor("_BaseColor");
        }

        public void OnBulletHit(Bullet bullet)
        {
            if (_hasExploded) return;

            // A hit during the countdown resets _timer to 0, so repeated hits, including chained
            // ones, push the explosion back.
            _shouldExplode = true;

            _timer = 0;
        }

        void Update()
        {
            if (_hasExploded) return;

            if (_shouldExplode)
            {
                _timer += Time.deltaTime;

                if (crystal)
                {
                    // Crystals reach the burst color at 80% of the delay. With explodeDelay 1, t =
                    // _timer / 0.8 reaches 1 at 0.8 s, and Color.Lerp clamps after that.
                    _materialPropertyBlock.SetColor("_BaseColor", Color.Lerp(balloonInitialColor, balloonBurstColor, (_timer / (explodeDelay * .8f))));
                    balloonRenderer.SetPropertyBlock(_materialPropertyBlock);

                    Vector3 pos = originalPos;
                    // The curve is evaluated in seconds, not in a 0–1 fraction, and offsets height
                    // from the position saved in Start.
                    pos.y = pos.y + heightCurve.Evaluate(_timer);
                    balloonGameObject.transform.position = pos;

                    // rotateCurve supplies degrees per second about Y.
                    balloonGameObject.transform.Rotate(0, rotateCurve.Evaluate(_timer) * Time.deltaTime, 0);
                    
                }
                else
                {
                    _materialPropertyBlock.SetColor("_BaseColor", Color.Lerp(balloonInitialColor, balloonBurstColor, _timer / explodeDelay));
                    balloonRenderer.SetPropertyBlock(_materialPropertyBlock);

                    // Grows to 1.25 times the start scale over the delay. With a delay of 2 and a
                    // timer of 1, the scale is 1.125 times.
                    balloonGameObject.transform.localScale = Vector3.Lerp(_balloonInitialScale, _balloonInitialScale * 1.25f, _timer / explodeDelay);
                }

                if (_timer > explodeDelay)
                    Explode();
            }
        }

        void Explode()
        {
            particleSystem.Play();
            bulletField.SetActive(true);
            balloonGameObject.SetActive(false);
            if (beforeExplosion)
                beforeExplosion.SetActive(false);
            // This is set before the loop, so this instance's own entry (distance 0) and already
            // exploded neighbours return early in OnBulletHit.
            _hasExploded = true;

            foreach (var target in _allBulletFields)
            {
                // Neighbours are only armed, not exploded, so a chain spreads one explodeDelay per
                // step. Distance is measured between the component transforms, not the balloons.
                if (Vector3.Distance(transform.position, target.transform.position) < explodeDistance)
                    target.OnBulletHit(null);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, explodeDistance);
        }
    }
}
