/*
 * Platform button image kinds, each explicitly numbered so reordering entries leaves their values
 * unchanged.
 */
namespace Welbelor.UI
{
    public enum PlatformImageType
    {
        Default = 0,
        LoadButton = 1,
        BackButton = 2,
        NavigateButton = 3,
        PauseButton = 4,
        MovementButton = 5,
        ActionButton = 6,
    }
}
