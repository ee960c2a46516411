/*
 * Lets the user choose, for each part in a list, whether its thumbnail uses the default angle or a
 * custom rotation, and previews the result. Instantiate loads the window prefab and hands it the
 * part list and model library, which Start needs in order to fill the part dropdown, select the
 * first part and wire every control. Tab changes, flip buttons and the three angle fields edit the
 * selected PartInfo in place. Each of them ends in UpdateContents, which redraws the fields, the
 * tab, the enabled state and the preview texture from that PartInfo. Save, Cancel and Close only
 * raise their callback and destroy the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Ins_ResourcesManager;

public class PartsThumbnailAngleSettingWindow : MonoBehaviour
{
	public VoidDelegate onClickCancel = null;
	public VoidDelegate onClickSave = null;

	bool isStarted = false;
	#region Inspector

	[SerializeField] private SBButton ButtonClose;
	[SerializeField] private DropDownList DropDownList_Parts;	//<-- inspector combobox reference
	[SerializeField] private SBPopupListRoot PopUpListRoot_Parts;
	[SerializeField] private SBButtonColor ButtonColor_DropDownList_Parts;	//<-- inspector button coloring reference
	
	[SerializeField] private UITexture Texture;
	//  input fields for each axis
	[SerializeField] private UIInput InputTextX;
	[SerializeField] private UIInput InputTextY;
	[SerializeField] private UIInput InputTextZ;
	[SerializeField] private BoxCollider InputTextXCollider;
	[SerializeField] private BoxCollider InputTextYCollider;
	[SerializeField] private BoxCollider InputTextZCollider;
	
	//  flip buttons for each axis
	[SerializeField] private SBButton FlipButtonX;
	[SerializeField] private SBButton FlipButtonY;
	[SerializeField] private SBButton FlipButtonZ;
	//  cancel save button
	[SerializeField] private SBButton ButtonCancel;
	[SerializeField] private SBButton ButtonSave;
	[SerializeField] private SBTabControl TabControl;
	#endregion

	private List<PartInfo>	_PartInfoList;		// <-- for combobox contents
	private PartInfo		_selectedPartInfo;
	private ModelLibrary _modelLibrary;
	private RenderTextureGenerator _renderTextureGenerator;
	
	public static PartsThumbnailAngleSettingWindow Instantiate(List<PartInfo> partInfoList, ModelLibrary modelLibrary)
	{
		PartsThumbnailAngleSettingWindow ret = (Instantiate(Resources.Load("SetPartPreviewAngleWindow")) as GameObject).GetComponent<PartsThumbnailAngleSettingWindow>();
		ret._PartInfoList = partInfoList;
		ret._modelLibrary = modelLibrary;
		return ret;
	}

	void Start () 
	{
		// The dropdown can be opened only when there is more than one part to choose from.
		if( _PartInfoList.Count > 1 )
		{
			DropDownList_Parts.GetComponent<BoxCollider>().enabled = true;
			ButtonColor_DropDownList_Parts.SetState(SBButtonColor.State.Normal, false);
		}
		else
		{
			DropDownList_Parts.GetComponent<BoxCollider>().enabled = false;
			ButtonColor_DropDownList_Parts.SetState(SBButtonColor.State.Disabled, false);
		}

		//	label contents
		if( _PartInfoList.Count == 0 )
		{
			// With no parts the fields show placeholders and no part is selected.
			DropDownList_Parts.SetText (  "--" );
			DropDownList_Parts.enabled = false;
			InputTextX.Set("-", true);
			InputTextY.Set("-", true);
			InputTextZ.Set("-", true);
		}
		else
		{
			//	list add
			foreach( PartInfo info in _PartInfoList )
			{
				// subItems and subDatas are filled in step, so each menu entry's data is the
				// PartInfo named by its text.
				PopUpListRoot_Parts.subItems.Add( GenerateStringForDropDownList( info ) );
				PopUpListRoot_Parts.subDatas.Add(info);
			}

			// select first item and update contents
			_selectedPartInfo = _PartInfoList.First();
			UpdateContents();
		}
		//	event connect
		PopUpListRoot_Parts.onSelectMenuItem += this.OnSelectMenuItem;

		// Both submitting and leaving a field store the typed angles.
		EventDelegate.Add(InputTextX.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextX.onDeselected, OnInputFieldChanged);
		
		EventDelegate.Add(InputTextY.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextY.onDeselected, OnInputFieldChanged);
		
		EventDelegate.Add(InputTextZ.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextZ.onDeselected, OnInputFieldChanged);
		
		// Flip indexes 0, 1 and 2 turn the X, Y and Z offsets by half a turn.
		EventDelegate.Add(FlipButtonX.onClick, () => OnClickFlipButton(0));
		EventDelegate.Add(FlipButtonY.onClick, () => OnClickFlipButton(1));
		EventDelegate.Add(FlipButtonZ.onClick, () => OnClickFlipButton(2));
		
		EventDelegate.Add(ButtonCancel.onClick, () =>
		{
			onClickCancel?.Invoke();
			GameObject.Destroy (gameObject);
		});
		EventDelegate.Add(ButtonClose.onClick, () =>
		{
			onClickCancel?.Invoke();
			GameObject.Destroy (gameObject);
		});
		EventDelegate.Add(ButtonSave.onClick, () =>
		{
			onClickSave?.Invoke();
			GameObject.Destroy (gameObject);
		});
		TabControl.onActived += this.OnActiveTabChanged;

	}

	void OnClickFlipButton(int index)
	{
		float flip_x = 0f;
		float flip_y = 0f;
		float flip_z = 0f;
		switch (index)
		{
			case 0:
				flip_x += 180f;
				break;
			case 1:
				flip_y += 180f;
				break;
			case 2:
				flip_z += 180f;
				break;
		}
		// Each axis wraps with %, which keeps the sign of the sum; an X offset of 200 flipped
		// becomes 380 % 360 = 20, and -52.5 flipped becomes 127.5.
		_selectedPartInfo.RenderAngleOffset =
			new Vector3((_selectedPartInfo.RenderAngleOffset.x + flip_x) % 360f,
				(_selectedPartInfo.RenderAngleOffset.y + flip_y) % 360f,
				(_selectedPartInfo.RenderAngleOffset.z + flip_z) % 360f);
		UpdateContents();
	}


	void OnActiveTabChanged(int index)
	{
		//	tab 0 is the default angle, any other tab uses a custom angle
		if (index == 0)
		{
			_selectedPartInfo.IsUsingCustomAngle = false;
		}
		else
		{
			_selectedPartInfo.IsUsingCustomAngle = true;
		}
		UpdateContents();
	}


	void OnInputFieldChanged()
	{
		float x = 0f;
		float y = 0f;
		float z = 0f;
		// An unreadable field counts as 0 degrees.
		if (!float.TryParse(InputTextX.value, out x))
		{
			x = 0f;
		}
		if (!float.TryParse(InputTextY.value, out y))
		{
			y = 0f;
		}
		if (!float.TryParse(InputTextZ.value, out z))
		{
			z = 0f;
		}
		if (_selectedPartInfo != null)
		{
			// The fields show angles with 52.5 added on X and 37.5 added on Y, so that amount is
			// taken off before storing; typing 90 in X stores 37.5, which UpdateContents shows
			// again as 90.
			_selectedPartInfo.RenderAngleOffset = new Vector3(x - 52.5f, y - 37.5f, z);
		}

		UpdateContents();
	}

	void OnSelectMenuItem(SBMenuItem item)
	{
		// Menu entries without attached data are ignored.
		if (item == null || item.mData == null) 
		{
			return;
		}
		_selectedPartInfo = (PartInfo) item.mData;

		UpdateContents();
	}

	void UpdateContents()
	{
		if (_selectedPartInfo == null) return;
		DropDownList_Parts.SetText(GenerateStringForDropDownList(_selectedPartInfo));
		// The tab follows the stored flag, so switching parts shows each part's own mode.
		TabControl.SetActiveTab(_selectedPartInfo.IsUsingCustomAngle ? 1 : 0, false);
		// Only a custom angle makes the fields and flip buttons usable; otherwise they are greyed
		// and their colliders are disabled.
		if (_selectedPartInfo.IsUsingCustomAngle)
		{
			InputTextX.defaultColor = InputTextX.activeTextColor = Color.white;
			InputTextY.defaultColor = InputTextY.activeTextColor = Color.white;
			InputTextZ.defaultColor = InputTextZ.activeTextColor = Color.white;
			
			InputTextXCollider.enabled = true;
			InputTextYCollider.enabled = true;
			InputTextZCollider.enabled = true;

			FlipButtonX.enabled = true;
			FlipButtonY.enabled = true;
			FlipButtonZ.enabled = true;
			
			FlipButtonX.SetState(SBButtonColor.State.Normal, false);
			FlipButtonY.SetState(SBButtonColor.State.Normal, false);
			FlipButtonZ.SetState(SBButtonColor.State.Normal, false);
		}
		else
		{
			InputTextXCollider.enabled = false;
			InputTextYCollider.enabled = false;
			InputTextZCollider.enabled = false;

			FlipButtonX.enabled = false;
			FlipButtonY.enabled = false;
			FlipButtonZ.enabled = false;
			
			FlipButtonX.SetState(SBButtonColor.State.Disabled, false);
			FlipButtonY.SetState(SBButtonColor.State.Disabled, false);
			FlipButtonZ.SetState(SBButtonColor.State.Disabled, false);
			
			InputTextX.defaultColor = InputTextX.activeTextColor = Color.gray;
			InputTextY.defaultColor = InputTextY.activeTextColor = Color.gray;
			InputTextZ.defaultColor = InputTextZ.activeTextColor = Color.gray;
		}
		
		/*
		 * we are using angle offset from 52~53 degrees for rotation of x axis and another offset from
		 * 37~38 degrees for rotation of y axis. so there is no meaning from users
		 * when they use these values directly on each input field.
		 * So we do add an offset to compensate and display the angle from actual rotation degrees
		 */
		InputTextX.Set (  string.Format("{0:0.##}", (52.5 + _selectedPartInfo.RenderAngleOffset.x) % 360d), true );
		// The display wraps at 360 in the same way; Z has no added amount.
		InputTextY.Set (  string.Format("{0:0.##}", (37.5 + _selectedPartInfo.RenderAngleOffset.y) % 360d), true );
		InputTextZ.Set (  string.Format("{0:0.##}", _selectedPartInfo.RenderAngleOffset.z % 360f), true );
		
		// The preview rotation uses the stored offsets, not the displayed angles, converted from
		// degrees to radians.
		var controlInfo = new CameraControlInfo();
		controlInfo.rotationForModel_x = _selectedPartInfo.RenderAngleOffset.x * Mathf.Deg2Rad;
		controlInfo.rotationForModel_y = _selectedPartInfo.RenderAngleOffset.y * Mathf.Deg2Rad;
		controlInfo.rotationForModel_z = _selectedPartInfo.RenderAngleOffset.z * Mathf.Deg2Rad;
		
		// The preview is rendered from the part's model in a fixed color code at the size of the
		// target texture, and it replaces that texture's main texture.
		Texture2D tex = RenderTextureGenerator.makeTexture(new LDrawPart { ColorCode = 19, Model = _modelLibrary.getModelForFileName(_selectedPartInfo.ldrawItemNo, false) }, Texture.width, Texture.height, false, false, 1.5f, controlInfo, false) as Texture2D;
		Texture.mainTexture = tex;
	}

	/// <summary>
	/// Uses the PriviNex number when there is one, otherwise the LDraw number, followed by the
	/// description.
	/// </summary>
	string GenerateStringForDropDownList(PartInfo partInfo)
	{
		return (partInfo.blItemNo == null ? partInfo.ldrawItemNo : partInfo.blItemNo) + "    " + partInfo.description;
	}
}
