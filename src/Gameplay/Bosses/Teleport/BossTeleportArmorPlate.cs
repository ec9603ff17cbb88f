/*
 * Keeps a set of armour plate rigidbodies kinematic at their starting local pose, hides the plate
 * renderers' objects two seconds after the armour is marked broken, and flashes the plates white
 * on request. Start records each plate's local position, rotation, scale, parent and the first
 * renderer's colour once. DoReset calls Start first, so a reset works even before Unity has run
 * Start, and then puts every plate back. Update runs both timers, where -1 means idle.
 */
using UnityEngine;

namespace Gameplay.Bosses.Teleport
{
    public class BossTeleportArmorPlate : MonoBehaviour
    {
        public Rigidbody[] plateBodies;
        public Renderer[] plateRenderers;

        /// <summary>
        /// The shader property id is cached once, so the blink sets _BaseColor through the property
        /// block without a string lookup every frame.
        /// </summary>
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        
        private Vector3[] _initialLocalPositions;
        private Vector3[] _initialLocalScales;
        private Quaternion[] _initialLocalRotations;
        private MaterialPropertyBlock _materialPropertyBlock;
        private Color _initialColor;

        private float _blinkTimer;
        private float _destroyTime;
        private bool _isInit;
        private Transform[] _initialParents;

        private void Start()
        {
            // Both Unity and DoReset call Start, so this guard records the pose only once; a
            // second capture could record plates that have already moved.
            if (_isInit)
            {
                return;
            }

            if (plateRenderers.Length > 0)
            {
                // Only the first renderer's colour is read, and the blink fades every renderer
                // back toward that one colour.
                _initialColor = plateRenderers[0].material.color;
            }
            _materialPropertyBlock = new MaterialPropertyBlock();
            _initialLocalPositions = new Vector3[plateBodies.Length];
            _initialLocalRotations = new Quaternion[plateBodies.Length];
            _initialLocalScales = new Vector3[plateBodies.Length];
            
            _initialParents = new Transform[plateBodies.Length];

            _destroyTime = -1f;
            _blinkTimer = -1f;

            for (var i = 0; i < plateBodies.Length; i++)
            {
                var body = plateBodies[i];
                var bodyTransform = body.transform;
                
                _initialLocalPositions[i] = bodyTransform.localPosition;
                _initialLocalRotations[i] = bodyTransform.localRotation;
                _initialLocalScales[i] = bodyTransform.localScale;
                _initialParents[i] = bodyTransform.parent;
                
                body.isKinematic = true;
            }

            _isInit = true;
        }

        public void DoReset()
        {
            Start();
            // Clearing this cancels a pending hide, so plates broken just before a reset are not
            // hidden afterwards.
            _destroyTime = -1f;
            
            for (var i = 0; i < plateBodies.Length; i++)
            {
                var body = plateBodies[i];
                
                body.gameObject.SetActive(true);
                
                var bodyTransform = body.transform;
                // The parent is restored first because the local values set next are relative to
                // it.
                bodyTransform.SetParent(_initialParents[i], true);
                bodyTransform.localPosition = _initialLocalPositions[i];
                bodyTransform.localRotation = _initialLocalRotations[i];
                bodyTransform.localScale = _initialLocalScales[i];
                body.isKinematic = true;
            }
        }

        public void SetIsBroken()
        {
            _destroyTime = Time.time;
        }

        public void Blink()
        {
            // Setting the timer back to zero also restarts a flash that is already running.
            _blinkTimer = 0f;
        }

        private void Update()
        {
            // A value of -1 means not broken. If the armour breaks at 10 s, the renderers are
            // hidden on the first frame after 12 s.
            if (_destroyTime > 0f && Time.time > _destroyTime + 2f)
            {
                foreach (var plateRenderer in plateRenderers)
                {
                    plateRenderer.gameObject.SetActive(false);
                }

                _destroyTime = -1f;
            }

            if (_blinkTimer < 0f)
            {
                return;
            }

            _blinkTimer += Time.deltaTime;
            
            // The timer acts as the lerp factor: 0 gives white, 0.5 gives halfway, and 1 or more
            // gives the initial colour, so the flash lasts about one second.
            _materialPropertyBlock.SetColor(BaseColor, Color.Lerp(Color.white, _initialColor, _blinkTimer));

            foreach (var plateRenderer in plateRenderers)
            {
                plateRenderer.SetPropertyBlock(_materialPropertyBlock);
            }

            // By this point the colour has reached the initial value, so the flash stops with the
            // plates at their normal colour.
            if (_blinkTimer > 1f)
            {
                _blinkTimer = -1f;
            }
        }
    }
}
