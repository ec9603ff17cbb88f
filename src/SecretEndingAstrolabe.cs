/*
 * Drives the astrolabe's warp sequence. A charge darkens its materials; then a bullet flies from
 * the orb to a chosen target with a scrolling line behind it. Start clones the renderer's
 * materials and the line material, so colour changes affect only this object, and records the
 * starting colours and the bullet scale. StartWarp picks the target and charge length, tells the
 * space orb to merge over that time, and starts the timer. LateUpdate then runs Charge and Shoot
 * each frame. EndWarp restores the colours, hides the bullet and line, and replays the end effect
 * at the orb. OnDestroy destroys the cloned materials.
 */
using System;
using UnityEngine;

public class SecretEndingAstrolabe : MonoBehaviour
{
    [SerializeField] private SpaceOrb_BinarySystem spaceOrb = default;
    [SerializeField] private new Renderer renderer = default;
    
    [Space]
    [SerializeField] private Transform orb = default;
    [SerializeField] private Transform warpBullet = default;

    
    [Space]
    [SerializeField] private LineRenderer warpBulletLine = default;
    [SerializeField] private float warpBulletLineTextureSpeed = 1;
    
    [Space]
    [SerializeField] private ParticleSystem warpEndFx = default;
    
    [SerializeField] private float warpChargeDuration = 4;
    [SerializeField] private float warpQuickChargeDuration = 0.5f;
    [SerializeField] private float warpShootDuration = 0.5f;

    [SerializeField] private SecretEndingAstrolabeWarpTarget[] warpTargets = default;

    private Material[] _materials = Array.Empty<Material>();
    private Material _warpBulletLineMaterial;
    
    private bool _isWarping;
    private float _warpTimer;
    private int _currentWarpIndex;

    private Color[] _initialBaseColor;
    private Color[] _initialEmissionColor;
    private Vector3 _initialWarpBulletScale;
    private Vector3 _warpStartBulletPosition;
    
    /// <summary>
    /// The bullet is shrunk to this tiny scale instead of zero while hidden.
    /// </summary>
    private readonly Vector3 _nearZero = new Vector3(0.001f, 0.001f, 0.001f);
    private float _currentWarpChargeDuration;

    /// <summary>
    /// A fixed ten-point polyline between the orb and the bullet, reused every frame.
    /// </summary>
    private readonly Vector3[] _linePoints = new Vector3[10];

    private readonly int _BaseColor = Shader.PropertyToID("_BaseColor");
    private readonly int _BaseMap = Shader.PropertyToID("_BaseMap");
    private readonly int _EmissionColor = Shader.PropertyToID("_EmissionColor");
    


    private void Start()
    {
        var materials = renderer.sharedMaterials;
        _materials = new Material[materials.Length];
        _initialBaseColor = new Color[materials.Length];
        _initialEmissionColor = new Color[materials.Length];

        for (var i = 0; i < renderer.sharedMaterials.Length; i++)
        {
            // Copies keep the colour changes off the shared material assets.
            _materials[i] = new Material(materials[i]);
            _initialBaseColor[i] = _materials[i].GetColor(_BaseColor);
            _initialEmissionColor[i] = _materials[i].GetColor(_EmissionColor);
        }
        
        renderer.sharedMaterials = _materials;

        _initialWarpBulletScale = warpBullet.localScale;
        warpBullet.gameObject.SetActive(false);
        warpBullet.localScale = _nearZero;

        warpBulletLine.positionCount = _linePoints.Length;
        var lineRenderer = warpBulletLine.GetComponent<LineRenderer>();
        _warpBulletLineMaterial = new Material(lineRenderer.sharedMaterial);
        _warpBulletLineMaterial.name += " (Instance)";
        lineRenderer.sharedMaterial = _warpBulletLineMaterial;
    }


    private void OnDestroy()
    {
        for (var i = 0; i < _materials.Length; i++)
        {
            Destroy(_materials[i]);
        }

        _materials = Array.Empty<Material>();

        if (_warpBulletLineMaterial != null)
        {
            Destroy(_warpBulletLineMaterial);
        }
    }


    private void LateUpdate()
    {
        if (!_isWarping) return;
        
        _warpTimer += Time.deltaTime;
        
        Charge();
        Shoot();
    }


