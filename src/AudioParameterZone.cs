using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger box that, while the player is inside, adds its preset parameter values to the
/// AudioParameterZoneMixer above it. The zone's weight (GetMixValue) rises from 0 at its faces to
/// 1 at fadeDistance inside. The box is the BoxCollider on this object, else the unit cube of the
/// transform.
/// </summary>
public class AudioParameterZone : MonoBehaviour
{
    /// <summary>
    /// The value of one mixer channel inside this zone; a subtractive value is taken off the
    /// channel instead of raising it.
    /// </summary>
    [Serializable]
    public class AudioParameterPresetSetting
    {
        public bool subtractive;
        public float parameterValue;
    }

    /// <summary>
    /// One entry per mixer channel, in the mixer's channel order.
    /// </summary>
    public List<AudioParameterPresetSetting> parameterPreset = new List<AudioParameterPresetSetting>();

    public float fadeDistance = 2f;

    [HideInInspector]
    public bool alwaysDrawGizmo;

    private AudioParameterZoneMixer mixer;
    private bool playerInside;

    private void Awake()
    {
        mixer = GetComponentInParent<AudioParameterZoneMixer>();
    }

    private void OnDisable()
    {
        if (playerInside && mixer != null)
        {
            mixer.RemoveZone(this);
        }
        playerInside = false;
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (Globals.player == null || coll != Globals.player.collider)
        {
            return;
        }
        playerInside = true;
        if (mixer != null)
        {
            mixer.AddZone(this);
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (Globals.player == null || coll != Globals.player.collider)
        {
            return;
        }
        playerInside = false;
        if (mixer != null)
        {
            mixer.RemoveZone(this);
        }
    }

    /// <summary>
    /// 0 outside the box, rising to 1 at fadeDistance (world units) from the nearest face.
    /// </summary>
    public float GetMixValue()
    {
        if (Globals.player == null)
        {
            return 0f;
        }
        Vector3 center;
        Vector3 size;
        GetBox(out center, out size);
        Vector3 local = transform.InverseTransformPoint(Globals.player.transform.position) - center;
        Vector3 scale = transform.lossyScale;
        float depthX = (size.x * 0.5f - Mathf.Abs(local.x)) * Mathf.Abs(scale.x);
        float depthY = (size.y * 0.5f - Mathf.Abs(local.y)) * Mathf.Abs(scale.y);
        float depthZ = (size.z * 0.5f - Mathf.Abs(local.z)) * Mathf.Abs(scale.z);
        float depth = Mathf.Min(depthX, Mathf.Min(depthY, depthZ));
        if (depth <= 0f)
        {
            return 0f;
        }
        return fadeDistance > 0f ? Mathf.Clamp01(depth / fadeDistance) : 1f;
    }

    /// <summary>
    /// Draws the box in the current gizmo colour; subclasses set their colour first.
    /// </summary>
    public virtual void DrawGizmos()
    {
        Vector3 center;
        Vector3 size;
        GetBox(out center, out size);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(center, size);
        Gizmos.matrix = Matrix4x4.identity;
    }

    private void OnDrawGizmos()
    {
        if (alwaysDrawGizmo)
        {
            DrawGizmos();
        }
    }

    private void OnDrawGizmosSelected()
    {
        DrawGizmos();
    }

    private void GetBox(out Vector3 center, out Vector3 size)
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            center = box.center;
            size = box.size;
        }
        else
        {
            center = Vector3.zero;
            size = Vector3.one;
        }
    }
}
