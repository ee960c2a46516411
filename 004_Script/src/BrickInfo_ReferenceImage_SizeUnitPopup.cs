/*
 * Fills the size-unit popup with one menu item per ReferenceImageSizeUnit value and puts a
 * checkmark on the unit stored in the preferences. Start finds the parent UIPanel, sizes the
 * background and border to the list width, builds the items and raises the panel depth; OnDestroy
 * sets the depth back. The preferences must be injected before Start, because item creation reads
 * them.
 */
using Script.Preference;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

// ポップアップ表示を制御します。ポップアップの表示は、DropDownList.Show()呼び出しにより表示され、
// 選択項目が確定するまでまたは、Escキーが押されるまでポップアップは表示され続けます。
public class BrickInfo_ReferenceImage_SizeUnitPopup : MonoBehaviour
{
	[SerializeField] private SBPopUpList _popUpList;
	[SerializeField] private UIFlow _flowLayout;
	[SerializeField] private Transform _trsBackGnd;
	[SerializeField] private Transform _trsBorder;
	[SerializeField] private SBMenuItem_Style1 _menuItemPrefab;
	private UIPanel _uiPanel;
	private List<ReferenceImageSizeUnit> _optionList = new List<ReferenceImageSizeUnit>();

	private IReferenceImagePreferences _referenceImagePreferences;

	// Use this for initialization
	private void Start()
	{
		_uiPanel = GetComponentInParent<UIPanel>();
		Init();
	}

	//ポップアップ初期化
	private void Init()
	{
		// 選択肢の取得
		_optionList = new List<ReferenceImageSizeUnit>((ReferenceImageSizeUnit[])System.Enum.GetValues(typeof(ReferenceImageSizeUnit)));

		// PopUp Listの背景幅、ふち表示幅をPopUp Listの表示幅に合わせる
		_trsBackGnd.GetComponent<UISprite>().width = _popUpList.mWidth;
		_trsBorder.GetComponent<UISprite>().width = _popUpList.mWidth;

		// 選択リスト項目の生成
		CreateMenuItems(_optionList, _popUpList.mWidth);
		// Raised while the popup exists; OnDestroy restores 11.
		_uiPanel.depth = 13;
	}

	//選択リスト項目の生成
	private void CreateMenuItems(List<ReferenceImageSizeUnit> optionList, int width)
	{
		foreach (ReferenceImageSizeUnit option in optionList)
		{
			ReferenceImageSizeUnit saved = _referenceImagePreferences.SizeUnit.Value;
			
			//選択リスト項目生成
			var menuItem = Instantiate(_menuItemPrefab);
			// The label shows the unit string, while the object name set below is the enum member
			// name. The dropdown's Enum.Parse turns that name back into the unit, so renaming it
			// breaks selection.
			menuItem.OriginalText = option.UnitString();

			//現在選択されている単位にﾁｪｯｸを付ける
			if (option.Equals(saved))
			{
				menuItem.showIcon(true, "checkmark_white");
			}
			else
			{
				menuItem.showIcon(false);
			}

			//サブメニュー表示しない
			menuItem.showIndicator(false);

			//オブジェクト名に単位名を設定
			menuItem.name = option.ToString();

			// 登録内容名表示更新
			var menuLabel = menuItem.transform.Find("name").GetComponent<UILabel>();
			menuLabel.text = menuItem.OriginalText;

			// オブジェクトの幅、深度をPopUp Listの値に合わせる
			menuItem.GetComponent<UIWidget>().width = width;
			menuItem.GetComponent<UIWidget>().depth = 250;

			//選択リストに追加
			_popUpList.addMenuItem(menuItem.gameObject);

			// 再配置
			_flowLayout.Reposition();
		}

		// Runs once, after every item has been added and positioned.
		_popUpList.init();
	}

	//オブジェクト解放
	private void OnDestroy()
	{
		_uiPanel.depth = 11;
	}

	[Inject]
	public void Init(IReferenceImagePreferences referenceImagePreferences)
	{
		_referenceImagePreferences = referenceImagePreferences;
	}
}
