using System;
using Zenject;
using System.Runtime.InteropServices;
using UnityEngine;
using PriviNex.Backend.Framework;
using Script.Preference;
using Script.StudioZenject.Signals;
using Script.Preference.Framework;


/// <summary>
/// 모든 환경설정 항목을 모아놓음.
/// Init 멤버함수를 꼭 선행 실행해야함.
/// </summary>
public class Preferences : IDisposable
{
  [DllImport("WindowHandler", EntryPoint = "setMinimumWindowSize")]
  extern static private void setMinimumWindowSize(int width, int height);

  [Inject]
  public void Init(PriviNexConfig priviNexConfig, IPreferenceReader preferenceReader, IPreferenceWriter preferenceWriter, SignalBus signalBus, IAppearancePreferences appearancePreferences)
  {
    _preferenceReader = preferenceReader;
    _preferenceWriter = preferenceWriter;
    PriviNexConfig = priviNexConfig;
    _signalBus = signalBus;
    Appearance = appearancePreferences;
  }

  public static Preferences Instance
  {
    get; private set;
  }

  public Preferences()
  {
    UICamera.onScreenResize += resizeScreen;
    InitializeScreenSettings();
    Instance = this;
  }

  // 환경 설정을 초기화할 때 반드시 선행
  public void LoadAll()
  {
    // 로드
    mLayoutInfo = LayoutInfo;
    mViewportsLayoutInfo = ViewportsLayoutInfo;
    mRecentlyOpenedModels = RecentlyOpenedModels;
    mRecentlyOpenedMosaics = RecentlyOpenedMosaics;
    mBelleMexConfig = BelleMexConfig;
    mColorPalette = ColorPalette;
    PriviNexConfig = PriviNexConfig;
    mPovray = PovrayPref;
    mRender = RenderPref;
    mRenderAnim = RenderPrefAnim;
    mSketchfab = SketchfabPref;
    mBucketLibraryFavoritePref = BucketLibrary_FavoriteConfig;
    mBucketLibraryCustomOrderPref = BucketLibrary_CustomOrderConfig;
    mKeyboardShortcutPref = KeyboardShortcutPref;
    mInsKeyboardShortcutPref = Ins_KeyboardShortcutPref;
    mInstructionMakerPref = InstructionMakerPref;
    mKOGRendererConfig = KOGRendererConfig;
    m_NPSConfig = NPSConfig;
    ConfigureSelectAndRotateAsDefault();
  }

  const string _selectAndRotateAsDefault_2_24_7_1 = "SelectAndRotateAsDefault_2_24_7_1";
  void ConfigureSelectAndRotateAsDefault()
  {
      if (_preferenceReader.Read(_selectAndRotateAsDefault_2_24_7_1) == null)
      {
          if (mBelleMexConfig.SelectionMode == SelectionModeType.Default)
          {
              mBelleMexConfig.SelectionMode = SelectionModeType.Rotate;
              _preferenceWriter.Write(_selectAndRotateAsDefault_2_24_7_1, true.ToString());
          }
      }
  }

  public void SaveAll()
  {
    RecentlyOpenedModels = mRecentlyOpenedModels;
    RecentlyOpenedMosaics = mRecentlyOpenedMosaics;
    BelleMexConfig = mBelleMexConfig;
    LayoutInfo = mLayoutInfo;
    ColorPalette = mColorPalette;
    ViewportsLayoutInfo = mViewportsLayoutInfo;
    PriviNexConfig.SaveConfig();
    PovrayPref = mPovray;
    RenderPref = mRender;
    RenderPrefAnim = mRenderAnim;
    SketchfabPref = mSketchfab;
    BucketLibrary_FavoriteConfig = mBucketLibraryFavoritePref;
    BucketLibrary_CustomOrderConfig = mBucketLibraryCustomOrderPref;
    KeyboardShortcutPref = mKeyboardShortcutPref;
    Ins_KeyboardShortcutPref = mInsKeyboardShortcutPref;
    InstructionMakerPref = mInstructionMakerPref;
    KOGRendererConfig = mKOGRendererConfig;
    NPSConfig = m_NPSConfig;
  }

