/*
 * Drives the palette chooser drop-down. It fills a popup list with palettes from PaletteDataBase,
 * shows the chosen palette's name in a label, and applies a choice to the building palette panel.
 * Start resolves the panel interface first, because both handlers read its BrickPaletteInstance.
 * It then subscribes so that initList rebuilds the list whenever the palette database changes and
 * updateLabel reruns when the active insert palette changes. Selecting an entry either opens the
 * config window, opens a naming window that creates a palette on submit, or makes the entry's
 * palette current. OnDestroy removes the two outside subscriptions.
 */
using System;
using UnityEngine;

public class BuildingPalette_DropDown : MonoBehaviour
{
	public MonoBehaviour BuildingPalettePanelInstance;
	public UILabel m_Label;
	public SBPopupListRoot m_popupListRoot;

	private IBuildingPalettePanel _buildingPalettePanel;
	
	private void OnSelectMenuItem(SBMenuItem item)
	{
		// The action entries are recognised by having no data and by their exact text, which must
		// match the labels that initList adds.
		if (item.mData == null &&
		    item.OriginalText.Equals("Config..."))
		{
			BuildingPalette_Config.Instantiate();
		}
		else if (item.mData == null &&
		         item.OriginalText.Equals("+ Add Palette...")) // add palette
		{
			var newName = "Custom Palette 1";

			// Numbering starts at 2 once the bare first candidate fails; e.g. if Custom Palette 1
			// and 2 exist, the loop stops at Custom Palette 3.
			for (var num = 2; !PaletteDataBase.Instance.IsNewPaletteName(newName); ++num)
			{
				newName = "Custom Palette " + num;
			}

			var win = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", newName);

			// The same check validates any name the user types into the window.
			win.textChecker = PaletteDataBase.Instance.IsNewPaletteName;

			// Delegate.Combine appends this handler to any already on onSubmit, so the palette is
			// created only when the user submits, not here.
			win.onSubmit = (CreateNewPaletteWindow.StringPaletteTypeTDelegate) Delegate.Combine(win.onSubmit, (CreateNewPaletteWindow.StringPaletteTypeTDelegate)delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
			{
				var newPalette = PaletteDataBase.Instance.createNewPalette(newName);

				// Submodel palettes are flagged as holding no colored bricks.
				if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
				{
					newPalette.IsASubmodelPalette = true;
					newPalette.IsHavingColoredBricks = false;
				}

				_buildingPalettePanel.BrickPaletteInstance = newPalette;
			});
		}
		else if (_buildingPalettePanel.BrickPaletteInstance != item.mData)
		{
			_buildingPalettePanel.BrickPaletteInstance = item.mData as BrickPalette;
		}

		// For the add branch this runs before the window is submitted, so the label still shows
		// the palette that was current.
		m_Label.text = _buildingPalettePanel.BrickPaletteInstance.Name;
	}

	private void initList()
	{
		// Both lists are cleared first because initList reruns on every database change; without
		// this, entries would pile up.
		m_popupListRoot.subItems.Clear();
		m_popupListRoot.subDatas.Clear();
		m_popupListRoot.subItems.Add("Main");
		m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.MasterPalette);
		// Hidden, New and Custom Parts appear only when they hold items; HiddenParts alone is also
		// checked for null.
		if (PaletteDataBase.Instance.HiddenParts != null && PaletteDataBase.Instance.HiddenParts.AllBucketItemList.Count != 0)
		{
			m_popupListRoot.subItems.Add("Hidden Parts");
			m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.HiddenParts);
		}

		if (PaletteDataBase.Instance.NewParts.AllBucketItemList.Count != 0)
		{
			m_popupListRoot.subItems.Add("New Parts");
			m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.NewParts);
		}

		if (PaletteDataBase.Instance.CustomParts.AllBucketItemList.Count != 0)
		{
			m_popupListRoot.subItems.Add("Custom Parts");
			m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.CustomParts);
		}

		m_popupListRoot.subItems.Add("SEPARATOR");
		m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);

		if (PaletteDataBase.Instance.MyCollection != null)
		{
			m_popupListRoot.subItems.Add(PaletteDataBase.Instance.MyCollection.Name);
			m_popupListRoot.subDatas.Add(PaletteDataBase.Instance.MyCollection);
			m_popupListRoot.subItems.Add("SEPARATOR");
			m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
		}

		var paletteCount = 0;

		// The nested tests reduce to: contest palettes other than Recent, CustomParts and
		// NewParts.
		foreach (var palette2 in PaletteDataBase.Instance.Palettes)
		{
			if (palette2 != PaletteDataBase.Instance.Recent)
			{
				if (!palette2.IsHavingColoredBricks || palette2.IsAContestPalette)
				{
					if (palette2 != PaletteDataBase.Instance.CustomParts &&
					    palette2 != PaletteDataBase.Instance.NewParts)
					{
						if (palette2.IsAContestPalette)
						{
							m_popupListRoot.subItems.Add(palette2.Name);
							m_popupListRoot.subDatas.Add(palette2);
							paletteCount++;
						}
					}
				}
			}
		}

		// A separator follows a group only if the group added something.
		if (paletteCount > 0)
		{
			m_popupListRoot.subItems.Add("SEPARATOR");
			m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
		}

		paletteCount = 0;
		foreach (var palette2 in PaletteDataBase.Instance.Palettes)
		{
			if (palette2.IsCustomPalette && palette2.IsASubmodelPalette)
			{
				m_popupListRoot.subItems.Add(palette2.Name);
				m_popupListRoot.subDatas.Add(palette2);
				paletteCount++;
			}
		}

		if (paletteCount > 0)
		{
			m_popupListRoot.subItems.Add("SEPARATOR");
			m_popupListRoot.subDatas.Add(_buildingPalettePanel.BrickPaletteInstance);
		}

		paletteCount = 0;
		// Plain custom palettes get no trailing separator; the add action follows them directly.
		foreach (var palette2 in PaletteDataBase.Instance.Palettes)
		{
			if (palette2.IsCustomPalette && !palette2.IsASubmodelPalette)
			{
				m_popupListRoot.subItems.Add(palette2.Name);
				m_popupListRoot.subDatas.Add(palette2);
				paletteCount++;
			}
		}

		// These three labels get no data entry, leaving subItems three entries longer than
		// subDatas.
		m_popupListRoot.subItems.Add("+ Add Palette...");
		m_popupListRoot.subItems.Add("SEPARATOR");
		m_popupListRoot.subItems.Add("Config...");
	}

	private void updateLabel()
	{
		// Shows the active building palette, not the panel's BrickPaletteInstance that
		// OnSelectMenuItem uses.
		m_Label.text = PaletteDataBase.Instance.ActiveBuildingPalette.Name;
	}

	private void OnDestroy()
	{
		if (PaletteDataBase.Instance != null) PaletteDataBase.Instance.onPaletteDataBaseChanged -= initList;
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= updateLabel;
	}

	private void Start()
	{
		_buildingPalettePanel = BuildingPalettePanelInstance.GetComponent<IBuildingPalettePanel>();

		m_popupListRoot.onSelectMenuItem += OnSelectMenuItem;
		PaletteDataBase.Instance.onPaletteDataBaseChanged += initList;
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += updateLabel;
		updateLabel();
		initList();
	}
}
