/*
 * Downloads the featured items JSON from the path in the settings, deserializes it and keeps only
 * the items that should be shown. Default items always pass, Once items pass until their name is
 * marked dismissed in preferences, and any other mode follows the survey config's
 * invitation-banner flag. A failed request or an empty response yields an empty list; failures are
 * logged unless the request was cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Patcher;
using Script.Preference;
using UnityEngine;
using Zenject;

namespace Script.Services.FeaturedItems
{
    public class FeaturedItemService : IFeaturedItemService
    {
        /// <summary>
        /// Scratch list shared by every call and instance; each call clears it first and returns a
        /// copy made with ToArray.
        /// </summary>
        private static readonly List<FeaturedItem> s_TempItems = new List<FeaturedItem>();
        
        private readonly IDismissedFeaturedItemPreferences _dismissedFeaturedItemPreferences;
        private readonly INetworkRepository _networkRepository;
        private readonly NPSSurveyConfig _npsSurveyConfig;
        private readonly FeaturedItemServiceSettings _settings;

        /// <summary>
        /// The injected constructor takes the full Preferences and passes only its NPSConfig to the
        /// public constructor, which can also be called directly with a config.
        /// </summary>
        [Inject]
        private FeaturedItemService(IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences, 
            INetworkRepository networkRepository, Preferences preferences, FeaturedItemServiceSettings settings) 
            : this(dismissedFeaturedItemPreferences, networkRepository, preferences.NPSConfig, settings) { }

        public FeaturedItemService(IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences, 
            INetworkRepository networkRepository, NPSSurveyConfig npsSurveyConfig, FeaturedItemServiceSettings settings)
        {
            _dismissedFeaturedItemPreferences = dismissedFeaturedItemPreferences;
            _networkRepository = networkRepository;
            _npsSurveyConfig = npsSurveyConfig;
            _settings = settings;
        }

        public async UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken)
        {
            string jsonString;
            try
            {
                jsonString = await _networkRepository.GetStringFromServerAsync(_settings.FeaturedItemDataFilePath, cancellationToken, 3);
            }
            catch (Exception e)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    Debug.LogError("Failed to get Featured Items data from the server.");
                    Debug.LogException(e);
                }

                // Any failure falls through to the empty-string check below and returns an empty
                // list.
                jsonString = string.Empty;
            }

            if (string.IsNullOrEmpty(jsonString))
            {
                return Array.Empty<FeaturedItem>();
            }

            FeaturedItemList items = JsonConvert.DeserializeObject<FeaturedItemList>(jsonString);
            
            s_TempItems.Clear();
            
            foreach (FeaturedItem item in items.FeaturedItems)
            {
                if (ShouldDisplayItem(item))
                {
                    s_TempItems.Add(item);
                }
            }
            
            return s_TempItems.ToArray();
        }

        private bool ShouldDisplayItem(in FeaturedItem featuredItem)
        {
            if (featuredItem.DisplayMode == FeaturedItemDisplayMode.Default)
            {
                return true;
            }
            if (featuredItem.DisplayMode == FeaturedItemDisplayMode.Once)
            {
                // The item's Name is the key used to look up its dismissal.
                return !_dismissedFeaturedItemPreferences.IsDismissed(featuredItem.Name);
            }

            // Any display mode other than Default or Once depends on the survey banner setting.
            return _npsSurveyConfig.IsShowInvitationBanner;
        }
    }
}
