/*
 * Puts the SBButtonColor on this object into its Normal state once, at start.
 */
using UnityEngine;

public class ToolBar_GridControl : MonoBehaviour
{
	private void Start()
	{
		updateIcons();
	}

	private void updateIcons()
	{
		GetComponent<SBButtonColor>().SetState(SBButtonColor.State.Normal, false);
	}
}
