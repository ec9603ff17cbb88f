/*
 * Runs a bomb orb that grows on an arena tile, waits for the player to touch it, then flies along
 * a bent path into the boss. If the boss's shield is down the orb impacts; if it is up, the orb
 * ricochets away and fades out. ChangeState does the one-time entry work for each state (effects,
 * audio, rumble, timer resets), and Update advances the current state each frame and chooses the
 * next one. LateUpdate then pins the idle orb to the plant joint and fades the trails while the
 * orb is inactive. The arena handler's teleport orb raises OnTeleport, which sets a flag that
 * Update reads and then clears, so the pickup reach changes on the frame the player teleports.
 */
using System;
using AnimationCurveClamped;
using CameraShake;
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
  public class BossTeleportBombOrb : MonoBehaviour
  {
    /// <summary>
    /// Cached shader property id for the orb colour, written through _materialPropertyBlock.
    /// </summary>
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    /// <summary>
    /// Idle is the state where the orb sits on the field and can be picked up. InActive is where
    /// the orb ends up after an impact, a destroy or a DeActivate call.
    /// </summary>
    public enum States { FlyToBoss, RepelFromBoss, ImpactBoss, Destroy, InActive, Idle, MoveToTile }
    
    public BossTeleportArenaHandler arenaHandler;

    public Animator plantAnimator;
    public GameObject plantEmbryoSack;
    public Transform torpedoParentJoint;
    public Animator torpedoAnimator;
    public ParticleSystem torpedoParticles;
    public ParticleSystem embryoBurstParticles;
    public GameObject[] objectsToHideOnImpact;
    public TrailRenderer[] trailRenderers;
    
    public CameraShakeSettingsBase impactShake;
    public bool isInOrbit;
    public GameObject gfxObject;
    public ParticleSystem impactParticles;
    public float orbitSpeed = 10f;
    public float escapePlayerDuration = 1F;
    public float repelDuration = 3;
    
    
    

    private float _timer;

    public ParticleSystem pickupParticles;
    public ParticleSystem destroyParticles;
    public Renderer orbRenderer;
    private MaterialPropertyBlock _materialPropertyBlock;
    private bool _isActive;
    /// <summary>
    /// True only while the orb is flying at the boss or ricocheting off its shield.
    /// </summary>
    public bool IsAttacking => _currentState == States.FlyToBoss || _currentState == States.RepelFromBoss;
    public bool IsActive => _isActive;


    private BossTeleportArenaTile _arenaTile;

    public BossTeleportArenaTile ArenaTile => _arenaTile;

    public States CurrentState => _currentState;
    
    /// <summary>
    /// The flight blends from _flyStartPosition toward _flyBendPosition by flyBendCurve, then
    /// blends that point toward the boss by flyToBossCurve, which bends the path sideways and
    /// upward.
    /// </summary>
    private Vector3 _flyStartPosition;
    private Vector3 _flyBendPosition;
    private float _flyToBossTimer;

    private float _repelFromBossTimer;
    private Vector3 _repelDirection;
    [ClampedCurve]
    public AnimationCurve flyToBossCurve;

    [ClampedCurve]
    public AnimationCurve flyBendCurve;

    public float flyToBossDuration;
    public float puckUpPushForce;
    private bool _avoidPlayer;

    private float _moveTimer;
    private Vector3 _moveStartPosition;
    private Vector3 _moveTargetPosition;
    [ClampedCurve]
    public AnimationCurve moveTileCurve;
    /// <summary>
    /// Touch radii that apply only on a teleport frame; the shielded radius is used while the
    /// shield is up and the boss is not dormant.
    /// </summary>
    public float bombTeleportTouchNormalDistance = 6;
    public float bombTeleportTouchShieldedDistance = 3;
    private float _nextBlink;
    /// <summary>
    /// Set by OnTeleport and cleared at the end of Update.
    /// </summary>
    private bool _didTeleportThisFrame;

    private void Awake()
    {
      // The property blocks and the emission handle are created here so that Start's first
      // ChangeState call can use them.
      _materialPropertyBlock = new MaterialPropertyBlock();
      _trailMaterialBlock = new MaterialPropertyBlock();
      _torpedoParticlesEmission = torpedoParticles.emission;
    }

    private float _currentRepelSpeed;
    private float _trailTimer;
    private MaterialPropertyBlock _trailMaterialBlock;
    private ParticleSystem.EmissionModule _torpedoParticlesEmission;

    private void Start()
    {
      pickupParticles.Stop();
      // Entering InActive hides the torpedo objects and writes the default orb colour before
      // anything else runs.
      ChangeState(States.InActive);
      arenaHandler.bossTeleportOrb.OnTeleport += OnTeleport;
    }

    private void OnTeleport()
    {
      _didTeleportThisFrame = true;
    }

    public void SetAvoidPlayer(bool avoidPlayer)
    {
      _avoidPlayer = avoidPlayer;
    }

    [Header("Rumble")]
    public RumbleSettings impactRumble;
    public RumbleSettings repelRumble;
    public RumbleSettings pickupRumble;

    /// <summary>
    /// Does nothing while the boss has the player caught; otherwise it tells the arena handler
    /// first and then launches the orb.
    /// </summary>
    public void PickupBombCharge()
    {
      if (arenaHandler.bossTeleport.IsPlayerCaught())
      {
        return;
      }
      
      arenaHandler.HandleChargePickupInitiated();
      ChangeState(States.FlyToBoss);
    }

    public void DestroyThis()
    {
      // Inactive orbs and orbs in flight ignore destruction, so a launched orb always reaches its
      // own impact or repel logic.
      if (_currentState == States.InActive)
      {
        return;
      }
      
      if (_currentState == States.FlyToBoss)
      {
        return;
      }
      ChangeState(States.Destroy);
    }

    public void DeActivate()
    {
      ChangeState(States.InActive);
    }

    public void Activate()
    {
      ChangeState(States.Idle);
    }

    /// <summary>
    /// shouldMove turns on the orbit around the arena centre during Idle.
    /// </summary>
    public void SetPosition(BossTeleportArenaTile tile, bool shouldMove)
    {
      transform.position = tile.Position;
      isInOrbit = shouldMove;
      _arenaTile = tile;
    }

    private States _currentState;
    
    [Space]
    [Header( "Audio" )]
    public AudioSourceController audioEventEmerge;
    public AudioSourceController audioEventPop;
    public AudioSourceController audioEventHit;
    public AudioSourceController audioEventRicochet;
    
    public UniverseEvent evtHit;

    private void SetTorpedoVisibility(bool state)
    {
      for(int i = 0; i < objectsToHideOnImpact.Length; i++  )
      {
        objectsToHideOnImpact[i].SetActive( state );
      }
    }
    
    private void ChangeState(States newState)
    {
      // Every transition resets the colour to the dim non-blink value, so a blink that was left
      // white in Idle does not carry over.
      _materialPropertyBlock.SetColor(BaseColor, new Color(0.8f, 0.8f, 0.8f, 0.75f));
      orbRenderer.SetPropertyBlock(_materialPropertyBlock);
      
      _currentState = newState;
      switch (_currentState)
      {
        case States.FlyToBoss:
          RumbleManager.Rumble(pickupRumble, gameObject);
          _flyToBossTimer = 0;
          _flyStartPosition = transform.position;

          // Crossing the direction to the boss with up gives a horizontal side vector. For
          // example, with the boss straight along +z the side vector is (-1,0,0); with y set to
          // .85 and puckUpPushForce 2, the bend point lies at start + (-2,1.7,0).
          var diff = (arenaHandler.bossTeleport.transform.position - transform.position).normalized;
          var flyBend = Vector3.Cross(diff, Vector3.up);
          flyBend.y = .85f;
          _flyBendPosition = _flyStartPosition + flyBend * puckUpPushForce;
          
          plantEmbryoSack.SetActive(false);
          plantAnimator.Play("Release");
          torpedoAnimator.Play("Launch");
          
          Audio.Stop(audioEventEmerge, this);
          Audio.Play(audioEventPop, this);
          
          torpedoParticles.Clear();
          torpedoParticles.Play();
          embryoBurstParticles.Play();
          _torpedoParticlesEmission.enabled = true;
          break;
        case States.RepelFromBoss:
          RumbleManager.Rumble(repelRumble, gameObject);
          arenaHandler.SetBattleCamera();
          arenaHandler.bossTeleport.BlinkShield();
          torpedoAnimator.Play("Deflect");
          Audio.Stop(audioEventPop, this);
          Audio.Play(audioEventRicochet, this);
          break;
        case States.ImpactBoss:
          RumbleManager.Rumble(impactRumble, gameObject);
          impactParticles.transform.position = gfxObject.transform.position;
          impactParticles.Play();
          Audio.Stop(audioEventPop, this);
          Audio.Play(audioEventHit, this);
          UniverseEvent.Trigger(evtHit, this, "evtHit");
          CameraShakeManager.Shake(impactShake);
          break;
        case States.Destroy:
          _timer = 0;
          
          SetTorpedoVisibility(false);
          destroyParticles.Play();
          torpedoParticles.Stop();
          Audio.Stop(audioEventEmerge, this);
          
          plantAnimator.gameObject.SetActive(false);

          _torpedoParticlesEmission.enabled = false;
          break;
        case States.InActive:
          SetTorpedoVisibility(false);
          _isActive = false;
          _torpedoParticlesEmission.enabled = false;
          break;
        case States.Idle:
          _isActive = true;
          _flyToBossTimer = 0;
          _timer = 0;
          SetTorpedoVisibility(true);
          plantEmbryoSack.SetActive(true);
          plantAnimator.gameObject.SetActive(true);
          // Playing Hidden and then calling Update(0) makes the animator evaluate the hidden pose
          // at once, so Grow starts from an unseen plant.
          plantAnimator.transform.position = transform.position;
          plantAnimator.Play("Hidden");
          plantAnimator.Update(0);
          plantAnimator.Play("Grow");
          
          Audio.Play(audioEventEmerge, this);
          
          torpedoAnimator.Play("Idle");
          torpedoParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
          
          _torpedoParticlesEmission.enabled = false;
          // Clearing the trails stops them from streaking from the orb's previous location to the
          // new tile.
          for (int i = 0; i < trailRenderers.Length; i++)
          {
            trailRenderers[i].Clear();
          }            
          break;
        case States.MoveToTile:
          _moveStartPosition = transform.position;
          // The target is the neighbouring tile (field index ±1) on the side away from the player,
          // raised 2 units.
          var playerAvoidDir = GetAvoidDirectionInt(Globals.player.transform.position);
          _moveTargetPosition = arenaHandler.GetArenaTileFromIndex(arenaHandler.GetArenaTileAtPosition(transform.position).fieldIndex + playerAvoidDir).Position + Vector3.up*2;
          _moveTimer = 0f;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private Vector3 _currentFlyVector;
    private Vector3 _prevPosition;

    private void Update()
    {
      switch (_currentState)
      {
        case States.FlyToBoss:
          _prevPosition = transform.position;
          _flyToBossTimer += Time.deltaTime;
          // positionB is read every frame, so the orb homes in on the boss even while it moves.
          var positionA = Vector3.Lerp(_flyStartPosition, _flyBendPosition, flyBendCurve.Evaluate(_flyToBossTimer / flyToBossDuration));
          var positionB = arenaHandler.bossTeleport.teleportBossAnim.transform.position;
          transform.position = Vector3.Lerp(positionA, positionB, flyToBossCurve.Evaluate(_flyToBossTimer / flyToBossDuration));
          _currentFlyVector = transform.position - _prevPosition;
          // The orb faces along its movement this frame, and the 90° x tilt turns the model so its
          // up axis points along the flight.
          transform.rotation = Quaternion.LookRotation(_currentFlyVector.normalized) *
                               Quaternion.Euler(90f, 0, 0f);
          Debug.DrawRay( transform.position, transform.forward * 5f);
          
          // Mathf.Lerp clamps its t, so the emission rate and shape radius reach 0 after 1/3 s; at
          // 0.1 s the rate is 7.
          _torpedoParticlesEmission.rateOverDistance = Mathf.Lerp(10, 0, _flyToBossTimer*3 );
          var torpedPartShape =  torpedoParticles.shape;
          torpedPartShape.radius = Mathf.Lerp( 1, 0, _flyToBossTimer*3 );
          
          var distanceToBoss = (arenaHandler.bossTeleport.teleportBossAnim.transform.position - transform.position).magnitude;

          // In the tutorial the orb always impacts at 97% of the flight time, before any shield
          // check.
          if (arenaHandler.IsTutorialState && _flyToBossTimer >= flyToBossDuration * 0.97f )
          {
            arenaHandler.HandleBombOrbImpact(_currentFlyVector);
            ChangeState(States.ImpactBoss);
            break;
          }

          if (arenaHandler.bossTeleport.ShieldActive)
          {
            var shouldRepelShield = arenaHandler.bossTeleport.ShieldActive && distanceToBoss < 6.5f;
            // With the shield up, the orb bounces within 6.5 units of the boss or at 97% of the
            // flight time, whichever comes first.
            if (shouldRepelShield || _flyToBossTimer >= flyToBossDuration*.97f)
            {
              _repelFromBossTimer = 0;
              var bombToBoss = (transform.position - arenaHandler.bossTeleport.transform.position).normalized;
              bombToBoss.y = 0;
              // The flight direction is mirrored about the flat boss-to-orb normal and tilted up
              // by 0.5, so the ricochet arcs upward and away.
              _repelDirection = Vector3.Reflect(_currentFlyVector.normalized, bombToBoss.normalized);
              _repelDirection += Vector3.up * 0.5f;
              _currentRepelSpeed = 30;
              ChangeState(States.RepelFromBoss);
              arenaHandler.HandleBombOrbMiss();
              break;
            }
          }
          
          // Without a shield, the orb impacts within 6 units or at 92% of the flight time.
          var shouldImpactBoss = !arenaHandler.bossTeleport.ShieldActive && (distanceToBoss < 6f || _flyToBossTimer >= flyToBossDuration*.92f);
          if (shouldImpactBoss)
          {
            arenaHandler.HandleBombOrbImpact(_currentFlyVector);
            ChangeState(States.ImpactBoss);
            break;
          }
          break;
        case States.RepelFromBoss:
          _repelFromBossTimer += Time.deltaTime;
          // The speed falls by 15 per second toward 0.5, so from 30 it bottoms out after about
          // 1.97 s. The direction is never normalized, so its upward part keeps growing.
          _currentRepelSpeed = Mathf.MoveTowards(_currentRepelSpeed, .5f, Time.deltaTime * 15);
          transform.position += _repelDirection * Time.deltaTime * _currentRepelSpeed;
          _repelDirection += Vector3.up * (Time.deltaTime * 0.1f);
          
          // After repelDuration the orb goes to Destroy, and Destroy turns into InActive after one
          // more second.
          if (_repelFromBossTimer > repelDuration)
          {
            ChangeState(States.Destroy);
            break;
          }
          break;
        case States.ImpactBoss:
          // ImpactBoss lasts a single frame: its effects run on entry and the next Update sets
          // InActive.
          ChangeState(States.InActive);
          break;
        case States.Destroy:
          _timer += Time.deltaTime;
          if (_timer > 1)
          {
            ChangeState(States.InActive);
            break;
          }
          break;
        case States.Idle:
          
          if (_avoidPlayer)
          {
            // While avoiding the player, the orb colour toggles between white and dim every 0.1 s.
            if (Time.time > _nextBlink)
            {
              _nextBlink = Time.time + 0.1f;
              var currentColor = _materialPropertyBlock.GetColor(BaseColor);
              _materialPropertyBlock.SetColor(BaseColor, currentColor == Color.white ? new Color(0.8f, 0.8f, 0.8f, 0.75f) : Color.white);
              orbRenderer.SetPropertyBlock(_materialPropertyBlock);
            }
          }
          
          var distanceToCheck = arenaHandler.bossTeleport.ShieldActive && !arenaHandler.bossTeleport.IsDormant() ? bombTeleportTouchShieldedDistance : bombTeleportTouchNormalDistance;
          // Height is ignored, and a positive z offset is shrunk by 0.7, so the reach stretches on
          // that side. For example, an orb 3 units along +z gives a squared distance of 4.41,
          // which is under 4.84, and so counts as touched.
          var diff = transform.position - Globals.player.transform.position;
          diff.y = 0;

          if (diff.z > 0)
          {
            diff.z *= 0.7f;
          }

          var dist = diff.sqrMagnitude;
          // A walk-in pickup needs 2.2 units and at least 0.5 s in Idle, because _timer is reset
          // when Idle is entered.
          if (!_didTeleportThisFrame && dist < 2.2f*2.2f && _timer > .5f)
          {
            PickupBombCharge();
            return;
          }
          if (_didTeleportThisFrame && dist < distanceToCheck*distanceToCheck)
          {
            PickupBombCharge();
            return;
          }
          // An avoiding orb moves away when the player comes within 6 units, but not on a teleport
          // frame.
          if (!_didTeleportThisFrame && _avoidPlayer  && dist < 6f*6f)
          {
            ChangeState(States.MoveToTile);
            return;
          }
          _timer += Time.deltaTime;
          if (isInOrbit)
          {
            // Rotates the offset from the arena centre by orbitSpeed degrees per second around the
            // Y axis.
            Vector3 midpoint = arenaHandler.transform.position;
            var orbitVec = transform.position - midpoint;
            orbitVec = Quaternion.Euler(new Vector3(0, orbitSpeed * Time.deltaTime, 0)) * orbitVec;
            transform.position = orbitVec + midpoint;
          }
          break;
        case States.MoveToTile:
          if (_avoidPlayer)
          {
            if (Time.time > _nextBlink)
            {
              _nextBlink = Time.time + 0.1f;
            }
          }
          _moveTimer += Time.deltaTime;
          // When escapePlayerDuration has passed, the orb returns to Idle, which replays the grow
          // animation and resets the pickup timer.
          transform.position = Vector3.Lerp(_moveStartPosition, _moveTargetPosition, moveTileCurve.Evaluate(_moveTimer/escapePlayerDuration));
          if (_moveTimer > escapePlayerDuration)
          {
            ChangeState(States.Idle);
            break;
          }
          break;
        case States.InActive:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      // The branches that return early above skip this reset.
      _didTeleportThisFrame = false;
    }

    public void LateUpdate()
    {
      switch (_currentState)
      {
        case States.InActive:
          // The plant object is switched off only after its animator has reached the Hidden state.
          if (plantAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Hidden") )
          {
            plantAnimator.gameObject.SetActive( false );
          }
          break;
        case States.Idle:
          // This runs after Update, so in Idle the joint's pose wins over any position Update set
          // this frame.
          transform.position = torpedoParentJoint.position;
          transform.rotation = torpedoParentJoint.rotation;
          transform.localScale = torpedoParentJoint.localScale;  
          break;
        case States.FlyToBoss:
        case States.RepelFromBoss:
        case States.ImpactBoss:
        case States.Destroy:
        case States.MoveToTile:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      // While the orb is inactive, the trail alpha fades from 1 to 0 over 0.5 s (_trailTimer*2);
      // any other state makes it opaque again.
      if (_currentState == States.InActive)
      {
        _trailTimer += Time.deltaTime;
      }
      else
      {
        _trailTimer = 0;
      }
      _trailMaterialBlock.SetColor("_BaseColor", Color.Lerp(Color.white, new Color(1,1,1,0), _trailTimer*2));
      for (int i = 0; i < trailRenderers.Length; i++)
      {
        trailRenderers[i].SetPropertyBlock(_trailMaterialBlock);
      }
    }

    /// <summary>
    /// Returns -1 or +1, used as a tile index step: -1 when the target lies on the positive side of
    /// the tangent perpendicular to the direction toward the arena centre, +1 otherwise.
    /// </summary>
    public int GetAvoidDirectionInt(Vector3 avoidTarget)
    {
      var perp = Vector3.Cross(arenaHandler.GetArenaCenterDirection(transform.position).normalized, Vector3.up);
      var dir = avoidTarget - arenaHandler.transform.position;
      var dot = Vector3.Dot(perp, dir.normalized) > 0 ? -1f : 1f;
      return (int)dot;
    }
  }
}
