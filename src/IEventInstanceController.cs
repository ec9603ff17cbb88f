/// <summary>
/// Something that owns FMOD event instances and may be switched off (AudioSourceController).
/// </summary>
public interface IEventInstanceController
{
    bool isActiveAndEnabled { get; }
}
