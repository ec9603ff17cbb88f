using UnityEngine;

[ExecuteInEditMode]
public class PlayerPos : MonoBehaviour
{
	public Material[] materials;
	//Player
	public Transform thePlayer;
	//Player position
	private Vector3 thePosition;
	public bool testPosition;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
		// When testPosition is off, Globals.player must exist, also in edit mode, since this runs
		// there.
		if (testPosition)
        {
			thePosition = thePlayer.transform.position;
		}
        else
        {
			thePosition = Globals.player.transform.position;
        }
			
		for (int i = 0; i < materials.Length; ++i)
		{
			// The value is written to each material itself, so every renderer sharing it sees it.
			materials[i].SetVector("_PlayerPosition", thePosition);
		}
	}
}
