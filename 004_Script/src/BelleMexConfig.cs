/*
 * Holds the editor's user preferences in one private data object and exposes each value through a
 * property. The whole set round-trips as JSON through ToString and the string constructor. Many
 * setters notify listeners through public Action fields or EventDelegate lists. Some notify only
 * when the value actually changes, others on every assignment, and SelectionMode and
 * Ins_SelectionMode also force ToolMode. When JSON parsing fails, the string constructor falls
 * back to an older comma-separated layout, reads fields by position and fills defaults for those
 * the string lacks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class BelleMexConfig
{
	/// <summary>
	/// Every property reads and writes this one object. Although getter-only, it is replaced
	/// wholesale in the string constructor.
	/// </summary>
	private BelleMexConfig.BelleMexConfigData ConfigData { get; }

	public string DefaultPalette
	{
		get
		{
			return this.ConfigData.DefaultPalette;
		}
		set
		{
			// Listeners run only when the palette string actually differs, so reassigning the same
			// value is silent.
			if (this.ConfigData.DefaultPalette != value)
			{
				this.ConfigData.DefaultPalette = value;
				if (this.onChangedActiveBuildingPaletteForInsert != null)
				{
					this.onChangedActiveBuildingPaletteForInsert();
				}
			}
		}
	}

	public string DefaultPalette_Replace
	{
		get
		{
			return this.ConfigData.DefaultPalette_Replace;
		}
		set
		{
			if (this.ConfigData.DefaultPalette_Replace != value)
			{
				this.ConfigData.DefaultPalette_Replace = value;
				if (this.onChangedActiveBuildingPaletteForReplace != null)
				{
					this.onChangedActiveBuildingPaletteForReplace();
				}
			}
		}
	}

	/// <summary>
	/// Plain pass-through with no notification; its default comes from the data class initializer.
	/// </summary>
	public int PaletteColorCode
	{
		get
		{
			return this.ConfigData.PaletteColorCode;
		}
		set
		{
			this.ConfigData.PaletteColorCode = value;
		}
	}

	public KeySetT KeysetForArrow
	{
		get
		{
			return this.ConfigData.KeySetForArrow;
		}
		set
		{
			this.ConfigData.KeySetForArrow = value;
		}
	}

	public KeySetT KeysetForAWSD
	{
		get
		{
			return this.ConfigData.KeySetForAWSD;
		}
		set
		{
			this.ConfigData.KeySetForAWSD = value;
		}
	}

	public bool IsImportLegoSetToScene
	{
		get
		{
			return this.ConfigData.IsImportLegoSetToScene;
		}
		set
		{
			this.ConfigData.IsImportLegoSetToScene = value;
		}
	}

	public bool IsImportMinifigParts
	{
		get
		{
			return this.ConfigData.IsImportMinifigParts;
		}
		set
		{
			this.ConfigData.IsImportMinifigParts = value;
		}
	}

	/// <summary>
	/// This setter and IsHideUnavailableColorInBuildingPalette share one callback. Both fire on
	/// every assignment, even when the value is unchanged.
	/// </summary>
	public bool IsHideDecoratedInBuildingPalette
	{
		get
		{
			return this.ConfigData.HideDecoratedInBuildingPalette;
		}
		set
		{
			this.ConfigData.HideDecoratedInBuildingPalette = value;
			if (this.onChangedBuildingPaletteFilterOption != null)
			{
				this.onChangedBuildingPaletteFilterOption();
			}
		}
	}

	public bool IsHideUnavailableColorInBuildingPalette
	{
		get
		{
			return this.ConfigData.HideUnavailableColorInBuildingPalette;
		}
		set
		{
			this.ConfigData.HideUnavailableColorInBuildingPalette = value;
			if (this.onChangedBuildingPaletteFilterOption != null)
			{
				this.onChangedBuildingPaletteFilterOption();
			}
		}
	}

	public bool IsCrashed
	{
		get
		{
			return this.ConfigData.IsCrashed;
		}
		set
		{
			this.ConfigData.IsCrashed = value;
		}
	}

	/// <summary>
	/// Maps to the data field IsGroundElevation. The early return means listeners see only real
	/// changes.
	/// </summary>
	public bool IsEnableAutoGroundElevation
	{
		get
		{
			return this.ConfigData.IsGroundElevation;
		}
		set
		{
			if (value == this.ConfigData.IsGroundElevation)
			{
				return;
			}
			this.ConfigData.IsGroundElevation = value;
			if (this.onChangedGroundElevation != null)
			{
				this.onChangedGroundElevation();
			}
		}
	}

	public bool IsRepeatToInsertingBrick
	{
		get
		{
			return this.ConfigData.IsRepeatToInsertingBrick;
		}
		set
		{
			this.ConfigData.IsRepeatToInsertingBrick = value;
		}
	}

	public bool IsEnableAutoRecovery
	{
		get
		{
			return this.ConfigData.IsEnableAutoRecovery;
		}
		set
		{
			this.ConfigData.IsEnableAutoRecovery = value;
		}
	}

	public bool IsTheFirstRun
	{
		get
		{
			return this.ConfigData.IsTheFirstRun;
		}
		set
		{
			this.ConfigData.IsTheFirstRun = value;
		}
	}

	public CurrencyInfo DefaultCurrency
	{
		get
		{
			// Lazily fills a missing currency with id 1 from the currency manager. Reading the
			// property therefore changes the stored data, and a later ToString will serialize it.
			if (this.ConfigData.DefaultCurrency == null)
			{
				this.ConfigData.DefaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(1);
			}
			return this.ConfigData.DefaultCurrency;
		}
		set
		{
			this.ConfigData.DefaultCurrency = value;
		}
	}

	/// <summary>
	/// This setter and BuildingPaletteMode both fire onChangedCategoryMode on every assignment.
	/// </summary>
	public bool IsEasyModeCategory
	{
		get
		{
			return this.ConfigData.UseEasyModeCategory;
		}
		set
		{
			this.ConfigData.UseEasyModeCategory = value;
			if (this.onChangedCategoryMode != null)
			{
				this.onChangedCategoryMode();
			}
		}
	}

	public BuildingPaletteMode BuildingPaletteMode
	{
		get
		{
			return this.ConfigData.BuildingPaletteMode;
		}
		set
		{
			this.ConfigData.BuildingPaletteMode = value;
			if (this.onChangedCategoryMode != null)
			{
				this.onChangedCategoryMode();
			}
		}
	}

	public bool IsHideUnAvailableColor
	{
		get
		{
			return this.ConfigData.HideUnavailableColor;
		}
		set
		{
			this.ConfigData.HideUnavailableColor = value;
			if (this.onChangedHideUnAvailableColor != null)
			{
				this.onChangedHideUnAvailableColor();
			}
		}
	}

	public bool IsShowByStep
	{
		get
		{
			return this.ConfigData.ShowByStep;
		}
		set
		{
			this.ConfigData.ShowByStep = value;
			// The list is created non-null at construction, so this check passes unless a caller
			// sets the field to null. EventDelegate.Execute then runs the listed delegates,
			// including when the list is empty.
			if (this.onChangedShowByStep != null)
			{
				EventDelegate.Execute(this.onChangedShowByStep);
			}
		}
	}

	public SelectionModeType SelectionMode
	{
		get
		{
			return this.ConfigData.SelectionMode;
		}
		set
		{
			this.ConfigData.SelectionMode = value;
			// Assigning through the ToolMode property fires onChangedToolMode first, before
			// onChangedSelectionMode below. Listeners of the selection event can therefore rely on
			// ToolMode already being Select.
			this.ToolMode = ToolModeT.Select;
			if (this.onChangedSelectionMode != null)
			{
				this.onChangedSelectionMode();
			}
		}
	}

	public SelectionModeType Ins_SelectionMode
	{
		get
		{
			return this.ConfigData.Ins_SelectionMode;
		}
		set
		{
			this.ConfigData.Ins_SelectionMode = value;
			// Same ordering as SelectionMode: ToolMode is set to Select and its listeners run
			// before onChangedInsSelectionMode.
			this.ToolMode = ToolModeT.Select;
			if (this.onChangedInsSelectionMode != null)
			{
				this.onChangedInsSelectionMode();
			}
		}
	}

	public ToolModeT ToolMode
	{
		get
		{
			return this.ConfigData.ToolMode;
		}
		set
		{
			this.ConfigData.ToolMode = value;
			if (this.onChangedToolMode != null)
			{
				this.onChangedToolMode();
			}
		}
	}

	/// <summary>
	/// Backed by the data field UsePinSnapIn and fires no event, unlike UseAxleSnapIn.
	/// </summary>
	public bool UseAxlePinSnapIn
	{
		get
		{
			return this.ConfigData.UsePinSnapIn;
		}
		set
		{
			this.ConfigData.UsePinSnapIn = value;
		}
	}

	public bool UseAxleSnapIn
	{
		get
		{
			return this.ConfigData.UseAxleSnapIn;
		}
		set
		{
			if (this.ConfigData.UseAxleSnapIn != value)
			{
				this.ConfigData.UseAxleSnapIn = value;
				if (this.onChangedAxleSnapIn != null)
				{
					this.onChangedAxleSnapIn();
				}
			}
		}
	}

	public int BuildingPaletteTextureWidth
	{
		get
		{
			return this.ConfigData.BuildingPaletteTextureWidth;
		}
		set
		{
			// Equal widths return early, so texture-width listeners run only on a real change.
			if (this.ConfigData.BuildingPaletteTextureWidth == value)
			{
				return;
			}
			this.ConfigData.BuildingPaletteTextureWidth = value;
			if (this.onChangedBuildingPaletteTextureWidth != null)
			{
				this.onChangedBuildingPaletteTextureWidth();
			}
		}
	}

	public GridType GridType
	{
		get
		{
			return this.ConfigData.GridType;
		}
		set
		{
			// Skips both the write and the notification when the grid type is unchanged.
			if (this.ConfigData.GridType == value)
			{
				return;
			}
			this.ConfigData.GridType = value;
			if (this.onChangedGridType != null)
			{
				this.onChangedGridType();
			}
		}
	}

	public bool UseSnapIn
	{
		get
		{
			return this.ConfigData.UseSnapIn;
		}
		set
		{
			if (this.ConfigData.UseSnapIn == value)
			{
				return;
			}
			this.ConfigData.UseSnapIn = value;
			if (this.onChangedSnapIn != null)
			{
				this.onChangedSnapIn();
			}
		}
	}

	public bool UseCollisionCheck
	{
		get
		{
			return this.ConfigData.UseCollisionCheck;
		}
		set
		{
			if (this.ConfigData.UseCollisionCheck == value)
			{
				return;
			}
			this.ConfigData.UseCollisionCheck = value;
			// World-level collision state is refreshed before the EventDelegate listeners run, so
			// they observe the updated world. This line requires GameWorld.Current to be set
			// whenever the value changes.
			GameWorld.Current.CheckUseCollision();
			if (this.onChangedCollisionCheck != null)
			{
				EventDelegate.Execute(this.onChangedCollisionCheck);
			}
		}
	}

	/// <summary>
	/// This flag and PriceGuideIsUsingStock notify onChangedPriceGuide only on change, whereas
	/// IsEnabledPriceGuideFallBackOption notifies on every set.
	/// </summary>
	public bool PriceGuideIsUsingNew
	{
		get
		{
			return this.ConfigData.PriceGuideIsUsingNew;
		}
		set
		{
			if (this.ConfigData.PriceGuideIsUsingNew == value)
			{
				return;
			}
			this.ConfigData.PriceGuideIsUsingNew = value;
			if (this.onChangedPriceGuide != null)
			{
				this.onChangedPriceGuide();
			}
		}
	}

	public bool PriceGuideIsUsingStock
	{
		get
		{
			return this.ConfigData.PriceGuideIsUsingStock;
		}
		set
		{
			if (this.ConfigData.PriceGuideIsUsingStock == value)
			{
				return;
			}
			this.ConfigData.PriceGuideIsUsingStock = value;
			if (this.onChangedPriceGuide != null)
			{
				this.onChangedPriceGuide();
			}
		}
	}

	public bool ShowWelcomeScreenOnStart
	{
		get
		{
			return this.ConfigData.ShowWelcomeScreenOnStart;
		}
		set
		{
			this.ConfigData.ShowWelcomeScreenOnStart = value;
		}
	}

	/// <summary>
	/// Backed by the data field AcceptNewSoftwareLicense_2_1_8; the property name and the field
	/// name differ.
	/// </summary>
	public bool DontShowAcceptNewSoftwareLicense_2_1_8
	{
		get
		{
			return this.ConfigData.AcceptNewSoftwareLicense_2_1_8;
		}
		set
		{
			this.ConfigData.AcceptNewSoftwareLicense_2_1_8 = value;
		}
	}

	public bool DontShowSwitchingToInstructionModeDialog
	{
		get
		{
			return this.ConfigData.DontShowSwitchingToInstructionModeDialog;
		}
		set
		{
			this.ConfigData.DontShowSwitchingToInstructionModeDialog = value;
		}
	}

	public bool DontShowSwitchingToInstructionModeDialog2
	{
		get
		{
			return this.ConfigData.DontShowSwitchingToInstructionModeDialog2;
		}
		set
		{
			this.ConfigData.DontShowSwitchingToInstructionModeDialog2 = value;
		}
	}

	public bool DontShowAlertOnHidePartFromMasterPalette
	{
		get
		{
			return this.ConfigData.DontShowAlertOnHidePartFromMasterPalette;
		}
		set
		{
			this.ConfigData.DontShowAlertOnHidePartFromMasterPalette = value;
		}
	}

	public bool DontShowAlertOnEditingSubModel
	{
		get
		{
			return this.ConfigData.DontShowAlertOnEditingSubModel;
		}
		set
		{
			this.ConfigData.DontShowAlertOnEditingSubModel = value;
		}
	}

	public bool DontShowAlertOnUploadToWantedList
	{
		get
		{
			return this.ConfigData.DontShowAlertOnUploadToWantedList;
		}
		set
		{
			this.ConfigData.DontShowAlertOnUploadToWantedList = value;
		}
	}

	public bool DontShowAlertOnUploadToMyStudio
	{
		get
		{
			return this.ConfigData.DontShowAlertOnUploadToMyStudio;
		}
		set
		{
			this.ConfigData.DontShowAlertOnUploadToMyStudio = value;
		}
	}

	public bool RunPartValidatorOnLoad
	{
		get
		{
			return this.ConfigData.RunPartValidatorOnLoad;
		}
		set
		{
			this.ConfigData.RunPartValidatorOnLoad = value;
		}
	}

	public bool GroupSimilarIssues
	{
		get
		{
			return this.ConfigData.GroupSimilarIssues;
		}
		set
		{
			this.ConfigData.GroupSimilarIssues = value;
		}
	}

	public bool ExpandAll
	{
		get
		{
			return this.ConfigData.ExpandAll;
		}
		set
		{
			this.ConfigData.ExpandAll = value;
		}
	}

	/// <summary>
	/// Fires the shared price-guide callback on every assignment, with no equality check.
	/// </summary>
	public bool IsEnabledPriceGuideFallBackOption
	{
		get
		{
			return this.ConfigData.IsEnabledPriceGuideFallBackOption;
		}
		set
		{
			this.ConfigData.IsEnabledPriceGuideFallBackOption = value;
			if (this.onChangedPriceGuide != null)
			{
				this.onChangedPriceGuide();
			}
		}
	}

	/// <summary>
	/// Public single-delegate callbacks invoked by the setters above. A null value means no
	/// listener.
	/// </summary>
	public Action onChangedActiveBuildingPaletteForInsert;

	public Action onChangedActiveBuildingPaletteForReplace;

	/// <summary>
	/// EventDelegate lists are run with EventDelegate.Execute instead of being invoked directly
	/// like the Action fields.
	/// </summary>
	public List<EventDelegate> onChangedCollisionCheck = new List<EventDelegate>();

	public Action onChangedAxleSnapIn;

	public Action onChangedBuildingPaletteFilterOption;

	public Action onChangedBuildingPaletteTextureWidth;

	public Action onChangedCategoryMode;

	public Action onChangedGridType;

	public Action onChangedGroundElevation;

	public Action onChangedHideUnAvailableColor;

	public Action onChangedPriceGuide;

	public List<EventDelegate> onChangedShowByStep = new List<EventDelegate>();

	public Action onChangedSelectionMode;

	public Action onChangedInsSelectionMode;

	public Action onChangedSnapIn;

	public Action onChangedToolMode;

	/// <summary>
	/// These values override some data-class initializers; for example, UseAxleSnapIn and
	/// IsGroundElevation start false there but true here. The overrides apply only to this
	/// constructor path.
	/// </summary>
	public BelleMexConfig()
	{
		this.ConfigData = new BelleMexConfig.BelleMexConfigData
		{
			UseCollisionCheck = true,
			UseAxleSnapIn = true,
			UseSnapIn = true,
			IsCrashed = false,
			IsRepeatToInsertingBrick = false,
			IsGroundElevation = true,
			IsEnableAutoRecovery = true,
			DontShowSwitchingToInstructionModeDialog = false,
			DontShowSwitchingToInstructionModeDialog2 = false,
			DontShowAlertOnHidePartFromMasterPalette = false,
			DontShowAlertOnEditingSubModel = false
		};
	}

	/// <summary>
	/// Runs the default constructor first, so null or empty contents keep the defaults set above.
	/// </summary>
	public BelleMexConfig(string contents) : this()
	{
		if (string.IsNullOrEmpty(contents))
		{
			return;
		}
		try
		{
			// Replaces the whole default object. Json.NET builds it with the data class's own
			// initializers, so a field absent from the JSON takes the initializer value, not the
			// override from the default constructor (for example, UseAxleSnapIn becomes false).
			this.ConfigData = JsonConvert.DeserializeObject<BelleMexConfig.BelleMexConfigData>(contents);
		}
		catch
		{
			// Legacy comma-separated path. It starts again from the data-class initializers,
			// discarding the default constructor's overrides.
			this.ConfigData = new BelleMexConfig.BelleMexConfigData();
			string[] array = contents.Split(new char[]
			{
				','
			});
			// Fewer than nine fields leaves the initializer defaults in place. For example,
			// "true,false" returns here with UseCollisionCheck still true.
			if (array.Length < 9)
			{
				return;
			}
			// Fields 0 to 8 are parsed without a local try. A malformed value here throws out of
			// the constructor, because this code already runs inside the catch block.
			this.ConfigData.UseCollisionCheck = bool.Parse(array[0]);
			this.ConfigData.UseSnapIn = bool.Parse(array[1]);
			// this.GridType reads through the property, so GetType yields the GridType enum type
			// used for parsing.
			this.ConfigData.GridType = (GridType)Enum.Parse(this.GridType.GetType(), array[2]);
			this.ConfigData.BuildingPaletteTextureWidth = int.Parse(array[3]);
			this.ConfigData.UseAxleSnapIn = bool.Parse(array[4]);
			this.ConfigData.HideUnavailableColor = bool.Parse(array[5]);
			this.ConfigData.UseEasyModeCategory = bool.Parse(array[6]);
			// The stored number is a currency id, resolved to a CurrencyInfo through the manager.
			this.ConfigData.DefaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(int.Parse(array[7]));
			this.ConfigData.IsTheFirstRun = bool.Parse(array[8]);
			// Indices 9 to 16 are optional: each is read only when the string is long enough, and
			// a malformed value still throws.
			if (array.Length > 9)
			{
				this.ConfigData.PriceGuideIsUsingStock = bool.Parse(array[9]);
			}
			if (array.Length > 10)
			{
				this.ConfigData.SelectionMode = (SelectionModeType)Enum.Parse(typeof(SelectionModeType), array[10]);
			}
			if (array.Length > 11)
			{
				this.ConfigData.IsCrashed = bool.Parse(array[11]);
			}
			if (array.Length > 12)
			{
				this.ConfigData.ShowWelcomeScreenOnStart = bool.Parse(array[12]);
			}
			if (array.Length > 13)
			{
				this.ConfigData.IsImportLegoSetToScene = bool.Parse(array[13]);
			}
			if (array.Length > 14)
			{
				this.ConfigData.HideDecoratedInBuildingPalette = bool.Parse(array[14]);
			}
			if (array.Length > 15)
			{
				this.ConfigData.HideUnavailableColorInBuildingPalette = bool.Parse(array[15]);
			}
			if (array.Length > 16)
			{
				this.ConfigData.IsImportMinifigParts = bool.Parse(array[16]);
			}
			// One try covers both key sets, so a bad value at index 19 also resets an index 18
			// value that parsed correctly back to Rotate.
			try
			{
				if (array.Length > 18)
				{
					this.ConfigData.KeySetForArrow = (KeySetT)Enum.Parse(typeof(KeySetT), array[18]);
				}
				if (array.Length > 19)
				{
					this.ConfigData.KeySetForAWSD = (KeySetT)Enum.Parse(typeof(KeySetT), array[19]);
				}
			}
			catch
			{
				this.ConfigData.KeySetForArrow = KeySetT.Rotate;
				this.ConfigData.KeySetForAWSD = KeySetT.Move;
			}
			try
			{
				if (array.Length > 20)
				{
					this.ConfigData.IsRepeatToInsertingBrick = bool.Parse(array[20]);
				}
				else
				{
					this.ConfigData.IsRepeatToInsertingBrick = false;
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			try
			{
				// Without index 21, the mode is derived from UseEasyModeCategory (field 6): "true"
				// gives Shape and "false" gives BL. If parsing fails, the initializer value Shape
				// remains.
				if (array.Length > 21)
				{
					this.ConfigData.BuildingPaletteMode = (BuildingPaletteMode)Enum.Parse(typeof(BuildingPaletteMode), array[21]);
				}
				else if (this.ConfigData.UseEasyModeCategory)
				{
					this.ConfigData.BuildingPaletteMode = global::BuildingPaletteMode.Shape;
				}
				else
				{
					this.ConfigData.BuildingPaletteMode = global::BuildingPaletteMode.BL;
				}
			}
			catch
			{
			}
			if (array.Length > 22)
			{
				// Taken verbatim, with no parsing or validation.
				this.ConfigData.DefaultPalette = array[22];
			}
			// From here on, each field has its own empty catch. A malformed value leaves that
			// field at its data-class initializer and parsing continues with the next index.
			if (array.Length > 23)
			{
				try
				{
					this.ConfigData.IsEnableAutoRecovery = bool.Parse(array[23]);
				}
				catch
				{
				}
			}
			if (array.Length > 24)
			{
				try
				{
					this.ConfigData.DontShowSwitchingToInstructionModeDialog = bool.Parse(array[24]);
				}
				catch
				{
				}
			}
			if (array.Length > 25)
			{
				try
				{
					this.ConfigData.PaletteColorCode = int.Parse(array[25]);
				}
				catch
				{
				}
			}
			if (array.Length > 26)
			{
				try
				{
					this.ConfigData.DontShowSwitchingToInstructionModeDialog2 = bool.Parse(array[26]);
				}
				catch
				{
				}
			}
			if (array.Length > 27)
			{
				try
				{
					this.ConfigData.DontShowAlertOnHidePartFromMasterPalette = bool.Parse(array[27]);
				}
				catch
				{
				}
			}
			if (array.Length > 28)
			{
				try
				{
					this.ConfigData.DontShowAlertOnEditingSubModel = bool.Parse(array[28]);
				}
				catch
				{
				}
			}
			try
			{
				// A missing index 29 gives true. A malformed one leaves the initializer value
				// false, so the two cases differ.
				if (array.Length > 29)
				{
					this.ConfigData.IsGroundElevation = bool.Parse(array[29]);
				}
				else
				{
					this.ConfigData.IsGroundElevation = true;
				}
			}
			catch
			{
			}
			try
			{
				// A missing index 30 gives false.
				if (array.Length > 30)
				{
					this.ConfigData.AcceptNewSoftwareLicense_2_1_8 = bool.Parse(array[30]);
				}
				else
				{
					this.ConfigData.AcceptNewSoftwareLicense_2_1_8 = false;
				}
			}
			catch
			{
			}
			try
			{
				// A missing index 31 gives true, matching the initializer.
				if (array.Length > 31)
				{
					this.ConfigData.PriceGuideIsUsingNew = bool.Parse(array[31]);
				}
				else
				{
					this.ConfigData.PriceGuideIsUsingNew = true;
				}
			}
			catch
			{
			}
			try
			{
				// A missing index 32 gives true, although the initializer is false. A malformed
				// value therefore yields false.
				if (array.Length > 32)
				{
					this.ConfigData.RunPartValidatorOnLoad = bool.Parse(array[32]);
				}
				else
				{
					this.ConfigData.RunPartValidatorOnLoad = true;
				}
			}
			catch
			{
			}
			try
			{
				// A missing index 33 gives true. A malformed value keeps the initializer's false.
				if (array.Length > 33)
				{
					this.ConfigData.GroupSimilarIssues = bool.Parse(array[33]);
				}
				else
				{
					this.ConfigData.GroupSimilarIssues = true;
				}
			}
			catch
			{
			}
			try
			{
				// A missing index 34 gives false, the same as the initializer.
				if (array.Length > 34)
				{
					this.ConfigData.ExpandAll = bool.Parse(array[34]);
				}
				else
				{
					this.ConfigData.ExpandAll = false;
				}
			}
			catch
			{
			}
		}
	}

	public override string ToString()
	{
		// The DefaultCurrency getter already substitutes the manager's id-1 entry. This branch
		// runs only if that lookup also returns null, and it then stores a bare CurrencyInfo with
		// id 1.
		if (this.DefaultCurrency == null)
		{
			this.DefaultCurrency = new CurrencyInfo();
			this.DefaultCurrency.id = 1;
		}
		// Produces the JSON form that the string constructor parses first, so field names here are
		// the persistence format.
		return JsonConvert.SerializeObject(this.ConfigData);
	}

	/// <summary>
	/// Plain public fields serialized by Json.NET. The initializers are the defaults for both the
	/// JSON and the comma-separated load paths.
	/// </summary>
	private class BelleMexConfigData
	{
		public bool AcceptNewSoftwareLicense_2_1_8;

		public BuildingPaletteMode BuildingPaletteMode = global::BuildingPaletteMode.Shape;

		/// <summary>
		/// Default width is 96 unless loaded from index 3 or from JSON.
		/// </summary>
		public int BuildingPaletteTextureWidth = 96;

		public CurrencyInfo DefaultCurrency;

		public string DefaultPalette;

		public string DefaultPalette_Replace;

		public bool DontShowAlertOnEditingSubModel;

		public bool DontShowAlertOnHidePartFromMasterPalette;

		public bool DontShowAlertOnUploadToMyStudio;

		public bool DontShowAlertOnUploadToWantedList;

		public bool DontShowSwitchingToInstructionModeDialog;

		public bool DontShowSwitchingToInstructionModeDialog2;

		public bool ExpandAll;

		public bool GroupSimilarIssues;

		public GridType GridType = global::GridType.Medium;

		public bool HideDecoratedInBuildingPalette;

		public bool HideUnavailableColor;

		public bool HideUnavailableColorInBuildingPalette;

		public bool IgnoreValidateOnUploadToMyStudio;

		public bool IgnoreValidateOnUploadToWantedList;

		public bool IsCrashed;

		public bool IsEnableAutoRecovery;

		public bool IsEnabledPriceGuideFallBackOption = true;

		public bool IsGroundElevation;

		public bool IsImportLegoSetToScene = true;

		public bool IsImportMinifigParts = true;

		public bool IsRepeatToInsertingBrick;

		public bool IsTheFirstRun = true;

		public KeySetT KeySetForArrow;

		public KeySetT KeySetForAWSD = KeySetT.Move;

		/// <summary>
		/// Default code is 15 unless loaded from index 25 or from JSON.
		/// </summary>
		public int PaletteColorCode = 15;

		public bool PriceGuideIsUsingNew = true;

		public bool PriceGuideIsUsingStock;

		public bool RunPartValidatorOnLoad;

		public SelectionModeType SelectionMode = SelectionModeType.Rotate;

		public SelectionModeType Ins_SelectionMode;

		public bool ShowByStep;

		public bool ShowWelcomeScreenOnStart = true;

		public ToolModeT ToolMode;

		public bool UseCollisionCheck = true;

		public bool UseEasyModeCategory = true;

		public bool UsePinSnapIn = true;

		public bool UseAxleSnapIn;

		public bool UseSnapIn = true;
	}
}
