/*
 * Manages a breakable force field that breaks once on a boss impact, playing its particles and
 * hiding the field, and is restored by Reset or by SetActiveState(true).
 */
namespace Gameplay.Bosses.Cloak {
    using UnityEngine;

    public class CloakBossBreakableBase : MonoBehaviour {
        public GameObject forceField;
        public ParticleSystem breakParticles;

        protected bool _isBroken;
        protected bool _isActive;

        public virtual void Start() {
        }

        /// <summary>
        /// Ignored while already broken, so the particles play only once per break.
        /// </summary>
        public virtual void OnBossImpact() {
            if (_isBroken) {
                return;
            }

            breakParticles.Play();
            forceField.SetActive(false);
            _isBroken = true;
        }

        public virtual void Reset() {
            _isBroken = false;
            forceField.SetActive(true);
        }

        public virtual void SetActiveState(bool state) {
            if (state == _isActive) {
                return;
            }

            // Turning the state off leaves the field as it is.
            if (state) {
                forceField.SetActive(true);
                _isBroken = false;
            }
        }
    }
}
