/*
 * Runs one tile of a boss arena: player presence, a timed sticky state, a blinking danger warning,
 * destruction with a timed rebuild, and a stomp ripple that travels to neighbouring tiles. All
 * coordination goes through the shared arena handler. The tile reports the player entering or
 * leaving and sticky changes to it, and asks it for neighbour tiles, the destroyed-tile count and
 * bomb orbs. Update checks deadlines against Time.time and animates the collider, and LateUpdate
 * restores the plain floor when the fractured animation resets. SetBossDefeated stops all
 * per-frame work.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
	public class BossTeleportArenaTile : MonoBehaviour
	{
		public Vector3 Position
		{
			get
			{
				return this.transform.position;
			}
		}

		public bool IsSticky
		{
			get
			{
				return this._isSticky;
			}
		}

		private void Awake()
		{
			this._moveSpeedRandom = UnityEngine.Random.Range(-25, 25);
			this.destroyedColliderObject.SetActive(false);
			this._materialPropertyFloor = new MaterialPropertyBlock();
			this._materialPropertyPillar = new MaterialPropertyBlock();
			this._materialPropertySticky = new MaterialPropertyBlock();
			// Reads each renderer's current block first, so the later SetPropertyBlock calls keep
			// any existing overrides and change only the colors written here.
			this.floorRenderer.GetPropertyBlock(this._materialPropertyFloor, 0);
			this.pillarRenderer.GetPropertyBlock(this._materialPropertyPillar, 0);
			this.stickyRenderer.GetPropertyBlock(this._materialPropertySticky, 0);
			this.SetFloorBlinkValue(false);
			// Kept so SetStickyDisabled can put the floor's base color back.
			this._initialFloorColor = this.floorRenderer.sharedMaterial.GetColor(BossTeleportArenaTile.BaseColor);
			this._nextBlink = -1f;
			this.collisionEvents.OnTriggerEnterEvent += this.CollisionEventsOnTriggerEnterEvent;
			this.collisionEvents.OnTriggerExitEvent += this.CollisionEventsOnTriggerExitEvent;
			// The resting position. _colliderObjectLocalPosition is the target Update eases
			// toward, and SetDestroyed switches it between this and 60 units below.
			this._initialLocalPosition = this.colliderObject.transform.localPosition;
			this._colliderObjectLocalPosition = this._initialLocalPosition;
			if (Application.isEditor)
			{
				this.fracturedFloorAnimator.gameObject.AddComponent<Annotation>().type = Annotation.Type.Error;
			}
		}

		/// <summary>
		/// Stays true after SetDestroyed(false) until Update's rebuild delay runs out, while
		/// IsDestroyState turns false at once.
		/// </summary>
		public bool IsDestroyed()
		{
			return this.destroyedColliderObject.activeSelf;
		}

		public bool IsDestroyState()
		{
			return this._isDestroyed;
		}

		/// <summary>
		/// Writes warningColor, or black to clear it, into the emission of the blocks and pushes
		/// them to the renderers.
		/// </summary>
		private void SetFloorBlinkValue(bool state)
		{
			this._materialPropertyFloor.SetColor(BossTeleportArenaTile.EmissionColor, state ? this.warningColor : Color.black);
			this._materialPropertyPillar.SetColor(BossTeleportArenaTile.EmissionColor, state ? this.warningColor : Color.black);
			this._materialPropertySticky.SetColor(BossTeleportArenaTile.EmissionColor, state ? this.warningColor : Color.black);
			this.floorRenderer.SetPropertyBlock(this._materialPropertyFloor, 0);
			this.pillarRenderer.SetPropertyBlock(this._materialPropertyPillar, 0);
			this.stickyRenderer.SetPropertyBlock(this._materialPropertyPillar, 0);
		}

		private void CollisionEventsOnTriggerEnterEvent(Collider coll)
		{
			// Only the player's collider counts. The handler is told before the local flag
			// changes.
			if (coll != Globals.player.collider)
			{
				return;
			}
			this._bossTeleportArenaHandler.AddPlayerToArenaTile(this);
			this.playerIsInTrigger = true;
		}

		private void CollisionEventsOnTriggerExitEvent(Collider coll)
		{
			if (coll != Globals.player.collider)
			{
				return;
			}
			this._bossTeleportArenaHandler.RemovePlayerFromArenaTile(this);
			this.playerIsInTrigger = false;
		}

		/// <summary>
		/// The sound plays only on the change into sticky, so calling again just moves the
		/// deadline. Called at t=10 with 5, it ends once Time.time passes 15. It also clears any
		/// pending auto-switch and hides the floor while the fractured animator plays "Disappear".
		/// </summary>
		public void SetStickyEnabled(float stickyDuration)
		{
			if (!this._isSticky)
			{
				Audio.Play(this.audActivateBrainFloor, this);
			}
			this._isSticky = true;
			this._bossTeleportArenaHandler.UpdateArenaTiles();
			this._currentStickyDuration = Time.time + stickyDuration;
			this._autoSwitchToDangerTime = -1f;
			this.SetTelegrafDangerState(false, -1f);
			this.SetFloorBlinkValue(false);
			this.floorRenderer.enabled = false;
			this.fracturedFloorAnimator.gameObject.SetActive(true);
			this.fracturedFloorAnimator.Play("Disappear");
		}

		/// <summary>
		/// The floor renderer is not turned back on here. LateUpdate does that when the animator
		/// reaches "Reset". The restored base color reaches the renderer through
		/// SetFloorBlinkValue's SetPropertyBlock.
		/// </summary>
		public void SetStickyDisabled()
		{
			if (this._isSticky)
			{
				Audio.Play(this.audDeactivateBrainFloor, this);
			}
			this._isSticky = false;
			this._bossTeleportArenaHandler.UpdateArenaTiles();
			this._materialPropertyFloor.SetColor(BossTeleportArenaTile.BaseColor, this._initialFloorColor);
			this.SetFloorBlinkValue(false);
			this.fracturedFloorAnimator.Play("Appear");
		}

		/// <summary>
		/// A true state with a positive duration schedules a switch to sticky. A false state stops
		/// the blink but keeps any pending switch, which only SetStickyEnabled clears.
		/// </summary>
		public void SetTelegrafDangerState(bool state, float autoSwitchToDangerDuration = -1f)
		{
			if (state)
			{
				this.SetFloorBlinkValue(true);
				this._nextBlink = Time.time;
				if (autoSwitchToDangerDuration > 0f)
				{
					this._autoSwitchToDangerTime = Time.time + autoSwitchToDangerDuration;
					return;
				}
			}
			else
			{
				this._nextBlink = -1f;
				this.SetFloorBlinkValue(false);
			}
		}

		private void Update()
		{
			if (this._bossDefeated)
			{
				return;
			}
			// A destroyed tile rebuilds itself 12 seconds after SetDestroyed(true).
			if (this._destroyedTime > 0f && Time.time > this._destroyedTime + 12f && this._isDestroyed)
			{
				this.SetDestroyed(false);
			}
			if (this._currentStickyDuration > 0f && Time.time > this._currentStickyDuration && this._isSticky)
			{
				this.SetStickyDisabled();
			}
			// This fires once, because SetStickyEnabled sets the switch time back to -1.
			if (this._autoSwitchToDangerTime > 0f && Time.time > this._autoSwitchToDangerTime)
			{
				this.SetStickyEnabled(5f);
			}
			// _stickyFrac moves 0.5 per second, so a full change takes 2 seconds. Lerp clamps its
			// input, so the scale reaches 1 once the fraction hits 0.2, which is 0.4 seconds in.
			this._stickyFrac = Mathf.MoveTowards(this._stickyFrac, this._isSticky ? 1f : 0f, Time.deltaTime * 0.5f);
			float stickyBlend = this.stickyFracCurve.Evaluate(this._stickyFrac);
			this.stickyFloorObject.transform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1f, this._stickyFrac * 5f);
			this.stickyFloorObject.transform.localPosition = new Vector3(0f, Mathf.Lerp(-0.15f, 0f, stickyBlend), 0f);
			this.stickyRenderer2.transform.localPosition = new Vector3(0f, Mathf.Lerp(-0.2f, 0f, stickyBlend), 0f);
			this.stickyRenderer2.enabled = (stickyBlend > 0f);
			// The stomp timer counts down from 1, so the curve is sampled from 0 to 1. That moves
			// the collider from _stompImpact units above rest back down to rest.
			if (this._stompImpactTimer > 0f)
			{
				this._stompImpactTimer -= Time.deltaTime;
				this.colliderObject.transform.localPosition = Vector3.Lerp(this._initialLocalPosition + Vector3.up * this._stompImpact, this._initialLocalPosition, this.stompImpactCurve.Evaluate(1f - this._stompImpactTimer));
			}
			else
			{
				// With no stomp running, the collider moves toward its target at 200 units per
				// second once delayTimer passes delay.
				this.delayTimer += Time.deltaTime;
				if (this.delayTimer > this.delay)
				{
					this.colliderObject.transform.localPosition = Vector3.MoveTowards(this.colliderObject.transform.localPosition, this._colliderObjectLocalPosition, Time.deltaTime * this._animateSpeed);
				}
			}
			// Ends a rebuild: after the delay, the destroyed collider is hidden and the reset
			// particles and sound play once.
			if (this.destroyedColliderObject.activeSelf && !this._isDestroyed && this.delayTimer > this.delay)
			{
				this.destroyedColliderObject.SetActive(false);
				this.particleTileReset.Play();
				Audio.PlayAtPos(this.audTileReset, this.Position, this);
			}
		}

		private void LateUpdate()
		{
			if (!this.fracturedFloorAnimator.gameObject.activeInHierarchy)
			{
				return;
			}
			AnimatorStateInfo currentAnimatorStateInfo = this.fracturedFloorAnimator.GetCurrentAnimatorStateInfo(0);
			// Shows the whole floor again and hides the fractured copy once the animator has come
			// back to "Reset".
			if (!this.floorRenderer.enabled && currentAnimatorStateInfo.IsName("Reset"))
			{
				this.floorRenderer.enabled = true;
				this.fracturedFloorAnimator.gameObject.SetActive(false);
			}
		}

		public void SetDestroyed(bool state)
		{
			// Destroying shows the destroyed collider, stops the warning, plays effects, sets the
			// target 60 units down and starts the 12-second rebuild clock. It also removes any
			// bomb orb at the tile. Rebuilding waits 0.25 s per tile the handler counts as
			// destroyed, so 4 gives a 1-second delay.
			if (state)
			{
				this.destroyedColliderObject.SetActive(true);
			}
			this.SetTelegrafDangerState(false, -1f);
			this._isDestroyed = state;
			if (state)
			{
				this.delay = 0f;
				this.particleTileDestroyed.Play();
				Audio.PlayAtPos(this.audTileDestroy, this.Position, this);
			}
			else
			{
				this.delay = this._bossTeleportArenaHandler.GetDestroyedTilesCount() * 0.25f;
			}
			this._colliderObjectLocalPosition = (state ? (this._initialLocalPosition + Vector3.down * 60f) : this._initialLocalPosition);
			this._destroyedTime = (state ? Time.time : -1f);
			this.delayTimer = 0f;
			if (state)
			{
				BossTeleportBombOrb bombOrbAtPosition = this._bossTeleportArenaHandler.GetBombOrbAtPosition(base.transform.position);
				if (bombOrbAtPosition != null)
				{
					bombOrbAtPosition.DestroyThis();
				}
			}
		}

		public void PlayBossDestroyParticles()
		{
			this.particleTileDestroyedByBoss.Play();
		}

		public float GetEdge1Distance(Vector3 pos)
		{
			// A signed distance along the edge transform's local z axis.
			return this.edge1.InverseTransformPoint(pos).z;
		}

		public float GetEdge2Distance(Vector3 pos)
		{
			return this.edge2.InverseTransformPoint(pos).z;
		}

		[ContextMenu("DebugSetNoTeleport")]
		private void DebugSetNoTeleport()
		{
			// The deadline is so far off that the tile stays sticky.
			this.SetStickyEnabled(1e+08f);
		}

		/// <summary>
		/// Impacts under 0.3 stop the ripple, and a tile that is still bouncing ignores new ones.
		/// Direction 0 is the origin: it sends half the amount both ways without moving itself. For
		/// example, 2 gives neighbours 1, then 0.5, and then 0.25 stops.
		/// </summary>
		public void StompImpact(float delay, float amount, int direction = 0)
		{
			if (this._stompImpactTimer > 0f)
			{
				return;
			}
			if (amount < 0.3f)
			{
				return;
			}
			if (direction == 0)
			{
				base.StartCoroutine(this.WaitAndSpreadStomp(0.1f, amount * 0.5f, 1));
				base.StartCoroutine(this.WaitAndSpreadStomp(0.1f, amount * 0.5f, -1));
				return;
			}
			this._stompImpactTimer = 1f;
			this._stompImpact = amount;
			base.StartCoroutine(this.WaitAndSpreadStomp(0.1f, amount * 0.5f, direction));
		}

		private IEnumerator WaitAndSpreadStomp(float delay, float amount, int direction)
		{
			yield return new WaitForSeconds(delay);
			// Passes the same 0.1-second delay on, so the ripple moves one tile per 0.1 s.
			this._bossTeleportArenaHandler.GetArenaTileFromIndex(this.GetIndex(direction)).StompImpact(delay, amount, direction);
			yield break;
		}

		private int GetIndex(int direction)
		{
			// Wraps around the ring of tiles. With 12 tiles, index 0 and direction -1 give 11.
			return (int)Mathf.Repeat(this.fieldIndex + direction, this._bossTeleportArenaHandler.arenaTiles.Length);
		}

		public void SetBossDefeated()
		{
			this._bossDefeated = true;
			// Disabling the component stops Update and LateUpdate.
			base.enabled = false;
		}

		public int fieldIndex;

		private MaterialPropertyBlock _materialPropertyFloor;

		private MaterialPropertyBlock _materialPropertyPillar;

		private MaterialPropertyBlock _materialPropertySticky;

		/// <summary>
		/// The shared handler that every tile talks to. It must be assigned before Awake, or the
		/// first trigger event will fail.
		/// </summary>
		public BossTeleportArenaHandler _bossTeleportArenaHandler;

		public Renderer floorRenderer;

		public Renderer stickyRenderer;

		public Renderer stickyRenderer2;

		public Renderer pillarRenderer;

		public AnimationCurve stickyFracCurve;

		public Animator fracturedFloorAnimator;

		private Color _initialFloorColor;

		private float _autoSwitchToDangerTime;

		public CollisionEvents collisionEvents;

		private bool _isSticky;

		public GameObject stickyFloorObject;

		public Color warningColor;

		private float _currentStickyDuration;

		private Vector3 _initialLocalPosition;

		private float _destroyedTime;

		public GameObject colliderObject;

		private Vector3 _colliderObjectLocalPosition;

		private bool _isDestroyed;

		private float _stompImpactTimer;

		private float _stompImpact;

		public CollisionEvents spiderFloorTrigger;

		[AnimationCurveClamped.ClampedCurve]
		public AnimationCurve stompImpactCurve;

		public GameObject destroyedColliderObject;

		public Transform edge1;

		public Transform edge2;

		private float _nextBlink = -1f;

		private readonly int _emissionProperty = Shader.PropertyToID("_Emission");

		private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

		private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

		private Color _emissionColorTarget;

		private float _moveSpeedRandom;

		[Header("Audio")]
		public AudioSourceController audActivateBrainFloor;

		public AudioSourceController audDeactivateBrainFloor;

		public AudioSourceController audTileDestroy;

		public AudioSourceController audTileReset;

		[Header("Particles")]
		public ParticleSystem particleTileDestroyed;

		public ParticleSystem particleTileDestroyedByBoss;

		public ParticleSystem particleTileReset;

		private bool _bossDefeated;

		/// <summary>
		/// Set by the trigger events, and true while the player's collider is inside this tile's
		/// trigger.
		/// </summary>
		public bool playerIsInTrigger;

		private float _stickyFrac;

		/// <summary>
		/// Set back to 0 by SetDestroyed, and counts seconds toward delay.
		/// </summary>
		private float delayTimer;

		private float delay;

		/// <summary>
		/// How fast, in units per second, the collider eases toward its target.
		/// </summary>
		private float _animateSpeed = 200f;
	}
}
