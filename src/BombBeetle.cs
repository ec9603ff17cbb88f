/*
 * Runs a bomb creature for a boss arena as a state machine driven from Update: after the player
 * enters the arena it appears under the sand and circles a center point, pops out when the player
 * stomps nearby, can be picked up through its orb, and explodes when the player stomps while
 * carrying it. Public calls such as AppearInSand, HitByBoss, PlayerCaught and PlayerWarpedOut
 * change state from outside the per-frame loop. underSandTimer is shared by every movement state
 * as the angle parameter, with the angle in radians being underSandTimer * 0.25, and moveSign sets
 * the direction around the circle. Start must run before the other members, because it caches
 * materials and particle systems and subscribes to the triggers. MyLateUpdate is not a Unity
 * message, so outside code must call it after the orb has moved.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Also answers the player's stomp queries through iStompable; it adds and removes itself on the
/// player's stompable list as its state changes.
/// </summary>
public class BombBeetle : MonoBehaviour, iStompable
{
    // memeber variables hooked up in the editor
    public BossTransversium bossTransversium = null;    
	public CollisionEvents arenaEntered = null;
	public Transform bossCenter = null;
	public Transform hideBombPos = null;
	public Orb orb = null;
	// marker + trigger
	public Transform underSandMarker = null;
	public CollisionEvents underSandTrigger = null;
	public Transform bombFlyTransform = null;
	public Transform bombTransform = null;
	public OrbContainer orbContainer = null;
	public AnimationCurve flyUpCurveDistance = null;
	public float flyUpTime = 1.4f;
	public float flyUpHeight = 3.0f;
    public float distFromCenter = 7.75f;
	public GameObject explosion = null;
	public CameraShake.CameraShakeSettingsBase explosionShake = null;
	public float explosionLightIntensity = 100f;
	public float explosionTime = 0.75f;
	public Transform particleSystemsParent = null;
	public GameObject montyMolePop = null;
    public Material transversiumMaterial = null;
	// bomb critter
	public Animator bombCritterAnimator = null;
    public Animator bombCritterCrystallize = null;
    public ParticleSystem hitByBossParticles = null;
	public LookAt lookAtUnderSand = null;
	public LookAt lookAtOverSand = null;
	// Explosion light
	public Light explosionLight = null;
	public AnimationCurve flashCurve = null;
	public Light occlusionSpotLight;

    
	// rumble
	[Space] public RumbleSettings rumbleDig = null;
	public RumbleSettings rumbleExplosion = null;
    
	[Space] public Renderer bombRenderer = null;

    /// <summary>
    /// Renderer materials with the body slot replaced by a private copy; they are put back after
    /// the hit-by-boss shrink finishes.
    /// </summary>
    private Material[] bombStartMaterials;
    /// <summary>
    /// Same length as the renderer's material array, with every slot set to transversiumMaterial,
    /// so swapping arrays keeps the submesh count.
    /// </summary>
    private Material[] bombTransversiumMaterials;
    
	/// <summary>
	/// Private copy of the body material, so animating its emission in UpdateBodyMaterial does not
	/// affect other renderers sharing the asset.
	/// </summary>
	private Material bombBodyMaterialInstance;
	private Color bombBodyStartColorEmission;

	private ParticleSystem[] montyMoleParticleSystems;
	/// <summary>
	/// Height the marker is pinned to while it circles under the sand.
	/// </summary>
	private float markerStartY;
	private float explosionStartY;
	private Vector3 startScale;
	private ParticleSystem exploisionParticleSystem;
	private MyState myState;
	private Renderer underSandRenderer;
	/// <summary>
	/// Original rate-over-distance multipliers; Update scales them from 0 back to these values
	/// after the particles restart.
	/// </summary>
	private float[] psRateOverDistStartValues;
	private float montyMolePopStartY;
	/// <summary>
	/// Accumulates time spent in hiddenStartWaitToAppear.
	/// </summary>
	private float startWaitTimer;
	private bool playerInsideSandTrigger;
	/// <summary>
	/// Angle parameter along the circle: 4 units equal 1 radian, so one full lap is 8π, about 25.1
	/// units.
	/// </summary>
	private float underSandTimer;
	/// <summary>
	/// Defers the particle Play calls to the next Update.
	/// </summary>
	private bool enableMarkerNextFrame;
	private float flyingTimer;
	/// <summary>
	/// Becomes true 0.375 s into flying, which is when pickup first opens.
	/// </summary>
	private bool isUpFromSand;
	
	public MyState state 
	{
		get {
			return myState;
		}
	}

    /// <summary>
    /// Animator parameter hashes, computed once so triggers are not looked up by string each time.
    /// </summary>
    private int _unBorrow = Animator.StringToHash("_Unborrow");
    private int _grabbed = Animator.StringToHash("_Grabbed");
    private int _reset = Animator.StringToHash("_Reset");
	private int _disappear = Animator.StringToHash("_Disappear");
	private int _grabbedSpeedScale = Animator.StringToHash("_grabbedSpeedScale");

	
    private void Start()
    {
	    exploisionParticleSystem = explosion.GetComponentNoAlloc<ParticleSystem>();

		// store materials and find bodmt mat
        this.bombStartMaterials = new Material[this.bombRenderer.sharedMaterials.Length];
        startScale = bombTransform.localScale;
        
        for (int i = 0; i < this.bombStartMaterials.Length; i++)
        {
	        bombStartMaterials[i] = bombRenderer.sharedMaterials[i];

	        if (bombStartMaterials[i].name == "InsideBombCreature")
	        {
		        // The copy replaces the original in the array, and the array is assigned back
		        // below, because changing elements of the returned array alone does not change the
		        // renderer.
		        bombBodyMaterialInstance = new Material(bombStartMaterials[i]);
		        bombStartMaterials[i] = bombBodyMaterialInstance;
		        
		        // Base emission; the carried glow is lerped from this color.
		        bombBodyStartColorEmission = bombBodyMaterialInstance.GetColor("_EmissionColor");
	        }
        }
        
        this.bombRenderer.sharedMaterials = bombStartMaterials;

		// create transversium materials
		bombTransversiumMaterials = new Material[this.bombRenderer.sharedMaterials.Length];
		for (int i = 0; i < this.bombTransversiumMaterials.Length; i++)
		{
			this.bombTransversiumMaterials[i] = this.transversiumMaterial;
		}
		
		// get particle systems
        this.montyMoleParticleSystems = this.particleSystemsParent.GetComponentsInChildren<ParticleSystem>();
        
        this.markerStartY = this.underSandMarker.transform.position.y;

        this.underSandTrigger.OnTriggerEnterEvent += this.OnSandTriggerEnter;
        this.underSandTrigger.OnTriggerExitEvent += this.OnSandTriggerExit;

        this.underSandRenderer = this.underSandMarker.GetComponentNoAlloc<Renderer>();

        // hiddenStart has no Update case; only OnArenaTriggerEnter moves it on.
        this.myState = BombBeetle.MyState.hiddenStart;
        this.montyMolePopStartY = this.montyMolePop.transform.position.y;
		this.bombTransform.position = hideBombPos.position;
		this.explosionStartY = explosion.transform.position.y;

		// Pickup stays closed until the flying state opens it.
		this.orbContainer.disablePickUp = true;
        this.underSandRenderer.enabled = false;

        this.DisableMarker();
        
		// enter arena trigger 
		this.arenaEntered.OnTriggerEnterEvent += this.OnArenaTriggerEnter;
		
        // enable later
        this.bombTransform.gameObject.SetActive(false);
        
        // remember particle sys max emission values, so we can override the distance emission
        this.psRateOverDistStartValues = new float[this.montyMoleParticleSystems.Length];
        for(int i=0; i<this.montyMoleParticleSystems.Length; ++i)
		{
			// Must be read before any ramping in Update overwrites the multipliers.
			psRateOverDistStartValues[i] = this.montyMoleParticleSystems[i].emission.rateOverDistanceMultiplier;
		}

		this.lookAtOverSand.isActive = false;
		this.lookAtUnderSand.isActive = false;
        
		this.bombCritterAnimator.gameObject.SetActive(false);

		this.orb.SetBombBeetleToAlsoFollow(this);
    }

    public MyState GetState()
    {
	    return myState;
    }
	
	public enum MyState
	{
		hiddenStart,
		hiddenStartWaitToAppear,
		hidden,
		inSand,
		flying,
		backToSand,
		carried,
		playerCaught,
		hitByBoss,
        exploded
	}

	/// <summary>
	/// Acts only in hiddenStart, so later arena entries are ignored; the collider is null-checked
	/// before comparing with the player's.
	/// </summary>
	private void OnArenaTriggerEnter(Collider coll)
	{
		if (this.myState != MyState.hiddenStart)
		{
			return;
		}
		
		if (coll && coll == Globals.player.collider)
		{
			this.myState = MyState.hiddenStartWaitToAppear;
			this.isUpFromSand = false;
		}
	}
	
	private void UpdateStartWaitToAppear()
	{
		this.startWaitTimer += Time.deltaTime;
		// The beetle first appears 5.5 s after the player enters the arena.
		const float timeUntilAppears = 5.5f;
		
		if (this.startWaitTimer > timeUntilAppears)
		{
			this.SetInSandState();
		}
	}

	/// <summary>
	/// Tracks whether the player is over the marker, which UpdateInSand uses to keep the stompable
	/// list in sync.
	/// </summary>
	private void OnSandTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsideSandTrigger = true;
		}
	}
    
	private void OnSandTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerInsideSandTrigger = false;
		}
	}
	
	/// <summary>
	/// Particles start on the next Update rather than here; the under-sand look-at turns on at
	/// once.
	/// </summary>
	private void EnableMarker()
	{
		this.enableMarkerNextFrame = true;
		this.lookAtUnderSand.isActive = true;
	}
    
	private void DisableMarker()
	{
		for (int i = 0; i < this.montyMoleParticleSystems.Length; i++)
		{
			this.montyMoleParticleSystems[i].Stop();
		}

		this.lookAtUnderSand.isActive = false;
	}
    
	/// <summary>
	/// Picks a starting angle on the circle, then shows the marker and keeps pickup closed.
	/// </summary>
	private void SetInSandState()
	{
		this.myState = BombBeetle.MyState.inSand;
		this.montyMolePop.SetActive(false);
        this.isUpFromSand = false;
        
        if (this.bossTransversium.GetBossState() == BossTransversium.MyState.rotatePatterns)
		{
			var dir = Globals.player.transform.position - bossCenter.position;
			dir.y = 0f;
			dir.Normalize();

			// Atan2 gives the player's angle in -π..π; adding π puts the beetle on the opposite
			// side, and multiplying by 4 converts radians into timer units. Example: player on the
			// +x side gives atan2 0, angle π, timer 4π, so the beetle starts on the -x side.
			var angle = Mathf.Atan2(dir.z, dir.x);
			angle += Mathf.PI;

			underSandTimer = angle * 4.0f;
		}
		else
		{
			// Up to 5 random angles are tried until one lies at least 6 units from the player
			// horizontally (36 is 6 squared); if all fail, the last one is kept.
			for (int i = 0; i < 5; i++)
			{
				this.underSandTimer = Random.Range(-100f, 100f);

				var v = new Vector3(Mathf.Cos(underSandTimer * 0.25f), 0f, Mathf.Sin(underSandTimer * 0.25f));
				var pos = bossCenter.position + v * distFromCenter;
				var dirToPlayer = Globals.player.transform.position - pos;
				dirToPlayer.y = 0f;

				if ( dirToPlayer.sqrMagnitude >= 36f )
				{
					break;
				}
			}
		}

		this.EnableMarker();
		this.orbContainer.disablePickUp = true;
	}

	/// <summary>
	/// Only while flying, pickup closes when drones attach to the player and reopens when they are
	/// removed.
	/// </summary>
	public void DronesAttachedToPlayer()
	{
		if (this.myState == MyState.flying)
		{
			this.orbContainer.disablePickUp = true;
		}
	}

	public void DronesRemovedFromPlayer()
	{
		if (this.myState == MyState.flying)
		{
			this.orbContainer.disablePickUp = false;
		}
	}
	
	public float GetTimeCrawlingInSand()
	{
		return this.timeCrawlingInSand;
	}
	
	/// <summary>
	/// Moves the marker around the circle, mirrors the player's presence on the stompable list, and
	/// pops out on a stomp within 5 units.
	/// </summary>
	private void UpdateInSand()
	{
		this.timeCrawlingInSand += Time.deltaTime;
		
		// Element 0 stands for the whole group, so at least one child particle system is required;
		// if the group stopped, it is restarted.
		if (!this.montyMoleParticleSystems[0].isPlaying)
		{
			this.EnableMarker();
		}

		if (this.playerInsideSandTrigger)
		{
			Globals.player.AddInsideStompable(this);
		}
		else
		{
			if (Globals.player.IsStompableOnList(this))
			{
				Globals.player.RemoveStompable(this);
			}
		}
        
		// Full 3D distance from the player to the marker, used both for the stomp range and for
		// the speed scaling.
		var vToPlayer = (Globals.player.transform.position - this.underSandMarker.transform.position).magnitude;
		
		if ((vToPlayer < 5f) && Globals.player.GetStompEventActive())
		{
			RumbleManager.Rumble(this.rumbleDig, this.gameObject, false);
			this.PopOutOfSand();
			return;
		}

		// use player dist to determine speed
		Vector3 nextPos;
		// Once the boss damage counter exceeds 3, speed scales from 0.70 at 4 units or less to
		// 1.05 at 13 units or more. Example: 8.5 units gives invLerp 0.5 and mult 0.875.
		if (this.bossTransversium.GetDamageCounter() > 3)
		{
			float distFromPlayer = vToPlayer;
			const float minDist = 4f;
			const float maxDist = 8f + 5f;
			var invLerp = Mathf.InverseLerp(minDist, maxDist, distFromPlayer);
			var mult = Mathf.Lerp(0.70f, 1.05f, invLerp);
			this.underSandTimer += (Time.deltaTime * this.moveSign * mult);
		}
		else
		{
			this.underSandTimer += (Time.deltaTime * this.moveSign * 1f);			
		}
		
		// Circle of radius distFromCenter around bossCenter, with the height pinned to
		// markerStartY.
		nextPos = this.bossCenter.position + new Vector3(Mathf.Cos(this.underSandTimer * 0.25f), 0f, Mathf.Sin(this.underSandTimer * 0.25f)) * this.distFromCenter;
		nextPos.y = this.markerStartY;
		
		this.underSandMarker.transform.position = nextPos;
	}
	
	/// <summary>
	/// Works only from inSand; switches to flying, resets the carry bookkeeping, and shows the pop
	/// effect at the marker at the effect's original height.
	/// </summary>
	public void PopOutOfSand()
	{
		if (this.myState == BombBeetle.MyState.inSand)
		{
			Globals.player.RemoveStompable(this);
			this.grabbedAnimationPlayed = false;
			this.myState = MyState.flying;
			this.flyingTimer = 0f;
			this.DisableMarker();

			for (int i = 0; i < this.montyMoleParticleSystems.Length; i++)
			{
				this.montyMoleParticleSystems[i].Stop();
			}

			this.isUpFromSand = false;
			this.bombCarriedTimer = 0f;
			// Steps back 0.1 timer units (0.025 rad) along the circle.
			this.underSandTimer -= 0.1f;

			var pos = this.underSandMarker.transform.position;
			pos.y = this.montyMolePopStartY;
			this.montyMolePop.transform.position = pos;
			this.montyMolePop.SetActive(true);

			this.lookAtOverSand.isActive = true;
		}
	}
	
	/// <summary>
	/// The first flying frame activates the bomb model and plays the unburrow trigger.
	/// </summary>
	private void UpdateFlying()
	{
		if (!this.bombTransform.gameObject.activeSelf)
		{
			this.bombTransform.gameObject.SetActive(true);
			this.bombCritterAnimator.SetTrigger(this._unBorrow);
		}

		this.flyingTimer += Time.deltaTime;

		// The curve is sampled from 1 at launch down to 0 at 2.5 s, so the multiplier is 1 + 0.9 *
		// curve. A curve value of 1 gives 1.9, and 0 gives 1.
		var bombSpeedMult = 1.0f + 0.9f * this.lunchForwardCurve.Evaluate(Mathf.InverseLerp(2.5f, 0f, this.flyingTimer));

		if (this.bossTransversium.GetDamageCounter() > 3)
		{
			bombSpeedMult *= 0.75f;
		}
		
		// Flying runs at 0.75 of the sand speed before the launch multiplier.
		this.underSandTimer += (Time.deltaTime * 0.75f * this.moveSign * bombSpeedMult);

		var v = new Vector3(Mathf.Cos(this.underSandTimer * 0.25f), 0f, Mathf.Sin(this.underSandTimer * 0.25f));
		var vTangent = new Vector3(v.z, 0f, -v.x);
		// Adds a radial wobble of ±0.2 units at 3 rad/s around the circle radius.
		var pos = this.bossCenter.position + v * this.distFromCenter + v * Mathf.Sin(this.flyingTimer * 3f) * .2f;
		this.underSandMarker.transform.position = pos;

		// Pickup opens once, 0.375 s in, unless the player has been caught.
		if (!this.isUpFromSand && this.flyingTimer > 0.375f && !this.playerCaught)
		{
			this.isUpFromSand = true;
			this.orbContainer.disablePickUp = false;
		}

		this.bombFlyTransform.transform.position = pos;

		this.bombTransform.LookAt(this.bombTransform.position + vTangent);
		this.orb.transform.rotation = this.bombTransform.rotation;
		
		// While the player is inside any stompable, pickup is held closed.
		if (this.isUpFromSand && !this.playerCaught)
		{
			// if player is inside something, prevent pick up
			if (Globals.player.GetStompableCount() > 0)
			{
				this.orbContainer.disablePickUp = true;
			}
			else
			{
				this.orbContainer.disablePickUp = false;
			}
		}
		
		// if player has picked up the orb, play grabbed animation
		if (Globals.player.GetCarriedOrb() == this.orb && !this.grabbedAnimationPlayed)
		{
			this.grabbedAnimationPlayed = true;
			this.bombCritterAnimator.SetTrigger(this._grabbed);
			this.lookAtOverSand.isActive = false;
		}
		
		// change to carried state once a bit of time as past,
		// so the animations won't get skipped.
		if (Globals.player.GetCarriedOrb() == this.orb)
		{
			this.bombCarriedTimer += Time.deltaTime;

			if (this.bombCarriedTimer > 0.1f)
			{
				this.myState = MyState.carried;
				this.orbContainer.disablePickUp = true;
				
				Globals.player.AddInsideStompable(this);
			}
		}
	}

	private void UpdateCarried()
	{
		// A stomp detonates the bomb unless the boss has the player caught in its blob.
		var exploded = Globals.player.GetStompEventActive() && !bossTransversium.IsPlayerCaughtInBlob();
		
		if (exploded)
		{
			// The explosion is placed under the orb at the explosion's own starting height.
			var pos = orb.transform.position;
			pos.y = this.explosionStartY;
			explosion.transform.position = pos;

			// Deactivating and then reactivating restarts the explosion object.
			explosion.SetActive(false);
			explosion.SetActive(true);
			
			this.exploisionParticleSystem.Play();

			this.bossTransversium.BombExploded(this.orb.transform.position);
			
			CameraShake.CameraShakeManager.Shake(this.explosionShake);
			RumbleManager.Rumble(this.rumbleExplosion, this.gameObject, false);
			this.orbContainer.disablePickUp = true;
			
			Globals.player.RemoveStompable(this);

			this.bombTransform.gameObject.SetActive(false);
			this.myState = MyState.exploded;
			this.underSandTimer = Random.Range(-100f, 100f);
			this.explodedTimer = 0f;
			
			// The orb goes from the player back to its container and follows the attach point.
			Globals.player.RemoveOrb();
			orbContainer.AttachOrb(orb);
			orb.transform.position = orbContainer.orbAttachPos.position;
			orb.SetTransformToFollow(orbContainer.orbAttachPos);

			// Full light intensity here; UpdateExploded fades it out.
			this.explosionLight.intensity = explosionLightIntensity;
		}
	}

	private void UpdateExploded()
	{
		explodedTimer += Time.deltaTime;
		
		// t falls from 1 to 0 over explosionTime, and flashCurve shapes the light fade.
		var t = Mathf.InverseLerp(this.explosionTime, 0f, this.explodedTimer);
		t = this.flashCurve.Evaluate(t);
		this.explosionLight.intensity = this.explosionLightIntensity * t;
		
		// After 4 s, a boss with zero damage sends the beetle back through the timed wait;
		// otherwise it stays hidden until AppearInSand is called.
		if (this.explodedTimer > 4)
		{
			if (this.bossTransversium.GetDamageCounter() == 0)
			{
				myState = MyState.hiddenStartWaitToAppear;
			}
			else
			{
				this.myState = MyState.hidden;
			}
		}
	}

	public void MyLateUpdate()
	{
		// Snaps the bomb model to the orb while the orb is carried or the beetle is in sand.
		if (Globals.player.GetCarriedOrb() == orb || myState == MyState.inSand)
		{
			bombTransform.position = orb.transform.position;
			bombTransform.rotation = orb.transform.rotation;
		}
		
		if (myState == MyState.carried)
		{
			explosionLight.transform.position = orb.transform.position;
		}
	}

	/// <summary>
	/// The playerCaught flag keeps pickup from opening in UpdateFlying. If the orb is carried,
	/// HitByBoss(true) immediately moves the state on to hitByBoss.
	/// </summary>
	public void PlayerCaught(Transform bossTransform)
	{
		playerCaught = true;
		
		if (Globals.player.GetCarriedOrb() == orb)
		{
			this.myState = MyState.playerCaught;

			if (Globals.player.IsStompableOnList(this))
			{
				Globals.player.RemoveStompable(this);
			}
			
			this.HitByBoss(true);
			this.orbContainer.disablePickUp = true;
			Globals.player.RemoveOrb();
			this.orb.SetTransformToFollow(null);
		}
		else
		{
			this.orbContainer.disablePickUp = true;
		}
	}
	
	public void PlayerWarpedOut()
	{
		this.SetBombToHiddenState();
	}

	/// <summary>
	/// Shared reset: clears the caught flag, resets the animator, hides the bomb and marker, and
	/// returns the orb to its container with pickup closed.
	/// </summary>
	private void SetBombToHiddenState()
	{
		this.playerCaught = false;
		this.bombCritterAnimator.SetTrigger(this._reset);
		this.bombCritterAnimator.SetFloat(this._grabbedSpeedScale, 1f);
		this.bombTransform.gameObject.SetActive(false);
		this.myState = MyState.hidden;
		this.DisableMarker();
        
		if (Globals.player.GetCarriedOrb() == this.orb)
        {
			Globals.player.RemoveOrb();
		}
        
        this.orbContainer.AttachOrb(this.orb);
        this.orb.transform.position = this.orbContainer.orbAttachPos.position;
        this.orb.SetTransformToFollow(this.orbContainer.orbAttachPos);
        this.orbContainer.disablePickUp = true;

		this.lookAtOverSand.isActive = false;
		this.lookAtUnderSand.isActive = false;
	}
	
	/// <summary>
	/// Moves the bomb up to 5 units along playerCaughtFlyOffDir over 1 s, shaped by flyOffCurve,
	/// then resets after 4 s.
	/// </summary>
	private void UpdatePlayerCaught()
	{
		this.flyOffTimer += Time.deltaTime;
		
		var t = Mathf.InverseLerp(0f, 1f, this.flyOffTimer);
		t = this.flyOffCurve.Evaluate(t);
		
		var pos = this.playerCaughtStartPos + this.playerCaughtFlyOffDir * 5f * t;
		
		this.bombTransform.transform.position = pos;
		this.bombTransform.LookAt( this.bombTransform.position + this.playerCaughtFlyOffDir );

		if (this.flyOffTimer > 4f)
		{
			this.SetBombToHiddenState();
		}
	}
	
	/// <summary>
	/// Starts crawling only from hidden and reports whether it did; sign sets the direction, with
	/// +1 increasing the angle. The crawl time is reset even when the request is refused.
	/// </summary>
	public bool AppearInSand(float sign = 1f)
	{
		timeCrawlingInSand = 0f;
		
		if (myState == BombBeetle.MyState.hidden)
		{
			moveSign = sign;
			SetInSandState();
			return true;
		}

		return false;
	}
	
	private void UpdateHidden()
	{
	}
	
	/// <summary>
	/// Turns the bomb transversium, freezes the grabbed animation with speed scale 0, and plays the
	/// crystallize animation.
	/// </summary>
	public void PlayerCaughtInBlob()
	{
		this.bombRenderer.sharedMaterials = this.bombTransversiumMaterials;
		this.bombCritterAnimator.SetFloat(this._grabbedSpeedScale, 0f);
		this.bombCritterCrystallize.gameObject.SetActive(true);
		this.bombCritterCrystallize.Play("Crystallize");
	}

	public void HitByBoss(bool forceHit)
	{
		// Ignored when already hit or hidden. Otherwise it applies to a flying bomb that is not
		// being carried, or whenever forced.
		if (myState == MyState.hitByBoss || myState == MyState.hidden)
		{
			return;
		}
		
		if ((myState == MyState.flying && Globals.player.GetCarriedOrb() != orb )
		    || forceHit)
		{
			this.myState = MyState.hitByBoss;
			
			if (Globals.player.IsStompableOnList(this))
			{
				Globals.player.RemoveStompable(this);
			}
			
			this.transversiumTrail.Play();
			this.bombCritterAnimator.SetTrigger(this._disappear);
			// The start materials are restored at the end of UpdateHitByBoss.
			this.bombRenderer.sharedMaterials = this.bombTransversiumMaterials;
			this.hitByBossTimer = 0f;
			this.hitByBossStartPos = this.bombTransform.transform.position;
			this.orbContainer.disablePickUp = true;
			this.bossTransversium.BombDestroyed();
			
			this.bombCritterCrystallize.gameObject.SetActive(false);

			if (hitByBossParticles != null)
			{
				hitByBossParticles.Play(true);
			}
		}
	}
	
	/// <summary>
	/// Throws the bomb out from the center, curving sideways, then jitters and shrinks it before
	/// the reset.
	/// </summary>
	private void UpdateHitByBoss()
	{
		this.hitByBossTimer += Time.deltaTime;

		var v = this.bombTransform.position - this.bossCenter.transform.position;
		v.y = 0f;
		v.Normalize();

		var amount = Mathf.InverseLerp(0f, 1f, this.hitByBossTimer);

		// Turns the radial direction toward its 90° rotation by π * timer radians, capped at 90°.
		// Example: 45° at 0.25 s, fully sideways from 0.5 s.
		v = Vector3.RotateTowards(v, new Vector3(-v.z, 0f, v.x), Mathf.PI * this.hitByBossTimer, 0f);

		// Speed starts at 12.3 units/s and falls linearly to 0 at 1 s.
		this.hitByBossStartPos += v * (1f - amount) * Time.deltaTime * 12.3f;

		var amountSlowDown = Mathf.InverseLerp(0.25f, 1.15f, this.hitByBossTimer);

		// Jitter of up to 0.1 units grows in between 0.25 s and 1.15 s.
		this.bombTransform.transform.position =
				this.hitByBossStartPos
				+ amountSlowDown *
				new Vector3(Mathf.Sin(90f * Time.time), Mathf.Sin(59f * Time.time), Mathf.Sin(77.5f * Time.time)) * 0.1f;

		// Scale shrinks to zero between 0.75 s and 1.15 s; after that, scale and materials are
		// restored while the bomb is hidden.
		var scaleAmt = Mathf.InverseLerp(0.75f, 1.15f, this.hitByBossTimer);
		this.bombTransform.localScale = this.startScale * (1f - scaleAmt);

		if (scaleAmt >= 1f)
		{
			this.bombTransform.localScale = this.startScale;
			this.SetBombToHiddenState();
			this.transversiumTrail.Stop();
			this.bombRenderer.sharedMaterials = this.bombStartMaterials;
		}
	}

	public bool ShowHover()
	{
		return true;
	}

	public bool IsStompEnabled()
	{
		return true;
	}

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return true;
	}

	public void IStartedAStomp()
	{
	}

	/// <summary>
	/// Standard stomp while the boss sleeps, fast otherwise.
	/// </summary>
	public PlayerAnimation.StompType GetStompType()
	{
		if (this.bossTransversium.GetBossState() == BossTransversium.MyState.sleeping)
		{
			return PlayerAnimation.StompType.standard;
		}
		return PlayerAnimation.StompType.fast;
	}
	
	private void UpdateBodyMaterial()
	{
		if (Globals.player.GetCarriedOrb() == orb)
		{
			// Glow ramps to full in 0.25 s while carried and drops to 0 at once otherwise.
			bodyGlowFrac = Mathf.MoveTowards(bodyGlowFrac, 1f, Time.deltaTime * 4f);
		}
		else
		{
			bodyGlowFrac = 0f;
		}
		
		// The full glow adds white times glowAmount plus a sine pulse of amplitude glowSineAmb at
		// glowSineFreq rad/s.
		Color col = Color.Lerp(bombBodyStartColorEmission,
							   bombBodyStartColorEmission + Color.white * this.glowAmount 
							   		+ Color.white * glowSineAmb * Mathf.Sin(Time.time * glowSineFreq),
		                       this.bodyGlowFrac);
		
		bombBodyMaterialInstance.SetColor("_EmissionColor", col);
	}
	

	private void Update()
	{
		this.UpdateBodyMaterial();
		
		if (this.enableMarkerNextFrame)
		{
			this.enableMarkerNextFrame = false;

			for (int i = 0; i < this.montyMoleParticleSystems.Length; i++)
			{
				this.montyMoleParticleSystems[i].Play();
			}

			timeSinceParticlesEnabled = 0;
		}

		// Rate over distance ramps from 0 to the stored value over 1.7 s after the particles
		// start. Example: at 0.85 s it is half.
		if (montyMoleParticleSystems[0].isPlaying)
		{
			timeSinceParticlesEnabled += Time.deltaTime;
			var lerp = Mathf.InverseLerp(0f, 1.7f, timeSinceParticlesEnabled);

			for(int i=0; i<this.montyMoleParticleSystems.Length; ++i)
			{
				var vv = this.montyMoleParticleSystems[i].emission;
				vv.rateOverDistanceMultiplier = lerp * this.psRateOverDistStartValues[i];
			}
		}

		switch (this.myState)
		{
			case BombBeetle.MyState.hidden:
			{
				this.UpdateHidden();
				break;
			}
			case BombBeetle.MyState.hiddenStartWaitToAppear:
			{
				this.UpdateStartWaitToAppear();
				break;
			}
			case BombBeetle.MyState.inSand:
			{
				this.UpdateInSand();
				break;
			}
			case BombBeetle.MyState.flying:
			{
				this.UpdateFlying();
				break;
			}
			case BombBeetle.MyState.carried:
			{
				this.UpdateCarried();
				break;
			}
			case BombBeetle.MyState.playerCaught:
			{
				this.UpdatePlayerCaught();
				break;
			}
			case MyState.exploded:
			{
				this.UpdateExploded();
				break;
			}
			case MyState.hitByBoss:
			{
				this.UpdateHitByBoss();
				break;
			}
		}
	}

	/// <summary>
	/// Direction around the circle, set by AppearInSand.
	/// </summary>
	private float moveSign = 1f;

	public float glowSineFreq = 4f;
	public float glowSineAmb = 0.2f;
	public float glowAmount = 0.3f;
	
    public AnimationCurve lunchForwardCurve;

    private bool grabbedAnimationPlayed;
    private float bombCarriedTimer;
    private float explodedTimer;

    /// <summary>
    /// Read by UpdatePlayerCaught for the fly-off path.
    /// </summary>
    private Vector3 playerCaughtFlyOffDir;
    private Vector3 playerCaughtStartPos;
    public AnimationCurve flyOffCurve;
    private bool playerCaught;
    private float flyOffTimer;

    /// <summary>
    /// Played during the hit-by-boss sequence and stopped when it ends.
    /// </summary>
    public ParticleSystem transversiumTrail;
    
    private float hitByBossTimer;
    private Vector3 hitByBossStartPos;
    private float timeSinceParticlesEnabled;
    private float bodyGlowFrac;
    /// <summary>
    /// Reset by AppearInSand and reported by GetTimeCrawlingInSand.
    /// </summary>
    private float timeCrawlingInSand;


}
