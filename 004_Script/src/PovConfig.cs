using System;
using System.Linq;
using UnityEngine;
using static PovrayPref;
using Newtonsoft.Json.Linq;
using Serilog;

/// <summary>
/// Stores all the settings used for povray export
/// </summary>
public class PovConfig
{
	/// <summary>
	/// Whether the render image action is execute through queue/batch mode.
	/// </summary>
    public bool IsQueueItem;

    /// <summary>
    /// The folder name of the work space that executes the PovView related functions
    /// </summary>
    public string ioPath;

    /// <summary>
    /// For "Pov Review", the POV3+.txt file path.
    /// For "queue item" and "hand back", it the rendered image path.
    /// </summary>
    public string povPath;

    /// <summary>
    /// The LDraw-format (.io or .mpd) file path, which is used for pov export/render image.
    /// </summary>
    public string filePath;

    /// <summary>
    /// Vertical field of view (in degrees) of the camera
    /// </summary>
    public float cameraFov;

    /// <summary>
    /// The position of the camera
    /// </summary>
    public Vector3 cameraPosition;

    /// <summary>
    /// The target position, which the camera looks at
    /// </summary>
    public Vector3 cameraTargetPos;

    /// <summary>
    /// The camera up vector
    /// </summary>
    public Vector3 cameraUp;

    /// <summary>
    /// The general camera info
    /// </summary>
    public CameraControlInfo cameraControlInfo;

    private PovrayPref.LightPositionT m_lightPositionType;
    private float m_imageWidth;

    private float m_imageHeight;
    /// <summary>
    /// The width of the rendered image, in pixel
    /// </summary>
    public float ImageWidth
    {
        get { return m_imageWidth; }
        set { m_imageWidth = value; }
    }

    /// <summary>
    /// The height of the rendered image, in pixel
    /// </summary>
    public float ImageHeight
    {
        get
        {
            // -1 means the image's own width and height are used as given.
            if (m_selectedAspectRatio == -1)
            {
                return m_imageHeight;
            }
            else
            {
                // When a preset ratio is selected, the stored height is ignored and derived from
                // the width and the m_width:m_height ratio. For example, width 1024 with the
                // default 4:3 gives 1024 / 4 * 3 = 768. m_width and m_height are only updated by
                // getAspectRatioString, so that call must come first or a stale ratio is used.
                return (m_imageWidth / m_width) * m_height;
            }
        }
        // The setter always stores the value, but it only takes effect while m_selectedAspectRatio
        // is -1.
        set { m_imageHeight = value; }
    }

    /// <summary>
    /// The format of the rendered image.
    /// </summary>
    public string ImageFormat { get; set; }


    public long m_floorAxis;
    public bool m_refls;
    public bool m_shads;
    public bool m_mesh2;
    public bool m_primSub;
    public bool m_noLightGeom;
    public bool m_floor;
    public UnityEngine.Color m_floorColor;
    public float m_seamWidth;
    public bool m_edges;
    public bool m_conditionalEdges;
    public float m_radius;
    public UnityEngine.Color m_backgroundColor;
    public float m_customAspectRatio;
    public bool m_smoothCurves;
    public bool m_findReplacements;
    public float m_edgeRadius;
    public bool m_hideStuds;
    public bool m_unmirrorStuds;
    public float m_yPan;
    public float m_xPan;
    public float m_height;
    public float m_width;
    public float m_ambient;
    public float m_diffuse;
    public float m_refl;
    public float m_phong;
    public float m_phongSize;
    public float m_transRefl;
    public float m_transFilter;
    public float m_transTransmit;
    public float m_transIoR;
    public float m_rubberRefl;
    public float m_rubberPhong;
    public float m_rubberPhongSize;
    public float m_chromeAmbient;
    public float m_chromeDiffuse;
    public float m_chromeRefl;
    public float m_chromeBril;
    public float m_chromeSpec;
    public float m_chromeRough;

