using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A smooth curve (Catmull-Rom, as cubic Hermite segments) through the positions of its transforms,
/// sampled by a parameter t from 0 (first point) to 1 (last point) that runs at constant speed
/// along the curve. When no transforms are assigned the direct children are used, in order.
/// The curve is sampled once, lazily, in this object's local space, so moving the path object
/// moves the curve; after moving single points call HandleModification (SetPointPosition does).
/// </summary>
public class SmoothPath : MonoBehaviour
{
    public enum Modification
    {
        Points,
        Directions,
        All
    }

    public List<Transform> transforms = new List<Transform>();

    /// <summary>
    /// Tangent at the first point, in world units per segment; zero means it follows the first
    /// segment.
    /// </summary>
    [SerializeField] private Vector3 entryDirection;

    /// <summary>
    /// Tangent at the last point; zero means it follows the last segment.
    /// </summary>
    [SerializeField] private Vector3 exitDirection;

    [SerializeField] private int samplesPerSegment = 16;

    private Vector3[] _points;
    private Vector3[] _tangents;
    private float[] _cumulativeLength;
    private float _length;

    /// <summary>
    /// True once the curve has been sampled.
    /// </summary>
    public bool hasSampledPathEditor => _cumulativeLength != null;

    public Vector3 GetPosition(float t)
    {
        EnsureSampled();
        if (_points.Length == 0)
        {
            return transform.position;
        }
        return transform.TransformPoint(Evaluate(ParameterAt(t)));
    }

    /// <summary>
    /// Unit tangent of the curve at t, in world space.
    /// </summary>
    public Vector3 GetDirection(float t)
    {
        EnsureSampled();
        if (_points.Length < 2)
        {
            return transform.forward;
        }

        float u = ParameterAt(t);
        Vector3 derivative = Derivative(u);
        if (derivative.sqrMagnitude < 1e-12f)
        {
            // Coincident points: fall back to the chord over a small step.
            float step = 0.5f / samplesPerSegment;
            derivative = Evaluate(Mathf.Min(u + step, _points.Length - 1)) - Evaluate(Mathf.Max(u - step, 0f));
        }
        return transform.TransformVector(derivative).normalized;
    }

    /// <summary>
    /// Rotation at t, blended between the rotations of the two transforms around it.
    /// </summary>
    public Quaternion GetRotation(float t)
    {
        EnsureSampled();
        int count = transforms.Count;
        if (count == 0)
        {
            return transform.rotation;
        }
        if (count == 1)
        {
            return transforms[0].rotation;
        }

        float u = ParameterAt(t);
        int segment = Mathf.Min((int)u, count - 2);
        return Quaternion.Slerp(transforms[segment].rotation, transforms[segment + 1].rotation, u - segment);
    }

    /// <summary>
    /// Length of the curve in world units.
    /// </summary>
    public float GetLength()
    {
        EnsureSampled();
        return _length;
    }

    public int GetPointCount()
    {
        CollectChildrenIfEmpty();
        return transforms.Count;
    }

    public Vector3 GetPointPosition_w(int index)
    {
        CollectChildrenIfEmpty();
        return transforms[index].position;
    }

    public void SetPointPosition(int index, Vector3 worldPosition)
    {
        CollectChildrenIfEmpty();
        transforms[index].position = worldPosition;
        HandleModification(Modification.Points);
    }

    public void SetEntryDirection(Vector3 direction)
    {
        entryDirection = direction;
        HandleModification(Modification.Directions);
    }

    public void SetExitDirection(Vector3 direction)
    {
        exitDirection = direction;
        HandleModification(Modification.Directions);
    }

    /// <summary>
    /// Resamples the curve after its points or end directions changed.
    /// </summary>
    public void HandleModification(Modification modification)
    {
        Sample();
    }

    private void EnsureSampled()
    {
        if (_cumulativeLength == null)
        {
            Sample();
        }
    }

    private void CollectChildrenIfEmpty()
    {
        if (transforms == null)
        {
            transforms = new List<Transform>();
        }
        if (transforms.Count == 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transforms.Add(transform.GetChild(i));
            }
        }
    }

    private void Sample()
    {
        CollectChildrenIfEmpty();
        int count = transforms.Count;
        if (samplesPerSegment < 1)
        {
            samplesPerSegment = 1;
        }

        _points = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            _points[i] = transform.InverseTransformPoint(transforms[i].position);
        }

        _tangents = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            if (count < 2)
            {
                break;
            }
            if (i == 0)
            {
                _tangents[i] = entryDirection != Vector3.zero ? transform.InverseTransformVector(entryDirection) : _points[1] - _points[0];
            }
            else if (i == count - 1)
            {
                _tangents[i] = exitDirection != Vector3.zero ? transform.InverseTransformVector(exitDirection) : _points[i] - _points[i - 1];
            }
            else
            {
                _tangents[i] = (_points[i + 1] - _points[i - 1]) * 0.5f;
            }
        }

        int sampleCount = count < 2 ? 1 : (count - 1) * samplesPerSegment + 1;
        _cumulativeLength = new float[sampleCount];
        _length = 0f;
        if (count == 0)
        {
            return;
        }

        Vector3 previous = transform.TransformPoint(Evaluate(0f));
        for (int k = 1; k < sampleCount; k++)
        {
            Vector3 current = transform.TransformPoint(Evaluate((float)k / samplesPerSegment));
            _length += Vector3.Distance(previous, current);
            _cumulativeLength[k] = _length;
            previous = current;
        }
    }

    /// <summary>
    /// Maps t (0..1 of the length) to the curve parameter u (0..count-1, one unit per segment).
    /// </summary>
    private float ParameterAt(float t)
    {
        int lastPoint = _points.Length - 1;
        if (lastPoint <= 0)
        {
            return 0f;
        }

        t = Mathf.Clamp01(t);
        if (_length <= 0f)
        {
            return t * lastPoint;
        }

        float target = t * _length;
        int low = 0;
        int high = _cumulativeLength.Length - 1;
        while (high - low > 1)
        {
            int mid = (low + high) / 2;
            if (_cumulativeLength[mid] <= target)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }

        float span = _cumulativeLength[high] - _cumulativeLength[low];
        float fraction = span > 0f ? (target - _cumulativeLength[low]) / span : 0f;
        return Mathf.Min((low + fraction) / samplesPerSegment, lastPoint);
    }

    private Vector3 Evaluate(float u)
    {
        if (_points.Length == 1)
        {
            return _points[0];
        }

        int segment = Mathf.Clamp((int)u, 0, _points.Length - 2);
        float s = u - segment;
        float s2 = s * s;
        float s3 = s2 * s;
        return (2f * s3 - 3f * s2 + 1f) * _points[segment]
            + (s3 - 2f * s2 + s) * _tangents[segment]
            + (-2f * s3 + 3f * s2) * _points[segment + 1]
            + (s3 - s2) * _tangents[segment + 1];
    }

    private Vector3 Derivative(float u)
    {
        int segment = Mathf.Clamp((int)u, 0, _points.Length - 2);
        float s = u - segment;
        float s2 = s * s;
        return (6f * s2 - 6f * s) * _points[segment]
            + (3f * s2 - 4f * s + 1f) * _tangents[segment]
            + (-6f * s2 + 6f * s) * _points[segment + 1]
            + (3f * s2 - 2f * s) * _tangents[segment + 1];
    }
}
