using UnityEngine;

/// <summary>
/// The shared materials and mesh of the universe renderer's cloak, death and voxelizer passes,
/// made once from their shaders.
/// </summary>
public static class UniverseRendererFeatures
{
    public static Material sdfVoxelizerJFA;
    public static Material cloakTransitionA;
    public static Material cloakTransitionB;
    public static Material deathTransitionA;
    public static Material deathTransitionB;
    public static Material deathTransitionC;
    public static Material cloak;
    public static Material cloakCheap;
    public static Material cloakCheapBoss;
    public static Material cloakSigningPass;
    /// <summary>
    /// Unit cube centred on the origin, drawn for each cloaked object.
    /// </summary>
    public static Mesh cube;

    static UniverseRendererFeatures()
    {
        sdfVoxelizerJFA = Create("Universe/SdfVoxelizerJFA");
        cloakTransitionA = Create("Universe/CloakTransitionA");
        cloakTransitionB = Create("Universe/CloakTransitionB");
        deathTransitionA = Create("Universe/DeathTransitionA");
        deathTransitionB = Create("Universe/DeathTransitionB");
        deathTransitionC = Create("Universe/DeathTransitionC");
        cloak = Create("Universe/Cloak");
        cloakCheap = Create("Universe/CloakCheap");
        cloakCheapBoss = Create("Universe/CloakCheapBoss");
        cloakSigningPass = Create("Universe/CloakSigningPass");
        cube = CreateCube();
    }

    /// <summary>
    /// Null when the shader is not in the build, so callers that check the material skip the pass.
    /// </summary>
    private static Material Create(string shaderName)
    {
        Shader shader = Shader.Find(shaderName);
        return shader != null ? new Material(shader) : null;
    }

    private static Mesh CreateCube()
    {
        Mesh mesh = new Mesh();
        mesh.name = "UniverseRendererFeatures.cube";
        mesh.vertices = new Vector3[]
        {
            new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f),
            new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f),
            new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f),
        };
        mesh.triangles = new int[]
        {
            0, 2, 1, 0, 3, 2, // back
            4, 5, 6, 4, 6, 7, // front
            0, 1, 5, 0, 5, 4, // bottom
            3, 6, 2, 3, 7, 6, // top
            0, 4, 7, 0, 7, 3, // left
            1, 2, 6, 1, 6, 5, // right
        };
        return mesh;
    }
}