  public BucketLibrary_FavoritePref BucketLibrary_FavoriteConfig
  {
    get
    {
      if (mBucketLibraryFavoritePref == null)
      {
        try
        {
          mBucketLibraryFavoritePref = new BucketLibrary_FavoritePref(PlayerPrefs.GetString("BucketLibraryConfig"));
        }
        catch
        {
          mBucketLibraryFavoritePref = new BucketLibrary_FavoritePref();
        }
      }

      return mBucketLibraryFavoritePref;
    }
    set
    {
      mBucketLibraryFavoritePref = value;
      PlayerPrefs.SetString("BucketLibraryConfig", value.ToString());
    }
  }

  public BucketLibrary_CustomOrderPref BucketLibrary_CustomOrderConfig
  {
    get
    {
      if (mBucketLibraryCustomOrderPref == null)
      {
        try
        {
          mBucketLibraryCustomOrderPref = new BucketLibrary_CustomOrderPref(PlayerPrefs.GetString("BucketLibraryCustomOrderConfig"));
        }
        catch
        {
          mBucketLibraryCustomOrderPref = new BucketLibrary_CustomOrderPref();
        }
      }

      return mBucketLibraryCustomOrderPref;
    }
    set
    {
      mBucketLibraryCustomOrderPref = value;
      PlayerPrefs.SetString("BucketLibraryCustomOrderConfig", value.ToString());
    }
  }

  public ColorPalettePref ColorPalette
  {
    get
    {
      if (mColorPalette == null)
      {
        try
        {
          mColorPalette = new ColorPalettePref(PlayerPrefs.GetString("ColorPalette"));
        }
        catch
        {
          mColorPalette = new ColorPalettePref();
        }
      }

      return mColorPalette;
    }
    set
    {
      mColorPalette = value;
      PlayerPrefs.SetString("ColorPalette", value.ToString());
    }
  }

  public Vector2 WindowSize
  {
    get
    {
      return new Vector2(PlayerPrefs.GetFloat("WindowSize_Width"), PlayerPrefs.GetFloat("WindowSize_Height"));
    }
    set
    {
      PlayerPrefs.SetFloat("WindowSize_Width", value.x);
      PlayerPrefs.SetFloat("WindowSize_Height", value.y);
    }
  }

  public LayoutInfo LayoutInfo
  {
    get
    {
      if (mLayoutInfo == null)
      {
        try
        {
          mLayoutInfo = new LayoutInfo(PlayerPrefs.GetString("LayoutInfo"));
        }
        catch
        {
          mLayoutInfo = new LayoutInfo();
        }
      }

      return mLayoutInfo;
    }
    set
    {
      mLayoutInfo = value;
      PlayerPrefs.SetString("LayoutInfo", value.ToString());
    }
  }

  public ViewportsLayoutInfo ViewportsLayoutInfo
  {
    get
    {
      if (mViewportsLayoutInfo == null)
      {
        try
        {
          mViewportsLayoutInfo = new ViewportsLayoutInfo(PlayerPrefs.GetString("ViewportLayoutInfo"));
        }
        catch
        {
          mViewportsLayoutInfo = new ViewportsLayoutInfo();
        }
      }
      return mViewportsLayoutInfo;
    }
    set
    {
      mViewportsLayoutInfo = value;
      PlayerPrefs.SetString("ViewportLayoutInfo", value.ToString());
    }
  }

