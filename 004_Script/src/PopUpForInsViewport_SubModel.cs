/*
 * When the menu starts, enables or disables the View, Create, Release and Link items of a submodel
 * context menu according to the current selection. If a brick is pointed at and nothing is
 * selected, it first selects that brick so the menu acts on it. A single selection disables Create
 * and Link, and also View and Release unless that part's model is a user-level submodel. Any other
 * count, including none, disables View and Release. With several parts selected, Link stays
 * enabled only when all are user-level submodels and at least one has a model different from the
 * first.
 */
using UnityEngine;

public class PopUpForInsViewport_SubModel : MonoBehaviour
{
    SBMenuItem_Style4 viewMenu;
    SBMenuItem_Style4 createMenu;
    SBMenuItem_Style4 releaseMenu;
    SBMenuItem_Style4 linkMenu;

    /// <summary>
    /// Menu children are looked up by name under "FlowLayout"; Start calls this before using any of
    /// the fields.
    /// </summary>
    void getChildComponents()
    {
        Transform trs_tmp;

        trs_tmp = this.transform.Find( "FlowLayout" );

        // View
        this.viewMenu = trs_tmp.Find( "View" ).GetComponent<SBMenuItem_Style4>();

        // Create
        this.createMenu = trs_tmp.Find( "Create" ).GetComponent<SBMenuItem_Style4>();

        // Release
        this.releaseMenu = trs_tmp.Find( "Release" ).GetComponent<SBMenuItem_Style4>();

        // Link
        this.linkMenu = trs_tmp.Find( "Link" ).GetComponent<SBMenuItem_Style4>();
    }

    // Use this for initialization
    void Start()
    {
        this.getChildComponents();

        // ポインティングしているブリックがあり、何も選択していないなら、
        // ポインティングしているブリックを選択を加える
        if( SelectionManager.Instance.PointingBrickInfo.PointingBrick != null &&
            SelectionManager.Instance.SelectingList.Count == 0 )
        {
            SelectionManager.Instance.addToSelection( SelectionManager.Instance.PointingBrickInfo.PointingBrick, false );
        }

        if( SelectionManager.Instance.SelectingCount == 1 )
        {
            this.createMenu.disable();

            // サブモデルでないものを選択していたら
            if( !SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel )
            {
                this.viewMenu.disable();
                this.releaseMenu.disable();
            }

            // 選択しているものが一つの時は、リンクできない
            this.linkMenu.disable();
        }
        else
        {
            this.viewMenu.disable();
            this.releaseMenu.disable();
        }

        if( SelectionManager.Instance.SelectingCount > 1 )
        {
            bool flag_isAllSubModel = true;

            // Any selected part that is not a user-level submodel disables Link.
            for( int idx = 0; idx < SelectionManager.Instance.SelectingCount; idx++ )
            {
                if( !SelectionManager.Instance.SelectingList[idx].Model.IsUserLevelSubModel )
                {
                    flag_isAllSubModel = false;
                    break;
                }
            }

            if( flag_isAllSubModel )
            {
                // サブモデル部品を複数選択している場合
                // 全てのサブモデル部品が同じサブモデルの種類ならば、link不可能にする。
                // 全てのサブモデル部品が異なるサブモデルの種類ならば、link可能
                bool flag_isAllDifferentSubModel = true;

                // Compares each Model with the first one by reference. Finding one that differs
                // sets the flag false, which keeps Link enabled.
                for( int idx = 1; idx < SelectionManager.Instance.SelectingCount; idx++ )
                {
                    if( SelectionManager.Instance.SelectingList[idx].Model != SelectionManager.Instance.SelectingList[0].Model )
                    {
                        flag_isAllDifferentSubModel = false;
                        break;
                    }
                }

                if( flag_isAllDifferentSubModel )
                {
                    // When every model equals the first, clearing this flag makes the check below
                    // disable Link.
                    flag_isAllSubModel = false;
                }
            }

            if( !flag_isAllSubModel )
            {
                this.linkMenu.disable();
            }
        }
    }
}
