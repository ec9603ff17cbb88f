/*
 * Activates the look-at object on the fourth plate press, then unsubscribes so that later presses
 * are ignored.
 */
using UnityEngine;

public class EnableLiftLookAtBridgeLogic : MonoBehaviour
{
	public GameObject lookAtGameobject;

	public PressurePlateInteractive pressurePlateInteractive;

	private int counter;

	void Start () {
		pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
	}

	void PressurePlateInteractive_plateDown()
	{
		counter++;

		if (counter == 4)
		{
			lookAtGameobject.SetActive(true);
			pressurePlateInteractive.plateDown -= PressurePlateInteractive_plateDown;
		}
	}
}
