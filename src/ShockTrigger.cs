using UnityEngine;

[ExecuteInEditMode]
public class ShockTrigger : UniverseBehaviour 
{
	
	// set the _PushDistance of a Image Effect
	// to animate fulscreen deformations.
		
	//Min Distance
	[Range(-20.0f, 0.0f)]
	public float DistMin;
	//Max Distance
	[Range(0.0f, 16.0f)]
	public float DistMax;
	
	//Duration
	public float Duration;
	    
   	//Curve
	public AnimationCurve distCurve;
	
	// Materials that implement the the deformation effect
	public Material[] materials;
	
	/// <summary>
	/// -1 marks an idle wave. From 0 upward the wave is running.
	/// </summary>
	public float shockProgress01 = -1.0f; // -1 is inactive
	public ParticleSystem shockBurst;

	// own read-onlies
	public float dist;

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		float dt = Time.deltaTime;

		// progress time
		if(shockProgress01 >= 0)
        {
			// Progress can pass 1 for one frame before the reset. For example, with Duration 2 and
			// dt 0.5 it goes 0, 0.25, ... 1.0, 1.25, then -1.
			if(shockProgress01 <= 1)
            {
				// Duration must be positive. Zero makes progress infinite after one frame.
				shockProgress01 += dt / Duration;
            }
            else
            {
				shockProgress01 = -1;
            }
        }

		//animate distance using curve
		float tVal = distCurve.Evaluate(shockProgress01);

		dist = Mathf.Lerp(DistMin, DistMax, tVal);
		for (int i = 0; i < materials.Length; ++i) {
            materials[i].SetFloat("_PushDistance", dist);
		}
	}

	[Button]
	void StartWave()
    {
		shockProgress01 = 0;
		shockBurst.Play();
    }
}
