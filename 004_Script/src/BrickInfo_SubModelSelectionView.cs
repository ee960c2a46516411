/*
 * Controls the side panel for one selected submodel: a name and size text, and buttons to edit,
 * part out, unlink and mirror-paste it. changeInfo sets whether unlinking is allowed, then
 * refreshes the text. Button handlers act on the current selection through BelleMexWrapper and
 * MenuHandler.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サブモデルを一つ選択した際に表示される右側の情報画面を制御します。
/// </summary>
public class BrickInfo_SubModelSelectionView : MonoBehaviour
{
    public UILabel labelBrickInfo;
    public UIButton btnModifySubmodel;
    public UIButton btnPartsOutSubmodel;
    public UIButton btnUnlinkSubmodel;
    public UIButton btnMirroredCopy;

    private void initEventHandler()
    {
        EventDelegate.Add(btnModifySubmodel.onClick, OnClickModifyingSubmodel);
        EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel);
        EventDelegate.Add(btnUnlinkSubmodel.onClick, OnClickUnlink);

        EventDelegate.Add(
            btnMirroredCopy.onClick,
            delegate
            {
                CopyNPasteManager.Instance.mirroredPaste();
            });
    }

    private void Awake()
    {
        initEventHandler();
    }

    private void Start()
    {
    }

    private string strBricksInfo = "";

    public void changeInfo()
    {
        LDrawPart part = SelectionManager.Instance.HeaderBrick;

        // A null header part or model leaves the button enabled. It is disabled only when the
        // model is not assigned to more than one part in the world.
        if (part != null && part.Model != null && !part.Model.IsHaveMoreThanOneAssignedPartInWorld)
        {
            btnUnlinkSubmodel.isEnabled = false;
        }
        else
        {
            btnUnlinkSubmodel.isEnabled = true;
        }

        if (labelBrickInfo != null)
        {
            getInfo();
            labelBrickInfo.text = strBricksInfo;
        }
    }

    private void getInfo()
    {
        // With other than one selected item, the previous text is kept and shown again.
        if (SelectionManager.Instance.SelectingList.Count != 1)
        {
            return;
        }

        strBricksInfo = SelectionManager.Instance.SelectingList[0].Model.FileName;
        
        Vector3 size = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;

        // Order is x, z, y; each extent minus 0.1, divided by 10, e.g. 30.1 shows as 3.
        strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (size.x - 0.1f) / 10f,
            (size.y - 0.1f) / 10f, (size.z - 0.1f) / 10f);
    }

    //パーツアウトボタンクリック
    private void OnClickPartsOutSubmodel()
    {
        LDrawPart part = SelectionManager.Instance.SelectingList[0];

        // The current shift key state is passed through to the part-out call.
        BelleMexWrapper.Instance.partsOutSubmodel(part, true, KeyboardShortCutManager.IsShift, true);
    }

    // モデリングモードの分岐
    private void OnClickModifyingSubmodel()
    {
        MenuHandler.Current.handleMenuSelection("Edit Submodel", null, true);
    }

    // リンク解除ボタンクリック
    private void OnClickUnlink()
    {        
        BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.HeaderBrick, true);

        // Refreshes so the unlink button and text match the state after unlinking.
        changeInfo();
    }

    //リスト内の総パーツ数取得
    private int countBrickInSteps(List<LDrawStep> steps)
    {
        // Counts each LDrawPart in every step, so a repeated part counts once per placement; an
        // empty list gives 0.
        int uniqueBrickCount = 0;

        foreach (var step in steps)
        {
            foreach (var primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    uniqueBrickCount++;
                }
            }
        }

        return uniqueBrickCount;
    }

    private int countSubModelSteps(List<LDrawStep> steps)
    {
        // Same walk, but counts only parts whose model is a user-level submodel.
        int uniqueBrickCount = 0;

        foreach (var step in steps)
        {
            foreach (var primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart && ((primitive as LDrawPart).Model.IsUserLevelSubModel))
                {
                    uniqueBrickCount++;
                }
            }
        }

        return uniqueBrickCount;
    }
}
