/*
 * Stores a string under a key; pairs with IPreferenceReader.Read.
 */
namespace Script.Preference.Framework
{
    public interface IPreferenceWriter
    {
        void Write(string key, string contents);
    }
}
