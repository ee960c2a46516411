/*
 * Declares paged gallery queries and a service that holds the gallery categories. Each
 * IGalleryCategory has a name and answers a page and page-size request with user models plus a
 * total count. IGalleryCategoryService exposes a list of activity categories alongside fixed
 * topical ones.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Gallery;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// Pairs one query's returned models with a TotalResults count; GetModelsAsync receives page
    /// and pageSize to choose what is returned.
    /// </summary>
    public struct GalleryModelQueryResult
    {
        public int TotalResults;
        public IReadOnlyList<UserModel> Results;
    }

    public interface IGalleryCategory
    {
        string Name { get; }

        UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param);
    }

    public interface IGalleryCategoryService
    {
        IReadOnlyList<IGalleryCategory> ActivityCategories { get; }
        IGalleryCategory StaffPicksCategory { get; }
        IGalleryCategory PopularCategory { get; }
        IGalleryCategory SpaceCategory { get; }
        IGalleryCategory BuildingCategory { get; }
        IGalleryCategory AnimalCategory { get; }
        IGalleryCategory SeasonalCategory { get; }
        IGalleryCategory VehiclesCategory { get; }
        IGalleryCategory MechaCategory { get; }
        IGalleryCategory CharacterCategory { get; }
        IGalleryCategory LifeCategory { get; }
        IGalleryCategory MiscCategory { get; }

        /// <summary>
        /// Completes when the service finishes its initialization.
        /// </summary>
        UniTask WaitUntilInitializedAsync();
    }
}
