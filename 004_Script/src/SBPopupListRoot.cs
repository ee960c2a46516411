using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// Opens a pop-up list on a left or right click (drop-down buttons, context menus). The list comes
/// from popupListPrefab, with one entry per subItems text ("SEPARATOR" makes a separator) carrying
/// the subDatas object of the same index. A choice is reported through onSelectMenuItem and
/// onSelectMenuItemWithHistory and closes the list; closing without a choice raises onCancel.
/// </summary>
public class SBPopupListRoot : MonoBehaviour
{
    public enum OpenOn { LeftClick, RightClick }

    public delegate void VoidDelegate();
    public delegate void MenuItemDelegate(SBMenuItem item);
    public delegate void MenuItemHistoryDelegate(List<SBMenuItem> history);

    public OpenOn openOn = OpenOn.LeftClick;
    public List<string> subItems = new List<string>();
    public List<object> subDatas = new List<object>();
    public VoidDelegate onPopup;
    public VoidDelegate onCancel;
    public MenuItemDelegate onSelectMenuItem;
    public MenuItemHistoryDelegate onSelectMenuItemWithHistory;
    [SerializeField] GameObject popupListPrefab;
    [SerializeField] SBMenuItem menuItemPrefab;
    [SerializeField] GameObject separatorPrefab;

    public GameObject PopUpGO { get; private set; }
    public bool isOpen => PopUpGO != null;
    protected SBPopUpList_Factory PopupListPrefabFactory { get; private set; }
    int mShownFrame = -1;

    [Inject]
    public void Init(SBPopUpList_Factory popupListPrefabFactory)
    {
        PopupListPrefabFactory = popupListPrefabFactory;
    }

    public void Show()
    {
        if (isOpen) return;
        mShownFrame = Time.frameCount;
        PopUpGO = CreatePopupList();
        SBPopUpList list = PopUpGO.GetComponent<SBPopUpList>() ?? PopUpGO.AddComponent<SBPopUpList>();
        list.Parent = gameObject;
        for (int i = 0; i < subItems.Count; i++)
        {
            if (subItems[i] == "SEPARATOR")
            {
                list.addMenuItem(separatorPrefab != null ? Instantiate(separatorPrefab) : new GameObject("Separator"));
                continue;
            }
            SBMenuItem item = menuItemPrefab != null ? Instantiate(menuItemPrefab) : new GameObject(subItems[i]).AddComponent<SBMenuItem>();
            item.name = subItems[i];
            item.OriginalText = subItems[i];
            item.mData = i < subDatas.Count ? subDatas[i] : null;
            list.addMenuItem(item.gameObject);
        }
        list.init();
        onPopup?.Invoke();
    }

    public void Hide()
    {
        if (Close()) onCancel?.Invoke();
    }

    public void HandleSelect(SBMenuItem item, List<SBMenuItem> history)
    {
        Close();
        onSelectMenuItem?.Invoke(item);
        onSelectMenuItemWithHistory?.Invoke(history);
    }

    protected virtual GameObject CreatePopupList()
    {
        if (popupListPrefab == null) return new GameObject(name + "_PopUpList");
        return PopupListPrefabFactory != null ? PopupListPrefabFactory.Create(popupListPrefab).gameObject : Instantiate(popupListPrefab);
    }

    bool Close()
    {
        if (!isOpen) return false;
        foreach (SBMenuItem item in PopUpGO.GetComponentsInChildren<SBMenuItem>()) item.CloseSubList();
        Destroy(PopUpGO);
        PopUpGO = null;
        return true;
    }

    // NGUI reports the right button as touch -2. A list its owner opened on this press stays open.
    void OnClick()
    {
        if ((UICamera.currentTouchID == -2) != (openOn == OpenOn.RightClick) || mShownFrame == Time.frameCount) return;
        if (isOpen) Hide();
        else Show();
    }

    void OnDestroy()
    {
        Close();
    }
}
