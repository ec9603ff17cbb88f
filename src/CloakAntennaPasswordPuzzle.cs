/*
 * Cycles a set of cloaking pylons on the orb rhythm toggle event. Each toggle flips a cloaked flag
 * shared through a static field, and entering the cloaked state advances the current symbol index,
 * wrapping to 0. Each CloakSymbol grows its current pylon in and moves every pylon's cloakify
 * value toward the shared flag. It also shrinks and hides non-current pylons once they are fully
 * cloaked. The event is hooked in Update once Globals.orbRhythmAbility is non-null, and unhooked
 * in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class CloakAntennaPasswordPuzzle : MonoBehaviour
{
    /// <summary>
    /// Init must run before Update or SetCurrent, because both index the arrays it fills. Each
    /// Cloakify found under pylonTransform is expected to carry a Renderer on the same object.
    /// </summary>
    [Serializable]
    public class CloakSymbol
    {
        public Transform pylonTransform;
        
        private Cloakify[] _cloakers;
        private Renderer[] _renderers;

        public bool isActive;
        
        /// <summary>
        /// A value of -1 marks a timer as idle. A running timer advances 1.4 per second, so a scale
        /// animation lasts about 0.71 s.
        /// </summary>
        private float _activateTimer;
        private float _deactivateTimer;

        public void Init(bool isCurrent)
        {
            _deactivateTimer = -1.0f;
            _activateTimer = -1.0f;
            _cloakers = pylonTransform.GetComponentsInChildren<Cloakify>();
            _renderers = new Renderer[_cloakers.Length];
            for (int i = 0; i < _cloakers.Length; i++)
            {
                _renderers[i] = _cloakers[i].transform.GetComponent<Renderer>();
            }

            isActive = isCurrent;
            if (isActive)
            {
                foreach (Cloakify cloakify in _cloakers)
                {
                    cloakify.cloakify = (_isCloaked ? 1 : 0);
                    cloakify.transform.localScale = Vector3.one;
                }

                for (int i = 0; i < _cloakers.Length; i++)
                {
                    _renderers[i].enabled = true;
                }
            }
            else
            {
                for (int i = 0; i < _cloakers.Length; i++)
                {
                    _renderers[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Only becoming current while cloaked restarts the grow-in: the pylon is shown at zero
        /// scale, fully cloaked, and scales back up. Losing current status just clears the flag,
        /// leaving Update to shrink and hide the pylon.
        /// </summary>
        public void SetCurrent(bool state)
        {
            isActive = state;
            if (isActive && _isCloaked)
            {
                _activateTimer = 0.0f;
                _deactivateTimer = -1.0f;
                for (int i = 0; i < _cloakers.Length; i++)
                {
                    _renderers[i].enabled = true;
                    _cloakers[i].cloakify = 1.0f;
                    _cloakers[i].transform.localScale = Vector3.zero;
                }
            }
        }

        public void Update()
        {
            if (_activateTimer > -1.0f)
            {
                _activateTimer += Time.deltaTime*1.4f;
                for (int i = 0; i < _cloakers.Length; i++)
                {
                    _cloakers[i].transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, _activateTimer);
                }

                if (_activateTimer >= 1.0f)
                {
                    _activateTimer = -1.0f;
                }
            }

            if (_deactivateTimer > -1.0f)
            {
                _deactivateTimer += Time.deltaTime*1.4f;
                for (int i = 0; i < _cloakers.Length; i++)
                {
                    _cloakers[i].transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, _deactivateTimer);
                }

                if (_deactivateTimer >= 1.0f)
                {
                    foreach (Renderer rend in _renderers)
                    {
                        rend.enabled = false;
                    }

                    _deactivateTimer = -1.0f;
                }
            }

            for (int i = 0; i < _cloakers.Length; i++)
            {
                // Every pylon, current or not, moves toward 1 when cloaked and toward 0 when not,
                // at 1.4 per second. The deactivate timer starts only after a non-current pylon
                // reaches exactly 1.
                _cloakers[i].cloakify = Mathf.MoveTowards(_cloakers[i].cloakify, (_isCloaked ? 1 : 0), Time.deltaTime*1.4f);
                if (!isActive && _cloakers[i].cloakify == 1.0f && _deactivateTimer < 0.0f)
                {
                    _deactivateTimer = 0.0f;
                }
            }
        }
    }

    public CloakSymbol[] cloakSymbols;

    private bool _hookedOntoEvent;
    private int _cloakIndex;
    /// <summary>
    /// Static, so all puzzle instances and their symbols share one cloaked flag.
    /// </summary>
    private static bool _isCloaked;
    private float _cloakRotateTimer;

    public AnimationCurve rotateCurve;

    public bool startCloaked;

    private void Start()
    {
        _isCloaked = startCloaked;
        
        for (int i = 0; i < cloakSymbols.Length; i++)
        {
            cloakSymbols[i].Init(i == _cloakIndex);
        }
    }

    /// <summary>
    /// With 3 symbols at index 2, toggling into the cloaked state makes it 3, which wraps to 0;
    /// toggling out of it keeps the index.
    /// </summary>
    public void OnToggle()
    {
        _isCloaked = !_isCloaked;
        if (_isCloaked)
        {
            _cloakIndex++;
        }

        if (_cloakIndex == cloakSymbols.Length)
        {
            _cloakIndex = 0;
        }

        _cloakRotateTimer = 0.0f;
        for (int i = 0; i < cloakSymbols.Length; i++)
        {
            cloakSymbols[i].SetCurrent(i == _cloakIndex);
        }
    }

    private void Update()
    {
        for (int i = 0; i < cloakSymbols.Length; i++)
        {
            cloakSymbols[i].Update();
        }

        _cloakRotateTimer += Time.deltaTime*1.4f;
        if (Globals.orbRhythmAbility != null && !_hookedOntoEvent)
        {
            _hookedOntoEvent = true;
            Globals.orbRhythmAbility.toggleObjectsEvent += OnToggle;
        }
    }

    void OnDestroy()
    {
        if (Globals.orbRhythmAbility != null && _hookedOntoEvent)
        {
            Globals.orbRhythmAbility.toggleObjectsEvent -= OnToggle;
        }
    }
}
