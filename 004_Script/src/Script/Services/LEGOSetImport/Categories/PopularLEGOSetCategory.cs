/*
 * A set category that lists popular sets from their own endpoint and reuses the base class's
 * mapping of the response into query results.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Zenject;

namespace Script.Services.LEGOSetImport.Categories
{
    public class PopularLEGOSetCategory : DefaultLEGOSetCategory
    {
        public new class Factory : PlaceholderFactory<InitializationData, PopularLEGOSetCategory> { }
        
        public PopularLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }

        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partNotMissRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;
            var result = await SetsAPI.GetPopularLEGOSetsAsync(page, pageSize, CategoryName, param.SortType,
                param.SortOrder, partNotMissRatio, param.TextFilter);
            // This fetch checks the status code itself. Any status other than 200 throws a
            // StudioWebServiceException that carries the status and the error text, so
            // GetSetsAsync never maps a failed response.
            if ((int)result.StatusCode != 200)
            {
                throw new StudioWebServiceException("Failed to get sets.", result.StatusCode, result.ErrorText);
            }

            return result.Data;
        }
    }
}
