/*
 * Groups the CloakBossWall pillars that appear, vanish and spin together for one boss phase, given
 * by connectedBossPhase. CloakBossArenaHandler calls Setup and Init, then Activate and DeActivate
 * as phases change. The private _isActive flag turns a repeated call of either into a no-op.
 * Activate, and DeActivate unless instant, stagger the walls through coroutines with random
 * delays, so pillars pop in and out one by one. While active, Update hides the center wall after
 * one second and spins the container once rotation is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class BossWallContainer : MonoBehaviour
    {
        public bool initialState;
        public int connectedBossPhase = 0;
        public float rotationSpeed;

        public CloakArenaObject cloakArenaObjectPrefab;
        public List<CloakArenaObject> arenaObjects = new List<CloakArenaObject>();
        
        public CloakBossWall centerWall;
        public CloakBossWall[] bossWalls;
        public CloakBossWall[] wallsWithContainers;

        [Space]
        public AudioSourceController aurPillarsRotateStart;
        public AudioSourceController aurPillarsRotateStop;
        
        [Space]
        public AudioSourceController audSpawnPods;
        
        bool _isActive;
        bool _isRotating;
        float _rotateSpeedFactor;
        float _activationTime;
        float _lastSpawnTime = 0;

        void Awake()
        {
            SceneActivator.SleepUntilScenesLoaded(this, null);
        }

        /// <summary>
        /// Walls in wallsWithContainers are hidden first. A wall that is also in bossWalls ends in
        /// the state set by initialState, because that loop runs last.
        /// </summary>
        public void Setup()
        {
            foreach (CloakBossWall wall in bossWalls)
            {
                wall.Setup();
            }
            _isActive = initialState;

            foreach (CloakBossWall wall in wallsWithContainers)
            {
                wall.DeActivate(true);
            }

            if (_isActive)
            {
                foreach (CloakBossWall wall in bossWalls)
                {
                    wall.Activate(true);
                }
            }
            else
            {
                foreach (CloakBossWall wall in bossWalls)
                {
                    wall.DeActivate(true);
                }
            }
        }

        public void Init()
        {
        }

        public void Activate()
        {
            if (_isActive)
                return;

            // This must come before StartCoroutine below, because Unity cannot start a coroutine
            // on an inactive GameObject.
            gameObject.SetActive(true);
            _activationTime = Time.time;
            if (centerWall != null)
            { 
                centerWall.Activate();
            }

            foreach (CloakBossWall cpw in bossWalls)
            {
                // Each wall is hidden and pre-activated now, then shown after its own random delay
                // of 0 to 0.8 seconds.
                cpw.gameObject.SetActive(false);
                cpw.PreActivate();
                StartCoroutine(WaitAndActivate(cpw, Random.Range(0f, 0.8f)));
            }
            _isActive = true;
            Audio.Play(audSpawnPods, this);
        }

        public void DestroyArenaObject(CloakArenaObject obj)
        {
            if (arenaObjects.Contains(obj))
            {
                arenaObjects.Remove(obj);
            }

            Destroy(obj.gameObject);
        }

        IEnumerator WaitAndActivate(CloakBossWall wall, float delay = 0)
        {
            yield return new WaitForSeconds(delay);
            wall.Activate();
        }

        IEnumerator WaitAndDeActivate(CloakBossWall wall, float delay = 0)
        {
            yield return new WaitForSeconds(delay);
            wall.DeActivate();
        }

        public void DeActivate(bool instant = false)
        {
            if (!_isActive)
                return;

            // Non-instant walls fade out after a random 0 to 1.25 seconds. The GameObject stays
            // active, so these coroutines keep running.
            foreach (CloakBossWall cpw in bossWalls)
            {
                if (instant)
                {
                    cpw.DeActivate(true);
                }
                else
                {
                    StartCoroutine(WaitAndDeActivate(cpw, Random.Range(0f, 1.25f)));
                }
                
            }
            _isActive = false;

            SetArenaIsRotating(false);
        }

        public void DoReset()
        {
        }

        void InstantiateArenaObject()
        {
        }
        
        #region Arena rotation

        public void SetArenaIsRotating(bool state)
        {
            // Sound plays only on a real change, and only when both clips are assigned.
            if (_isRotating != state)
            {
                _isRotating = state;
                if (aurPillarsRotateStart != null && aurPillarsRotateStop != null)
                    Audio.Play(_isRotating ? aurPillarsRotateStart : aurPillarsRotateStop, this);
            }
        }

        public void SetRotateSpeedFactor(float factor)
        {
            _rotateSpeedFactor = factor;

            for (int i = 0; i < bossWalls.Length; i++)
            {
                bossWalls[i].SetRotateSpeedFactor(factor);
            }
        }

        void Update()
        {
            if (!_isActive)
                return;

            // A container tied to phase -1 never hides its center wall or rotates.
            if(connectedBossPhase == -1)
                return;

            // One second after Activate, the center wall is removed instantly.
            if(centerWall != null && centerWall.gameObject.activeInHierarchy && Time.time > _activationTime + 1)
                centerWall.DeActivate(true);
            
            if (!_isRotating)
                return;
            
            // Turns about local up by rotationSpeed × factor degrees per second; for example, 30 ×
            // 0.5 gives 15° per second. _rotateSpeedFactor starts at 0, so nothing turns until
            // SetRotateSpeedFactor is called.
            transform.Rotate(Vector3.up, Time.deltaTime * rotationSpeed * _rotateSpeedFactor);
        }
        #endregion
    }
}
