/*
 * Shows the active model's part count, plus buttons for leaving submodel or assembly editing.
 * Awake finds the label and buttons by child name and wires the buttons to MenuHandler. The
 * buttons do nothing when no current handler exists. changeInfo returns at once when no file is
 * loaded; otherwise it writes the count, then sets button visibility from the editing state and
 * afterwards the view history.
 */
using Script.Services;
using UnityEngine;

/// <summary>
/// ブリック情報画面で、3D Editorモードでありながら、スキャン画像表示状態（3Dモデルが全く読み込まれていない時）の時に表示される画面のコントロール。
/// </summary>
public class BrickInfo_StandbyView : MonoBehaviour
{
    private UILabel labelBricksInfo;
    private UIButton btnExitEditing;
    private UIButton btnReturnOneLevelUp;

    private void getComponents()
    {
        labelBricksInfo = transform.Find("Bricks Info").GetComponent<UILabel>();
        btnExitEditing = transform.Find("ReturnToMainModel").GetComponent<UIButton>();
        btnReturnOneLevelUp = transform.Find("ReturnOneLevelUp").GetComponent<UIButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(btnExitEditing.onClick, OnClickExitEditing);
        EventDelegate.Add(btnReturnOneLevelUp.onClick, OnClickReturnOneLevel);
    }

    private void Awake()
    {
        getComponents();
        initEventHandler();
    }

    private void OnClickExitEditing()
    {
        if (MenuHandler.Current != null)
        {
            MenuHandler.Current.HandleReturnToMainModel(null);
        }
    }

    private void OnClickReturnOneLevel()
    {
        if (MenuHandler.Current != null)
        {
            MenuHandler.Current.HandleReturnToUpperModel(null);
        }
    }

    private string strBricksInfo = "";

    public void changeInfo()
    {
        if (LoadedFileService.Instance.LoadedFile == null)
        {
            //音声のみのcmmファイルを開いた場合、SubModelList.count == 0
            return;
        }

        if (labelBricksInfo != null)
        {
            getInfo();
            labelBricksInfo.text = strBricksInfo;
        }

        // Exit appears while a submodel or assembly is edited, or while the active model is not
        // the first submodel. One level up additionally needs an edited part, plus either more
        // than one hierarchy entry or an edited assembly part.
        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly ||
            (LoadedFileService.Instance.LoadedFile.SubModels.Count > 0 &&
             LoadedFileService.Instance.LoadedFile.ActiveModel !=
             LoadedFileService.Instance.LoadedFile.SubModels[0]))
        {
            btnExitEditing.gameObject.SetActive(true);

            if (SubModelEditingManager.Instance.EditingPart != null &&
                (SubModelEditingManager.Instance.EditingPartHList.Count > 1 ||
                 AssemblyManager.Instance.EditingPart != null))
            {
                btnReturnOneLevelUp.gameObject.SetActive(true);
            }
            else
            {
                btnReturnOneLevelUp.gameObject.SetActive(false);
            }
        }
        else
        {
            btnExitEditing.gameObject.SetActive(false);
            btnReturnOneLevelUp.gameObject.SetActive(false);
        }

        // History only adds visibility. With any history, exit is shown, and with more than one
        // entry so is one level up; nothing is hidden here.
        if (SubModelViewHistoryManager.Instance.HasHistory)
        {
            btnExitEditing.gameObject.SetActive(true);
            if (SubModelViewHistoryManager.Instance.HistoryCount > 1)
            {
                btnReturnOneLevelUp.gameObject.SetActive(true);
            }
        }
    }

    private bool isNobricksInScene()
    {
        if (LoadedFileService.Instance.LoadedFile != null)
        {
            return false;
        }

        return true;
    }

    private void getInfo()
    {
        if (isNobricksInScene())
        {
            strBricksInfo = "No part(s) are present.";

            return;
        }

        int uniqueBrickCount = 0;

        // A null list counts as 0 parts. Exactly one gives the singular text "1 total part", any
        // other count e.g. "3 total parts".
        if (LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList != null)
        {
            uniqueBrickCount =
                LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;
        }

        if (uniqueBrickCount == 1)
        {
            strBricksInfo = uniqueBrickCount + " total part";
        }
        else
        {
            strBricksInfo = uniqueBrickCount + " total parts";
        }
    }
}
