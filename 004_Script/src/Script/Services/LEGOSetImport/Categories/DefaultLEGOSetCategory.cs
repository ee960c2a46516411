/*
 * A browsable category of sets that pages through the sets API and maps each returned set to a
 * query result item. It is built from InitializationData (a display name, the category name sent
 * to the API, and a login flag) together with the API and the settings, usually through the nested
 * Zenject factory. GetSetsAsync calls the virtual GetSetsInternalAsync and then maps the DTO it
 * gets back. Subclasses override only that fetch, to call a different endpoint or handle errors,
 * and reuse the mapping.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Zenject;

namespace Script.Services.LEGOSetImport.Categories
{
    public class DefaultLEGOSetCategory : ILEGOSetCategory
    {
        /// <summary>
        /// Value equality over all three fields, so two payloads with the same name, category name
        /// and login flag compare and hash as equal.
        /// </summary>
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public string CategoryName { get; set; }
            public bool RequiresLogin { get; set; }

            public InitializationData(string name, string categoryName, bool requiresLogin)
            {
                Name = name;
                CategoryName = categoryName;
                RequiresLogin = requiresLogin;
            }

            public bool Equals(InitializationData other)
            {
                return Name == other.Name && CategoryName == other.CategoryName && RequiresLogin == other.RequiresLogin;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, CategoryName, RequiresLogin);
            }
        }
        
        public class Factory : PlaceholderFactory<InitializationData, DefaultLEGOSetCategory>
        {
        }
        
        /// <summary>
        /// These are protected so that subclasses can call other endpoints with the same API,
        /// settings and category name.
        /// </summary>
        protected readonly ILEGOSetsAPI SetsAPI;
        protected readonly ILEGOSetSuggestionServiceSettings Settings;
        protected readonly string CategoryName;
        
        public string Name { get; }
        public bool RequiresLogin { get; }
        
        public DefaultLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI,
            ILEGOSetSuggestionServiceSettings suggestionServiceSettings)
        {
            Name = data.Name;
            RequiresLogin = data.RequiresLogin;
            CategoryName = data.CategoryName;
            SetsAPI = setsAPI;
            Settings = suggestionServiceSettings;
        }
        
        protected virtual async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            // When the complete filter is on, the minimum part-not-missing ratio from settings is
            // sent; otherwise 0 is sent. Only the response's Data payload is returned.
            var partNotMissRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0; 
            return (await SetsAPI.GetLEGOSetsAsync(page, pageSize, CategoryName, param.SortType,
                param.SortOrder, partNotMissRatio, param.TextFilter)).Data;
        }
        
        public async UniTask<LEGOSetQueryResult> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var response = await GetSetsInternalAsync(page, pageSize, param);
            
            var sets = response.Sets;
            var results = new System.Collections.Generic.List<LEGOSetQueryResultItem>();
            foreach (var set in sets)
            {
                // CategoryName holds the main category that LEGOSetUtility derives from the full
                // category, while FullCategoryName keeps the raw value from the response.
                results.Add(new LEGOSetQueryResultItem
                {
                    SetNumber = set.SetNumber,
                    SetName = set.SetName,
                    CategoryName = LEGOSetUtility.ToMainCategory(set.CategoryName),
                    FullCategoryName = set.CategoryName,
                    ReleaseYear = set.ReleaseYear,
                    PartCount = set.PartCount,
                    LotCount = set.LotCount,
                });
            }
            
            // TotalResults comes from the response's TotalCount, so it can differ from the number
            // of items in this page.
            return new LEGOSetQueryResult
            {
                TotalResults = response.TotalCount,
                Results = results
            };
        }
    }
}
