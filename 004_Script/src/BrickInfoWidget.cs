/*
 * Subscribes changeView to the selection manager's change event in Start and runs it once straight
 * away, then unsubscribes on destroy. changeView sorts the selection by its part count and by
 * whether every part is a user-level submodel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The brick information panel: on each change of the selection it shows the view that fits it
/// (nothing, one part, one submodel, several parts, several submodels, a reference image) and has it fill in its text.
/// </summary>
public class BrickInfoWidget : MonoBehaviour
{
    [SerializeField] BrickInfo_StandbyView standbyView;
    [SerializeField] BrickInfo_SingleBrickSelectionView singleBrickSelectionView;
    [SerializeField] BrickInfo_SubModelSelectionView subModelSelectionView;
    [SerializeField] BrickInfo_MultipleBricksSelection multipleBricksSelection;
    [SerializeField] BrickInfo_MultipleSubmodelsSelection multipleSubmodelsSelection;
    [SerializeField] BrickInfo_ReferenceImageView referenceImageView;

    /// <summary>
    /// An empty list returns false, so an empty selection never counts as submodels; a single part
    /// that is not a submodel makes the whole list false.
    /// </summary>
    public static bool containsOnlySubmodels(List<LDrawPart> parts)
    {
        if (parts.Count == 0) return false;
        foreach (LDrawPart part in parts)
            if (!part.Model.IsUserLevelSubModel) return false;
        return true;
    }

    void Start()
    {
        EventDelegate.Add(SelectionManager.Instance.onChanged, changeView);
        // The first call makes the panel match whatever was already selected before the
        // subscription existed.
        changeView();
    }

    void OnDestroy()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, changeView);
    }

    void changeView()
    {
        List<LDrawPart> parts = SelectionManager.Instance.SelectingList;
        bool submodels = containsOnlySubmodels(parts);
        // Counts as an image only when no parts are selected and the first selectable is a
        // ReferenceImage; with nothing selected FirstOrDefault gives null and the test is false.
        bool image = parts.Count == 0 && SelectionManager.Instance.SelectingListSelectables.FirstOrDefault() is ReferenceImage;
        // The six conditions exclude each other, so exactly one view is active: for example three
        // parts that are all submodels activate only multipleSubmodelsSelection.
        standbyView.gameObject.SetActive(parts.Count == 0 && !image);
        referenceImageView.gameObject.SetActive(image);
        singleBrickSelectionView.gameObject.SetActive(parts.Count == 1 && !submodels);
        subModelSelectionView.gameObject.SetActive(parts.Count == 1 && submodels);
        multipleBricksSelection.gameObject.SetActive(parts.Count > 1 && !submodels);
        multipleSubmodelsSelection.gameObject.SetActive(parts.Count > 1 && submodels);

        // Image is tested first because it already implies zero parts; the chain follows the
        // activation rules above, so the view asked to fill its text is always the active one.
        if (image) referenceImageView.ChangeInfo();
        else if (parts.Count == 0) standbyView.changeInfo();
        else if (parts.Count == 1 && submodels) subModelSelectionView.changeInfo();
        else if (parts.Count == 1) singleBrickSelectionView.changeInfo();
        else if (submodels) multipleSubmodelsSelection.changeInfo();
        else multipleBricksSelection.changeInfo();
    }
}
