/*
 * Exposes a read-only rectangle that implementers supply for cropping.
 */
using UnityEngine;

public interface ICropRectProvider
{
    Rect CropRect { get; }
}
