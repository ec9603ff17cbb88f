/*
 * Kind of UI screen change: showing a screen or going back.
 */
namespace Welbelor.UI
{
    public enum UITransitionType
    {
        Default = 0,
        Show = 1,
        GoBack = 2
    }
}
