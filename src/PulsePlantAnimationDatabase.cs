using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caches the vertex positions of every baked pulse plant animation frame, one array per mesh,
/// grouped by animation type; the pulse plant counterpart of AmberAnimationDatabase.
/// </summary>
public class PulsePlantAnimationDatabase : MonoBehaviour, IReadableMeshDependency
{
    public enum PulsePlantAnimationTypes
    {
        pulsePlantPulseAnim, pulsePlantOpenAnim, pulsePlantCloseAnim
    }

    public List<Mesh> pulsePlantPulseAnimList;
    public List<Mesh> pulsePlantOpenAnimList;
    public List<Mesh> pulsePlantCloseAnimList;

    private Vector3[][] pulseTargetVertices;
    private Vector3[][] openTargetVertices;
    private Vector3[][] closeTargetVertices;

    private void Awake()
    {
        // Registered in Awake so plants that read it in Start find the arrays already filled.
        Globals.pulsePlantAnimationDatabase = this;

        pulseTargetVertices = ReadVertices(pulsePlantPulseAnimList);
        openTargetVertices = ReadVertices(pulsePlantOpenAnimList);
        closeTargetVertices = ReadVertices(pulsePlantCloseAnimList);
    }

    private void OnDestroy()
    {
        if (Globals.pulsePlantAnimationDatabase == this)
        {
            Globals.pulsePlantAnimationDatabase = null;
        }
    }

    public Vector3[][] GetTargetVertices(PulsePlantAnimationTypes type)
    {
        switch (type)
        {
            case PulsePlantAnimationTypes.pulsePlantPulseAnim:
                return pulseTargetVertices;
            case PulsePlantAnimationTypes.pulsePlantOpenAnim:
                return openTargetVertices;
            case PulsePlantAnimationTypes.pulsePlantCloseAnim:
                return closeTargetVertices;
        }
        return null;
    }

    /// <summary>
    /// Order is pulse, open, close.
    /// </summary>
    public Mesh[] GetAffectedMeshes()
    {
        List<Mesh> meshes = new List<Mesh>();
        AddMeshes(meshes, pulsePlantPulseAnimList);
        AddMeshes(meshes, pulsePlantOpenAnimList);
        AddMeshes(meshes, pulsePlantCloseAnimList);
        return meshes.ToArray();
    }

    /// <summary>
    /// Mesh.vertices returns a fresh copy on each read, so every frame is read once here.
    /// </summary>
    private static Vector3[][] ReadVertices(List<Mesh> frames)
    {
        if (frames == null)
        {
            return new Vector3[0][];
        }
        Vector3[][] vertices = new Vector3[frames.Count][];
        for (int i = 0; i < frames.Count; i++)
        {
            vertices[i] = frames[i] != null ? frames[i].vertices : new Vector3[0];
        }
        return vertices;
    }

    private static void AddMeshes(List<Mesh> meshes, List<Mesh> frames)
    {
        if (frames != null)
        {
            meshes.AddRange(frames);
        }
    }
}
