/*
 * A set category that lists sets from the user's collection endpoint instead of the general one.
 * It reuses the base class's mapping in GetSetsAsync.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Zenject;

namespace Script.Services.LEGOSetImport.Categories
{
    public class MyCollectionLEGOSetCategory : DefaultLEGOSetCategory
    {
        public new class Factory : PlaceholderFactory<InitializationData, MyCollectionLEGOSetCategory> { }
        
        public MyCollectionLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }
        
        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partNotMissRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;
            try
            {
                return (await SetsAPI.GetCollectionLEGOSetsAsync(page, pageSize, CategoryName, param.SortType,
                    param.SortOrder, partNotMissRatio, param.TextFilter)).Data;
            }
            catch (APIException e)
            {
                // An API error with code 401 becomes an empty page with zero totals, so the caller
                // gets no sets instead of an exception. Any other API error is rethrown unchanged.
                if (e.ErrorCode == 401)
                {
                    return new LEGOSetListResponseDTO(0, 0, new System.Collections.Generic.List<LEGOSetInfoDTO>());
                }

                throw;
            }
        }
    }
}
