using UnityEngine;

[ExecuteInEditMode]
public class shaTime : MonoBehaviour
{
	// control access speed
	public float timeScale;
	//materials
	public Material[] materials;

	public float stime;
	private float theStime;

	//Player position
	private Vector3 thePosition;
    // Start is called before the first frame update
    void Start()
    {
		theStime = 0;
	}

    // Update is called once per frame
    void Update()
    {
		// Travel time
		theStime += Time.deltaTime * timeScale;

		// apply to all materials in Array
		for (int i = 0; i < materials.Length; ++i)
		{
			// _stime integrates timeScale over time, so changing timeScale changes the speed
			// without a jump in the value.
			materials[i].SetFloat("_stime", theStime);
			materials[i].SetFloat("_timeScale", timeScale);
		}
	}
}
