/*
 * Runs a conveyor that stays idle until the key barrier cluster starts moving down and the key
 * barrier is fully lowered. It then lights its lamps, ramps its MovingGround velocity along a
 * reference transform's X axis, and scrolls its texture. While the player is inside the trigger,
 * that MovingGround is forced onto the player.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConveyorBelt : MonoBehaviour
{
	public CollisionEvents trigger;
	public Transform useThisTransformXAxis;
	public KeyBarrierCluster keyBarrierCluster;
	public KeyBarrier keyBarrier;
	public float conveyorSpeed = 5;
	public float uvScale = 0.25f;
	public Material offMaterial;
	public Material onMaterial;
	public Renderer[] activeLamps;

	Renderer myRenderer;
	

	// Use this for initialization
	void Start () 
	{
		myRenderer = GetComponent<Renderer>();
		// Copies the material so that scrolling the texture offset changes only this belt, not
		// every renderer that shares the asset.
		myRenderer.sharedMaterial = new Material(myRenderer.sharedMaterial);

		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;
		movingGround = GetComponent<MovingGround>();

		for (int x = 0; x < activeLamps.Length; x++)
		{
			activeLamps[x].sharedMaterial = offMaterial;
		}
		
		if (keyBarrierCluster)
		{
			keyBarrierCluster.moveDownStartedEvent += OnKeyBarrierClusterMoveDown;
		}
	}

	void OnKeyBarrierClusterMoveDown ()
	{
		keyBarrierClusterMoveDownActivated = true;
	}

	void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.SetForcedCustomMovingGround(movingGround);
		}
	}
	
	void Trigger_OnTriggerExitEvent(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			Globals.player.SetForcedCustomMovingGround(null);
		}
	}

	MovingGround movingGround;
	bool keyBarrierClusterMoveDownActivated;
	float timer;
	bool isActive;

	void Update ()
	{
		if (!isActive)
		{
			// Activation latches: once both conditions hold, isActive stays true and this check is
			// skipped from then on.
			if (keyBarrierClusterMoveDownActivated && keyBarrier.GetIsUpFrac() <= 0)
			{
				isActive = true;

				for (int x = 0; x < activeLamps.Length; x++)
				{
					activeLamps[x].sharedMaterial = onMaterial;
				}
			}
			else
			{
				return;
			}
		}

		timer += Time.deltaTime; // every frame because of tile changes

		// InverseLerp clamps, so speed ramps linearly from 0 at timer 0 to conveyorSpeed at 4.5 s
		// and then holds; with conveyorSpeed 5, speed is 2.5 at 2.25 s.
		float speed = Mathf.InverseLerp(0, 4.5f, timer) * conveyorSpeed;
		movingGround.velocity = useThisTransformXAxis.right * speed;

		// The V offset grows with both timer and the current speed; at speed 5, uvScale 0.25 and
		// timer 8 it is -10.
		myRenderer.sharedMaterial.mainTextureOffset = new Vector2(0, -timer*speed*uvScale);
	}
}
