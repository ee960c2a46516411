/// <summary>
/// Runs the side color palette. After Start resolves the flow layout, indicator and collapsable
/// widget, the current-color, favorite and content lists route each picked color to BelleMexWrapper
/// as the current LDraw code. Height changes from the lists re-lay out the flow, update the
/// collapsable widget's stored height and notify onHeightChanged listeners.
/// </summary>
public class ColorPalette : UnityEngine.MonoBehaviour {
	public delegate void VoidDelegate();

	public VoidDelegate onHeightChanged;

	public static ColorPalette current;

	CP_ColorIndicator cp_colorIndicator ;

	CollapsableWidget collapsableWidget;
    UIFlow            flowLayout       ;

    /// <summary>
    /// Lets a flag-carrying height event reach the same handler; the flag is ignored.
    /// </summary>
    void OnHeightChanged(bool flag) {
		OnHeightChanged();
	}

	void OnHeightChanged() {
		flowLayout.Reposition();
		
		collapsableWidget.updateOriginalHeight();

		if (onHeightChanged != null) onHeightChanged();
	}

	void getComponents() {
		flowLayout = transform.Find("Container").Find("FlowLayout").GetComponent<UIFlow>();
     
		cp_colorIndicator = flowLayout.transform.Find("CurrentColor").Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>();

		collapsableWidget = GetComponent<CollapsableWidget>();
	}

	void initEventHandler() {
		transform.Find("Container").Find("FlowLayout").Find("CurrentColor").GetComponent<CP_CurrentColor>().onColorSelected += OnColorSelected;	
	
		ColorPalette_MyFavoriteColors myFavoriteColors_script = transform.Find("Container").Find("FlowLayout").Find("My Favorite Colors").GetComponent<ColorPalette_MyFavoriteColors>();

        myFavoriteColors_script.onColorSelected += OnColorSelected;
        myFavoriteColors_script.onHeightChanged += OnHeightChanged;

		ColorPalette_ContentColors contentColors_script      = transform.Find("Container").Find("FlowLayout").Find("Content Colors").GetComponent<ColorPalette_ContentColors>();

        contentColors_script.onColorSelected += OnColorSelected;
        contentColors_script.onHeightChanged += OnHeightChanged;
	}

	void OnClickCollapseButton(UnityEngine.GameObject obj) {
		collapsableWidget.OnClickCollapseButton(obj);

		if (onHeightChanged != null) {
			onHeightChanged();
		}
	}

	void OnColorSelected(ColorTile colorTile) {
		BelleMexWrapper.Instance.setCurrentColor(colorTile.LDrawColorCode);
	}

	public void setIndicatorColor(int colorCode) {
		cp_colorIndicator.setColor(colorCode);
	}

	/// <summary>
	/// getComponents runs first because the height handler and setIndicatorColor use the fields it
	/// fills; current is published last.
	/// </summary>
	void Start() {
		getComponents();

		initEventHandler();

		current = this;
	}
}
