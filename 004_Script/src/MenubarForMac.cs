/*
 * Mirrors the app's state onto the native macOS menu bar and sends native menu clicks back into
 * the app. A native plugin queues menu commands as strings. Update drains that queue each frame,
 * parses each command and passes the chosen item title to the menu handler or to the recent-files
 * logic. Update also refreshes item enablement and labels every frame, and runs a selection-based
 * pass only in frames after the selection changed. Undo/redo, recent files and login state are
 * refreshed from events subscribed in Start, native items are addressed by their title string, and
 * native calls are made only in a macOS player.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.UI_Script;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio;
using UnityEngine;
using Zenject;
using Application = UnityEngine.Application;
using RuntimePlatform = UnityEngine.RuntimePlatform;

public class MenubarForMac : MonoBehaviour
{
	/// <summary>
	/// Assigned at the end of Start and cleared in OnDestroy, so it stays null on other platforms,
	/// where Start returns early.
	/// </summary>
	public static MenubarForMac Current;
	private IPriviNexLoginService _loginService;
	private global::Script.Preference.IBasePlatePreferences _basePlatePreferences;
	/// <summary>
	/// Read by updateMenuItemGeneral: while menus are blocked by a dialog, true keeps the Edit menu
	/// enabled.
	/// </summary>
	public bool PassUndoRedoForDialog;
	/// <summary>
	/// Set by the selection change handler and consumed once in the next Update, so many selection
	/// changes within one frame cost a single refresh.
	/// </summary>
	private bool isNeedToUpdateMenuBySeletionState;
	private ILoadedFileService _loadedFileService;
	private SignalBus _signalBus;
	private IShadowRoot _shadowRoot;
	private IViewStack _viewStack;
	/// <summary>
	/// Native entry points of the MenuBar plugin; every string argument is a menu item title, or a
	/// newline-separated path of titles such as "Viewport\nAdd Viewport".
	/// </summary>
	[DllImport("MenuBar", EntryPoint = "initMenuBarForBuild")]
	private static extern void initMenuBarForBuild();

	[DllImport("MenuBar", EntryPoint = "initMenuBarForIns")]
	private static extern void initMenuBarForIns();

	[DllImport("MenuBar", EntryPoint = "getCommandSize")]
	private static extern int getCommandSize();

	/// <summary>
	/// Returns a pointer to the oldest queued command string, which Update reads as ANSI text
	/// before removeCommand drops it.
	/// </summary>
	[DllImport("MenuBar", EntryPoint = "getCommand")]
	private static extern IntPtr getCommand();

	[DllImport("MenuBar", EntryPoint = "removeCommand")]
	private static extern void removeCommand();

	[DllImport("MenuBar", EntryPoint = "isInitialized")]
	private static extern bool isInitialized();

	[DllImport("MenuBar", EntryPoint = "enable")]
	private static extern void enable(string target);

	[DllImport("MenuBar", EntryPoint = "enableAction")]
	private static extern void enableAction(string target);

	[DllImport("MenuBar", EntryPoint = "disable")]
	private static extern void disable(string target);

	[DllImport("MenuBar", EntryPoint = "disableAction")]
	private static extern void disableAction(string target);

	[DllImport("MenuBar", EntryPoint = "setCheck")]
	private static extern void setCheck(string target, bool state);

	/// <summary>
	/// Callers always pass the item's original title as the first argument, even after a rename, as
	/// with "Hide Ground" when it is shown as "Show Ground".
	/// </summary>
	[DllImport("MenuBar", EntryPoint = "setName")]
	private static extern void setName(string target, string newName);

	/// <summary>
	/// The last flag is true only for "Clear Recent List", the one added item later addressed by
	/// title through disable; recent paths are added with false.
	/// </summary>
	[DllImport("MenuBar", EntryPoint = "addMenuItem")]
	private static extern void addMenuItem(string target, string newMenuItemName, bool isRegisterToMap);

	[DllImport("MenuBar", EntryPoint = "addSeparator")]
	private static extern void addSeparator(string target);

	[DllImport("MenuBar", EntryPoint = "clearSubMenu")]
	private static extern void clearSubMenu(string target);

	[DllImport("MenuBar", EntryPoint = "setVersion")]
	private static extern void setVersion(string target);

	private static void SetEnabled(string name, bool value)
	{
		if (value)
		{
			enable(name);
		}
		else
		{
			disable(name);
		}
	}

	/// <summary>
	/// Example: in full screen the "Enter Full Screen" item is relabelled "Exit Full Screen";
	/// otherwise it gets its original title back, with the original title as the key in both cases.
	/// </summary>
	private void ChangeFullScreenLabel(bool isFullScreen)
	{
		var title1 = "Enter Full Screen";
		var title2 = title1;
		var title3 = "Exit Full Screen";
		if (isFullScreen)
		{
			setName(title1, title3);
		}
		else
		{
			setName(title1, title2);
		}
	}

	/// <summary>
	/// The selection pass comes before the general pass, so the general pass has the last word on
	/// Copy, Cut and Paste, for example disabling all three while a text box has focus and the
	/// clipboard is not empty.
	/// </summary>
	private void Update()
	{
		if (Application.isEditor)
		{
			return;
		}

		if (Application.platform != RuntimePlatform.OSXPlayer)
		{
			return;
		}

		// The queue size is re-read after every command, and the loop ends once it reaches zero.
		for (var count = getCommandSize(); count > 0; count = getCommandSize())
		{
			var command = Marshal.PtrToStringAnsi(getCommand());

			// The command is copied into a managed string and removed before handling, so a
			// handler that throws cannot leave it at the head of the queue to be replayed every
			// frame.
			removeCommand();

			handleCommand(command);
		}

		if (isNeedToUpdateMenuBySeletionState == true)
		{
			isNeedToUpdateMenuBySeletionState = false;
			updateMenuItemBySelectionState();
		}

		updateMenuItemGeneral();
	}

	/// <summary>
	/// Expects "Select:&lt;path&gt;:&lt;third field&gt;"; anything that is not exactly three
	/// colon-separated parts with "Select" first is dropped, and the third field is unused.
	/// Example: "Select:Edit\nUndo:x" yields the path "Edit\nUndo", whose last title "Undo" goes to
	/// handleMenuSelection.
	/// </summary>
	private void handleCommand(string command)
	{
		if (command == null)
		{
			return;
		}

		var items = command.Split(':');
		if (items.Length != 3)
		{
			return;
		}

		if (items[0].Equals("Select") == false)
		{
			return;
		}
		// items[0] is rootMenuItem. if you want, you may write code for specific rootMenu.

		var menu = items[1].Split('\n');
		// Only the leaf title is forwarded, so the menu handler identifies an item by its own
		// title whichever menu holds it.
		var lastMenu = menu[menu.Length - 1];

		// A leaf under "Open Recent" is a model path added by updateOpenRecentMenu or the clear
		// entry, so it is handled here instead of by the menu handler.
		if (menu.Length > 1 && menu[menu.Length - 2].Equals("Open Recent") == true)
		{
			/* some code for 'Open Recent' sub menu */
			var recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;

			lastMenu = menu[menu.Length - 1];
			if (lastMenu.Equals("Clear Recent List"))
			{
				recentlyOpenedModels.Clear();
			}
			else
			{
                // The home screen is closed before the model at the chosen path is opened.
                MenuHandler.Current.CloseHomeScreen();
				BelleMexWrapper.Instance.openModelByPath(lastMenu, false);
			}
		}
		else
		{
			if (MenuHandler.Current != null)
			{
				// Nothing happens if no menu handler exists yet.
				MenuHandler.Current.handleMenuSelection(lastMenu, null, true);
			}
		}
	}

	/// <summary>
	/// Login changes and the home screen opening or closing all refresh the same items, because the
	/// upload and Build Together entries depend on both.
	/// </summary>
	private void OnLoginStateChanged(LoginStateChangedSignal signal)
	{
		UpdateLoginState();
	}

	private void OnHomeScreenClosed(HomeScreenClosedSignal signal)
	{
		UpdateLoginState();
	}

	private void OnHomeScreenOpened(HomeScreenOpenSignal signal)
	{
		UpdateLoginState();
	}

	/// <summary>
	/// Example: logged in with no home screen view found, "Sign in..." shows the user id with its
	/// action turned off, and "Sign Out", "Upload to My Studio..." and "Build Together" are
	/// enabled; logged out, those three are disabled and the sign-in item gets its title back.
	/// </summary>
	private void UpdateLoginState()
	{
		// True when the view stack yields a home screen view; the view itself is discarded.
		var result = _viewStack.GetView<IHomeScreenView>(out _);

		if (_loginService.IsLoggedIn)
		{
			setName("Sign in...", _loginService.LoggedInUser.UserId);
			enable("Sign Out");
			disableAction("Sign in...");

			SetEnabled("Upload to My Studio...", !result);
			SetEnabled("Build Together", !result);
		}
		else
		{
			setName("Sign in...", "Sign in...");
			disable("Sign Out");
			enableAction("Sign in...");
			disable("Upload to My Studio...");
			disable("Build Together");
		}
	}

	/// <summary>
	/// Rebuilds the submenu from scratch: paths in reverse list order, a separator if any exist,
	/// then "Clear Recent List". Example: the list [a, b] gives b, a, separator, Clear Recent List;
	/// an empty list gives only the clear entry, disabled.
	/// </summary>
	private void updateOpenRecentMenu()
	{
		clearSubMenu("Open Recent");

		for (var recentIdx = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1; recentIdx >= 0; recentIdx--)
		{
			var path = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[recentIdx];
			addMenuItem("Open Recent", path, false);
		}

		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count != 0)
		{
			addSeparator("Open Recent");
		}

		addMenuItem("Open Recent", "Clear Recent List", true);

		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0)
		{
			disable("Clear Recent List");
		}
	}

	/// <summary>
	/// Driven by the undo manager's change event instead of per frame; each item is enabled only
	/// while its stack is non-empty.
	/// </summary>
	private void updateMenuItemByUndoRedo()
	{
		if (UndoRedoManager.Instance.IsEmpty_Redo == true)
		{
			disable("Redo");
		}
		else
		{
			enable("Redo");
		}

		if (UndoRedoManager.Instance.IsEmpty_Undo == true)
		{
			disable("Undo");
		}
		else
		{
			enable("Undo");
		}
	}

	/// <summary>
	/// The home screen test here looks only at the top of the view stack, unlike UpdateLoginState,
	/// which asks the stack for a home screen view through GetView.
	/// </summary>
	private void updateMenuItemGeneral()
	{
		var homeScreenIsOpen = _viewStack.GetViewAtTop() is IHomeScreenView;

		// While a UI event-filter tag is registered or an overlay shadow panel exists, every
		// top-level menu is disabled and the rest of the refresh is skipped, unless the home
		// screen is on top.
		if (!homeScreenIsOpen && (UICamera.filterEventNotifyByTag.Count > 0 || _shadowRoot.HasAtLeastOneOverlayShadowPanel))
		{
			disable("File");
			disable("Edit");
			disable("Model");
			disable("View");
			disable("Tools");
			disable("PriviNex");
			disable("Help");

			if (PassUndoRedoForDialog)
			{
				enable("Edit");
			}
			return;
		}

		enable("File");
		SetEnabled("Edit", !homeScreenIsOpen);
		SetEnabled("Model", !homeScreenIsOpen);
		enable("View");
		enable("Tools");
		enable("PriviNex");
		enable("Help");

		// Copy and Cut are only ever enabled here, and disabled only while a text box has focus;
		// disabling them for an empty selection is left to updateMenuItemBySelectionState.
		if (CopyNPasteManager.Instance.IsEmpty == true)
		{
			disable("Paste");
		}
		else
		{
			if (KeyboardShortCutManager.IsFocusInTextBox())
			{
				disable("Paste");
				disable("Copy");
				disable("Cut");
			}
			else
			{
				enable("Paste");

				if (SelectionManager.Instance.SelectingCount != 0)
				{
					enable("Copy");
					enable("Cut");
				}
			}
		}

		if (BelleMex.Instance.getNumberOfHiddenParts() != 0)
		{
			enable("Show All");
		}
		else
		{
			disable("Show All");
		}

		if (_basePlatePreferences.IsHidden.Value == true)
		{
			setName("Hide Ground", "Show Ground");
		}
		else
		{
			setName("Hide Ground", "Hide Ground");
		}

		// Save, Save As and Export As change only once the native side reports itself initialized;
		// Save also needs a loaded file with unsaved changes, and a null loaded file counts as
		// unmodified.
		if (isInitialized() == true)
		{
			SetEnabled("Save", !homeScreenIsOpen && _loadedFileService.LoadedFile?.IsModified == true);
			SetEnabled("Save As", !homeScreenIsOpen && _loadedFileService.LoadedFile != null);
			SetEnabled("Export As", !homeScreenIsOpen && _loadedFileService.LoadedFile != null);
		}

		SetEnabled("Render Image", !homeScreenIsOpen);

		if (StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0)
		{
			disable("Remove Step(s)");
		}
		else
		{
			enable("Remove Step(s)");
		}

		SetEnabled("Zoom In", !homeScreenIsOpen);
		SetEnabled("Zoom Out", !homeScreenIsOpen);
		SetEnabled("Zoom to Fit", !homeScreenIsOpen);
		SetEnabled("Viewport", !homeScreenIsOpen);
		SetEnabled("Orientation", !homeScreenIsOpen);
		SetEnabled("Hide Ground", !homeScreenIsOpen);

		// The viewport items are addressed by their full path under the Viewport menu.
		var addViewport = ViewportsManager.Instance.IsPossibleToAddNewViewport();
		SetEnabled("Viewport\nAdd Viewport", addViewport);
		var removeViewport = ViewportsManager.Instance.IsPossibleToRemoveViewport();
		SetEnabled("Viewport\nDelete Viewport", removeViewport);

		if (Script.UI_Script.RecentWidget.RecentWidget.Current == null)
		{
			setName("Show Recently Used Parts", "Show Recently Used Parts");
		}
		else
		{
			setName("Show Recently Used Parts", "Hide Recently Used Parts");
		}

		SetEnabled("Show Recently Used Parts", !homeScreenIsOpen);

		// With no building palette panel, the label is left as it was.
		if (BuildingPalettePanel.Current != null)
		{
			if (BuildingPalettePanel.Current.IsCollapsed)
			{
				setName("Expand Building Palette", "Expand Building Palette");
			}
			else
			{
				setName("Expand Building Palette", "Collapse Building Palette");
			}
		}

		SetEnabled("Expand Building Palette", !homeScreenIsOpen);

		// "Show All Panels" appears only when both the right panel and the building palette panel
		// are minimized.
		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
		{
			setName("Hide All Panels", "Show All Panels");
		}
		else
		{
			setName("Hide All Panels", "Hide All Panels");
		}

		SetEnabled("Hide All Panels", !homeScreenIsOpen);

		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized == true)
		{
			setName("Hide Side Panel", "Show Side Panel");
		}
		else
		{
			setName("Hide Side Panel", "Hide Side Panel");
		}

		SetEnabled("Hide Side Panel", !homeScreenIsOpen);

		ChangeFullScreenLabel(Screen.fullScreen);

		SetEnabled("Instruction Maker", !homeScreenIsOpen);
		SetEnabled("Welcome to Studio", !homeScreenIsOpen);
		SetEnabled("Preferences", !homeScreenIsOpen);
	}

	/// <summary>
	/// Copy, Cut and Delete follow whether any brick is selected, while Hide and Show Only Selected
	/// Bricks are also enabled when only steps are selected.
	/// </summary>
	private void updateMenuItemBySelectionState()
	{
		if (SelectionManager.Instance.SelectingCount == 0)
		{
			disable("Copy");
			disable("Cut");
			disable("Delete");
		}
		else
		{
			enable("Copy");
			enable("Cut");
			enable("Delete");
		}

		if (SelectionManager.Instance.SelectingCount == 0 && (StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0))
		{
			disable("Hide");
			disable("Show Only Selected Bricks");
		}
		else
		{
			enable("Hide");

			//If every selected brick is hided, than change the label into 'Show'.
			var isShow = true;
			foreach (var brickVisualElement in SelectionManager.Instance.SelectingList)
			{
				if (brickVisualElement.IsHided == false)
				{
					isShow = false;
					break;
				}
			}

			// The item is renamed in both directions, but its native key stays the original title
			// "Hide".
			if (isShow == true)
			{
				setName("Hide", "Show");
			}
			else
			{
				setName("Hide", "Hide");
			}

			enable("Show Only Selected Bricks");
		}

		// Release Submodel needs exactly one selected brick that is a user-level submodel or
		// assembly; Edit Submodel is enabled only when that brick is a submodel.
		if (SelectionManager.Instance.SelectingCount == 1)
		{
			if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly() == true)
			{
				enable("Release Submodel");

				if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel == true)
				{
					enable("Edit Submodel");
				}
			}
			else
			{
				disable("Release Submodel");
				disable("Edit Submodel");
			}
		}
		else
		{
			disable("Release Submodel");
		}

		// Create into Submodel needs at least two selected bricks.
		if (SelectionManager.Instance.SelectingCount > 1)
		{
			enable("Create into Submodel");
		}
		else
		{
			disable("Create into Submodel");
		}
	}

	private void HandleSelectingBrickChanged()
	{
		isNeedToUpdateMenuBySeletionState = true;
	}

	/// <summary>
	/// Relies on the services stored by Init. The version label is set only when version info
	/// exists, and Current is assigned after every subscription is in place.
	/// </summary>
	private void Start()
	{
		if (Application.platform != RuntimePlatform.OSXPlayer)
		{
			return;
		}

		initMenuBarForBuild();

		var versionInfo = LocalRepository.Instance.getVersionInfo();
		if (versionInfo != null)
		{
			setVersion("Version " + versionInfo.version.ToStringForDisplay());
		}

		updateOpenRecentMenu();
		Preferences.Instance.RecentlyOpenedModels.onChanged += updateOpenRecentMenu;

		_signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		_signalBus.Subscribe<HomeScreenClosedSignal>(OnHomeScreenClosed);
		_signalBus.Subscribe<HomeScreenOpenSignal>(OnHomeScreenOpened);
		
		EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectingBrickChanged);

		UndoRedoManager.Instance.onChanged += updateMenuItemByUndoRedo;

		// Sets the initial login-dependent items, since no signal has fired yet for this instance.
		UpdateLoginState();

		Current = this;
	}

	/// <summary>
	/// Also runs on other platforms, where Start subscribed nothing; TryUnsubscribe and removing a
	/// delegate that was never added leave things unchanged there.
	/// </summary>
	private void OnDestroy()
	{
		UndoRedoManager.Instance.onChanged -= updateMenuItemByUndoRedo;
		Preferences.Instance.RecentlyOpenedModels.onChanged -= updateOpenRecentMenu;

		_signalBus.TryUnsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		_signalBus.TryUnsubscribe<HomeScreenClosedSignal>(OnHomeScreenClosed);
		_signalBus.TryUnsubscribe<HomeScreenOpenSignal>(OnHomeScreenOpened);

		EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectingBrickChanged);

		Current = null;
	}

	/// <summary>
	/// Zenject injection entry; stores the services used by Start, the refresh passes and the
	/// signal handlers.
	/// </summary>
	[Inject]
	public void Init(
		IPriviNexLoginService loginService,
		IBasePlatePreferences basePlatePreferences,
		ILoadedFileService loadedFileService,
		SignalBus signalBus,
		IShadowRoot shadowRoot,
		IViewStack viewStack)
	{
		_loginService = loginService;
		_basePlatePreferences = basePlatePreferences;
		_loadedFileService = loadedFileService;
		_signalBus = signalBus;
		_shadowRoot = shadowRoot;
		_viewStack = viewStack;
	}
}
