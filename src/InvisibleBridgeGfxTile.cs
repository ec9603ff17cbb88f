/*
 * Gives the tile its own material copy and feeds that copy the reveal sphere's centre and radius
 * each frame. It also jiggles the mesh vertices around their startup positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvisibleBridgeGfxTile : MonoBehaviour
{
    Material myMaterialInstance;

    MeshFilter myMeshFilter;

    Mesh mesh;

    Vector3[] vertices;
    Vector3[] verticesStart;

    void Start()
    {
        Renderer myRenderer = GetComponent<Renderer>();
        
        // Copying the shared material keeps the per-frame uniforms from affecting other renderers
        // that use it.
        myMaterialInstance = new Material(myRenderer.sharedMaterial);


        myRenderer.sharedMaterial = myMaterialInstance;

        myMeshFilter = GetComponent<MeshFilter>();

        mesh = myMeshFilter.mesh;
        vertices = mesh.vertices;
        verticesStart = new Vector3[vertices.Length];

        // The untouched start positions are the base each frame, so the offsets do not accumulate.
        vertices.CopyTo(verticesStart, 0);
    }

    float rotTimer = 0.0f;

    void Update()
    {


        myMaterialInstance.SetVector("_Pos", Globals.orbRevealAbility.GetSpherePosition());
        myMaterialInstance.SetFloat("_Radius", Globals.orbRevealAbility.GetTransversiumRenderRadius());

        Vector3 plyrPos = Globals.player.transform.position;
        Vector3 plyrRelative = this.transform.InverseTransformPoint(plyrPos);

        float ampl = 1;

        
        float speed = 1;

        for(int i = 0; i < vertices.Length; i++)
        {
            // x and z get sine offsets of at most 0.6*0.0125=0.0075 and 0.5*0.0125=0.00625. The
            // phase reads the previous frame's displaced vertex, not verticesStart.
            vertices[i] = verticesStart[i] + new Vector3(Mathf.Sin(Time.time*10*speed + vertices[i].x * 10) * 0.6f * ampl, 0, Mathf.Sin(Time.time * 200f * speed + vertices[i].y * vertices[i].x*10) * 0.5f ) * 0.0125f;
        }

        mesh.vertices = vertices;
    }
}
