/*
 * Averages a Rigidbody's speed over the last 60 samples, once per rendered frame from its
 * transform and once per physics step from the Rigidbody. It also shows move input read through
 * PlayerInput and through Unity's raw axes. Update writes both input vectors to public fields and
 * draws them as debug lines, and Start publishes the instance through the static field.
 */
using UnityEngine;

public class InputTesting : MonoBehaviour {
	
	/// <summary>
	/// Ring-buffer length; both history arrays take their size from it.
	/// </summary>
	static int averageFrames = 60;
	
	public Transform incontrolPivot;
	public float incontrolMagnitude;
	public Vector3 incontrolStick;
	
	/// <summary>
	/// The object to treat as a rigidbody to determine the speed of an object that looks like it's moving at a different speed due to this class
	/// </summary>
	public Rigidbody speedTarget;
	float[] speedHistory = new float[averageFrames];
	float[] speedHistoryFixed = new float[averageFrames];
	
	[Space]
	public Transform stickPivot;
	public float stickMagnitude;
	public Vector3 stick;
	
	[Space]
	public float previousIncontrolMagnitude;
	public Vector3 previousIncontrolStick;
	
	[Space]
	public bool overrideInput;
	public float x;
	public float y;
	
	public static InputTesting instance;
	
	// Use this for initialization
	void Start () {
		if (!incontrolPivot)
		{
			incontrolPivot = transform;
		}
		
		if (!stickPivot)
		{
			stickPivot = transform;
		}
		
		instance = this;
	}
	
	Vector3 previousPos;
	int speedIndex;
	
	[Space]
	public float speedAverage;
	
	// Update is called once per frame
	void Update () {
		if (speedTarget)
		{
			Vector3 currentPos = speedTarget.transform.position;
			
			// previousPos starts at zero, so the first sample is the distance from the world
			// origin divided by deltaTime.
			speedHistory[speedIndex] = (currentPos-previousPos).magnitude / Time.deltaTime;
			
			float total = 0;
			for (int i = 0; i < speedHistory.Length; i++)
			{
				total += speedHistory[i];
			}
			// All 60 slots are averaged, counting unfilled ones as 0, so a single frame at speed 6
			// reads as 0.1 until the buffer fills.
			speedAverage = total / speedHistory.Length;
			
			++speedIndex;
			
			if (speedIndex >= speedHistory.Length)
			{
				speedIndex = 0;
			}
			
			previousPos = currentPos;
		}
		
		previousIncontrolStick = new Vector3(PlayerInput.GetMoveInputX(),0,PlayerInput.GetMoveInputY());
		previousIncontrolMagnitude = previousIncontrolStick.magnitude;
		
		incontrolStick = PlayerInput.GetMoveInput();
		incontrolMagnitude = incontrolStick.magnitude;
		Vector3 pPos = incontrolPivot.position;
		Debug.DrawLine(pPos, pPos + incontrolStick*10, Color.green);
		
		stick = new Vector3(Input.GetAxisRaw("Horizontal"),0,Input.GetAxisRaw("Vertical"));
		stickMagnitude = stick.magnitude;
		Vector3 pPos2 = stickPivot.position;
		Debug.DrawLine(pPos2, pPos2 + stick*10, Color.red);
	}
	
	Vector3 previousPosFixed;
	int speedIndexFixed;
	
	public float speedAverageFixed;
	
	void FixedUpdate () {
		if (!speedTarget)
		{
			return;
		}
		
		Vector3 currentPos = speedTarget.position;
		// Inside FixedUpdate, deltaTime is the fixed step, so each sample spans one physics step.
		speedHistoryFixed[speedIndexFixed] = (currentPos-previousPosFixed).magnitude / Time.deltaTime;
		
		float total = 0;
		for (int i = 0; i < speedHistoryFixed.Length; i++)
		{
			total += speedHistoryFixed[i];
		}
		speedAverageFixed = total / speedHistoryFixed.Length;
		
		previousPosFixed = currentPos;
		++speedIndexFixed;
		if (speedIndexFixed >= speedHistoryFixed.Length) {
			speedIndexFixed = 0;
		}
	}
}
