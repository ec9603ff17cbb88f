using System;
using System.Collections.Generic;

/// <summary>
/// Enum value names looked up by number without allocating after the first call per type.
/// </summary>
public static class EnumNames<TEnum> where TEnum : struct, Enum
{
    private static Dictionary<int, string> _names;

    /// <summary>
    /// Name of the enum member with that value, or the number as text when no member has it.
    /// </summary>
    public static string GetName(int value)
    {
        if (_names == null)
        {
            var names = new Dictionary<int, string>();
            foreach (TEnum member in Enum.GetValues(typeof(TEnum)))
            {
                int key = Convert.ToInt32(member);
                if (!names.ContainsKey(key))
                {
                    names.Add(key, member.ToString());
                }
            }
            _names = names;
        }

        if (_names.TryGetValue(value, out string name))
        {
            return name;
        }

        name = value.ToString();
        _names.Add(value, name);
        return name;
    }
}
