/*
 * Keeps a crawling cart asleep until the player carries its pull orb, then wakes it and moves it
 * along an animated track. The speed comes from how fast and how straight the orb is being
 * dragged. State goes idle → wakingUp → moving, and back through goToIdle as soon as the orb is no
 * longer carried. The tracks animator moves pullCartTrackTarget, whose pose Update copies onto
 * this object each frame; the same speed drives the crawl animation and a rumble. Separate
 * collider sets are enabled for the pulling and not-pulling states.
 */
using UnityEngine;

public class Ch1TransversiumPullContainer : MonoBehaviour
{
	private void Awake()
	{
		// Updating with zero time applies the animators' initial pose at once, so the snap below
		// uses the posed target. Keeping state on disable preserves the track position if the
		// object is toggled.
		this.animator.Update(0f);
		this.pullCartTracksAnimator.Update(0f);
		this.animator.keepAnimatorStateOnDisable = true;
		this.pullCartTracksAnimator.keepAnimatorStateOnDisable = true;
		base.transform.position = this.pullCartTrackTarget.position;
		base.transform.rotation = this.pullCartTrackTarget.rotation;
	}

	private void Start()
	{
		this.pullCartTracksAnimator.keepAnimatorStateOnDisable = true;
		// Baseline pull-back scale; each pulling frame adds to this value rather than to the
		// previous one.
		this.pullOrbStartPullForce = this.pullPhysicsOrb._pullBackScale;
		this.colliders_notPulling = this.notPullingColliders.GetComponentsInChildren<Collider>();
		this.colliders_pulling = this.pullingColliders.GetComponentsInChildren<Collider>();
		this.EnablePullColliders(false);
	}

	/// <summary>
	/// Restores a finished route: the tracks animation jumps to its end (normalized time 1) and is
	/// evaluated at once, so the cart sits at the track's end, and extraCollider is hidden.
	/// </summary>
	public void LoadCompleted()
	{
		this.pullCartTracksAnimator.Play("route", 0, 1f);
		this.pullCartTracksAnimator.Update(0f);
		base.transform.position = this.pullCartTrackTarget.position;
		base.transform.rotation = this.pullCartTrackTarget.rotation;
		this.extraCollider.SetActive(false);
	}

