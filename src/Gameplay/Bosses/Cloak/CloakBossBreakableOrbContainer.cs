/*
 * Drives one orb container that bobs at the water surface, cloaks when the boss dashes into it and
 * uncloaks later. Start registers for boss trigger events and records the cloak material's
 * starting color and amplitude, which Activate restores. Cloaking swaps the collider for the
 * pull-physics object and animates the cloak value toward -1; uncloaking reverses this after
 * cloakDuration. Update moves the container only vertically, using a damped velocity toward a
 * target height; horizontal motion comes only from orbiting the boss area in phase 1.
 */
namespace Gameplay.Bosses.Cloak {
    using Gameplay.Bosses.Cloak.States;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class CloakBossBreakableOrbContainer : MonoBehaviour {
        private Vector3 _gotoPosition;
        private Vector3 _moveDelta;
        public float moveForce;
        public float moveDrag;
        private float _currentMoveForce;
        public GameObject pullPhysicsLogic;
        private Orb _orb;
        private bool _isActive, _isCloaked;
        private float _timer;
        private int _wayPointIndex;
        public BossCloak cloakBoss;
        public Cloakify cloakify;
        public Collider thisCollider;
        public BossTrigger bossTrigger;
        private float _currentCloakSpeed;
        private float _breakTime;
        public float cloakDuration;
        private bool _neverUncloak;
        private Renderer _cloakRenderer;
        private float _deactivateTime;
        private Color _initialCloakColor;
        private float _initialCloakAmplitude;
        public float rotateSpeed = 2f;
        private MaterialPropertyBlock _propertyBlock;

        public void Start() {
            _isActive = true;
            pullPhysicsLogic.SetActive(false);
            _orb = GetComponentInChildren<Orb>();
            Deactivate();
            // Deactivate has already cleared _isActive, so the container starts 5 units below the
            // water surface.
            transform.position = GetSurfacePosition(transform.position);
            bossTrigger.onBossTriggerEnter += OnBossTrigger;
            _cloakRenderer = cloakify.GetComponent<Renderer>();
            _initialCloakColor = _cloakRenderer.material.GetColor("_Color");
            _initialCloakAmplitude = cloakify.amplitude;
        }

        private void OnBossTrigger(GameObject obj) {
            BossStateCloakSurfaceChase layer = obj.GetComponentInParent<BossStateCloakSurfaceChase>();
            if (layer == null) {
                return;
            }

            // Only a boss in a dashing or circle-dashing state cloaks the container. Other
            // contacts, or objects without that state in a parent, do nothing.
            if (layer.GetCurrentState() == BossStateCloakSurfaceChase.States.Dashing ||
                layer.GetCurrentState() == BossStateCloakSurfaceChase.States.CircleDashing) {
                Cloak();
            }
        }

        public void Reset() {
            pullPhysicsLogic.SetActive(false);
            _orb.gameObject.SetActive(true);
            _isCloaked = false;
        }

        private Vector3 GetSurfacePosition(Vector3 position) {
            // The target height is the water level when active and 5 units below it when inactive;
            // x and z are kept.
            return new Vector3(position.x, _isActive ? Globals.waterRipplesFx.waterHeight.position.y : Globals.waterRipplesFx.waterHeight.position.y - 5f, position.z);
        }

        public void Activate(int bossPhase, Vector3 position, bool preCloaked = false) {
            _isActive = true;
            // A pre-cloaked container has _neverUncloak set, so Update never uncloaks it until a
            // later Activate call without preCloaked.
            if (preCloaked) {
                Cloak();
                _neverUncloak = true;
            } else {
                _isCloaked = false;
                thisCollider.enabled = true;
                pullPhysicsLogic.SetActive(false);
                _orb.gameObject.SetActive(true);
                _neverUncloak = false;
                cloakify.cloakify = 0f;
            }

            _currentMoveForce = moveForce;
            transform.position = position;
            _gotoPosition = GetSurfacePosition(transform.position);
            // Restores the color and amplitude that the inactive branch of Update fades toward
            // transparent.
            _cloakRenderer.material.SetColor("_Color", _initialCloakColor);
            cloakify.amplitude = _initialCloakAmplitude;
        }

        public void Deactivate() {
            _isActive = false;
            _currentCloakSpeed = 1f;
            // Sinks 5 units from where the container is now, at half the move force. The time is
            // saved so Update can run its 2-second fade from this point.
            _gotoPosition = transform.position + Vector3.down * 5f;
            _currentMoveForce = moveForce * 0.5f;
            _deactivateTime = Time.time;
        }

        public void Cloak() {
            // Repeated calls are ignored, so _breakTime is not pushed back while the container is
            // cloaked.
            if (_isCloaked) {
                return;
            }

            pullPhysicsLogic.SetActive(true);
            thisCollider.enabled = false;
            _isCloaked = true;
            _currentCloakSpeed = 2f;
            _breakTime = Time.time;
        }

        private void Uncloak() {
            _isCloaked = false;
            thisCollider.enabled = true;
            pullPhysicsLogic.SetActive(false);
            _orb.gameObject.SetActive(true);
        }

        private void Update() {
            // Uncloaks once cloakDuration has passed since Cloak, but waits while the player is
            // carrying an orb.
            if (_isActive && !_neverUncloak && _isCloaked && Time.time > _breakTime + cloakDuration && Globals.player.GetCarriedOrb() == null) {
                Uncloak();
            }

            if (_isActive) {
                // Moves toward -1 when cloaked and 0 when not, at 2 units per second after Cloak
                // or 1 after Deactivate.
                cloakify.cloakify = Mathf.MoveTowards(cloakify.cloakify, _isCloaked ? -1 : 0, Time.deltaTime * _currentCloakSpeed);
            } else {
                // Fraction of the 2 seconds since Deactivate. Lerping from the current value by
                // this fraction makes the amplitude reach 2 and the alpha reach 0 when the
                // fraction hits 1.
                float deltaActive = Mathf.InverseLerp(_deactivateTime, _deactivateTime + 2f, Time.time);
                cloakify.amplitude = Mathf.Lerp(cloakify.amplitude, 2f, deltaActive);
                Color currentColor = _cloakRenderer.material.GetColor("_Color");
                currentColor.a = Mathf.Lerp(currentColor.a, 0f, deltaActive);
                _cloakRenderer.material.SetColor("_Color", currentColor);
            }

            // rotate around the boss area while uncloaked and in boss phase 1
            if (cloakBoss.bossPhase == 1 && !_isCloaked) {
                transform.RotateAround(cloakBoss.bossArea.anchor.position, Vector3.up, rotateSpeed * Time.deltaTime);
            }

            // The velocity gains force toward the target each frame and is then damped by
            // moveDrag. Its x and z are zeroed, so this step only ever changes height.
            Vector3 dir = (_gotoPosition - transform.position).normalized;
            _moveDelta += _currentMoveForce * dir;
            _moveDelta *= moveDrag;
            _moveDelta.x = 0f;
            _moveDelta.z = 0f;
            transform.position += _moveDelta * Time.deltaTime;
        }
    }
}
