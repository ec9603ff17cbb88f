/*
 * On player entry while a key follows the player, reads whether lateGameKeyKillerFolderObject is
 * active.
 */
using UnityEngine;

public class Cloak_HintToKeyStashMusicEvent : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider && Globals.player.GetKeyFollowingPlayer() != null)
		{
			_ = this.lateGameKeyKillerFolderObject.activeSelf;
		}
	}

	public GameObject lateGameKeyKillerFolderObject;

	public AudioSourceController audMusicCue;
}
