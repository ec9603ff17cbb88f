/*
 * Attaches worms to the boss's dash orb while the orb is outside the arena's middle zone, and
 * raises the orb's drag with each attached worm. FixedUpdate measures the orb's distance from this
 * object. Inside the zone it detaches every worm and clears the drag. Outside it attaches the
 * nearest free worm at a rate that grows with the attached count. Update drops worms whose attach
 * point is more than 6 units from the player, and refreshes one of five nearest worm patches per
 * frame in turn; nothing runs until SetIsActive(true).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    /// <summary>
    /// This class is responsible for the worms that are outside the arena
    /// This is controlling the arena worms inside the level
    /// </summary>
    public class BossBulletOutOfArenaWorms : MonoBehaviour
    {
        public BossBulletDashOrb dashOrb;
        
        internal List<BossBulletArenaWorm> _activeArenaWorms = new(20);
       
        [SerializeField] 
        public BossBulletWormPatch[] wormPatches;
        /// <summary>
        /// Five patch slots, filled one per frame by RefreshClosestPatches in order of rising
        /// distance from the orb.
        /// </summary>
        private BossBulletWormPatch[] _closetWormPatches = new BossBulletWormPatch[5];
        
        private List<BossBulletArenaWorm> _attachedWorms = new(10);
        private Vector3 _playerDirection;
        private bool _isActive;
        private Vector3 _currentPushVelocity;
        private float _currentDrag;
        private float _currentPushSpeed;
        private float _outsideArenaTimer = 0f;
        /// <summary>
        /// Timer threshold for the next attach: reset to 1/80 inside the middle zone and raised by
        /// 0.1 after each attach.
        /// </summary>
        private float _nextAttach = 0f;
        private int _wormIndexCounter;
        private bool _didCatchPlayer;
        public bool BossIsDefeated { get; private set; }
        /// <summary>
        /// Slot of _closetWormPatches refreshed this frame, cycling from 0 to 4.
        /// </summary>
        private int _currentPatchIndex;
        public Transform maxHeightForTentacleGrabPivot;

        private void Start()
        {
            foreach (BossBulletWormPatch bossBulletWormPatch in wormPatches)
            {
                bossBulletWormPatch.Init(this);
            }

            // Starts with five empty slots; Update fills slot 0 first, so each later slot can
            // measure against the one before it.
            _closetWormPatches = new BossBulletWormPatch[5];
            
        }

        private void Update() {
            if(!_isActive)
                return;
            
            // Walks backwards so removing an entry does not skip the next one.
            for (int i = _attachedWorms.Count - 1; i >= 0; i--)
            {
                if (Vector3.Distance(_attachedWorms[i].AttachPoint(), Globals.player.transform.position) > 6f)
                {
                    _attachedWorms[i].DetachFromPlayer();
                    _attachedWorms.Remove(_attachedWorms[i]);
                }
            }

            dashOrb.dash.SetWormAttached(_attachedWorms.Count > 0);

            RefreshClosestPatches(_currentPatchIndex);
            _closetWormPatches[_currentPatchIndex].RefreshActive();
            _currentPatchIndex++;
            // Mathf.Repeat wraps 5 back to 0, so each slot is refreshed every fifth frame.
            _currentPatchIndex = (int)Mathf.Repeat(_currentPatchIndex, 5);
            
        }

        private void RefreshClosestPatches(int index)
        {
            float minDist = float.MaxValue;
            // Each slot takes the nearest patch strictly farther than the previous slot's, so
            // slots sort by distance; patches at 3, 7 and 12 give slots 0 to 2 those three, and a
            // slot with no farther patch keeps its earlier entry.
            float minDistFromEnd = index == 0 ? 0 : Vector3.Distance(dashOrb.transform.position, _closetWormPatches[index - 1].transform.position); // set the closest from the last index
            foreach (var VARIABLE in wormPatches)
            {
                var dist = Vector3.Distance(dashOrb.transform.position, VARIABLE.transform.position);
                if (dist < minDist && dist > minDistFromEnd)
                {
                    minDist = dist;
                    _closetWormPatches[index] = VARIABLE;
                }
            }
        }
        
        private void FixedUpdate() {
            if(!_isActive)
                return;
            
            // Vector from the orb to this object's centre; its length is compared with the middle
            // zone radius.
            _playerDirection = transform.position - dashOrb.transform.position;

            if (_playerDirection.magnitude < dashOrb.levelHandler.middleZoneRadius)
            {
                _currentDrag = 0;
                dashOrb.SetDrag(_currentDrag);
                
                foreach (var VARIABLE in _attachedWorms)
                {
                    VARIABLE.DetachFromPlayer();
                }
                _attachedWorms.Clear();
                _nextAttach = 1f / 80f;
                _outsideArenaTimer = 0;
                
                
                if (dashOrb.IsCaught)
                {
                    // A target point 5 units past the orb toward the centre, flattened to this
                    // object's height.
                    Vector3 dir = dashOrb.transform.position + _playerDirection.normalized * 5;
                    dir.y = transform.position.y;
                    dashOrb.ArenaWormsThrow(dir, 1);
                }
            }
            // && binds before ||, so this holds past radius + 0.5 while the player is below the
            // pivot, or past radius + 9.5 at any height.
            if (_playerDirection.magnitude > dashOrb.levelHandler.middleZoneRadius + 0.5f && Globals.player.transform.position.y <  maxHeightForTentacleGrabPivot.position.y || _playerDirection.magnitude > dashOrb.levelHandler.middleZoneRadius + 9.5f)
            {
                //Value between 0.2 and 3.0, depends on how many arenaWorms have been attached
                var speedOfAttaching = Mathf.Lerp(0.2f, 3f, _attachedWorms.Count / 4f);
                
                // Lerp clamps count / 4, so 0 worms give 0.2, 2 give 1.6 and 4 or more give 3; at
                // most one worm attaches per physics step.
                _outsideArenaTimer += Time.deltaTime * speedOfAttaching;
                if (_outsideArenaTimer > _nextAttach) {
                    AttachLine();
                    
                    _nextAttach += 1f / 10f;
                }
                
                if (!dashOrb.IsCaught && _playerDirection.magnitude >dashOrb.levelHandler.middleZoneRadius + 3)
                {
                    dashOrb.dash.SetCaught();
                }

                if (!dashOrb.IsCaught && !dashOrb.IsDashing)
                {
                    dashOrb.dash.SetCaught();
                }
                
                // Drag rises by 0.05 per worm, up to 0.55 at the cap of 11.
                dashOrb.SetDrag(_attachedWorms.Count / 20f);
            }
        }

        private void AttachLine() {
            // Returns only above 10, so up to 11 worms can be attached.
            if (_attachedWorms.Count > 10)
                return;

            BossBulletArenaWorm arenaWorm = GetClosetWorm();
            if (arenaWorm == null)
                return;

            arenaWorm.AttachToPlayer();
            
            _attachedWorms.Add(arenaWorm);
        }

        /// <summary>
        /// Nearest worm in _activeArenaWorms that is not already attached, measured from the orb;
        /// null when the list is empty or every worm is attached.
        /// </summary>
        private BossBulletArenaWorm GetClosetWorm() {
            float minDist = float.MaxValue;
            BossBulletArenaWorm closest = null;
            foreach (var arenaWorm in _activeArenaWorms) {
                if (!arenaWorm.IsAttached) {
                    var dist = Vector3.Distance(dashOrb.transform.position, arenaWorm.transform.position);
                    if (dist < minDist) {
                        minDist = dist;
                        closest = arenaWorm;
                    }
                }
            }

            return closest;
        }

        private void OnDrawGizmosSelected() {
            // Shows the middle zone radius around this object in the editor.
            Gizmos.DrawWireSphere(transform.position, dashOrb.levelHandler.middleZoneRadius);
        }

        public void SetIsActive(bool state) {
            _isActive = state;
        }


        /// <summary>
        /// Sets the defeat flag and passes it to every worm of every patch, not only to the active
        /// list.
        /// </summary>
        public void SetBossIsDefeated()
        {
            BossIsDefeated = true;

            foreach (BossBulletWormPatch bossBulletWormPatch in wormPatches)
            {
                foreach (BossBulletArenaWorm arenaWorm in bossBulletWormPatch.arenaWorms)
                {
                    arenaWorm.SetBossIsDefeated();
                }
            }

        }
    }
}
