/*
 * Shows a ruler between two world points in the current viewport: a cube at the start, an arrow
 * along the measured line and a label with its length in studs. The first access to Instace loads
 * a panel prefab under the current viewport and a separate control prefab at the scene root, and
 * wires them to the RulerTool on the panel's first child. Callers set FromPosInWorld and State.
 * Every frame repositionComponent reads the viewport's last hit position as the end point, applies
 * the axis lock and places the pieces.
 */
using UnityEngine;

public class RulerTool : MonoBehaviour 
{

	static RulerTool current = null;
	
	Transform arrow_Tr = null;
	Transform arrowCylinder_Tr = null;
	Transform fromCube_Tr = null;
	Transform labelTr = null;
	
	UILabel lengthLabelX = null;
	
	Transform mControlTr = null;
	
	Vector3 defaultCubeScale = new Vector3 (2, 2, 2);

	public Script.UI_Script.Viewport.Viewport parentViewport = null;
	Camera targetCamera = null;
	Camera uiCamera = null;
	
	UIPanel uiPanel = null;


	public static bool IsInstantiated
	{
		get
		{
			return current != null; 
		}
	}

	/// <summary>
	/// Fields are assigned here before Unity calls the new instance's Start, which needs
	/// parentViewport and mControlTr to find its child parts.
	/// </summary>
	public static RulerTool Instace 
	{
		get
		{
			//Do the Lazy instantiation
			if ( current == null )
			{
				GameObject newObj = Instantiate (Resources.Load ("RulerTool/Ruler Tool Panel")) as GameObject;

				UIPanel tUIPanel = newObj.GetComponent<UIPanel> ();
				tUIPanel.transform.SetParent (ViewportsManager.Instance.CurrentViewport.transform);
				tUIPanel.SetAnchor (ViewportsManager.Instance.CurrentViewport.transform);
				
				newObj.transform.localScale = Vector3.one;
				newObj.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position * 1;


				RulerTool scriptSelf = newObj.transform.GetChild (0).GetComponent<RulerTool> ();
				scriptSelf.parentViewport = ViewportsManager.Instance.CurrentViewport;
				scriptSelf.State = RulerStateT.None;
				
				// The control object holding the cube and arrow has no parent, so OnDestroy
				// destroys it explicitly.
				newObj = (GameObject) Instantiate (Resources.Load ("RulerTool/RulerToolControl"));
				
				newObj.transform.SetParent (null);
				newObj.transform.position = Vector3.one;
				scriptSelf.mControlTr = newObj.transform;
				
				tUIPanel.UpdateAnchors ();
				
				current = scriptSelf;
				
			}
			
			return current;
		}
	}
	
	public Vector3 FromPosInWorld
	{
		get;
		set;
	}
	
	public Vector3 ToPosInWorld
	{
		get;
		set;
	}
	
	public RulerStateT State
	{
		get ;
		set ;
	}
	
	bool IsDestroyed {
		get;
		set;
	}

	/// <summary>
	/// None hides the ruler; KnowFromPos tracks the pointer as the end point; KnowToPos gets one
	/// last update and then becomes StandBy, which keeps both ends fixed.
	/// </summary>
	public enum RulerStateT
	{
		None,
		KnowFromPos,
		KnowToPos,
		StandBy,
	};
	
	public void repositionComponent()
	{
		// StandBy has no case, so visibility stays as the previous state left it.
		switch (State) {
		case RulerStateT.None:
			mControlTr.gameObject.SetActive (false);
			labelTr.gameObject.SetActive (false);
			break;
			
		case RulerStateT.KnowFromPos:
		case RulerStateT.KnowToPos:
			mControlTr.gameObject.SetActive (true);
			labelTr.gameObject.SetActive (true);
			arrow_Tr.gameObject.SetActive (true);
			arrowCylinder_Tr.gameObject.SetActive (true);
			break;
		}
		
		
		if (State == RulerStateT.None) {
			return;
		}
		
		
		
		if (State == RulerStateT.KnowFromPos) {
			ToPosInWorld = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos;
		}
		
		
		Vector3 ray = ToPosInWorld - FromPosInWorld;
		if (State != RulerStateT.StandBy) {
			// Holding Command or Ctrl keeps only the largest component of the line, with ties
			// going to x, then y. Example: (30, -10, 5) becomes (30, 0, 0), and the end point
			// moves to match.
			if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl) {
				
				if (Mathf.Abs(ray.x) >= Mathf.Abs(ray.y) && Mathf.Abs(ray.x) >= Mathf.Abs(ray.z)) {
					ray.y = ray.z = 0;
				}
				else if (Mathf.Abs(ray.y) >= Mathf.Abs(ray.x) && Mathf.Abs(ray.y) >= Mathf.Abs(ray.z)) {
					ray.x = ray.z = 0;
				}
				else {
					ray.x = ray.y = 0;
				}
				
				
				
				ToPosInWorld = FromPosInWorld + ray;
			}
		}
		
