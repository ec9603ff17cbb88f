using UnityEngine;

namespace Welbelor.UI
{
    /// <summary>
    /// Locks the rotation of the game object that it's attached to so that it always renders the same in screen space.
    /// </summary>
    public class LockRotation : MonoBehaviour
    {
        #region Editor Fields

        [Tooltip("If null, the same gameobject that has this component is used.")]
        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 _targetRotation;

        #endregion

        /// <summary>
        /// Falls back in Start rather than Awake, so _target must not be read by other components
        /// before Start.
        /// </summary>
        private void Start()
        {
            if (_target == null)
            {
                _target = transform;
            }
        }

        private void Update()
        {
            // Applied every frame so any parent rotation is overridden and world rotation stays
            // fixed.
            _target.eulerAngles = _targetRotation;
        }
    }
}
