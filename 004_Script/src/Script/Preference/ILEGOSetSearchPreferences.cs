/*
 * LEGO set search preferences: category and search text strings, sort type and order, and a
 * complete set flag, plus a parameterless FiltersChanged event.
 */
using System;
using Script.Preference.Framework;
using Script.Services.LEGOSetImport;
using Studio.NorveVik.Enums.Gallery;

namespace Script.Preference
{
    public interface ILEGOSetSearchPreferences : IPreferences<LEGOSetSearchPreferencesData>
    {
        public IPreference<string> CategoryFilter { get; }
        public IPreference<LEGOSetSortType> SortType { get; }
        public IPreference<SortOrder> SortOrder { get; }
        public IPreference<bool> CompleteSetFilter { get; }
        public IPreference<string> SearchText { get; }
        public event Action FiltersChanged;
    }
}
