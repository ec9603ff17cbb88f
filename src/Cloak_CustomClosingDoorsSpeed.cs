/*
 * Slows two doors while the orb is detached from the switch and restores their speed when it is
 * attached again. Both doors use door1's speed as recorded in Start; with scale 0.8, a speed of 4
 * becomes 3.2.
 */
using UnityEngine;

public class Cloak_CustomClosingDoorsSpeed : MonoBehaviour
{
	private void Start()
	{
		this.orbSwitch.orbAttached += new OrbSwitch.OrbSwitchEvent(this.OrbSwitch_orbAttached);
		this.orbSwitch.orbDetached += new OrbSwitch.OrbSwitchEvent(this.OrbSwitch_orbDetached);
		this.originalSpeed = this.door1.moveSpeed;
	}

	private void OrbSwitch_orbDetached()
	{
		this.door1.moveSpeed = this.originalSpeed * this.orbRemovedSpeedScale;
		this.door2.moveSpeed = this.originalSpeed * this.orbRemovedSpeedScale;
	}

	private void OrbSwitch_orbAttached()
	{
		this.door1.moveSpeed = this.originalSpeed;
		this.door2.moveSpeed = this.originalSpeed;
	}

	public Door door1;

	public Door door2;

	public OrbSwitch orbSwitch;

	public float orbRemovedSpeedScale = 0.8f;

	private float originalSpeed;
}
