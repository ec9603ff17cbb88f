// Stand-in for I2 Localization (I2.Loc: LocalizationManager, Localize, LocalizedString, TermData,
// ILocalizationParamsManager): no language sources are held, so every term translates to itself,
// GetTermData finds nothing and translated objects are null. CurrentLanguage is settable to one of
// a fixed list of languages (matched ignoring case, as the Steam language codes arrive in lower case)
// and re-localizes the Localize components, which write the translation (with {[PARAM]} values from
// the ParamManagers) into the TMP_Text or Text beside them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
	}

	public class TermData
	{
		TermData() { } // no source holds terms, so none is made
	}

	public static class LocalizationManager
	{
		private static readonly string[] _languages =
		{
			"English", "French", "German", "Italian", "Spanish", "Spanish (Latin Americas)", "Portuguese (Brazil)",
			"Russian", "Japanese", "Korean", "Chinese (Simplified)", "Chinese (Traditional)",
		};

		private static string _currentLanguage = "English";

		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		/// <summary>Setting a language that is not in the list keeps the current one.</summary>
		public static string CurrentLanguage
		{
			get => _currentLanguage;
			set
			{
				string language = FindLanguage(value);
				if (language != null && language != _currentLanguage)
				{
					_currentLanguage = language;
					LocalizeAll(true);
				}
			}
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			return new List<string>(_languages);
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
		{
			return FindLanguage(Language) != null;
		}

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
			bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return Term;
		}

		public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
			bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage,
				allowLocalizedParameters);
		}

		public static TermData GetTermData(string term, bool Initialize = true)
		{
			return null;
		}

		public static T GetTranslatedObject<T>(string AssetName, Localize optionalLocComp = null) where T : UnityEngine.Object
		{
			return null;
		}

		/// <summary>Re-applies the term of every live Localize component.</summary>
		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
			{
				localize.OnLocalize(Force);
			}
		}

		/// <summary>Replaces each {[NAME]} with the value the first ParamManager that knows NAME gives.</summary>
		internal static string ApplyLocalizationParams(string translation)
		{
			if (string.IsNullOrEmpty(translation))
			{
				return translation;
			}
			int start = translation.IndexOf("{[", StringComparison.Ordinal);
			while (start >= 0)
			{
				int end = translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
				if (end < 0)
				{
					break;
				}
				string name = translation.Substring(start + 2, end - start - 2);
				string value = null;
				foreach (ILocalizationParamsManager manager in ParamManagers)
				{
					value = manager?.GetParameterValue(name);
					if (value != null)
					{
						break;
					}
				}
				if (value != null)
				{
					translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
					start = translation.IndexOf("{[", start + value.Length, StringComparison.Ordinal);
				}
				else
				{
					start = translation.IndexOf("{[", end + 2, StringComparison.Ordinal);
				}
			}
			return translation;
		}

		private static string FindLanguage(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			foreach (string language in _languages)
			{
				if (string.Equals(language, name, StringComparison.OrdinalIgnoreCase))
				{
					return language;
				}
			}
			return null;
		}
	}

	/// <summary>A term with its translation in the current language (the term itself here).</summary>
	[Serializable]
	public struct LocalizedString
	{
		internal string mTerm;

		public override string ToString() => LocalizationManager.GetTranslation(mTerm);
	}

	/// <summary>Component that shows the translation of its term in the text component beside it.</summary>
	public class Localize : MonoBehaviour
	{
		internal Localize() { } // reached by reflection (AddComponent)

		internal string mTerm = string.Empty;

		public void SetTerm(string primary)
		{
			if (!string.IsNullOrEmpty(primary))
			{
				mTerm = primary;
			}
			OnLocalize(true);
		}

		private void OnEnable()
		{
			OnLocalize();
		}

		internal void OnLocalize(bool Force = false)
		{
			if (!enabled || string.IsNullOrEmpty(mTerm))
			{
				return;
			}
			string translation = LocalizationManager.ApplyLocalizationParams(LocalizationManager.GetTranslation(mTerm));
			TMPro.TMP_Text tmpText = GetComponent<TMPro.TMP_Text>();
			if (tmpText != null)
			{
				tmpText.text = translation;
				return;
			}
			UnityEngine.UI.Text text = GetComponent<UnityEngine.UI.Text>();
			if (text != null)
			{
				text.text = translation;
			}
		}
	}
}
