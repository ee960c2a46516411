/*
 * Returns the stored string for a key; pairs with IPreferenceWriter.Write.
 */
namespace Script.Preference.Framework
{
    public interface IPreferenceReader
    {
        string Read(string key);
    }
}