    private PovrayPref.RenderQualityT m_renderQuality;
    public PovConfig.UseLgeoT m_useLgeo;
    public int m_quality;
    public int m_shadowSoftness;
    public int m_maxTraceLevel;

    /// <summary>
    /// The light mode used to render image
    /// </summary>
    public PovrayPref.LightPositionT LightPositionType
    {
        get { return m_lightPositionType; }
        set { m_lightPositionType = value; }
    }

    public long m_selectedAspectRatio;

    /// <summary>
    /// The quality of the rendered image
    /// </summary>
    public PovrayPref.RenderQualityT RenderQuality
    {
        get { return m_renderQuality; }
        set { m_renderQuality = value; }
    }

    /// <summary>
    /// String representing the file version of this POV data.
    /// </summary>
    public string m_fileVersion;

    /// <summary>
    /// Whether dual rendering engine(Custom Part Rendering) is enabled
    /// </summary>
    public bool m_inlinePov;
    
    /// <summary>
    /// Whether using LGeo pn the rendering.
    /// </summary>
    public bool IsUseLgeo()
    {
        // These checks rely on the declared order None < ColorOnly < All.
        return m_useLgeo > UseLgeoT.None;
    }

    /// <summary>
    /// Whether using LGeo color in the rendering.
    /// </summary>
    public bool IsUseLgeoColor()
    {
        return m_useLgeo >= UseLgeoT.ColorOnly;
    }

    /// <summary>
    /// Whether using LGeo model in the rendering.
    /// </summary>
    public bool IsUseLgeoModel()
    {
        return m_useLgeo == UseLgeoT.All;
    }

    /// <summary>
    /// The order of these members matters, since the IsUseLgeo checks compare them with &lt; and
    /// &gt;=.
    /// </summary>
    public enum UseLgeoT
    {
        None,
        ColorOnly,
        All
    }

    /// <summary>
    /// Return the Quality value by the "Stud logo".
    /// </summary>
    /// <param name="isShowLogo">Show Stud Logo？</param>
    public static int GetQualityByLogo(bool isShowLogo)
    {
        // 3 means stud logos are shown and 2 means they are not; PovStat reports this value as
        // "StudLogo".
        if (isShowLogo)
            return 3;
        return 2;
    }

    /// <summary>
    /// Setup details of the "Custom mode"
    /// </summary>
    /// <param name="isUseLgeo">Use LGeo?</param>
    /// <param name="isShowStudLogo">Show Stud Logo?</param>
    /// <param name="shadowSoftness">The shadow softness</param>
    /// <param name="maxTraceLevel">The max trace depth</param>
    public void SetDetails(bool isUseLgeo, bool isShowStudLogo, int shadowSoftness, int maxTraceLevel)
    {
        // Custom mode never turns LGeo fully off; false still keeps LGeo colors.
        m_useLgeo = isUseLgeo ? UseLgeoT.All : UseLgeoT.ColorOnly;
        m_quality = GetQualityByLogo(isShowStudLogo);
        m_shadowSoftness = shadowSoftness;
        m_maxTraceLevel = maxTraceLevel;
    }

    /// <summary>
    /// Export the camera setting by the specific "Camera" and "OrbitControl"
    /// </summary>
    /// <param name="camera">Unity camera component</param>
    /// <param name="orbitControl">The orbit control</param>
    public void SetCameraSetting(Camera camera = null, OrbitControl orbitControl = null)
    {
        // With no arguments, the camera and orbit control come from the current viewport.
        if (camera == null)
            camera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;

        cameraFov = camera.fieldOfView;

        if (orbitControl == null)
            orbitControl = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl;

        cameraControlInfo = new CameraControlInfo();
        // The orbit control exports first, and the orthographic values are then written over its
        // result.
        orbitControl.exportTo(cameraControlInfo);

        cameraControlInfo.isOrthographicMode = camera.orthographic;
        cameraControlInfo.orthographicScale = camera.orthographicSize;

        // Position and up are read from the orbit control's transform, not from the camera passed
        // in.
        Transform cameraTransform = orbitControl.transform;
        cameraPosition = cameraTransform.position;
        cameraTargetPos = orbitControl.targetPos;
        cameraUp = cameraTransform.up;
    }

