/*
 * When the player enters the trigger, shows the end-of-demo canvas and calls both of the player's
 * freeze methods. At Start it deactivates the referenced object if the reference resolves. Awake
 * hands the component to SceneActivator.SleepUntilScenesLoaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;

// Shows the end of demo screen and freezes the player
public class EndDemoTrigger : MonoBehaviour
{
	public AnimationCurve curve;
	public GameObject endOfDemoCanvas;
	public GuidReference deactivate_ref;
	
	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

    private void Start()
    {
        if (deactivate_ref.gameObject)
        {
			deactivate_ref.gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
		if(other == Globals.player.collider)
		{
			endOfDemoCanvas.SetActive(true);
			Globals.player.FreezePhysics();
			Globals.player.Freeze();
		}
    }
}
