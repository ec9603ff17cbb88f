/*
 * Drives a Rigidbody in FixedUpdate at a set horizontal velocity and returns it to its start every
 * duration seconds. It stops it for good once it passes the wall's local z = 0. FixedUpdate owns
 * the reset timer and the stop check, and calls MovePlayer, which can alternate stop and move
 * phases.
 */
using UnityEngine;

// Moves player and resets position every so often
public class CollisionTest : MonoBehaviour {
	
	public Transform wall;
	private Rigidbody rb;
	public Vector3 start;
	private float timer;
	private bool clip;
	
	public Vector3 moveDirection = Vector3.forward;
	public float moveSpeed = 8.2f;
	
	public bool useIntervals;
	public bool useForce = true;
	public float duration = 2;
	public bool useNoise;
	public float noiseSize = 0.1f;
	
	/// <summary>
	/// With the -1 defaults both interval checks fail together, so MovePlayer resets both timers
	/// every step and never stops.
	/// </summary>
	public float moveDuration = -1;
	public float delayDuration = -1;
	private float moveTimer;
	private float delayTimer;
	
	void Start () {
		rb = GetComponent<Rigidbody>();
		start = transform.localPosition;
		// Starting at -1 delays the first run by one second; later runs wait 0.75 s.
		timer = -1;
		
		if(useIntervals){
			delayTimer = 0;
		}
		
		if(useNoise){
			// A noiseSize of 0.1 gives a factor between 0.9 and 1.1, which scales speed and both
			// interval lengths.
			noiseFactor = Random.Range(1-noiseSize,1+noiseSize);
		}else{
			noiseFactor = 1;
		}
	}
	
	float noiseFactor;
	
	void MovePlayer () {
		Vector3 desiredVelocity;
		if(useIntervals){
			if(delayTimer < delayDuration * noiseFactor){
				delayTimer += Time.deltaTime;
				
				if(useForce){
					// The force path cancels only horizontal velocity; the direct paths also zero
					// the vertical velocity.
					Vector3 force = Vector3.zero - rb.velocity;
					force.y = 0;
					rb.AddForce(force, ForceMode.VelocityChange);
				}else{
					rb.velocity = Vector3.zero;
				}
				
				return;
			}else if(moveTimer < moveDuration * noiseFactor){
				moveTimer += Time.deltaTime;
			}else{ // Reset both timers
				moveTimer = 0;
				delayTimer = 0;
			}
		}
		
		desiredVelocity = moveDirection * moveSpeed * noiseFactor;
		
		if(useForce){
			Vector3 force = desiredVelocity - rb.velocity;
			force.y = 0;
			rb.AddForce(force, ForceMode.VelocityChange);
		}else{
			Vector3 velocity = desiredVelocity;
			velocity.y = 0;
			rb.velocity = velocity;
		}
	}
	
	void FixedUpdate () {
		if(clip) return;
		
		if(timer > duration){
			// Move player back to start
			transform.localPosition = start;
			rb.velocity = Vector3.zero;
			timer = -0.75f; // delay to allow position to fully update
			
			if(useNoise){
				noiseFactor = Random.Range(1-noiseSize,1+noiseSize);
			}
		}
		
		timer += Time.deltaTime;
		
		if(timer < 0) return; // Delay movement to allow the reset to happen
		
		MovePlayer();
		
		// clip is never cleared, so FixedUpdate returns early from then on and no further resets
		// happen.
		if(wall != null && wall.InverseTransformPoint(rb.position).z > 0){
			rb.velocity = Vector3.zero;
			clip = true;
		}
	}
}
