/*
 * Collects the cameras, orbit control, UI viewport and bounding-box drawers of one viewport and
 * exposes them through read-only properties. SetupComponents fills in any reference left
 * unassigned, and runs both when the component is reset in the editor and on every enable. Values
 * already assigned in the inspector are never overwritten. The bounding-box drawers are never
 * searched for, only reported when missing.
 */
using System.Collections.Generic;
using UnityEngine;

/**
* View Port
*/

public class ViewportCameraRig : MonoBehaviour
{
    [SerializeField] private OrbitControl _orbitControl;

    [SerializeField] private Camera _backgroundCamera; //For Setting Background color
    [SerializeField] private Camera _raycastCamera; //one of the preceding 3D cameras, which has RaycastTargetBase.LayerName layer
    [SerializeField] private BoundBoxes_drawLines _boundingBoxDrawer;
    [SerializeField] private BoundBoxes_drawLines _thickBoundingBoxDrawer;
    [SerializeField] private UIViewport _uiViewport;
    /// <summary>
    /// When left empty it is filled from GetComponentsInChildren, which returns hierarchy order.
    /// The depth order therefore holds only if the child cameras are arranged in that order.
    /// </summary>
    [SerializeField] private Camera[] _camerasOrderedList; //Ordered on depth.
    public Camera BackgroundCamera => _backgroundCamera;
    public Camera RaycastCamera => _raycastCamera;
    public OrbitControl OrbitControl => _orbitControl;
    public BoundBoxes_drawLines BoundingBoxDrawer => _boundingBoxDrawer;
    public BoundBoxes_drawLines ThickBoundingBoxDrawer => _thickBoundingBoxDrawer;
    public UIViewport UIViewport => _uiViewport;
    public IList<Camera> Cameras => _camerasOrderedList;
    void Reset()
    {
        SetupComponents();
    }

    void OnEnable()
    {
        SetupComponents();
    }

    void SetupComponents()
    {
        if (_orbitControl == null)
        {
            _orbitControl = GetComponentInChildren<OrbitControl>();
        }

        if (!_uiViewport)
        {
            _uiViewport = GetComponentInChildren<UIViewport>();
        }

        if (_camerasOrderedList == null || _camerasOrderedList.Length == 0)
        {
            _camerasOrderedList = GetComponentsInChildren<Camera>();
        }

        // The UIViewport's own Camera takes precedence. Otherwise the first camera in the list
        // that clears to a solid color is used, and if none does the field stays null without a
        // log.
        if (!_backgroundCamera)
        {
            if (_uiViewport)
            {
                _backgroundCamera = _uiViewport.GetComponent<Camera>();
            }
            else if (_camerasOrderedList != null)
            {
                for (int i = 0; i < _camerasOrderedList.Length; i++)
                {
                    if (_camerasOrderedList[i].clearFlags == CameraClearFlags.SolidColor)
                    {
                        _backgroundCamera = _camerasOrderedList[i];
                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("No Background Camera could be found.");
            }
        }

        if (!_boundingBoxDrawer)
        {
            Debug.LogError("No Bounding Box Drawer could be found.");
        }

        if (!_thickBoundingBoxDrawer)
        {
            Debug.LogError("No Thick Bounding Box Drawer could be found.");
        }

        if (!_raycastCamera)
        {
            if (_camerasOrderedList != null && _camerasOrderedList.Length > 0)
            {
                // Falls back to the last camera in the list, which is the deepest one when the
                // list is depth-ordered.
                _raycastCamera = _camerasOrderedList[_camerasOrderedList.Length - 1];
            }
            else
            {
                Debug.LogError("No Raycast Camera could be found.");
            }
        }
    }
}
