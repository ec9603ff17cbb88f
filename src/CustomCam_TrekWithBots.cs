/*
 * Scripts the camera through an escort sequence in phases. DysonDoorOpened pans the pivot's z
 * offset up to 2.5 over 6 s. BotsActivated takes over the camera with customCamTransform and
 * reverses that pan. The trigger then ends the bots phase, and over 6.5 s the camera target moves
 * back onto the player before the camera is released. While bots are active, the target leans
 * toward the midpoint of the two bots. Once terminated is set, Update does nothing.
 */
using System;
using UnityEngine;
using Gameplay;
using UnityEngine.Serialization;



public class CustomCam_TrekWithBots : MonoBehaviour
{

	public CameraBlendBoxTranslateFromPivot cameraTransPivot;
	public Transform customCamTransform;
	public OrbBot bot1;
	public OrbBot bot2;

	public Transform fadeOutCamLockOnBots;
	public CollisionEvents triggerDisableCamLock;
	public float fadeOutLockDistance = 20f;
	
	
	private bool dysonCamPanActive = false;
	private bool botsActive = false;
	private bool botsFinished = false;
	
	private float camPivotDistToPlayerWhenFinished = 0f;
	private float dysonCamPanTimer;
	private float botsActiveTimer;
	private float finishedTimer;

	private bool terminated = false;

	// Use this for initialization
	void Start ()
	{
		triggerDisableCamLock.OnTriggerEnterEvent += TriggerDisableCamLock_OnTriggerEnterEvent;
		
	}

	/// <summary>
	/// Reacts to any collider entering, with no player check. The first call records the camera's
	/// distance from the player for the ease-back, and later calls return early.
	/// </summary>
	private void TriggerDisableCamLock_OnTriggerEnterEvent(Collider coll)
	{
		if (botsFinished)
			return;
		
		
		botsActive = false;
		botsFinished = true;
		
		camPivotDistToPlayerWhenFinished = (customCamTransform.transform.position - Globals.player.transform.position).magnitude;
		
		
	}

	public void DysonDoorOpened()
	{
		dysonCamPanActive = true;
		
		
		
	}

	public void BotsActivated()
	{
		botsActive = true;
		customCamTransform.position = Globals.player.transform.position;
		Globals.cameraScript.SetCameraTarget(customCamTransform);
		
	}

	public void BotsFinished()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{

		if (terminated)
			return;

		
		if (dysonCamPanActive)
		{

			
			if (!botsActive)
				dysonCamPanTimer += Time.deltaTime;
			else
				dysonCamPanTimer -= Time.deltaTime;
			
			// The pan timer is clamped at 6 going up but not at 0 going down. InverseLerp still
			// clamps frac, and the pan ends once frac reads 0 after bots start.
			float frac = Mathf.InverseLerp(0f, 6f, dysonCamPanTimer);
			if (frac >= 1f)
				dysonCamPanTimer = 6f;
			
			cameraTransPivot.externalOffset = new Vector3(0f, 0f, 2.5f * frac);
			
			if (frac <= 0f && botsActive)
				dysonCamPanActive = false;
		}

		if (botsActive)
		{
			
			botsActiveTimer += Time.deltaTime;
			
			float frac = Mathf.InverseLerp(0f, 4f, botsActiveTimer);

			Vector3 directionBetweenBots = (bot1.transform.position + bot2.transform.position) * 0.5f - Globals.player.transform.position;
			float distBetweenBots = directionBetweenBots.magnitude;
			if (distBetweenBots > 20f)
				distBetweenBots = 20f;
			
			directionBetweenBots.Normalize();
			// The lean reaches its full 4 units at a bot distance of 15 or more; at 7.5 it is 2.
			Vector3 camAmountOffset = directionBetweenBots * 4f * Mathf.InverseLerp(0f, 15f, distBetweenBots);

			float playerDistToLockoffPlane = fadeOutCamLockOnBots.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
			// 1 when the player's local x on the lock-off transform is 0 or less, and 0 at
			// fadeOutLockDistance or more. At 0 the camera target is released, and it is restored
			// once the value rises again.
			float fadeOutCamLockFrac = Mathf.InverseLerp(fadeOutLockDistance, 0f, playerDistToLockoffPlane);
			
			if (fadeOutCamLockFrac <= 0f && Globals.cameraScript.target == customCamTransform)
				Globals.cameraScript.SetCameraTarget(null);
			else if (fadeOutCamLockFrac > 0f && Globals.cameraScript.target != customCamTransform)
				Globals.cameraScript.SetCameraTarget(customCamTransform);
			
			Vector3 endPos = Globals.player.transform.position + camAmountOffset * fadeOutCamLockFrac * frac;

			customCamTransform.position = endPos;
			
		}

		if (botsFinished)
		{
			
			finishedTimer += Time.deltaTime;
			float frac = Mathf.InverseLerp(0f, 6.5f, finishedTimer);

			Vector3 directionBetweenBots = (bot1.transform.position + bot2.transform.position) * 0.5f - Globals.player.transform.position;
			Vector3 endPos = Globals.player.transform.position +
			                 (directionBetweenBots.normalized * camPivotDistToPlayerWhenFinished) * (1f - frac);

			customCamTransform.position = endPos;
			
			if (frac >= 1f)
			{
				Globals.cameraScript.SetCameraTarget(null);
				terminated = true;
			}
			
			
		}
	}
}
