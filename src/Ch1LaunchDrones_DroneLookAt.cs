/*
 * After Launch, turns the first child toward a point 10 units lower in z than the player, with the
 * horizontal offset stretched by 1.5 and the vertical offset halved. The blend weight rises from 0
 * to 1 over 0.3 seconds from lookStartTime, holds until lookStopTime, then falls to 0 over 0.5
 * seconds. With the defaults, full tracking runs from 1.3 to 2 seconds.
 */
using UnityEngine;

public class Ch1LaunchDrones_DroneLookAt : MonoBehaviour
{
	public float lookStartTime = 1f;
	public float lookStopTime = 2f;

	public ParticleSystem dustParticles;

	bool _launched;
	float timer;

	Quaternion rot;

	void Start()
	{

	}

	public void Launch()
	{
		_launched = true;
		rot = transform.GetChild(0).rotation;
	}

	void LateUpdate()
	{
		if (_launched)
		{
			timer += Time.deltaTime;

			Vector3 playPos = Globals.player.transform.position;
			playPos.z -= 10;
			Vector3 dirToTarget = playPos - transform.GetChild(0).position;
			dirToTarget.x *= 1.5f;
			dirToTarget.y *= 0.5f;

			float lookFrac = 0;
			if (timer < lookStopTime)
			{
				lookFrac = Mathf.InverseLerp(lookStartTime, lookStartTime + 0.3f, timer);
			}
			else if (timer >= lookStopTime)
			{
				lookFrac = Mathf.InverseLerp(lookStopTime + 0.5f, lookStopTime, timer);
			}

			rot = Quaternion.LookRotation(dirToTarget.normalized);
			transform.GetChild(0).rotation = Quaternion.Slerp(transform.GetChild(0).rotation, rot, lookFrac);

			// True only on the frame the timer crosses lookStartTime, so the dust plays once.
			if((timer - Time.deltaTime) < lookStartTime && timer >= lookStartTime && dustParticles != null)
			{
				dustParticles.Play();
			}
		}
	}
}
