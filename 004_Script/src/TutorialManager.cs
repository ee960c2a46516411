/*
 * Runs the guided first-run tutorial as a numbered stage machine. StartTutorial locks the editor
 * down: it removes overlay panels, disables colliders and input handlers, and forces a few
 * preferences. It then shows a preparation dialog whose completion calls GoToNextTutorial. Each
 * stage change calls StartTutorialForState, which builds that stage's Tutorial_Mission panel and
 * wires a checker object into it for the completion and failure callbacks. Finish undoes the
 * lockdown using values saved by StartTutorial, so the two must run as a pair, in that order.
 */
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services;
using Script.Tutorial;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Script.UI_Script.Viewport;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zenject;

public class TutorialManager : ILateDisposable, ITutorialManager
{
    /// <summary>
    /// Global flag that other code can read. It turns true only at the end of StartTutorial's setup
    /// and turns false near the end of Finish, before the scene is cleared.
    /// </summary>
    public static bool IsOnTutorialMode { get; set; }

    /// <summary>
    /// Set by the constructor and reset to null in LateDispose, so it points at the most recently
    /// constructed manager until disposal.
    /// </summary>
    public static TutorialManager Instance { get; private set; }

    private readonly BelleMex _belleMex;

    private readonly PaletteDataBase _paletteDatabase;
    private readonly GameWorld _gameWorld;

    private readonly IHomeScreenController.Factory _homeScreenFactory;
    private readonly IStudioAnalyticsService _studioAnalyticsService;
    private readonly RecentWidget_Factory _recentWidgetFactory;

    private readonly ILoadedFileService _loadedFileService;
    private readonly ITutorialState _tutorialState;
    private readonly IViewStack _viewStack;

    /// <summary>
    /// Remembers whether the recent-files widget was open when the tutorial began, so Finish
    /// recreates it only in that case.
    /// </summary>
    private bool isNeedToShowRecentAtEnd = false;
    /// <summary>
    /// Box colliders that were enabled before StartTutorial disabled them; Finish re-enables
    /// exactly these.
    /// </summary>
    private List<BoxCollider> m_initialBoxColliders;
    private List<MeshCollider> m_initialMeshColliders;
    /// <summary>
    /// The empty model opened at stage 1; Finish closes its tab with the forced flag and then drops
    /// the reference.
    /// </summary>
    private LDrawFile m_ldrawfileForTutorial;
    /// <summary>
    /// Current tutorial stage: 0 is the preparation dialog, 1 the start prompt and 2 to 18 the
    /// missions; any other value shows the finish dialog.
    /// </summary>
    private int m_stage;
    /// <summary>
    /// Vertical building palette setting saved by StartTutorial and written back in Finish.
    /// </summary>
    private bool originalBuildingPaletteLayout;

    /// <summary>
    /// Dependencies come from the container; the constructor only stores them and publishes this
    /// object as Instance.
    /// </summary>
    public TutorialManager(
        BelleMex belleMex,
        PaletteDataBase paletteDatabase,
        GameWorld gameWorld,
        IHomeScreenController.Factory homeScreenFactory,
        IStudioAnalyticsService studioAnalyticsService,
        RecentWidget_Factory recentWidgetFactory,
        ILoadedFileService loadedFileService,
        ITutorialState tutorialState,
        IViewStack viewStack)
    {
        _belleMex = belleMex;

        _paletteDatabase = paletteDatabase;
        _gameWorld = gameWorld;
        _homeScreenFactory = homeScreenFactory;
        _studioAnalyticsService = studioAnalyticsService;
        _recentWidgetFactory = recentWidgetFactory;

        _loadedFileService = loadedFileService;
        _tutorialState = tutorialState;
        _viewStack = viewStack;

        Instance = this;
    }

    /// <summary>
    /// Called by Zenject during late disposal; clears the static handle so it does not outlive the
    /// container.
    /// </summary>
    public void LateDispose()
    {
        Instance = null;
    }

