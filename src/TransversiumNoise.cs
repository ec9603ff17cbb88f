/*
 * Precomputes, in Awake, a randomized position, rotation and scale for instances copies of each
 * mesh, stored mesh-major. Positions come from Halton sequences in bases 2 and 3, and rotations
 * from random axes and angles. Scales come from the mesh bounds times a Halton-driven factor. The
 * helper functions supply the error function, its inverse, a grid remainder and smoothstep.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TransversiumNoise : MonoBehaviour
{
    public Material material;
    public Mesh[] meshes;

    [Range(1, 128)]
    public int instances = 32;
    [Range(0, 1)]
    public float size;
    [Range(0, 4)]
    public float diameter;
    [Range(0, 1)]
    public float clipOffset;

    private Vector2[] pos;
    private Quaternion[] rot;
    private Vector3[] siz;
    
    private Matrix4x4[] mat;

    [Range(0, 360)]
    public float fadeDir;
    [Range(0, 1)]
    public float timeRotation = 90;
    [Range(-2, 2)]
    public float distanceRotation = 90;
    [Range(-1, 1)]
    public float fadeIn = 1;
    [Range(-1, 1)]
    public float fadeOut = -1;
    [Range(0, 2)]
    public float fadeEase = 1;
    int materialClipId = Shader.PropertyToID("_Clip");

    private Vector3 lastPos;
    private float lastTime;

    private MaterialPropertyBlock props;

    private void Awake()
    {
        Setup();

        // Prevent renderering until all scenes are loaded.
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Setup()
    {
        pos = new Vector2[meshes.Length * instances];
        rot = new Quaternion[meshes.Length * instances];
        siz = new Vector3[meshes.Length * instances];
        mat = new Matrix4x4[instances];
        for (int mIdx = 0; mIdx < meshes.Length; mIdx++)
        {
            for (int iIdx = 0; iIdx < instances; iIdx++)
            {
                // Mesh-major index: with instances = 32, mesh 1, instance 4 is slot 36.
                int idx = mIdx * instances + iIdx;
                pos[idx] = new Vector2(halton(idx + 1, 2) - 0.5f, halton(idx + 1, 3) - 0.5f);
                // Axis components pass uniform values in [-1, 1] through ierf, giving them a
                // bell-shaped spread, and w is an angle in [-π, π].
                Vector4 rotRand = new Vector4(ierf(Random.value * 2 - 1), ierf(Random.value * 2 - 1), ierf(Random.value * 2 - 1), (Random.value * 2 - 1) * Mathf.PI);
                Vector3 v = Vector3.Normalize(rotRand) * Mathf.Sin(rotRand.w);
                rot[idx] = new Quaternion(v.x, v.y, v.z, Mathf.Cos(rotRand.w));
                Vector3 bounds = meshes[mIdx].bounds.size;
                // Dividing by the bounds makes each mesh's extent size × diameter. The exp factor
                // then scales it by between about 0.37 and 2.72.
                siz[idx] = diameter * new Vector3(size / bounds.x, size / bounds.y, size / bounds.z) * Mathf.Exp(halton(idx + 1, 5) * 2 - 1);
            }
        }
    }

    /// <summary>
    /// Closed-form approximation of the error function with constant a, and ierf inverts the same
    /// formula.
    /// </summary>
    private float erf(float x)
    {
        float a = 0.1400124f;
        float x2 = x * x;
        float ax2 = a * x2;
        return Mathf.Sign(x) * Mathf.Sqrt(1 - Mathf.Exp(-x2 * (4 / Mathf.PI + ax2) / (1 + ax2)));
    }

    private float ierf(float x)
    {
        float a = 0.1400124f;
        float ln1_x2 = Mathf.Log(1 - x * x);
        float b = 2 / (Mathf.PI * a) + ln1_x2 / 2;
        return Mathf.Sign(x) * Mathf.Sqrt(Mathf.Sqrt(b * b - ln1_x2 / a) - b);
    }

    private float modf(float x, float m, float a, out float i)
    {
        // i is the grid point a + k·m nearest x, and the result is the offset scaled to [-1, 1].
        // For example, x = 7, m = 4, a = 0 gives i = 8 and a result of -0.5.
        i = Mathf.Round((x - a) / m) * m + a;
        return ((x - i) / m) * 2;
    }

    private float halton(int i, int p)
    {
        float result = 0;
        float fr = 1 / (float)p;
        // Radical inverse: the base-p digits of i mirrored after the point. For example, halton(6,
        // 2) turns binary 110 into 0.011, which is 0.375.
        while (i > 0)
        {
            result += (i % p) * fr;
            i /= p;
            fr /= p;
        }
        return result;
    }

    private float smoothstep(float a, float b, float x)
    {
        x = Mathf.Clamp01((x - a) / (b - a));
        // Hermite curve 3x² − 2x³ on x clamped to [0, 1].
        return x * x * (3 - 2 * x);
    }

    void LateUpdate()
    {

    }
}
