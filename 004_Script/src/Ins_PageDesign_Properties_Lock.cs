/// <summary>
/// Unlock button that, while the page view has a current page, passes the page card list's selected
/// pages to the wrapper's lock change with false and true.
/// </summary>
public class Ins_PageDesign_Properties_Lock : Base_PageDesign_Property
{
    public SBButton m_Button_UnLock;

    protected override void InitEventHandlers()
    {
        EventDelegate.Add(m_Button_UnLock.onClick, () =>
        {
            if (Ins_PageDesign_PageView.Current.CurrentPageMeta != null)
                _belleMexWrapper.Ins_PageDesign_PageItem_ChangeLock(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, false, true);
        });
    }
}
