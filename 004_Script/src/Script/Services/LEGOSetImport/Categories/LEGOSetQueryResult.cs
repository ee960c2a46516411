/*
 * Value types describing a set query: per-set number, name, categories, release year and part and
 * lot counts, plus a total count and a read-only list of items.
 */
using System.Collections.Generic;

namespace Script.Services.LEGOSetImport.Categories
{
	public struct LEGOSetQueryResultItem
	{
		public string SetNumber;
		public string SetName;
		public string CategoryName;
		public string FullCategoryName;
		public int ReleaseYear;
		public int PartCount;
		public int LotCount;
	}

	public struct LEGOSetQueryResult
	{
		public int TotalResults;
		public IReadOnlyList<LEGOSetQueryResultItem> Results;
	}
}
