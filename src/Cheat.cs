/*
 * Developer cheat controller. UpdateCheatsPassword matches typed letter sequences that flip a
 * static cheats flag and spawn a guide key or a bot into the current universe. While the flag is
 * set, Update reads held keys each frame to change Time.timeScale and to hand orbs from the
 * Inspector list straight to the player. Handing an orb over swaps the player's carried orb into
 * the target's container, or drops it where the target was, then picks up the target through the
 * Globals player and warp manager. Start must run before a key is spawned, since it collects the
 * cheat keys under cheatKeysParent.
 */
using UnityEngine;
using Gameplay;
using InControl;
using Object = UnityEngine.Object;

public class Cheat : MonoBehaviour {

	/// <summary>
	/// Indexed by hotkey: Shift+1 takes orbs[0] up to Shift+5 for orbs[4]; Shift+T and the private
	/// int overload also index this array directly.
	/// </summary>
	public Orb[] orbs;

	public Transform cheatKeysParent;
	private KeySwitch keySwitch;
	private Key[] cheatKeys;

	/// <summary>
	/// Static, so every Cheat instance shares one flag and it keeps its value for as long as the
	/// static field lives; Update does nothing while it is false.
	/// </summary>
	public static bool cheatsEnabled;
	/// <summary>
	/// Can only switch cheats on at Start; leaving it false does not clear a flag that is already
	/// set.
	/// </summary>
	public bool cheatsEnabledOnStart = false;

	/// <summary>
	/// Progress through the C-H-E-A-T sequence, from 0 to 5.
	/// </summary>
	private int passwordCounter = 0;
	private int keyPasswordCounter = 0;
	private int _botPasswordCounter = 0;

	public static Cheat instance;

	/// <summary>
	/// Next unused entry in cheatKeys; each manual key is handed out once, in child order.
	/// </summary>
	private int cheatKeyIndex;

	public OrbBot cheatBotPrefab;

	private OrbContainer lastOrbContainer;

