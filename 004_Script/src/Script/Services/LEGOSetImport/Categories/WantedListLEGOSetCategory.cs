/*
 * A set category that lists sets from the wanted-list endpoint and reuses the base class's mapping
 * into query results.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Zenject;

namespace Script.Services.LEGOSetImport.Categories
{
    public class WantedListLEGOSetCategory : DefaultLEGOSetCategory
    {
        public new class Factory : PlaceholderFactory<InitializationData, WantedListLEGOSetCategory>
        {
        }

        public WantedListLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data,
            setsAPI, suggestionServiceSettings)
        {
        }

        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            // The part ratio follows the same rule as the base category.
            var partNotMissRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;
            try
            {
                return (await SetsAPI.GetWantedLEGOSetsAsync(page, pageSize, CategoryName, param.SortType,
                    param.SortOrder, partNotMissRatio, param.TextFilter)).Data;
            }
            catch (APIException e)
            {
                // An API error with code 401 becomes an empty page (zero totals and an empty set
                // list), so the caller gets no sets instead of an exception. Other API errors
                // propagate unchanged.
                if (e.ErrorCode == 401)
                {
                    return new LEGOSetListResponseDTO(0, 0, new List<LEGOSetInfoDTO>());
                }

                throw;
            }
        }
    }
}
