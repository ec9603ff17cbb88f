/*
 * Swings an emitter along a horizontal arc around rotCenter as the linked PullRotater's fraction
 * changes, and opens it when the fraction reaches either end. Start caches the arc centre at the
 * emitter's own height, the starting direction and the radius. Each Update handles open and close
 * transitions, toggles the part colliders for a carried orb, then repositions the emitter on the
 * arc.
 */
using UnityEngine;
using DG.Tweening;
public class Ch1PullRotatTransversiumEmitter : MonoBehaviour
{
	public Transform rotCenter;
	public PullRotater pullRotater;
	public Animator myAnimator;
	public Collider revealObjectTriggerToToggle;
	public InvisibleBridge endPointTopToToggle;
	public InvisibleBridge endPointBottomToToggle;
	public Collider topPartCollider;
	public Collider bottomPartCollider;
	public FadeTransversiumLogic fadeTransversiumLogic;

	public float rotAmount = 65;

	readonly int _isOpen = Animator.StringToHash("_isOpen");

	Vector3 startDir;
	Vector3 rotCenterToUse;
	float distance;

	public AudioSourceController audSocketOpen;
	public AudioSourceController audSocketClose;

	bool isOpen = false;

	void Start()
	{
		myAnimator.keepAnimatorStateOnDisable = true;
		rotCenterToUse = rotCenter.position;
		rotCenterToUse.y = transform.position.y;
		startDir = transform.position - rotCenterToUse;
		distance = startDir.magnitude;
		startDir.Normalize();
	}

	void Update()
	{
 		float fracValue = 1 - pullRotater.GetPullFracValue();

		if(!isOpen)
		{
			// Either end opens the socket, and isOpen makes each open or close fire once. Reaching
			// 1 activates the top end point, while reaching 0 activates the bottom one.
			if(fracValue >= 1 || fracValue <= 0)
			{
				isOpen = true;
				Audio.Play(audSocketOpen, this);
				fadeTransversiumLogic.StartFadeIn();
				
				myAnimator.SetBool(_isOpen, true);
				revealObjectTriggerToToggle.enabled = true;
				if (fracValue >= 1)
				{
					endPointBottomToToggle.gameObject.SetActive(false);
					endPointTopToToggle.gameObject.SetActive(true);
				}
				else
				{
					endPointTopToToggle.gameObject.SetActive(false);
					endPointBottomToToggle.gameObject.SetActive(true);
				}
			}
		}

		
		if(isOpen && fracValue < 1 && fracValue > 0)
		{
			isOpen = false;
			Audio.Play(audSocketClose, this);
			fadeTransversiumLogic.StartFadeOut();
			myAnimator.SetBool(_isOpen, false);
			revealObjectTriggerToToggle.enabled = false;
		}

		// While an orb is carried, the collider of the part at the reached end is turned off: the
		// bottom one at 1 and the top one at 0. Otherwise both stay on.
		if (fracValue >= 1 && Globals.player.GetCarriedOrb() != null)
		{
			bottomPartCollider.enabled = false;
		}
		else
		{
			bottomPartCollider.enabled = true;
		}

		if (fracValue <= 0 && Globals.player.GetCarriedOrb() != null)
		{
			topPartCollider.enabled = false;
		}
		else
		{
			topPartCollider.enabled = true;
		}


		transform.LookAt(rotCenter.position, Vector3.up);
		float startAngle = Mathf.Atan2(startDir.z, startDir.x);

		// The angle advances by up to rotAmount degrees from the start direction; with 65 and a
		// fraction of 0.5 it adds 32.5 degrees.
		startAngle += fracValue * (rotAmount * Mathf.Deg2Rad);

		Vector3 newDir = new Vector3(Mathf.Cos(startAngle), 0, Mathf.Sin(startAngle));
		newDir.Normalize();

			transform.position = rotCenterToUse + newDir * distance;
	}
}