  public RecentlyOpenedModels RecentlyOpenedModels
  {
    get
    {
      if (mRecentlyOpenedModels == null)
      {
        try
        {
          mRecentlyOpenedModels = new RecentlyOpenedModels(PlayerPrefs.GetString("RecentlyOpenedModels2"));
        }
        catch
        {
          mRecentlyOpenedModels = new RecentlyOpenedModels();
        }
      }

      mRecentlyOpenedModels.Refresh();
      return mRecentlyOpenedModels;
    }
    set
    {
      mRecentlyOpenedModels = value;
      PlayerPrefs.SetString("RecentlyOpenedModels2", value.ToString());
    }
  }

  public RecentlyOpenedMosaics RecentlyOpenedMosaics
  {
    get
    {
      if (mRecentlyOpenedMosaics == null)
      {
        try
        {
          mRecentlyOpenedMosaics = new RecentlyOpenedMosaics(PlayerPrefs.GetString("RecentlyOpenedMosaics"));
        }
        catch
        {
          mRecentlyOpenedMosaics = new RecentlyOpenedMosaics();
        }
      }

      mRecentlyOpenedMosaics.Refresh();
      return mRecentlyOpenedMosaics;
    }
    set
    {
      mRecentlyOpenedMosaics = value;
      PlayerPrefs.SetString("RecentlyOpenedMosaics", value.ToString());
    }
  }

  public IAppearancePreferences Appearance { get; private set; }
  public BelleMexConfig BelleMexConfig
  {
    get
    {
      if (mBelleMexConfig == null)
      {
        try
        {
          var jsonConfig = PlayerPrefs.GetString("BelleMexConfig_Json");
          if (string.IsNullOrEmpty(jsonConfig))
          {
            jsonConfig = PlayerPrefs.GetString("BelleMexConfig");
          }
          mBelleMexConfig = new BelleMexConfig(jsonConfig);
        }
        catch
        {
          mBelleMexConfig = new BelleMexConfig();
        }
      }

      return mBelleMexConfig;
    }
    set
    {
      mBelleMexConfig = value;
      PlayerPrefs.SetString("BelleMexConfig_Json", mBelleMexConfig.ToString());
    }
  }

  public PriviNexConfig PriviNexConfig { get; private set; }

  public PovrayPref PovrayPref
  {
    get
    {
      if (mPovray == null)
      {
        mPovray = new PovrayPref();
      }

      return mPovray;
    }
    set
    {
      mPovray = value;
      mPovray.flush();
    }
  }

  public RenderPref RenderPref
  {
    get
    {
      if (mRender == null)
      {
        mRender = new RenderPref("Render");
      }

      return mRender;
    }
    set
    {
      mRender = value;
      mRender.flush();
    }
  }

  public RenderPrefAnim RenderPrefAnim
  {
    get
    {
      if (mRenderAnim == null)
      {
        mRenderAnim = new RenderPrefAnim();
      }

      return mRenderAnim;
    }
    set
    {
      mRenderAnim = value;
      mRenderAnim.flush();
    }
  }

	public SketchfabPref SketchfabPref
	{
		get
		{
			if (mSketchfab == null)
			{
				mSketchfab = new SketchfabPref();
			}

			return mSketchfab;
		}
		set
		{
			mSketchfab = value;
			mSketchfab.flush();
		}
	}

  public KeyboardShortcutPref KeyboardShortcutPref
  {
    get
    {
      if (mKeyboardShortcutPref == null)
      {
        try
        {
          mKeyboardShortcutPref = new KeyboardShortcutPref(PlayerPrefs.GetString("KeyboardShortcutPref_v2"));
          if (mKeyboardShortcutPref.UpdateDate == 0)
          {
            mKeyboardShortcutPref = new KeyboardShortcutPref(PlayerPrefs.GetString("KeyboardShortcutPref"));
          }
        }
        catch
        {
          mKeyboardShortcutPref = new KeyboardShortcutPref();
        }
      }

      return mKeyboardShortcutPref;
    }
    set
    {
      mKeyboardShortcutPref = value;
      PlayerPrefs.SetString("KeyboardShortcutPref_v2", value.ToString());
    }
  }