    public void StartTutorial()
    {
        // Colliders and events are switched off and preferences changed before the preparation
        // dialog appears, and the values saved here are the ones Finish reads back.
        m_stage = 0;

        // Delete all the Panels for overlay while tutorial
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");

        if (panelForOverlay != null)
        {
            // Walks backwards, since DestroyImmediate removes each child while the loop is indexing them.
            for (int index = panelForOverlay.transform.childCount - 1; index >= 0; index--)
            {
                // Every child except the one named Shadow is destroyed immediately, so the removal
                // has taken effect before any tutorial UI is created.
                if (!panelForOverlay.transform.GetChild(index).gameObject.name.Equals("Shadow"))
                {
                    UnityEngine.Object.DestroyImmediate(panelForOverlay.transform.GetChild(index).gameObject);
                }
            }
        }

        // Enabled box colliders are collected and turned off; as a side effect of the same call,
        // mesh colliders are stored in m_initialMeshColliders.
        m_initialBoxColliders = disableAllColliders();

        KeyboardShortCutManager.current.IsTutorialModeOn = true;

        // Snap-in and rotate selection mode are forced on for the brick-handling missions.
        Preferences.Instance.BelleMexConfig.UseSnapIn = true;
        Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;

        // When the active building palette is not the master palette, the master palette's name
        // becomes the default palette.
        if (_paletteDatabase.ActiveBuildingPalette != _paletteDatabase.MasterPalette)
        {
            Preferences.Instance.BelleMexConfig.DefaultPalette = _paletteDatabase.MasterPalette.Name;
        }

        // An open recent widget is closed so it does not sit over the tutorial; the flag makes
        // Finish reopen it.
        if (RecentWidget.Current != null)
        {
            isNeedToShowRecentAtEnd = true;
            RecentWidget.Current.Close();
        }
        else
        {
            isNeedToShowRecentAtEnd = false;
        }

        // The current layout is saved before the horizontal layout is forced, so Finish can put
        // the user's choice back.
        originalBuildingPaletteLayout = Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
        Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = false;

        disableAllEventForTutorial();

        IsOnTutorialMode = true;

        // The stage stays 0 here; the preparation dialog's onComplete calls GoToNextTutorial,
        // which moves to stage 1.
        Tutorial_PrepareTutorial tutorial = Tutorial_PrepareTutorial.Instantiate();
        tutorial.onComplete = GoToNextTutorial;
    }

    /// <summary>
    /// Delete Instantiated tutorial UI here
    /// </summary>
    public void Finish()
    {
        // Finish ends a normal run and also handles a skip at stage 1, so each step guards against
        // state that may not exist yet, such as the tutorial model.
        Tabbar_TabItem tabItem;

        // The tutorial model's tab is closed only if that model was opened and its tab is still in
        // the tab bar's map.
        if (m_ldrawfileForTutorial != null
         && Tabbar.Current.OpenedTabMap.TryGetValue(m_ldrawfileForTutorial, out tabItem))
        {
            tabItem.close(true);
            m_ldrawfileForTutorial = null;
        }

        // Colliders destroyed during the tutorial compare equal to null in Unity and are skipped,
        // both here and in the mesh loop below.
        restoreColliders(m_initialBoxColliders);

        if (m_initialMeshColliders != null)
        {
            foreach (MeshCollider meshCollider in m_initialMeshColliders)
            {
                if (meshCollider != null)
                {
                    meshCollider.enabled = true;
                }
            }
        }

        // A home screen is created only when none is on the view stack and the app is not exiting.
        if (!_viewStack.GetView<IHomeScreenView>(out _) && !_gameWorld.IsOnExitRoutine)
            _homeScreenFactory.Create();
        
        // These four assignments undo StartTutorial's tutorial-mode flag and the three flags set
        // by disableAllEventForTutorial.
        KeyboardShortCutManager.current.IsTutorialModeOn = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;
        MenuHandler.Current.IgnoreEvent = false;
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

        Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = originalBuildingPaletteLayout;

        // An empty query clears any text typed during the search mission.
        SearchBox.Current.Search("");

        if (isNeedToShowRecentAtEnd)
        {
            _recentWidgetFactory.Create();
        }

        // Cleared before ClearScene, which is passed false so the model's bricks are kept and only
        // the tutorial helpers and the selection are removed.
        IsOnTutorialMode = false;

        ClearScene(false);
    }

