namespace Script.Preference.Framework
{
    /// <summary>
    /// Data can be replaced as a whole through its setter. Mutating DefaultData would change what a
    /// reset produces.
    /// </summary>
    public interface IPreferences<T>
    {
        /// <summary>
        /// Data stored in the preferences object
        /// </summary>
        /// <remarks>This is best practice in the case the data will move between some kind of container.</remarks>
        T Data { get; set; }

        /// <summary>
        /// <see cref="Data"/> reset back to defaults. Intended to be readonly.
        /// </summary>
        T DefaultData { get; }

        /// <summary>
        /// Identifier for preferences data.
        /// </summary>
        /// <remarks>The <see cref="StringMap.StudioPreferencesPath"/> key prefix is probably best practice.</remarks>
        string Key { get; }
    }
}
