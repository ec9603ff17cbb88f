/*
 * Describes a corner edge between two surfaces found by raycasts and answers queries for moving
 * across it along a circular arc. FindSurfaces fills the serialized surface points, normals and
 * the surfacesValid flag. CalculateEdge must then run to derive the edge point, its up, right and
 * forward axes, the arc pivot, the signed radius and the fraction distance. Start does this once
 * when updateEdge is set, and the gizmo callbacks redo it in the editor; otherwise the stored
 * serialized values are used. GetSide, GetEdgeFraction and GetCurvePos only read these cached
 * results.
 */
using System;
using UnityEngine;

public class EdgeTrigger : MonoBehaviour
{
    public bool showGizmos;

    public float curveDistance = 1f;

    public Transform surfaceA;

    public Transform surfaceB;

    public bool updateEveryFrame;

    public bool updateEdge = true;

    /// <summary>
    /// True only when both surface raycasts hit. While it is false, the surface getters fall back
    /// to the surfaceA and surfaceB transforms.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private bool surfacesValid;

    [HideInInspector]
    [SerializeField]
    private Vector3 surfacePosA;

    [HideInInspector]
    [SerializeField]
    private Vector3 surfaceUpA;

    [HideInInspector]
    [SerializeField]
    private Vector3 surfacePosB;

    [HideInInspector]
    [SerializeField]
    private Vector3 surfaceUpB;

    [HideInInspector]
    [SerializeField]
    private Vector3 edgePos;

    [HideInInspector]
    [SerializeField]
    private Vector3 edgeRight;

    [HideInInspector]
    [SerializeField]
    private Vector3 edgeUp;

    [HideInInspector]
    [SerializeField]
    private Vector3 edgeForward;

    [HideInInspector]
    [SerializeField]
    private Vector3 edgePivot;

    /// <summary>
    /// Signed: positive when the edge lies on edgeUp's side of the pivot, negative otherwise, which
    /// flips the arc that GetCurvePos traces.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float curveRadius = 0.5f;

    /// <summary>
    /// Normalizing length for GetEdgeFraction, set by CalculateEdge.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float fractionDistance;

    private void Start()
    {
        if (updateEdge)
        {
            FindSurfaces();
            CalculateEdge();
        }
    }

    public Vector3 GetEdgePosition()
    {
        return edgePos;
    }

    public Vector3 GetEdgePositionNormalOffset(Vector3 normal, float normalLength)
    {
        float angle = Vector3.Angle(normal, edgeUp);
        // Lengthens the offset so it stays normalLength away from a surface tilted from edgeUp.
        // With normalLength 0.5 and a 45 degree angle, the result is 0.5 / 0.707 ≈ 0.707. Near 90
        // degrees the cosine nears zero and the offset grows without bound.
        float edgeOffsetLength = normalLength / Mathf.Cos(angle * ((float)Math.PI / 180f));
        return GetEdgePosition() + edgeUp * edgeOffsetLength;
    }

    public Vector3 GetEdgeUp()
    {
        return edgeUp;
    }

    public Vector3 GetEdgeForward()
    {
        return edgeForward;
    }

    public Vector3 GetEdgeRight()
    {
        return edgeRight;
    }

    /// <summary>
    /// Returns 0 on the offset edge line and rises to 1 over fractionDistance. It measures the
    /// distance from posOnSurface to the nearest point on the line through the offset edge along
    /// edgeRight, divides by fractionDistance and clamps the result.
    /// </summary>
    public float GetEdgeFraction(Vector3 posOnSurface, Vector3 surfaceUp, float colliderRadius)
    {
        Vector3 edgePositionNormalOffset = GetEdgePositionNormalOffset(surfaceUp, colliderRadius);
        Vector3 edgeToPos = posOnSurface - edgePositionNormalOffset;
        Vector3 edgeRight = GetEdgeRight();
        Vector3 pointOnEdgeLine = edgePositionNormalOffset + Vector3.Project(edgeToPos, edgeRight);
        Debug.DrawLine(pointOnEdgeLine, posOnSurface, Color.black);
        return Mathf.Clamp01(Vector3.Distance(pointOnEdgeLine, posOnSurface) / fractionDistance);
    }

    public float GetSide(Vector3 pos)
    {
        Vector3 edgeForward = GetEdgeForward();
        Vector3 edgeRight = GetEdgeRight();
        // Projects the offset onto the cross-section plane and returns the sign of its forward
        // part. Mathf.Sign returns 1 for 0, so a point exactly on the edge counts as the positive
        // side.
        return Mathf.Sign(Vector3.Dot(edgeForward, Vector3.ProjectOnPlane(pos - edgePos, edgeRight).normalized));
    }

    public Vector3 GetSurfacePos(float side)
    {
        // A positive side selects A, while zero and negative select B. Cached raycast hits are
        // used first, then the live transforms, then Vector3.zero when either transform is
        // missing.
        if (surfacesValid)
        {
            if (!(side > 0f))
            {
                return surfacePosB;
            }
            return surfacePosA;
        }
        if (!surfaceA || !surfaceB)
        {
            return Vector3.zero;
        }
        if (!(side > 0f))
        {
            return surfaceB.position;
        }
        return surfaceA.position;
    }

