/*
 * Gives the game one shared object, reached through the inherited singleton, for Unity's key-value
 * preference store, so callers need not touch the static PlayerPrefs API. Each method keeps
 * PlayerPrefs' own behaviour, including its defaults and when data reaches disk.
 */
using UnityEngine;

/// <summary>
/// The framework's access point to saved preferences; each call passes through to PlayerPrefs.
/// PlayerPrefsFacade._pInstance is the inherited MirevexScriptableSingleton&lt;PlayerPrefsFacade&gt;._pInstance.
/// </summary>
public class PlayerPrefsFacade : MirevexScriptableSingleton<PlayerPrefsFacade>
{
    public bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Writes pending changes to disk now; without it, Unity writes them when the application
    /// quits.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.Save();
    }

    public int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    /// <summary>
    /// An absent key reads as an empty string, since no default is passed.
    /// </summary>
    public string GetString(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }
}
