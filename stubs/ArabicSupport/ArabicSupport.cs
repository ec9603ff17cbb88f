// Stand-in for the ArabicSupport text helpers (ArabicFixer, ThaiFontAdjuster): no glyph reshaping,
// the text is returned as given; IsThaiString checks the Thai Unicode block for real.
namespace ArabicSupport
{
	public static class ArabicFixer
	{
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			return str;
		}
	}

	public static class ThaiFontAdjuster
	{
		public static bool IsThaiString(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			foreach (char c in text)
			{
				if (c >= '\u0E00' && c <= '\u0E7F')
				{
					return true;
				}
			}
			return false;
		}

		public static string Adjust(string text)
		{
			return text;
		}
	}
}
