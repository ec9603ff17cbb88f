/*
 * Places two face renderers on the XZ plane so each spans from a bridge edge toward the light, in
 * edit and play mode, doing nothing while any reference is missing. Each face sits at the midpoint
 * of its segment at this object's height, turned perpendicular to it and stretched along local x
 * to the segment's length.
 */
using Unity.Mathematics;
using UnityEngine;

[ExecuteAlways]
public class BridgeSpotShadow : MonoBehaviour
{
    public Light light;

    public Transform leftEdge;
    public Transform rightEdge;

    public MeshRenderer leftFace;
    public MeshRenderer rightFace;

    public float bias;

    public float nearFix;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (!light || !leftEdge || !rightEdge || !leftFace || !rightFace)
            return;

        float2 lc = ((float3)light.transform.position).xz;
        float2 ll = ((float3)leftEdge.position).xz;
        float2 lr = ((float3)rightEdge.position).xz;

        float2 offset = math.normalize(((float3)light.transform.right).xz) * bias;

        // The light point is shifted by bias along the light's flat right axis, minus for the left
        // face and plus for the right; nearFix 0 keeps that point and 1 moves it onto the edge.
        float2 leftOffsetStart = math.lerp(lc - offset, ll, nearFix);
        float2 leftOffsetEnd = math.lerp(lc + offset, lr, nearFix);

        float2 rightOffsetStart = leftOffsetStart - ll;
        float2 rightOffsetEnd = leftOffsetEnd - lr;

        leftOffsetStart += ll;
        leftOffsetStart /= 2;

        leftOffsetEnd += lr;
        leftOffsetEnd /= 2;

        leftFace.transform.SetPositionAndRotation(math.float3(leftOffsetStart.x, transform.position.y, leftOffsetStart.y), Quaternion.LookRotation(math.float3(-rightOffsetStart.y, 0, rightOffsetStart.x)));
        rightFace.transform.SetPositionAndRotation(math.float3(leftOffsetEnd.x, transform.position.y, leftOffsetEnd.y), Quaternion.LookRotation(math.float3(rightOffsetEnd.y, 0, -rightOffsetEnd.x)));

        leftFace.transform.localScale = math.float3(math.length(rightOffsetStart), transform.localScale.y, 1);
        rightFace.transform.localScale = math.float3(math.length(rightOffsetEnd), transform.localScale.y, 1);
    }
}
