/*
 * Keeps a character asleep until the player enters a wake-up trigger. After wakeUpDelay seconds it
 * sinks an optional sleep pod, fires a base animator trigger once, and flies the character toward
 * each child of pathParent in turn. Start subscribes both trigger handlers, the wake-up handler
 * moves the state from idle to wakingUp, and Update then runs UpdateWakingUp, which calls
 * UpdatePathMovement every frame once the delay has passed. A second, optional trigger reveals
 * another KeyKiller and deactivates this object when the player enters it with a key following
 * them.
 */
using UnityEngine;

public class Ch1KeyKillerWakeUp : MonoBehaviour
{
	enum MyState
	{
		idle,
		wakingUp,
		flyOff
	}

	public Animator baseAnimator;
	public bool startOnPath;
	public CollisionEvents wakeUpTrigger;
	public Transform tempSleepPod;
	public Transform pathParent;
	public KeyKiller otherKeyKillerToHide;
	public CollisionEvents triggerToToggleToOtherKeyKiller;

	public float wakeUpDelay;

	MyState myState;
	readonly int _moveDown = Animator.StringToHash("_MoveDown");

	Vector3 sleepPodStartPos;
	bool isAwake;
	private bool keyKillersToggled;
	float stateTimer;
	float moveEaseInTimer;
	float sineWaveTimer;
	float toNextIndexTimer;

	/// <summary>
	/// Index of the path child currently targeted; it only moves forward and stops at the last
	/// child.
	/// </summary>
	int pathIndex;
	/// <summary>
	/// Offset toward the previous target, scaled to maxLerpDist; the heading blends from it to the
	/// new target over one second after the index advances.
	/// </summary>
	Vector3 oldDirToTarget;

	public float maxLerpDist = 1.9f;
	/// <summary>
	/// Grows from 1 toward 5, at 2 per second, once the final point is reached, so the character
	/// settles faster.
	/// </summary>
	float finishedSpeedBoost = 1f;
	bool baseAnimationPlayed;

	void Start()
	{
		myState = MyState.idle;
		wakeUpTrigger.OnTriggerEnterEvent += OnStartWakeUpTrigger;

		if (triggerToToggleToOtherKeyKiller != null) {
			triggerToToggleToOtherKeyKiller.OnTriggerEnterEvent += OnToggleToOtherKeyKillerTrigger;
		}

		if (tempSleepPod)
		{
			sleepPodStartPos = tempSleepPod.position;
		}

		if (startOnPath)
		{
			myState = MyState.flyOff;
		}
	}

	private void OnToggleToOtherKeyKillerTrigger(Collider coll) {
		if (keyKillersToggled) {
			return;
		}

		if (coll == Globals.player.collider) {
			if (Globals.player.GetKeyFollowingPlayer() != null) {
				otherKeyKillerToHide.NoLongerHide();
				keyKillersToggled = true;
				gameObject.SetActive(false);
			}
		}
	}

	void OnStartWakeUpTrigger(Collider coll)
	{
		if (myState != MyState.idle)
		{
			return;
		}

		if (coll == Globals.player.collider)
		{
			myState = MyState.wakingUp;
			stateTimer = 0;
		}
	}

	bool UpdatePathMovement(Transform path, float randomScale, bool stayAtPath0, Vector3 specificLookDir, float forcedDirFrac)
	{
		moveEaseInTimer += Time.deltaTime;
		sineWaveTimer += Time.deltaTime;
		toNextIndexTimer += Time.deltaTime * 1f;

		Vector3 randomVec = Vector3.right * 0.15f * Mathf.Sin(sineWaveTimer * 1f) + Vector3.forward * 0.15f * Mathf.Sin(sineWaveTimer * 1.41f);
		randomVec *= 0.25f;

		Vector3 dirToTarget = path.GetChild(pathIndex).position - transform.position;

		float extraFrac = 1;

		if (pathIndex == path.childCount - 1)
		{
			// On the last point movement slows as it closes in. At squared distance 1, InverseLerp
			// gives 0.25 and extraFrac becomes 0.4375; at squared distance 4 or more it stays 1.
			extraFrac = 0.25f + 0.75f * Mathf.InverseLerp(0, 4, dirToTarget.sqrMagnitude);
		}
		float maxLerpDistToUse = maxLerpDist;

		if (!stayAtPath0)
		{
			if (dirToTarget.sqrMagnitude < maxLerpDist * maxLerpDist)
			{
				if (pathIndex < path.childCount - 1)
				{
					pathIndex++;

					toNextIndexTimer = 0;
					oldDirToTarget = dirToTarget.normalized * maxLerpDistToUse;
				}
			}
		}

		if (dirToTarget.sqrMagnitude > maxLerpDistToUse * maxLerpDistToUse)
		{
			dirToTarget = dirToTarget.normalized;
			dirToTarget *= maxLerpDistToUse;
		}

		if (toNextIndexTimer < 1)
		{
			dirToTarget = Vector3.Lerp(oldDirToTarget, dirToTarget, toNextIndexTimer);
		}

		dirToTarget += randomVec * 2.5f * randomScale;

		// Speed ramps from 1 to 3 over the first two seconds of movement; the final Lerp moves a
		// per-frame fraction of the clamped offset, which eases the approach.
		float moveEaseInFrac = Mathf.InverseLerp(0, 2, moveEaseInTimer);
		float moveSpeed = Mathf.Lerp(1, 3, moveEaseInFrac) * extraFrac;

		bool finished = false;

		if (pathIndex == path.childCount - 1 && dirToTarget.sqrMagnitude < 0.25f * 0.25f)
		{
			finished = true;
			finishedSpeedBoost = Mathf.MoveTowards(finishedSpeedBoost, 5f, Time.deltaTime * 2f);
		}

		transform.position = Vector3.Lerp(transform.position, transform.position + dirToTarget, Time.deltaTime * moveSpeed * finishedSpeedBoost);
		return finished;
	}

	void UpdateWakingUp()
	{
		stateTimer += Time.deltaTime;
		if (tempSleepPod)
		{
			// The pod sinks 1.3 units between 0.2 and 1 second after the delay. With wakeUpDelay
			// 2, at stateTimer 2.6 the fraction is 0.5 and the pod is 0.65 units down.
			float sinkFrac = Mathf.InverseLerp(0.2f, 1f, stateTimer - wakeUpDelay);
			tempSleepPod.position = Vector3.Lerp(sleepPodStartPos, sleepPodStartPos + Vector3.down * 1.3f, sinkFrac);
		}

		if (stateTimer > wakeUpDelay)
		{
			UpdatePathMovement(pathParent, 1, false, Vector3.zero, 0);
			if(!baseAnimationPlayed)
			{
				baseAnimationPlayed = true;
				if (baseAnimator)
				{
					baseAnimator.SetTrigger(_moveDown);
				}
			}
		}
	}

	void Update()
	{
		if (myState == MyState.wakingUp)
		{
			UpdateWakingUp();
		}
	}
}
