/*
 * Groups of platform button images, with explicit values and zero as the default.
 */
namespace Welbelor.UI
{
    public enum PlatformImageSetType
    {
        Default = 0,
        MovementButtons = 1,
        ActionButtons = 2,
        PauseButtons = 3,
    }
}