  public KeyboardShortcutPref Ins_KeyboardShortcutPref
  {
    get
    {
      if (mInsKeyboardShortcutPref == null)
      {
        try
        {
          mInsKeyboardShortcutPref = new KeyboardShortcutPref(PlayerPrefs.GetString("Ins_KeyboardShortcutPref"));
        }
        catch
        {
          mInsKeyboardShortcutPref = new KeyboardShortcutPref();
        }
      }

      return mInsKeyboardShortcutPref;
    }
    set
    {
      mInsKeyboardShortcutPref = value;
      PlayerPrefs.SetString("Ins_KeyboardShortcutPref", value.ToString());
    }
  }

  public InstructionMakerPref InstructionMakerPref
  {
    get
    {
      if (mInstructionMakerPref == null)
      {
        mInstructionMakerPref = new InstructionMakerPref();
      }

      return mInstructionMakerPref;
    }
    set
    {
      mInstructionMakerPref = value;
      mInstructionMakerPref.flush();
    }
  }

  public KOGRendererConfig KOGRendererConfig
  {
    get
    {
      if (mKOGRendererConfig == null)
      {
        try
        {
          mKOGRendererConfig = new KOGRendererConfig(PlayerPrefs.GetString("KOGRendererConfig2"));
        }
        catch
        {
          mKOGRendererConfig = new KOGRendererConfig();
        }
      }

      return mKOGRendererConfig;
    }
    set
    {
      mKOGRendererConfig = value;
      PlayerPrefs.SetString("KOGRendererConfig2", mKOGRendererConfig.ToString());
    }
  }

  
  public NPSSurveyConfig NPSConfig
  {
    get
    {
      if (m_NPSConfig == null)
      {
        try
        {
          m_NPSConfig = new NPSSurveyConfig(PlayerPrefs.GetString("NPSConfig"));
        }
        catch
        {
          m_NPSConfig = new NPSSurveyConfig("");
        }
      }

      return m_NPSConfig;
    }
    set
    {
      m_NPSConfig = value;
      PlayerPrefs.SetString("NPSConfig", value.ToString());
    }
  }

  public ABTestConfig ABTestConfig
  {
    get
    {
      if (mAbTestConfig == null)
      {
        try
        {
          mAbTestConfig = new ABTestConfig(PlayerPrefs.GetString("ABTestConfig"));
        }
        catch
        {
          mAbTestConfig = new ABTestConfig();
        }
      }

      return mAbTestConfig;
    }
    set
    {
      mAbTestConfig = value;
      PlayerPrefs.SetString("ABTestConfig", value.ToString());
    }
  }

  public delegate void OnFullScreenChangedDelegate(bool boolArgument);
  public delegate void VoidDelegate();

  public VoidDelegate onScreenSizeChanged;

  private LayoutInfo mLayoutInfo;
  ViewportsLayoutInfo mViewportsLayoutInfo;
  private RecentlyOpenedModels mRecentlyOpenedModels;
  private RecentlyOpenedMosaics mRecentlyOpenedMosaics;
  private BelleMexConfig mBelleMexConfig;
  private ColorPalettePref mColorPalette;
  private PovrayPref mPovray;
  private RenderPref mRender;
  private RenderPrefAnim mRenderAnim;
  private SketchfabPref mSketchfab;
  BucketLibrary_FavoritePref mBucketLibraryFavoritePref;
  BucketLibrary_CustomOrderPref mBucketLibraryCustomOrderPref;
  KeyboardShortcutPref mKeyboardShortcutPref;
  KeyboardShortcutPref mInsKeyboardShortcutPref;
  InstructionMakerPref mInstructionMakerPref;
  KOGRendererConfig mKOGRendererConfig;
  NPSSurveyConfig m_NPSConfig;
  ABTestConfig mAbTestConfig;
  
  bool m_isFullScreen;
  
