/*
 * Turns CategoryFilter enum values into fixed English labels for display. The labels are public
 * constants, so other code can use the same strings without calling the extension.
 */
using Studio.NorveVik.Enums.Gallery;

namespace Script.Preference
{
    public static class GalleryCategoryFilterExtension
    {
        public const string CategoryFilterStaffPicksDisplayName = "Staff Picks";
        public const string CategoryFilterPopularDisplayName = "Popular";
        public const string CategoryFilterVehicleDisplayName = "Vehicle";
        public const string CategoryFilterSpaceDisplayName = "Space";
        public const string CategoryFilterMechaDisplayName = "Mecha";
        public const string CategoryFilterBuildingDisplayName = "Building";
        public const string CategoryFilterAnimalDisplayName = "Animal";
        public const string CategoryFilterCharacterDisplayName = "Character";
        public const string CategoryFilterSeasonalDisplayName = "Seasonal";
        public const string CategoryFilterLifeDisplayName = "Life";
        public const string CategoryFilterMiscDisplayName = "Misc";
        
        /// <summary>
        /// Example: CategoryFilter.StaffPicks.GetDisplayName() returns "Staff Picks", and
        /// CategoryFilter.Invalid returns "INVALID".
        /// </summary>
        public static string GetDisplayName(this CategoryFilter categoryFilter)
        {
            // An enum value with no arm here, such as an integer cast to CategoryFilter, yields an
            // empty string instead of throwing. A new enum member therefore needs its own arm, or
            // it will display as blank.
            return categoryFilter switch
            {
                CategoryFilter.Misc => CategoryFilterMiscDisplayName,
                CategoryFilter.Popular => CategoryFilterPopularDisplayName,
                CategoryFilter.StaffPicks => CategoryFilterStaffPicksDisplayName,
                CategoryFilter.Vehicle => CategoryFilterVehicleDisplayName,
                CategoryFilter.Space => CategoryFilterSpaceDisplayName,
                CategoryFilter.Mecha => CategoryFilterMechaDisplayName,
                CategoryFilter.Building => CategoryFilterBuildingDisplayName,
                CategoryFilter.Animal => CategoryFilterAnimalDisplayName,
                CategoryFilter.Character => CategoryFilterCharacterDisplayName,
                CategoryFilter.Seasonal => CategoryFilterSeasonalDisplayName,
                CategoryFilter.Life => CategoryFilterLifeDisplayName,
                CategoryFilter.Invalid => "INVALID",
                _ => string.Empty
            };
        }
    }
}
