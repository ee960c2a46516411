/*
 * Plain value type grouping a palette name, file path, capacity, sorting mode and fourteen boolean
 * flags as settable properties. Because it is a struct, a default instance has every flag false,
 * Capacity 0, null strings and BrickSortingType Default.
 */
namespace Script.Bucket
{
	public struct BrickPaletteInitializationData
	{
		/// <summary>
		/// Backed by int, so Default is 0 and ByColor is 1.
		/// </summary>
		public enum BrickSortingT: int
		{
			Default,
			ByColor
		}

        public string PaletteName { get; set; }
		public bool   EnableBrickColors                  { get; set; }
		public bool   EnableBrickCounting                { get; set; }
		public bool   EnableGrouping                     { get; set; }
		public bool   ForceToIgnoreDecorationFilter      { get; set; }
		public bool   IsCategory                         { get; set; }
		public bool   IsMetaCategory                     { get; set; }
		public bool   IsForCustomBricks                  { get; set; }
		public bool   IsTheMainPalette                   { get; set; }
		public bool   IsAContestPalette                  { get; set; }
		public bool   IsMyCollectionPalette              { get; set; }
		public bool   IsCustomPalette                    { get; set; }
		public bool   ForceToIgnoreSorting               { get; set; }
		public bool   ForceToSetLoaded                   { get; set; }
		public bool   ForceToSetModified                 { get; set; }
		public int    Capacity                           { get; set; }
		public string PaletteFilePath                    { get; set; }
		public BrickSortingT BrickSortingType            { get; set; }
	}
}
