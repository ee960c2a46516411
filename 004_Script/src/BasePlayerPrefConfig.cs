/*
 * Loads a config object of type T from a single PlayerPrefs string key through a formatter, and
 * writes it back with SaveConfig. If the key is missing or the formatter throws, Initialize logs
 * warnings and falls back to a fresh T. The parameterless constructor calls Initialize, so the
 * subclass's abstract key name, Formatter and Data members run before the subclass constructor
 * body does. They must therefore not depend on fields that constructor sets.
 */
using System;
using UnityEngine;
using Zenject;

public abstract class BasePlayerPrefConfig<T> : IInitializable where T : new()
{
	public static string PlayerPrefNotFoundMessage
	{
		get
		{
			return "PlayerPrefs settings was not found: ";
		}
	}

	public static string PlayerPrefParsingErrorMessage
	{
		get
		{
			return "There was an error parsing serialized PlayerPref for: ";
		}
	}

	public abstract string PlayerPrefSettingKeyName { get; }

	protected abstract T Data { get; set; }

	protected abstract BaseConfigSettingFormatter<T> Formatter { get; }

	/// <summary>
	/// Loads from PlayerPrefs at construction time; see the overview for the ordering this imposes
	/// on subclasses.
	/// </summary>
	protected BasePlayerPrefConfig()
	{
		this.Initialize();
	}

	/// <summary>
	/// Takes the data as given and never touches PlayerPrefs, so Initialize must be called
	/// separately if a reload is wanted.
	/// </summary>
	protected BasePlayerPrefConfig(T configData)
	{
		this.Data = configData;
	}

	public void Initialize()
	{
		// Both a missing key (thrown by GetPlayerPrefsValue) and a parse failure (rethrown by
		// ProcessSerializedPlayerPrefs) land in the catch below.
		try
		{
			string playerPrefsValue = this.GetPlayerPrefsValue();
			this.Data = this.ProcessSerializedPlayerPrefs(playerPrefsValue, this.Formatter);
		}
		catch (Exception exception)
		{
			Debug.LogWarning(exception);
			Debug.LogWarning("Default Config Value will be used since it could not be initialized from PlayerPrefs");
			// Uses the new() constraint's default instance; SetDefaultConfigValues is not called
			// here, so defaults come only from T's own constructor and initializers.
			this.Data = Activator.CreateInstance<T>();
		}
	}

	public void SaveConfig()
	{
		// Stores under the same key Initialize reads, so the formatter's WriteToString output must
		// be accepted by its ParseSettingsValues.
		PlayerPrefs.SetString(this.PlayerPrefSettingKeyName, this.Formatter.WriteToString(this.Data));
	}

	protected T ProcessSerializedPlayerPrefs(string serializedValues, BaseConfigSettingFormatter<T> formatter)
	{
		T result;
		try
		{
			result = formatter.ParseSettingsValues(serializedValues);
		}
		catch
		{
			Debug.LogError(BasePlayerPrefConfig<T>.PlayerPrefParsingErrorMessage + this.PlayerPrefSettingKeyName);
			// Rethrows after logging the key name, so callers such as Initialize still see the
			// failure and can fall back.
			throw;
		}
		return result;
	}

	public abstract void SetDefaultConfigValues();

	private string GetPlayerPrefsValue()
	{
		// PlayerPrefs.GetString returns this sentinel when the key is absent. A stored value that
		// happens to equal the sentinel is also treated as missing.
		string text = "KeyNameDoesntExist";
		string @string = PlayerPrefs.GetString(this.PlayerPrefSettingKeyName, text);
		if (@string == text)
		{
			throw new Exception(BasePlayerPrefConfig<T>.PlayerPrefNotFoundMessage + this.PlayerPrefSettingKeyName);
		}
		return @string;
	}
}
