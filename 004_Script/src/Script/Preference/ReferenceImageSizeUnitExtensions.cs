/*
 * Gives each ReferenceImageSizeUnit a short label and a scale factor. Both methods throw for
 * values not listed.
 */
using System;

namespace Script.Preference
{
    public static class ReferenceImageSizeUnitExtensions
    {
        /// <summary>
        /// Example: ReferenceImageSizeUnit.Inches.UnitString() returns "In".
        /// </summary>
        public static string UnitString(this ReferenceImageSizeUnit unit)
        {
            return unit switch
            {
                ReferenceImageSizeUnit.Studs => "Stud",
                ReferenceImageSizeUnit.Inches => "In",
                ReferenceImageSizeUnit.Millimeters => "mm",
                ReferenceImageSizeUnit.Centimeters => "cm",
                ReferenceImageSizeUnit.LDrawUnits => "LDU",
                _ => throw new ArgumentOutOfRangeException(nameof (unit), unit, null)
            };
        }

        /// <summary>
        /// Factors are counted in LDraw units, with LDrawUnits as 1. Example: 3 centimetres gives 3
        /// × 25 = 75, and 2 studs gives 2 × 20 = 40.
        /// </summary>
        public static float UnitMultiplier(this ReferenceImageSizeUnit unit)
        {
            return unit switch
            {
                ReferenceImageSizeUnit.Studs => 20,
                ReferenceImageSizeUnit.Inches => 64,
                ReferenceImageSizeUnit.Centimeters => 25,
                ReferenceImageSizeUnit.Millimeters => 2.5f,
                ReferenceImageSizeUnit.LDrawUnits => 1,
                _ => throw new ArgumentOutOfRangeException(nameof (unit), unit, null)
            };
        }
    }
}
