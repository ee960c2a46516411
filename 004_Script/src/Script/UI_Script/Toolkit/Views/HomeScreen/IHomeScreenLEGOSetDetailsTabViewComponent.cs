/*
 * Describes a set-details tab. It exposes an image slide show, a list of instruction links, a
 * virtual part list, two import events, and a Data property that holds the set's facts as a value
 * struct. The struct compares and hashes field by field and prints itself as JSON, so two
 * instances with equal contents count as the same value.
 */
using System;
using HashCode = System.HashCode;
using Newtonsoft.Json;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
	public interface IHomeScreenLEGOSetDetailsTabViewComponent
	{
		public ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
		public IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
		public IVirtualListViewComponent<ILEGOSetPartListItemViewComponent> PartList { get; }	
		public IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData Data { get; set; }

		public event Action ImportAsPartsButtonClicked;
		public event Action ImportAsPaletteButtonClicked;

		public struct InitializationData : IEquatable<IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData>
		{
			public string Name { get; set; }
			public string SetNumber { get; set; }
			public int YearReleased { get; set; }
			public float WeightInGrams { get; set; }
			/// <summary>
			/// Left out of the JSON, so ToString output omits the dimensions even though Equals and
			/// GetHashCode include them.
			/// </summary>
			[JsonIgnore]
			public Vector3 DimensionsInCm { get; set; }
			public int SetCount { get; set; }
			public int PartCount { get; set; }
			public int MinifigureCount { get; set; }
			public int TotalLotCount { get; set; }
			public int LotCountNotInStudio { get; set; }
			public bool EnableImport { get; set; }
			/// <summary>
			/// Strings compare by content, so two null names are equal. WeightInGrams is compared
			/// with exact float equality.
			/// </summary>
			public bool Equals(IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData other)
			{
				return
					Name == other.Name && 
					SetNumber == other.SetNumber && 
					YearReleased == other.YearReleased && 
					WeightInGrams == other.WeightInGrams && 
					DimensionsInCm == other.DimensionsInCm && 
					SetCount == other.SetCount && 
					PartCount == other.PartCount && 
					MinifigureCount == other.MinifigureCount && 
					TotalLotCount == other.TotalLotCount && 
					LotCountNotInStudio == other.LotCountNotInStudio && 
					EnableImport == other.EnableImport;
			}

			public override bool Equals(object obj)
            {
                // A null or any other type yields false; only a boxed InitializationData reaches
                // the field comparison.
                if (obj?.GetType() != typeof(IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData)) return false;
                var other = (IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData)obj;
                return Equals(other);
            }

			/// <summary>
			/// Hashes the same fields that Equals compares, in the same order.
			/// </summary>
			public override int GetHashCode()
			{
				HashCode hashCode = new HashCode();
				hashCode.Add(Name);
				hashCode.Add(SetNumber);
				hashCode.Add(YearReleased);
				hashCode.Add(WeightInGrams);
				hashCode.Add(DimensionsInCm);
				hashCode.Add(SetCount);
				hashCode.Add(PartCount);
				hashCode.Add(MinifigureCount);
				hashCode.Add(TotalLotCount);
				hashCode.Add(LotCountNotInStudio);
				hashCode.Add(EnableImport);
				return hashCode.ToHashCode();
			}
			
			/// <summary>
			/// Uses Json.NET with default settings, so properties appear by name and DimensionsInCm
			/// is skipped.
			/// </summary>
			public override string ToString() => JsonConvert.SerializeObject(this);
		}
	}
}
