/*
 * Plays a cloak or uncloak sound for one CloakToggleObject while the player is inside its area.
 * Update polls the object's inside state; on entry it registers the object with the global cloak
 * audio and subscribes to cloakedEvent, and it undoes both on exit. A sound plays once when the
 * player, carrying a cloak orb, begins a stomp, and on each toggle that happens while not
 * stomping; the clip follows the object's current cloaked state.
 */
using System;
using BitCode;
using UnityEngine;
using Random = UnityEngine.Random;

public class CloakToggleObjectAudio : MonoBehaviour
{
	public CloakToggleObject cloakToggleObject;
	
	public AudioSourceController audOnPlayerCloak;
	public AudioSourceController audOnPlayerUnCloak;
	
	private bool _isStomping;
	private bool _toggleStartedByPlayer;

	private bool _playerInside;

	private AudioGlobalCloak globalCloak;
	private void Start()
	{
		if (AudioGlobals.instance != null)
		{
			globalCloak = AudioGlobals.instance.gameObject.GetComponent<AudioGlobalCloak>();
		}
	}

	void Update()
	{
		SetPlayerInsideState(cloakToggleObject.IsPlayerInside());
		
		if (_playerInside)
		{
			if (Globals.player.GetCarriedOrb() != null)
			{
				if (Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Cloak)
				{
					CheckPlayerIsStomping();
				}
			}
		}
	}

	/// <summary>
	/// Acts only on changes, so subscribing and unsubscribing stay paired and never stack.
	/// </summary>
	void SetPlayerInsideState(bool state)
	{
		if (state == _playerInside)
			return;

		_playerInside = state;

		if (globalCloak != null)
		{
			if (_playerInside)
			{
				globalCloak.SetPlayerCloakBlock(cloakToggleObject);
			}
			else
			{
				globalCloak.RemovePlayerCloakBlock(cloakToggleObject);
			}
		}

		if (state)
			cloakToggleObject.cloakedEvent += CloakToggleObjectOncloakedEvent;
		else
			cloakToggleObject.cloakedEvent -= CloakToggleObjectOncloakedEvent;
	}
	
	void CloakToggleObjectOncloakedEvent(bool state)
	{
		if (!_isStomping)
		{
			PlayerCloakAudio();
		}
	}

	void CheckPlayerIsStomping()
	{
		if (Globals.player.IsStomping() == _isStomping)
			return;

		_isStomping = Globals.player.IsStomping();
		if (_isStomping)
		{
			PlayerCloakAudio();
		}
	}

	void PlayerCloakAudio()
	{
		if (audOnPlayerCloak == null || audOnPlayerUnCloak == null)
			return;

		Audio.Play(cloakToggleObject.IsCloaked() ? audOnPlayerCloak : audOnPlayerUnCloak, this);
	}
}
