/*
 * Registers an audio listener slot with AudioSystem and updates the listener's position every
 * frame. With listener distance off, the listener sits on this GameObject. With it on, a separate
 * helper object is placed between the parent transform and the main camera by distanceAmount and
 * rotated like the camera. SetListenerPositionOverTime blends that position toward an override
 * transform, and ResetListenerPosition blends it back. The distance mode depends on Start, which
 * creates the helper and caches the parent and the camera.
 */
using FMODUnity;
using UnityEngine;

public class AudioUniverseMicrophone : MonoBehaviour
{
    public int                  ListenerNumber;

    [Space(15f)]
    public bool                 enableListenerDistance;
    public bool                 showListener;
    [Range(0f, 1f)]
    public float                distanceAmount;

    private bool                _isOverriding;
    private Camera              mainCam;
    private Transform           playerPos;
    private GameObject          listenerPosObject;

    private Transform           _overrideTransform;
    private Vector3             _normalPos;
    private bool                _isLerping;
    private float               _currentCount;
    private float               _currentLerpTime;
    private float               _overrideFrac;


    void Start()
    {
        // Without an audio system no listener is registered and no helper is created; Update also
        // returns early in that case.
        if(AudioSystem.instance == null)
        {
            return;
        }
        if(!AddListenerOrDisable())
        {
            return;
        }
        
        listenerPosObject = new GameObject("AudioListenerPosition");
        playerPos = transform.parent;

        // _normalPos is still zero here, so the helper starts at the world origin until the first
        // Update computes the blended position.
        UpdateListenerPos(_normalPos);
        SetListenerLocation(listenerPosObject);
    }

    /// <summary>
    /// On the first enable, OnEnable runs before Start while listenerPosObject is still null, so
    /// registration is left to Start. Later re-enables register again here.
    /// </summary>
    void OnEnable()
    {
        // Only re-register after Start has set up the listener object.
        if(AudioSystem.instance == null || listenerPosObject == null)
        {
            return;
        }
        AddListenerOrDisable();
    }

    bool AddListenerOrDisable()
    {
        // If the slot is refused, ListenerNumber becomes -1 and the component disables itself, so
        // Update stops running.
        if(!AudioSystem.instance.AddListener(ListenerNumber))
        {
            ListenerNumber = -1;
            this.enabled = false;
            return false;
        }
        // The camera is re-cached on every successful registration, which restores it after
        // OnDisable cleared it.
        mainCam = Camera.main;
        return true;
    }

    void OnDisable()
    {
        if(AudioSystem.instance != null)
        {
            AudioSystem.instance.RemoveListener(ListenerNumber);

            if (enableListenerDistance)
            {
                mainCam = null;
            }
        }
    }

    void Update()
    {
        if(AudioSystem.instance == null)
        {
            return;
        }

        if (!enableListenerDistance)
        {
            SetListenerLocation(gameObject);
            return;
        }
        
        // distanceAmount 0 puts the listener at the parent and 1 at the camera; 0.3 puts it 30% of
        // the way toward the camera.
        _normalPos = Vector3.Lerp(playerPos.position, mainCam.transform.position, distanceAmount);

        // _currentCount rises toward _currentLerpTime while overriding and falls to 0 while
        // resetting. Each end is clamped and stops the blend.
        if (_isLerping)
        {
            if (_isOverriding)
            {
                _currentCount += Time.deltaTime;
            }
            else
            {
                _currentCount -= Time.deltaTime;
            }


            if (_isOverriding)
            {
                if(_currentCount >= _currentLerpTime)
                {
                    _isLerping = false;
                    _currentCount = _currentLerpTime;
                }
            }
            else
            {
                if(_currentCount <= 0f)
                {
                    _isLerping = false;
                    _currentCount = 0f;
                }
            }

            // Example: with a lerp time of 2 and 0.5 s elapsed, the fraction is 0.25, so the
            // listener sits a quarter of the way toward the override target.
            _overrideFrac = _currentCount / _currentLerpTime;
        }

        // A fraction of 0 or a missing override transform keeps the listener at the normal
        // position.
        if (_overrideFrac > 0f && _overrideTransform != null)
        {
            // The override target is set by SetListenerPositionOverTime; without one the listener
            // stays at the normal position.
            UpdateListenerPos(Vector3.Lerp(_normalPos, _overrideTransform.position, _overrideFrac));
        }
        else
        {
            UpdateListenerPos(_normalPos);
        }

        
        SetListenerLocation(listenerPosObject);
        
        if(showListener)
        {
            Debug.DrawLine(listenerPosObject.transform.position, playerPos.position, Color.white);
            Debug.DrawLine(listenerPosObject.transform.position, mainCam.transform.position, Color.red * new Vector4(1, 1, 1, 0.18f));
        }
    }

    private void UpdateListenerPos(Vector3 _pos)
    {
        listenerPosObject.transform.position = _pos;
        listenerPosObject.transform.rotation = mainCam.transform.rotation;
    }

    private void SetListenerLocation(GameObject pos)
    {
        if(AudioSystem.instance != null)
            AudioSystem.instance.SetListenerLocation(ListenerNumber, pos);
    }
    
    #region Lerping Functions
    
    public void SetListenerPositionOverTime(Transform goToTransform, float lerpTime = 1f)
    {
        // A blend already in progress keeps its count, so reversing direction mid-blend continues
        // from the current fraction instead of jumping.
        if (!_isLerping)
        {
            _currentCount = 0f;
        }
        
        _isOverriding = true;
        _overrideTransform = goToTransform;
        _isLerping = true;
        
        // A non-positive time is replaced by 0.01 so that the division in Update never divides by
        // zero.
        if(lerpTime <= 0)
            _currentLerpTime = 0.01f;
        else
            _currentLerpTime = lerpTime;
    }
    public void ResetListenerPosition(float lerpTime)
    {
        // When idle, the count starts at the full lerp time, so the fraction begins at 1 and falls
        // to 0.
        if (!_isLerping)
        {
            _currentCount = lerpTime;
        }
        
        _isOverriding = false;
        _isLerping = true;
        _currentLerpTime = lerpTime;
        
        if(lerpTime <= 0)
            _currentLerpTime = 0.01f;
        else
            _currentLerpTime = lerpTime;
    }
    #endregion
    
    private void OnDrawGizmos()
    {
        // Drawn only while the listener is shown and the helper object exists.
        if (showListener && listenerPosObject != null)
        {
            Gizmos.color = Color.white;
            Gizmos.color *= new Vector4(1, 1, 1, 1);
            Gizmos.DrawWireSphere(listenerPosObject.transform.position, 0.1f);
        }
    }
    
}
