/*
 * Holds one set's identifier, preview image, name and release year, with its parts as a SubsetList
 * array.
 */
using System;
using Newtonsoft.Json;
using Object = System.Object;

namespace Studio.NorveVik.Models.Affiliate
{
    public class Subset {
        public string Id { get; set; }
        public string PreviewImage { get; set; }
        public string Name { get; set; }
        public int ReleaseYear { get; set; }
        public SubsetList[] Parts { get; set; }
    }
}
