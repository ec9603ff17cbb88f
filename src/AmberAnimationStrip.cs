/*
 * Plays a vertex animation on this object's mesh by blending consecutive frames cached in the
 * amber animation database, and bends the result sideways by a smoothed spring offset read from
 * the linked KeyKiller. Start copies the mesh, fetches the frames, makes material copies for
 * scrolling textures and hides the object. PlayAnimation shows it from frame 0, Update advances a
 * countdown and rebuilds only when timer or spring changed, and DisableAnimation hides it again at
 * frame 0.
 */
using UnityEngine;

public class AmberAnimationStrip : MonoBehaviour, IReadableMeshDependency
{
    static readonly int MainTex = Shader.PropertyToID("_MainTex");

    public KeyKiller keyKiller;
    
    public AmberAnimationDatabase.AmberAnimationTypes animationType;
    public float animationLength;
    
    public Material cloakedMaterial;
    Mesh dynamicMeshInstance;
    Vector3[] vertices;
    Vector3[][] targetvertices;

    float timePerIndex;
    Material amberMaterialInstance;
    Material amberOnTopMaterialInstance;
    Material amberOnTop2MaterialInstance;
    Renderer myRenderer;
    public CullingObject cullingObject;
    bool _materialHasTexture;
    float timer;
    // Start is called before the first frame update
    void Start()
    {
        dynamicMeshInstance = GetComponent<MeshFilter>().mesh;
        vertices = dynamicMeshInstance.vertices;
        targetvertices = Globals.amberAnimationDatabase.GetTargetVertices(animationType);
        // Seconds per frame pair; for example an animationLength of 1 over 10 cached frames gives
        // 0.1.
        timePerIndex = animationLength / targetvertices.Length;
        myRenderer = GetComponent<Renderer>();
        // Without a _MainTex property no material copies are made and all texture scrolling is
        // skipped.
        _materialHasTexture = myRenderer.sharedMaterial.HasProperty(MainTex);
        if (_materialHasTexture)
        {
            amberMaterialInstance = new Material(myRenderer.sharedMaterial);
            amberOnTopMaterialInstance = new Material(myRenderer.sharedMaterial);
            amberOnTop2MaterialInstance = new Material(myRenderer.sharedMaterial);
            myRenderer.sharedMaterial = amberMaterialInstance;
        }
        gameObject.SetActive(false);
        if (_materialHasTexture)
        {
            amberMaterialInstance.mainTextureScale = new Vector2(1, 1);
            amberOnTopMaterialInstance.mainTextureScale = new Vector2(1, 1);
            amberOnTop2MaterialInstance.mainTextureScale = new Vector2(4, 1f);

            amberMaterialInstance.SetInt("_ZTest", 6);
            amberOnTopMaterialInstance.SetInt("_ZTest", 6);
            amberOnTop2MaterialInstance.SetInt("_ZTest", 6);
        }
    }

    void OnDestroy()
    {
        if (amberMaterialInstance)
            Destroy(amberMaterialInstance);
        if (amberOnTopMaterialInstance)
            Destroy(amberOnTopMaterialInstance);
        if (amberOnTop2MaterialInstance)
            Destroy(amberOnTop2MaterialInstance);
        if (dynamicMeshInstance)
            Destroy(dynamicMeshInstance);
    }

    public void PlayAnimation()
    {
        gameObject.SetActive(true);
        animationActive = true;
        
        indexTimer = timePerIndex;
        index = 0;
    }

    public void DisableAnimation()
    {
        gameObject.SetActive(false);
        
        index = 0;
        // With both indices 0 the blend weights cancel, so the mesh becomes frame 0 plus the
        // current spring bend.
        GenerateMeshFromIndex(index, index);
        
    }

