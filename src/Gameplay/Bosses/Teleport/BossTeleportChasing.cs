/*
 * Moves a hand along the ground toward the player, or away from the player while the teleport orb
 * is about to explode, and tints it red or green to match. When fireBullets is set, it also fires
 * bullets flat toward the player at random intervals. Bullets are plain objects kept in a list,
 * moved by this component's Update and destroyed once older than bulletLifetime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Teleport
{
    public class BossTeleportChasing : MonoBehaviour
    {
        [FormerlySerializedAs("HandTransform")] public Transform handTransform;
        /// <summary>
        /// These attributes keep values that were saved under the older field names.
        /// </summary>
        [FormerlySerializedAs("WeakspotTransform"),FormerlySerializedAs("weakspotTransform")]
        public Transform weakSpotTransform;
        public float bulletShootInterval = 4;
        public GameObject bulletObject;
        public Transform spawnBulletPosition;
        private List<Bullet> _bullets;
        public bool fireBullets;
        public float bulletSpeed;
        public float bulletLifetime;

        public bool evilTrackingHand;
        
        public float handTrackSpeed = 2;
        public float handFleeSpeed = 2;
        public BossTeleportArenaHandler arenaHandler;
        public BossTeleportOrb teleportOrb;
        public Renderer handRenderer;
        private MaterialPropertyBlock _handMaterialBlock;

        private void Start()
        {
            _bullets = new List<Bullet>();
            _handMaterialBlock = new MaterialPropertyBlock();
        }

        private float _timer;
        private float _nextShot;

        private void Update()
        {
            if (evilTrackingHand)
            {
                var diff = (Globals.player.transform.position - handTransform.position);
                // The height difference is zeroed so the hand moves only across the ground.
                diff.y = 0;

                if (teleportOrb.IsAboutToExplode)
                {
                    handTransform.position -= diff.normalized * (Time.deltaTime * handFleeSpeed);
                    _handMaterialBlock.SetColor("_BaseColor", Color.green);
                }
                else
                {
                    handTransform.position += diff.normalized * (Time.deltaTime * handTrackSpeed);
                    _handMaterialBlock.SetColor("_BaseColor", Color.red);
                }
                handRenderer.SetPropertyBlock(_handMaterialBlock);
            }
            
            if (fireBullets)
            {
                // The loop runs from the end and stops after removing one expired bullet, so at
                // most one bullet is removed per frame and bullets at lower indices are not moved
                // that frame.
                for (int i = _bullets.Count - 1; i >= 0; i--)
                {
                    var bullet = _bullets[i];
                    if (bullet.Age > bulletLifetime)
                    {
                        bullet.DestroyBullet();
                        _bullets.RemoveAt(i);
                        break;
                    }
                    bullet.Update();
                }

                _timer += Time.deltaTime;
                // _nextShot starts at 0, so the first shot fires on the first frame. After that
                // the gap is random between half and all of bulletShootInterval, for example 2 to
                // 4 s for 4.
                if (_timer > _nextShot)
                {
                    _timer = 0;
                    _nextShot = Random.Range( bulletShootInterval/2, bulletShootInterval );
                    FireBullet();
                }
            }
        }

        
        /// <summary>
        /// Holds one spawned bullet object with its flat direction, speed and age.
        /// </summary>
        [System.Serializable]
        public class Bullet
        {
            public GameObject GameObject;
            private float _timer;
            public float Age => _timer;
            public Vector3 direction;
            /// <summary>
            /// The constructor always overwrites this default.
            /// </summary>
            private float _speed = 10;
    
            public Bullet(GameObject gameObject, Vector3 direction,float speed)
            {
                GameObject = gameObject;
                this.direction = direction;
                _timer = 0;
                _speed = speed;
            }

            public void Update()
            {
                _timer += Time.deltaTime;
                GameObject.transform.position += direction * Time.deltaTime * _speed;
            }

            public void DestroyBullet()
            {
                // Uses the static Destroy of the enclosing MonoBehaviour.
                Destroy(GameObject);
            }
        }
        
        private void FireBullet()
        {
            // The bullet spawns at spawnBulletPosition but is aimed from this component's own
            // position to the player, with height removed.
            var bulletObj = Instantiate(bulletObject.gameObject);
            bulletObj.transform.position = spawnBulletPosition.position;
            var dir = Globals.player.transform.position - transform.position;
            dir.y = 0;
            _bullets.Add(new Bullet(bulletObj,dir.normalized, bulletSpeed));
        }
    }
}
