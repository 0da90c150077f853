using System;
using System.Collections.Generic;
using UnityEngine;

public enum Language
{
	English,
	Russian
}

/// <summary>
/// Looks keys up in the current language's table, which LocalizationHelper reads from
/// XML/Localization_&lt;column&gt;. A key with no text comes back as the key itself.
/// </summary>
public class Localization
{
	private const string PREFERED_LANGUAGE_KEY = "prefered_language";

	private static Localization _instance;

	public static Localization instance
	{
		get { return _instance ?? (_instance = new Localization()); }
	}

	/// <summary>
	/// True once LocalizationHelper has read its config and the language list is set.
	/// </summary>
	public static bool LoadedAndReady
	{
		get { return LocalizationHelper.instance != null && instance._languagesToInclude != null; }
	}

	private List<Language> _languagesToInclude;
	private Language _currentLanguage;

	private Localization()
	{
		_currentLanguage = GetPreferedLanguage();
	}

	/// <summary>
	/// Setting it loads the new language's table (once; LocalizationHelper caches it).
	/// </summary>
	public Language currentLanguage
	{
		get { return _currentLanguage; }
		set
		{
			_currentLanguage = value;
			if (LocalizationHelper.instance != null)
			{
				LocalizationHelper.instance.GetElementsByLanguage(value, false);
			}
		}
	}

	private Dictionary<string, string> CurrentTable
	{
		get { return LocalizationHelper.instance != null ? LocalizationHelper.instance.GetElementsByLanguage(_currentLanguage, false) : null; }
	}

	public string Get(string key)
	{
		string value;
		Dictionary<string, string> table = CurrentTable;
		if (key != null && table != null && table.TryGetValue(key, out value))
		{
			return value;
		}
		return key;
	}

	public bool HasKey(string key)
	{
		Dictionary<string, string> table = CurrentTable;
		return key != null && table != null && table.ContainsKey(key);
	}

	public static string Localize(string key)
	{
		return instance.Get(key);
	}

	/// <summary>
	/// The language list comes from Constants; a current language outside it falls back to the first.
	/// </summary>
	public void InitLanguagesToIncludeFromConstants()
	{
		_languagesToInclude = new List<string>(Constants.LANGUAGES_TO_INCLUDE).ConvertAll(x => (Language)Enum.Parse(typeof(Language), x));
		if (!_languagesToInclude.Contains(_currentLanguage))
		{
			_currentLanguage = _languagesToInclude[0];
		}
	}

	public List<Language> GetLanguagesToInclude()
	{
		return _languagesToInclude;
	}

	public Language GetNextLanguageToInclude(Language language)
	{
		int i = _languagesToInclude.IndexOf(language);
		return _languagesToInclude[(i + 1) % _languagesToInclude.Count];
	}

	public Language GetPreviousLanguageToInclude(Language language)
	{
		int i = _languagesToInclude.IndexOf(language);
		return _languagesToInclude[(i - 1 + _languagesToInclude.Count) % _languagesToInclude.Count];
	}

	/// <summary>
	/// The language the player chose in the settings; English until one is chosen.
	/// </summary>
	public Language GetPreferedLanguage()
	{
		Language language;
		if (Enum.TryParse(PlayerPrefs.GetString(PREFERED_LANGUAGE_KEY, string.Empty), out language))
		{
			return language;
		}
		return Language.English;
	}

	public void SetPreferedLanguage(Language language)
	{
		PlayerPrefs.SetString(PREFERED_LANGUAGE_KEY, language.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The column of the localization sheet (and the suffix of its Localization_&lt;column&gt; file).
	/// </summary>
	public static string GetColumnByLanguage(Language language)
	{
		switch (language)
		{
			case Language.Russian:
				return "ru";
			default:
				return "en";
		}
	}

	public static string GetSpriteNameByLanguage(Language language)
	{
		return "flag_" + GetColumnByLanguage(language);
	}
}
