/*
 * Feeds an orb's shader and spins its landscape. Just before each frame is rendered, one
 * MaterialPropertyBlock is filled with the orb's space matrices, noise settings, fog colour, a
 * point-light colour and four ability weights. That block is then set on the renderers gathered in
 * Setup, which Start runs first. Disabling the component restores the light colour and clears
 * those blocks.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class MoonOrb : MonoBehaviour, IReadableMeshDependency
{
    [SerializeField]
    private Transform landscape;

    [SerializeField]
    private float rotationSpeed = 1.5f;

    [Space]
    [SerializeField]
    private Color color;

    [Range(0f, 1f)]
    public float opaque;

    [Range(0f, 1f)]
    public float transparent;

    [Range(0f, 1f)]
    public float unlock;

    [Range(0f, 1f)]
    public float active;

    [Space]
    [SerializeField]
    private float noiseScale = 0.2f;

    [SerializeField]
    private float noiseOffset = 0.2f;

    [SerializeField]
    private float noiseSpeed = 0.02f;

    /// <summary>
    /// Static, so one value scales the noise offset of every orb at once; it multiplies noiseOffset
    /// in the w component of _NoiseVelocity.
    /// </summary>
    public static float noiseOffsetFade = 1f;

    private static readonly int orbToWorldID = Shader.PropertyToID("_OrbToWorld");

    private static readonly int worldToOrbId = Shader.PropertyToID("_WorldToOrb");

    private static readonly int noiseScaleId = Shader.PropertyToID("_NoiseScale");

    private static readonly int noiseVelocityId = Shader.PropertyToID("_NoiseVelocity");

    private static readonly int fogColorId = Shader.PropertyToID("_FogColor");

    private static readonly int pointLightColorId = Shader.PropertyToID("_PointLightColor");

    private static readonly int abilityId = Shader.PropertyToID("_Ability");

    [Space]
    public Light pointLight;

    public MeshRenderer refraction;

    public MeshRenderer diorama;

    public MeshRenderer reflection;

    public MeshRenderer depth;

    private MaterialPropertyBlock _propertyBlock;

    private Renderer[] _renderers;

    private Color _pointColor;

    private void OnEnable()
    {
        RenderPipelineManager.beginFrameRendering += BeginFrameRendering;
    }

    private void OnDisable()
    {
        if (Application.isPlaying && (bool)pointLight)
        {
            pointLight.color = _pointColor;
        }
        if (_renderers != null)
        {
            // An empty block replaces the one set each frame, removing the orb values from the
            // renderers.
            MaterialPropertyBlock properties = new MaterialPropertyBlock();
            for (int i = 0, length = _renderers.Length; i < length; ++i)
            {
                _renderers[i].SetPropertyBlock(properties);
            }
        }
        RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
    }

    private void Start()
    {
        Setup();
    }

    private void Setup()
    {
        if ((bool)pointLight)
        {
            _pointColor = pointLight.color;
        }
        _propertyBlock = new MaterialPropertyBlock();
        // Fixed sorting orders rise from refraction to depth and set the draw order of these four
        // renderers relative to each other.
        refraction.sortingOrder = 110;
        diorama.sortingOrder = 111;
        reflection.sortingOrder = 116;
        depth.sortingOrder = 117;
        _renderers = GetComponentsInChildren<Renderer>();
    }

    private void Update()
    {
        landscape.Rotate(Vector3.up * (rotationSpeed * Time.deltaTime));
    }

    private void BeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        // In play mode the light is put back to the colour captured in Setup each frame, undoing
        // any change made since.
        if (Application.isPlaying && pointLight)
        {
            pointLight.color = _pointColor;
        }
        // A missing or inactive light contributes Color.clear.
        Color pointLightColor = (bool)pointLight && pointLight.isActiveAndEnabled? pointLight.color * pointLight.intensity : Color.clear;

        // Orb space is local space scaled by 2: orb point (1,0,0) maps to local (0.5,0,0).
        Matrix4x4 orbToWorld = this.transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one / 2f);
        _propertyBlock.SetMatrix(orbToWorldID, orbToWorld);
        _propertyBlock.SetMatrix(worldToOrbId, orbToWorld.inverse);
        _propertyBlock.SetVector(noiseScaleId, new Vector4(noiseScale, noiseScale, noiseScale, 0f));
        _propertyBlock.SetVector(noiseVelocityId, new Vector4(0f, noiseSpeed, 0f, noiseOffset * noiseOffsetFade));
        _propertyBlock.SetColor(fogColorId, this.color);
        // Intensity is multiplied in above and the result divided by 8 here; for example, white at
        // intensity 4 arrives as 0.5 per channel.
        _propertyBlock.SetColor(pointLightColorId, pointLightColor / 8f);
        _propertyBlock.SetVector(abilityId, new Vector4(opaque, transparent, unlock, active));
        for (int i = 0, length = _renderers.Length; i < length; ++i)
        {
            _renderers[i].SetPropertyBlock(_propertyBlock);
        }
    }

    public Mesh[] GetAffectedMeshes()
    {
        // Returns an empty array when there is no reflection renderer or it has no MeshFilter;
        // otherwise returns its shared mesh.
        var meshFilter = this.reflection != null ? this.reflection.GetComponent<MeshFilter>() : null;
        if (meshFilter == null) return System.Array.Empty<Mesh>();

        return new[] { meshFilter.sharedMesh };
    }
}
