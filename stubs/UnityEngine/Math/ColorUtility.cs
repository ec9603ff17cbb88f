// Stand-in for UnityEngine.ColorUtility: a colour as an HTML hex string (RRGGBBAA, upper case, no '#').
namespace UnityEngine
{
	public static class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color) {
			Color32 c = color;
			return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
		}
	}
}
