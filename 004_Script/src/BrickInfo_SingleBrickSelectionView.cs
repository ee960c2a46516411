/*
 * Fills the single-part panel with the selected part's number, description, price and size, and
 * wires its buttons to search, replace and mirrored paste. changeInfo rebuilds the texts through
 * getInfo only when exactly one part is selected. If no price is cached yet, getInfo subscribes to
 * the model's price event. The handler only raises a flag, and Update refreshes on the next frame.
 * Clicking the part number opens the part's catalog or search page in the browser.
 */
using Script.BLObjects;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using Script.ActivityTracking;
using Script.PriviNex.Analytics;
using Zenject;

/// <summary>
/// パレット上のブリック一つが選択された際に、右側に表示される情報、ボタンのコントロールを担当するスクリプト
/// </summary>
public class BrickInfo_SingleBrickSelectionView : MonoBehaviour
{
    public UIButton buttonMirroredCopy;
    public UIButton buttonReplace;
    public UIButton buttonSearchAlternatives;
    public UIButton buttonSearchCompatibles;
    public UIEventListener eventListenerPartNo;
    public UILabel labelBrickName;
    public UILabel labelBrickPartNo;

    private ColorLibrary _colorLibrary;
    private IBrickMetaInfoManager _metaInfoManager;
    private Preferences _preferences;
    private IStudioAnalyticsService _studioAnalyticsService;

    private bool m_isNeedToUpdate = false;

    private void initEventHandler()
    {
        eventListenerPartNo.onClick += OnClickPartNum;

        EventDelegate.Add(
            buttonSearchAlternatives.onClick,
            delegate { SearchBox.Current.SearchAlternatives(); });

        EventDelegate.Add(
            buttonReplace.onClick,
            delegate
            {
                BuildingPalettePanel.Current.ShowReplaceMode();

                // パレットを開く操作を計測する
                _studioAnalyticsService.TrackActivity("BuildingPalette", new EntryPoint("BuildingPalette", "StatusBar"));
            });        

        EventDelegate.Add(
            buttonSearchCompatibles.onClick,
            delegate
            {
                // Builds a query for parts compatible with the selected model, e.g. a model named
                // X gives =compatible("X").
                SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
            });

        EventDelegate.Add(
            buttonMirroredCopy.onClick,
            delegate
            {
                CopyNPasteManager.Instance.mirroredPaste();
            });
    }

    private void Awake()
    {
        initEventHandler();
    }

    public void changeInfo()
    {
        if (SelectionManager.Instance.SelectingList.Count != 1)
        {
            return;
        }

        if (strBrickPartNo != null)
        {
            getInfo();
            labelBrickPartNo.text = strBrickPartNo;
            labelBrickName.text = strBrickName;
        }
    }

    private void handleMetaInfoModified()
    {
        m_isNeedToUpdate = true;
    }

    private string strBrickName = "";
    private string strBrickPartNo = "";

    private void getInfo()
    {
        // Drops any earlier price subscription on this model before deciding anew below, so
        // repeated calls leave at most one.
        LDrawPart part = SelectionManager.Instance.SelectingList[0];

        // 料金取得通知の登録を解除
        EventDelegate.Remove(part.Model.onPriceInfoModified, handleMetaInfoModified);

        strBrickPartNo = part.Model.ModelName;

        // A custom item number replaces the model name only when the model has no part info.
        if (part.Model.PartInfo == null && string.IsNullOrEmpty(part.Model.CustomBLItemNo) == false)
        {
            strBrickPartNo = part.Model.CustomBLItemNo;
        }

        strBrickName = part.Model.Description;
        Vector3 size = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;

        // Models that are not BL items get only the size: no price lookup and no subscription.
        if (part.Model.IsBLItem == false)
        {
            // Order is x, z, y; each extent minus 0.1, divided by 10, e.g. an extent of 20.1 shows
            // as 2.
            strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (size.x - 0.1f) / 10f,
                (size.y - 0.1f) / 10f, (size.z - 0.1f) / 10f);

            return;
        }

        int colorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);

        // 最新のインベントリ確認
        BLBrickPriceInfo priceInfo = _metaInfoManager.GetBLBrickPriceInfo(part.Model.ModelName, colorId);

        double price = 0;

        if (priceInfo != null)
        {
            price = priceInfo.GetPrice();
        }

        CurrencyInfo currencyInfo = _preferences.BelleMexConfig.DefaultCurrency;

        // 情報取得済み
        if (priceInfo != null)
        {
            // A negative price is left out. Otherwise the price is multiplied by the default
            // currency's exchange rate, e.g. 0.25 at rate 1.5 shows 0.375 followed by the code.
            if (price >= 0)
            {
                strBrickName = strBrickName + "    Price: " + string.Format("{0:0.###}", price * currencyInfo.exRate) + " " + currencyInfo.code;
            }
        }
        // 情報未取得
        else
        {
            // Shows "Updating..." only when color info exists for this model and color. The
            // subscription is made either way, so a later price update triggers a refresh.
            var isValied = _metaInfoManager.GetColorInfo(part.Model.ModelName, colorId) != null;
            
            if (isValied)
            {
                strBrickName = strBrickName + "    Price: Updating...";
            }

            // 料金取得通知の登録
            EventDelegate.Add(part.Model.onPriceInfoModified, handleMetaInfoModified);
        }
        strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",
            (size.x - 0.1f) / 10f, (size.y - 0.1f) / 10f, (size.z - 0.1f) / 10f);
    }

    private void OnClickPartNum(GameObject obj)
    {
        LDrawPart part = SelectionManager.Instance.SelectingList[0];
        // The page uses the part number without .dat and adds the BL color id only when color info
        // exists for it.
        string partName = strBrickPartNo.Replace(".dat", "");

        int colorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
        string colorParam = _metaInfoManager.GetColorInfo(strBrickPartNo, colorId) != null ? string.Format("&C={0}", colorId) : "";

        var url = "https://www.privinex.com/v2/catalog/catalogitem.page?P=" + partName + colorParam;

        // When the displayed number equals the part's PartName, a search page is opened instead of
        // the catalog item page.
        if (part.PartName == strBrickPartNo)
        {
            url = "https://www.privinex.com/v2/search.page?q=" + partName + colorParam;
        }
        
        Application.OpenURL(url);
    }

    private void Update()
    {
        // Clears the flag before refreshing. changeInfo still changes nothing unless exactly one
        // part is selected.
        if (m_isNeedToUpdate)
        {
            m_isNeedToUpdate = false;
            changeInfo();
        }
    }

    [Inject]
    public void Init(IBrickMetaInfoManager metaInfoManager,
        ColorLibrary colorLibrary,
        Preferences preferences, IStudioAnalyticsService studioAnalyticsService)
    {
        _metaInfoManager = metaInfoManager;
        _colorLibrary = colorLibrary;
        _preferences = preferences;
        _studioAnalyticsService = studioAnalyticsService;
    }
}
