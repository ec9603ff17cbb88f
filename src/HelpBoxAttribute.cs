using UnityEngine;

public enum HelpBoxMessageType
{
    None,
    Info,
    Warning,
    Error,
}

/// <summary>
/// Draws a note above the field in the inspector. No effect at runtime.
/// </summary>
public class HelpBoxAttribute : PropertyAttribute
{
    public readonly string text;
    public readonly HelpBoxMessageType messageType;

    public HelpBoxAttribute(string text, HelpBoxMessageType messageType = HelpBoxMessageType.Info)
    {
        this.text = text;
        this.messageType = messageType;
    }
}
