/*
 * Animates a small bird that idles, occasionally turns in place, and flies off when the player
 * comes within 3 units. It can also take off after a delay set through SetFlyDelaySqr. Start picks
 * a material, randomises the idle clip's phase and registers with a BirdGroup on the parent if
 * there is one. SetFlyState reports each takeoff to that group. A flight lasts 3 s, after which
 * the bird's GameObject is deactivated.
 */
using UnityEngine;

public class SmallBird : MonoBehaviour
{
	private enum MyState
	{
		idle,
		turn,
		fly
	}

	public bool idleInTree;

	public Transform avoidPoint;

	private Animator animator;

	private MyState myState;

	private BirdGroup birdGroup;

	private float startYRot;

	public Texture birdA;

	public Texture birdB;

	public Material birdAMat;

	public Material birdBMat;

	private SkinnedMeshRenderer rend;

	public AudioRandomPlayer tweetPlayer;

	private float timer;

	private float timeToTurn;

	private float turnAngle;

	private Vector3 flyDir;

	private Vector3 flyDirRotateTo;

	private bool groupIsFlying;

	private float flyDelayTimer;

	/// <summary>
	/// Squared delay in seconds, compared against the squared elapsed time; for example, 4 means a
	/// takeoff after 2 s.
	/// </summary>
	private float flyDelaySqr;

	private int _idle = Animator.StringToHash("Idle");

	private int _idleBlend = Animator.StringToHash("_IdleBlend");

	private int _turn = Animator.StringToHash("_Turn");

	private int _fly = Animator.StringToHash("_Fly");

	private void Start()
	{
		animator = GetComponent<Animator>();
		rend = GetComponentInChildren<SkinnedMeshRenderer>();
		// 40% of birds get material A and the rest material B.
		if (Random.value < 0.4f)
		{
			rend.material = birdAMat;
		}
		else
		{
			rend.material = birdBMat;
		}
		animator.Play(_idle, -1, Random.Range(0f, 1f));
		if (idleInTree)
		{
			// Tree birds use idle blend 3 and never turn, as UpdateIdle shows.
			animator.SetFloat(_idleBlend, 3f);
		}
		SetIdleState();
		if ((bool)base.transform.parent)
		{
			birdGroup = base.transform.parent.GetComponent<BirdGroup>();
			if ((bool)birdGroup)
			{
				birdGroup.AddBird(this);
			}
		}
		// Rest yaw used as the reference when choosing turn directions.
		startYRot = base.transform.localRotation.eulerAngles.y;
	}

	private void SetIdleState()
	{
		timer = 0f;
		// Waits 4 to 9 s before the next turn.
		timeToTurn = Random.Range(4f, 9f);
		myState = MyState.idle;
	}

	private void UpdateIdle()
	{
		timer += Time.deltaTime;
		if (timer > timeToTurn && !idleInTree)
		{
			SetTurnState();
		}
	}

	private void SetTurnState()
	{
		timer = 0f;
		animator.SetTrigger(_turn);
		turnAngle = Random.Range(10f, 25f);
		if (Mathf.DeltaAngle(base.transform.localRotation.eulerAngles.y, startYRot) < 35f)
		{
			turnAngle *= -1f;
		}
		else if (Mathf.DeltaAngle(base.transform.localRotation.eulerAngles.y, startYRot) > -35f)
		{
			turnAngle *= 1f;
		}
		else
		{
			turnAngle *= Mathf.Sign(Random.Range(1f, -1f));
		}
		// 30% of turns set blend 1, 15% set blend 2, and the rest set blend 0.
		float idleBlendRoll = Random.Range(0f, 1f);
		if (idleBlendRoll > 0.7f)
		{
			animator.SetFloat(_idleBlend, 1f);
		}
		else if (idleBlendRoll < 0.15f)
		{
			animator.SetFloat(_idleBlend, 2f);
		}
		else
		{
			animator.SetFloat(_idleBlend, 0f);
		}
		myState = MyState.turn;
	}

