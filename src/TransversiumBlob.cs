/*
 * Per-blob references and animation values shared between the pool and fields.
 */
using System;
using UnityEngine;

[Serializable]
public class TransversiumBlob
{
    public GameObject gameObject;
    public Transform transform;
    public Renderer renderer;
    public float pulse;
    public float level = 1f;
}
