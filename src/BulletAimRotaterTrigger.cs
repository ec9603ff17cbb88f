/*
 * Flashes a renderer white and fades it back when the player, carrying an unlocked bullet-ability
 * orb, passes through this trigger from one side to the other. Entry records which side of the
 * forward axis the player came from. Exit compares that with the side they leave on, and Update
 * runs the fade.
 */
using UnityEngine;

public class BulletAimRotaterTrigger : MonoBehaviour
{
    public Renderer myRenderer;

    private Material _materialInstance;
    private Color _startColor;
    private Vector3 _dirToPlayerWhenEnter;
    private bool _newAimSet;
    private float _blinkTimer;
    private Transform _transform;

    private void Start()
    {
        _transform = transform;
        // Cloned so colour changes affect only this renderer and not others sharing the material.
        _materialInstance = new Material(myRenderer.sharedMaterial);
        myRenderer.sharedMaterial = _materialInstance;
        _startColor = _materialInstance.color;
    }

    private bool CarriesBulletAbilityOrb()
    {
        return Globals.player.GetCarriedOrb() && Globals.player.GetCarriedOrb().IsAbilityUnlocked() && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet;
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider && CarriesBulletAbilityOrb())
        {
            Vector3 dirToPlayer = (Globals.player.transform.position - _transform.position).normalized.Flattened();
            Vector3 forwardDir = _transform.forward;
            // Stores forward or backward, whichever points to the side the player entered from.
            _dirToPlayerWhenEnter = Vector3.Dot(dirToPlayer, forwardDir) > 0 ? forwardDir : -forwardDir;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider && CarriesBulletAbilityOrb())
        {
            Vector3 dirToPlayer = (Globals.player.transform.position - transform.position).normalized.Flattened();
            // A negative dot means the player left on the opposite side, so it crossed through.
            if (Vector3.Dot(_dirToPlayerWhenEnter, dirToPlayer) < 0)
            {
                _newAimSet = true;
                _blinkTimer = 0f;
            }
        }
    }

    private void Update()
    {
        if (_newAimSet)
        {
            // Doubling the time makes the fade from white back to the start colour take half a
            // second.
            _blinkTimer += Time.deltaTime * 2f;
            float pct = Mathf.InverseLerp(0f, 1f, _blinkTimer);
            _materialInstance.color = Color.Lerp(Color.white, _startColor, pct);
            if (pct >= 1f)
            {
                _newAimSet = false;
            }
        }
    }
}
