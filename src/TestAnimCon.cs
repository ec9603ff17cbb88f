/*
 * With cheats enabled, keys 1 and 2 fire the matching test trigger on this object's Animator and
 * show the pressed number in the text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestAnimCon : MonoBehaviour
{
    Animator anim;
    public Text animDisplay;

    void Awake()
	{
        anim = GetComponent<Animator>();
	}


	private void Update()
	{
		if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.Alpha1))
		{
            anim.SetTrigger("_test1");
            animDisplay.text = "1";
        }
        if (Cheat.cheatsEnabled && Input.GetKeyDown(KeyCode.Alpha2))
        {
            anim.SetTrigger("_test2");
            animDisplay.text = "2";
        }
    }
}
