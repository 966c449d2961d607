using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's texts by key, in the current language. They load from the shipped Resources file "Localisation"
/// ({"EN": {"KEY": "text", ...}, "FR": {...}}) on first access, and remote config patches them in the same shape
/// (or as {"KEY": {"EN": "text"}}, or {"KEY": "text"} for the current language). Language codes are upper case
/// without separators ("EN", "PTBR", "ZHHANS"), as the settings screen names them. A key missing in the current
/// language falls back to English, then to the key itself.
/// </summary>
public class LocalisationFacade
{
	private const string LOG_TAG = "[LocalisationFacade] ";

	private const string TEXTS_RESOURCE = "Localisation";
	private const string DEFAULT_LANGUAGE = "EN";

	// The language picked in the settings, kept across sessions.
	private const string SAVE_PREFS_LANGUAGE = "LOC_LANGUAGE";

	private static readonly Dictionary<SystemLanguage, string> SYSTEM_LANGUAGE_CODES = new Dictionary<SystemLanguage, string>
	{
		{ SystemLanguage.English, "EN" },
		{ SystemLanguage.French, "FR" },
		{ SystemLanguage.Italian, "IT" },
		{ SystemLanguage.German, "DE" },
		{ SystemLanguage.Spanish, "ES" },
		{ SystemLanguage.Portuguese, "PTBR" },
		{ SystemLanguage.Turkish, "TR" },
		{ SystemLanguage.Russian, "RU" },
		{ SystemLanguage.Korean, "KO" },
		{ SystemLanguage.Japanese, "JA" },
		{ SystemLanguage.Chinese, "ZHHANS" },
		{ SystemLanguage.ChineseSimplified, "ZHHANS" },
		{ SystemLanguage.ChineseTraditional, "ZHHANT" },
	};

	private static LocalisationFacade _instance;

	public static LocalisationFacade Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new LocalisationFacade();
			}
			return _instance;
		}
	}

	// language code -> key -> text
	private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>();
	private readonly HashSet<string> _warnedMissingKeys = new HashSet<string>();

	public string language { get; private set; }

	private LocalisationFacade()
	{
		LoadShippedTexts();

		string savedLanguage = NormaliseLanguageCode(PlayerPrefs.GetString(SAVE_PREFS_LANGUAGE, ""));
		if (!string.IsNullOrEmpty(savedLanguage))
		{
			language = savedLanguage;
			return;
		}

		string deviceLanguage;
		language = SYSTEM_LANGUAGE_CODES.TryGetValue(Application.systemLanguage, out deviceLanguage) && _texts.ContainsKey(deviceLanguage)
			? deviceLanguage
			: DEFAULT_LANGUAGE;
	}

	public string GetString(string key)
	{
		if (string.IsNullOrEmpty(key)) { return key ?? string.Empty; }

		string text;
		if (TryGetText(language, key, out text) || TryGetText(DEFAULT_LANGUAGE, key, out text))
		{
			return text;
		}

		if (_warnedMissingKeys.Add(key))
		{
			Debug.LogWarning(LOG_TAG + "Missing text for key '" + key + "' (language " + language + ")");
		}
		return key;
	}

	// The player's choice: kept even where a language has no texts of its own (English shows then).
	public void ForceLanguage(string code)
	{
		string normalised = NormaliseLanguageCode(code);
		if (string.IsNullOrEmpty(normalised))
		{
			Debug.LogWarning(LOG_TAG + "ForceLanguage: no language code given");
			return;
		}

		language = normalised;
		PlayerPrefs.SetString(SAVE_PREFS_LANGUAGE, normalised);
		PlayerPrefs.Save();
	}

	public void ApplyPatch(JsonData patch)
	{
		int count = AddTexts(patch);
		Debug.Log(LOG_TAG + "ApplyPatch: " + count + " texts");
	}

	private void LoadShippedTexts()
	{
		TextAsset asset = Resources.Load<TextAsset>(TEXTS_RESOURCE);
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			Debug.LogWarning(LOG_TAG + "No texts file '" + TEXTS_RESOURCE + "' in Resources");
			return;
		}

		try
		{
			AddTexts(JsonMapper.ToObject(asset.text));
		}
		catch (JsonException e)
		{
			Debug.LogError(LOG_TAG + "Texts file '" + TEXTS_RESOURCE + "' is not valid JSON: " + e.Message);
		}
	}

	// Takes {"LANG": {"KEY": "text"}}, {"KEY": {"LANG": "text"}} or {"KEY": "text"} (current language), mixed freely.
	private int AddTexts(JsonData data)
	{
		if (data == null || !data.IsObject)
		{
			Debug.LogWarning(LOG_TAG + "Texts must be a JSON object");
			return 0;
		}

		int count = 0;
		foreach (string outerKey in data.Keys)
		{
			JsonData value = data[outerKey];
			if (value == null) { continue; }

			if (!value.IsObject)
			{
				if (SetText(language, outerKey, value)) { count++; }
				continue;
			}

			// {"KEY": {"LANG": ...}} only when every inner key reads as a language code and the outer one is no known language.
			string outerLanguage = NormaliseLanguageCode(outerKey);
			bool isLanguageFirst = IsKnownLanguage(outerLanguage);
			if (!isLanguageFirst)
			{
				foreach (string innerKey in value.Keys)
				{
					if (!LooksLikeLanguageCode(NormaliseLanguageCode(innerKey))) { isLanguageFirst = true; break; }
				}
			}
			if (isLanguageFirst && !LooksLikeLanguageCode(outerLanguage))
			{
				Debug.LogWarning(LOG_TAG + "Skipped '" + outerKey + "': neither a language nor a text key with languages");
				continue;
			}

			foreach (string innerKey in value.Keys)
			{
				bool added = isLanguageFirst
					? SetText(outerLanguage, innerKey, value[innerKey])
					: SetText(NormaliseLanguageCode(innerKey), outerKey, value[innerKey]);
				if (added) { count++; }
			}
		}
		return count;
	}

	private bool SetText(string languageCode, string key, JsonData value)
	{
		if (string.IsNullOrEmpty(languageCode) || string.IsNullOrEmpty(key) || value == null || value.IsObject || value.IsArray)
		{
			return false;
		}

		Dictionary<string, string> texts;
		if (!_texts.TryGetValue(languageCode, out texts))
		{
			texts = new Dictionary<string, string>();
			_texts[languageCode] = texts;
		}

		texts[key] = value.IsString ? (string)value : value.ToString();
		return true;
	}

	private bool TryGetText(string languageCode, string key, out string text)
	{
		Dictionary<string, string> texts;
		text = null;
		return languageCode != null && _texts.TryGetValue(languageCode, out texts) && texts.TryGetValue(key, out text);
	}

	private bool IsKnownLanguage(string code)
	{
		return !string.IsNullOrEmpty(code) && (_texts.ContainsKey(code) || SYSTEM_LANGUAGE_CODES.ContainsValue(code));
	}

	private bool LooksLikeLanguageCode(string code)
	{
		if (IsKnownLanguage(code)) { return true; }
		if (code == null || code.Length < 2 || code.Length > 6) { return false; }
		foreach (char c in code)
		{
			if (c < 'A' || c > 'Z') { return false; }
		}
		return true;
	}

	// "pt-BR", "pt_br" and "PTBR" are the same language.
	private static string NormaliseLanguageCode(string code)
	{
		if (string.IsNullOrEmpty(code)) { return null; }
		return code.Trim().Replace("-", "").Replace("_", "").ToUpperInvariant();
	}
}
