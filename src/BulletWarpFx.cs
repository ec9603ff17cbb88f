/*
 * Places and plays particle effects where a bullet warps out or in, and deactivates its GameObject
 * once the active effect's particles have all died.
 */
using UnityEngine;

public class BulletWarpFx : MonoBehaviour {
    public ParticleSystem inParticles;
    public ParticleSystem outParticles;

    private bool _warpIn_Active = false;
    private bool _warpOut_Active = false;

    private Transform _bulletTransform;
    private float _durationIn = 0;

    public void WarpOut(Vector3 pos, Vector3 dir) {
        _warpOut_Active = true;

        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(dir);

        outParticles.Play();
    }

    public void WarpIn(Transform bulletTransform, float duration) {
        _warpIn_Active = true;
        _durationIn = duration;
        _bulletTransform = bulletTransform;

        transform.position = _bulletTransform.position;
        transform.rotation = Quaternion.LookRotation(-_bulletTransform.forward);

        inParticles.Play();
    }

    void Update() {
        // Either effect finishing disables the whole object, including any other effect still
        // playing on it.
        if (_warpIn_Active && !inParticles.IsAlive(true)) {
            _warpIn_Active = false;
            gameObject.SetActive(false);
        }

        if (_warpOut_Active && !outParticles.IsAlive(true)) {
            _warpOut_Active = false;
            gameObject.SetActive(false);
        }
    }

    void LateUpdate() {
        // For duration seconds after WarpIn, the effect follows the bullet's position and facing.
        // The countdown keeps running even when no warp-in is active.
        _durationIn -= Time.deltaTime;
        if (_warpIn_Active && _durationIn > 0) {
            transform.position = _bulletTransform.position;
            transform.rotation = Quaternion.LookRotation(_bulletTransform.forward);
        }
    }
}
