/*
 * Builds one shared pool of blob objects and lends them to its child TransversiumBlobField
 * components in fixed-size batches. Awake creates every blob from a temporary template and hands
 * itself to each active child field, so it must run before those fields read blobManager. GetBlobs
 * then walks the pool as a ring.
 */
using System;
using UnityEngine;

public class TransversiumBlobManager : MonoBehaviour
{
    public Vector3 center { get; private set; }

    [SerializeField]
    private Mesh[] blobMeshes;
    [SerializeField]
    private Material blobMaterial;

    [Header("TRAIL"), Space]
    public int blobsPerField = 12;
    public Vector2 scaleMinMaxWidth = new Vector2(1f, 3f);
    public Vector2 scaleMinMaxHeight = new Vector2(0.55f, 0.7f);

    [Space]
    public float rotationVariation = 30f;
    public float rotationSpread = 30f;
    [Range(0.01f, 1f)]
    public float positionSpread = 0.7f;

    [Min(0.0f)]
    public float fluidDuration = 1f;

    [Header("PATTERN")]
    public float ballDiameter = 1f;
    public float ballSpikeLength = 1f;
    [Min(0.001f)]
    public float ballSpikeMinScale = 0.001f;

    /// <summary>
    /// The pool holds blobsPerField × 23 blobs, which is 276 with the default of 12.
    /// </summary>
    private const int fieldCount = 23;
    private TransversiumBlob[] _blobs;
    private int _currentIndex;

    private void Awake()
    {
        Transform transform = base.transform;
        center = transform.position;

        // Template cloned for every blob and destroyed after the loop. Its shared mesh is swapped
        // to a random entry before each clone, so every clone keeps the mesh picked for it.
        GameObject gameObject = new GameObject("Blob");
        gameObject.transform.SetParent(transform, false);

        var meshFilter = gameObject.AddComponent<MeshFilter>();

        gameObject.AddComponent<MeshRenderer>().sharedMaterial = blobMaterial;

        _blobs = new TransversiumBlob[blobsPerField * fieldCount];
        for (int i = 0; i < _blobs.Length; i++)
        {
            _blobs[i] = new TransversiumBlob();
            meshFilter.sharedMesh = blobMeshes[UnityEngine.Random.Range(0, blobMeshes.Length)];
            _blobs[i].gameObject = UnityEngine.Object.Instantiate(gameObject, transform, false);
            _blobs[i].gameObject.name = string.Format("Blob {0:D3}", i);
            _blobs[i].gameObject.SetActive(true);
            _blobs[i].transform = _blobs[i].gameObject.transform;
            _blobs[i].transform.localScale = new Vector3(UnityEngine.Random.Range(this.scaleMinMaxWidth.x, this.scaleMinMaxWidth.y), 0.001f, UnityEngine.Random.Range(this.scaleMinMaxWidth.x, this.scaleMinMaxWidth.y));
            _blobs[i].renderer = _blobs[i].gameObject.GetComponent<Renderer>();
            _blobs[i].renderer.enabled = false;
        }

        UnityEngine.Object.Destroy(gameObject);

        // Without includeInactive, only active child fields are found and given this manager.
        TransversiumBlobField[] array = GetComponentsInChildren<TransversiumBlobField>();
        foreach (TransversiumBlobField blobField in array)
        {
            blobField.blobManager = this;
        }
    }

    /// <summary>
    /// Fills the first blobsPerField slots of the caller's array with the next pooled blobs,
    /// wrapping the index. After 23 batches the first batch is lent again. The array must hold at
    /// least blobsPerField entries.
    /// </summary>
    public void GetBlobs(ref TransversiumBlob[] blobs, bool isPattern)
    {
        for (int i = 0; i < blobsPerField; i++)
        {
            blobs[i] = _blobs[_currentIndex];
            _currentIndex = (_currentIndex + 1) % _blobs.Length;
        }
    }
}
