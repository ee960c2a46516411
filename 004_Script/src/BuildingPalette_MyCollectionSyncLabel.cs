/*
 * Shows a sync status strip under the building palette while the active insert palette is the My
 * Collection palette. It lets the user request a sync from its label or refresh icon. Zenject
 * injects the database, the My Collection service and preferences through Init, and the
 * null-forgiving uses rely on that having happened before Start. Start subscribes to
 * active-palette changes and sync completion, then applies the current palette once.
 */
#nullable enable
using System;
using Cysharp.Threading.Tasks;
using Script.Services;
using UnityEngine;
using Zenject;

public class BuildingPalette_MyCollectionSyncLabel : MonoBehaviour
{
	/// <summary>
	/// Clicks within this many seconds of the last sync are ignored.
	/// </summary>
	private const           int                      k_SyncDelayInSeconds = 3;
	
	[SerializeField]
	private UIEventListener _eventListener_Label          = default!;
	[SerializeField]
	private UIEventListener _eventListener_RefreshIcon    = default!;
	[SerializeField]
	private UILabel         _label                        = default!;
	[SerializeField]
	private UIWidget        _container_Insert             = default!;
	[SerializeField]
	private UIWidget        _container_Replace            = default!;
	[SerializeField]
	private GameObject      _container                    = default!;
	
	public  BuildingPalette_MyCollectionSyncLabel() {}

	/// <summary>
	/// Height in pixels that the strip takes up; the insert and replace containers' bottom anchors
	/// are raised by this amount while the strip shows.
	/// </summary>
	private const int        k_Height = 32;

	/// <summary>
	/// Starts at creation time, so clicks in the first 3 seconds after creation do nothing.
	/// </summary>
	private DateTime         _lastSyncedDateTime = DateTime.Now;

	private PaletteDataBase?              _paletteDataBase;
	private IMyCollectionPaletteService? _myCollectionPaletteService;
	private Preferences? _preferences;

	[Inject]
	public void Init(PaletteDataBase paletteDataBase, IMyCollectionPaletteService myCollectionPaletteService, Preferences preferences)
	{
		_paletteDataBase = paletteDataBase;
		_myCollectionPaletteService = myCollectionPaletteService;
		_preferences = preferences;
	}

	private void HandleActiveBuildingPaletteChanged()
	{
		if (_paletteDataBase!.ActiveBuildingPalette.IsMyCollectionPalette)
		{
			if (_container_Insert != null)
			{
				_container_Insert.bottomAnchor.absolute = k_Height;
			}
			if (_container_Replace != null)
			{
				_container_Replace.bottomAnchor.absolute = k_Height;
			}
			_container.SetActive(true);
		}
		else
		{
			if (_container_Insert != null)
			{
				_container_Insert.bottomAnchor.absolute = 0;
			}
			if (_container_Replace != null)
			{
				_container_Replace.bottomAnchor.absolute = 0;
			}
			_container.SetActive(false);
		}
		// Reports the panel size change after the anchors have moved.
		_preferences!.LayoutInfo.NotifyChangedBuildingPalettePanelSize();
	}

	private void HandleRefreshMyCollectionPalette(GameObject obj)
	{
		if ((DateTime.Now - _lastSyncedDateTime).TotalSeconds > k_SyncDelayInSeconds)
		{
			// The sync runs without being awaited; HandleMyCollectionSynced updates the time and
			// text when the service raises its event.
			UniTaskExtensions.Forget(_myCollectionPaletteService!.UpdatePaletteAsync());
		}
	}
	
	private void HandleMyCollectionSynced()
	{
		_lastSyncedDateTime = DateTime.Now;
		// Formats as abbreviated month, day, and 12-hour time with AM or PM.
		_label.text = $"Last synced: {_lastSyncedDateTime.ToString("MMM dd, hh:mm:ss tt")}";
	}

	private void Start()
	{
		_preferences!.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleActiveBuildingPaletteChanged;
		_eventListener_Label.onClick += HandleRefreshMyCollectionPalette;
		_eventListener_RefreshIcon.onClick += HandleRefreshMyCollectionPalette;
		_myCollectionPaletteService!.MyCollectionSynced += HandleMyCollectionSynced;
		HandleActiveBuildingPaletteChanged();
		
	}
	
	private void OnDestroy()
	{
		_preferences!.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleActiveBuildingPaletteChanged;
		_myCollectionPaletteService!.MyCollectionSynced -= HandleMyCollectionSynced;
	}

}
