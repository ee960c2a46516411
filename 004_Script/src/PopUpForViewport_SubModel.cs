/*
 * Prepares a submodel context menu when it starts. It enables or disables View, Create, Edit,
 * Release, Unlink and Link by the current selection, and fills the move-to submenu with submodels
 * that can take the selection. If a brick is pointed at and nothing is selected, it selects that
 * brick first. Candidates are the parts in every step of the model that holds the first selected
 * part. They are kept in a UID-keyed dictionary, which the click handler reads back to move the
 * selection through the injected submodel service. Init must be injected before Start runs, since
 * Start queries the service.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Script.UndoRedo;
using UnityEngine;
using Zenject;

public class PopUpForViewport_SubModel : MonoBehaviour
{
    [SerializeField]
    private SBMenuItem _moveToMenu;
    private ISubmodelService _submodelService;
    /// <summary>
    /// Maps each submenu item's value, a part UID as text, to the part that item targets.
    /// </summary>
    private readonly Dictionary<string, LDrawPart> _submodels = new Dictionary<string, LDrawPart>();

    SBMenuItem_Style4 viewMenu;
    SBMenuItem_Style4 createMenu;
    SBMenuItem_Style4 editMenu;
    SBMenuItem_Style4 releaseMenu;
    SBMenuItem_Style4 unlinkMenu;
    SBMenuItem_Style4 linkMenu;

    void getChildComponents()
    {
        Transform trs_tmp;

        trs_tmp = this.transform.Find( "FlowLayout" );

        // View
        this.viewMenu = trs_tmp.Find( "View" ).GetComponent<SBMenuItem_Style4>();

        // Create
        this.createMenu = trs_tmp.Find( "Create" ).GetComponent<SBMenuItem_Style4>();

        // Edit
        this.editMenu = trs_tmp.Find( "Edit" ).GetComponent<SBMenuItem_Style4>();

        // Release
        this.releaseMenu = trs_tmp.Find( "Release" ).GetComponent<SBMenuItem_Style4>();

        // Unlink
        this.unlinkMenu = trs_tmp.Find( "Unlink" ).GetComponent<SBMenuItem_Style4>();

        // Link
        this.linkMenu = trs_tmp.Find( "Link" ).GetComponent<SBMenuItem_Style4>();
    }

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

        // A single selection disables Create and Link; a part that is not a submodel also loses
        // View, Edit, Release and Unlink.
        if( SelectionManager.Instance.SelectingCount == 1 )
        {
            this.createMenu.disable();

            // サブモデルでないものを選択していたら
            if( !SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel )
            {
                this.viewMenu.disable();
                this.editMenu.disable();
                this.releaseMenu.disable();
                this.unlinkMenu.disable();
            }
            // サブモデルであっても、ワールドでの配置個数が１のものにUnlinkする要素はない
            else if( !SelectionManager.Instance.SelectingList[0].Model.IsHaveMoreThanOneAssignedPartInWorld )
            {
                this.unlinkMenu.disable();
            }

            // 選択しているものが一つの時は、リンクできない
            this.linkMenu.disable();
        }
        else
        {
            // Zero or several selected parts lose the single-item actions.
            this.viewMenu.disable();
            this.editMenu.disable();
            this.releaseMenu.disable();
            this.unlinkMenu.disable();
        }

        if( SelectionManager.Instance.SelectingCount > 1 )
        {
            // =============================
            // link
            // =============================
            bool flag_isAllSubModel = true;

            for( int idx = 0; idx < SelectionManager.Instance.SelectingCount; idx++ )
            {
                if( !SelectionManager.Instance.SelectingList[idx].Model.IsUserLevelSubModel )
                {
                    flag_isAllSubModel = false;
                    break;
                }
            }

            // Link survives only if every selected part is a user-level submodel and some model
            // differs from the first, since the loop below compares models by reference.
            if( !flag_isAllSubModel )
            {
                this.linkMenu.disable();
            }
            else
            {
                // サブモデル部品を複数選択している場合
                // 全てのサブモデル部品が同じサブモデルの種類ならば、link不可能にする。
                // 全てのサブモデル部品が異なるサブモデルの種類ならば、link可能
                bool flag_isAllDifferentSubModel = true;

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
                    this.linkMenu.disable();
                }
            }
        }

        // Without a selection nothing can be moved, so the submenu is simply disabled.
        if( SelectionManager.Instance.SelectingCount > 0 )
        {
            LDrawPart parentPart = SelectionManager.Instance.SelectingList[0];

            // For example, for a selected part in a model with two steps, every sub part of both
            // steps is offered to CanMovePartsIntoSubmodel.
            foreach( LDrawStep step in parentPart.ParentStep.ParentModel.Steps )
            {
                foreach( LDrawPart part in step.SubParts )
                {
                    if( _submodelService.CanMovePartsIntoSubmodel( SelectionManager.Instance.SelectingList, part ) )
                    {
                        const bool useTextTransrate = false;
                        // Part names are shown as they are, without translation.
                        SBMenuItemInfo menu = new SBMenuItemInfo( part.PartName, useTextTransrate );

                        string key = part.UID.ToString();
                        menu.Value = key;
                        // Keys are part UIDs, so each candidate needs a distinct UID for Add to
                        // succeed.
                        _submodels.Add( key, part );

                        this._moveToMenu.subItems.Add( menu );
                    }
                }
            }

            // Subscribed even when no candidate was found, though the item is then disabled below.
            this._moveToMenu.onClickItem += this.MoveToSubmodelMenuItemClicked;

            if( this._moveToMenu.subItems.Count == 0 )
            {
                this._moveToMenu.disable();
            }
        }
        else
        {
            this._moveToMenu.disable();
        }
    }

    private void MoveToSubmodelMenuItemClicked( SBMenuItem item )
    {
        // A value that is not in the dictionary is ignored.
        if( !_submodels.TryGetValue( item.mValue, out var subModel ) )
        {
            return;
        }

        // Takes the target out of the selection so it is not passed among the parts to move.
        SelectionManager.Instance.removeFromSelection( subModel, false );

        // ここで 複数選択をするので selectingCount は1になることはない
        _submodelService.MovePartsIntoSubmodelWithDialog( SelectionManager.Instance.SelectingList.ToList(), subModel,
            UndoType.NewAction );

        // Afterwards only the target submodel remains selected.
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection( subModel, false );
    }

    /// <summary>
    /// Zenject calls this with the submodel service before Start uses it.
    /// </summary>
    [Inject]
    public void Init( ISubmodelService submodelService )
    {
        _submodelService = submodelService;
    }
}
