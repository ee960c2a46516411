/*
 * Dependencies arrive through the injected Init method, which also creates the cancellation
 * source. Initialize then subscribes to login and home-screen signals and restores whether the
 * introduction dialog is still pending. On login, a blank palette is created and an update starts:
 * the remote parts list is fetched and compared with the cached list. Only when it differs is the
 * palette rebuilt, from items that map to an LDraw part and color. On logout the cached palette
 * file and list are dropped, and Dispose cancels pending work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Studio.NorveVik;
using Studio.NorveVik.Models.MyCollection;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.PriviNex.Analytics;
using Script.Services.Mapping;
using Script.StudioZenject;
using Script.StudioZenject.Signals;
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    /// <summary>
    /// Keeps the My Collection building palette in step with the logged-in user's PriviNex
    /// collection. It also shows a one-time introduction dialog and offers to remove the palette on
    /// sign-out.
    /// </summary>
    public class MyCollectionPaletteService : IMyCollectionPaletteService, IInitializable, IDisposable
    {
        private const string PlayerPrefKeyName = "MyCollectionPaletteServiceConfig";
        
        private MyCollectionAPI _myCollectionAPI;
        private PaletteDataBase _paletteDataBase;
        private ColorLibrary _colorLibrary;
        private IPriviNexLoginService _priviNexLoginService;
        private YesNoLearnMoreDialog_Factory _yesNoLearnMoreDialogFactory;
        private YesNoDialogStyle2_Factory _yesNoDialogStyle2Factory;
        private Preferences _preferences;
        private SignalBus _signalBus;
        private OverlayShadowPanelRoot _overlayShadowPanelRoot;
        private IStudioAnalyticsService _studioAnalyticsService;
        private IPartInfoMapper _partIdInfoMapper;
        /// <summary>
        /// Opened in the browser from the introduction dialog's Learn More link.
        /// </summary>
        private string _myCollectionLearnMoreURL;
        
        /// <summary>
        /// Last fetched collection, null when logged out or never fetched; comparisons and palette
        /// rebuilds read from it.
        /// </summary>
        private List<MyCollectionItem> _cachedMyPartsInfo;

        /// <summary>
        /// Created in Init and cancelled in Dispose; it is checked between steps rather than passed
        /// to the fetch.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Raised after every successful fetch, whether or not the contents changed.
        /// </summary>
        public event Action MyCollectionSynced;
        
        private static readonly YesNoDialogInitializationData k_informingDialogData =
            new YesNoDialogInitializationData()
            {
                Text =
                    "Studio now offers to sync PriviNex's My Collection Parts palette. Do you want to start building with your collection?",
                Title = "Connecting My Collection Parts Palette",
                YesText = "Display the palette",
                NoText = "Later",
                CenterAlign = false,
                PanelForOverlay = PanelForOverlayT.PanelForOverlay,
                SpaceY = 2
            };
        
        private static readonly YesNoDialogInitializationData k_removeMyCollectionPaletteDialogData =
            new YesNoDialogInitializationData()
            {
                Text =
                    "My Collection Parts palette contains your inventory information that you might not wish to keep on a public or shared computer. Do you want to remove the palette after sign out?",
                Title = "Remove My Collection Parts Palette",
                YesText = "Remove",
                NoText = "Keep",
                CenterAlign = false,
                PanelForOverlay = PanelForOverlayT.PanelForOverlay,
                SpaceY = 2
            };

        /// <summary>
        /// True until the introduction dialog has been shown once; saved to PlayerPrefs when it
        /// flips.
        /// </summary>
        private bool _showInformingDialog = true;

        private MyCollectionPaletteService(string myCollectionLearnMoreURL)
        {
            _myCollectionLearnMoreURL = myCollectionLearnMoreURL;
        }

        private async UniTask<bool> CheckMyCollectionUpdatedAsync()
        {
            if (!_priviNexLoginService.IsLoggedIn)
                return false;
            if (_cancellationTokenSource.IsCancellationRequested)
                return false;
            
            var myPartsInfo = await _myCollectionAPI.GetMyPartsAsync();
            // Login is checked again after the await because the user may have signed out while
            // the fetch was running.
            if (myPartsInfo == null || !_priviNexLoginService.IsLoggedIn)
            {
                return false;
            }

            // A null cache compares as changed, so the first fetch after login always rebuilds,
            // even when the list is empty. Equal counts are then compared pairwise by
            // InventoryItemID and UpdateTime at each index, so a reordered but otherwise identical
            // list also counts as changed.
            bool containChanged = _cachedMyPartsInfo?.Count != myPartsInfo.Count;
            if (!containChanged)
            {
                for (int i = 0; i < myPartsInfo.Count; i++)
                {
                    if (!IsTheSame(myPartsInfo[i], _cachedMyPartsInfo[i]))
                    {
                        containChanged = true;
                        break;
                    }
                }
            }

            // The cache is replaced only on change, keeping the old list object when nothing
            // differs.
            if (containChanged)
                _cachedMyPartsInfo = myPartsInfo;
            
            MyCollectionSynced?.Invoke();
            
            return containChanged;
        }

        private bool IsTheSame(MyCollectionItem partInfoX, MyCollectionItem partInfoY)
        {
            return partInfoX.InventoryItemID == partInfoY.InventoryItemID && partInfoX.UpdateTime == partInfoY.UpdateTime;
        }

        /// <summary>
        /// Returns false when nothing changed, when logged out or when cancelled; the palette is
        /// rewritten only when this returns true.
        /// </summary>
        public async UniTask<bool> UpdatePaletteAsync()
        {
            if (!await CheckMyCollectionUpdatedAsync())
                return false;
            if (_cancellationTokenSource.IsCancellationRequested)
                return false;
            
            var bucketItems = new List<BucketItem>();
            int partCountForBLAvailability = 0;
            foreach (var myCollectionItem in _cachedMyPartsInfo)
            {
                // Items with no mapping are skipped; a BL color with no LDraw equivalent comes
                // back negative and is skipped too.
                var mappedPartInfo = _partIdInfoMapper.GetFirstMappingInfoFromBLItemNo(myCollectionItem.ItemNumber);
                if (mappedPartInfo != null)
                {
                    var colorCode = _colorLibrary.GetLDrawColorCodeFromBLId(myCollectionItem.Color);
                    if (colorCode < 0)
                    {
                        // Color not available in scope of LDraw
                        continue;
                    }

                    // Example: an item with Quantity 4 and a mapped color produces one bucket item
                    // named by its BL item number, loading the mapped LDraw file, with qty 4.
                    var bucketItem = new BucketItem();
                    bucketItem.ColorCode = colorCode;
                    bucketItem.Description = mappedPartInfo.description;
                    bucketItem.ModelName = myCollectionItem.ItemNumber;
                    bucketItem.ModelFileName = mappedPartInfo.ldrawItemNo;
                    bucketItem.qty = myCollectionItem.Quantity;
                    partCountForBLAvailability += bucketItem.qty;

                    bucketItems.Add(bucketItem);
                }
            }

            // Replaces the palette contents with the whole rebuilt list each time.
            _paletteDataBase.CreateOrUpdateMyCollectionPalette(bucketItems);
            return true;
        }

        /// <summary>
        /// Runs on HomeScreenClosedSignal. It returns without showing anything while another
        /// overlay panel is open or nobody is logged in, so a later home-screen close can try
        /// again.
        /// </summary>
        public void CheckAndShowInformingDialog()
        {
            if (!_showInformingDialog)
                return;
            if (_overlayShadowPanelRoot.HasAtLeastOneOverlayShadowPanel)
                return;
            if (!_priviNexLoginService.IsLoggedIn)
                return;
            
            var yesNoLearnMoreDialog = _yesNoLearnMoreDialogFactory.Create(k_informingDialogData);

            yesNoLearnMoreDialog.OnSubmit += (isYes) =>
            {
                if (isYes)
                {
                    _preferences.BelleMexConfig.DefaultPalette = _paletteDataBase.MyCollection.Name;
                    _studioAnalyticsService.ReportAnalyticsEvent(new MyCollectionPalette_InformingDialog());
                }
            };

            yesNoLearnMoreDialog.OnLearnMore += () => { Application.OpenURL(_myCollectionLearnMoreURL); };
            
            // The flag is cleared and saved as soon as the dialog is created, before any answer,
            // so choosing Later still counts as shown.
            _showInformingDialog = false;
            SaveToPlayerPrefs();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal signal)
        {
            // Creating an empty palette first makes the palette exist at once, while the fetch
            // started next fills it in the background.
            if (_priviNexLoginService.IsLoggedIn)
            {
                _paletteDataBase.CreateOrUpdateMyCollectionPalette(new List<BucketItem>());
                UpdatePaletteAsync().Forget();
            }
            else
            {
                _paletteDataBase.RemoveCachedMyCollectionPaletteFile();
                // Clearing the cache makes the next login's comparison report a change, so the
                // palette is rebuilt even when the collection is unchanged.
                _cachedMyPartsInfo = null;
            }
        }

        /// <summary>
        /// Shows nothing when the cache is empty or another building palette is active. A logout
        /// signal clears the cache, so this has to run before that signal is handled to show
        /// anything.
        /// </summary>
        public void ShowRemoveMyCollectionPartsPaletteDialog()
        {
            if (_cachedMyPartsInfo == null || _cachedMyPartsInfo.Count == 0)
                return;
            if (_paletteDataBase.ActiveBuildingPalette != _paletteDataBase.MyCollection)
                return;
            
            var dialog = _yesNoDialogStyle2Factory.Create(k_removeMyCollectionPaletteDialogData);
            dialog.OnSubmit += (isYes) =>
            {
                if (isYes)
                {
                    _paletteDataBase.RemoveMyCollectionPalette();
                }
            };
        }
        
        /// <summary>
        /// Stores only the introduction-dialog flag, as JSON under PlayerPrefKeyName.
        /// </summary>
        private void SaveToPlayerPrefs()
        {
            var configData = new MyCollectionPaletteServiceConfigData();
            configData.ShowInformingDialog = _showInformingDialog;
            PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(configData));
        }

        private void LoadFromPlayerPrefs()
        {
            // A missing key yields an empty string and keeps the default of showing the dialog;
            // bad JSON is logged and also keeps it.
            var jsonString = PlayerPrefs.GetString(PlayerPrefKeyName);
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            try
            {
                var configData = JsonConvert.DeserializeObject<MyCollectionPaletteServiceConfigData>(jsonString);
                if (configData != null)
                {
                    _showInformingDialog = configData.ShowInformingDialog;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Zenject calls this before Initialize, which relies on these fields, the signal bus above
        /// all.
        /// </summary>
        [Inject]
        public void Init(
             MyCollectionAPI myCollectionAPI
            ,PaletteDataBase paletteDataBase
            ,ColorLibrary colorLibrary
            ,IPriviNexLoginService priviNexLoginService
            ,YesNoLearnMoreDialog_Factory yesNoLearnMoreDialogFactory
            ,YesNoDialogStyle2_Factory yesNoDialogStyle2Factory
            ,Preferences preferences
            ,SignalBus signalBus
            ,OverlayShadowPanelRoot overlayShadowPanelRoot
            ,IStudioAnalyticsService studioAnalyticsService
            ,IPartInfoMapper partIdInfoManager)
        {
            _myCollectionAPI = myCollectionAPI;
            _paletteDataBase = paletteDataBase;
            _colorLibrary = colorLibrary;
            _priviNexLoginService = priviNexLoginService;
            _yesNoLearnMoreDialogFactory = yesNoLearnMoreDialogFactory;
            _yesNoDialogStyle2Factory = yesNoDialogStyle2Factory;
            _preferences = preferences;
            _signalBus = signalBus;
            _overlayShadowPanelRoot = overlayShadowPanelRoot;
            _studioAnalyticsService = studioAnalyticsService;
            _partIdInfoMapper = partIdInfoManager;
            _cancellationTokenSource = new CancellationTokenSource();
        }
        
        public void Initialize()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);
            LoadFromPlayerPrefs();
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);

            // The on-disk palette is kept only when it is the active building palette.
            if (_paletteDataBase.ActiveBuildingPalette != _paletteDataBase.MyCollection)
            {
                _paletteDataBase.RemoveCachedMyCollectionPaletteFile();
            }

            // A fetch already in flight still completes, but UpdatePaletteAsync then stops before
            // writing the palette.
            _cancellationTokenSource.Cancel();
        }
    }
    
    class MyCollectionPaletteServiceConfigData
    {
        public bool ShowInformingDialog { get; set; }
    }
}
