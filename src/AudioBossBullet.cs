/*
 * Plays boss attack sounds from universe events and picks big or small variants by the time since
 * the last of each. Start registers handlers for the prep, leg, amber and wave-jump events. A leg
 * or wave-jump attack plays big if more than attackTimeoutLegBig seconds have passed since the
 * last big one. Otherwise it plays small if more than attackTimeoutLegSmall seconds have passed
 * since the last small one, and otherwise nothing.
 */
using UnityEngine;

public class AudioBossBullet : UniverseBehaviour {

	[Header("Events")]
	public UniverseEvent evtLegAttackPrep;		// start of leg attack
	public UniverseEvent evtLegAttack;			// leg attack
	public UniverseEvent evtLegAttackAmber;
	public UniverseEvent evtWaveJump;
	public UniverseEvent evtShellOpen;

	public UniverseEvent evtBoss3Legs;
	public UniverseEvent evtBoss2Legs;
	public UniverseEvent evtBoss1Leg;

	[HelpBox("The first attack triggers a 'big' attack. The second before the 'big timeout' triggers a 'small' attack.")]
	[Header("Audio")]
	public AudioSourceController audAttackPrep;
	public AudioSourceController audLegAttackBig;
	public AudioSourceController audLegAttackSmall;
	public AudioSourceController audLegAttackAmber;
	public AudioSourceController audWaveJumpBig;
	public AudioSourceController audWaveJumpSmall;

	[Header("Attack Timeouts")]
	public float attackTimeoutLegBig = 7f;
	public float attackTimeoutLegSmall = 3f;

	/// <summary>
	/// Starting at -10 means an attack at time 0 sees 10 s elapsed, above both default timeouts,
	/// and plays big.
	/// </summary>
	float lastBigAttackTime = -10f;
	float lastSmallAttackTime = -10f;

	void Start () {
		this.evtLegAttackPrep.TryAddHandler(HandleEvtAttackPrep);
		this.evtLegAttack.TryAddHandler(HandleEvtLegAttack);
		this.evtLegAttackAmber.TryAddHandler(HandleEvtAttackAmber);
		this.evtWaveJump.TryAddHandler(HandleEvtWaveJump);
	}

	void HandleEvtAttackPrep(Object source, Object evtId)
	{
		float now = Time.time;
		float diffSmallAttack = now - lastSmallAttackTime;
		// The prep sound is skipped within attackTimeoutLegSmall of the last small attack.
		if (diffSmallAttack > this.attackTimeoutLegSmall) {
			Play(audAttackPrep);
		}
	}

	void HandleEvtWaveJump(Object source, Object evtId) {
		HandleEvtAttack(audWaveJumpSmall, audWaveJumpBig);
	}

	void HandleEvtLegAttack(Object source, Object evtId)
	{
		HandleEvtAttack(audLegAttackSmall, audLegAttackBig);
	}

	/// <summary>
	/// With the defaults, attacks at 10, 12, 14 and 16 s play big, small, nothing, small.
	/// </summary>
	void HandleEvtAttack(AudioSourceController audAttackSmall, AudioSourceController audAttackBig) {
		float now = Time.time;
		float diffBigAttack = now - lastBigAttackTime;
		// Any attack cuts the prep sound, whichever variant follows.
		StopIfPlaying(audAttackPrep);
		if (diffBigAttack > this.attackTimeoutLegBig) {
			StopIfPlaying(audAttackSmall);
			Play(audAttackBig);
			lastBigAttackTime = now;
			return;
		}

		float diffSmallAttack = now - lastSmallAttackTime;
		if (diffSmallAttack > this.attackTimeoutLegSmall) {
			Play(audAttackSmall);
			lastSmallAttackTime = now;
		}
	}

	void HandleEvtAttackAmber(Object source, Object evtId)
	{
		float now = Time.time;
		StopIfPlaying(audAttackPrep);
		Play(audLegAttackAmber);
		// Amber counts as a big attack, so a leg or wave-jump attack within attackTimeoutLegBig
		// seconds gets at most the small variant.
		this.lastBigAttackTime = now;
	}

	void Play(AudioSourceController asc) {
		Audio.Play(asc, this);
	}

	void StopIfPlaying(AudioSourceController asc) {
		if (asc.isPlaying()) {
			Audio.Stop(asc, this);
		}
	}

	/// <summary>
	/// The buttons also raise shell-open and leg-count events, which this class does not subscribe
	/// to.
	/// </summary>
	[Button]
	void TestLegAttackPrep() {
		UniverseEvent.Trigger(evtLegAttackPrep, this, "evtLegAttackPrep");
	}

	[Button]
	void TestLegAttack() {
		UniverseEvent.Trigger(evtLegAttack, this, "evtLegAttack");
	}

	[Button]
	void TestLegAttackAmber() {
		UniverseEvent.Trigger(evtLegAttackAmber, this, "evtLegAttackAmber");
	}

	[Button]
	void TestWaveJump() {
		UniverseEvent.Trigger(evtWaveJump, this, "evtWaveJump");
	}

	[Button]
	void TestSetShellOpen() {
		UniverseEvent.Trigger(evtShellOpen, this, "evtShellOpen");
	}

	[Button]
	void TestSet3Legs() {
		UniverseEvent.Trigger(evtBoss3Legs, this, "evtBoss3Legs");
	}

	[Button]
	void TestSet2Legs() {
		UniverseEvent.Trigger(evtBoss2Legs, this, "evtBoss2Legs");
	}

	[Button]
	void TestSet1Legs() {
		UniverseEvent.Trigger(evtBoss1Leg, this, "evtBoss1Leg");
	}

}
