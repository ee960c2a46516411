using UnityEngine;
using System.IO;
using Studio.Connectivity;

// Interface for Collider
public interface ICollider
{
    PhysicalT ColliderType { get; set; }
    Matrix4x4 TransformMatrix { get; set; }
}

// Interface for Connectivity
public interface IConnectivity
{
    /// <summary>
    /// Holds PhysicalT values; only the connectivity members from Axle to Slider and the Hole
    /// variants are meant here, not the collider kinds.
    /// </summary>
    PhysicalT ConnType { get; set; }              // An enum, to indicate the type of the conncetivity

    // properties
    Matrix4x4 TransformMatrix { get; set; }         // A 4x4 matrix, used to transform the connectivity
    /// <summary>
    /// World values are derived from the local ones through TransformMatrix, so they change
    /// whenever that matrix changes.
    /// </summary>
    float Length { get; }                           // The length of the connectivity
    Vector3 LocalPosition { get; }                  // The local position of the connectivity
    Vector3 Position { get; }                       // The (world) position of the connectivity
    Vector3 LocalDirectionVector { get; set; }      // Direction vector in local space
    Vector3 DirectionVector { get; }                // Direction vecotr in world space
    Vector3 LocalFrontDirectionVector { get; set; } // Front direction vector in local space
    Vector3 FrontDirectionVector { get; }           // Front direction vector in world space
    /// <summary>
    /// Plain int whose meaning depends on ConnType; for axles it may hold AxleT values.
    /// </summary>
    int SubType { get; set; }                       // Subtype of the connectivity

    LDrawPart ParentPart { get; set; }           // Parent part (i.e., the part where the connectivity belong to)
    ITransformable ParentTransformable { get; set; }
    ITransformable OriginalParentTransformable { get; set; }
    ConnectivityType ConnectivityType { get; }      // ConnType as a ConnectivityType
    /// <summary>
    /// OriginalConn and OriginalParentPart refer back to the source connectivity and part when this
    /// one is a copy.
    /// </summary>
    IConnectivity OriginalConn { get; set; }
    LDrawPart OriginalParentPart { get; set; }

    string write();                                                         // Write info of the connectivity to a string
    /// <summary>
    /// Call after TransformMatrix changes so the world position and directions match the new
    /// matrix.
    /// </summary>
    void updateConnectivityOrientationInfo();                               // Update connectivity's orientation infomation
    void updateConnectivityOrientationInfo(Matrix4x4 newTrnasform);         // Update connectivity's orientation infomation with an external transform matrix

    bool isConnectable(IConnectivity connector);                                              // Check whether this connectivity can be connected with another connectivity
    /// <summary>
    /// The rotation variants also compare direction vectors, which is stricter than isConnectable
    /// alone.
    /// </summary>
    bool isConnectableWithRotation(IConnectivity toConnector);                                // Check whether this connectivity can be connected with another connectivity and also check whether their direction vectors are in the same direction
    bool isConnectableWithRotation(IConnectivity toConnector, float angleThresholdInDegree);  // Check whether this connectivity can be connected with another connectivity and also check whether their direction vectors are in the same direction (with angle threshold)
    /// <summary>
    /// These overloads test a candidate rotation or transform of the part before it is applied.
    /// </summary>
    bool isConnectableWithRotation(Quaternion testPartQuaternion, IConnectivity toConnector);                           // Check whether connectivities can be connected with rotation after applying the rotation
    bool isConnectableWithTransform(Matrix4x4 testPartTransform, IConnectivity toConnector);                            // Check whether connectivities can be connected with transform after applying the transform
    bool isConnectableWithTransform(IConnectivity toConnector);                               // Check whether connectivities can be connected with transform
    /// <summary>
    /// Offsets move the contact points along each connectivity before the matrix is computed.
    /// </summary>
    ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn,Vector3 fromOffset, Vector3 toOffset);       // Get the transform matrix for connection with offsets
    /// <summary>
    /// A second connection pair constrains the rotation that one pair alone leaves free.
    /// </summary>
    ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn,Vector3 fromOffset, Vector3 toOffset,       
                                                           IConnectivity fromConn2,IConnectivity toConn2,                   // Get the transform matrix for connection with offsets and two additional connectivities
                                                           Vector3 fromOffset2, Vector3 toOffset2);                         
    /// <summary>
    /// The camera and screen depth difference turn a drag on screen into a placement relative to
    /// the part's initial transform.
    /// </summary>
    ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentPartInitialTransform,
                                                           IConnectivity toConn);                                           // Get the transform matrix for connection with camera and screen depth difference
    ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn);                                           // Get the transform matrix for connection with two connectivities only

    /// <summary>
    /// The int result lets callers tell whether the line was parsed.
    /// </summary>
    int parseString(string line);             // Parse a string
    void parseBytes(BinaryReader br);         // Parse bytes
}

public interface IPhysics
{
    PhysicalT PhysicsType { get; }
    Matrix4x4 TransformMatrix { get; }
}
