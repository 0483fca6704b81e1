/*
 * Parses the localization text on the first lookup and keeps the result. The language is read from
 * PlayerPrefs on every lookup, so SwitchLanguage takes effect on the next call with nothing to
 * reload.
 */
using System.Collections.Generic;
using ElvoZa;
using UnityEngine;

/// <summary>
/// Texts by key and language from the shipped localization data:
/// {"KEY": {"EN": "...", "CN": "...", ...}, ...}. The chosen language is kept in PlayerPrefs.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    private const string LANGUAGE_KEY = "GAME_LANGUAGE";

    public TextAsset LocalizationData;

    private Dictionary<string, Dictionary<string, string>> texts;

    public LanguageCode CurrentLanguage
    {
        // EN until a language has been stored.
        get { return (LanguageCode)PlayerPrefs.GetInt(LANGUAGE_KEY, (int)LanguageCode.EN); }
    }

    public void SwitchLanguage(LanguageCode code)
    {
        PlayerPrefs.SetInt(LANGUAGE_KEY, (int)code);
    }

    public string GetLanguageWithKey(string key)
    {
        // Without LocalizationData nothing is parsed and every lookup returns empty.
        if (texts == null && LocalizationData != null)
        {
            texts = CommonUtils.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(LocalizationData.text);
        }
        Dictionary<string, string> byLanguage;
        string text;
        // The language's enum name is the inner key, e.g. EN.
        if (texts != null && key != null && texts.TryGetValue(key, out byLanguage)
            && byLanguage.TryGetValue(CurrentLanguage.ToString(), out text))
        {
            return text;
        }
        return string.Empty;
    }
}
