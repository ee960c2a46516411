/*
 * Closes a popup by destroying its game object when a UI click lands outside the widget's bounds.
 * It subscribes to UICamera.onClick in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class ToolBar_GridPopUpList : MonoBehaviour
{
	private void OnDestroy()
	{
		UICamera.onClick -= HandleClick;
	}

	private void Start()
	{
		UICamera.onClick += HandleClick;
	}

	private void HandleClick(GameObject obj)
	{
		Bounds bounds = GetComponent<UIWidget>().CalculateBounds();
		// Takes the mouse position to world space through the current UI camera, then into this
		// transform's local space. It subtracts localPosition so the point can be tested against
		// the widget bounds.
		Vector3 vector = ((Vector3)(base.transform.worldToLocalMatrix * UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition))) - base.transform.localPosition;
		if (!bounds.Contains(vector))
		{
			Object.Destroy(base.gameObject);
		}
	}
}
