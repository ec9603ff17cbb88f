/*
 * While the player's collider is inside this trigger, moves the water height transform to
 * endTransform's height. On exit it restores the height captured at Start. Only the y coordinate
 * changes.
 */
using UnityEngine;

public class CloakBossSetWaterLevelHACK : MonoBehaviour
{
	public Transform endTransform;

	private float _startPosition;

	// Use this for initialization
	void Start () {
		_startPosition = Globals.waterRipplesFx.waterHeight.transform.position.y;
	}
	
	void OnTriggerEnter (Collider other) {
		if (other == Globals.player.collider)
		{
			var pos = Globals.waterRipplesFx.waterHeight.transform.position;
			pos.y = endTransform.position.y;
			Globals.waterRipplesFx.waterHeight.transform.position = pos;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			var pos = Globals.waterRipplesFx.waterHeight.transform.position;
			pos.y = _startPosition;
			Globals.waterRipplesFx.waterHeight.transform.position = pos;
		}
	}
	
}
