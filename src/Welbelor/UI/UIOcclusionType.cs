/*
 * How much a UI screen covers: default, popup, or fullscreen.
 */
namespace Welbelor.UI
{
    public enum UIOcclusionType
    {
        Default = 0,
	    Popup,
	    Fullscreen
    }
}
