/*
 * Holds the color swatch for the building palette. It hides the swatch when the panel's current
 * palette has colored bricks, opens a color finder on click, and stores the chosen color on the
 * tile and in BelleMex. Current points at the live instance from Start until OnDestroy.
 */
using UnityEngine;

public class ColorTileForBuildingPalette : MonoBehaviour
{

    public static ColorTileForBuildingPalette Current;
	public  MonoBehaviour BuildingPalettePanel_Mono;


    public ColorTile m_ColorTile;

	private IBuildingPalettePanel _buildingPalettePanel;

	private void Start()
	{
		_buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();

		m_ColorTile.LDrawColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
		_buildingPalettePanel.onCurrentBrickPaletteChanged += HandleCurrentPaletteChanged;
		HandleCurrentPaletteChanged();
		Current = this;
	}

	void OnDestroy()
	{
		if (_buildingPalettePanel != null)
		{
			_buildingPalettePanel.onCurrentBrickPaletteChanged -= HandleCurrentPaletteChanged;
		}

		ColorTileForBuildingPalette.Current = null;
	}


	void HandleCurrentPaletteChanged()
	{
		if (_buildingPalettePanel == null) return;
		m_ColorTile.gameObject.SetActive(!_buildingPalettePanel.BrickPaletteInstance.IsHavingColoredBricks);
	}

    public void OnClick()
    {
        if (!isActiveAndEnabled) return;
        ColorFinderForBuildingPalette.Instantitate(GetComponent<UIWidget>()).onColorSelected += HandleColorSelected;
    }

    void HandleColorSelected(ColorTile tile)
    {
        HandleColorSelected(tile.LDrawColorCode);
    }

    /// <summary>
    /// Public so that other code can set the color by LDraw color code; the tile overload forwards
    /// here.
    /// </summary>
    public void HandleColorSelected(int colorCode)
    {
        m_ColorTile.LDrawColorCode = colorCode;
        BelleMex.Instance.setBuildingPaletteColor( colorCode );
    }
}
