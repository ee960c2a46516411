/*
 * Bundles five search and filter settings, each held by its own IPreference asset, into one value
 * struct that can be read, written, compared and reset as a unit. The ScriptableObject exposes
 * each asset through a cast property and builds snapshots from their Value or DefaultValue. It
 * also turns the separate ValueChanged events into a single FiltersChanged event. Initialize must
 * run before per-setting changes are forwarded, and Dispose detaches the same handlers; Zenject
 * calls both when the object is bound for those interfaces. Writing Data mutes that forwarding
 * while it assigns all five settings, then raises FiltersChanged once itself.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using Script.Services.LEGOSetImport;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;
using Zenject;

namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the five settings; the strings are compared with ordinary string equality,
    /// so two null SearchText values count as equal.
    /// </summary>
    public struct LEGOSetSearchPreferencesData: IEquatable<LEGOSetSearchPreferencesData>
    {
        public string       CategoryFilter     { get; set; }
        public LEGOSetSortType SortType           { get; set; }
        public SortOrder    SortOrder          { get; set; }
        public bool         CompleteSetFilter  { get; set; }
        public string       SearchText         { get; set; }

        public bool Equals(LEGOSetSearchPreferencesData other)
        {
            return CategoryFilter == other.CategoryFilter && SortType == other.SortType && SortOrder == other.SortOrder && CompleteSetFilter == other.CompleteSetFilter && SearchText == other.SearchText;
        }

        public override bool Equals(object obj)
        {
            return obj is LEGOSetSearchPreferencesData other && Equals(other);
        }

        /// <summary>
        /// Enums are cast to int before combining, which matches Equals comparing them by value, so
        /// equal snapshots hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(CategoryFilter, (int)SortType, (int)SortOrder, CompleteSetFilter, SearchText);
        }
    }

    [CreateAssetMenu(fileName = "LEGOSetSearchPreferences", menuName = "Preferences/LEGOSetSearchPreferences")]
    public class LEGOSetSearchPreferences: ScriptableObject, 
                                           ILEGOSetSearchPreferences, IInitializable, IDisposable
    {
        private const string k_AssetSaveLocation = "Data/Preferences/LEGOSetSearchPreferences";

        /// <summary>
        /// Each field stores an asset typed only as ScriptableObject. The property below casts it,
        /// so an asset that does not implement the matching IPreference throws InvalidCastException
        /// on first access, and an empty field makes .Value throw NullReferenceException.
        /// </summary>
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<string>))]
        private ScriptableObject _categoryFilter;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<LEGOSetSortType>))]
        private ScriptableObject _sortType;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<SortOrder>))]
        private ScriptableObject _sortOrder;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _completeSetFilter;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<string>))]
        private ScriptableObject _searchText;
        
        public IPreference<string> CategoryFilter => (IPreference<string>)_categoryFilter;
        public IPreference<LEGOSetSortType> SortType => (IPreference<LEGOSetSortType>)_sortType;
        public IPreference<SortOrder> SortOrder => (IPreference<SortOrder>)_sortOrder;
        public IPreference<bool> CompleteSetFilter => (IPreference<bool>)_completeSetFilter;
        public IPreference<string> SearchText => (IPreference<string>)_searchText;
        
        /// <summary>
        /// Raised after a single setting changes, once Initialize has subscribed, or after a whole
        /// Data assignment.
        /// </summary>
        public          event Action                  FiltersChanged;

        /// <summary>
        /// True only while the Data setter is assigning. It tells Property_ValueChanged to stay
        /// quiet, so a bulk write yields one FiltersChanged instead of one per assigned setting
        /// plus the final one.
        /// </summary>
        private         bool                          _changingData;

        public          LEGOSetSearchPreferencesData Data
        {
            get => new()
            {
                CategoryFilter     = CategoryFilter.Value,
                SortType           = SortType.Value,
                SortOrder          = SortOrder.Value,
                CompleteSetFilter  = CompleteSetFilter.Value,
                SearchText         = SearchText.Value
            };
            set
            {
                _changingData = true;
                
                CategoryFilter.Value     = value.CategoryFilter;
                SortType.Value           = value.SortType;
                SortOrder.Value          = value.SortOrder;
                CompleteSetFilter.Value  = value.CompleteSetFilter;
                SearchText.Value         = value.SearchText;

                _changingData = false;
                // Raised even when the assigned snapshot equals the current one, since no
                // comparison is made first.
                FiltersChanged?.Invoke();
            }
        }
        
        /// <summary>
        /// Snapshot of every setting's DefaultValue; assigning it to Data resets all five with a
        /// single notification.
        /// </summary>
        public LEGOSetSearchPreferencesData DefaultData => new()
        {
            CategoryFilter     = CategoryFilter.DefaultValue,
            SortType           = SortType.DefaultValue,
            SortOrder          = SortOrder.DefaultValue,
            CompleteSetFilter  = CompleteSetFilter.DefaultValue,
            SearchText         = SearchText.DefaultValue
        };
        /// <summary>
        /// Full type name, for example "Script.Preference.LEGOSetSearchPreferences", so the key
        /// changes if the class is renamed or moved to another namespace.
        /// </summary>
        public string Key => typeof(LEGOSetSearchPreferences).FullName;
        
        /// <summary>
        /// Generic so that one handler converts to each setting's event delegate, with T inferred
        /// per event. The old and new values are ignored.
        /// </summary>
        private void Property_ValueChanged<T>(T oldValue, T newValue)
        {
            if (_changingData)
            {
                return;
            }
            
            FiltersChanged?.Invoke();
        }


        public          void                 Initialize()
        {
            CategoryFilter.ValueChanged     += Property_ValueChanged;
            SortType.ValueChanged           += Property_ValueChanged;
            SortOrder.ValueChanged          += Property_ValueChanged;
            CompleteSetFilter.ValueChanged  += Property_ValueChanged;
            SearchText.ValueChanged         += Property_ValueChanged;
        }
        /// <summary>
        /// Removes the same handler that Initialize added. After this only Data assignments raise
        /// FiltersChanged.
        /// </summary>
        public void Dispose()
        {
            CategoryFilter.ValueChanged     -= Property_ValueChanged;
            SortType.ValueChanged           -= Property_ValueChanged;
            SortOrder.ValueChanged          -= Property_ValueChanged;
            CompleteSetFilter.ValueChanged  -= Property_ValueChanged;
            SearchText.ValueChanged         -= Property_ValueChanged;
        }
    }
}
