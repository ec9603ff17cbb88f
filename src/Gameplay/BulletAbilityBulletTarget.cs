/*
 * Marks an object as a bullet-ability target. OnImpact reports the shouldImpact setting and, when
 * it is on, raises OnBulletImpact and can turn off aim assist. GetIsAimActive combines the public
 * shouldAssistAim flag with internal state that Start switches on. Each frame, Update copies the
 * parent Orb's placed state into shouldSeek.
 */
using System;
using UnityEngine;

namespace Gameplay
{

    public class BulletAbilityBulletTarget : MonoBehaviour
    {
        public bool shouldSeek = false;
        public bool shouldImpact = false;
        bool _isInit = false;

        public Action<Bullet> OnBulletImpact;

        Orb _parentOrb;
        public bool shouldAssistAim = false;

        public bool deactivateAimAssistOnImpact = false;
        bool _isAimActive = false;

        void Start()
        {
            Init();

            _parentOrb = GetComponentInParent<Orb>();

            _isAimActive = true;
        }

        void OnEnable()
        {
            Init();
        }

        void Init()
        {
            if (_isInit) return;
            _isInit = true;
        }

        /// <summary>
        /// Handlers run before the result is returned. Aim assist is switched off only on impacts
        /// that are enabled.
        /// </summary>
        public bool OnImpact(Bullet bullet)
        {
            if (shouldImpact)
            {
                OnBulletImpact?.Invoke(bullet);
                if (deactivateAimAssistOnImpact)
                    _isAimActive = false;
            }
            return shouldImpact;
        }

        public bool GetIsAimActive()
        {
            // This stays false until Start has run, because _isAimActive starts false.
            return shouldAssistAim && _isAimActive;

        }

        void Update()
        {
            // Leaves shouldSeek unchanged while _parentOrb counts as null.
            if (ObjectUtils.IsNull(_parentOrb)) return;
            shouldSeek = _parentOrb.OrbIsPlaced;
        }
    }
}
