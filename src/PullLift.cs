/*
 * Each frame, stretches two extender colliders between their from and to points and pushes this
 * rigidbody against the pull orb's ground velocity once that velocity exceeds 2 units per second.
 */
using UnityEngine;

public class PullLift : MonoBehaviour
{
	public PullPhysicsOrb pullOrb;
	
	public Collider			extender1;
	public Collider			extender2;

	public Transform extendFrom1;
	public Transform extendFrom2;
	public Transform extendTo1;
	public Transform extendTo2;	
	
	Vector3 extender1StartLocalScale;
	Vector3 extender2StartLocalScale;
	
	Rigidbody myRigidBody;
	
	public float addForceScale = 1f;
	
	void Start()
	{
		// Moved up to this object's parent, so the extenders no longer follow this object's
		// transform when positioned and scaled below.
		extender1.transform.parent = transform.parent;
		extender2.transform.parent = transform.parent;
		
		extender1StartLocalScale = extender1.transform.localScale;
		extender2StartLocalScale = extender2.transform.localScale;
		
		myRigidBody = GetComponent<Rigidbody>();
	}
	
	void Update()
	{
		Vector3 ext1pos = (extendTo1.position + extendFrom1.position) * 0.5f;
		extender1.transform.position = ext1pos;
		float dist1 = (extendTo1.position - extendFrom1.position).magnitude;
		// Local x scale is set to the world distance between the points, while y and z keep their
		// start values.
		extender1.transform.localScale = new Vector3(dist1, extender1StartLocalScale.y, extender1StartLocalScale.z);
		
		Vector3 ext2pos = (extendTo2.position + extendFrom2.position) * 0.5f;
		extender2.transform.position = ext2pos;
		float dist2 = (extendTo2.position - extendFrom2.position).magnitude;
		extender2.transform.localScale = new Vector3(dist2, extender2StartLocalScale.y, extender2StartLocalScale.z);
		
		
		
		Vector3 orbVel = pullOrb.GetGroundVelocity();
		if(orbVel.sqrMagnitude > 2f * 2f)
		{
			// Only the speed above 2 is applied, reversed; e.g. orb velocity of magnitude 5 gives
			// a rigidbody velocity of magnitude 3 * addForceScale in the opposite direction.
			myRigidBody.velocity = -(orbVel - orbVel.normalized * 2f) * addForceScale;
		}
	}
}
