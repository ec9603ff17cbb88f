/*
 * Mirrors a bomb beetle's state machine in sound. Update compares the beetle's state with the last
 * one handled and, on a change, plays or stops the dig, flying, carried and popup sounds for the
 * new state.
 */
using UnityEngine;

public class AudioBombBeetle : UniverseBehaviour
{
	[Header("Bomb Beetle")]
	public BombBeetle bombBeetle;
	public AudioSourceController audioBeetleDig;
	public AudioSourceController audioBeetleFlying;
	public AudioSourceController audioBeetleCarried;
	public AudioSourceController audioBeetlePopup;
	public AudioSourceController audioBeetleExplode;

	/// <summary>
	/// Starts at the enum's default value, so a beetle already in that state causes no sound change
	/// at startup.
	/// </summary>
	BombBeetle.MyState beetleState;

	void Update()
	{
		if (this.bombBeetle.state != beetleState)
		{
			HandleBeetleStateChange(this.bombBeetle.state);
			beetleState = this.bombBeetle.state;
		}
	}

	void HandleBeetleStateChange(BombBeetle.MyState newState)
	{
		switch (newState)
		{
			// Hidden silences the dig, flying and carried sounds.
			case BombBeetle.MyState.hidden:
				Audio.Stop(this.audioBeetleDig, this);
				Audio.Stop(this.audioBeetleFlying, this);
				Audio.Stop(this.audioBeetleCarried, this);
				break;

			case BombBeetle.MyState.inSand:
				Audio.Stop(this.audioBeetleFlying, this);
				Audio.Play(this.audioBeetleDig, this);
				break;

			case BombBeetle.MyState.flying:
				Audio.Stop(this.audioBeetleDig, this);
				Audio.Play(this.audioBeetleFlying, this);
				// Popup is only ever started here, never stopped by this class.
				Audio.Play(this.audioBeetlePopup, this);
				break;

			case BombBeetle.MyState.backToSand:
				Audio.Stop(this.audioBeetleCarried, this);
				Audio.Stop(this.audioBeetleFlying, this);
				break;

			case BombBeetle.MyState.carried:
				Audio.Stop(this.audioBeetleFlying, this);
				Audio.Play(this.audioBeetleCarried, this);
				break;

			case BombBeetle.MyState.playerCaught:
				Audio.Stop(this.audioBeetleDig, this);
				break;
			case BombBeetle.MyState.hitByBoss:
				Audio.Stop(this.audioBeetleFlying, this);
				break;

			case BombBeetle.MyState.exploded:
				Audio.Stop(this.audioBeetleCarried, this);
				Audio.Stop(this.audioBeetleFlying, this);
				break;

			// The start states and any other value leave sounds unchanged.
			case BombBeetle.MyState.hiddenStart:
			case BombBeetle.MyState.hiddenStartWaitToAppear:
				break;

			default:
				break;
		}
	}

	[RuntimeInfo]
	public string ToDebugString() {
		var v = string.Empty;
		v += string.Format("\nbeetle state: [{0}]", this.beetleState);

		return v;
	}
}
