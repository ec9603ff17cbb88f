/*
 * Plays a sound when the orb rhythm ability raises its toggle-objects event, but only while the
 * player is inside this trigger. Update subscribes to that event once, as soon as
 * Globals.orbRhythmAbility exists. The trigger callbacks keep the in-zone flag that the handler
 * checks. disableUse switches all of this off.
 */
using UnityEngine;

public class CloakToggleObjectAudioZone : MonoBehaviour
{
	public AudioSourceController audOnToggle;

	private bool _playerIsInZone;

	private bool _hookedOntoEvent;

	private SphereCollider _sphereCollider;

	[Space]
	public bool disableUse;

	private void Update()
	{
		if (disableUse) {
			return;
		}
		// Subscribing only once keeps the handler from being added again every frame.
		if (_hookedOntoEvent) {
			return;
		}
		if (Globals.orbRhythmAbility != null) {
			_hookedOntoEvent = true;
			Globals.orbRhythmAbility.toggleObjectsEvent += ToggleObjectsEvent;
		}
	}

	private void OnDestroy()
	{
		// Unsubscribes only if Update actually subscribed.
		if (Globals.orbRhythmAbility != null && _hookedOntoEvent) {
			Globals.orbRhythmAbility.toggleObjectsEvent -= ToggleObjectsEvent;
		}
	}

	private void ToggleObjectsEvent()
	{
		if (!disableUse && _playerIsInZone) {
			Audio.Play(audOnToggle, this);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!disableUse && other == Globals.player.collider) {
			_playerIsInZone = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!disableUse && other == Globals.player.collider) {
			_playerIsInZone = false;
		}
	}

	private void OnDisable()
	{
		// Resets the flag so the zone does not still count the player when it is enabled again.
		if (!disableUse) {
			_playerIsInZone = false;
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (disableUse) {
			return;
		}
		if (!_sphereCollider) {
			TryGetComponent<SphereCollider>(out _sphereCollider);
		}
		// Draws the trigger radius in the editor and caches the collider on the first draw.
		Gizmos.DrawWireSphere(transform.position, _sphereCollider.radius);
	}
}
