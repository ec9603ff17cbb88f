/*
 * Moves a fish school's leader between random targets and scares every fish when a linked amber
 * explodes or a warp point emits its impact effect. Leader targets are this object's child
 * transforms.
 */
using UnityEngine;

public class SmallFishSwarm : MonoBehaviour
{
	public SmallFish fishLeader;
	public SmallFish[] allFish;
	public float leaderRandomRange = 3f;

	private int currentTargetPosIndex = 1;
	public Transform colliderParent;
	[HideInInspector] public Collider[] colliders;

	private Transform[] leaderTargetPositions;

	public KeyAmber amber;
	public WarpPoint warpPoint;
	private bool didScare = false;
	private float didScareTimer = 0;
	public bool onlyForceScareOnce = false;

	void Start()
	{
		// Includes this object's own transform first, so target indices start at 1.
		leaderTargetPositions = GetComponentsInChildren<Transform>();
		if (colliderParent != null)
		{
			colliders = colliderParent.GetComponentsInChildren<Collider>();
		}
	}

	public Vector3 GetLeaderTargetPosition()
	{	
		// Within 1.2 units the leader gets a new target, and a repeated pick steps to the next
		// index. For example, with children 1 to 3, drawing 3 again while on 3 gives 1.
		if ((fishLeader.transform.position - leaderTargetPositions[currentTargetPosIndex].position).sqrMagnitude < 1.2f * 1.2f)
		{
			int newIndex = UnityEngine.Random.Range(1, leaderTargetPositions.Length);
			if (newIndex == currentTargetPosIndex)
			{
				newIndex += 1;
				if (newIndex >= leaderTargetPositions.Length)
				{
					newIndex = 1;
				}
			}
			currentTargetPosIndex = newIndex;
		}
		
		Vector3 off;
		// Fresh XZ jitter on every call, up to leaderRandomRange each way.
		off.x = UnityEngine.Random.Range(-leaderRandomRange, leaderRandomRange);
		off.y = 0f;
		off.z = UnityEngine.Random.Range(-leaderRandomRange, leaderRandomRange);

		return leaderTargetPositions[currentTargetPosIndex].position + off;
	}

	void Update()
	{
		// After a scare, checks pause for 2 seconds, or stop for good when onlyForceScareOnce is
		// set.
		if (didScare)
		{
			if (onlyForceScareOnce)
			{
				return;
			}

			didScareTimer += Time.deltaTime;
			if (didScareTimer > 2f)
			{
				didScare = false;
				didScareTimer = 0f;
			}
			return;
		}

		if (amber != null && amber.IsExploding())
		{
			didScare = true;
			for (int i = 0; i < allFish.Length; i++)
			{
				allFish[i].ForceScare();
			}
		}

		if (warpPoint != null && warpPoint.warpInImpactSystems[0].isEmitting)
		{
			didScare = true;
			for (int i = 0; i < allFish.Length; i++)
			{
				allFish[i].ForceScare();
			}
		}
	}
}