	private void UpdateTurnState()
	{
		timer += Time.deltaTime;
		Vector3 eulerAngles = base.transform.localRotation.eulerAngles;
		// Each frame adds timer×turnAngle degrees, so the turn speeds up until it stops at 0.3 s.
		base.transform.localRotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y + timer * turnAngle, eulerAngles.z);
		if (timer > 0.3f)
		{
			SetIdleState();
		}
	}

	private void SetFlyState()
	{
		timer = 0f;
		myState = MyState.fly;
		// UpdateFly's LookAt makes the model's forward point opposite its travel, so -forward is
		// the direction the bird faces.
		flyDir = -base.transform.forward;
		flyDir.y = 0.5f;
		// Bends the heading toward away-from-the-player by 1.2 to 1.95 radians, then fixes the
		// climb component at 0.5 before normalizing.
		flyDir = Vector3.RotateTowards(flyDir, (base.transform.position - Globals.player.transform.position).normalized, Random.Range(0.4f, 0.65f) * 3f, 0.0001f);
		flyDir.y = 0.5f;
		flyDir.Normalize();
		// Random drift of 0.25 to 0.75 on each horizontal axis, with a random sign per axis.
		Vector3 sidewaysOffset = new Vector3(Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(0.25f, 0.75f), 0f, Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(0.25f, 0.75f));
		if ((bool)avoidPoint)
		{
			Vector3 to = new Vector3(flyDir.x, 0f, flyDir.z);
			Vector3 toAvoidPoint = avoidPoint.position - base.transform.position;
			toAvoidPoint.y = 0f;
			toAvoidPoint.Normalize();
			// A heading within 55° of the avoid point is turned up to 0.85 radians away from it.
			if (Mathf.Abs(Vector3.SignedAngle(to, toAvoidPoint, Vector3.up)) < 55f)
			{
				to = Vector3.RotateTowards(to, -toAvoidPoint, 0.85f, 1f);
			}
			flyDir.x = to.x;
			flyDir.z = to.z;
		}
		// Horizontal direction that flyDir slowly curves toward during flight, while keeping
		// flyDir's climb.
		flyDirRotateTo = flyDir + sidewaysOffset;
		flyDirRotateTo.y = 0f;
		flyDirRotateTo.Normalize();
		flyDirRotateTo.y = flyDir.y;
		animator.SetTrigger(_fly);
		if ((bool)birdGroup)
		{
			birdGroup.BirdFlew(this);
		}
		tweetPlayer.enabled = false;
	}

	private void UpdateFly()
	{
		timer += Time.deltaTime;
		// Speed rises from 15 to 25 over the first 1.25 s.
		float flySpeed = Mathf.Lerp(15f, 25f, timer * 0.8f);
		base.transform.position += flyDir * flySpeed * Time.deltaTime;
		if (timer < 1f)
		{
			// The climb rises during the first second, capped at 0.6, then sinks to a floor of
			// 0.1.
			flyDir.y += 0.01f * Time.deltaTime * flySpeed;
			flyDir.y = Mathf.Min(0.6f, flyDir.y);
		}
		else
		{
			flyDir.y -= 0.01f * Time.deltaTime * flySpeed;
			flyDir.y = Mathf.Max(0.1f, flyDir.y);
		}
		flyDirRotateTo.y = flyDir.y;
		flyDir = Vector3.RotateTowards(flyDir, flyDirRotateTo, Time.deltaTime * 1f, 0.0001E-09f);
		base.transform.LookAt(base.transform.position - flyDir);
		if (timer > 3f)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	public void SetFlyDelaySqr(float t)
	{
		groupIsFlying = true;
		flyDelaySqr = t;
	}

	private void Update()
	{
		// A squared distance of 9 means the player is within 3 units.
		if (myState != MyState.fly && (Globals.player.transform.position - base.transform.position).sqrMagnitude < 9f)
		{
			SetFlyState();
		}
		if (myState != MyState.fly && groupIsFlying)
		{
			flyDelayTimer += Time.deltaTime;
			if (flyDelayTimer * flyDelayTimer > flyDelaySqr)
			{
				SetFlyState();
			}
		}
		switch (myState)
		{
		case MyState.idle:
			UpdateIdle();
			break;
		case MyState.turn:
			UpdateTurnState();
			break;
		case MyState.fly:
			UpdateFly();
			break;
		}
	}
}
