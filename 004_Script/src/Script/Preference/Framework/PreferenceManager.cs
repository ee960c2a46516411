/*
 * Moves one preferences object's data between a string store and memory. Load reads the raw string
 * under Preferences.Key and deserializes it over the default data. When nothing is stored, Load
 * asks an optional migrator for legacy values, and if anything throws it falls back to the
 * defaults. Save serializes the current data under the same key. As a Zenject initializable and
 * disposable, it loads on Initialize and saves on Dispose.
 */
using System;
using Script.Preference.Framework.Migration;
using UnityEngine;
using Zenject;

namespace Script.Preference.Framework
{
    public class PreferenceManager<T> : IPreferenceManager, IInitializable, IDisposable
    {
        public const string PreferenceLoadingExceptionMessage = "Failed to load preferences for key:";
        
        protected readonly IPreferenceReader PreferenceReader;
        protected readonly IPreferenceWriter PreferenceWriter;
        protected readonly IPreferenceSerializer PreferenceSerializer;
        protected readonly IPreferences<T> Preferences;
        
        protected readonly IPreferenceMigrator<T> Migrator;

        public PreferenceManager(
            IPreferenceReader preferenceReader,
            IPreferenceWriter preferenceWriter,
            IPreferenceSerializer preferenceSerializer,
            IPreferences<T> preferences,
            [Inject(Optional = true)] IPreferenceMigrator<T> migrator = null)
        {
            PreferenceReader = preferenceReader;
            PreferenceWriter = preferenceWriter;
            PreferenceSerializer = preferenceSerializer;
            Preferences = preferences;
            // May be null when no migrator is bound, which is why Load checks it before use.
            Migrator = migrator;
        }

        public virtual void Load()
        {
            string key = Preferences.Key;
            string rawData = PreferenceReader.Read(key);
            T data = Preferences.DefaultData;

            try
            {
                // Stored data takes priority: the migrator only runs when nothing is stored, so
                // after Save writes a non-empty string, legacy values are no longer read.
                if (!string.IsNullOrEmpty(rawData))
                {
                    // Defaults are passed as the current value, so a serializer that fills objects
                    // in place keeps defaults for fields the string lacks.
                    data = PreferenceSerializer.Deserialize(rawData, in data);
                }
                else if (Migrator != null && Migrator.TryMigrate(in data, out T migratedData))
                {
                    data = migratedData;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{PreferenceLoadingExceptionMessage} {key} \n Exception Thrown: {e}");
                // Any failure, including a throwing migrator, discards partial results and applies
                // the defaults instead.
                data = Preferences.DefaultData;
            }

            // Runs on both the success and the fallback paths, pushing the values into the
            // preferences' own setters.
            Preferences.Data = data;
        }

        public virtual void Save()
        {
            string key = Preferences.Key;
            T data = Preferences.Data;
            string serializedData = PreferenceSerializer.Serialize(in data);

            PreferenceWriter.Write(key, serializedData);
        }

        public virtual void Initialize()
        {
            Load();
        }

        public virtual void Dispose()
        {
            Save();
        }
    }
}