    public Vector3 GetSurfaceUp(float side)
    {
        if (surfacesValid)
        {
            if (!(side > 0f))
            {
                return surfaceUpB;
            }
            return surfaceUpA;
        }
        if (!surfaceA || !surfaceB)
        {
            return Vector3.up;
        }
        if (!(side > 0f))
        {
            return surfaceB.up;
        }
        return surfaceA.up;
    }

    public Vector3 GetSurfaceForward(float side)
    {
        Vector3 surfaceUp = GetSurfaceUp(side);
        // World up projected onto the surface. On a horizontal surface this is the zero vector,
        // and normalized leaves it zero.
        return Vector3.ProjectOnPlane(Vector3.up, surfaceUp).normalized;
    }

    public Vector3 GetSurfaceRight(float side)
    {
        return Vector3.Cross(GetSurfaceUp(side), Vector3.up);
    }

    public Vector3 GetCurvePos(float fraction, float side, out Vector3 direction)
    {
        Vector3 surfaceUp = GetSurfaceUp(side);
        Vector3 edgeUp = GetEdgeUp();
        // Fraction 0 gives the edge's up and fraction 1 gives the surface normal. The point lies
        // curveRadius from edgePivot along that blend, so a negative radius puts it on the
        // opposite side of the pivot.
        direction = Vector3.Slerp(edgeUp, surfaceUp, fraction);
        Vector3 result = edgePivot + direction * curveRadius;
        Debug.DrawLine(edgePivot, result);
        return result;
    }

    private void CalculateEdge()
    {
        Vector3 surfacePos = GetSurfacePos(1f);
        Vector3 otherSurfacePos = GetSurfacePos(-1f);
        Vector3 surfaceUp = GetSurfaceUp(1f);
        Vector3 otherSurfaceUp = GetSurfaceUp(-1f);
        // The edge's up is the normalized mean of the two normals; for example, a floor (0,1,0)
        // and a wall (1,0,0) give about (0.707, 0.707, 0).
        edgeUp = ((surfaceUp + otherSurfaceUp) * 0.5f).normalized;
        // When edgeUp is nearly horizontal, edgeRight is fixed to straight down. Otherwise it is
        // edgeUp × up, which gives (0, 0, 1) for the example, running along the edge line.
        // edgeForward then comes out as about (-0.707, 0.707, 0).
        if (Mathf.Abs(Vector3.Dot(edgeUp, Vector3.up)) < 0.001f)
        {
            edgeRight = Vector3.down;
        }
        else
        {
            edgeRight = Vector3.Cross(edgeUp, Vector3.up).normalized;
        }
        edgeForward = Vector3.Cross(edgeRight, edgeUp).normalized;
        // planeB points across surface A, perpendicular to the edge. Together with surface B's
        // normal and point, it is passed to MathUtils.LinePlaneIntersection, which writes edgePos.
        Vector3 planeB = Vector3.Cross(edgeRight, surfaceUp).normalized;
        MathUtils.LinePlaneIntersection(ref edgePos, surfacePos, planeB, otherSurfaceUp, otherSurfacePos);
        Vector3 lineDirection = (edgePos - surfacePos).normalized;
        // The arc begins curveDistance back from the edge, toward surface A's hit point.
        Vector3 arcStartPos = edgePos - lineDirection * curveDistance;
        float angle = Vector3.Angle(surfaceUp, edgeUp);
        float offsetLength = 0.5f;
        // fractionDistance is the distance between a point 0.5 above surface A at the arc start
        // and the edge point pushed 0.5 / cos(angle) along edgeUp, the same scaling that
        // GetEdgePositionNormalOffset uses.
        float edgeOffsetLength = offsetLength / Mathf.Cos(angle * ((float)Math.PI / 180f));
        Vector3 edgeOffsetPos = edgePos + edgeUp * edgeOffsetLength;
        Vector3 surfaceOffsetPos = arcStartPos + surfaceUp * offsetLength;
        fractionDistance = Vector3.Distance(surfaceOffsetPos, edgeOffsetPos);
        // MathUtils.LinePlaneIntersection writes edgePivot from the arc start, surface A's normal,
        // edgeForward and edgePos. The radius is the distance from the pivot to the arc start,
        // signed by whether the edge lies along edgeUp from the pivot.
        MathUtils.LinePlaneIntersection(ref edgePivot, arcStartPos, surfaceUp, edgeForward, edgePos);
        float pivotToEdgeDot = Vector3.Dot(edgeUp, (edgePos - edgePivot).normalized);
        curveRadius = Vector3.Distance(edgePivot, arcStartPos) * Mathf.Sign(pivotToEdgeDot);
    }

