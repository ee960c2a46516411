/*
 * Provides gallery categories: eleven fixed ones built in the constructor, one per category
 * filter, and a list of activity categories loaded from the server. Initialize starts that load
 * without waiting for it and stores the task, which WaitUntilInitializedAsync hands to callers who
 * need the list filled. Dispose cancels the load through the shared token source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Script.Backend;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.Backend.Model;
using Cysharp.Threading.Tasks;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Script.Services.GalleryCategoryService
{
    public class GalleryCategoryService : IGalleryCategoryService, IInitializable, IDisposable
    {
        /// <summary>
        /// Read-only view over the live list, which stays empty until the load finishes and is then
        /// filled in place.
        /// </summary>
        public IReadOnlyList<IGalleryCategory> ActivityCategories => _activityCategories;

        public IGalleryCategory StaffPicksCategory { get; private set; }
        public IGalleryCategory PopularCategory { get; private set; }
        public IGalleryCategory SpaceCategory { get; private set; }
        public IGalleryCategory BuildingCategory { get; private set; }
        public IGalleryCategory AnimalCategory { get; private set; }
        public IGalleryCategory SeasonalCategory { get; private set; }
        public IGalleryCategory VehiclesCategory { get; private set; }
        public IGalleryCategory MechaCategory { get; private set; }
        public IGalleryCategory CharacterCategory { get; private set; }
        public IGalleryCategory LifeCategory { get; private set; }
        public IGalleryCategory MiscCategory { get; private set; }

        /// <summary>
        /// Cancelled and disposed in Dispose; its token is passed to the load started in
        /// Initialize.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new CancellationTokenSource();

        private readonly IGalleryActivitiesAPIWrapper _galleryActivitiesAPI;
        
        private readonly List<IGalleryCategory> _activityCategories = new List<IGalleryCategory>();
        
        private readonly IPriviNexLoginService _loginService;
        
        private readonly IGalleryAPI _galleryAPI;
        
        private Task _initializationCompleted;

        public GalleryCategoryService(IGalleryActivitiesAPIWrapper galleryActivitiesAPI, IGalleryAPI galleryAPI, IPriviNexLoginService loginService)
        {
            _galleryActivitiesAPI = galleryActivitiesAPI;
            _loginService = loginService;
            _galleryAPI = galleryAPI;
            
            //Setup static categories
            StaffPicksCategory = new DefaultGalleryCategory(CategoryFilter.StaffPicks, galleryAPI);
            PopularCategory = new DefaultGalleryCategory(CategoryFilter.Popular, galleryAPI);
            SpaceCategory = new DefaultGalleryCategory(CategoryFilter.Space, galleryAPI);
            BuildingCategory = new DefaultGalleryCategory(CategoryFilter.Building, galleryAPI);
            AnimalCategory = new DefaultGalleryCategory(CategoryFilter.Animal, galleryAPI);
            SeasonalCategory = new DefaultGalleryCategory(CategoryFilter.Seasonal, galleryAPI);
            VehiclesCategory = new DefaultGalleryCategory(CategoryFilter.Vehicle, galleryAPI);
            MechaCategory = new DefaultGalleryCategory(CategoryFilter.Mecha, galleryAPI);
            CharacterCategory = new DefaultGalleryCategory(CategoryFilter.Character, galleryAPI);
            LifeCategory = new DefaultGalleryCategory(CategoryFilter.Life, galleryAPI);
            MiscCategory = new DefaultGalleryCategory(CategoryFilter.Misc, galleryAPI);
        }
        
        public void Initialize()
        {
            // The task is stored, not awaited, so a cancellation raised during the load surfaces
            // only on this task.
            _initializationCompleted = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
        }

        public void Dispose()
        {
            _shutdownCancellationTokenSource.Cancel();
            _shutdownCancellationTokenSource.Dispose();
        }

        public UniTask WaitUntilInitializedAsync()
        {
            // Returns the task created in Initialize, wrapped as a UniTask.
            return _initializationCompleted.AsUniTask();
        }

        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            GalleryActivityListResponse response = null;
            try
            {
                await _galleryActivitiesAPI.WaitUntilInitializedAsync();
                response = await _galleryActivitiesAPI.GetGalleryActivitiesAsync(cancellationToken);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            // Errors from the request are already logged above, but a shutdown that cancelled the
            // token still stops here. It throws OperationCanceledException, which leaves the task
            // cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            // A null response from a failed request makes the nullable count comparison false, as
            // does an empty activity list, and either way the activity list stays empty.
            if (!(response?.Activities.Count > 0))
            {
                return;
            }

            List<GalleryActivity> activities = response.Activities;
            // Walks from last to first, so categories are added in the reverse of the server's
            // order: activities A, B, C become C, B, A.
            for (int i = activities.Count - 1; i >= 0; --i)
            {
                //Create categories
                GalleryActivityCategory galleryActivityCategory = 
                    new GalleryActivityCategory(activities[i].Name, activities[i].EventId, _galleryActivitiesAPI, _loginService, _galleryAPI);
                _activityCategories.Add(galleryActivityCategory);
            }
        }
    }
}
