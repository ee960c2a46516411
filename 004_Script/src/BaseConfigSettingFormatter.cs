/// <summary>
/// Converts a settings value of type T to and from a string; subclasses supply both directions.
/// </summary>
public abstract class BaseConfigSettingFormatter<T>
{
	public const string InvalidParsedTokensMessage = "Did not parse expected number of preference setting values.";

	public abstract T ParseSettingsValues(string settingValues);

	public abstract string WriteToString(T configData);
}
