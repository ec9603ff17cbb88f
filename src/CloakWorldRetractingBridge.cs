/*
 * Retracts a bridge by shrinking its local x scale from 1 to 0.5 over retractTime after any
 * collider enters the trigger, and enables the door collider. Once retractFinished is set, both
 * the trigger handler and Update do nothing.
 */
using UnityEngine;

public class CloakWorldRetractingBridge : MonoBehaviour
{
	private void Start()
	{
		this.trigger.OnTriggerEnterEvent += new CollisionEvents.TriggerEvent(this.Trigger_OnTriggerEnterEvent);
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		if (this.retractFinished)
		{
			return;
		}
		this.door.enabled = true;
		this.retractActive = true;
	}

	/// <summary>
	/// Restores the finished state without animating: progress 1 gives x scale 0.5, the same as a
	/// completed retraction.
	/// </summary>
	public void LoadRetracted()
	{
		this.retractFinished = true;
		this.door.enabled = true;
		float retractProgress = 1f;
		base.transform.localScale = new Vector3(1f - 0.5f * retractProgress, 1f, 1f);
	}

	private void Update()
	{
		if (this.retractFinished)
		{
			return;
		}
		if (this.retractActive)
		{
			this.retractTimer += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, this.retractTime, this.retractTimer);
			t = this.retractCurve.Evaluate(t);
			// Example: if retractCurve returns 0.5, the x scale is 1 − 0.25 = 0.75.
			base.transform.localScale = new Vector3(1f - 0.5f * t, 1f, 1f);
			if (t >= 1f)
			{
				this.retractFinished = true;
			}
		}
	}

	public float retractTime = 1.5f;

	public Collider door;

	public CollisionEvents trigger;

	public AnimationCurve retractCurve;

	private bool retractActive;

	private bool retractFinished;

	private float retractTimer;
}