    public void GoToPreviousTutorial()
    {
        // Steps back one stage and rebuilds it; StartTutorialForState always creates a fresh panel
        // rather than reusing one.
        m_stage--;
        StartTutorialForState();
    }

    public void GoToNextTutorial()
    {
        // Called from the preparation dialog and from OnHandleOpenModel. For example, stage 8
        // becomes 9, ClearScene runs because 9 is above 2, and then the stage 9 panel is built.
        m_stage++;
        StartTutorialForState();
    }

    /// <summary>
    /// New empty model has been just opened
    /// </summary>
    private void OnHandleOpenModel()
    {
        // The newly loaded file is recorded so Finish can close its tab.
        m_ldrawfileForTutorial = _loadedFileService.LoadedFile;

        // The handler removes itself, so later model openings do not advance the tutorial.
        _belleMex.onCompleteOpenModel -= OnHandleOpenModel;
        GoToNextTutorial();
    }

    /// <summary>
    /// Start tutorial directly
    /// </summary>
    public void StartTutorialForState()
    {
        // From stage 3 on, every entry first clears blink sprites, event guards, the selection and
        // all parts of the active model; stages 1 and 2 skip this step.
        if (m_stage > 2)
        {
            ClearScene();
        }

        switch (m_stage)
        {
            case 1:
                Tutorial_Start tutorial = Tutorial_Start.Instantiate();
                // true starts the tutorial on a new empty model; false skips it, running Finish
                // and reporting a skip event.
                tutorial.onSubmit += isStart =>
                {
                    if (isStart)
                    {
                        // Stage 2 is reached only through onCompleteOpenModel, not directly from
                        // this callback.
                        _belleMex.newEmptyModel();
                        _belleMex.onCompleteOpenModel += OnHandleOpenModel;
                        // The start dialog is removed at once on this path; on the skip path
                        // Finish runs instead.
                        UnityEngine.Object.DestroyImmediate(tutorial.gameObject);
                    }
                    else
                    {
                        Finish();
                        _studioAnalyticsService.ReportAnalyticsEvent(new SkipTutorialAnalyticsEvent());
                    }
                };
                break;

            case 2:
                // Stages 2 to 18 share one pattern: a panel at a given vertical position, plus a
                // checker whose CheckMissionIsCompleted becomes the completion condition and whose
                // RestoreConfig becomes the failure hook.
                Tutorial_Mission zoom = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.1f,
                    image: "camera-control-zoom",
                    title: "Zoom in & out",
                    desc: "Using the mouse wheel, try zooming in and out.",
                    isNeedToShowPrevButton: false,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: false);

                Tutorial_CameraZoom script_zoom = new Tutorial_CameraZoom();

                zoom.CheckCompleteConditionMethod = script_zoom.CheckMissionIsCompleted;
                zoom.OnHandleMissionFail = script_zoom.RestoreConfig;
                break;

            case 3:
                Tutorial_Mission rotation = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.13f,
                    image: "camera-control-rotation",
                    title: "Camera Rotation",
                    desc: "Now, right click and \ndrag to rotate the camera.",
                    isNeedToShowPrevButton: false,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                // The checker's constructor re-enables viewport colliders and subscribes to every
                // viewport's rotation event, so the mission can complete once the user rotates the
                // camera.
                Tutorial_CameraRotate script_rotation = new Tutorial_CameraRotate();

                rotation.CheckCompleteConditionMethod = script_rotation.CheckMissionIsCompleted;
                rotation.OnHandleMissionFail = script_rotation.RestoreConfig;
                break;

            case 4:
                Tutorial_Mission pan = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.16f,
                    image: "camera-control-panning",
                    title: "Camera Panning",
                    desc: "Holding down spacebar, \nclick and drag to pan the camera.",
                    isNeedToShowPrevButton: false,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                // As with rotation, constructing this checker subscribes it to each viewport's pan
                // event.
                Tutorial_CameraPan script_pan = new Tutorial_CameraPan();

                pan.CheckCompleteConditionMethod = script_pan.CheckMissionIsCompleted;
                pan.OnHandleMissionFail = script_pan.RestoreConfig;
                break;

            case 5:
                // Viewport colliders switched off by StartTutorial are turned back on, and each
                // camera orbit is reset, before the snail section starts.
                foreach (Viewport item in ViewportsManager.Instance.ViewportList)
                {
                    item.GetComponent<BoxCollider>().enabled = true;
                    item.ViewportCameraRig.OrbitControl.reset(false);
                }

                // No checker is attached to this intro panel; only the blinking next button is set
                // on it.
                Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.2f,
                    image: "snail",
                    title: "",
                    desc: "Next, learn basic features while \nbuilding a snail",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true)
                    .BlinkNextButton = true;

