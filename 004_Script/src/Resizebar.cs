/*
 * Handles a draggable bar between sections. On hover it sets a resize cursor chosen by
 * isResizeTopBottom, and it restores Normal on leave. UpdateStyle colors both sprites and the
 * button, remembers that color, and shows and sizes the sprite for the bar's direction, or makes
 * everything clear when that direction is not in use. SetColor swaps in the button's hover color
 * and back to the remembered one.
 */
using UnityEngine;

/*
 * 	Resizebar.cs
 * 	
 * 	To be used for the bars that are used for resizing between sections
 */

public class Resizebar : MonoBehaviour
{
	public int Index { get; set; }

	public bool isResizeTopBottom = true;
	
	private Color m_color;
	
	public GameObject m_GameObject_HorizontalSprite;
	public GameObject m_GameObject_VerticalSprite;

	private void OnHover( bool isOver )
	{
		if ( isOver )
		{
			if ( isResizeTopBottom )
			{
				MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_Horizontal );
				return;
			}
			MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_Vertical );
			return;
		}
		
		MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Normal );
	}
	
	// Use this for initialization
	void Start ()
	{
		// A top-bottom bar shows its vertical sprite; any other bar shows its horizontal one.
		if ( isResizeTopBottom )
		{
			m_GameObject_VerticalSprite.SetActive( true );
			return;
		}
		m_GameObject_HorizontalSprite.SetActive( true );
	}
	
	#region METHODS

	public void UpdateStyle( bool isUseColumns, bool isUseRows, Color newColor, int thickness )
	{
		m_GameObject_VerticalSprite.GetComponent < UISprite > ().color = newColor;
		m_GameObject_HorizontalSprite.GetComponent < UISprite > ().color = newColor;
		
		gameObject.GetComponent < SBButtonColor > ().defaultColor = newColor;
		
		// Kept so that SetColor can restore it after hover.
		m_color = newColor;
		
		if ( isResizeTopBottom && thickness != 0 && isUseColumns )
		{
			m_GameObject_VerticalSprite.SetActive( true );
			
			// Thickness is split around the anchor with integer division; a thickness of 5 gives
			// half = 2, so the sprite runs from -2 to 3.
			int half = thickness / 2;
			
			m_GameObject_VerticalSprite.GetComponent < UIWidget > ().leftAnchor.absolute = -half;
			m_GameObject_VerticalSprite.GetComponent < UIWidget > ().rightAnchor.absolute = thickness - half;
			return;
		}
		
		if ( !isResizeTopBottom && thickness != 0 && isUseRows )
		{
			m_GameObject_HorizontalSprite.SetActive( true );
			
			int half = thickness / 2;
			
			m_GameObject_HorizontalSprite.GetComponent < UIWidget > ().bottomAnchor.absolute = -half;
			m_GameObject_HorizontalSprite.GetComponent < UIWidget > ().topAnchor.absolute = thickness - half;
			return;
		}
		
		// Zero thickness, or rows or columns not in use, makes the bar invisible, and m_color is
		// cleared too, so leaving hover restores it to clear.
		m_GameObject_HorizontalSprite.GetComponent < UISprite > ().color = Color.clear;
		m_GameObject_VerticalSprite.GetComponent < UISprite > ().color = Color.clear;
		
		gameObject.GetComponent < SBButtonColor > ().defaultColor = Color.clear;
		
		m_color = Color.clear;
	}

	public void SetColor( bool isHover )
	{
		if ( isHover )
		{
			Color hoverColor = gameObject.GetComponent < SBButtonColor > ().hover;
			
			m_GameObject_VerticalSprite.GetComponent < UISprite > ().color = hoverColor;
			m_GameObject_HorizontalSprite.GetComponent < UISprite > ().color = hoverColor;
			
			gameObject.GetComponent < SBButtonColor > ().defaultColor = hoverColor;
			return;
		}
		
		m_GameObject_VerticalSprite.GetComponent < UISprite > ().color = m_color;
		m_GameObject_HorizontalSprite.GetComponent < UISprite > ().color = m_color;

		gameObject.GetComponent < SBButtonColor > ().defaultColor = m_color;
	}

	#endregion
}
