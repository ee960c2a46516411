/*
 * Contract for one replacement row, which exposes the selected replacement as an observable. Each
 * row is initialized from data that pairs a missing part with its current choice and the parts
 * that can be picked.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter;

public interface IReplacementItemViewComponent : IDataViewComponent<IReplacementItemViewComponent.InitializationData>
{
    IObservableValue<PartItemData?> SelectedReplacement { get; }

    public struct InitializationData : IEquatable<InitializationData>
    {
        public PartItemData MissingPart { get; set; }
        public PartItemData? ReplacementPart { get; set; }
        public PartItemData[] SuggestedReplacements { get; set; }
        public PartItemData[] AllCustomParts { get; set; }

        /// <summary>
        /// Arrays are compared element by element with SequenceEqual, so values built with separate
        /// but matching arrays are equal. SequenceEqual throws if either array is null.
        /// </summary>
        public bool Equals(InitializationData other) =>
            MissingPart.Equals(other.MissingPart)
            && ReplacementPart.Equals(other.ReplacementPart)
            && SuggestedReplacements.SequenceEqual(other.SuggestedReplacements)
            && AllCustomParts.SequenceEqual(other.AllCustomParts);
        
        public override bool Equals(object? obj) => obj is InitializationData other && Equals(other);

        public override int GetHashCode() => 
            HashCode.Combine(MissingPart, ReplacementPart, SuggestedReplacements, AllCustomParts);

        /// <summary>
        /// Serializes the whole struct to JSON, so the text shows both parts and every array entry.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
