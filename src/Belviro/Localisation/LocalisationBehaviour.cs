using System;
using System.Collections;
using UnityEngine;

namespace Belviro.Localisation
{
	/// <summary>
	/// The game's text, by named-text key, in the current locale. Each locale's table ships as the
	/// NamedTextTable asset "&lt;locale&gt;.namedtext" (e.g. "en.namedtext", "pt-BR.namedtext"):
	/// its entries by key, each with its translation per platform; this device's platform
	/// (Mobile or Desktop) is read first, then the Neutral one. The locale the player chose is
	/// kept in the player prefs; the game starts in English otherwise. A key the table lacks reads
	/// as the key itself.
	/// </summary>
	public class LocalisationBehaviour : SingletonBehaviour
	{
		private const string DefaultLanguageCode = "en";
		private const string NamedTextResourceSuffix = ".namedtext";
		private const string PlayerPrefsKey_LanguageCode = "Localisation_LanguageCode";
		private const string PlayerPrefsKey_CultureCode = "Localisation_CultureCode";

		private NamedTextTable m_namedTextTable;
		private string m_currentLanguageCode = string.Empty;
		private string m_currentCultureCode = string.Empty;
		private bool m_isTestingLocalisation;

		/// <summary>
		/// Raised after the locale changes (and when testing is switched on or off), so shown
		/// text can be read again.
		/// </summary>
		public event Action LocaleChanged;

		/// <summary>
		/// E.g. "en" or "pt".
		/// </summary>
		public string CurrentLanguageCode
		{
			get { return m_currentLanguageCode; }
		}

		/// <summary>
		/// The country part of the locale, e.g. "BR"; empty for most languages.
		/// </summary>
		public string CurrentCultureCode
		{
			get { return m_currentCultureCode; }
		}

		/// <summary>
		/// E.g. "en" or "pt-BR".
		/// </summary>
		public string CurrentLocaleString
		{
			get { return MakeLocaleString(m_currentLanguageCode, m_currentCultureCode); }
		}

		/// <summary>
		/// While set, every text reads as its key, so testers can see which key a text comes
		/// from.
		/// </summary>
		public bool IsTestingLocalisation
		{
			get { return m_isTestingLocalisation; }
			set
			{
				m_isTestingLocalisation = value;
				FireLocaleChanged();
			}
		}

		public override IEnumerator CoroutineInitialise()
		{
			string languageCode = DefaultLanguageCode;
			string cultureCode = string.Empty;
			if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_LanguageCode))
			{
				languageCode = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_LanguageCode);
				if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_CultureCode))
				{
					cultureCode = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_CultureCode);
				}
			}

			if (!ChangeLocaleTo(languageCode, cultureCode) && languageCode != DefaultLanguageCode)
			{
				ChangeLocaleTo(DefaultLanguageCode, string.Empty);
			}

			IsReady = true;
			yield break;
		}

		/// <summary>
		/// Loads the locale's table and makes it current; false, with the current locale kept, if
		/// the locale has no table.
		/// </summary>
		public bool ChangeLocaleTo(string languageCode, string cultureCode)
		{
			string localeString = MakeLocaleString(languageCode, cultureCode);

			NamedTextTable namedTextTable = Resources.Load(localeString + NamedTextResourceSuffix, typeof(NamedTextTable)) as NamedTextTable;
			if (namedTextTable == null || namedTextTable.NamedTexts == null)
			{
				Logging.LogError("LocalisationBehaviour: No named text for locale " + localeString);
				return false;
			}

			m_namedTextTable = namedTextTable;
			m_currentLanguageCode = languageCode;
			m_currentCultureCode = cultureCode ?? string.Empty;

			UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_LanguageCode, m_currentLanguageCode);
			UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_CultureCode, m_currentCultureCode);
			UnityEngine.PlayerPrefs.Save();

			Logging.Log("LocalisationBehaviour: Locale is " + localeString);
			FireLocaleChanged();
			return true;
		}

		public string GetText(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			if (m_isTestingLocalisation)
			{
				return key;
			}

			string text;
			if (m_namedTextTable != null && m_namedTextTable.NamedTexts.ContainsKey(key))
			{
				NamedTextEntry entry = m_namedTextTable.NamedTexts[key];
				LocalisationPlatform platform = Application.isMobilePlatform ? LocalisationPlatform.Mobile : LocalisationPlatform.Desktop;
				if (entry.TryGetTranslation(platform, out text) || entry.TryGetTranslation(LocalisationPlatform.Neutral, out text))
				{
					return text;
				}
			}

			Logging.LogWarning("LocalisationBehaviour: No text for " + key + " in " + CurrentLocaleString);
			return key;
		}

		/// <summary>
		/// The text with {0}, {1} ... replaced by the values.
		/// </summary>
		public string GetFormattedText(string key, params object[] values)
		{
			return string.Format(GetText(key), values);
		}

		private static string MakeLocaleString(string languageCode, string cultureCode)
		{
			return string.IsNullOrEmpty(cultureCode) ? languageCode : languageCode + "-" + cultureCode;
		}

		private void FireLocaleChanged()
		{
			if (LocaleChanged != null)
			{
				LocaleChanged();
			}
		}
	}
}
