/*
 * Animates a bubble that rises from the shooter to shootHeight and then fires a fan of leeches
 * toward the player. DoShootLeech detaches the bubble and starts the Ascending state. Shooting
 * fires 0.25 s after the rise ends, hides the bubble and moves to Used, where it stays until
 * Reload returns the shooter to Idle with the bubble reattached. The shared timer is reset on each
 * transition, and Idle pins it to zero.
 */
namespace Gameplay.Bosses.Cloak {
    using System;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class CloakBossLeechShooter : MonoBehaviour {
        public CloakBossLeech leech;
        private float _timer;
        public float spread = 90f;
        public int shots = 4;
        public float shootHeight;
        public float waterLevel;
        public Transform nozzle;
        private float _ascendDelay;

        private CloakBossLeechShooter.States _currentState;
        public enum States {
            Idle,
            Ascending,
            Shooting,
            Used,
        }

        [FormerlySerializedAs("_ascendDuration")]
        public float ascendDuration;
        private Vector3 startPosition;
        private Vector3 shootPosition;

        private Renderer _renderer;

        public AnimationCurve ascendCurve;

        public GameObject bubbleObject;

        /// <summary>
        /// Looks up the bubble's renderer on first use and caches it.
        /// </summary>
        private Renderer Renderer {
            get {
                if (_renderer == null) {
                    _renderer = bubbleObject.GetComponent<Renderer>();
                }

                return _renderer;
            }
        }

        public void Activate() {
            bubbleObject.transform.SetParent(transform);
            bubbleObject.transform.localPosition = Vector3.zero;
            Renderer.enabled = true;
        }

        public void DeActivate() {
            bubbleObject.transform.SetParent(transform);
            Renderer.enabled = false;
        }

        /// <summary>
        /// The bubble rises in world space to shootHeight directly above the shooter's current
        /// position.
        /// </summary>
        public void DoShootLeech(float delay = 1f) {
            bubbleObject.transform.SetParent(null, true);
            startPosition = transform.position;
            shootPosition = new Vector3(startPosition.x, shootHeight, startPosition.z);
            _timer = 0f;

            _currentState = States.Ascending;
        }

        public void Reload() {
            _currentState = States.Idle;
            bubbleObject.transform.SetParent(transform);
            bubbleObject.transform.localPosition = Vector3.zero;
            bubbleObject.transform.localRotation = Quaternion.identity;
            Renderer.enabled = true;
        }

        private void Update() {
            _timer += Time.deltaTime;

            switch (_currentState) {
                case States.Idle:
                    _timer = 0f;

                    break;
                case States.Ascending:
                    // The bubble reaches shootPosition once the curve reaches 1.
                    bubbleObject.transform.position = Vector3.Lerp(startPosition, shootPosition, ascendCurve.Evaluate(_timer / ascendDuration));
                    if (_timer > ascendDuration) {
                        _currentState = States.Shooting;
                        _timer = 0f;
                    }

                    break;
                case States.Shooting:
                    if (_timer > 0.25f) {
                        for (int i = 0; i < shots; i++) {
                            Vector3 direction = (Globals.player.transform.position - nozzle.transform.position).normalized;
                            direction.y = 0f;
                            float angle = Vector3.SignedAngle(Vector3.forward, direction, Vector3.up);
                            // Each leech is a new instance, and it destroys itself when its
                            // lifeTime ends.
                            CloakBossLeech bullet = Instantiate(leech, nozzle.transform.position, Quaternion.identity);
                            // Slot i is offset by spread/shots*i - spread/2. A spread of 90 with 4
                            // shots gives -45, -22.5, 0 and 22.5 degrees around the player
                            // heading.
                            float subAngle = angle + spread / shots * i - spread * 0.5f;
                            Vector3 velocity = new Vector3(Mathf.Sin(Mathf.Deg2Rad * subAngle), 0f, Mathf.Cos(Mathf.Deg2Rad * subAngle));
                            bullet.Shoot(velocity);
                        }

                        _currentState = States.Used;
                        _timer = 0f;
                        Renderer.enabled = false;
                    }

                    break;
                case States.Used:
                    bubbleObject.transform.localPosition = startPosition;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Lets callers check whether the shooter is still idle, mid-attack or used.
        /// </summary>
        public States GetCurrentState() {
            return _currentState;
        }
    }
}
