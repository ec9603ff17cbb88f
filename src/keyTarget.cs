using UnityEngine;

[ExecuteInEditMode]
public class keyTarget : UniverseBehaviour
{
    public Material[] materials;

	// Calculate time
	public float theTime;

	// Time increaser
	public float timeScale;

	// Distance between player and shader
	public float dist;
	private Transform player;

	// NOISE BLOCK
	private float distanceApart;

	// Calculate max distance in Unity
	public float maxDistance;
	public float minDistance;

	// Calculate max speed
	public float minSpeed;
	public float maxSpeed;

	// Calculate noise
	public float theNoise;
	public float noiseRange;

	// Calculate noise max distance
	public float maxDistanceNoise;
	public float minDistanceNoise;

	// Calculate max noise
	public float maxNoise;
	public float minNoise;

    // Start is called before the first frame update
    void Start()
    {
		theTime = 0;
		theNoise = 0;
    }

    // Update is called once per frame
    void Update()
    {
		// In edit mode the player is found once by type and cached. In play mode it is reread from
		// Globals every frame.
		if (!Application.isPlaying && player == null)
		{
			player = FindObjectOfType<Player>().transform;
		}
		if (Application.isPlaying)
		{
			player = Globals.player.transform;
		}

		Vector3 pPos = player.position;

		// Travel time
		theTime += Time.deltaTime * timeScale;

		float dt = Time.deltaTime;

		if (player != null)
		{
			// Get distance between player and shader
			float d = Vector3.Distance(pPos, transform.position);
			// The arguments are reversed: t is 0 at maxDistance or farther and 1 at minDistance or
			// nearer. For example, max 10, min 2 and d 6 give t 0.5, so the speed is midway
			// between maxSpeed and minSpeed.
			float t = Mathf.InverseLerp(maxDistance, minDistance, d);
			timeScale = Mathf.Lerp(maxSpeed, minSpeed, t);

			// Apply noise
			float d2 = Vector3.Distance(pPos, transform.position);
			float t2 = Mathf.InverseLerp(maxDistanceNoise, minDistanceNoise, d2);
			// The same far-to-near mapping applies here, from maxNoise down to minNoise.
			noiseRange = Mathf.Lerp(maxNoise, minNoise, t2);
		}

		// Apply all changes in shader
		for (int i = 0; i < materials.Length; ++i)
		{
			materials[i].SetFloat("_theTime", theTime);
			materials[i].SetFloat("_timeScale", timeScale);
			materials[i].SetFloat("_noiseRange", noiseRange);
		}
	}
}
