using UnityEngine;

/// <summary>
/// The outcome of one snap attempt. Distance and DepthOfConnTo are filled in by the caller and used
/// only for ranking.
/// </summary>
public class ConnectivityTestResult {

    bool isSuccess;
    IConnectivity connFrom;
    IConnectivity connTo;
    Matrix4x4 newTransform;
    float distance;
    float depthOfConnTo;

    public float DepthOfConnTo
    {
        get { return depthOfConnTo; }
        set { depthOfConnTo = value; }
    }

    public float Distance
    {
        get { return distance; }
        set { distance = value; }
    }

    public bool IsSuccess
    {
        get { return isSuccess; }
        set { isSuccess = value; }
    }
    public IConnectivity ConnFrom
    {
        get { return connFrom; }
        set { connFrom = value; }
    }
    public IConnectivity ConnTo
    {
        get { return connTo; }
        set { connTo = value; }
    }
    public Matrix4x4 NewTransform
    {
        get { return newTransform; }
        set { newTransform = value; }
    }

    /// <summary>
    /// Compare the current ConnectivityTestResult with an instance of the other ConnectivityTestResult and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sorting order as the other object.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int compare(ConnectivityTestResult other, Camera viewportCamera, bool isViewportCameraBeingUnderGround)
    {
        if (!viewportCamera.orthographic)
        {
            // Camera is 'not' orthographic.

            // connpoints that lie within the screenspace distance threshold are ordered by depth.
            // This allows to snap by depth.
            if (Distance > other.Distance + 5f)
				return 1;

			if (Distance < other.Distance - 5f)
				return -1;

			if (DepthOfConnTo > other.DepthOfConnTo)
				return 1;

			if (DepthOfConnTo < other.DepthOfConnTo)
				return -1;
		}
		else
		{
            // Camera is orthographic

			// connpoints that lie within the screenspace distance threshold are ordered by depth.
			// This allows to snap by depth.
			if (Distance > other.Distance + 5f)
				return 1;
			
			if (Distance < other.Distance - 5f)
				return -1;
			
			if (DepthOfConnTo > other.DepthOfConnTo)
				return 1;
			
			if (DepthOfConnTo < other.DepthOfConnTo)
				return -1;
		}

        

        return 0;
    }
}
