/*
 * A mutable value type bundling part-out options: a handling mode each for minifigures, sets,
 * missing parts and sprue parts, a counterpart mode, and switches for alternate items, extra parts
 * and stickers.
 */
using UnityEngine;

namespace Script.Services.LEGOSetImport
{
    public struct LEGOSetPartOutOptions
    {
        public LEGOSetPartOutHandling MinifigHandling { get; set; }
        public LEGOSetPartOutHandling SetHandling { get; set; }
        public LEGOSetPartOutHandling MissingPartsHandling { get; set; }
        public LEGOSetPartOutHandling SpruePartHandling { get; set; }
        public bool IncludeAlternateItems { get; set; }
        public LEGOSetCounterpartHandling CounterpartHandling { get; set; }
        public bool IncludeExtraParts { get; set; }
        public bool IncludeStickers { get; set; }
    }
}