  const int k_MaxScreenWidth = 1920;
  private const int k_MinApplicationWidth = 1024;
  private const int k_MinApplicationHeight = 768;
    
  private SignalBus _signalBus;
  private IPreferenceReader _preferenceReader;
  private IPreferenceWriter _preferenceWriter;


  public void checkFullScreen()
  {
    if (m_isFullScreen != Screen.fullScreen)
    {
      m_isFullScreen = Screen.fullScreen;
      if (m_isFullScreen)
      {
        var resolution = GetFullScreenResolution();
        Screen.SetResolution(resolution.x, resolution.y, FullScreenMode.MaximizedWindow);
      }

      NotifyScreenSizeChanged();
    }
  }

  public void NotifyViewportLayoutChanged()
  {
    _signalBus.Fire<ViewportLayoutChangedSignal>();
  }

  public void NotifyScreenSizeChanged()
  {
    onScreenSizeChanged?.Invoke();
  }

  void InitializeScreenSettings()
  {
    m_isFullScreen = Screen.fullScreen;
    // The WindowHandler plugin is not built for the Linux player.
    if (Application.platform != RuntimePlatform.LinuxPlayer)
      setMinimumWindowSize(k_MinApplicationWidth, k_MinApplicationHeight);
  }
  private void resizeScreen()
  {
    NotifyScreenSizeChanged();
  }

  const int PositionCheckSkipNumber = 30;
  int m_positionCheckCount = 0;

  Vector2Int GetFullScreenResolution()
  {
    Vector2Int fullscreenResolution;
    HighestSupportedScreenResolution(out fullscreenResolution, k_MaxScreenWidth);
    return fullscreenResolution;
  }

#if !UNITY_MAC
  private void HighestSupportedScreenResolution(out Vector2Int highestResolution, int maxScreenWidth = int.MaxValue)
  {
    highestResolution = new Vector2Int();

    if (Screen.resolutions.Length == 0)
    {
      return;
    }

    for (int i = (Screen.resolutions.Length - 1); i >= 0; --i)
    {
      Resolution res = Screen.resolutions[i];

      if (res.width <= maxScreenWidth)
      {
        highestResolution.x = res.width;
        highestResolution.y = res.height;
        return;
      }
    }

    highestResolution.x = Display.main.systemWidth;
    highestResolution.y = Display.main.systemHeight;
  }
#else
  private void HighestSupportedScreenResolution(out Vector2Int highestResolution, int maxScreenWidth = int.MaxValue)
  {
    highestResolution = new Vector2Int();
    var highestResolutionIndex = Screen.resolutions.Length - 1;
    Resolution resolution;
    while (highestResolutionIndex >= 0)
    {
      resolution = Screen.resolutions[highestResolutionIndex];
      if (resolution.width == resolution.height) //Disgard Square Resolutions
      {
        highestResolutionIndex--;
        continue;
      }

      if (resolution.width <= maxScreenWidth)
      {
        highestResolution.x = resolution.width;
        highestResolution.y = resolution.height;
        return;
      }
      highestResolutionIndex--;
    }
    highestResolution.x = Display.main.systemWidth;
    highestResolution.y = Display.main.systemHeight;
  }
#endif

  public void ConfigureTargetFrameRate(bool isFocused)
  {
    QualitySettings.vSyncCount = 0;
    if (Application.platform == RuntimePlatform.OSXEditor)
    {
      Application.targetFrameRate = Appearance.UseMaxFrameRate60.Value ? 60 : 30;
      return;
    }

    if (!isFocused)
    {
      if (CollaborationManager.current != null && CollaborationManager.current.isConnected)
      {
        // nop
      }
      else
      {
        Application.targetFrameRate = 8;
        return;
      }
    }

    Application.targetFrameRate = Appearance.UseMaxFrameRate60.Value ? 60 : 30;
  }

  public void Dispose()
  {

  }
}
