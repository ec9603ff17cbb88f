/*
 * When the player enters carrying a following key, activation toward keySwitch is forced once. If
 * requireCorrectKey is set, the key must already target that switch. The keyActivated event is
 * raised, and an optional external camera modifier then ramps its offset and zoom up over camTime
 * seconds.
 */
using UnityEngine;

// Trigger along with KeyFollower to activate KeySwitch
public class KeySwitchTrigger : MonoBehaviour 
{
	public delegate void KeySwitchTriggerEvent();
	public event KeySwitchTriggerEvent keyActivated;

	public KeySwitch keySwitch;
	public CameraBlendBoxTranslateFromPivot optional_cameraTranslatePivotLogic;
	public Vector3 targetOffset;
	public float zoomOffset;

	public float camTime = 3.0f;
	public bool requireCorrectKey;

	private Universe universe;
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	bool camFinished = false;
	float camTimer = 0.0f;
	bool triggerUsed = false;

	void Start () 
	{
		universe = Universe.GetUniverseInParent( this );
		
		if( optional_cameraTranslatePivotLogic )
		{
			externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			optional_cameraTranslatePivotLogic.AddExternalModifier( externalCameraBlendBoxModifier );
		}
	}

	void Update()
	{
		if( triggerUsed && !camFinished )
		{
			camTimer += Time.deltaTime;
			// Example: camTime 3 and camTimer 1.5 give half of targetOffset and zoomOffset.
			float camFrac = Mathf.InverseLerp( 0.0f, camTime, camTimer );

            if( externalCameraBlendBoxModifier )
            {
                externalCameraBlendBoxModifier.externalOffset = targetOffset * camFrac;
                externalCameraBlendBoxModifier.externalZoom = zoomOffset * camFrac;
            }

			if( camFrac >= 1.0f )
			{
				camFinished = true;
			}
		}
	}

	public bool IsTriggerUsed()
	{
		return triggerUsed;
	}

	void OnTriggerEnter( Collider coll )
	{
		// One use only; later entries are ignored.
		if( triggerUsed )
		{
			return;
		}

		if( coll == Globals.player.collider && Globals.player.GetKeyFollowingPlayer() != null )
		{
			if( requireCorrectKey == false || Globals.player.GetKeyFollowingPlayer().GetKeyTargetSwitch() == keySwitch )
                {
                    Globals.player.GetKeyFollowingPlayer().ForceActivation( keySwitch );

                    triggerUsed = true;

                    if( keyActivated != null )
                    {
                        keyActivated();
                    }

                    // Without a modifier there is nothing to animate, so Update is skipped from
                    // now on.
                    if( externalCameraBlendBoxModifier == null )
                    {
                        camFinished = true;
                    }
                }
		}

	}
}
