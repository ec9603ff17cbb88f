/*
 * A short-lived prop that drifts when a dashing boss pushes it and removes itself through its
 * BossWallContainer after a random lifetime. Init must run before the first Update, which relies
 * on the stored container.
 */
using System;
using Gameplay.Bosses.Cloak.States;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
	public class CloakArenaObject : MonoBehaviour
	{
		public BossTrigger trigger;
		public float wobbleSpeed;
		public float wobbleAmount;

		BossWallContainer _bossWallContainer;

		Vector3 _velocity;
		float _currentLifeTime;
		float _lifeDuration;

		public void Init(BossWallContainer bossWallContainer)
		{
			trigger.onBossTriggerEnter += OnBossTrigger;
			// The int overload of Random.Range excludes the max, so lifetimes are whole seconds
			// from 2 to 5.
			_lifeDuration = UnityEngine.Random.Range(2, 6);
			_bossWallContainer = bossWallContainer;
		}

		void OnBossTrigger(GameObject obj)
		{
			var boss = obj.GetComponentInParent<BossCloak>();
			if (boss == null)
				return;
			var surfaceState = boss.GetComponent<BossStateCloakSurfaceChase>();
			if (surfaceState.GetCurrentState() == BossStateCloakSurfaceChase.States.Dashing ||
			    surfaceState.GetCurrentState() == BossStateCloakSurfaceChase.States.CircleDashing)
			{
				AddForce((transform.position - boss.transform.position).DirectionFlat(), 2);
			}
		}

		public void AddForce(Vector3 direction, float amount)
		{
			_velocity += direction * amount;
		}

		void Update()
		{
			_currentLifeTime += Time.deltaTime;
			if (_currentLifeTime > _lifeDuration)
			{
				_bossWallContainer.DestroyArenaObject(this);
				return;
			}

			// Velocity is multiplied by 1 − 0.95·dt each frame. At 60 fps that is about 0.984 per
			// frame, leaving roughly 38% after one second.
			_velocity *= 1.0f - 0.95f * Time.deltaTime;
			this.transform.position += _velocity * Time.deltaTime;
		}
	}
}
