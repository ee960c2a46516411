/*
 * Fills a step-picker menu with one "Step N" entry per step of the model being edited, optionally
 * followed by a separator and a "New Step" entry. It then sets where the list first scrolls from
 * the steps that hold the selected parts, and calls init on the menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveBricksToStep : MonoBehaviour
{

    /// <summary>
    /// When true, a separator and a "New Step" entry are added after the step list.
    /// </summary>
    public bool ShowNewStep = true;

    void Start()
    {
        SBMenuItem_Style4 root = this.GetComponent<SBMenuItem_Style4>();


        // While a part is being edited, steps come from that part's model; otherwise they come
        // from the loaded file's active model.
        if (SubModelEditingManager.Instance.IsEditingPart)
        {
            for (int i = 0; i < SubModelEditingManager.Instance.EditingPart.Model.Steps.Count; i++)
            {
                // Entries are numbered from 1, so step index 0 shows as "Step 1".
                SBMenuItemInfo itemInfo = new SBMenuItemInfo("Step " + (i + 1).ToString(), false, false);
                root.subItems.Add(itemInfo);
            }
        }
        else
        {
            for (int i = 0; i < Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.Count; i++)
            {
                SBMenuItemInfo itemInfo = new SBMenuItemInfo("Step " + (i + 1).ToString(), false, false);
                root.subItems.Add(itemInfo);
            }
        }

        if (ShowNewStep)
        {
            // The flags differ between the two entries: the empty item uses the second flag and
            // "New Step" the third.
            SBMenuItemInfo itemInfo = new SBMenuItemInfo("", true, false);
            root.subItems.Add(itemInfo);
            itemInfo = new SBMenuItemInfo("New Step", false, true);
            itemInfo.Value = "New Step";
            root.subItems.Add(itemInfo);
        }

        List<LDrawPart> list = SelectionManager.Instance.SelectingList;
        if (list.Count > 0)
        {
            // Each step that holds a selected part is counted once, however many of its parts are
            // selected.
            HashSet<LDrawStep> stepList = new HashSet<LDrawStep>();
            foreach (LDrawPart p in list)
            {
                stepList.Add(p.ParentStep);
            }
            int sum = 0;
            foreach (LDrawStep s in stepList)
            {
                sum += s.ParentModel.Steps.IndexOf(s);
            }
            // Integer average of those step indices. For example, selected parts in steps at
            // indices 1 and 4 give 5 / 2 = 2.
            sum = sum / stepList.Count;
            root.initialScrollPosItemIndex = sum;
        }

        root.init();
    }
}
