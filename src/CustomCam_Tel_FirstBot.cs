/*
 * Steers the camera through the first orb bot sequence. When the player enters the area carrying
 * an orb, Update points the main camera at customCamTargetTransform, and LateUpdate then moves
 * that target and drives two blend-box modifiers every frame. The four trigger handlers only set
 * flags, which UpdateRobotAwoken reads. Several fractions move at fixed rates and blend the
 * pull-orb, pipe, bot-focus and big-door framings together. When the bot-focus scale has reached 0
 * and the door fade has reached 1, the state becomes finished, the camera target is released and
 * the per-frame updates stop.
 */
using System;
using Gameplay;
using UnityEngine;

public class CustomCam_Tel_FirstBot : MonoBehaviour
{
	public Transform customCamTargetTransform;
	public Transform fadeInBotFocusLocalXPivot;
	public OrbBot orbBot;
	public CollisionEvents pullOrbCamTrigger;
	public Transform pullOrbCamBotPivotLocX;
	public CameraBlendBoxTranslateFromPivot cameraZonePivotTrans;
	public CameraBlendBoxTranslateFromPivot cameraZoneAtFirstDoorPivotTrans;
	public OrbRobotKeyHole botKeyHole;
	
	public CollisionEvents enterCustomCamArea;
	public CollisionEvents exitCustomCamArea;
	
	public OrbContainer pipeEntranceOrbContainer;
	public Transform pipeCamLocX;
	public PullRotater pullRotater;
	
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier_AtDoor;
	
	private MyState myState;
	private bool isActive;

	public Orb pullOrb;
	
	private enum MyState
	{
		robotSleeping = 0,
		robotAwoken,
		finished
	}
	
	private void Start()
	{
		this.myState = MyState.robotSleeping;
		
		this.pullOrbCamTrigger.OnTriggerEnterEvent += this.PullOrbCamEnter;
		this.pullOrbCamTrigger.OnTriggerExitEvent += this.PullOrbCamExit;
		
		this.enterCustomCamArea.OnTriggerEnterEvent += this.OnEnterCustomCamArea;
		this.exitCustomCamArea.OnTriggerEnterEvent += this.OnExitCustomCamArea;
		
		// Each zone gets its own modifier, so the door zone's zoom, angle and offset are set apart
		// from the main zone's. Both are created here, so Start has to run before LateUpdate
		// writes to them.
		externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.cameraZonePivotTrans.AddExternalModifier(externalCameraBlendBoxModifier);
		
		externalCameraBlendBoxModifier_AtDoor = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.cameraZoneAtFirstDoorPivotTrans.AddExternalModifier(externalCameraBlendBoxModifier_AtDoor);
	}
	
	private void OnEnterCustomCamArea(Collider coll)
	{
		// Activation needs an orb in hand at the moment of entry. If the player enters
		// empty-handed, nothing happens, and picking up an orb later inside the area does not
		// activate the camera until the player enters again.
		if (coll == Globals.player.collider && Globals.player.GetCarriedOrb() != null)
		{
			this.isActive = true;
		}
	}
	
	private void OnExitCustomCamArea(Collider coll)
	{
		// Exit is a separate trigger, so leaving clears isActive whether or not an orb is carried.
		if (coll == Globals.player.collider)
		{
			this.isActive = false;
		}
	}
	
