/*
 * Each frame, moves the listed objects to the "Default" layer while the player carries an orb, and
 * back to "Avoid" when the player does not. avoidActive records which layer was last applied, so
 * the loops run only when the carried state changes.
 */
using UnityEngine;

public class EnableAvoidWhenNotCarryingOrb : MonoBehaviour
{
	public GameObject[] collider_gameObjects;
	/// <summary>
	/// Starts true, so layers are first changed when an orb is picked up.
	/// </summary>
	bool avoidActive = true;

	private int _defaultLayer;
	private int _avoidLayer;

	void Start()
	{
		_defaultLayer = LayerMask.NameToLayer("Default");
		_avoidLayer = LayerMask.NameToLayer("Avoid");
	}

	// Update is called once per frame
	void Update()
	{

		if (avoidActive && Globals.player.GetCarriedOrb() != null)
		{
			avoidActive = false;
			for (int i = 0; i < collider_gameObjects.Length; i++)
			{
				collider_gameObjects[i].layer = _defaultLayer;
			}
		}

		if (!avoidActive && Globals.player.GetCarriedOrb() == null)
		{
			avoidActive = true;
			for (int i = 0; i < collider_gameObjects.Length; i++)
			{
				collider_gameObjects[i].layer = _avoidLayer;
			}
		}
	}
} 