    /// <summary>
    /// Construct a PovConfig from Json contents, which should contain all the members
    /// </summary>
    /// <param name="contents">Must contain all the members</param>
    public PovConfig(string contents)
        : this()
    {
        // Any missing key makes the indexer return null, so the following ToString call throws.
        // The float and int values are parsed with the current culture, matching how ToJsonData
        // writes them.
        JToken s = JToken.Parse(contents);
        IsQueueItem = bool.Parse(s["IsQueueItem"].ToString());
        ioPath = s["ioPath"].ToString();
        povPath = s["povPath"].ToString();
        filePath = s["filePath"].ToString();

        cameraFov = float.Parse(s["cameraFov"].ToString());
        cameraPosition = Vector3Utility.parstString(s["cameraPosition"].ToString());
        cameraTargetPos = Vector3Utility.parstString(s["cameraTargetPos"].ToString());
        cameraUp = Vector3Utility.parstString(s["cameraUp"].ToString());
        cameraControlInfo = new CameraControlInfo(s["cameraControlInfo"].ToString());
        // The enum names are stored as text, so renaming an enum member breaks files saved
        // earlier.
        m_lightPositionType = (PovrayPref.LightPositionT)Enum.Parse(typeof(PovrayPref.LightPositionT), s["lightPositionType"].ToString());
        m_imageWidth = float.Parse(s["imageWidth"].ToString());
        m_imageHeight = float.Parse(s["imageHeight"].ToString());
        ImageFormat = s["imageFormat"].ToString();
        m_renderQuality = (PovrayPref.RenderQualityT)Enum.Parse(typeof(PovrayPref.RenderQualityT) , s["renderQuality"].ToString());
        m_useLgeo = (PovConfig.UseLgeoT)Enum.Parse(typeof(PovConfig.UseLgeoT), s["useLgeo"].ToString());
        m_quality = int.Parse(s["quality"].ToString());
        m_shadowSoftness = int.Parse(s["shadowSoftness"].ToString());
        m_maxTraceLevel = int.Parse(s["maxTraceLevel"].ToString());
        m_floor = bool.Parse(s["floor"].ToString());
        m_floorColor = MyColorUtil.ParseStringToColor(s["floorColor"].ToString());
    }

    /// <summary>
    /// Export the current config as the Json format.
    /// </summary>
    public JToken ToJsonData()
    {
        // Every value except NumParts-like counts is written as a string so that the constructor
        // can parse it back. m_imageHeight is stored raw, not the derived ImageHeight.
        return new JObject
        {
            { "IsQueueItem", IsQueueItem.ToString() }, 
            { "ioPath", ioPath }, 
            { "povPath", povPath }, 
            { "filePath", filePath }, 
            { "cameraFov", cameraFov.ToString() }, 
            { "cameraPosition", Vector3Utility.getString(cameraPosition) }, 
            { "cameraTargetPos", Vector3Utility.getString(cameraTargetPos) }, 
            { "cameraUp", Vector3Utility.getString(cameraUp) }, 
            { "cameraControlInfo", cameraControlInfo.ToString() }, 
            { "lightPositionType", m_lightPositionType.ToString() }, 
            { "imageWidth", m_imageWidth.ToString() }, 
            { "imageHeight", m_imageHeight.ToString() }, 
            { "imageFormat", ImageFormat }, 
            { "renderQuality", m_renderQuality.ToString() }, 
            { "useLgeo", m_useLgeo.ToString() }, 
            { "quality", m_quality.ToString() }, 
            { "shadowSoftness", m_shadowSoftness.ToString() }, 
            { "maxTraceLevel", m_maxTraceLevel.ToString() }, 
            { "floor", m_floor.ToString() }, 
            { "floorColor", MyColorUtil.ColorToString(m_floorColor) }
        };
    }

    public override string ToString()
    {
        return ToJsonData().ToString();
    }

