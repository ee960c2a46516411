/*
 * Holds one connection point of a part: a local transform matrix, a type and a subtype, plus
 * cached local and world positions and axes derived from that matrix and the parent part's matrix.
 * The static parsers read a type code and pass the rest of the record to the matching subclass
 * constructor. parseString and parseBytes read the shared header fields, and write and writeBytes
 * emit the same layout back. Two connectivities match logically when their types agree and their
 * subtypes form an even/odd pair. The getTransformMatrixForConnection overloads then compute the
 * part pose that puts this point onto another one, using the cached world data.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;
using UnityEngine;
using Studio.Common;
using Studio.Connectivity;

/// <summary>
/// Subclasses supply write, writeBytes and the geometric tests. The base isConnectableWithRotation
/// returns false, so the getTransformMatrixForConnection overloads that call it never succeed
/// unless a subclass overrides it.
/// </summary>
public abstract class Connectivity : IConnectivity, IPhysics
{
	/// <summary>
	/// Set from the last space-separated item by parseString and written as the last item by write.
	/// parseBytes does not set it.
	/// </summary>
	protected string fileName;
    private Dictionary<IConnectivity, bool> connectedConnectivitiesMap;

    /// <summary>
    /// Threshold that the one-argument isConnectableWithRotation passes on; subclasses may override
    /// it.
    /// </summary>
    protected virtual float DefaultAngleThresholdInDegree { get { return 45.57f; } }
    public string FileName{
		get{ return fileName; }
		set{ fileName = value; }
	}

    public bool IsAlreadyConnected
    {
        get;
        set;
    }

    // HACK.
    // added to conveniently loop through all "connected" snapped connctivity in a part.
    public IConnectivity connectedConn {
        get; set;
    } = null;


    /// <summary>
    /// Null means this connectivity is its own original, and the getter then returns this. The copy
    /// constructor does not carry this field over, so a fresh copy reports itself until the field
    /// is set.
    /// </summary>
    IConnectivity mOriginalConn;
    public IConnectivity OriginalConn
    {
        get
        {
            if (mOriginalConn == null)
            {
                return this;
            }
            return mOriginalConn;
        }
        set
        {
            mOriginalConn = value;
        }
    }

    public LDrawPart OriginalParentPart { get; set; } 
    /// <summary>
    /// Setting a value that is not an LDrawPart stores null as the parent.
    /// </summary>
    public ITransformable ParentTransformable { get => ParentPart; set => ParentPart = value as LDrawPart; }
    public ITransformable OriginalParentTransformable { get => OriginalParentPart; set => OriginalParentPart = value as LDrawPart; }
    /// <summary>
    /// Reinterprets the numeric value of ConnType as a ConnectivityType.
    /// </summary>
    public ConnectivityType ConnectivityType => (ConnectivityType)ConnType;

    PhysicalT connType;
    /// <summary>
    /// Emitted as the leading type code by write and writeBytes, and switched on by copy.
    /// </summary>
    public virtual PhysicalT ConnType
    {
        get { return connType; }
        set { connType = value; }
    }

    protected LDrawPart parentPart = null;

    protected Matrix4x4 transformMatrix;
    public Matrix4x4 TransformMatrix
    {
        get { return transformMatrix; }
        // Only the local caches are reset here. The world caches are recomputed through
        // updateConnectivityOrientationInfo when a parent is set; otherwise they keep their
        // previous values. parseString and parseBytes write the field directly and skip this
        // reset.
        set {
            transformMatrix = value;
            // many variables needs to be updated so reset all cached ones.
            cachedLocalPosition = Vector3.zero;
            cachedLocalFrontDirectionVector = Vector3.zero;
            cachedLocalDirectionVector = Vector3.zero;
            // This calls ParentPart.TransformMatrix, so it runs only when a parent part is set.
            if (ParentPart != null)
                updateConnectivityOrientationInfo();
        }
    }

	/// <summary>
	/// A zero vector means "not computed", so a point that really sits at the local origin is
	/// re-read from the matrix on every access. The same convention holds for every cached vector
	/// below.
	/// </summary>
	protected Vector3 cachedLocalPosition = Vector3.zero;
	public virtual Vector3 LocalPosition
	{
		get
		{
			if (cachedLocalPosition == Vector3.zero)
			{
				// Column 3 holds the translation; converting the Vector4 to a Vector3 drops w.
				cachedLocalPosition = transformMatrix.GetColumn(3);
			}
			return cachedLocalPosition;
		}
	}

	protected Vector3 cachedPosition = Vector3.zero;
	public virtual Vector3 Position
	{
		get
		{
			// Once computed, the world position is reused until updateConnectivityOrientationInfo
			// overwrites it. Moving the parent part alone does not refresh it.
			if (cachedPosition == Vector3.zero)
			{
				// Reads the parentPart field directly, so an override of ParentPart does not
				// change which matrix is used.
				if (parentPart != null)
				{
					cachedPosition = parentPart.TransformMatrix.MultiplyPoint3x4(LocalPosition);
				}
				else
				{
					cachedPosition = LocalPosition;
				}
			}
			return cachedPosition;
		}
	}

	public virtual float Length { get { return 0.0f; } }

	Vector3 cachedLocalDirectionVector = Vector3.zero;
	/// <summary>
	/// The matrix's up (+Y) axis, mapped without translation. The setter overrides it until the
	/// next TransformMatrix assignment clears the cache.
	/// </summary>
	public virtual Vector3 LocalDirectionVector
	{
		get
		{
			if (cachedLocalDirectionVector == Vector3.zero)
			{
				cachedLocalDirectionVector = transformMatrix.MultiplyVector(Vector3.up);
			}
			return cachedLocalDirectionVector;
		}
		set {
			cachedLocalDirectionVector = value;
		}
	}

	Vector3 cachedDirectionVector = Vector3.zero;
	public virtual Vector3 DirectionVector
	{
		get
		{
			if (cachedDirectionVector == Vector3.zero)
			{
				if (parentPart != null)
				{
					cachedDirectionVector = parentPart.TransformMatrix.MultiplyVector(LocalDirectionVector);
				}
				else
				{
					cachedDirectionVector = LocalDirectionVector;
				}
			}
			return cachedDirectionVector;
		}
	}

	Vector3 cachedLocalFrontDirectionVector = Vector3.zero;
	/// <summary>
	/// The matrix's forward (+Z) axis, mapped without translation. The setter override lasts until
	/// the next TransformMatrix assignment.
	/// </summary>
	public virtual Vector3 LocalFrontDirectionVector
	{
		get
		{
			if (cachedLocalFrontDirectionVector == Vector3.zero)
			{
				cachedLocalFrontDirectionVector = transformMatrix.MultiplyVector(Vector3.forward);
			}
			return cachedLocalFrontDirectionVector;
		}
		set {
			cachedLocalFrontDirectionVector = value;
		} 
	}

	Vector3 cachedFrontDirectionVector = Vector3.zero;
	public virtual Vector3 FrontDirectionVector
	{
		get
		{
			if (cachedFrontDirectionVector == Vector3.zero)
			{
				if (parentPart != null)
				{
					cachedFrontDirectionVector = parentPart.TransformMatrix.MultiplyVector(LocalFrontDirectionVector);
				}
				else
				{
					cachedFrontDirectionVector = LocalFrontDirectionVector;
				}
			}
			return cachedFrontDirectionVector;
		}
	}

    public int SubType { get; set; }
	
	public virtual LDrawPart ParentPart
	{
    	get { return parentPart; }
    	set { parentPart = value; }
	}

	public Connectivity()
	{
		transformMatrix = Matrix4x4.identity;
		// This value is a world direction that is not derived from the identity matrix. It stays
		// until updateConnectivityOrientationInfo replaces it.
		cachedDirectionVector = Vector3.down; // default direction when a connectivity is created from scratch.
	}

	/// <summary>
	/// Copies the matrix, every cache, the type, subtype, file name and both parent references; the
	/// parent object is shared, not cloned. OriginalConn, IsAlreadyConnected and connectedConn keep
	/// their defaults.
	/// </summary>
	public Connectivity(Connectivity original)
	{
        OriginalParentPart = original.OriginalParentPart;
        this.cachedDirectionVector = original.cachedDirectionVector;
		this.cachedLocalDirectionVector = original.cachedLocalDirectionVector;
		this.cachedFrontDirectionVector = original.cachedFrontDirectionVector;
		this.cachedLocalFrontDirectionVector = original.cachedLocalFrontDirectionVector;
		this.cachedPosition = original.cachedPosition;
		this.cachedLocalPosition = original.cachedLocalPosition;
		this.transformMatrix = original.transformMatrix;
		this.fileName = original.fileName;
		this.parentPart = original.parentPart;
        this.SubType = original.SubType;
		this.connType = original.connType;
	}

	/// <summary>
	/// The line is not read here; only the parameterless defaults are applied.
	/// </summary>
	public Connectivity(string line) : this() {
	}

    public virtual void updateConnectivityOrientationInfo()
    {
        // Dereferences ParentPart without a check, so a parent is required. The TransformMatrix
        // setter guards its own call.
        updateConnectivityOrientationInfo(ParentPart.TransformMatrix);
    }

    /// <summary>
    /// Sets or updates connectivityInfo's physical orientation fields such as cachedPosition and cachedDirectionVector.
    /// </summary>
	/// <param name='newTransformMatrix'>
	/// The custom transform matrix.
	/// </param>
    public virtual void updateConnectivityOrientationInfo(UnityEngine.Matrix4x4 newTransformMatrix)
    {
        // Even with an explicit matrix, nothing changes while there is no parent, so the world
        // caches keep their old values.
        if (parentPart == null)
        {
            return;
        }
        // World values are the local ones mapped through the given matrix: the position with
        // translation, the two axes without it.
        cachedPosition = newTransformMatrix.MultiplyPoint3x4(LocalPosition);
        cachedDirectionVector = newTransformMatrix.MultiplyVector(LocalDirectionVector);
        cachedFrontDirectionVector = newTransformMatrix.MultiplyVector(LocalFrontDirectionVector);
    }

    /// <summary>
    /// Exist solely for a polymorphic convenience inside IConnectivity so that something like mInfoFrom.connectivity.isConnectable(mInfoTo.connectivity) can be used to test connectivity.
    /// This should be used over other overloaded version of a same method if not for any reason.
    /// </summary>
    /// <returns><c>true</c>, if connectable was <c>isConnectable(Stud)</c>d, <c>false</c> otherwise.</returns>
    /// <param name="connector">
    /// Connector.
    /// </param>
    public virtual bool isConnectable(IConnectivity connector)
    {
        // Routes to the static pair test, which compares only type and subtype, not geometry.
        return isConnectable(this, connector);
    }

    //**********************************************
    // logically and geometrically connectable. This is a test for whether this can be physically connected to another one.
    //**********************************************
    public virtual bool isConnectableWithRotation(IConnectivity toConnector)
	{
		return isConnectableWithRotation (toConnector, DefaultAngleThresholdInDegree);
	}

	public virtual bool isConnectableWithRotation(IConnectivity toConnector, float angleThresholdInDegree)
	{
		// The base version never connects; subclasses supply the geometric test.
		return false;
	}

	/// <summary>
	/// Tests whether this replacePartsInConnectivity is connectable by changing the physical entities orientation
	/// to match the given model specified by the first parameter.
	/// </summary>
	/// <returns><c>true</c>, if connectable with rotation was ised , <c>false</c> otherwise.</returns>
	/// <param name="testPartQuaternion">Represents the physical rotation of the new model.</param>
	/// <param name="toConnector">To connector.</param>
	public virtual bool isConnectableWithRotation(Quaternion testPartQuaternion, IConnectivity toConnector)
    {
        return false;
    }

	public virtual bool isConnectableWithTransform(IConnectivity toConnector)
	{
		return false;
	}

	/// <summary>
	/// Specifies if a new part with the given matrix is connectable to a given toConnector.
	/// </summary>
	/// <returns><c>true</c>, if connectable was 
	/// <c>isConnectableWithTransform</c>d, <c>false</c> otherwise.</returns>
	/// <param name="testPartTransformMatrix">New part matrix.</param>
	public virtual bool isConnectableWithTransform(Matrix4x4 testPartTransformMatrix, IConnectivity toConnector)
	{
		return false;
	}


	/// <summary>
	/// Tests whether the current part applied with newTransform matrix is connectable to the target transform. And, if 
    // it is connectable then returns newTransform
	/// </summary>
	/// <param name="camera">Camera.</param>
	/// <param name="screenDepthDiff">Screen depth difference between currently selected part and 'toConnector'.</param>
	/// <param name="parentPartTransform">Parent transform.</param>
	/// <param name="toConn">To conn.</param>
	public virtual ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentPartTransform, IConnectivity toConn)
    {
        ConnectivityTestResult connTestResult = new ConnectivityTestResult();
        connTestResult.ConnFrom = this;
        connTestResult.ConnTo = toConn;

        // On failure the result goes back with IsSuccess still at its default, false.
        if (!isConnectableWithRotation(toConn))
            return connTestResult;
		
        Vector3 worldDirection = toConn.DirectionVector;

        // The part rotation comes from the passed matrix, not from parentPart, so this overload
        // does not need a parent.
        Quaternion initialPartQuaternion = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPartTransform);

        Quaternion quaternionForConn = getRotationForConnection(initialPartQuaternion, toConn);

        Quaternion finalQuaternion = quaternionForConn * initialPartQuaternion;
        // Places this point's local position, rotated by the new orientation, exactly on the
        // target: P = target − R·local. Example: target (10,0,0), R identity and local (2,0,0)
        // give P = (8,0,0).
        Vector3 finalPosition = toConn.Position - finalQuaternion * LocalPosition;


        Matrix4x4 moveMatrix = new Matrix4x4();
        // Scale is fixed at one, so any scale in the part matrix is dropped.
        moveMatrix.SetTRS(finalPosition, quaternionForConn * initialPartQuaternion, Vector3.one);

        // Unlike the other overloads, the pose is multiplied by the inverse of the current part
        // transform. NewTransform is therefore the change to apply: NewTransform ×
        // parentPartTransform gives the target pose.
        moveMatrix *= parentPartTransform.inverse;
        connTestResult.IsSuccess = true;
        connTestResult.NewTransform = moveMatrix;
        return connTestResult;
    }

    /// <summary>
    /// Returns new transform if connectable.
    /// </summary>
    /// <returns>The transform matrix for connection.</returns>
    /// <param name="toConn">To conn.</param>
    /// <param name="fromOffset">From offset.</param>
    /// <param name="toOffset">To offset.</param>
    /// <param name="fromConn2">2nd connectivity for the 'from'.</param>
    /// <param name="toConn2">2nd connectivity for the 'to'</param>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset, IConnectivity fromConn2, IConnectivity toConn2, Vector3 fromOffset2, Vector3 toOffset2)
    {
        // Only the logical pair test runs here, not isConnectableWithRotation. The geometric check
        // compares the span between the two "from" points with the span between the two "to"
        // points, offsets included.
        ConnectivityTestResult connTestResult = new ConnectivityTestResult();
        connTestResult.ConnFrom = this;
        connTestResult.ConnTo = toConn;
        connTestResult.IsSuccess = false;

        // two 'from' points and two 'to' points.
        if (!this.isConnectable(toConn))
        {
            return connTestResult;
        }

        // Both spans are world vectors built from cached world positions, each point shifted by
        // its offset.
        Vector3 fromConnectivityDirection = fromConn2.Position + fromOffset2 - (Position + fromOffset);
        Vector3 toConnectivityDirection = toConn2.Position + toOffset2 - (toConn.Position + toOffset);
        // Only the lengths are compared, and a difference larger than one fine-grid unit rejects
        // the pair. Direction is handled below by rotating one span onto the other.
        if(Mathf.Abs(fromConnectivityDirection.magnitude - toConnectivityDirection.magnitude) > Extenstions.UnitValueXZ(GridType.Fine))
        {
            // unconnectable if two pair doesn't have 'same' distance.
            return connTestResult;
        }


        // Needs parentPart, which is dereferenced without a check.
        Quaternion initialPartQuaternion = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPart.TransformMatrix);

        // Turns the "from" span onto the "to" span by the shortest arc, so any twist about the
        // span is kept from the current pose.
        Quaternion quaternionForConn = Quaternion.FromToRotation(fromConnectivityDirection, toConnectivityDirection);

        Quaternion finalQuaternion = quaternionForConn * initialPartQuaternion;
        // fromOffset is a world vector. The inverse of the current rotation brings it into part
        // space so it can be added to LocalPosition before the new rotation is applied. The
        // rotated sum then lands on toConn.Position + toOffset.
        Vector3 finalPosition = toConn.Position + toOffset - finalQuaternion * (this.LocalPosition +  Quaternion.Inverse(initialPartQuaternion) * fromOffset);


        Matrix4x4 moveMatrix = new Matrix4x4();
        // Returned as an absolute pose, not as a change relative to the current transform.
        moveMatrix.SetTRS(finalPosition, quaternionForConn * initialPartQuaternion, Vector3.one);

        connTestResult.IsSuccess = true;
        connTestResult.NewTransform = moveMatrix;
        return connTestResult;
    }

    /// <summary>
    /// Returns new transform if connectable.
    /// </summary>
    /// <returns>The transform matrix for connection.</returns>
    /// <param name="toConn">To conn.</param>
    /// <param name="fromOffset">From offset.</param>
    /// <param name="toOffset">To offset.</param>
    public virtual ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
    {
        ConnectivityTestResult connTestResult = new ConnectivityTestResult();
        connTestResult.ConnFrom = this;
        connTestResult.ConnTo = toConn;

        if (!isConnectableWithRotation(toConn))
            return connTestResult;

        Vector3 worldDirection = toConn.DirectionVector;

        Quaternion initialPartQuaternion = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPart.TransformMatrix);

        // Same placement as the two-point overload, but the rotation aligns the direction vectors
        // through getRotationForConnection instead of aligning two spans.
        Quaternion quaternionForConn = getRotationForConnection(initialPartQuaternion, toConn);

        Quaternion finalQuaternion = quaternionForConn * initialPartQuaternion;
        Vector3 finalPosition = toConn.Position + toOffset - finalQuaternion * (LocalPosition +  Quaternion.Inverse(initialPartQuaternion) * fromOffset);


        Matrix4x4 moveMatrix = new Matrix4x4();
        moveMatrix.SetTRS(finalPosition, quaternionForConn * initialPartQuaternion, Vector3.one);

        connTestResult.IsSuccess = true;
        connTestResult.NewTransform = moveMatrix;
        return connTestResult;
    }

    public virtual ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn)
    {
        ConnectivityTestResult connTestResult = new ConnectivityTestResult();
        connTestResult.ConnFrom = this;
        connTestResult.ConnTo = toConn;

        if (!isConnectableWithRotation(toConn))
            return connTestResult;

        Vector3 worldDirection = toConn.DirectionVector;

        Quaternion initialPartQuaternion = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPart.TransformMatrix);

        Quaternion quaternionForConn = getRotationForConnection(initialPartQuaternion, toConn);

        Quaternion finalQuaternion = quaternionForConn * initialPartQuaternion;
        // Absolute pose that puts LocalPosition on toConn.Position. It matches the camera overload
        // except that the result is not made relative to the current transform.
        Vector3 finalPosition = toConn.Position - finalQuaternion * LocalPosition;


        Matrix4x4 moveMatrix = new Matrix4x4();
        moveMatrix.SetTRS(finalPosition, quaternionForConn * initialPartQuaternion, Vector3.one);

        connTestResult.IsSuccess = true;
        connTestResult.NewTransform = moveMatrix;
        return connTestResult;
    }

    /// <summary>
    /// Expects at least 14 items: item 1 is SubType, items 2–13 are the rotation then the
    /// translation, and the last item is the file name; item 0 is not read here. Splitting on
    /// single spaces with StringSplitOptions.None keeps empty items, so a doubled space shifts
    /// every index.
    /// </summary>
    public  int parseString(string line)
    {
        string[] items = line.Split(new char[]{ ' ' }, StringSplitOptions.None);
		SubType = int.Parse(items[1]);
	    // The translation is rounded to two decimals by parseFloat, so a write/parse round trip
	    // can change it: 1.234567 comes back as 1.23.
	    transformMatrix.m03 = parseFloat(items[11]);
        transformMatrix.m13 = parseFloat(items[12]);
        transformMatrix.m23 = -parseFloat(items[13]);

        // Every entry pairing z with x or y, and the z translation, is negated. This mirrors the z
        // axis on both sides of the matrix. write and writeBytes apply the same negations, so the
        // rotation round-trips unchanged.
        transformMatrix.m00 = float.Parse(items[2], CultureInfo.InvariantCulture);
        transformMatrix.m01 = float.Parse(items[5], CultureInfo.InvariantCulture);
        transformMatrix.m02 =-float.Parse(items[8], CultureInfo.InvariantCulture);
        transformMatrix.m10 = float.Parse(items[3], CultureInfo.InvariantCulture);
        transformMatrix.m11 = float.Parse(items[6], CultureInfo.InvariantCulture);
        transformMatrix.m12 =-float.Parse(items[9], CultureInfo.InvariantCulture);
        transformMatrix.m20 =-float.Parse(items[4], CultureInfo.InvariantCulture);
        transformMatrix.m21 =-float.Parse(items[7], CultureInfo.InvariantCulture);
        transformMatrix.m22 = float.Parse(items[10], CultureInfo.InvariantCulture);

        fileName = items[items.Length-1];
		return 13;
	}

	/// <summary>
	/// Reads the record after its two-byte type code, which parseConnectivity has already consumed.
	/// The order is a 16-bit SubType, nine rotation floats, then three translation floats, in the
	/// order writeBytes emits them and with the same z negations. No file name is read.
	/// </summary>
	public void parseBytes(BinaryReader br)
	{
		SubType = br.ReadInt16();
		transformMatrix.m00 = (float)br.ReadSingle();
		transformMatrix.m10 = (float)br.ReadSingle();
		transformMatrix.m20 = (float)-br.ReadSingle();
		transformMatrix.m01 = (float)br.ReadSingle();
		transformMatrix.m11 = (float)br.ReadSingle();
		transformMatrix.m21 = (float)-br.ReadSingle();
		transformMatrix.m02 = (float)-br.ReadSingle();
		transformMatrix.m12 = (float)-br.ReadSingle();
		transformMatrix.m22 = (float)br.ReadSingle();
        transformMatrix.m03 = LDrawPrimitive.roundFloat(br.ReadSingle());
        transformMatrix.m13 = LDrawPrimitive.roundFloat(br.ReadSingle());
        transformMatrix.m23 = LDrawPrimitive.roundFloat(-br.ReadSingle());
	}

	public virtual PhysicalT PhysicsType { get { return PhysicalT.Connectivity; } }

	
	public static IPhysics parseCollider(string line)
	{
		// Only code 9 yields an object, a ColliderBox built from the trimmed line; other codes and
		// empty lines give null. A non-integer first item makes int.Parse throw, and nothing here
		// catches it.
		line = line.Trim();
		if (line.Length == 0)
		{
			return null;
		}
		string[] items = line.Trim().Split(new char[]{' '});

		if (items.Length == 0)
		{
			return null;
		}

		int code = int.Parse(items[0]);
		IPhysics connectivity = null;

		if (code == 9)
		{
			connectivity = new ColliderBox(line);
		}
		return connectivity;
	}
	
    public static ICollection<IPhysics> parseConnectivities(BinaryReader br)
    {
        if (br == null )
        {
            return null;
        }

        List<IPhysics> cList = new List<IPhysics>();
        try
        {
            // Reads records back to back until Position equals Length, so the stream must support
            // both. A null from parseConnectivity is dropped and reading goes on. An exception
            // that escapes the loop is logged, and the records parsed so far are returned.
            while (br.BaseStream.Length != br.BaseStream.Position)
            {
                IPhysics c = parseConnectivity(br);
                if (c != null)
                {
                    cList.Add(c);
                }
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
        return cList;
    }

    static IPhysics parseConnectivity(BinaryReader br)
    {
        try
        {
            // Any failure, including a truncated record, is logged and becomes null. An unknown
            // type code also gives null after only its two bytes were consumed.
            PhysicalT type = (PhysicalT)br.ReadInt16();

            IPhysics connectivity = null;
            switch (type)
            {
                case PhysicalT.Axle: connectivity = new Axle(br); break;
                case PhysicalT.Ball: connectivity = new Ball(br); break;
                case PhysicalT.Hole: connectivity = new Hole(br); break;
                case PhysicalT.Stud: connectivity = new Stud(br); break;
                case PhysicalT.Fixed: connectivity = new Fixed(br); break;
                case PhysicalT.Hinge: connectivity = new Hinge(br); break;
                case PhysicalT.Rail: connectivity = new Rail(br); break;
                case PhysicalT.Slider: connectivity = new Slider(br); break;
            }
            return connectivity;
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
        return null;
    }

	public static IPhysics parseConnectivity(string line)
	{
		// Item 0 selects the subclass, which receives the whole trimmed line; types without a case
		// return null. Unlike the binary path, parse errors are not caught here.
		line = line.Trim();
		if (line.Length == 0)
		{
			return null;
		}
		string[] items = line.Trim().Split(new char[]{' '});
		
		if (items.Length == 0)
		{
			return null;
		}
		
		PhysicalT type = (PhysicalT)int.Parse(items[0]);
		IPhysics connectivity = null;
		switch (type)
		{
		case PhysicalT.Axle:
			connectivity = new Axle(line);
			break;
		case PhysicalT.Ball:
			connectivity = new Ball(line);
			break;
		case PhysicalT.Hole:
			connectivity = new Hole(line);
			break;
		case PhysicalT.Stud:
			connectivity = new Stud(line);
			break;
		case PhysicalT.Fixed:
			connectivity = new Fixed(line);
			break;
		case PhysicalT.Hinge:
			connectivity = new Hinge(line);
			break;
		case PhysicalT.Rail:
			connectivity = new Rail(line);
			break;						
		case PhysicalT.Slider:
			connectivity = new Slider(line);
			break;						
		}
		return connectivity;
	}

	public static IConnectivity copy(IConnectivity original)
	{
		IConnectivity conn = null;
		// Calls the copy constructor that matches ConnType. Collider, bounding box, comment and
		// import types, and any unlisted type, give null.
		switch (original.ConnType)
		{
		case PhysicalT.Axle:
			conn = new Axle(original as Axle);
			break;
		case PhysicalT.Ball:
			conn = new Ball(original as Ball);
			break;
		case PhysicalT.Hole:
			conn = new Hole(original as Hole);
			break;
		case PhysicalT.Stud:
			conn = new Stud(original as Stud);
			break;
		case PhysicalT.Fixed:
			conn = new Fixed(original as Fixed);
			break;			
		case PhysicalT.Hinge:
			conn = new Hinge(original as Hinge);
			break;			
		case PhysicalT.Rail:
			conn = new Rail(original as Rail);
			break;						
		case PhysicalT.Slider:
			conn = new Slider(original as Slider);
			break;						
		case PhysicalT.ColliderBox:
			break;
		case PhysicalT.BoundingAABB:
			break;
		case PhysicalT.Comment:
			break;
		case PhysicalT.Import:
			break;
		case PhysicalT.ColliderSphere:
			break;
		case PhysicalT.ColliderCylinder:
			break;
		}
		return conn;
	}

    //**********************************************
    // logically connectable
    //**********************************************
    public static bool isConnectable(IConnectivity conn1, IConnectivity conn2)
    {
        // Types must match, and the subtypes must be an even number and the next odd one, in
        // either order. Example: 4 and 5 match, 5 and 4 match, 4 and 4 do not, and 5 and 6 do not.
        if (conn1.ConnType != conn2.ConnType)
        {
            return false;
        }
        if (conn1.SubType % 2 == 0 && conn1.SubType + 1 == conn2.SubType)
        {
            return true;
        }
        if (conn2.SubType % 2 == 0 && conn2.SubType + 1 == conn1.SubType)
        {
            return true;
        }
        return false;
    }

	public virtual bool isConnectable(Matrix4x4 testPartTransformMatrix,List<IConnectivity> toConnectors)
	{
		// The base version never connects.
		return false;
	}

    // Determines if this connectivity is connectable when the part to which it belongs is given the rotation.
    public virtual UnityEngine.Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        // initialPartQuaternion * LocalDirectionVector is this point's axis in world orientation
        // for the given part rotation. The returned rotation turns that axis onto the target's
        // world direction by the shortest arc.
        return UnityEngine.Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector);
    }

    //**********************************************
    // write & parse
    //**********************************************
    public string write(string details)
    {
        // Writes the transform with six decimals in the invariant culture, in the item order and
        // with the z negations that parseString undoes. With details the line is type, subtype,
        // twelve numbers, details, file name; without details that item is left out.
        string transformString = string.Format(CultureInfo.InvariantCulture, "{0:f6} {1:f6} {2:f6} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6}",
                         transformMatrix.m00, transformMatrix.m10, -transformMatrix.m20,
                         transformMatrix.m01, transformMatrix.m11, -transformMatrix.m21,
                         -transformMatrix.m02, -transformMatrix.m12, transformMatrix.m22,
                         transformMatrix.m03, transformMatrix.m13, -transformMatrix.m23);
		if (details != null)
        	return string.Format("{0} {1} {2} {3} {4}", (int)this.ConnType, this.SubType, transformString, details, fileName);
		return string.Format("{0} {1} {2} {3}", (int)this.ConnType, this.SubType, transformString, fileName);
	}

    public byte[] writeBytes(byte[] details)
    {
        // Layout: a 16-bit type, a 16-bit subtype, twelve floats in parseBytes order, then the
        // details bytes with no length prefix. A reader therefore has to know their size from the
        // type.
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write((short)(int)this.ConnType);
        w.Write((short)this.SubType);
		
        w.Write(transformMatrix.m00);
		w.Write(transformMatrix.m10);
		w.Write(-transformMatrix.m20);
		w.Write(transformMatrix.m01);
		w.Write(transformMatrix.m11);
		w.Write(-transformMatrix.m21);
		w.Write(-transformMatrix.m02);
		w.Write(-transformMatrix.m12);
		w.Write(transformMatrix.m22);
        w.Write(transformMatrix.m03);
        w.Write(transformMatrix.m13);
        w.Write(-transformMatrix.m23);
        if (details != null)
        {
        	w.Write(details);
        }
		w.Flush();

		return ms.ToArray();
    }

    public abstract string write();

    public abstract byte[] writeBytes();

    protected float parseFloat(string str)
    {
        try
        {
            // Rounds to two decimals: 1.236 → 123.6 → 124 → 1.24. If float.Parse throws, the
            // string is parsed as a double and narrowed, and a failure there propagates.
            return Mathf.Round(float.Parse(str, CultureInfo.InvariantCulture)*100f) / 100f;
        }
        catch
        {
            return Mathf.Round ((float)double.Parse(str, CultureInfo.InvariantCulture) * 100f) / 100f;
        }
    }
}