	/// <summary>
	/// The last Cheat to wake becomes the shared instance; OnDestroy sets it to null even if
	/// another Cheat has since taken its place.
	/// </summary>
	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		instance = null;
	}

	void Start() {
		if (cheatsEnabledOnStart) {
			cheatsEnabled = true;
		}

		// Passing true includes inactive keys, which SpawnCheatKey activates one at a time.
		cheatKeys = cheatKeysParent.GetComponentsInChildren<Key>(true);
		keySwitch = cheatKeysParent.GetComponentInChildren<KeySwitch>();
    }

	public void EnableCheats() {
		ToggleCheatsEnabled();
	}

	public void ClearConsole() {
		Debug.ClearDeveloperConsole();
		Debug.developerConsoleVisible = false;
	}

	public KeySwitch GetCheatKeySwitch() {
		return keySwitch;
	}

	/// <summary>
	/// Null input does nothing. If the orb sits in a container, that container is emptied and the
	/// carried orb, if any, is attached there at orbAttachPos. If the orb is loose, the carried orb
	/// is dropped, stops following anything and is placed at the orb's position. In both cases the
	/// orb is picked up, marked fully carried, made to follow orbCarryTransform and reparented to
	/// the current universe.
	/// </summary>
	public void CheatOrbToPlayer(Orb orb) {
		if (orb == null)
			return;

		Orb carriedOrb = Globals.player.GetCarriedOrb();
		OrbContainer orbContainer = orb.GetCurrentOrbContainer();
		if (orbContainer) { // put carried orb in the old orb container
			// Both sides of the link are cleared first so the container is free to take the
			// carried orb.
			orbContainer.SetOrbToNull();
			orb.SetCurrentOrbContainer(null);

			if (carriedOrb) {
				Globals.player.RemoveOrb();
				orbContainer.AttachOrb(carriedOrb);
				carriedOrb.transformToFollow = orbContainer.orbAttachPos;
				carriedOrb.transform.position = orbContainer.orbAttachPos.position;
			}
		} else if (carriedOrb) {
			Globals.player.RemoveOrb();

			// place carried orb where the orb is
			carriedOrb.transformToFollow = null;
			carriedOrb.transform.position = orb.transform.position;
		}

		Globals.player.PickUpOrb(orb);
		Globals.player.SetOrbIsFullyCarried();
		orb.SetTransformToFollow(Globals.player.orbCarryTransform);
		orb.SetParentUniverse(Globals.warpManager.GetCurrentUniverse());
	}

	/// <summary>
	/// Keeps the following key and the camera at their old offsets from the player, so neither is
	/// left behind. Example: a camera 10 units behind the player ends 10 units behind newPos. The
	/// camera's target and zoom offsets are then reset to zero.
	/// </summary>
	public static void TeleportPlayer(Vector3 newPos) {
		Vector3 keyPos = Vector3.zero;
		// Offsets are measured before the move because they are relative to the old player
		// position.
		if (Globals.player.GetKeyFollowingPlayer() != null) {
			keyPos = Globals.player.GetKeyFollowingPlayer().transform.position - Globals.player.transform.position;
		}
		Vector3 cameraPos = Globals.cameraScript.transform.position - Globals.player.transform.position;

		Globals.player.transform.position = newPos;
		if (Globals.player.GetKeyFollowingPlayer()) {
			Globals.player.GetKeyFollowingPlayer().transform.position = Globals.player.transform.position + keyPos;
		}
		Globals.cameraScript.transform.position = Globals.player.transform.position + cameraPos;
		Globals.cameraScript.SetTargetOffset(Vector3.zero, false);
		Globals.cameraScript.SetZoomOffset(0, false);
	}


	/// <summary>
	/// Three word matchers read the same key stream. A counter advances only when the exact next
	/// letter is pressed; any other key, including the word's first letter again, resets it to 0.
	/// Example: C, C, H leaves passwordCounter at 0, so the word must be retyped from C.
	/// </summary>
	void UpdateCheatsPassword() {
		if (Input.anyKeyDown) {
			if (passwordCounter == 0 && Input.GetKeyDown(KeyCode.C))
				passwordCounter++;
			else if (passwordCounter == 1 && Input.GetKeyDown(KeyCode.H))
				passwordCounter++;
			else if (passwordCounter == 2 && Input.GetKeyDown(KeyCode.E))
				passwordCounter++;
			else if (passwordCounter == 3 && Input.GetKeyDown(KeyCode.A))
				passwordCounter++;
			else if (passwordCounter == 4 && Input.GetKeyDown(KeyCode.T))
				passwordCounter++;
			else
				passwordCounter = 0;

			if (passwordCounter == 5) {
				passwordCounter = 0;
				ToggleCheatsEnabled();
			}
		}

		// At 3 a key is spawned; the counter stays at 3 until the next key press falls through to
		// the reset, so each typed word spawns once. The BOT matcher below works the same way.
		if (cheatsEnabled && Input.anyKeyDown) {
			if (keyPasswordCounter == 0 && Input.GetKeyDown(KeyCode.K))
				keyPasswordCounter++;
			else if (keyPasswordCounter == 1 && Input.GetKeyDown(KeyCode.E))
				keyPasswordCounter++;
			else if (keyPasswordCounter == 2 && Input.GetKeyDown(KeyCode.Y))
				keyPasswordCounter++;
			else
				keyPasswordCounter = 0;

			if (keyPasswordCounter == 3) {
				SpawnCheatKey();
			}
		}

		if (cheatsEnabled && Input.anyKeyDown) {
			if (_botPasswordCounter == 0 && Input.GetKeyDown(KeyCode.B))
				_botPasswordCounter++;
			else if (_botPasswordCounter == 1 && Input.GetKeyDown(KeyCode.O))
				_botPasswordCounter++;
			else if (_botPasswordCounter == 2 && Input.GetKeyDown(KeyCode.T))
				_botPasswordCounter++;
			else
				_botPasswordCounter = 0;

			if (_botPasswordCounter == 3) {
				SpawnCheatBot();
			}
		}
	}

	/// <summary>
	/// Static so it can flip the static flag; it announces the new state through the cheat system's
	/// popup handler.
	/// </summary>
	private static void ToggleCheatsEnabled() {
		cheatsEnabled = !cheatsEnabled;

		if (cheatsEnabled) {
			Globals.instance.cheatSystem.popupHandler.Popup("CHEATS ENABLED");
		} else {
			Globals.instance.cheatSystem.popupHandler.Popup("CHEATS DISABLED");
		}
	}

	void SpawnCheatBot() {
		// Placed at the player's position, then reparented with worldPositionStays true so it
		// keeps that spot inside the current universe.
		GameObject obj = Instantiate(cheatBotPrefab, Globals.player.transform.position, Quaternion.identity).gameObject;
		obj.transform.SetParent(Globals.warpManager.GetCurrentUniverse().transform, true);
	}

	/// <summary>
	/// Does nothing if a key already follows the player. Prefers the key from a hive within 40
	/// units; otherwise it takes the next manual key and aims it at the nearest key switch by
	/// weighted distance. The key appears 4 units above the player and leaves its hive.
	/// </summary>
	void SpawnCheatKey() {
		if (Globals.player.GetKeyFollowingPlayer() != null) {
			// player already has key following him / her
			return;
		}

		Key key = null;
		if (Globals.warpManager.GetCurrentUniverse().keyHives.Count > 0) {
			// Not a nearest search: each hive in range overwrites key, so the last one in list
			// order wins.
			for (int i = 0; i < Globals.warpManager.GetCurrentUniverse().keyHives.Count; i++) {
				// Compares squared distance with 40*40 = 1600, so no square root is taken.
				if ((Globals.warpManager.GetCurrentUniverse().keyHives[i].transform.position - Globals.player.transform.position).sqrMagnitude < 40*40) {
					key = Globals.warpManager.GetCurrentUniverse().keyHives[i].GetKeyInHive();
				}
			}
		}

		// Stops only when no hive key was found and every manual key has been used.
		if (key == null && cheatKeyIndex == cheatKeys.Length) {
			// no more manual keys left
			return;
		}

		Key theKey = key;
		if (theKey == null) {
			theKey = cheatKeys[cheatKeyIndex];
			cheatKeyIndex++;
		}

		// Hive keys keep whatever target they already have; only manual keys get a switch
		// assigned.
		if (key == null && Globals.warpManager.GetCurrentUniverse().keySwitches.Count > 0) {
			// get closest keyswitch
			float closestDist = float.MaxValue;
			KeySwitch closest = null;
			for (int i = 0; i < Globals.warpManager.GetCurrentUniverse().keySwitches.Count; i++) {
				Vector3 vec = Globals.warpManager.GetCurrentUniverse().keySwitches[i].transform.position - Globals.player.transform.position;
				// Negative components are stretched before squaring. Example: a switch at z = -10
				// counts as -15, giving 225, so a switch ahead at z = +14, giving 196, wins
				// although it is farther away.
				if (vec.z < 0) // keyswitches behind player should not get priority as much
					vec.z *= 1.5f;
				if (vec.x < 0)
					vec.x *= 1.2f;

				float sqrDist = vec.sqrMagnitude;
				if (sqrDist < closestDist) {
					closestDist = sqrDist;
					closest = Globals.warpManager.GetCurrentUniverse().keySwitches[i];
				}
			}

			theKey.SetTargetKeySwitch(closest);
		}

		theKey.gameObject.SetActive(true);
		theKey.transform.position = Globals.player.transform.position + Vector3.up * 4;
		theKey.LeaveHive();
	}

	private enum CheatInputType {
		None,
		SpeedUp,
		SlowDown,
	}

	/// <summary>
	/// With no cheat input it writes 1, so a speed change lasts only while its key is held. It does
	/// not write Time.timeScale while TimeManager reports a pause.
	/// </summary>
	void UpdateGameSpeed() {
		if (Globals.uiManager.TimeManager.IsPaused || Globals.uiManager.TimeManager.IsPaused)
			return;

		CheatInputType cheatInputType = GetCheatInputType();
		if (cheatInputType == CheatInputType.SlowDown) {
			Time.timeScale = 0.15f;
		} else if (cheatInputType == CheatInputType.SpeedUp) {
			Time.timeScale = 5.0f;
		} else {
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// SpeedUp is tested first, so Accelerate with LeftControl speeds up; holding LeftShift blocks
	/// SpeedUp, so Accelerate with Shift falls through to the LeftControl check.
	/// </summary>
	private CheatInputType GetCheatInputType() {
		if (PlayerInput.Actions.Accelerate != null && PlayerInput.Actions.Accelerate.IsPressed && !Input.GetKey(KeyCode.LeftShift))
			return CheatInputType.SpeedUp;
		if (Input.GetKey(KeyCode.LeftControl))
			return CheatInputType.SlowDown;
		return CheatInputType.None;
	}

	void Update() {
		if (!cheatsEnabled)
			return;

		UpdateGameSpeed();

		// Each hotkey needs LeftShift held and the digit newly pressed; the length check keeps a
		// short orbs array from being read past its end.
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha1) && orbs.Length >= 1) {
			CheatOrbToPlayer(orbs[0]);
		}

		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha2) && orbs.Length >= 2) {
			CheatOrbToPlayer(orbs[1]);
		}

		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha3) && orbs.Length >= 3) {
			CheatOrbToPlayer(orbs[2]);
		}

		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha4) && orbs.Length >= 4) {
			CheatOrbToPlayer(orbs[3]);
		}

		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha5) && orbs.Length >= 5) {
			CheatOrbToPlayer(orbs[4]);
		}

		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.T)) {
			orbs[1].orbAbilityComponent.cloakOrbAbility.RemoteActivateCloakToggle(null);
		}
	}

	private void GetOrbTransversium() {
		CheatOrbToPlayer(0);
	}
	private void GetOrbCloak() {
		CheatOrbToPlayer(1);
	}
	private void GetOrbHologram() {
		CheatOrbToPlayer(2);
	}
	private void GetOrbBullet() {
		CheatOrbToPlayer(3);
	}

	private void CheatOrbToPlayer(int orbIdx) {
		Orb orb = orbs[orbIdx];
		// Read before the move, because CheatOrbToPlayer(Orb) sets the orb's container to null.
		lastOrbContainer = orb.GetCurrentOrbContainer();
		CheatOrbToPlayer(orb);
	}

	private void CheatUnlockAbility() {
		Globals.player.GetCarriedOrb().UnlockAbility(true);
	}

	private void CheatDiscardOrbHeld() {
		if (Globals.player.GetCarriedOrb() != null) {
			Globals.player.RemoveOrb();
		}
	}

	/// <summary>
	/// Writes 1 to the PlayerInvincible config option; the disable method below writes 0.
	/// </summary>
	private void CheatInvincibilityEnable() {
		Globals.instance.config.SetValue(GameConfig.Options.PlayerInvincible, 1);
	}
	
	private void CheatInvincibilityDisable() {
		Globals.instance.config.SetValue(GameConfig.Options.PlayerInvincible, 0);
	}
}