    private void Charge()
    {
        // Skips once the previous frame was already past the charge time, so it still runs one
        // frame past the end with t clamped to 1 and lands exactly on black; with a 4 s charge and
        // frames at 3.98 and 4.01, the 4.01 frame still runs.
        if (_warpTimer - Time.deltaTime > _currentWarpChargeDuration) return;

        var t = Mathf.Clamp01(_warpTimer / _currentWarpChargeDuration);

        for (var i = 0; i < _materials.Length; i++)
        {
            _materials[i].SetColor(_BaseColor, Color.LerpUnclamped(_initialBaseColor[i], Color.black, t));
            _materials[i].SetColor(_EmissionColor, Color.LerpUnclamped(_initialEmissionColor[i], Color.black, t));   
        }
    }


    private void Shoot()
    {
        // Time since the charge ended; negative means still charging.
        var shootTimer = _warpTimer - _currentWarpChargeDuration;
        if (shootTimer < 0) return;
        
        // True only on the first frame at or past the charge end, which places the bullet at the
        // orb at full scale and shows it and the line.
        if (shootTimer - Time.deltaTime < 0 && shootTimer >= 0)
        {
            warpBullet.position = orb.position;
            warpBullet.localScale = _initialWarpBulletScale;
            _warpStartBulletPosition = warpBullet.position;
            
            warpBullet.gameObject.SetActive(true);
            warpBulletLine.enabled = true;
        }

        // Uses the same one-frame overshoot as Charge, so the bullet lands exactly on the target
        // at t = 1 and then stays there.
        if (shootTimer - Time.deltaTime < warpShootDuration)
        {
            var t = Mathf.Clamp01(shootTimer / warpShootDuration);
            // Aims at the target's own transform position, and the target index is not
            // range-checked against warpTargets.
            warpBullet.position = Vector3.LerpUnclamped(_warpStartBulletPosition, warpTargets[_currentWarpIndex].transform.position, t);
        }

        // Keeps running after the bullet arrives, so the line follows both the orb and the bullet
        // until EndWarp.
        UpdateLine();
    }


    private void UpdateLine()
    {
        var from = orb.transform.position;
        var to = warpBullet.position;

        for (var i = 0; i < _linePoints.Length; i++)
        {
            // With ten points, i = 0 gives t = 0 at the orb, i = 9 gives t = 1 at the bullet, and
            // i = 3 lies one third of the way.
            var t = (float) i / (_linePoints.Length - 1);
            _linePoints[i] = Vector3.LerpUnclamped(from, to, t);
        }
        
        warpBulletLine.SetPositions(_linePoints);

        // Scrolls the line texture along U at warpBulletLineTextureSpeed units per second.
        _warpBulletLineMaterial.SetTextureOffset(_BaseMap, new Vector2(Time.time * warpBulletLineTextureSpeed, 0));
    }


    public void StartWarp(int index)
    {
        // Hides any bullet and line left over from a previous warp; the colours need no reset
        // because Charge always lerps from the starting colours.
        warpBullet.gameObject.SetActive(false);
        warpBulletLine.enabled = false;

        _currentWarpIndex = index;
        // Index 0 gets the full charge time; every other index gets the quick charge.
        _currentWarpChargeDuration = index == 0 ? warpChargeDuration : warpQuickChargeDuration;
        spaceOrb.SetMerge(_currentWarpChargeDuration);
        _isWarping = true;
        _warpTimer = 0;
    }


    public void PreWarpJump()
    {
        spaceOrb.SetBurst();
    }


    public void EndWarp()
    {
        _isWarping = false;

        for (var i = 0; i < _materials.Length; i++)
        {
            _materials[i].SetColor(_BaseColor, _initialBaseColor[i]);
            _materials[i].SetColor(_EmissionColor, _initialEmissionColor[i]);
        }
        
        warpBullet.gameObject.SetActive(false);
        
        warpBulletLine.enabled = false;
        
        // The effect is stopped and cleared before it is moved, so no old particles remain at the
        // previous spot when it plays at the orb.
        warpEndFx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        warpEndFx.transform.position = orb.position;
        warpEndFx.Play(true);
    }
}
