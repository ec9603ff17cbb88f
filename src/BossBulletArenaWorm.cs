/*
 * Drives one arena tentacle's extension, bobbing and aiming, frame by frame in Update. Init
 * randomizes its speeds and bob size. SetPlayerIsClose sets a half-extension goal, AttachToPlayer
 * sets a full one, and DetachFromPlayer returns to half, and each also picks the speed that
 * _curExtended moves at. Update eases _curExtended toward the goal and turns it into the
 * tentacle's Y scale plus a sine bob. It shows the renderer only while that extension is above
 * zero, and SetBossIsDefeated stops all of it.
 */
using UnityEngine;

public class BossBulletArenaWorm : MonoBehaviour
{
    
    public GameObject tentacleExtended;

    private bool _playerIsClose;

    private bool _isAttached;

    public bool IsAttached => _isAttached;

    private float _extendedTarget;

    private float _curExtended;

    private float _extendSpeed;

    private float _retractSpeed;

    private float _bopSpeed;

    private float _currentBobAmount;

    private readonly Vector3 _extendedScale = new Vector3(1,1,1);

    private readonly Vector3 _extendedNoScale = new Vector3(1,0,1);

    public Vector3 rotateVector;

    private bool _isAnimating;

    private float _currentAnimSpeed;

    private float _bobAmount;

    public void Init()
    {
        _currentBobAmount = Random.Range(0.01f, 0.1f);
        _bopSpeed = Random.Range(1f, 2f);
        _extendSpeed = Random.Range(0.25f, 2f);
        _bobAmount = Random.Range(0.01f, 0.1f);
        // Retraction runs at a quarter of extension speed, so 2 units per second extending gives
        // 0.5 retracting.
        _retractSpeed = _extendSpeed/4;
        _extendedTarget = 0;
        tentacleExtended.SetActive(true);
        tentacleRenderer.enabled = false;
        // Sets the tentacle's Y scale from the current extension; at zero extension it is flat.
        _tentacleExtended.localScale = Vector3.Lerp(_extendedNoScale, _extendedScale, _curExtended);
    }

    public void SetPlayerIsClose(bool state)
    {
        // Repeated calls with an unchanged state return here, so the target and speed reset only
        // on a real change.
        if(_playerIsClose == state)
        {
            return;
        }
        
        _playerIsClose = state;

        _extendedTarget = state ? .5f : 0;
        
        _currentAnimSpeed =  (state ? _extendSpeed : _retractSpeed);
        
        _isAnimating = true;
    }

    private Transform _tentacleExtended;
    private Renderer tentacleRenderer;
    private void Awake()
    {
        _tentacleExtended = tentacleExtended.transform;
        tentacleRenderer = tentacleExtended.GetComponent<Renderer>();
    }
    
    void Update()
    {
        if (_bossIsDefeated)
        {
            return;
        }
        // Once the tentacle is fully retracted and the player is far, the frame does no work at
        // all.
        if(!_playerIsClose && !_isAnimating)
       {
            return;
       }

        // The bob size fades in or out at one unit per second instead of jumping.
        _currentBobAmount = Mathf.MoveTowards(_currentBobAmount, _playerIsClose ? _bobAmount : 0, Time.deltaTime);
        
        if (_isAttached)
        {
            var direction = Globals.player.transform.position - transform.position;

            var normalVector = direction.normalized;

            var newRotation = Quaternion.LookRotation(normalVector, Vector3.up);

            // rotateVector is an extra Euler offset applied on top of facing the player.
            newRotation *= Quaternion.Euler(rotateVector);
            
            _tentacleExtended.rotation = Quaternion.Slerp(_tentacleExtended.rotation, newRotation, Time.deltaTime * 10);
        }
        else if(_playerIsClose)
        {
            _tentacleExtended.rotation = Quaternion.Lerp(_tentacleExtended.rotation, Quaternion.identity, Time.deltaTime);   
        }
            
        _curExtended = Mathf.MoveTowards(_curExtended, _extendedTarget , Time.deltaTime * _currentAnimSpeed);

        bool setState = _curExtended > 0;
        if (setState)
        {
            // Vector3.Lerp clamps t to 0..1, so at _curExtended 0.5 and bob 0.05 the Y scale
            // swings between 0.45 and 0.55.
            _tentacleExtended.localScale = Vector3.Lerp(_extendedNoScale, _extendedScale, _curExtended + Mathf.Sin(Time.time*_bopSpeed)*_currentBobAmount);
        }   
        tentacleRenderer.enabled = setState;
        // MoveTowards lands exactly on its target, so this equality test does fire once retraction
        // completes.
        if (_extendedTarget == 0 && _curExtended == 0)
        {
            _isAnimating = false;
        }
    }

    public void AttachToPlayer()
    {
        _isAttached = true;
        _extendedTarget = 1;
        _currentAnimSpeed = _extendSpeed;
    }
    
    public void DetachFromPlayer()
    {
        _extendedTarget = .5f;
        _isAttached = false;
         _currentAnimSpeed = _retractSpeed;
    }

    public Vector3 AttachPoint()
    {
        return transform.position + Vector3.up * 2;
    }


    private bool _bossIsDefeated;
    
    public void SetBossIsDefeated()
    {
        // Disabling stops Update calls, and the flag makes Update return even if the component is
        // enabled again.
        enabled = false;
        _bossIsDefeated = true;
    }
}