    public PovConfig()
    {
        // The defaults must run first, because the JSON constructor chains here and only overrides
        // part of the fields.
        loadsettings();
    }

    public void loadsettings()
    {
        m_primSub = true;
        m_noLightGeom = false;
        m_seamWidth = 0.325f;
        m_edges = false;
        m_conditionalEdges = false;
        m_imageWidth = 1024;
        m_imageHeight = 768;
        m_width = 4;
        m_height = 3;
        m_xPan = 0;
        m_yPan = 0;
        m_radius = 0;
        m_findReplacements = false;
        m_useLgeo = PovConfig.UseLgeoT.All;
        m_inlinePov = true;
        m_smoothCurves = true;
        m_hideStuds = false;
        m_unmirrorStuds = true;
        m_quality = 2;
        m_shadowSoftness = 0;
        m_maxTraceLevel = 4;
        m_floor = true;
        m_floorAxis = 1L;
        m_refls = true;
        m_shads = true;
        m_mesh2 = true;
        // -1 keeps the explicit 1024x768 size; m_width and m_height (4:3) only apply once a preset
        // is selected.
        m_selectedAspectRatio = -1L;
        m_customAspectRatio = 1.5f;
        m_backgroundColor = new UnityEngine.Color(1, 1, 1, 1);
        m_floorColor = new UnityEngine.Color(0.8f, 0.8f, 0.8f, 1);
        m_edgeRadius = 0.15f;
        m_ambient = 0;
        m_diffuse = 1;
        m_refl = 0.025f;
        m_phong = 1;
        m_phongSize = 40;
        m_transRefl = 0.015f;
        m_transFilter = 0.75f;
        m_transTransmit = 0.15f;
        m_transIoR = 1.25f;
        m_rubberRefl = 0;
        m_rubberPhong = 0.1f;
        m_rubberPhongSize = 10;
        m_chromeAmbient = 0.25f;
        m_chromeDiffuse = 0.6f;
        m_chromeRefl = 0.5f;
        m_chromeBril = 5;
        m_chromeSpec = 0.7f;
        m_chromeRough = 0.01f;
        m_fileVersion = "3.7";
    }
    
    public string getAspectRatioString()
    {
        // Besides returning the ratio text, each case sets m_width and m_height, which ImageHeight
        // then uses. Case 1 falls through to the 4/3 default.
        switch (m_selectedAspectRatio)
        {
            case -1:
                {
                    return "image_width/image_height";
                }
            case 0:
                {
                    m_width = 5;
                    m_height = 4;
                    return "5/4";
                }
            case 2:
                {
                    m_width = 3;
                    m_height = 2;
                    return "3/2";
                }
            case 3:
                {
                    m_width = 5;
                    m_height = 3;
                    return "5/3";
                }
            case 4:
                {
                    m_width = 16;
                    m_height = 9;
                    return "16/9";
                }
            case 5:
                {
                    m_width = 235;
                    m_height = 100;
                    // The ratio 235:100 is returned as the decimal "2.35", not as a fraction.
                    return "2.35";
                }
            case 6:
                {
                    // Case 6 keeps whatever m_width and m_height already hold, so a custom ratio
                    // set directly is used as it is.
                    return (String)((PovHelper.floatToString(m_width, 6) + "/") + PovHelper.floatToString(m_height, 6));
                }
            case 7:
                {
                    // For example, a custom ratio of 1.5 gives the ratio 1.5:1 and returns "1.5".
                    m_width = m_customAspectRatio;
                    m_height = 1;
                    return PovHelper.floatToString((m_width / m_height), 6);
                }
            default:
                {
                    m_width = 4;
                    m_height = 3;
                    return "4/3";
                }
        }
    }

    public float getHFov(float verticalFov)
    {
        // The width and height are truncated to whole pixels before the horizontal field of view
        // is derived. This uses the derived ImageHeight, not the raw m_imageHeight.
        return RenderManager.GetHFov(verticalFov, (int)m_imageWidth, (int)ImageHeight);
    }
}
