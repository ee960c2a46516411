/*
 * Toolbar toggle for the show-by-step preference. A click flips the preference, and the
 * preference's change event updates the button and leaves any submodel or assembly editing when
 * the preference turns on. In the other direction, starting submodel or assembly editing turns
 * show-by-step off, so the two are never active together.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepList_ShowByStep : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private SBButtonColor buttonViewMode;


    #endregion

    #region Unity Methods

    void OnClick()
    {
        Preferences.Instance.BelleMexConfig.IsShowByStep = !Preferences.Instance.BelleMexConfig.IsShowByStep;
    }

    void handleChangedShowByStep()
    {
        // Turning show-by-step on while editing clears the editing part, on the assembly manager
        // first and then on the submodel manager.
        if (Preferences.Instance.BelleMexConfig.IsShowByStep)
        {
            if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                AssemblyManager.Instance.EditingPart = null;
                SubModelEditingManager.Instance.EditingPart = null;
            }
        }
        buttonViewMode.IsChecked = Preferences.Instance.BelleMexConfig.IsShowByStep;
    }

    void HandlePostEditingSubModelChanged()
    {
        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
        {
            if (Preferences.Instance.BelleMexConfig.IsShowByStep)
            {
                Preferences.Instance.BelleMexConfig.IsShowByStep = false;
            }
        }
    }
    
    void Start()
    {
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedShowByStep, handleChangedShowByStep);
		SubModelEditingManager.Instance.onPostEditingSubModelChanged += HandlePostEditingSubModelChanged;// If the assembly is edited, it is set to unable to show by step.
        // Runs once at start so the button matches the current preference before any change event
        // fires.
        handleChangedShowByStep();
    }

    void OnDestroy()
    {
        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedShowByStep, handleChangedShowByStep);
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= HandlePostEditingSubModelChanged;
    }
    #endregion
}
