/*
 * Component whose Start calls getComponents; every method body here is empty.
 */
using UnityEngine;

public class BrickInfo_PointingBrickView : MonoBehaviour {
	private void initEventHandler()
	{
	}

	private void getComponents()
	{
	}

	// Use this for initialization
	void Start () {
		getComponents();
	}

	private void Update()
	{
	}
}
