/*
 * Raises a hidden warp-point holder from 30 units below its scene position after an explosion,
 * while a flickering light and tinted fog are animated over the same timeline. Start records the
 * placed position, sinks the holder there and disables the light, fog and holder.
 * ExplosionHappened then turns them on, plays the drop shake and sounds, and stores a collider
 * object. Update advances one shared timer that drives the light, fog and movement curves, and
 * when the move completes it shakes, rumbles and hides that collider once.
 */
using CameraShake;
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
    public class BossTeleportAbilityMachine : MonoBehaviour
    {
        public Transform warpPointHolder;
        public BossWarpPointReveal warpPointReveal;
        [Space]
        public Light endingLight;
        public AnimationCurve lightMultiplierCurve;
        public FogVolume lightFogVolume;
        public Gradient lightFogVolumeGradient;
        public CameraShakeSettingsBase orbDropShake;
        public CameraShakeSettingsBase moveDoneShake;
        public AnimationCurve moveCurve;
        [Header("Rumble")]
        public RumbleSettings moveDoneRumble;
        [Header("Audio")]
        public AudioSourceController audCenterTileReveal;
        public AudioSourceController audOrbImpact;
        private Vector3 _warpPointHolderActivatedPosition;
        private Vector3 _warpPointDeactivatedPosition;
        private float _timer;
        private bool _isActive;
        private bool _finished = false;
        private bool _hasShaken;
        private float _lightIntensity;
        private GameObject _centerColliderObject;

        private void Start()
        {
            _warpPointHolderActivatedPosition = warpPointHolder.transform.position;
            // This lowered point is where the rise starts; Update lerps from here back to the
            // recorded position.
            _warpPointDeactivatedPosition = _warpPointHolderActivatedPosition + Vector3.down * 30f;
            warpPointHolder.transform.position = _warpPointDeactivatedPosition;
            // The inspector intensity is kept as the peak that lightMultiplierCurve scales each
            // frame.
            _lightIntensity = endingLight.intensity;
            endingLight.enabled = false;
            lightFogVolume.enabled = false;
            warpPointHolder.gameObject.SetActive(false);
        }

        public void ExplosionHappened(GameObject centerColliderObject)
        {
            _isActive = true;
            warpPointReveal.SetActiveState();
            warpPointHolder.gameObject.SetActive(true);
            endingLight.enabled = true;
            lightFogVolume.enabled = true;
            CameraShakeManager.Shake(orbDropShake);

            _centerColliderObject = centerColliderObject;

            Audio.Play(audCenterTileReveal, this);
            Audio.Play(audOrbImpact, this);
        }

        private void Update()
        {
            if (_finished)
                return;

            if (_isActive)
            {
                _timer += Time.deltaTime;
                float lightCurve = lightMultiplierCurve.Evaluate(_timer);
                // Perlin noise in 0..1 maps the last factor to 0.75..1.25, so with a curve value
                // of 1 and a stored intensity of 4 the light flickers between 3 and 5.
                endingLight.intensity =
                    _lightIntensity *
                    lightCurve *
                    (0.75f + Mathf.PerlinNoise((_timer * 15f), _timer) * 0.5f);
                
                Color col = lightFogVolumeGradient.Evaluate(_timer);
                // Alpha follows the light curve, so a curve value of 1 gives fog alpha 0.03.
                col.a = 0.03f * lightCurve;
                lightFogVolume.color = col;
                
                float curve = moveCurve.Evaluate(_timer);
                warpPointHolder.transform.position = Vector3.Lerp(_warpPointDeactivatedPosition, _warpPointHolderActivatedPosition, curve);

                // The move counts as done only once moveCurve reaches 1, and _hasShaken keeps the
                // shake, rumble and collider change to a single frame.
                if (!_hasShaken && curve >= 1)
                {
                    CameraShakeManager.Shake(moveDoneShake);
                    RumbleManager.Rumble(moveDoneRumble, gameObject, false);
                    // This needs the object passed to ExplosionHappened, which has run because
                    // _isActive is set there.
                    _centerColliderObject.SetActive(false);
                    _hasShaken = true;
                }

                if (_timer > 7.5f) 
                    _finished = false;
            }
        }
    }
}
