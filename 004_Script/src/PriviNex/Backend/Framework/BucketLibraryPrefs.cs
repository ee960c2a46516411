/*
 * Holds two preference records that round-trip through JSON. Each record has a parameterless
 * constructor and a constructor that fills its get-only lists from a saved string with
 * PopulateObject, and ToString writes the lists back out. The favourite record adds an entry only
 * when it is absent and removes entries by value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PriviNex.Backend.Framework
{
    /// <summary>
    /// The favourite categories of the master palette: Brick (BL) and Shape (XP) categories by
    /// (index, sub-index), colour categories by colour code. Kept as JSON.
    /// </summary>
    public class BucketLibrary_FavoritePref
    {
        /// <summary>
        /// The lists are get-only, so PopulateObject fills these existing list objects instead of
        /// replacing them.
        /// </summary>
        public List<KeyValuePair<int, int>> FavoriteBucketIndexList_BL { get; } = new List<KeyValuePair<int, int>>();
        public List<KeyValuePair<int, int>> FavoriteBucketIndexList_XP { get; } = new List<KeyValuePair<int, int>>();
        public List<int> FavoriteBucketIndexList_Color { get; } = new List<int>();

        public BucketLibrary_FavoritePref() { }

        public BucketLibrary_FavoritePref(string contents)
        {
            // Null or empty contents leave every list empty, as the parameterless constructor
            // does. Malformed JSON is not caught here, so the exception from PopulateObject
            // reaches the caller.
            if (!string.IsNullOrEmpty(contents))
                JsonConvert.PopulateObject(contents, this);
        }

        /// <summary>
        /// KeyValuePair compares by both key and value, so calling AddToFavorite_BL(3, 1) twice
        /// leaves one (3, 1) entry, while (3, 2) is a separate entry.
        /// </summary>
        public void AddToFavorite_BL(int index, int subIndex) => Add(FavoriteBucketIndexList_BL, new KeyValuePair<int, int>(index, subIndex));
        public void AddToFavorite_XP(int index, int subIndex) => Add(FavoriteBucketIndexList_XP, new KeyValuePair<int, int>(index, subIndex));
        public void AddToFavorite_Color(int colorCode) => Add(FavoriteBucketIndexList_Color, colorCode);

        /// <summary>
        /// RemoveAll drops every match, including duplicates that came in through loaded JSON,
        /// which does not pass through Add. Removing an entry that is absent does nothing.
        /// </summary>
        public void RemoveToFavorite_BL(int index, int subIndex) => FavoriteBucketIndexList_BL.RemoveAll(p => p.Key == index && p.Value == subIndex);
        public void RemoveToFavorite_XP(int index, int subIndex) => FavoriteBucketIndexList_XP.RemoveAll(p => p.Key == index && p.Value == subIndex);
        public void RemoveToFavorite_Color(int colorCode) => FavoriteBucketIndexList_Color.RemoveAll(c => c == colorCode);

        private static void Add<T>(List<T> list, T item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// The user's own order of the Brick (BL) and Shape (XP) categories, by (index, sub-index).
    /// </summary>
    public class BucketLibrary_CustomOrderPref
    {
        /// <summary>
        /// The position of an entry in the list is its custom order.
        /// </summary>
        public List<KeyValuePair<int, int>> CustomOrderBuckets_BL { get; } = new List<KeyValuePair<int, int>>();
        public List<KeyValuePair<int, int>> CustomOrderBuckets_XP { get; } = new List<KeyValuePair<int, int>>();

        public BucketLibrary_CustomOrderPref() { }

        public BucketLibrary_CustomOrderPref(string contents)
        {
            if (!string.IsNullOrEmpty(contents))
                JsonConvert.PopulateObject(contents, this);
        }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
