using System;
using UnityEngine;

/// <summary>
/// Edits the int field as a set of flags named by the enum type, bit n for enum value n. No effect
/// at runtime.
/// </summary>
public class EnumBitMaskAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public EnumBitMaskAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
