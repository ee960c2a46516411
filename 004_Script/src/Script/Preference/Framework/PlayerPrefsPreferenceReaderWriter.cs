/*
 * Reads and writes preference strings through Unity PlayerPrefs; Read turns an absent or empty
 * stored string into null.
 */
using UnityEngine;

namespace Script.Preference.Framework
{
    public class PlayerPrefsPreferenceReaderWriter : IPreferenceReader, IPreferenceWriter
    {
        public string Read(string key)
        {
            string value = PlayerPrefs.GetString(key);
            return !string.IsNullOrEmpty(value) ? value : null;
        }

        public void Write(string key, string contents)
        {
            PlayerPrefs.SetString(key, contents);
        }
    }
}
