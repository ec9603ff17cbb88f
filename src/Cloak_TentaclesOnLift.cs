/*
 * Retracts the lift's tentacles once, either when the player comes near them fully carrying the
 * pull orb or when the lift has started to move. While they retract, the pull speed is held low
 * and then brought back to its starting value.
 */
using UnityEngine;

public class Cloak_TentaclesOnLift : MonoBehaviour
{
	public PullRotater pullRotater;
	public Cloak_RetractingTencacle[] retractingTencacles;
	public Collider tentaclesCollider;
	public CollisionEvents nearTentacleTrigger;


	private bool tentaclesRetracting;
	private float startPullSpeed;
	private float timer;

	void Start ()
	{
		startPullSpeed = pullRotater.pullSpeedScale;

		nearTentacleTrigger.OnTriggerEnterEvent += NearTentacleTrigger_OnTriggerEnterEvent;
	}

	void NearTentacleTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if (!tentaclesRetracting &&
			coll == Globals.player.collider &&
			Globals.player.GetCarriedOrb() == pullRotater.pullPhysics.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			StartRetractTentacles();
		}
	}

	private void StartRetractTentacles()
	{
		tentaclesRetracting = true;

		RainController.instance.SetRainState(RainController.RainState.heavyRain);

		for (int i = 0; i < retractingTencacles.Length; i++)
		{
			retractingTencacles[i].Retract();
		}
	}


	void Update()
	{
		if (!tentaclesRetracting && pullRotater.GetPullFracValue() > 0.01f)
		{
			StartRetractTentacles();
		}

		if (tentaclesRetracting)
		{
			timer += Time.deltaTime;

			float frac = Mathf.InverseLerp(0.75f, 1.5f, timer);

			// Speed holds at 10 percent of the start value until 0.75 seconds, then ramps to full
			// by 1.5 seconds. For example, at 1.125 seconds the fraction is 0.5, giving 55
			// percent.
			pullRotater.pullSpeedScale = Mathf.Lerp(0.1f * startPullSpeed, startPullSpeed, frac);

			// The blocking tentacle collider object is deactivated 0.25 seconds after retraction
			// starts.
			if (timer >= 0.25f && tentaclesCollider.gameObject.activeSelf)
			{
				tentaclesCollider.gameObject.SetActive(false);
			}
		}
	}
}
