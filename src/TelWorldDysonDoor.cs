using UnityEngine;

public class TelWorldDysonDoor : MonoBehaviour
{

    public Animator[] animatorList;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            foreach (var t in animatorList)
            {
                // Forcing the closed state first lets P replay the opening from the start every
                // time.
                t.Play("closed idle");
                t.SetTrigger("_OpenDoor");
            }
        }
        
        
    }
}