	private void UpdateIdle()
	{
		if (Globals.player.GetCarriedOrb() == this.pullPhysicsOrb.pullOrb)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TransversiumPullContainer.MyState.wakingUp;
			RumbleManager.Rumble(this.rumbleWakeup, base.gameObject, false);
			this.EnablePullColliders(true);
			UniverseEvent.Trigger(this.evtWakeup, this, "evtWakeup");
		}
	}

	private void EnablePullColliders(bool enable)
	{
		for (int i = 0; i < this.colliders_notPulling.Length; i++)
		{
			this.colliders_notPulling[i].enabled = !enable;
		}
		for (int j = 0; j < this.colliders_pulling.Length; j++)
		{
			this.colliders_pulling[j].enabled = enable;
		}
	}

	/// <summary>
	/// Shared exit check for wakingUp and moving. It returns true after switching to goToIdle and
	/// zeroing the crawl and track speeds, so the caller skips the rest of its frame. The go-idle
	/// trigger fires only if the wake-up trigger was sent.
	/// </summary>
	private bool UpdateMaybeGoToIdle()
	{
		if (Globals.player.GetCarriedOrb() != this.pullPhysicsOrb.pullOrb)
		{
			this.stateTimer = 0f;
			RumbleManager.Rumble(this.rumbleGoToIdle, base.gameObject, false);
			this.myState = Ch1TransversiumPullContainer.MyState.goToIdle;
			if (this.awakeAnimPlayed)
			{
				this.animator.SetTrigger(this._goIdleTrigger);
				this.awakeAnimPlayed = false;
			}
			this.animator.SetFloat(this._crawlSpeedScale, 0f);
			this.currentMoveSpeed = 0f;
			this.pullCartTracksAnimator.SetFloat(this._tracksSpeed, 0f);
			this.EnablePullColliders(false);
			return true;
		}
		return false;
	}

	private void UpdateWakingUp()
	{
		if (this.UpdateMaybeGoToIdle())
		{
			return;
		}
		// The orb's ground velocity is negated, so pullAlignment is 1 when the orb moves opposite
		// to pullCenter.forward.
		Vector3 groundVelocity = -this.pullPhysicsOrb.GetGroundVelocity();
		float pullAlignment = Vector3.Dot(groundVelocity.normalized, this.pullCenter.forward);
		Mathf.InverseLerp(2f, 3f, groundVelocity.magnitude);
		Mathf.InverseLerp(0.86f, 0.95f, pullAlignment);
		// Extra pull-back grows as the pull gets less aligned: an alignment of 0.95 or more adds
		// 0, 0.725 adds 0.6, and 0.5 or less adds the full 1.2.
		this.pullPhysicsOrb._pullBackScale = this.pullOrbStartPullForce + 1.2f * Mathf.InverseLerp(0.95f, 0.5f, pullAlignment);
		this.stateTimer += Time.deltaTime;
		if (!this.awakeAnimPlayed && this.stateTimer >= 0f)
		{
			this.animator.SetTrigger(this._wakeUpTrigger);
			this.awakeAnimPlayed = true;
		}
		// Waking up lasts just over 1 s before moving starts, and the tracks stay stopped
		// meanwhile.
		if (this.stateTimer > 1f)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TransversiumPullContainer.MyState.moving;
		}
		this.pullCartTracksAnimator.SetFloat(this._tracksSpeed, 0f);
	}

	private void UpdateMoving()
	{
		if (this.UpdateMaybeGoToIdle())
		{
			return;
		}
		this.stateTimer += Time.deltaTime;
		Vector3 groundVelocity = -this.pullPhysicsOrb.GetGroundVelocity();
		float pullAlignment = Vector3.Dot(groundVelocity.normalized, this.pullCenter.forward);
		// The target speed is the product of two ramps: ground speed from 1.8 to 2.5 and alignment
		// from 0.7 to 0.95. For example, speed 2.15 and alignment 0.825 each give 0.5, so the
		// target is 0.25.
		float targetMoveSpeed = Mathf.InverseLerp(1.8f, 2.5f, groundVelocity.magnitude);
		targetMoveSpeed *= Mathf.InverseLerp(0.7f, 0.95f, pullAlignment);
		this.pullPhysicsOrb._pullBackScale = this.pullOrbStartPullForce + 1.2f * Mathf.InverseLerp(0.95f, 0.5f, pullAlignment);
		if (this.stateTimer > 0f)
		{
			// Slowing is four times faster than speeding up (2 units per second down, 0.5 up), so
			// reaching full speed from rest takes 2 s.
			if (targetMoveSpeed < this.currentMoveSpeed)
			{
				this.currentMoveSpeed = Mathf.MoveTowards(this.currentMoveSpeed, targetMoveSpeed, Time.deltaTime * 2f);
			}
			else
			{
				this.currentMoveSpeed = Mathf.MoveTowards(this.currentMoveSpeed, targetMoveSpeed, Time.deltaTime * 0.5f);
			}
		}
		// extraCollider is turned off for good once the pull center is more than 6.1 units from
		// it, as measured by DistanceFlat.
		if (this.extraCollider.activeSelf && this.pullCenter.position.DistanceFlat(this.extraCollider.transform.position) > 6.1f)
		{
			this.extraCollider.SetActive(false);
		}
		this.pullCartTracksAnimator.SetFloat(this._tracksSpeed, this.currentMoveSpeed * this.moveSpeedScale);
		this.animator.SetFloat(this._crawlSpeedScale, this.currentMoveSpeed);
	}

	private void UpdateGoToIdle()
	{
		this.stateTimer += Time.deltaTime;
		if (this.stateTimer > 0.75f)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TransversiumPullContainer.MyState.idle;
		}
	}

	private void Update()
	{
		switch (this.myState)
		{
		case Ch1TransversiumPullContainer.MyState.idle:
			this.UpdateIdle();
			break;
		case Ch1TransversiumPullContainer.MyState.wakingUp:
			this.UpdateWakingUp();
			break;
		case Ch1TransversiumPullContainer.MyState.moving:
			this.UpdateMoving();
			break;
		case Ch1TransversiumPullContainer.MyState.goToIdle:
			this.UpdateGoToIdle();
			break;
		}
		// The cart's pose always comes from the animated track target, whichever state ran.
		base.transform.position = this.pullCartTrackTarget.position;
		base.transform.rotation = this.pullCartTrackTarget.rotation;
		// Rumble is started or stopped only when speed crosses 0.05, and the check is skipped
		// while speed is unchanged, so RumbleManager is called only on transitions.
		if (!Mathf.Approximately(this.currentMoveSpeed, this.previousMoveSpeed))
		{
			bool shouldRumble = this.currentMoveSpeed >= 0.05f;
			if (shouldRumble != this.isRumbleActive)
			{
				this.isRumbleActive = shouldRumble;
				if (this.isRumbleActive)
				{
					RumbleManager.Rumble(this.rumbleMoving, base.gameObject, false);
				}
				else
				{
					RumbleManager.StopRumble(this.rumbleMoving, base.gameObject);
				}
			}
			this.previousMoveSpeed = this.currentMoveSpeed;
		}
	}

	public PullPhysicsOrb pullPhysicsOrb;

	public Transform pullCenter;

	public Transform pullCartTrackTarget;

	public Animator animator;

	public Animator pullCartTracksAnimator;

	public float moveSpeedScale = 1f;

	/// <summary>
	/// Animator parameter hashes are computed once per instance.
	/// </summary>
	private int _tracksSpeed = Animator.StringToHash("_tracksSpeedScale");

	private int _wakeUpTrigger = Animator.StringToHash("_WakeUp");

	private int _goIdleTrigger = Animator.StringToHash("_GoIdle");

	private int _crawlSpeedScale = Animator.StringToHash("_CrawlSpeedScale");

	public Transform notPullingColliders;

	public Transform pullingColliders;

	public GameObject extraCollider;

	public UniverseEvent evtWakeup;

	[Space]
	public RumbleSettings rumbleWakeup;

	public RumbleSettings rumbleGoToIdle;

	public RumbleSettings rumbleMoving;

	private bool isRumbleActive;

	private float previousMoveSpeed;

	private float pullOrbStartPullForce;

	private Ch1TransversiumPullContainer.MyState myState;

	private Collider[] colliders_notPulling;

	private Collider[] colliders_pulling;

	private float stateTimer;

	private bool awakeAnimPlayed;

	private float currentMoveSpeed;

	private enum MyState
	{
		idle,
		wakingUp,
		moving,
		goToIdle
	}
}