                Tutorial_EventGuard.BlockAllWOScene();

                break;

            case 6: // Que user to select a brick
                Tutorial_Mission selectBrick = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.25f,
                    image: "select-1x2",
                    title: "",
                    desc: "Click the Brick 1 x 2 to select.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_SelectABrick script_selectBrick = new Tutorial_SelectABrick();

                selectBrick.CheckCompleteConditionMethod = script_selectBrick.CheckMissionIsCompleted;
                selectBrick.OnHandleMissionFail = script_selectBrick.RestoreConfig;
                break;

            case 7: // Ask user to rotate a brick
                Tutorial_Mission rotateBrick = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.3f,
                    image: "rotate-1x2",
                    title: "",
                    desc: "Using arrow keys, rotate \nBrick 1 x 2.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 1,
                    isNeedToShowNextButton: true);

                Tutorial_RotateABrick script_rotateBrick = new Tutorial_RotateABrick();

                rotateBrick.CheckCompleteConditionMethod = script_rotateBrick.CheckMissionIsCompleted;
                rotateBrick.OnHandleMissionFail = script_rotateBrick.RestoreConfig;
                break;

            case 8: // Ask user to place a brick
                Tutorial_Mission place2x3Brick = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.35f,
                    image: "place-1x2",
                    title: "",
                    desc: "Select and drag the Brick 1 x 2\nto place on the Plate 2 x 3.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_Place2x3Brick script_place2x3Brick = new Tutorial_Place2x3Brick();

                place2x3Brick.CheckCompleteConditionMethod = script_place2x3Brick.CheckMissionIsCompleted;
                place2x3Brick.OnHandleMissionFail = script_place2x3Brick.RestoreConfig;
                break;

            case 9: // Ask user to place a inverted45_2x2 brick and two 1x3 bricks
                Tutorial_Mission placeInverted45_2x2 = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.40f,
                    image: "place-an-inverted45",
                    title: "",
                    desc: "Now, place an inverted 45 2 x 2 \nand two 1 x 3 bricks.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_PlaceInverted45_2x2 script_placeInverted45_2x2 = new Tutorial_PlaceInverted45_2x2();

                placeInverted45_2x2.CheckCompleteConditionMethod = script_placeInverted45_2x2.CheckMissionIsCompleted;
                placeInverted45_2x2.OnHandleMissionFail = script_placeInverted45_2x2.RestoreConfig;
                break;

            case 10: // Ask user to place a brick 1x2 and slope33
                Tutorial_Mission placeSlope33 = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.45f,
                    image: "place-a-brick1x2",
                    title: "",
                    desc: "Place the Brick 1 x 2 \nand the Slope 33 3 x 2.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_Place33_3x2 script_placeSlope33 = new Tutorial_Place33_3x2();

                placeSlope33.CheckCompleteConditionMethod = script_placeSlope33.CheckMissionIsCompleted;
                placeSlope33.OnHandleMissionFail = script_placeSlope33.RestoreConfig;
                break;

            case 11: // Ask user to search a brick
                Tutorial_Mission searchBrick = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.51f,
                    image: "search",
                    title: "",
                    desc: "Type in 'antenna small' \nin the search field.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                // The search checker is handed the current building palette insert panel.
                Tutorial_Feelers_Search script_searchBrick = new Tutorial_Feelers_Search(BuildingPalettePanel_Insert.Current);

                searchBrick.CheckCompleteConditionMethod = script_searchBrick.CheckMissionIsCompleted;
                searchBrick.OnHandleMissionFail = script_searchBrick.RestoreConfig;
                break;

            case 12: // Ask user to place two feelers
                Tutorial_Mission placeFeelers = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.53f,
                    image: "drag-and-drop",
                    title: "",
                    desc: "Drag and drop the parts \nto create feelers.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                Tutorial_PlaceFeelers script_placeFeelers = new Tutorial_PlaceFeelers();

                placeFeelers.CheckCompleteConditionMethod = script_placeFeelers.CheckMissionIsCompleted;
                placeFeelers.OnHandleMissionFail = script_placeFeelers.RestoreConfig;
                break;

            case 13: // Ask user to select all the feeler parts
                Tutorial_Mission selectFeelers = null;

                // macOS editor and player builds get the Cmd image and text; every other platform
                // gets Ctrl.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    selectFeelers = Tutorial_Mission.Instantiate(
                        yPosOfMissionPanel: 0.6f,
                        image: "multi-select-cmd",
                        title: "",
                        desc: "Holding down Cmd, \nselect all the feeler parts.",
                        isNeedToShowPrevButton: true,
                        numberOfShowingRemainingClick: 2,
                        isNeedToShowNextButton: true);
                }
                else
                {
                    selectFeelers = Tutorial_Mission.Instantiate(
                        yPosOfMissionPanel: 0.6f,
                        image: "multi-select-ctrl",
                        title: "",
                        desc: "Holding down Ctrl, \nselect all the feeler parts.",
                        isNeedToShowPrevButton: true,
                        numberOfShowingRemainingClick: 2,
                        isNeedToShowNextButton: true);
                }

                Tutorial_SelectFeelers script_selectFeelers = new Tutorial_SelectFeelers();

                selectFeelers.CheckCompleteConditionMethod = script_selectFeelers.CheckMissionIsCompleted;
                selectFeelers.OnHandleMissionFail = script_selectFeelers.RestoreConfig;
                break;

            case 14: // Ask user to apply an black color to feelers
                Tutorial_Mission changeColor_feelers = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.7f,
                    image: "choose-black",
                    title: "",
                    desc: "Choose Black \nfrom the Color Palette.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_ChangeColors_Feelers script_changeColors_feelers = new Tutorial_ChangeColors_Feelers();

                changeColor_feelers.CheckCompleteConditionMethod = script_changeColors_feelers.CheckMissionIsCompleted;
                changeColor_feelers.OnHandleMissionFail = script_changeColors_feelers.RestoreConfig;
                break;

            case 15: // Ask user to apply an red color to shell
                Tutorial_Mission changeColor_shell = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.75f,
                    image: "shell-color-change",
                    title: "",
                    desc: "Change the color of the shell \ninto Red.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 2,
                    isNeedToShowNextButton: true);

                Tutorial_ChangeColors_Shell script_changeColors_shell = new Tutorial_ChangeColors_Shell();

                changeColor_shell.CheckCompleteConditionMethod = script_changeColors_shell.CheckMissionIsCompleted;
                changeColor_shell.OnHandleMissionFail = script_changeColors_shell.RestoreConfig;
                break;

            case 16: // Ask user to angle a feeler
                Tutorial_Mission angle = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.8f,
                    image: "hinge",
                    title: "",
                    desc: "Select a feeler, click Hinge, then drag the green arrow to angle it.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                Tutorial_Hinge script_angle = new Tutorial_Hinge();

                angle.CheckCompleteConditionMethod = script_angle.CheckMissionIsCompleted;
                angle.OnHandleMissionFail = script_angle.RestoreConfig;
                break;

            case 17:
                // Completion is recorded on reaching the congratulations stage, before the share
                // and finish stages, so the flag is already set if the user leaves afterwards.
                _tutorialState.CompletedSnailTutorial.Value = true;

                Tutorial_Mission congrat = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.9f,
                    image: null,
                    title: "",
                    desc: "Congrats! You just finished building a snail using Studio.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                congrat.BlinkNextButton = true;

                Tutorial_Congrat script_congrat = new Tutorial_Congrat();
                congrat.CheckCompleteConditionMethod = script_congrat.CheckMissionIsCompleted;
                congrat.OnHandleMissionFail = script_congrat.RestoreConfig;
                break;

            case 18:
                Tutorial_Mission share = Tutorial_Mission.Instantiate(
                    yPosOfMissionPanel: 0.95f,
                    image: "brickhead",
                    title: "",
                    desc: "Share designs on My Studio or Wanted List on PriviNex.",
                    isNeedToShowPrevButton: true,
                    numberOfShowingRemainingClick: 0,
                    isNeedToShowNextButton: true);

                share.BlinkNextButton = true;

                Tutorial_Share script_share = new Tutorial_Share();
                share.CheckCompleteConditionMethod = script_share.CheckMissionIsCompleted;
                share.OnHandleMissionFail = script_share.RestoreConfig;
                break;

            // Reached for stage 0, for stage 19 after the share panel, or for any other value
            // outside 1 to 18; submitting removes the dialog and then runs Finish.
            default: // Complete Tutorial
                Tutorial_Finish tutorial_finish = Tutorial_Finish.Instantiate();
                tutorial_finish.onSubmit += () =>
                {
                    UnityEngine.Object.DestroyImmediate(tutorial_finish.gameObject);
                    Finish();
                };
                break;
        }
    }

    public void disableAllEventForTutorial()
    {
        // Finish sets these three flags back to false; the viewport flag is set on the current
        // viewport only.
        KeyboardShortCutManager.current.IgnoreEvent = true;
        MenuHandler.Current.IgnoreEvent = true;
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = true;
    }

    /// <summary>
    /// Disable all collider on scene
    /// </summary>
    public List<BoxCollider> disableAllColliders()
    {
        // Only colliders enabled at this moment are recorded, so colliders that were already
        // disabled stay off after the restore.
        List<BoxCollider> boxColliders = new List<BoxCollider>();
        // FindObjectsOfType skips inactive objects, so colliders on objects that are inactive now
        // are neither disabled nor recorded.
        BoxCollider[] colliders = UnityEngine.Object.FindObjectsOfType<BoxCollider>();
        foreach (BoxCollider collider in colliders)
        {
            if (collider.enabled)
            {
                boxColliders.Add(collider);
                collider.enabled = false;
            }
        }

        // Mesh colliders are switched off and recorded separately, so Finish can turn them back
        // on.
        m_initialMeshColliders = new List<MeshCollider>();
        MeshCollider[] meshColliders = UnityEngine.Object.FindObjectsOfType<MeshCollider>();

        foreach (MeshCollider meshCollider in meshColliders)
        {
            if (meshCollider.enabled)
            {
                //!!!!! mesh colliders can not be concluded in backup since not all instances inherit from box collider
                m_initialMeshColliders.Add(meshCollider);
                meshCollider.enabled = false;
            }
        }

        // The box list goes back to the caller while the mesh list stays in the field; Finish
        // restores both.
        return boxColliders;
    }

    /// <summary>
    /// Restore all collider on scene
    /// </summary>
    public void restoreColliders(List<BoxCollider> boxCollidersBackup)
    {
        // A null backup, as when StartTutorial never ran, leaves everything as it is.
        if (boxCollidersBackup is null) return;
        foreach (BoxCollider collider in boxCollidersBackup)
        {
            // Destroyed colliders read as null in Unity and are skipped.
            if (collider != null)
            {
                collider.enabled = true;
            }
        }
    }

    /// <summary>
    /// Clear all objects
    /// </summary>
    public void ClearScene(bool destroyAllBricks = true)
    {
        // Tutorial helpers are destroyed before the selection is cleared and the bricks are
        // removed.
        Tutorial_BlinkSprite.DestroyAll();
        Tutorial_EventGuard.DestroyAll();

        SelectionManager.Instance.clearSelection();

        // Each link in the chain is null-checked, so with no loaded file or no active model only
        // the helpers and the selection are cleared.
        if (destroyAllBricks && _loadedFileService.LoadedFile is not null && _loadedFileService.LoadedFile.ActiveModel is not null && _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList is not null)
        {
            _belleMex.removeBricks(_loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList);
        }
    }
}
