/*
 * Each frame, enables cameraZoneGameobject only while the transporter reports DOCKED, and disables
 * it in every other state.
 */
using Gameplay.Bosses.Teleport;
using UnityEngine;

public class CustomCam_ToggleTriggerBasedOnTransporter : MonoBehaviour 
{
	public GuidReference transporter_ref;
 	public Transporter transporter;
	
	public GameObject cameraZoneGameobject;
	
	private void Awake()
	{
		// This registers with SceneActivator before Start, which resolves transporter_ref.
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start () 
	{
		// If the reference has no object, the transporter assigned in the inspector is kept.
		if (this.transporter_ref.gameObject != null)
		{
			this.transporter = this.transporter_ref.gameObject.GetComponent<Transporter>();
		}
	}

	private void Update () 
	{
		if (this.transporter.GetState()== Transporter.TransporterState.DOCKED)
		{
			this.cameraZoneGameobject.SetActive(true);
		}
		else
		{
			this.cameraZoneGameobject.SetActive(false); 
		}
	}
}
