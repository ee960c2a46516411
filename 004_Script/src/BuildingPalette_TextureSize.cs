/*
 * Cycles the building palette thumbnail width on each click and keeps the button's icon in step
 * with the current width.
 */
using UnityEngine;

public class BuildingPalette_TextureSize : MonoBehaviour
{
    public SBButton m_UIButton;



    void OnClick()
    {
		BelleMexConfig cfg = Preferences.Instance.BelleMexConfig;

		int width;
		// The stepped width is stored before wrapping: 64 becomes 96, 96 becomes 128, and 128 is
		// first stored as 160, then replaced by 64 below.
		cfg.BuildingPaletteTextureWidth = width = ( cfg.BuildingPaletteTextureWidth + 32 );

		if ( width > 128 ) width = 64;

		Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth = width;
    }

    // Use this for initialization
	void Start()
	{
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += HandleChangeTextureWidth;
		HandleChangeTextureWidth();
	}

	void OnDestroy()
	{
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= HandleChangeTextureWidth;
	}

	void HandleChangeTextureWidth()
	{
		// Any width above 96, such as 104 from the slider, shows the small icon.
		if ( Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth <= 64 ) {

			m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-large";
			
		} else if ( Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth <= 96 ) {
			
			m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-med";
			
		} else {

			m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-small";
		}
	}
}
