/*
 * Moves a spawned leech in a straight line at moveSpeed and destroys it after lifeTime. When it
 * touches the player or the player's orb, it hits any carried orb, sticks to the player and, once
 * it has attached, is destroyed lifeTime seconds later.
 */
namespace Gameplay.Bosses.Cloak {
    using UnityEngine;

    public class CloakBossLeech : MonoBehaviour {
        public float rotateSpeed;
        public float moveSpeed = 1f;
        public float moveAcceleration;
        public float lifeTime;
        private float _timer;
        private Vector3 _moveDelta;
        public LayerMask playerLayer;
        private bool _attached;

        public void Shoot(Vector3 direction) {
            Vector3 shootDirection = direction;
            transform.rotation = Quaternion.LookRotation(shootDirection, Vector3.up);
            _moveDelta = new Vector3(_moveDelta.x, 0f, _moveDelta.z);
            _moveDelta = shootDirection * moveSpeed;
            Debug.DrawLine(transform.position, transform.position + direction * 10f, Color.yellow, 1f);
        }

        private void Update() {
            _timer += Time.deltaTime;
            if (_timer > lifeTime) {
                Destroy(gameObject);
                return;
            }

            if (_attached) {
                return;
            }

            transform.position += _moveDelta * Time.deltaTime;
        }

        /// <summary>
        /// Removing the Rigidbody and Collider lets the leech ride on the player without further
        /// collisions. The reset timer makes it stay attached for one more lifeTime.
        /// </summary>
        private void OnCollisionEnter(Collision other) {
            if (_attached) {
                return;
            }

            if (other.collider == Globals.player.collider || other.collider == Globals.player.orb_collider) {
                // The carried orb takes the hit only when the player carries one.
                var carriedOrb = Globals.player.GetCarriedOrb();
                if (carriedOrb != null) {
                    carriedOrb.GetComponentInChildren<WaterThruster>().TakeHit(_moveDelta.normalized, transform.position);
                }
                transform.SetParent(Globals.player.transform);
                _timer = 0f;
                _attached = true;
                Destroy(GetComponent<Rigidbody>());
                Destroy(GetComponent<Collider>());
            }
        }
    }
}