    void UpdateAmberRendering()
    {
        // Runs at 0.1875 of real time; the three materials then scroll at different rates and
        // directions from this one value.
        timer += Time.deltaTime * 0.25f * 0.75f;
        if (_materialHasTexture)
        {
            amberMaterialInstance.mainTextureOffset = new Vector2(timer * 0.05f, timer * 0.12f);
            amberOnTopMaterialInstance.mainTextureOffset = new Vector2(timer * 0.05f, -timer * 0.15f);
            amberOnTop2MaterialInstance.mainTextureOffset = new Vector2(timer * 3f, timer * 0.025f);
        }
    }


    int index;
    float indexTimer;
    bool animationActive;
    float spring;
    // Update is called once per frame
    void Update()
    {

        // While culled out nothing runs, not even the spring smoothing, so spring resumes from its
        // last value.
        if (cullingObject && !cullingObject.GetCulledIn())
            return;

        float deltaTime = Time.deltaTime;
        // Caps the step at 0.06 seconds so a long frame skips fewer animation frames; the spring
        // lerp below uses the uncapped delta.
        deltaTime = Mathf.Min(0.06f, deltaTime);
        UpdateAmberRendering();

        float newSpring = 0;
        if (keyKiller.GetState() != KeyKiller.KeyKillerState.closed)
        {
            float x = keyKiller.springTransform.position.x - keyKiller.springTargetTransform.position.x;
            float z = keyKiller.springTransform.position.z - keyKiller.springTargetTransform.position.z;
            // Whichever horizontal axis has the larger offset wins, and z is negated, so the bend
            // follows x or -z.
            if (Mathf.Abs(x) > Mathf.Abs(z))
            {
                newSpring = x;
            }
            else
            {
                newSpring = -z;
            }
        }
        
        spring = Mathf.Lerp(spring, newSpring, Time.deltaTime * 10.0f);

        if (animationActive)
        {
            // The index only advances while below Length-2; after that indexTimer stops changing,
            // so later rebuilds come only from spring changes.
            if (index < targetvertices.Length - 2)
            {
                indexTimer -= deltaTime;
                while (indexTimer <= 0)
                {
                    indexTimer += (animationLength / targetvertices.Length);
                    ++index;
                }
            }

            int nextIndex = index+1;

            // On the last frame both indices are equal, so the blend holds that frame.
            if (index >= targetvertices.Length-1)
                nextIndex = index;
            bool animationStateDirty = !Mathf.Approximately(spring, previousSpring) || !Mathf.Approximately(indexTimer, previousIndexTimer);
            if (animationStateDirty)
            {
                GenerateMeshFromIndex(index, nextIndex);
                previousIndexTimer = indexTimer;
                previousSpring = spring;
            }
        }
    }


    float previousSpring = -1;
    float previousIndexTimer = -1;

    void GenerateMeshFromIndex(int index, int nextIndex)
    {
        // indexTimer counts down from timePerIndex, so frac falls from 1 to 0 and weight moves
        // from index to nextIndex; indexTimer 0.04 of 0.1 gives 40% index and 60% nextIndex.
        float frac = indexTimer / timePerIndex;
        
        if (nextIndex >= targetvertices.Length)
            return;

        if (vertices.Length > targetvertices[index].Length || vertices.Length > targetvertices[nextIndex].Length)
            return;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 newVertexPosition = frac * targetvertices[index][i] + (1.0f - frac) * targetvertices[nextIndex][i];
            
            
            // heightFrac is 1 at y 0 and 0 at |y| 2, so vertices near y 0 shift by spring * 0.5
            // and those at |y| 2 stay put.
            float heightFrac = (2.0f - Mathf.Abs(newVertexPosition.y)) / 2.0f;
            newVertexPosition.x += spring * Mathf.Sin(Mathf.PI * heightFrac * 0.5f) * 0.5f;
            vertices[i] = newVertexPosition;
        }
        dynamicMeshInstance.vertices = vertices;
        dynamicMeshInstance.bounds = new Bounds(Vector3.zero, new Vector3(0.4f, 2, 0.4f) * 2.0f);
    }

    public Mesh[] GetAffectedMeshes()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null) return null;
        return new Mesh[] { meshFilter.sharedMesh };
    }
}
