/*
 * Loads a tab-separated term table from Resources once, on first need, and answers text lookups
 * for the current language. Awake picks the start language from the saved preference or the device
 * language, and setLanguage records it and posts a notification so listeners can refresh. The
 * languages named as table columns are added to supportedLanguages, which is what setLanguage
 * accepts. The Unknown language acts as a debug mode in which lookups return the key itself. The
 * static helpers go through the scene instance and return null, false or left-to-right when there
 * is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class LocalizationController : SingletonMono<LocalizationController>
{
	[Serializable]
	public sealed class LanguageFont
	{
		public SystemLanguage language;
		public Font font;
	}

	private const string languagePrefsKey = "MIGHTY_PLAYER_LANGUAGE";

	private const string languageDidUpdateNotification = "LanguageDidUpdateNotification";

	public string termTablePath = "Localization/Terms";

	public SystemLanguage fallbackLanguage = SystemLanguage.English;

	public Font defaultFont;

	public List<LanguageFont> languageFonts = new List<LanguageFont>();

	public bool unfoundLogsError;

	public List<SystemLanguage> supportedLanguages = new List<SystemLanguage>();

	/// <summary>
	/// Keys compare without regard to case, so "Play_Button" and "play_button" find the same row.
	/// Each key maps a language to its text, and an empty cell leaves that language out.
	/// </summary>
	private Dictionary<string, Dictionary<SystemLanguage, string>> terms = new Dictionary<string, Dictionary<SystemLanguage, string>>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Set before the table is read, so a missing table is reported once and not tried again.
	/// </summary>
	private bool termsLoaded;

	public SystemLanguage currentLanguage { get; private set; } = SystemLanguage.English;

	public bool languageHasBeenSet { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		loadTerms();
		SystemLanguage startLanguage = Application.systemLanguage;
		if (PlayerPrefs.HasKey(languagePrefsKey))
		{
			startLanguage = systemLanguageFromString(PlayerPrefs.GetString(languagePrefsKey));
		}
		// An Unknown start language falls back unless the saved preference reads exactly
		// "Unknown", so a debug choice of Unknown survives a restart. Any other language falls
		// back when it is not supported. loadTerms has already run here, so supportedLanguages
		// includes the table's columns.
		if (startLanguage == SystemLanguage.Unknown ? PlayerPrefs.GetString(languagePrefsKey) != SystemLanguage.Unknown.ToString() : !supportedLanguages.Contains(startLanguage))
		{
			startLanguage = fallbackLanguage;
		}
		// Passing false means the start language is not saved, so the device language keeps
		// deciding until the user picks one.
		setLanguage(startLanguage, false);
	}

	public static string stringForKey(string key)
	{
		if (instance == null)
		{
			MDebug.LogError("[LocalizationController] stringForKey(" + key + ") without a LocalizationController in the scene");
			return null;
		}
		return instance.lookUp(key, instance.currentLanguage);
	}

	public static string stringForKeyInLanguage(string key, SystemLanguage language)
	{
		if (instance == null)
		{
			return null;
		}
		return instance.lookUp(key, language);
	}

	public static bool keyExists(string key)
	{
		if (instance == null || string.IsNullOrEmpty(key))
		{
			return false;
		}
		instance.loadTerms();
		return instance.terms.ContainsKey(key);
	}

	public static bool isCurrentLanguage(SystemLanguage language)
	{
		// Stays false until setLanguage has run once, even though currentLanguage starts as
		// English.
		return instance != null && instance.languageHasBeenSet && instance.currentLanguage == language;
	}

	public static bool isCurrentLanguageChinese()
	{
		if (instance == null)
		{
			return false;
		}
		SystemLanguage language = instance.currentLanguage;
		return language == SystemLanguage.Chinese || language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional;
	}

	public static TextLayoutDirection layoutDirection()
	{
		if (instance == null)
		{
			return TextLayoutDirection.leftToRight;
		}
		SystemLanguage language = instance.currentLanguage;
		if (language == SystemLanguage.Arabic || language == SystemLanguage.Hebrew)
		{
			return TextLayoutDirection.rightToLeft;
		}
		return TextLayoutDirection.leftToRight;
	}

	public static Font currentFont()
	{
		if (instance == null)
		{
			return null;
		}
		return instance.currentLanguageFont();
	}

	public static string languageCodeForSystemLanguage(SystemLanguage language)
	{
		switch (language)
		{
			case SystemLanguage.Afrikaans: return "af";
			case SystemLanguage.Arabic: return "ar";
			case SystemLanguage.Basque: return "eu";
			case SystemLanguage.Belarusian: return "be";
			case SystemLanguage.Bulgarian: return "bg";
			case SystemLanguage.Catalan: return "ca";
			case SystemLanguage.Chinese: return "zh";
			case SystemLanguage.ChineseSimplified: return "zh-Hans";
			case SystemLanguage.ChineseTraditional: return "zh-Hant";
			case SystemLanguage.Czech: return "cs";
			case SystemLanguage.Danish: return "da";
			case SystemLanguage.Dutch: return "nl";
			case SystemLanguage.English: return "en";
			case SystemLanguage.Estonian: return "et";
			case SystemLanguage.Faroese: return "fo";
			case SystemLanguage.Finnish: return "fi";
			case SystemLanguage.French: return "fr";
			case SystemLanguage.German: return "de";
			case SystemLanguage.Greek: return "el";
			case SystemLanguage.Hebrew: return "he";
			case SystemLanguage.Hungarian: return "hu";
			case SystemLanguage.Icelandic: return "is";
			case SystemLanguage.Indonesian: return "id";
			case SystemLanguage.Italian: return "it";
			case SystemLanguage.Japanese: return "ja";
			case SystemLanguage.Korean: return "ko";
			case SystemLanguage.Latvian: return "lv";
			case SystemLanguage.Lithuanian: return "lt";
			case SystemLanguage.Norwegian: return "no";
			case SystemLanguage.Polish: return "pl";
			case SystemLanguage.Portuguese: return "pt";
			case SystemLanguage.Romanian: return "ro";
			case SystemLanguage.Russian: return "ru";
			case SystemLanguage.SerboCroatian: return "sh";
			case SystemLanguage.Slovak: return "sk";
			case SystemLanguage.Slovenian: return "sl";
			case SystemLanguage.Spanish: return "es";
			case SystemLanguage.Swedish: return "sv";
			case SystemLanguage.Thai: return "th";
			case SystemLanguage.Turkish: return "tr";
			case SystemLanguage.Ukrainian: return "uk";
			case SystemLanguage.Vietnamese: return "vi";
			default: return "unknown";
		}
	}

	/// <summary>
	/// Matches either the enum name or the code above, ignoring case and surrounding spaces, and
	/// takes the first language in enum order that fits. For example " zh-Hans " gives
	/// ChineseSimplified, and both "French" and "fr" give French. Anything else gives Unknown.
	/// </summary>
	public static SystemLanguage systemLanguageFromString(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return SystemLanguage.Unknown;
		}
		string trimmed = text.Trim();
		foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
		{
			if (string.Equals(language.ToString(), trimmed, StringComparison.OrdinalIgnoreCase) || string.Equals(languageCodeForSystemLanguage(language), trimmed, StringComparison.OrdinalIgnoreCase))
			{
				return language;
			}
		}
		return SystemLanguage.Unknown;
	}

	public Font currentLanguageFont()
	{
		// The first entry for the current language that has a font wins. Without one, defaultFont
		// is used, and that may itself be null.
		for (int i = 0; i < languageFonts.Count; i++)
		{
			if (languageFonts[i] != null && languageFonts[i].language == currentLanguage && languageFonts[i].font != null)
			{
				return languageFonts[i].font;
			}
		}
		return defaultFont;
	}

	public List<SystemLanguage> getDebugLanguages()
	{
		loadTerms();
		List<SystemLanguage> languages = new List<SystemLanguage>(supportedLanguages);
		// Unknown is offered so a tester can switch to showing raw keys (see lookUp).
		languages.Add(SystemLanguage.Unknown);
		return languages;
	}

	public void userRequestLanguageChange(SystemLanguage language)
	{
		MDebug.Log("[LocalizationController] user asked for " + language);
		setLanguage(language, true);
		// Logs currentLanguage rather than the request, so an unsupported request is reported as
		// the fallback it became.
		PiffleAnalyticsController.instance.logEventLanguageUpdated(currentLanguage.ToString());
	}

	public void setLanguage(SystemLanguage language, bool rememberChoice)
	{
		loadTerms();
		// Unknown passes through unchecked so the raw-key mode can be chosen. Any other language
		// missing from supportedLanguages becomes fallbackLanguage before it is stored or saved.
		if (language != SystemLanguage.Unknown && !supportedLanguages.Contains(language))
		{
			MDebug.LogWarning("[LocalizationController] " + language + " is not supported, using " + fallbackLanguage);
			language = fallbackLanguage;
		}
		currentLanguage = language;
		languageHasBeenSet = true;
		if (rememberChoice)
		{
			PlayerPrefs.SetString(languagePrefsKey, language.ToString());
			PlayerPrefs.Save();
		}
		MDebug.Log("[LocalizationController] language is " + language);
		// The notification carries the language that was actually set.
		NotificationServer.instance.postNotification(languageDidUpdateNotification, language);
	}

	private string lookUp(string key, SystemLanguage language)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		loadTerms();
		Dictionary<SystemLanguage, string> translations;
		// A key absent from the table returns null in every language, Unknown included. Logging
		// the miss happens only when unfoundLogsError is set.
		if (!terms.TryGetValue(key, out translations))
		{
			if (unfoundLogsError)
			{
				MDebug.LogError("[LocalizationController] No term for key: '" + key + "'");
			}
			return null;
		}
		// Unknown shows the key itself, and only for keys the table has.
		if (language == SystemLanguage.Unknown)
		{
			return key;
		}
		string result;
		if (translations.TryGetValue(language, out result) && !string.IsNullOrEmpty(result))
		{
			return result;
		}
		// With French current and an empty French cell, the English text is returned when
		// fallbackLanguage is English. The result is null only when both cells are empty.
		if (translations.TryGetValue(fallbackLanguage, out result) && !string.IsNullOrEmpty(result))
		{
			return result;
		}
		return null;
	}

	private void loadTerms()
	{
		if (termsLoaded)
		{
			return;
		}
		termsLoaded = true;
		TextAsset table = Resources.Load<TextAsset>(termTablePath);
		if (table == null)
		{
			MDebug.LogError("[LocalizationController] No term table at Resources/" + termTablePath);
			return;
		}
		// Carriage returns are dropped so files with Windows line endings split into the same
		// rows.
		string[] lines = table.text.Replace("\r", string.Empty).Split('\n');
		if (lines.Length == 0)
		{
			return;
		}
		// Row 0 is the header: column 0 holds keys and every other column names a language by enum
		// name or code. For example "Key\tEnglish\tfr" gives the columns English and French.
		// Columns that name no language stay Unknown, and their cells are ignored.
		string[] header = lines[0].Split('\t');
		SystemLanguage[] columns = new SystemLanguage[header.Length];
		for (int c = 1; c < header.Length; c++)
		{
			columns[c] = systemLanguageFromString(header[c]);
			if (columns[c] != SystemLanguage.Unknown && !supportedLanguages.Contains(columns[c]))
			{
				supportedLanguages.Add(columns[c]);
			}
		}
		for (int i = 1; i < lines.Length; i++)
		{
			// Blank lines and lines starting with # are skipped as comments.
			if (lines[i].Length == 0 || lines[i].StartsWith("#"))
			{
				continue;
			}
			string[] cells = lines[i].Split('\t');
			string key = cells[0].Trim();
			if (key.Length == 0)
			{
				continue;
			}
			Dictionary<SystemLanguage, string> translations = new Dictionary<SystemLanguage, string>();
			// A row shorter than the header simply lacks the trailing languages, and cells beyond
			// the header are ignored.
			for (int c = 1; c < cells.Length && c < columns.Length; c++)
			{
				if (columns[c] != SystemLanguage.Unknown && cells[c].Length > 0)
				{
					// A literal backslash-n in a cell becomes a line break.
					translations[columns[c]] = cells[c].Replace("\\n", "\n");
				}
			}
			// A repeated key replaces the earlier row wholly.
			terms[key] = translations;
		}
		MDebug.Log("[LocalizationController] " + terms.Count + " terms in " + supportedLanguages.Count + " languages");
	}
}
