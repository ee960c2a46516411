/*
 * Serves one gallery category that is fixed by a CategoryFilter. Each page request goes to the
 * gallery API with the caller's sort, date, visibility and text filters plus this category's
 * filter. The keyed response is then reduced to one page of models and a total count.
 */
#nullable enable

using Cysharp.Threading.Tasks;

using Script.Preference;

using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;

using System.Collections.Generic;
using System.Linq;

namespace Script.Services.GalleryCategoryService
{
    public class DefaultGalleryCategory : IGalleryCategory
    {
        public string Name { get; }

        private readonly CategoryFilter _categoryFilter;
        private readonly IGalleryAPI _galleryAPI;

        public DefaultGalleryCategory(CategoryFilter categoryFilter, IGalleryAPI galleryAPI)
        {
            // The category's label is the filter's display name, so two instances built from the
            // same filter show the same name.
            Name = categoryFilter.GetDisplayName();
            _categoryFilter = categoryFilter;
            _galleryAPI = galleryAPI;
        }
        
        public async UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param)
        {
            // Only the requested page is asked for, so the list holds one page number.
            var result = await _galleryAPI.GetModelListAsync(new List<int>{ page },
                                                             pageSize,
                                                             param.SortType,
                                                             param.SortOrder,
                                                             param.PublishDateFilter,
                                                             param.VisibilityFilter,
                                                             _categoryFilter,
                                                             param.TextFilter);

            // The response is keyed by page number: Results reads the entry for the requested
            // page, and TotalResults reads TotalCount from the first entry. A null response gives
            // null Results and 0, and an empty one gives 0 for the total.
            return new GalleryModelQueryResult { Results = result?[page].Models, TotalResults = result?.Count > 0 ? result.First().Value.TotalCount : 0 };
        }
    }
}
