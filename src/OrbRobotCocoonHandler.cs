/*
 * Animates stacked cocoons from seven shared slots: seven material copies for a scrolling emissive
 * texture and seven timers for shell rotation, shell scale and inner scale. Start sorts the
 * cocoons by local height so slot order follows vertical order. Cocoons beyond seven reuse slots
 * through i % 7.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;


public class OrbRobotCocoonHandler : MonoBehaviour
{
    [System.Serializable]
    public struct Animation
    {
        public Vector3 amplitude, frequency, offset;
    }




    public OrbRobotCocoon[] _cocoons;
    /// <summary>
    /// Starts empty so OnDestroy before Start has nothing to destroy.
    /// </summary>
    private Material[] _materials = Array.Empty<Material>();
    private readonly Quaternion[] shellRotations = new Quaternion[7];
    private readonly Vector3[] shellScales = new Vector3[7];
    private readonly Vector3[] robotScales = new Vector3[7];
    private readonly float[] times = new float[7];
    [Header("Shell Animation")]
    [Space]
    public Animation shellRotate;
    public Animation shellScale;
    [Header("Robot Animation")]
    [Space]
    public Animation robotScale;
    private static readonly int EmissiveTexture_ST = Shader.PropertyToID("_EmissiveTexture_ST");

    private void Start()
    {
        // Requires at least one cocoon, since every material copy is made from the first cocoon's
        // material.
        Array.Sort(_cocoons, YPositionComparison);
        _materials = new Material[7];
        for (int i = 0; i < _materials.Length; i++)
        {
            _materials[i] = new Material(_cocoons[0].lightRenderer.sharedMaterial);
        }
        for (int i = 0; i < _cocoons.Length; i++)
        {
            _cocoons[i].lightRenderer.sharedMaterial = _materials[i % _materials.Length];
        }
        for (int i = 0; i < times.Length; i++)
        {
            // Random start times of 0–10 s keep the seven slots out of step.
            times[i] = UnityEngine.Random.Range(0f, 10f);
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < _materials.Length; i++)
        {
            if (_materials[i] != null)
            {
                Destroy(_materials[i]);
            }
        }
    }

    private int YPositionComparison(OrbRobotCocoon a, OrbRobotCocoon b)
    {
        float aPosY = a.transform.localPosition.y;
        float bPosY = b.transform.localPosition.y;
        return aPosY.CompareTo(bPosY);
    }

    private void Update()
    {
        float frac = Time.time * 0.2f;
        for (int i = 0; i < _materials.Length; i++)
        {
            // The _ST vector is tiling then offset. The vertical offset scrolls once per 5 s, and
            // each slot leads the one above by 1/7, so the light moves along the stack.
            _materials[i].SetVector(EmissiveTexture_ST, new Vector4(1f, 0.25f, 0f, Mathf.Repeat(frac + (1f - (float)i / _materials.Length), 1f)));
        }
        for (int i = 0; i < times.Length; i++)
        {
            times[i] += Time.deltaTime;
            shellRotations[i] = Quaternion.Euler(Animate(times[i], ref shellRotate));
            shellScales[i] = Animate(times[i], ref shellScale);
            robotScales[i] = Animate(times[i], ref robotScale);
        }
        for (int i = 0; i < _cocoons.Length; i++)
        {
            if (_cocoons[i].enableAnimation)
            {
                _cocoons[i].shell.localRotation = shellRotations[i % shellRotations.Length];
                _cocoons[i].shell.localScale = shellScales[i % shellScales.Length];
                _cocoons[i].robotFetus.localScale = robotScales[i % robotScales.Length];
            }
        }
    }

    /// <summary>
    /// Each axis phase is wrapped into [-π, π) and passed through a polynomial with an x·|x| term.
    /// The result repeats every 2π/frequency seconds, then is scaled by amplitude and shifted by
    /// offset.
    /// </summary>
    private static Vector3 Animate(float t, ref Animation animation)
    {
        Vector3 freq = animation.frequency * t;
        freq.x = freq.x % (Mathf.PI * 2f) - Mathf.PI;
        freq.y = freq.y % (Mathf.PI * 2f) - Mathf.PI;
        freq.z = freq.z % (Mathf.PI * 2f) - Mathf.PI;
        freq = new Vector3
        {
            x = -(4f / Mathf.PI * freq.x + -4.052847E-01f * freq.x * Mathf.Abs(freq.x)),
            y = -(4f / Mathf.PI * freq.y + -4.052847E-01f * freq.y * Mathf.Abs(freq.y)),
            z = -(4f / Mathf.PI * freq.z + -4.052847E-01f * freq.z * Mathf.Abs(freq.z)),
        };
        return new Vector3(freq.x * animation.amplitude.x + animation.offset.x, freq.y * animation.amplitude.y + animation.offset.y, freq.z * animation.amplitude.z + animation.offset.z);
    }
}
