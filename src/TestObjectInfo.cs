/*
 * Logs the result of ObjectUtils.ObjectName for six GameObject fields in different states: public
 * and private fields set to null, public and private fields never assigned, and one object each
 * passed to Destroy and to DestroyImmediate. Each log line starts with the field name from
 * TypeUtils.GetMemberName.
 */
using System;
using UnityEngine;

/// <summary>
/// Test ObjectUtils.ObjectName.
/// </summary>
public class TestObjectInfo : MonoBehaviour
{
    public GameObject goPublicNull;
    public GameObject goPublicUnassigned;

    private GameObject goPrivateNull;
    private GameObject goPrivateUnassigned;
    private GameObject goDestroyed;
    private GameObject goDestroyedImmediate;

    void Awake()
    {
        goPublicNull = null;
        goPrivateNull = null;

        goDestroyed = new GameObject("Test Object 1");
        goDestroyedImmediate = new GameObject("Test Object 2");
    }

    void Start()
    {
        // Destroy waits until the end of the frame, so goDestroyed still exists when it is logged,
        // but DestroyImmediate has already removed goDestroyedImmediate.
        Destroy(goDestroyed);
        DestroyImmediate(goDestroyedImmediate);

        Debug.Log(
            $"TestObjectInfo:" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goPublicNull)}: {ObjectUtils.ObjectName(goPublicNull)}" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goPublicUnassigned)}: {ObjectUtils.ObjectName(goPublicUnassigned)}" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goPrivateNull)}: {ObjectUtils.ObjectName(goPrivateNull)}" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goPrivateUnassigned)}: {ObjectUtils.ObjectName(goPrivateUnassigned)}" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goDestroyed)}: {ObjectUtils.ObjectName(goDestroyed)}" +
            $"\n {TypeUtils.GetMemberName((TestObjectInfo a) => a.goDestroyedImmediate)}: {ObjectUtils.ObjectName(goDestroyedImmediate)}"
            );
    }
}
