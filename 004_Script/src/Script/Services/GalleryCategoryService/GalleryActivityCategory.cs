/*
 * Serves a gallery category tied to one event ID, fetching its models page by page through the
 * activities wrapper rather than the general gallery query. Each returned model is adapted to the
 * gallery UserModel type. When a user is logged in, the page is also passed to the gallery API's
 * liked-state update before being returned. The total count comes from the activities response,
 * not from the page size.
 */
#nullable enable

using Studio.Backend.Model;

using Cysharp.Threading.Tasks;

using Script.Backend;
using Script.DataModels;

using Studio.NorveVik;
using BLGallery = Studio.NorveVik.Models.Gallery;

using System.Collections.Generic;

namespace Script.Services.GalleryCategoryService
{
    public class GalleryActivityCategory : IGalleryCategory
    {
        public string Name { get; }

        /// <summary>
        /// The event whose models this category lists; it is set once in the constructor and sent
        /// with every page request.
        /// </summary>
        private readonly int _eventID;
        private readonly IGalleryActivitiesAPIWrapper _galleryActivitiesApi;
        private readonly IPriviNexLoginService _loginService;
        private readonly IGalleryAPI _galleryAPI;

        public GalleryActivityCategory(string name, int eventID, IGalleryActivitiesAPIWrapper galleryActivitiesApi, IPriviNexLoginService loginService, 
                                       IGalleryAPI galleryAPI)
        {
            Name = name;
            _eventID = eventID;
            _galleryActivitiesApi = galleryActivitiesApi;
            _loginService = loginService;
            _galleryAPI = galleryAPI;
        }

        public async UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param)
        {
            // Date, sort type and sort order go to the wrapper as their enum ToString names. The
            // visibility filter from the parameters is not sent here.
            GalleryModelListResponse response = await _galleryActivitiesApi.GetGalleryActivitiesEventIdModelsAsync(
                _eventID,
                page,
                pageSize,
                param.PublishDateFilter.ToString(),
                param.SortType.ToString(),
                param.SortOrder.ToString(),
                param.TextFilter
            );
            
            // ConvertAll builds a new list in the same order as response.Models, with each element
            // wrapped in an UploadedModelAdapter.
            List<BLGallery.UserModel> galleryActivityModels = response.Models.ConvertAll(x => (BLGallery.UserModel)new UploadedModelAdapter(x));

            // Guests skip the liked-state call entirely and get the adapted models back as they
            // are.
            if (_loginService.IsLoggedIn)
            {
                // The page is wrapped in a UserModelList starting at index 0. Its TotalCount is
                // this page's length, for example 20 models gives 20, not the server's total.
                BLGallery.UserModelList wrappedUserModelList = new()
                {
                    StartIndex = 0,
                    TotalCount = galleryActivityModels.Count,
                    Models = galleryActivityModels.ToArray(),
                };

                // Awaited before returning, so whatever this call does to the models' liked state
                // finishes before the caller receives them.
                await _galleryAPI.UpdateModelsLoggedInUserLikedAsync(wrappedUserModelList);
            }

            return new GalleryModelQueryResult { Results = galleryActivityModels, TotalResults = response.TotalCount };
        }
    }
}
