/*
 * Switches the mouse cursor to the resize shape that matches pivotDirection while the pointer is
 * over a corner, and back to Normal when it leaves. A direction the switch does not handle leaves
 * the cursor as it was when the pointer entered.
 */
using UnityEngine;

/*
 * 	ResizeCorner.cs
 * 	
 * 	To be used for the corners that are used for resizing between 4 sections
 */

public class ResizeCorner : MonoBehaviour
{
	public DirectionT pivotDirection;

	private void OnHover( bool isOver )
	{
		if ( isOver )
		{
			switch ( pivotDirection )
			{
				case DirectionT.Horizontal:
					MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_Horizontal );
					break;
				
				case DirectionT.Vertical:
					MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_Vertical );
					break;
				
				case DirectionT.Diagonal_LeftTop:
					MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_DiagonalLeftTop );
					break;
				
				case DirectionT.Diagonal_RightTop:
					MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Resize_DiagonalRightTop );
					break;
				
				default:
					break;
			}
			return;
		}
		
		MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Normal );
	}
}
