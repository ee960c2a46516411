/*
 * Connects a native macOS menu bar plugin to the app. On the macOS player, Start builds the menu
 * and subscribes to recent-file, undo/redo and page-selection events. Each frame, Update drains
 * menu commands from the plugin and routes them either to recent-file handling or to
 * Ins_MenuHandler. Update then applies a deferred selection-based refresh when one is flagged, and
 * re-syncs Paste, the panel toggles, Save and the full-screen label. Every menu call addresses an
 * item by a title string.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Zenject;
using Script.Services;

public class Ins_MenubarForMac : MonoBehaviour
{

		/// <summary>
		/// Native entry points in the MenuBar plugin. Items are passed by title, and getCommand
		/// returns a pointer that Update reads as an ANSI string.
		/// </summary>
		[DllImport("MenuBar")]
		private static extern void initMenuBarForIns ();

		[DllImport("MenuBar")]
		private static extern void initMenuBarForBuild ();

		[DllImport("MenuBar")]
		private static extern int getCommandSize ();

		[DllImport("MenuBar")]
		private static extern System.IntPtr getCommand ();

		[DllImport("MenuBar")]
		private static extern void removeCommand ();

		[DllImport("MenuBar")]
		private static extern bool isInitialized ();

		[DllImport("MenuBar")]
		private static extern void enable (string target);

        [DllImport("MenuBar")]
        private static extern void enableAction(string target);


        [DllImport("MenuBar")]
        private static extern void disable(string target);

        [DllImport("MenuBar")]
        private static extern void disableAction(string target);

        [DllImport("MenuBar")]
        private static extern void setCheck(string target, bool state);

        [DllImport("MenuBar")]
        private static extern void setName(string target, string newName);

        [DllImport("MenuBar")]
        private static extern void addMenuItem (string target, string newMenuItemName, bool isRegisterToMap);

		[DllImport("MenuBar")]
		private static extern void addSeparator (string target);

		[DllImport("MenuBar")]
		private static extern void clearSubMenu (string target);

		[DllImport("MenuBar")]
		private static extern void setVersion (string target);

		/// <summary>
		/// The selection-changed event sets this and Update clears it, so several selection changes
		/// in one frame cause only one refresh of the arrange, copy and delete items.
		/// </summary>
		private bool isNeedToUpdateMenuBySeletionState = false;

		// inject
		ILoadedFileService _loadedFileService = default;

        /// <summary>
        /// The item is always addressed by "Enter Full Screen", even while its label reads "Exit
        /// Full Screen".
        /// </summary>
        private void ChangeFullScreenLabel(bool isFullScreen)
        {
            string targetName = "Enter Full Screen";
            string defaultName = "Enter Full Screen";
            string fullScreenName = "Exit Full Screen";

            if (isFullScreen)
            {
                setName(targetName, fullScreenName);
            }
            else
            {
                setName(targetName, defaultName);
            }
        }

		void Update ()
		{
				// Menu calls are made only in a built macOS player, which matches the platform
				// check in Start.
				if (Application.isEditor || Application.platform != RuntimePlatform.OSXPlayer)
						return;

				// The size is read again after each removal, so the loop ends only when the plugin
				// reports zero pending commands.
				int commandSize = getCommandSize ();
				while (commandSize > 0) {

						// The managed string is copied from the pointer before removeCommand is
						// called.
						string command = Marshal.PtrToStringAnsi (getCommand ());
						removeCommand ();

						handleCommand (command);

						commandSize = getCommandSize ();
				}

				if (isNeedToUpdateMenuBySeletionState) {
						isNeedToUpdateMenuBySeletionState = false;

						updateMenuItemBySelectionState ();
				}
                       
				// This runs every frame rather than on events, so Paste, the panel labels, Save
				// and the full-screen label follow state that raises no event here.
				updateMenuItemGeneral ();
		}

		/// <summary>
		/// Accepts only non-null text that splits into exactly three colon-separated parts and
		/// starts with "Select". The middle part holds menu titles joined by newlines.
		/// </summary>
		private void handleCommand (string command)
		{
				if (command == null)
						return;

				// Commands are dropped, not deferred, while UICamera's tag filter has any entries.
				if (UICamera.filterEventNotifyByTag.Count > 0)
						return;

				string[] arr = command.Split (':');
				if (arr.Length != 3)
						return;

				if (!arr [0].Equals ("Select"))
						return;

				string[] commandPath = arr [1].Split ('\n');

				string menuTitle;
                // Example: for "File\nOpen Recent\nClear Recent List", the second-to-last title is
                // "Open Recent", so the list is cleared. Any other last title under that submenu
                // is opened as a model path. The length check covers paths with a single title.
                if (commandPath.Length > 1 && commandPath[commandPath.Length - 2].Equals("Open Recent"))
                {
                        // 'Open Recent' handling
                        RecentlyOpenedModels models = Preferences.Instance.RecentlyOpenedModels;
                        menuTitle = commandPath [commandPath.Length - 1];
                        if (menuTitle.Equals ("Clear Recent List")) {
                                models.Clear ();
                        } else {
                                BelleMexWrapper.Instance.openModelByPath (menuTitle, false);
                        }
                } else {
					// Only the leaf title is passed on, so equal titles in different menus reach
					// handleMenuSelection in the same way.
					menuTitle = commandPath [commandPath.Length - 1];
					if (Ins_MenuHandler.Current != null) {
						Ins_MenuHandler.Current.handleMenuSelection(menuTitle);
					}
				}
		}

		private void updateLoginState ()
		{
			if (PriviNexLoginService.Instance.IsLoggedIn) {
				setName("Log in...", PriviNexLoginService.Instance.LoggedInUser?.UserId);
				enable("Log Out");
				disableAction("Log in...");
				enable("Upload to My Baseplate...");
				enable("Build Together");
			} else {
				setName("Log in...", "Log in...");
				disable("Log Out");
				enableAction("Log in...");
				disable("Upload to My Baseplate...");
				disable("Build Together");
			}
		}

		/// <summary>
		/// Rebuilds the submenu from scratch on every change: the entries, then a separator if any
		/// exist, then "Clear Recent List", which is disabled when the list is empty.
		/// </summary>
		private void updateOpenRecentMenu ()
		{
				RecentlyOpenedModels models = Preferences.Instance.RecentlyOpenedModels;

				clearSubMenu ("Open Recent");

				// The loop walks backwards, so the last list entry becomes the first menu item.
				for (int i = models.RecentlyOpenedModelPathList.Count - 1; i >= 0; --i) {
						string path = models.RecentlyOpenedModelPathList [i];

						addMenuItem ("Open Recent", path, false);
				}

				if (models.RecentlyOpenedModelPathList.Count > 0) {
						addSeparator ("Open Recent");
				}

				// Only this item passes true for registering to the map; path items pass false.
				addMenuItem ("Open Recent", "Clear Recent List", true);

				if (models.RecentlyOpenedModelPathList.Count == 0)
						disable ("Clear Recent List");
		}

		/// <summary>
		/// Runs on each UndoRedoManager change. An empty redo or undo stack disables that item.
		/// </summary>
		private void updateMenuItemByUndoRedo ()
		{
				if (UndoRedoManager.Instance.IsEmpty_Redo)
						disable ("Redo");
				else
						enable ("Redo");

				if (UndoRedoManager.Instance.IsEmpty_Undo)
						disable ("Undo");
				else
						enable ("Undo");
		}

		private void updateMenuItemGeneral ()
		{
				// Paste is enabled only when the clipboard manager holds content and no text box
				// has focus.
				if (CopyNPasteManager.Instance.IsEmpty)
						disable ("Paste");
				else {
						// if focus on text box, disable 'Paste' menuitem
						if (KeyboardShortCutManager.IsFocusInTextBox ())
								disable ("Paste");
						else
								enable ("Paste");
				}

				// page design view
				if (InstructionModeUIManager.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign) {
						// The panel toggles work only in page design mode, and they are also
						// disabled when no mode manager exists.
						enable ("Hide Navigator");
						enable ("Hide Inspector");
				} else {
						disable ("Hide Navigator");
						disable ("Hide Inspector");
				}

				// The toggles keep their original titles as keys; only the shown label flips
				// between Hide and Show.
				if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Navigator.Current.IsHide) {
						setName ("Hide Navigator", "Show Navigator");
				} else {
						setName ("Hide Navigator", "Hide Navigator");
				}

				if (Ins_PageDesign_Properties.current != null && Ins_PageDesign_Properties.current.IsHide) {
						setName ("Hide Inspector", "Show Inspector");
				} else {
						setName ("Hide Inspector", "Hide Inspector");
				}

				// Save follows the loaded file's modified flag, and with no loaded file it is
				// disabled. It is not touched until the plugin reports that it is initialized.
				// This relies on Init having supplied the service.
				if (_loadedFileService.LoadedFile != null && _loadedFileService.LoadedFile.IsModified) {
						if (isInitialized ()) {
								enable ("Save");
						}
				} else {
						if (isInitialized ()) {
								disable ("Save");
						}
				}

                ChangeFullScreenLabel(Screen.fullScreen);
		}

		/// <summary>
		/// Returns early when there is no page view, leaving the items as they were. Arrange items
		/// need any selection, Copy and Cut need one of five component types, and Delete also
		/// accepts BOM.
		/// </summary>
		private void updateMenuItemBySelectionState ()
		{
				if (Ins_PageDesign_PageView.Current == null) {
						return;
				}

				if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.None) {
						disable ("Bring Forward");
						disable ("Bring to Front");
						disable ("Send Backward");
						disable ("Send to Back");
				} else {
						enable ("Bring Forward");
						enable ("Bring to Front");
						enable ("Send Backward");
						enable ("Send to Back");
				}            

				if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide) {
						enable ("Copy");
						enable ("Cut");
				} else {
						disable ("Copy");
						disable ("Cut");
				}

				if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
					Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide || 
						Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM) {
					enable("Delete");
				} else {
						disable ("Delete");
				}
		}

		private void HandleSelectingComponentChanged ()
		{
				isNeedToUpdateMenuBySeletionState = true;
		}

		/// <summary>
		/// Zenject calls this to supply the loaded-file service that updateMenuItemGeneral reads.
		/// </summary>
		[Inject]
		public void Init(ILoadedFileService loadedFileService) {
			_loadedFileService = loadedFileService;
		}


		/// <summary>
		/// On the macOS player only, this builds the menu, then subscribes the handlers that keep
		/// the recent, undo/redo and selection items in sync.
		/// </summary>
		void Start ()
		{
				if (Application.platform != RuntimePlatform.OSXPlayer)
						return;

				initMenuBarForIns ();
               
				Preferences.Instance.RecentlyOpenedModels.onChanged += updateOpenRecentMenu;

				UndoRedoManager.Instance.onChanged += updateMenuItemByUndoRedo;

				Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
		}


		/// <summary>
		/// Unsubscribes on every platform, including those where Start subscribed nothing.
		/// </summary>
		void OnDestroy ()
		{
				UndoRedoManager.Instance.onChanged -= updateMenuItemByUndoRedo;
				Preferences.Instance.RecentlyOpenedModels.onChanged -= updateOpenRecentMenu;

				Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
		}
}
