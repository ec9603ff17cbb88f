/*
 * Tilts and zooms a camera pivot once UnlockAbility_Generic reaches its unlockAbility stage.
 * Update polls that state while idle, then UpdateUnlock eases the values and finishes at 5 s.
 * LoadCompleted applies the end values directly.
 */
using UnityEngine;

public class UnlockAbility_TeleportExternal : MonoBehaviour
{
	private enum MyState { idle, unlocked, finished }

	public UnlockAbility_Generic unlockAbility;
	public CameraBlendBoxTranslateFromPivot camPivot;
	
	MyState myState;
	float stateTimer;

	void Start()
	{
		myState = MyState.idle;
	}
	

	public void LoadCompleted()
	{
		float lerpFrac = 1;


		camPivot.angleOffset = 5 * lerpFrac;
		camPivot.zoomOffset = Mathf.Lerp(0, -1, lerpFrac);

	}

	void UpdateUnlock()
	{
		stateTimer += Time.deltaTime;

		// Between 1 s and 5 s: at 3 s, f is 0.5, giving an angle of 2.5 and zoom -0.5.
		float f = Mathf.InverseLerp(1, 5, stateTimer);
		camPivot.angleOffset = 5 * f;
		camPivot.zoomOffset = Mathf.Lerp(0, -1, f);

		if(f >= 1)
		{
			myState = MyState.finished;
		}
	}

	void Update()
	{
		switch(myState)
		{
			case MyState.idle:
			{
				if(unlockAbility.GetState() == UnlockAbility_Generic.MyState.unlockAbility)
				{
					stateTimer = 0;

					myState = MyState.unlocked;
				}
			}
			break;

			case MyState.unlocked:
			{
				UpdateUnlock();
			}
			break;

		}
	}
}
