/*
 * Caches the vertex positions of three lists of animation frame meshes, one list per
 * AmberAnimationTypes value, so strips can blend frames without reading meshes each update. Awake
 * registers the component in Globals.amberAnimationDatabase and fills the caches, so it must have
 * run before any AmberAnimationStrip.Start reads them. GetTargetVertices hands out the cached
 * arrays, and GetAffectedMeshes lists every source mesh whose vertices Awake reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmberAnimationDatabase : MonoBehaviour, IReadableMeshDependency
{

    public enum AmberAnimationTypes
    {
        amberOpenAnim, amberHitStringAnim, amberSpitAnim
    }

    public List<Mesh> amberOpenAnimList;
    public List<Mesh> amberHitStringAnimList;
    public List<Mesh> amberSpitAnimList;

    /// <summary>
    /// Indexed [frame][vertex], in the same order as the matching mesh list, and filled only in
    /// Awake.
    /// </summary>
    Vector3[][] amberOpenTargetVertices;
    Vector3[][] amberHitStringTargetVertices;
    Vector3[][] amberSpitAnimTargetVertices;

    void Awake()
    {
        Globals.amberAnimationDatabase = this;

        amberOpenTargetVertices = new Vector3[amberOpenAnimList.Count][];
        for (int i = 0; i < amberOpenTargetVertices.Length; i++)
        {
            amberOpenTargetVertices[i] = amberOpenAnimList[i].vertices;
        }

        amberHitStringTargetVertices = new Vector3[amberHitStringAnimList.Count][];
        for (int i = 0; i < amberHitStringTargetVertices.Length; i++)
        {
            amberHitStringTargetVertices[i] = amberHitStringAnimList[i].vertices;
        }

        amberSpitAnimTargetVertices = new Vector3[amberSpitAnimList.Count][];
        for (int i = 0; i < amberSpitAnimTargetVertices.Length; i++)
        {
            amberSpitAnimTargetVertices[i] = amberSpitAnimList[i].vertices;
        }
    }

    public Vector3[][] GetTargetVertices(AmberAnimationTypes type)
    {
        if (type == AmberAnimationTypes.amberOpenAnim)
            return amberOpenTargetVertices;
        if (type == AmberAnimationTypes.amberHitStringAnim)
            return amberHitStringTargetVertices;
        if (type == AmberAnimationTypes.amberSpitAnim)
            return amberSpitAnimTargetVertices;
        // Any value outside the three enum members gives null.
        return null;
    }

    public Mesh[] GetAffectedMeshes()
    {
        List<Mesh> meshes = new List<Mesh>(amberOpenAnimList);
        meshes.AddRange(amberHitStringAnimList);
        meshes.AddRange(amberSpitAnimList);
        return meshes.ToArray();
    }
}
