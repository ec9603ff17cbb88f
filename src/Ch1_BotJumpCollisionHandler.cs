/*
 * While the jump button is in its jump state, each direct child of
 * disableChildCollidersOfThisObject is deactivated, and all are reactivated once it leaves that
 * state. collDisabled makes each loop run only on the change, not every frame.
 */
using UnityEngine;

public class Ch1_BotJumpCollisionHandler : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (!this.collDisabled && this.jumpButton.GetJumpButtonState() == ChargeJumpButton.MyState.jump)
		{
			this.collDisabled = true;
			for (int i = 0; i < this.disableChildCollidersOfThisObject.childCount; i++)
			{
				this.disableChildCollidersOfThisObject.GetChild(i).gameObject.SetActive(false);
			}
			return;
		}
		if (this.collDisabled && this.jumpButton.GetJumpButtonState() != ChargeJumpButton.MyState.jump)
		{
			this.collDisabled = false;
			for (int j = 0; j < this.disableChildCollidersOfThisObject.childCount; j++)
			{
				this.disableChildCollidersOfThisObject.GetChild(j).gameObject.SetActive(true);
			}
		}
	}

	public ChargeJumpButton jumpButton;

	public Transform disableChildCollidersOfThisObject;

	private bool collDisabled;
}
