/*
 * Creates and highlights the marker objects that ConnectToolInfoWorld draws for connections and
 * for flexible-brick masses. Each factory loads its prefab from Resources on first use and caches
 * it in a static field. It then instantiates the prefab under ConnectToolInfoWorld.Current, places
 * it and stores the given point in Position. The highlight argument only swaps in the highlight
 * material. Highlight and ClearHighlight share one static slot, so calling Highlight on a point
 * restores the default material on the point previously highlighted that way.
 */
using Studio.Connectivity;
using UnityEngine;

public class ControlInfoPoint : MonoBehaviour
{
    ////////////////////////////// <prefabs> /////////////////////////////
    const string k_ControlPointCubePath = "ControlInfo/ControlPoint_Cube";
    const string k_ControlPointSpherePath = "ControlInfo/ControlPoint_Sphere";
    const string k_ControlPointCylinderPath = "ControlInfo/ControlPoint_Cylinder";
    const string k_ControlPointCylinderGuidePath = "ControlInfo/ControlPoint_Cylinder_Guide";
    const string k_ControlPointThinCylinderPath = "ControlInfo/ControlPoint_ThinCylinder";

    /// <summary>
    /// Cached prefabs, shared by all markers and loaded lazily by the factories below.
    /// </summary>
    static GameObject CubePrefab;
    static GameObject SpherePrefab;
    static GameObject CylinderPrefab;
    static GameObject CylinderGuidePrefab;
    static GameObject ThinCylinderPrefab;
    ////////////////////////////// </prefabs> /////////////////////////////


    public Material defaultMaterial;
    public Material highlightMaterial;
    /// <summary>
    /// World point passed to the factory. For thin cylinders this is the segment's start point, not
    /// its centre.
    /// </summary>
    public Vector3 Position { get; set; }

    public bool IsHighlight { get; set; }

    /// <summary>
    /// Connection this marker stands for. The caller sets it; the factories do not.
    /// </summary>
    public IConnectivity Conn { get; set; }

    public float DistanceAlongDir { get; set; }

    /// <summary>
    /// Last point highlighted through Highlight. Points created with highlight: true are not
    /// recorded here.
    /// </summary>
    static ControlInfoPoint prevHighlightedPoint = null;

    public static ControlInfoPoint InstantiateCube(Vector3 position, bool highlight = false)
    {
        if (CubePrefab == null)
        {
            CubePrefab = Resources.Load(k_ControlPointCubePath) as GameObject;
        }

        GameObject obj = Instantiate(CubePrefab);

        ControlInfoPoint cip = obj.GetComponent<ControlInfoPoint>();
        obj.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        obj.transform.position = position;
        cip.Position = position;

        if (highlight)
        {
            cip.GetComponent<MeshRenderer>().material = cip.highlightMaterial;
        }

        return cip;
    }

    public static ControlInfoPoint InstantiateSphere(Vector3 position, bool highlight = false)
    {
        if (SpherePrefab == null)
        {
            SpherePrefab = Resources.Load(k_ControlPointSpherePath) as GameObject;
        }

        GameObject obj = Instantiate(SpherePrefab);

        ControlInfoPoint cip = obj.GetComponent<ControlInfoPoint>();
        obj.transform.SetParent(ConnectToolInfoWorld.Current.transform);
        obj.transform.position = position;
        cip.Position = position;

        if (highlight)
        {
            cip.GetComponent<MeshRenderer>().material = cip.highlightMaterial;
        }

        return cip;
    }

    public static ControlInfoPoint InstantiateCylinder(Vector3 position, float length, Vector3 direction, bool highlight = false, bool isGuide = false)
    {
        GameObject prefab;
        if (isGuide)
        {
            if (CylinderGuidePrefab == null)
            {
                CylinderGuidePrefab = Resources.Load<GameObject>(k_ControlPointCylinderGuidePath);
            }

            prefab = CylinderGuidePrefab;
        }
        else
        {

            if (CylinderPrefab == null)
            {
                CylinderPrefab = Resources.Load<GameObject>(k_ControlPointCylinderPath);
            }

            prefab = CylinderPrefab;
        }


        GameObject obj = Instantiate(prefab);

        ControlInfoPoint cip = obj.GetComponent<ControlInfoPoint>();

        cip.Position = position;
        obj.transform.SetParent(ConnectToolInfoWorld.Current.transform);

        obj.transform.position = cip.Position;

        float widthScale = isGuide ? 2f : 1f;
        var localScale = obj.transform.localScale;
        // The Y scale is length / 2, so a mesh two units tall along local Y ends up length long.
        // Guide cylinders are drawn twice as wide.
        obj.transform.localScale = new Vector3(localScale.x * widthScale, length / 2f, localScale.z * widthScale);

        // Turns local Y onto direction, with the cylinder centred on position.
        obj.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);

        if (highlight)
        {
            cip.GetComponent<MeshRenderer>().material = cip.highlightMaterial;
        }

        return cip;
    }

    public static ControlInfoPoint InstantiateThinCylinder(Vector3 position, float length, Vector3 direction, bool highlight = false)
    {
        GameObject obj = null;
        if (ThinCylinderPrefab == null)
        {
            ThinCylinderPrefab = Resources.Load(k_ControlPointThinCylinderPath) as GameObject;
        }

        obj = Instantiate(ThinCylinderPrefab);


        ControlInfoPoint cip = obj.GetComponent<ControlInfoPoint>();
        cip.Position = position;
        obj.transform.SetParent(ConnectToolInfoWorld.Current.transform);

        // Moves the centre half a length back along direction, so the cylinder spans from position
        // to position minus the normalized direction times length.
        obj.transform.position = cip.Position - Quaternion.FromToRotation(Vector3.up, direction) * Vector3.up * length / 2f;
        obj.transform.localScale = new Vector3(obj.transform.localScale.x, length / 2f, obj.transform.localScale.z);
        obj.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);

        if (highlight)
        {
            cip.GetComponent<MeshRenderer>().material = cip.highlightMaterial;
        }

        return cip;
    }

    public void Highlight()
    {
        if (prevHighlightedPoint != this)
        {
            // Unity reports destroyed objects as null, so a previous marker that the per-frame
            // rebuild has already destroyed is skipped.
            if (prevHighlightedPoint != null)
            {
                prevHighlightedPoint.ClearHighlight();
            }

            GetComponent<MeshRenderer>().material = highlightMaterial;
            prevHighlightedPoint = this;
        }

        IsHighlight = true;
    }

    public void ClearHighlight()
    {
        // Releases the shared slot only if this point holds it, so clearing a different point
        // leaves the tracked highlight alone.
        if (prevHighlightedPoint == this)
        {
            prevHighlightedPoint = null;
        }

        GetComponent<MeshRenderer>().material = defaultMaterial;
        IsHighlight = false;
    }
}
