/*
 * A trigger that slows the player while inside it and records each overlapping zone in a static
 * list shared by all zones. Leaving one zone keeps the slowdown until the list is empty. Disable
 * switches a zone off, empties the list and restores normal speed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using System.Linq;

public class DeepWaterZone : MonoBehaviour
{
	/// <summary>
	/// Shared by all zones, with entries in order of entry, so the last element is the most recent
	/// zone entered.
	/// </summary>
	public static List<DeepWaterZone> AffectingSlowDownZones = new List<DeepWaterZone>();

	public float slowDownScale = 0.5f;

	private float _moveSpeed;
	private bool _disabled;

	private void Awake()
	{
		// Each zone's Awake clears the shared list, discarding any entries left over from before.
		AffectingSlowDownZones.Clear();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (_disabled)
			return;

		if(other == Globals.player.collider)
		{
			// The Contains check stops repeated enter events from adding the zone twice.
			if (!AffectingSlowDownZones.Contains(this)) 
				AffectingSlowDownZones.Add(this);
			
			Globals.player.playerAnimation.SetDeepWater(deepWater : true, slowDownScale);
			Globals.player.SetCustomSpeedScale(slowDownScale, 0.3f);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (_disabled)
			return;

		if(other == Globals.player.collider)
		{
			if (AffectingSlowDownZones.Contains(this)) 
				AffectingSlowDownZones.Remove(this);
			
			// Normal speed returns only once no tracked zone remains.
			if(AffectingSlowDownZones.Count == 0)
			{
				Globals.player.playerAnimation.SetDeepWater(deepWater : false, slowDownScale);
				Globals.player.SetCustomSpeedScale(1f, 2f);
			}
		}
	}

	[ContextMenu("Test disable")]
	public void Disable()
	{
		_disabled = true;
		AffectingSlowDownZones.Clear();
		Globals.player.playerAnimation.SetDeepWater(deepWater: false, slowDownScale);
		Globals.player.SetCustomSpeedScale(1f, 2f);
	}
}
