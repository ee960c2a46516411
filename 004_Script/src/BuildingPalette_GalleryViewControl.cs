/*
 * Binds a slider to the building palette thumbnail width, mapping slider values 0 to 1 onto widths
 * 64 to 144.
 */
using UnityEngine;

public class BuildingPalette_GalleryViewControl : MonoBehaviour 
{
    private UIScrollBar scrollBar;

    void OnChangedSlider()
    {
		// E.g. 0.5 gives 64 + 40 = 104; Start applies the inverse.
		Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth = (int)( 64 + scrollBar.value * 80 );
    }

	// Use this for initialization
	void Start () {
		scrollBar = transform.Find("Slider").GetComponent<UIScrollBar>();
        scrollBar.value = (Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth - 64) / 80f;
        EventDelegate.Add( scrollBar.onChange, OnChangedSlider );
	}
	

}
