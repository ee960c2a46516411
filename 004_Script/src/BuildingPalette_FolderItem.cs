/*
 * Runs one row of the palette folder list. It shows a palette's name, draws the row pressed when
 * that palette is the active building palette, and reveals rename, delete and export buttons on
 * hover. The name can be edited in place through a UIInput on the label. Child components are
 * fetched lazily so that the Text property and BrickPalette setter work even if used before Start.
 * Renaming takes over keyboard shortcuts until the input is deselected; the new name is then
 * checked for clashes and either registered or applied through PaletteDataBase. Export writes the
 * palette's items as an XML wanted list to a path chosen in a save dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BuildingPalette_FolderItem : MonoBehaviour
{
	private SBButtonColor buttonColor;
	public GameObject RenameGo;
	public GameObject DeleteGo;
	public GameObject ExportGo;
	private UILabel textLabel;
	private UIInput uiInput_Text;
	
    public string Text
    {
        set { 
			if ( textLabel == null ) getChildComponents();
			textLabel.text = value; 
		}
		get { 
			if ( textLabel == null ) getChildComponents();
			return textLabel.text; 
		}
    }

	private BrickPalette _brickPalette;
	public BrickPalette BrickPalette
	{
		set
		{
			this._brickPalette = value;
			if (_brickPalette != null)
			{
				this.Text = _brickPalette.Name;
				this.textLabel.text = this.BrickPalette.Name;
				// Refreshes the pressed or normal look for the new palette.
				this.OnCurrentBucketChanged();
			}
		}
		get { return _brickPalette; }
	}

	void OnDoubleClick()
	{
		// Does nothing if this palette is already active; otherwise only the palette's name is
		// stored as the default preference.
		if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette) return;
		Preferences.Instance.BelleMexConfig.DefaultPalette = _brickPalette.Name;
		OnHover(true);
	}

	void OnHover(bool isOver)
	{
		// The active palette's row keeps Delete hidden, so the palette in use can't be removed
		// from here; submodel palettes never show Export.
		if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette && _brickPalette != null)
		{
			if (isOver)
			{
				if (!_brickPalette.IsASubmodelPalette)
				{
					ExportGo.SetActive(true);
				}
				RenameGo.SetActive(true);
				DeleteGo.SetActive(false);
				return;
			}
			else if (UICamera.currentTouch == null ||
				     (UICamera.currentTouch.current != this && UICamera.currentTouch.current != RenameGo &&
				      UICamera.currentTouch.current != DeleteGo && UICamera.currentTouch.current != ExportGo))
			{
				// Reached when hovering out while the touch is not over the row or any of its
				// three buttons, so sliding onto a button keeps them visible.
				ExportGo.SetActive(false);
				RenameGo.SetActive(false);
				DeleteGo.SetActive(false);
			}
		}
		else
		{
			if (isOver)
			{
				// Inactive rows also take the hover color and allow deletion.
				buttonColor.SetState(SBButtonColor.State.Hover, false);
				RenameGo.SetActive(true);
				DeleteGo.SetActive(true);
				if (!_brickPalette.IsASubmodelPalette)
				{
					ExportGo.SetActive(true);
				}
			}
			else if (UICamera.currentTouch == null ||
			         (UICamera.currentTouch.current != this && UICamera.currentTouch.current != RenameGo &&
			          UICamera.currentTouch.current != DeleteGo && UICamera.currentTouch.current != ExportGo))
			{
				buttonColor.SetState(SBButtonColor.State.Normal, false);
				RenameGo.SetActive(false);
				DeleteGo.SetActive(false);
				ExportGo.SetActive(false);
			}
		}
	}

	public void OnClickRename()
	{
		uiInput_Text.value = _brickPalette.Name;
		uiInput_Text.isSelected = true;
		// Takes over keyboard shortcuts while renaming; the handler is removed on Escape, when the
		// input is deselected, and in OnDestroy.
		KeyboardShortCutManager.onKey -= OnKey;
		KeyboardShortCutManager.onKey += OnKey;
	}

	/// <summary>
	/// Marks every key as handled while renaming so that typed letters don't trigger shortcuts;
	/// Escape restores the old name and releases the keys.
	/// </summary>
	private void OnKey(KeyCode keycode)
	{ 
		KeyboardShortCutManager.IsKeyHandled = true; 
		if (keycode == KeyCode.Escape) 
		{
			uiInput_Text.value = _brickPalette.Name;
			uiInput_Text.isSelected = false;
			KeyboardShortCutManager.onKey -= OnKey;
		}
	}
	
	void OnClickDelete()
	{
		var win = DeleteCancelMessageDialog.Instantiate();
		win.Text = "Are you sure you want to delete this palette and its contents?";
		// Widens the dialog by 60 pixels to fit the longer message.
		win.GetComponent<UIWidget>().width = win.GetComponent<UIWidget>().width + 60;

		win.onSubmit = delegate(bool isYes, string strValue)
		{
			// The palette is removed only on confirmation; cancelling leaves it untouched.
			if (isYes)
			{
				PaletteDataBase.Instance.removePalette(_brickPalette);
			}
		};

	}

	void OnClickExport()
	{
		FileBrowserHelper.Current.SaveAsDialog("Export as xml", new string[] { "xml" }, "Export", "Palette_" + _brickPalette.Name,
			delegate (string filePath)
			{
				// The palette is initialised first if needed so that its item list is filled.
				if (!_brickPalette.IsPaletteReady)
				{
					_brickPalette.InitPalette();
				}
				List<BucketItem> bits = _brickPalette.AllBucketItemList;
				Dictionary<LDrawPart, int> wantedParts = new Dictionary<LDrawPart, int>();
				foreach (BucketItem bit in bits)
				{
					LDrawPart part = new LDrawPart(bit.ModelFileName);
					part.ColorCode = bit.ColorCode;
					// Items with a quantity of zero or less are exported as 1; e.g. qty 0 becomes
					// 1 and qty 5 stays 5.
					wantedParts.Add(part, bit.qty > 0 ? bit.qty : 1 );
				}
				string xml = PriviNexManager.Instance.GetWantedListString(wantedParts);

				File.WriteAllText(filePath, xml);
			});
	}

	private void OnSubmitRename()
	{
		uiInput_Text.isSelected = false;
	}

	void OnOnDeselectRename()
	{
		// Keyboard shortcuts are released on every deselect, whether or not the rename goes
		// through.
		KeyboardShortCutManager.onKey -= OnKey;
		// An unchanged name passes. A changed name must not belong to another palette; otherwise a
		// message appears, and dismissing it reopens the rename.
		if (!uiInput_Text.value.Equals(_brickPalette.Name) && !PaletteDataBase.Instance.IsNewPaletteName(uiInput_Text.value))
		{
			var win = OkayWindow.Instantiate("This name already exists.\r\nPlease choose a different name.", "My Folders", true);

			win.OnSubmit = delegate(bool isCancel)
			{
				OnClickRename();
			};
			
			return;
		}

		// A palette not yet registered under its current name is given the new name and added. One
		// already registered is renamed, and set active again if it was active before.
		if (PaletteDataBase.Instance.GetPalette(_brickPalette.Name, false) == null)
		{
			_brickPalette.Name = uiInput_Text.value;
			PaletteDataBase.Instance.addPalette(_brickPalette, true);
		}
		else
		{
			var flag = (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette);
			PaletteDataBase.Instance.RenamePalette(_brickPalette, uiInput_Text.value);
			if (flag)
			{
				PaletteDataBase.Instance.ActiveBuildingPalette = _brickPalette;
			}
		}
		
		uiInput_Text.isSelected = false;
	}


	void OnCurrentBucketChanged()
	{
		if ( buttonColor == null ) getChildComponents();
		if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette && _brickPalette != null)
		{
			buttonColor.SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			buttonColor.SetState(SBButtonColor.State.Normal, false);
		}
	}

	private void getChildComponents()
	{
        buttonColor = GetComponent<SBButtonColor>();
        textLabel = transform.Find("Label").GetComponent<UILabel>();
        uiInput_Text = textLabel.GetComponent<UIInput>();
	}

	private void HandleCurrentPaletteChanged()
	{
		OnHover(false);
	}

	void OnDestroy()
	{
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleCurrentPaletteChanged;
		KeyboardShortCutManager.onKey -= OnKey;
	}

	// Use this for initialization
	void Start()
	{
		getChildComponents();
		// Renames are committed in OnOnDeselectRename; OnSubmitRename only clears the selection.
		EventDelegate.Add(uiInput_Text.onDeselected, OnOnDeselectRename);
		EventDelegate.Add(uiInput_Text.onSubmit, OnSubmitRename);
		EventDelegate.Add(RenameGo.GetComponent<UIButton>().onClick, OnClickRename);
		EventDelegate.Add(DeleteGo.GetComponent<UIButton>().onClick, OnClickDelete);
		EventDelegate.Add(ExportGo.GetComponent<UIButton>().onClick, OnClickExport);
		// Hovering the child buttons forwards to OnHover, so the row keeps its hover state while
		// the pointer is on them.
		RenameGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
		{
			OnHover(isOver);
		};
		DeleteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
		{
			OnHover(isOver);
		};
		ExportGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
		{
			OnHover(isOver);
		};
		// When the active palette changes, OnHover(false) resets this row's buttons and color.
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleCurrentPaletteChanged;
	}
}