		if (State == RulerStateT.KnowToPos ) {
			State = RulerStateT.StandBy;
		}
		
		
		fromCube_Tr.position = FromPosInWorld;
		
		// A zero-length line hides the arrow and label but still shows the start cube.
		if (ray.magnitude == 0) {
			arrow_Tr.gameObject.SetActive (false);
			arrowCylinder_Tr.gameObject.SetActive (false);
			labelTr.gameObject.SetActive (false);
			return;
		}
		else {
			Vector3 midPos = (FromPosInWorld + ToPosInWorld) / 2;

			Vector3 midPosInScreenPos = targetCamera.WorldToScreenPoint (midPos);


			float distanceInBlock = ray.magnitude;
			// One stud is 20 world units here, so a 50-unit line reads "2.5 in Stud".
			lengthLabelX.text = string.Format("{0:f1} in Stud", distanceInBlock / 20f);
			
			
			// The arrow head sits 2 units back from the end along the line, with its local up axis
			// turned to follow it.
			arrow_Tr.position = ToPosInWorld + (-2 * ray / ray.magnitude);
			arrow_Tr.rotation = Quaternion.FromToRotation (new Vector3 (0, 1, 0), ray / distanceInBlock);
			
			// The shaft's y scale is half of the length minus 2, clamped at zero; a 42-unit line
			// gives 20.
			float distance_cylinder = (distanceInBlock - 2) / 2;
			
			if (distance_cylinder < 0) {
				distance_cylinder = 0;
			}
			
			arrowCylinder_Tr.position = midPos;
			arrowCylinder_Tr.localScale = new Vector3 (1f, distance_cylinder, 1f);
			arrowCylinder_Tr.rotation = arrow_Tr.rotation;
			
			
			// The label goes 9 pixels above the midpoint's screen position, converted into the UI
			// camera's world space.
			labelTr.position = uiCamera.ScreenToWorldPoint(midPosInScreenPos + new Vector3(0, 9, 0));
			
			
		}
		
		
	}

	/// <summary>
	/// Zeroes all four absolute anchor offsets, so the panel's edges sit on their anchor targets
	/// with no pixel offset.
	/// </summary>
	void UpdateAnchors ()
	{
		if (parentViewport == null)
			return;
		
		uiPanel.bottomAnchor.absolute = uiPanel.topAnchor.absolute = 0;
		uiPanel.leftAnchor.absolute = uiPanel.rightAnchor.absolute = 0;
		
		uiPanel.UpdateAnchors ();
	}
	
	void getChildComponents()
	{
		uiPanel =  transform.parent.GetComponent<UIPanel>();
		
		// Uses the first registered UI camera.
		uiCamera = UICamera.list[0].GetComponent<Camera>();
		targetCamera = parentViewport.ViewportCameraRig.RaycastCamera;
		
		
		fromCube_Tr = mControlTr.Find("FromCube");
		arrow_Tr = mControlTr.Find("Arrow");
		arrowCylinder_Tr = mControlTr.Find("ArrowCylinder");
		labelTr = this.transform.Find("Label");
		
		lengthLabelX = labelTr.GetComponent<UILabel>();
	}


	// Use this for initialization
	void Start ()
	{
		getChildComponents ();
		UpdateAnchors ();
		repositionComponent ();

		current = this;
	}
	

	// Update is called once per frame
	void Update () 
	{
		repositionComponent( );
	}

	void OnDestroy()
	{
		MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);

		if (mControlTr != null){
			UnityEngine.Object.Destroy (mControlTr.gameObject);
		}
	}

	/// <summary>
	/// Destroys the instance immediately, which runs OnDestroy and removes the control object too,
	/// then clears current so the next Instace access builds a new ruler.
	/// </summary>
	public static void Destroy()
	{
		if (IsInstantiated == true)
		{
			current.IsDestroyed = true;
			DestroyImmediate(current.gameObject);
		}
		
		current = null;
	}
}
