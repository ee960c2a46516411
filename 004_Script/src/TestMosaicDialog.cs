/*
 * Lets the user pick an image, previews it as a brick mosaic through MosaicCreator, and imports
 * that mosaic into the loaded model as parts. Instantiate returns the existing dialog when current
 * is set. Start waits for brick info, then wires the controls and opens the file browser. Control
 * changes only raise IsNeedUpdatePreview, which Update acts on once per frame. The import
 * coroutine adds parts column by column under a progress box that can abort it. onSubmit then
 * receives true after an import or a failed brick-info wait, or false on cancel, and the dialog
 * destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.UI_Script.Viewport;
using Script.Services;
public partial class TestMosaicDialog : MonoBehaviour
{
	public delegate void ReturnDelegate(bool value);
	/// <summary>
	/// Called just before the dialog destroys itself: with true after an import or after the
	/// brick-info error window is dismissed, with false on cancel.
	/// </summary>
	public ReturnDelegate onSubmit;

	public static TestMosaicDialog current;

	public UIInput m_Input_ResultSizeWidth;
	public UIInput m_Input_ResultSizeHeight;
	public SBButton m_Button_Cancel;
	public SBButton m_Button_Import;
	public SBButton m_Button_Close;
	public SBButton m_Button_Open;
	
	public UITexture m_UITexture_Original;
	public UITexture m_UITexture_Scaled;
	public UITexture m_UITexture_Mosaic;
	public UITexture m_UITexture_PreProcessed;
	public UILabel m_Label_Info;
	public UILabel m_Label_PriceInfo;
	public SBTabControl m_TabControl_BrickType;

	public UISlider m_Slider_H;
	public UISlider m_Slider_S;
	public UISlider m_Slider_V;
	public UIInput m_Input_H;
	public UIInput m_Input_S;
	public UIInput m_Input_V;

	//---------------------------------------------------------------
	int m_resultSizeWidth = 32;
	int m_resultSizeHeight = 32;

	MosaicConfig.BrickTypeT m_brickType = MosaicConfig.BrickTypeT.Plate;

	MosaicCreator m_mosaicCreator;
	 
	/// <summary>
	/// Factors passed to MosaicCreator, each in 0..2 when set from a slider; the sliders' 0.5
	/// midpoint gives 1.0.
	/// </summary>
	private float m_HSV_HValue = 1.0f;
	private float m_HSV_SValue = 1.0f;
	private float m_HSV_VValue = 1.0f;

	public static TestMosaicDialog Instantiate()
	{
		if (current != null)
		{
			return current;
		}

		// Loads the prefab, parents it under the overlay panel when that panel exists, and resets
		// scale and position relative to that parent.
		GameObject go = GameObject.Instantiate(Resources.Load("TestMosaicWindow")) as GameObject;
		TestMosaicDialog script = go.GetComponent<TestMosaicDialog>();
		GameObject obj = GameObject.Find("PanelForOverlayDepth1");
		if (obj != null)
			go.transform.SetParent(obj.transform);

		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		// Confines dragging of the window to the panel of the first UIRoot.
		UIDragObject uiDrag = go.GetComponent<UIDragObject>();
		uiDrag.restrictWithinPanel = true;
		uiDrag.contentRect = go.GetComponent<UIWidget>();
		uiDrag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		current = script;
		return script;
	}

	/// <summary>
	/// Undoes the tag filter and shadow that _Start adds.
	/// </summary>
	void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
		PanelForOverlay.HideShadow();
	}

	void Start()
	{
		// Initialization is deferred until brick info is ready, because the preview and import
		// both depend on MosaicCreator.
		if (!MosaicCreator.IsBrickInfoReady)
		{
			StartCoroutine(PrepareBrickInfo());
		}
		else
		{
			_Start();
		}
	}

	void _Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		PanelForOverlay.ShowShadow();

		initComponents();
		initEventListener();

		// Opens the file browser right away, so the first preview starts once a file is chosen.
		OnClickOpen();
	}

	void initEventListener()
	{
		EventDelegate.Add(m_Button_Open.onClick, OnClickOpen);
		EventDelegate.Add(m_Button_Close.onClick, OnClickCancel);
		EventDelegate.Add(m_Button_Cancel.onClick, OnClickCancel);
		EventDelegate.Add(m_Button_Import.onClick, OnClickImport);

		EventDelegate.Add(m_Input_ResultSizeWidth.onDeselected,  OnDeselectedResultSize);
		EventDelegate.Add(m_Input_ResultSizeHeight.onDeselected, OnDeselectedResultSize);
		m_TabControl_BrickType.onActived += OnChangedBrickType;

		EventDelegate.Add(m_Slider_H.onChange, delegate
		{
			// Slider 0..1 maps to a factor of 0..2, shown as degrees via factor*180-180; for
			// example, slider 0.25 gives 0.5, shown as "-90".
			m_HSV_HValue = m_Slider_H.value * 2f;
			m_Input_H.Set(string.Format("{0}", Mathf.RoundToInt((m_HSV_HValue * 180f) - 180f)), false);
			IsNeedUpdatePreview = true;
		});


		EventDelegate.Add(m_Input_H.onChange, delegate
		{
			// Inverse of the slider mapping, clamped at zero: typed "90" gives (90+180)/180 = 1.5.
			// The slider and preview are synced only on deselect.
			m_HSV_HValue = Mathf.Max((float.Parse(m_Input_H.value) + 180f) / 180f, 0f);
		});

		EventDelegate.Add(m_Input_H.onDeselected, delegate
		{
			// Passing false keeps the slider from firing onChange, which would rewrite the text
			// being edited.
			m_Slider_H.Set(m_HSV_HValue / 2f, false);
			IsNeedUpdatePreview = true;
		});


		EventDelegate.Add(m_Slider_S.onChange, delegate
		{
			m_HSV_SValue = m_Slider_S.value * 2f;
			// Saturation is shown as a percent: slider 0.75 gives 1.5, shown as "150%".
			m_Input_S.Set(string.Format("{0}%", Mathf.RoundToInt(m_HSV_SValue * 100f)), false);

			IsNeedUpdatePreview = true;
		});


		EventDelegate.Add(m_Input_S.onChange, delegate
		{
			// Strips the percent sign before parsing, so "150%" and "150" both give 1.5.
			m_HSV_SValue = Mathf.Max(float.Parse(m_Input_S.value.Replace("%", "")) / 100f, 0f);
		});

		EventDelegate.Add(m_Input_S.onDeselected, delegate
		{
			m_Slider_S.Set(m_HSV_SValue / 2f, false);
			IsNeedUpdatePreview = true;
		});


		EventDelegate.Add(m_Slider_V.onChange, delegate
		{
			m_HSV_VValue = m_Slider_V.value * 2f;
			m_Input_V.Set(string.Format("{0}%", Mathf.RoundToInt(m_HSV_VValue * 100f)), false);

			IsNeedUpdatePreview = true;
		});


		EventDelegate.Add(m_Input_V.onChange, delegate
		{
			m_HSV_VValue = Mathf.Max(float.Parse(m_Input_V.value.Replace("%", "")) / 100f, 0f);
		});

		EventDelegate.Add(m_Input_V.onDeselected, delegate
		{
			m_Slider_V.Set(m_HSV_VValue / 2f, false);
			IsNeedUpdatePreview = true;
		});
	}

	void initComponents()
	{
		m_Input_ResultSizeWidth.Set(m_resultSizeWidth.ToString() ?? "", false);
		m_Input_ResultSizeHeight.Set(m_resultSizeHeight.ToString() ?? "", false);

		// Tab order is Plate 0, Tile 1, then anything else 2, matching OnChangedBrickType.
		m_TabControl_BrickType.SetActiveTab(m_brickType == MosaicConfig.BrickTypeT.Plate ? 0 : m_brickType == MosaicConfig.BrickTypeT.Tile ? 1 : 2, false);

		// These defaults match the 0.5 slider positions below, which correspond to factors of 1.0.
		m_Input_H.Set("0", false);
		m_Input_S.Set("100%", false);
		m_Input_V.Set("100%", false);

		m_Slider_H.Set(0.5f, false);
		m_Slider_S.Set(0.5f, false);
		m_Slider_V.Set(0.5f, false);
	}

	/// <summary>
	/// Polls once per second while showing a spinner, and continues into _Start once brick info is
	/// ready.
	/// </summary>
	System.Collections.IEnumerator PrepareBrickInfo()
	{
		int cnt = 0;
		while (!MosaicCreator.IsBrickInfoReady)
		{
			ProgressCircular.Show("Preparing...");
			yield return new WaitForSeconds(1f);

			// The count is incremented before the comparison, so the error window appears after
			// the eleventh one-second wait.
			if (++cnt > 10)
			{
				ProgressCircular.Hide();
				OkayWindow win = OkayWindow.Instantiate("Failed to initialize parts for mosaics. Try it later.", "", false);
				win.OnSubmit += delegate(bool isCancel)
				{
					if (onSubmit != null) onSubmit(true);
					Destroy(gameObject);
				};
				yield break;
			}
		}
		ProgressCircular.Hide();

		_Start();
	}

	/// <summary>
	/// An index other than 0 to 2 keeps the current brick type but still requests a preview.
	/// </summary>
	void OnChangedBrickType(int index)
	{
		if( index == 0 )
			m_brickType = MosaicConfig.BrickTypeT.Plate;
		else if( index == 1 )
			m_brickType = MosaicConfig.BrickTypeT.Tile;
		else if( index == 2 )
			m_brickType = MosaicConfig.BrickTypeT.Brick;

		IsNeedUpdatePreview = true;
	}

	/// <summary>
	/// Both fields are re-read when either loses focus. Values above 256 are clamped and written
	/// back, and a preview is requested only for a dimension that actually changed.
	/// </summary>
	void OnDeselectedResultSize()
	{
		int value = int.Parse(m_Input_ResultSizeWidth.value);
		if( value > 256 )
		{
			value = 256;
			m_Input_ResultSizeWidth.Set(value.ToString() ?? "", false);
		}

		if( value != m_resultSizeWidth ){
			m_resultSizeWidth = value;
			IsNeedUpdatePreview = true;
		}
		
		value = int.Parse(m_Input_ResultSizeHeight.value);
		if( value > 256 )
		{
			value = 256;
			m_Input_ResultSizeHeight.Set(value.ToString() ?? "", false);
		}
		
		if( value != m_resultSizeHeight ){
			m_resultSizeHeight = value;
			IsNeedUpdatePreview = true;
		}
	}

	void UpdatePreview()
	{
		// A creator is built for the first preview after a file is opened, and later settings
		// changes reuse it through updateMosaic.
		if (m_mosaicCreator == null)
		{
			m_mosaicCreator = new MosaicCreator(lastOpenedFilePath, m_resultSizeWidth, m_resultSizeHeight, 
				m_brickType, MosaicConfig.ColorPaletteT.None, null, true, true, m_HSV_HValue, m_HSV_SValue, m_HSV_VValue);
		}
		else
		{
			m_mosaicCreator.updateMosaic(lastOpenedFilePath, m_resultSizeWidth, m_resultSizeHeight, 
				m_brickType, MosaicConfig.ColorPaletteT.None, null, true, true, m_HSV_HValue, m_HSV_SValue, m_HSV_VValue);
		}

		m_mosaicCreator.createMosaic();
		
		// Shows the four stages MosaicCreator produces: resized original, preprocessed, scaled,
		// and final mosaic.
		m_UITexture_Original.mainTexture = m_mosaicCreator.TextureOriginalResizedImage;
		m_UITexture_PreProcessed.mainTexture = m_mosaicCreator.TexturePreProcessedAfterScaledImg;
		m_UITexture_Scaled.mainTexture = m_mosaicCreator.TextureScaledImg;
        m_UITexture_Mosaic.mainTexture = m_mosaicCreator.TextureMosaicImg;

        m_Label_PriceInfo.text = string.Format("Optimize Price: {0:0.###}=>{1:0.###}{2}", m_mosaicCreator.OriginalPrice,
            m_mosaicCreator.OptimizedPrice, Preferences.Instance.BelleMexConfig.DefaultCurrency.code);
	}

	/// <summary>
	/// Dirty flag that lets many control changes within one frame cost a single rebuild in Update.
	/// </summary>
	bool IsNeedUpdatePreview { get; set; }

	void Update()
	{
		if (IsNeedUpdatePreview)
		{
			IsNeedUpdatePreview = false;
			UpdatePreview();
		}
	}

	void OnClickImport()
	{
		// Import needs a built mosaic, so it does nothing until the first preview has run.
		if (m_mosaicCreator == null)
		{
			return;
		}
		
		StartCoroutine(HandleImportMosaic());
	}


	bool isAbort = false;
	System.Collections.IEnumerator HandleImportMosaic()
	{
		// Hides the dialog while parts are being added.
		GetComponent<UIWidget>().alpha = 0f;
		isAbort = false;

        // Starts a new empty step when the last step already holds primitives, so the mosaic lands
        // in a step of its own.
        if (LoadedFileService.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
        {
            BelleMexWrapper.Instance.addEmptyStep();
        }

		for (int x=0; x<m_resultSizeWidth; x++)
		{
			// The progress box is created lazily, and its abort handler only sets isAbort, which
			// is checked after each column.
			if (ProgressBox.current == null)
			{
				ProgressBox.Instance(true, true);
				ProgressBox.current.onAbort += delegate
				{
					isAbort = true;
				};
			}

			if (ProgressBox.current != null)
			{
				ProgressBox.current.setProgressInfo(x, m_resultSizeWidth, "Converting...");
			}
			foreach(Viewport viewport in ViewportsManager.Instance.ViewportList)
				viewport.zoomToFit(false);

            // Yields two frames per column so the progress and zoom can redraw.
            yield return null;
            yield return null;

            for (int y=0; y<m_resultSizeHeight; y++)
			{
				BrickPixel pixel = m_mosaicCreator.brickMap[x,y];
				// Only the top-left cell of each part creates a part, so parts covering several
				// cells are added once.
				if (pixel.isPartTopLeft == false)
				{
					continue;
				}

				LDrawPart part = new LDrawPart(pixel.partName);
				part.ColorCode =  pixel.ldrawColorCodeCIE;

				// Each cell spans 20 units at a fixed height of -24, with map y running toward -z:
				// brickPos (3,2) becomes (60,-24,-40). IsRotated turns the part 90 degrees about
				// Y.
				Vector3 pos = new Vector3(pixel.brickPos.x * 20f, -24f, -pixel.brickPos.y * 20f);
				part.TransformMatrix = Matrix4x4.TRS(pos, Quaternion.Euler(0, (pixel.IsRotated)? 90:0, 0), Vector3.one);
				
				BelleMex.Instance.addBrick(part);
			}

			// On abort, parts from the columns already processed stay in the model and the dialog
			// becomes visible again.
			if (isAbort)
			{
				GetComponent<UIWidget>().alpha = 100f;
				yield break;
			}
		}

		if (ProgressBox.current != null)
		{
			ProgressBox.current.Complete();
		}

		// Reached only when every column has been processed.
		if (onSubmit != null) onSubmit(true);
		Destroy(gameObject);
	}

	String lastOpenedFilePath;

	void OnClickOpen()
	{

		FileBrowserHelper.Current.OpenFile(
			delegate (string filePath)
        {
			m_Label_Info.text = System.IO.Path.GetFileName(filePath);
			IsNeedUpdatePreview = true;
            lastOpenedFilePath = filePath;

            // Dropping the creator forces UpdatePreview to construct a new one for the new file.
            m_mosaicCreator = null;
        }, new[] { new SFB.ExtensionFilter("3d Model Files", "png", "bmp", "tga", "jpg", "jpeg") });
	}

	void OnClickCancel()
	{
		if (onSubmit != null) onSubmit(false);
		Destroy(gameObject);
	}
}
