/*
 * Declares only Load and Save, each without arguments or a result.
 */
namespace Script.Preference.Framework
{
    public interface IPreferenceManager
    {
        void Load();
        void Save();
    }
}