    private void FindSurfaces()
    {
        // Reset first, so a failed search leaves the flag false even after an earlier success. Old
        // hit points and normals are kept unless a new hit replaces them.
        surfacesValid = false;
        // Only non-trigger colliders on the Default layer within 3 units count.
        LayerMask mask = 1 << LayerMask.NameToLayer("Default");
        float maxDistance = 3f;
        // Surface A is found by casting from local (0, 0.5, 0) along -right, or from local (-0.5,
        // 0.5, 0) along -up if that misses. The second cast overwrites hitInfo, so its collider is
        // null only when both casts miss.
        if (!Physics.Raycast(hitInfo: out var hitInfo, origin: base.transform.TransformPoint(Vector3.up * 0.5f),
                direction: -base.transform.right, maxDistance: maxDistance, layerMask: mask,
                queryTriggerInteraction: QueryTriggerInteraction.Ignore))
        {
            Physics.Raycast(hitInfo: out hitInfo,
                origin: base.transform.TransformPoint(Vector3.up * 0.5f + Vector3.left * 0.5f),
                direction: -base.transform.up, maxDistance: maxDistance, layerMask: mask,
                queryTriggerInteraction: QueryTriggerInteraction.Ignore);
        }
        if ((bool)hitInfo.collider)
        {
            surfacePosA = hitInfo.point;
            surfaceUpA = hitInfo.normal;
        }
        // Surface B mirrors this, casting from local (0.5, 0, 0) along -up and then from local
        // (0.5, -0.5, 0) along -right.
        if (!Physics.Raycast(hitInfo: out var hitInfoB, origin: base.transform.TransformPoint(Vector3.right * 0.5f),
                direction: -base.transform.up, maxDistance: maxDistance, layerMask: mask,
                queryTriggerInteraction: QueryTriggerInteraction.Ignore))
        {
            Physics.Raycast(hitInfo: out hitInfoB,
                origin: base.transform.TransformPoint(Vector3.right * 0.5f + Vector3.down * 0.5f),
                direction: -base.transform.right, maxDistance: maxDistance, layerMask: mask,
                queryTriggerInteraction: QueryTriggerInteraction.Ignore);
        }
        if ((bool)hitInfoB.collider)
        {
            surfacePosB = hitInfoB.point;
            surfaceUpB = hitInfoB.normal;
        }
        if ((bool)hitInfo.collider && (bool)hitInfoB.collider)
        {
            surfacesValid = true;
        }
    }

    private void OnDrawGizmosSelected()
    {
        // While the object is selected, the edge is recomputed on each gizmo pass, so moving the
        // object or the surfaces updates it.
        if (showGizmos)
        {
            if (updateEdge)
            {
                FindSurfaces();
                CalculateEdge();
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Nothing is drawn until both surfaces have been found, and an edgePos of exactly zero is
        // treated as not yet computed.
        if (showGizmos && surfacesValid)
        {
            if (updateEveryFrame && updateEdge)
            {
                FindSurfaces();
                CalculateEdge();
            }
            if (!(edgePos == Vector3.zero))
            {
                Debug.DrawLine(surfacePosA, edgePos, Color.magenta);
                Debug.DrawLine(edgePos, surfacePosB, Color.magenta);
                Gizmos.color = Color.green;
                Gizmos.DrawLine(edgePos, edgePos + edgeUp * 2f);
                Gizmos.color = Color.magenta;
                Vector3 fromSurfaceA = (edgePos - surfacePosA).normalized;
                Vector3 arcStartA = edgePos - fromSurfaceA * curveDistance;
                Debug.DrawLine(arcStartA, arcStartA + surfaceUpA, Color.magenta);
                Vector3 arcStartB = edgePos + (surfacePosB - edgePos).normalized * curveDistance;
                Debug.DrawLine(arcStartB, arcStartB + surfaceUpB, Color.magenta);
                // Red when the edge lies along edgeUp from the pivot, the same test that signs
                // curveRadius, and yellow otherwise.
                Color color = ((Vector3.Dot(edgeUp, (edgePos - edgePivot).normalized) > 0f)
                    ? Color.red
                    : Color.yellow);
                Debug.DrawLine(edgePivot, arcStartA, Color.magenta);
                Debug.DrawLine(edgePivot, arcStartB, Color.magenta);
                Vector3 pivotToArcStart = arcStartA - edgePivot;
                float stepDegrees = 5f;
                // 72 steps of 5 degrees. The loop runs 73 times, from 360 down to 0 degrees,
                // drawing a full circle around the pivot in the plane perpendicular to edgeRight.
                int stepCount = Mathf.CeilToInt(360f / stepDegrees);
                Vector3 lineStart = edgePivot + pivotToArcStart;
                for (int i = stepCount; i >= 0; i--)
                {
                    Vector3 rotatedOffset = Quaternion.AngleAxis(i * stepDegrees, edgeRight) * pivotToArcStart;
                    Vector3 lineEnd = edgePivot + rotatedOffset;
                    Debug.DrawLine(lineStart, lineEnd, color);
                    lineStart = lineEnd;
                }
            }
        }
    }
}