	private void PullOrbCamEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsidePullOrbCamTrigger = true;
		}
	}

	private void PullOrbCamExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsidePullOrbCamTrigger = false;
		}
	}
	
	private void UpdateRobotAwoken()
	{
		Vector3 pullOrbCamBotPivot1 = this.pullOrbCamBotPivotLocX.worldToLocalMatrix.MultiplyPoint(this.orbBot.transform.position);
		
		// The pull-orb camera latches on only while pullOrb is carried inside the trigger.
		// Dropping the orb while still inside keeps it on; only leaving the trigger turns it off.
		if (this.playerInsidePullOrbCamTrigger && Globals.player.GetCarriedOrb() == this.pullOrb)
		{
			this.pullOrbCamActive = true;
		}
		else if (!this.playerInsidePullOrbCamTrigger)
		{
			this.pullOrbCamActive = false;
		}
		
		if (pullOrbCamActive)
		{
			// At a rate of 0.33 per second, a full blend in or out takes about 3 seconds.
			this.pullOrbCamModeFrac = Mathf.MoveTowards(this.pullOrbCamModeFrac, 1.0f, Time.deltaTime * 0.33f);
		}
		else
		{
			this.pullOrbCamModeFrac = Mathf.MoveTowards(this.pullOrbCamModeFrac, 0.0f, Time.deltaTime * 0.33f);
		}
		
		// This latches on once any orb sits in the pipe entrance container. It is cleared below
		// only when the player's local x relative to pipeCamLocX is 0 or less.
		if (this.pipeEntranceOrbContainer.GetOrb())
		{
			this.pipeCamActive = true;
		}
		
		if (this.botKeyHole.GetOrb())
		{
			// Both fades advance only while the keyhole holds an orb. The focus scale falls over
			// about 3 seconds and the door fade rises over about 5.3 seconds (1/0.19), so the
			// finish check below passes roughly 5.3 seconds after insertion.
			this.botReachedTargetFadeOutScale = Mathf.MoveTowards(this.botReachedTargetFadeOutScale, 0.0f, Time.deltaTime * 0.33f);
			this.bigDoorCamFadeFrac = Mathf.MoveTowards(this.bigDoorCamFadeFrac, 1.0f, Time.deltaTime * 0.19f);
		}
		
		Vector3 botToPLayer = this.orbBot.transform.position - Globals.player.transform.position;
		float botDistance = botToPLayer.magnitude;
		// The clamp to 20 matches the InverseLerp(0, 20) ranges used below, so those fractions
		// saturate at 1.
		if (botDistance > 20.0f)
		{
			botDistance = 20.0f;
		}
		
		// robotAwoken latches once the bot's container reports its orb fully in place, and nothing
		// here resets it.
		if (this.robotAwoken == false && this.orbBot.orbContainer.OrbFullyInPlace())
		{
			this.robotAwoken = true;
		}
		
		if (this.robotAwoken)
		{
			this.awokeFrac = Mathf.MoveTowards(this.awokeFrac, 1.0f, Time.deltaTime);
		}
		
		// awokeFrac is 0 until the bot wakes, so the distance-based lead and zoom are zero.
		// Afterwards it rises to 1 over one second.
		botDistance *= awokeFrac;

		botToPLayer.Normalize();
		// The direction points from the player to the bot. After normalising, its x is stretched
		// by extraXCameraScale (1.5 by default), which favours a horizontal lead.
		botToPLayer.x *= this.extraXCameraScale;
		float botFocus = Mathf.InverseLerp(0.0f, 20.0f, this.fadeInBotFocusLocalXPivot.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x);
		// Example: the bot is awake and 10 units away, with botFocus 1 and fade-out scale 1. The
		// target sits 4.5 × 0.5 = 2.25 units from the player along the stretched direction.
		// botFocus is 0 at or below local x 0 of fadeInBotFocusLocalXPivot.
		this.customCamTargetTransform.position = Globals.player.transform.position + botToPLayer * 4.5f * Mathf.InverseLerp(0.0f, 20.0f, botDistance) * this.botReachedTargetFadeOutScale * botFocus;
		
		float pipeCamScale = 0.0f;
		if (pipeCamActive)
		{
			this.pipeCamActiveTimer += Time.deltaTime;
			
			float pipeCamDistance = this.pipeCamLocX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
			// The pipe scale is the player's position fraction over 20 units times a 6-second ramp
			// on the timer.
			pipeCamScale = Mathf.InverseLerp(0.0f, 20.0f, pipeCamDistance) * Mathf.InverseLerp(0.0f, 6.0f, this.pipeCamActiveTimer);
			if (pipeCamDistance <= 0.0f)
			{
				this.pipeCamActive = false;
			}
		}
		
		// Example: pull fraction 0, mode fraction 1 and fade-out scale 1 give (3, 0, -3). A full
		// pipe scale adds (1, 0, 4.5) on top.
		this.externalCameraBlendBoxModifier.externalOffset = new Vector3(3.0f * (1.0f - this.pullRotater.GetPullFracValue()), 0.0f, -3.0f) * this.pullOrbCamModeFrac * botReachedTargetFadeOutScale + new Vector3(1.0f, 0.0f, 4.5f) * 1.0f * pipeCamScale;
		this.externalCameraBlendBoxModifier.externalZoom = 0.5f*this.pullOrbCamModeFrac;
		// The bot's distance adds up to 0.75 zoom at 20 units once the bot is awake.
		this.externalCameraBlendBoxModifier.externalZoom += Mathf.InverseLerp(0.0f, 20.0f, botDistance) * 0.75f;
		
		this.externalCameraBlendBoxModifier_AtDoor.externalZoom = 0.5f * this.bigDoorCamFadeFrac + 0.2f * pipeCamScale;
		this.externalCameraBlendBoxModifier_AtDoor.externalAngle = -3.0f * this.bigDoorCamFadeFrac;
		this.externalCameraBlendBoxModifier_AtDoor.externalOffset = Vector3.forward * 1.5f * bigDoorCamFadeFrac;
		
		// Finishing clears isActive, so LateUpdate stops calling this method and Update no longer
		// claims the camera.
		if (this.botReachedTargetFadeOutScale <= 0.0f && this.bigDoorCamFadeFrac >= 1.0f)
		{
			this.myState = MyState.finished;
			Globals.cameraScript.SetCameraTarget(null);
			this.isActive = false;
		}
	}
	
	private void UpdateFinished()
	{
	}
	
	private void Update()
	{
		// The target is switched only when it differs, so SetCameraTarget runs once per change.
		// The target snaps to the player on takeover so the camera starts from the player's
		// position.
		if (this.isActive && Globals.cameraScript.target != this.customCamTargetTransform)
		{
			Globals.cameraScript.SetCameraTarget(this.customCamTargetTransform);
			this.customCamTargetTransform.position = Globals.player.transform.position;
		}
		else if (!this.isActive && Globals.cameraScript.target == this.customCamTargetTransform)
		{
			Globals.cameraScript.SetCameraTarget(null);
		}
	}

	private void LateUpdate()
	{
		// Because this runs in LateUpdate, it reads positions after every Update of this frame has
		// moved them.
		if (this.isActive)
		{
			this.UpdateRobotAwoken();
		}
	}
	
	private bool playerInsidePullOrbCamTrigger;
	private float pullOrbCamModeFrac;
	private float bigDoorCamFadeFrac;
		
	private bool robotAwoken;
	public float extraXCameraScale = 1.5f;

	private float botReachedTargetFadeOutScale = 1.0f;
	private float awokeFrac;
	
	private bool pullOrbCamActive;
	
	private bool pipeCamActive;
	private float pipeCamActiveTimer;
}
