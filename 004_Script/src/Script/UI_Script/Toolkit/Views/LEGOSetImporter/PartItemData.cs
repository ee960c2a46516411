/*
 * Value type that describes one part for the replacement UI: its LDraw file and preview colors,
 * ID, description, image and catalog links, and whether it is a custom part. Equality and the hash
 * use all eight properties, so two values are equal only when every one matches. The two static
 * values act as sentinels that callers can recognize by equality.
 */
using System;
using Newtonsoft.Json;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public struct PartItemData : IEquatable<PartItemData>
    {
        public string? LDrawFileName { get; set; }
        public int LDrawColorCodeForPreview { get; set; }
        public int BLColorCodeForPreview { get; set; }
        public string? ID { get; set; }
        public string? Description { get; set; }
        public string? ImageURL { get; set; }
        public string? CatalogURL { get; set; }
        public bool IsCustomPart { get; set; }
        /// <summary>
        /// Sentinel for choosing not to replace. ImageURL and CatalogURL are left null and both
        /// color codes stay 0.
        /// </summary>
        public static readonly PartItemData SkipReplacingPart = new()
            { ID = "Skip", LDrawFileName = "Skip", Description = "Skip. Don't substitute.", CatalogURL = null, IsCustomPart = false};
        
        /// <summary>
        /// Sentinel for a part with no suggestions. Unlike the skip value, its URLs are empty
        /// strings, so the two differ even apart from their IDs.
        /// </summary>
        public static readonly PartItemData NoSuggestedReplacementData = new()
            { ID = "No suggestions", LDrawFileName = "No suggestions", Description = "None available.", CatalogURL = "", ImageURL = "", IsCustomPart = false};

        public bool Equals(PartItemData other) => 
            LDrawFileName == other.LDrawFileName
            && LDrawColorCodeForPreview == other.LDrawColorCodeForPreview 
            && BLColorCodeForPreview == other.BLColorCodeForPreview 
            && ID == other.ID 
            && Description == other.Description 
            && CatalogURL == other.CatalogURL
            && ImageURL == other.ImageURL
            && IsCustomPart == other.IsCustomPart;
            

        public override bool Equals(object? obj) => obj is PartItemData other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(LDrawFileName, LDrawColorCodeForPreview, BLColorCodeForPreview, ID, Description, CatalogURL, ImageURL, IsCustomPart);
    }
}
