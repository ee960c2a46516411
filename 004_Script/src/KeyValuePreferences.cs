using UnityEngine;

/// <summary>
/// Preferences kept one value per key in PlayerPrefs, each key prefixed by the group's name.
/// </summary>
public class KeyValuePreferences
{
    private readonly string _prefix;

    protected KeyValuePreferences(string prefix)
    {
        _prefix = prefix + "_";
    }

    protected bool GetPlayerPrefBool(string key, bool defaultValue) => PlayerPrefs.GetInt(_prefix + key, defaultValue ? 1 : 0) != 0;

    protected void SetPlayerPrefBool(string key, bool value) => PlayerPrefs.SetInt(_prefix + key, value ? 1 : 0);

    protected int GetPlayerPrefInt(string key, int defaultValue) => PlayerPrefs.GetInt(_prefix + key, defaultValue);

    protected void SetPlayerPrefInt(string key, int value) => PlayerPrefs.SetInt(_prefix + key, value);

    protected string GetPlayerPrefString(string key, string defaultValue) => PlayerPrefs.GetString(_prefix + key, defaultValue);

    protected void SetPlayerPrefString(string key, string value) => PlayerPrefs.SetString(_prefix + key, value);
}
