/*
 * Holds the state of a camera orbiting a target point: the target, a zoom distance, two angles in
 * radians, an orthographic scale and a dirty flag. Mouse drags enter through OnMouseMove, which
 * stores a pending offset in f0Dir and folds it into the angles. updateCameraTransform(Transform)
 * then places a Unity camera from those angles and sets its clip planes. WriteToString and the
 * string constructor form a round trip through an underscore-separated text form. GetRotation,
 * GetCameraPosition and GetCameraDirection derive a pose without touching a Transform.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CameraControlInfo
{
    // Legacy Pixels Per "Unity Meter", Default value for Orthographic scale
    public const int DefaultScale = 170;

    public Vector3 targetPos;
    public float zoomDistance = 100;
    public float orthographicScale = DefaultScale;
    /// <summary>
    /// Horizontal orbit angle in radians. The Transform overload turns it into a rotation around
    /// world up through targetPos, while fai is applied around the camera's own right axis.
    /// </summary>
    public float theta = -0.6544985f;
    public float fai = -0.6544985f;
    public float rotationForModel_x = 0;
    public float rotationForModel_y = 0;
    public float rotationForModel_z = 0;
    /// <summary>
    /// Set to true whenever the mouse path changes the angles, and carried along by copies and the
    /// text form. No method of this class clears it, so whoever reads it must reset it.
    /// </summary>
    public bool isChanged = true;    
    public bool isOrthographicMode { get; set; }
    public bool IsAllowRotation = true;

    public CameraControlInfo()
    {

    }

    // Orthographic scale that is independent of the camera Aspect Ratio.
    // This is set arbitrarily to display standard Studio legacy scale, but if this was a factor of Plate Units,
    // the scale would be adjusted according to display's actual aspect ratio,
    // so this approach is used to be able to migrate saved project's camera orthoscale value
    // to newer version of Studio - make them look "roughly" the same
    public float NormalizedOrthoScale
    {
        get { 
            // Ratio of DefaultScale to the stored scale, so a stored 85 reads as 2 and setting 0.5
            // stores 340. A zero on either side gives infinity under float division.
            return DefaultScale / orthographicScale; 
        }
        set { 
            orthographicScale = DefaultScale / value; 
        }
    }

    /// <summary>
    /// Copies all eleven settings field by field; targetPos is a struct, so nothing is shared with
    /// old. The pending drag offset f0Dir is not copied and starts at zero.
    /// </summary>
    public CameraControlInfo(CameraControlInfo old)
    {
        targetPos = old.targetPos;
        zoomDistance = old.zoomDistance;
        orthographicScale = old.orthographicScale;
        theta = old.theta;
        fai = old.fai;
        rotationForModel_x = old.rotationForModel_x;
        rotationForModel_y = old.rotationForModel_y;
        rotationForModel_z = old.rotationForModel_z;
        isChanged = old.isChanged;
        isOrthographicMode = old.isOrthographicMode;
        IsAllowRotation = old.IsAllowRotation;
    }

    /// <summary>
    /// Same field list as the copy constructor, applied to an existing instance. A new field has to
    /// be added here, to the copy constructor, to WriteToString and to the string constructor to
    /// survive copies and saves.
    /// </summary>
    public void Copy(CameraControlInfo old)
    {
        targetPos = old.targetPos;
        zoomDistance = old.zoomDistance;
        orthographicScale = old.orthographicScale;
        theta = old.theta;
        fai = old.fai;
        rotationForModel_x = old.rotationForModel_x;
        rotationForModel_y = old.rotationForModel_y;
        rotationForModel_z = old.rotationForModel_z;
        isChanged = old.isChanged;
        isOrthographicMode = old.isOrthographicMode;
        IsAllowRotation = old.IsAllowRotation;
    }

    /// <summary>
    /// Reads the format written by WriteToString: fields 0 to 2 are the target, then zoom, ortho
    /// scale, theta, fai, the ortho flag, the three model rotations and the rotation flag. Each
    /// field is read only if the string is long enough, so "1_2_3_50" sets only the target and
    /// zoom. A parse failure is swallowed at that field, which leaves earlier fields set and later
    /// ones at their defaults.
    /// </summary>
    public CameraControlInfo(string str)
    {
        var prameters = str.Split('_'); 
        if (prameters != null)
        {
            try
            {
                if (prameters.Length > 2)
                    targetPos = new Vector3(float.Parse(prameters[0]), float.Parse(prameters[1]), float.Parse(prameters[2]));
                if (prameters.Length > 3)
                    zoomDistance = float.Parse(prameters[3]);
                if (prameters.Length > 4)
                    orthographicScale = float.Parse(prameters[4]);
                if (prameters.Length > 5)
                    theta = float.Parse(prameters[5]);
                if (prameters.Length > 6)
                    fai = float.Parse(prameters[6]);
                if (prameters.Length > 7)
                    isOrthographicMode = bool.Parse(prameters[7]);
                if (prameters.Length > 8)
                    rotationForModel_x = float.Parse(prameters[8]);
                if (prameters.Length > 9)
                    rotationForModel_y = float.Parse(prameters[9]);
                if (prameters.Length > 10)
                    rotationForModel_z = float.Parse(prameters[10]);
                if (prameters.Length > 11)
                    IsAllowRotation = bool.Parse(prameters[11]);

            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Writes twelve underscore-separated fields in the order the string constructor reads them. A
    /// negative number stays intact because its minus sign is not an underscore.
    /// </summary>
    public string WriteToString()
    {
        return targetPos.x.ToString() + "_" + targetPos.y.ToString() + "_" + targetPos.z.ToString() + "_" +
                zoomDistance.ToString() + "_" + orthographicScale.ToString() + "_" + theta.ToString() + "_" + fai.ToString() + "_" +
                isOrthographicMode.ToString() + "_" + rotationForModel_x.ToString() + "_" + rotationForModel_y.ToString() + "_" + rotationForModel_z.ToString()
                + "_" + IsAllowRotation.ToString();
    }

    /// <summary>
    /// Pending drag offset in pixels: x feeds theta and y feeds fai. Both updateCameraTransform
    /// overloads zero it after use.
    /// </summary>
    public Vector3 f0Dir = Vector3.zero;
    public void OnMouseMove(Vector2 delta)
    {
        // Both signs are flipped, so with delta.y = 10, f0Dir.y becomes -10 and fai grows by about
        // 0.1745.
        f0Dir = new Vector3(-delta.x, -delta.y, 0);
        updateCameraTransform();
    }

    /// <summary>
    /// 카메라의 로테이션정보를 갱신
    /// </summary>
    public void updateCameraTransform()
    {
        // Each pixel of drag turns the view one degree.
        // fai is then wrapped into (-PI, PI).
        fai += -Mathf.Deg2Rad * f0Dir.y;
        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        bool isReversed = false;
        // Once the absolute value of fai reaches PI/2, the horizontal offset is mirrored before it
        // is added to theta. For example, fai = -2.0 counts as reversed because 2.0 exceeds about
        // 1.571.
        if (Mathf.Abs(fai) >= Mathf.PI / 2)
            isReversed = true;
        else
            isReversed = false;

        if (isReversed)
            f0Dir.x *= -1;
        theta += Mathf.Deg2Rad * f0Dir.x;
        // Clearing the offset means a second call without a new drag leaves the angles unchanged.
        f0Dir = Vector3.zero;

        isChanged = true;
    }

    public void updateCameraTransform(Transform tr, int clippingDistance = 10000)
    {
        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        bool isReversed = false;
        if (Mathf.Abs(fai) >= Mathf.PI / 2)
            isReversed = true;
        else
            isReversed = false;

        theta += Mathf.Deg2Rad * f0Dir.x;
        if (isReversed)
            f0Dir.x *= -1;

        // Zoom is clamped to 10..50000 in the field itself, so a stored 3 becomes 10 permanently,
        // not just for this frame.
        if (zoomDistance < 10)
            zoomDistance = 10;
        if (zoomDistance > 50000)
            zoomDistance = 50000;

        // Places the camera on the +Z side of the target at the zoom distance, then turns it
        // around world up by theta and around its current right axis by -fai, and aims it back at
        // the target. The order matters because the second turn uses the axis left by the first.
        tr.position = targetPos + zoomDistance * Vector3.forward;
        tr.rotation = Quaternion.identity;
        tr.RotateAround(targetPos, Vector3.up, theta * Mathf.Rad2Deg);
        tr.RotateAround(targetPos, tr.right, -fai * Mathf.Rad2Deg);
        tr.LookAt(targetPos);
        // When not reversed, the view is rolled half a turn about its line of sight, so the two
        // halves of the fai range get opposite roll.
        if (!isReversed)
            tr.RotateAround(targetPos, tr.forward, 180);

        Camera cam = tr.GetComponent<Camera>();
        if (cam != null)
        {
            // The far plane sits half the clipping distance beyond the target, and the near plane
            // one clipping distance in front of the far plane, floored at 5. Zoom 100 with 10000
            // gives far 5100 and near 5; zoom 20000 gives far 25000 and near 15000.
            // clippingDistance / 2 is integer division.
            cam.farClipPlane = zoomDistance + clippingDistance / 2;
            cam.nearClipPlane = Mathf.Max(tr.GetComponent<Camera>().farClipPlane - clippingDistance, 5);
        }
        // This overload adds f0Dir.x to theta but never applies f0Dir.y to fai, so zeroing both
        // here drops any leftover vertical offset.
        f0Dir.x = 0;
        f0Dir.y = 0;
    }
    
    /// <summary>
    /// Applies both offsets and wraps fai, but without the reversal mirroring. f0Dir and isChanged
    /// are left untouched, so repeated calls add the same offset again.
    /// </summary>
    public void UpdateFaiAndThetaFromF0Dir()
    {
        fai += -Mathf.Deg2Rad * f0Dir.y;
        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        theta += Mathf.Deg2Rad * f0Dir.x;
    }

    /// <summary>
    /// Backs away from the target along the direction the rotation faces. With the identity
    /// rotation, the target at the origin and zoom 100, the result is (0, 0, -100).
    /// </summary>
    public Vector3 GetCameraPosition(Quaternion rotation)
    {
        Vector3 dir = GetCameraDirection(rotation);
        return targetPos - dir * zoomDistance;
    }
    
    public Vector3 GetCameraDirection(Quaternion rotation)
    {
        return rotation * Vector3.forward;
    }

    /// <summary>
    /// Wraps fai and writes the result back to the field, then converts both angles to degrees. It
    /// picks an Euler branch by comparing fai with 90, 180 and 270, and adds the optional arguments
    /// as degree offsets to pitch, yaw and roll.
    /// </summary>
    public Quaternion GetRotation(float rotX = 0, float rotY = 0, float rotZ = 0)
    {
        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        float degree_fai = fai * Mathf.Rad2Deg;
        float degree_theta = theta * Mathf.Rad2Deg;

        if (fai < 90)
        {
            return Quaternion.Euler(degree_fai + rotX, degree_theta - 180 + rotY, 180 + rotZ);
        }
        else if (fai < 180)
        {
            return Quaternion.Euler(degree_fai + rotX, degree_theta + rotY, 0 + rotZ);
        }
        else if (fai < 270)
        {
            return Quaternion.Euler(180 - degree_fai + rotX, degree_theta + rotY, 0 + rotZ);
        }
        return Quaternion.Euler(degree_fai + rotX, degree_theta + 180 + rotY, 180 + rotZ);
    }

    public void SetRotation(Quaternion rotation)
    {
        // Takes the raw x and y components of the quaternion, not its Euler angles, scales them by
        // Deg2Rad and stores them as fai and theta; z and w are ignored.
        fai = rotation.x * Mathf.Deg2Rad;
        theta = rotation.y * Mathf.Deg2Rad;
    }
}
