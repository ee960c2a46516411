/*
 * Keeps render options and persists them through the KeyValuePreferences helpers, keyed by
 * PovrayPrefType member names. RenderQuality drives four detail options. Low, Medium and High
 * overwrite them with fixed presets, while Custom restores values remembered in the m_*Custom
 * fields. Every setter returns early on an unchanged value. The detail setters only store a value,
 * and remember it as custom, while the quality is Custom, so preset values never replace the
 * custom ones. flush writes everything at once.
 */
using UnityEngine;

public class PovrayPref : KeyValuePreferences
{
	public enum LightPositionT
	{
		LeftFrontWithSub,
		LeftFront,
		Left,
		LeftBack,
		RightFrontWithSub,
		RightFront,
		Right,
		RightBack,
		Front,
		Back,
	}

	public enum RenderQualityT
	{
		Low,
		Medium,
		High,
		Custom,
	}

	/// <summary>
	/// Member names become storage keys through ToString, so renaming a member makes its saved
	/// value read back as the default.
	/// </summary>
	enum PovrayPrefType
	{
		IsFloorTrans,
		LightPositionType,
		RenderQuality,
		IsUseLgeo,
		IsStudLogo,
		ShadowSoftness,
		MaxTraceLevel,
	}

	private bool m_isFloorTrans;
	public bool IsFloorTrans
	{
		get { return m_isFloorTrans; }
		set
		{
			if (m_isFloorTrans == value)
				return;

			m_isFloorTrans = value;

			SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), value);
		}
	}

	private LightPositionT m_lightPositionType;
	public LightPositionT LightPositionType
	{
		get { return m_lightPositionType; }
		set
		{
			if (m_lightPositionType == value)
				return;

			m_lightPositionType = value;
			SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)value);
		}
	}

	private RenderQualityT renderQuality;
	public RenderQualityT RenderQuality
	{
		get { return renderQuality; }
		set
		{
			if (renderQuality == value)
				return;

			renderQuality = value;
			SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)value);

			// The quality is stored before the preset is applied because the detail setters check
			// renderQuality; with Custom already set they restore the remembered values without
			// writing them again, since each equals its slot.
			SetDetailsByRenderQuality(value);
		}
	}

	private bool m_isUseLgeo;
	public bool IsUseLgeo
	{
		get { return m_isUseLgeo; }
		set
		{
			if (m_isUseLgeo == value)
				return;

			m_isUseLgeo = value;

			// Outside Custom the value only reflects the preset and is not remembered; under
			// Custom it also becomes the remembered value and is written.
			if (renderQuality == RenderQualityT.Custom)
			{
				if (m_isUseLgeoCustom == value)
					return;

				m_isUseLgeoCustom = value;

				SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), value);
			}
		}
	}

	private bool m_isStudLogo;
	public bool IsStudLogo
	{
		get { return m_isStudLogo; }
		set
		{
			if (m_isStudLogo == value)
				return;

			m_isStudLogo = value;

			if (renderQuality == RenderQualityT.Custom)
			{
				if (m_isStudLogoCustom == value)
					return;

				m_isStudLogoCustom = value;

				SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), value);
			}
		}
	}

	private int m_shadowSoftness;
	public int ShadowSoftness
	{
		get { return m_shadowSoftness; }
		set
		{
			if (m_shadowSoftness == value)
				return;

			m_shadowSoftness = value;

			if (renderQuality == RenderQualityT.Custom)
			{
				if (m_shadowSoftnessCustom == value)
					return;

				m_shadowSoftnessCustom = value;

				SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), value);
			}

		}
	}

	private int m_maxTraceLevel;
	public int MaxTraceLevel
	{
		get { return m_maxTraceLevel; }
		set
		{
			if (m_maxTraceLevel == value)
				return;

			m_maxTraceLevel = value;

			if (renderQuality == RenderQualityT.Custom)
			{
				if (m_maxTraceLevelCustom == value)
					return;

				m_maxTraceLevelCustom = value;

				SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), value);
			}
		}
	}

	/// <summary>
	/// Step form of the trace level; a level outside 4, 5, 6 and 8, such as a stored 7, gives -1.
	/// </summary>
	public int MaxTraceStep
	{
		get { return ConvertMaxTraceLevelToStep(m_maxTraceLevel); }
	}

	/// <summary>
	/// Steps 0 to 3 map to levels 4, 5, 6 and 8, and any other step gives -1;
	/// ConvertMaxTraceLevelToStep is the inverse.
	/// </summary>
	public static int ConvertMaxTraceStepToLevel(int step)
	{
		switch (step)
		{
			case 0: return 4;
			case 1: return 5;
			case 2: return 6;
			case 3: return 8;
		}

		return -1;
	}
	public static int ConvertMaxTraceLevelToStep(int mtl)
	{
		switch (mtl)
		{
			case 4: return 0;
			case 5: return 1;
			case 6: return 2;
			case 8: return 3;
		}

		return -1;
	}


	bool m_isUseLgeoCustom;
	bool m_isStudLogoCustom;
	int m_shadowSoftnessCustom;
	int m_maxTraceLevelCustom;

	string imageFormat;
	bool m_isCloseOnRender;

	private void SetDetailsByRenderQuality(RenderQualityT quality)
	{
		if (quality == RenderQualityT.Custom)
		{
			IsUseLgeo = m_isUseLgeoCustom;
			IsStudLogo = m_isStudLogoCustom;
			ShadowSoftness = m_shadowSoftnessCustom;
			MaxTraceLevel = m_maxTraceLevelCustom;
		}
		else
		{
			// Presets follow enum order. Low gives no Lgeo, no stud logo, softness 0 and trace
			// level 4. Medium turns on Lgeo only. High turns on both and uses softness 1 and trace
			// level 5.
			IsUseLgeo = ((int)quality) >= (int)RenderQualityT.Medium;
			IsStudLogo = ((int)quality) >= (int)RenderQualityT.High;
			ShadowSoftness = ((int)quality) < (int)RenderQualityT.High ? 0 : 1;
			MaxTraceLevel = ((int)quality) < (int)RenderQualityT.High ? 4 : 5;
		}
	}

	public PovrayPref()
		: base("Povray")
	{
		// Loading assigns backing fields directly, so reading settings writes nothing back.
		m_isFloorTrans = GetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), false);
		m_lightPositionType = (LightPositionT)GetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)LightPositionT.LeftFrontWithSub);

		int tempQuality = GetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)RenderQualityT.Medium);
		// A stored value above Custom (3) is read as High.
		if (tempQuality > (int)RenderQualityT.Custom)
			tempQuality = (int)RenderQualityT.High;

		renderQuality = (RenderQualityT)tempQuality;

		m_isUseLgeoCustom = GetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), false);
		m_isStudLogoCustom = GetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), false);
		m_shadowSoftnessCustom = GetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), 0);
		m_maxTraceLevelCustom = GetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), 4);

		// Runs the setters with the loaded quality: for a preset the detail fields take preset
		// values, for Custom they take the remembered ones.
		SetDetailsByRenderQuality(renderQuality);
	}

	/// <summary>
	/// This writes the remembered custom detail values under the same keys that the custom slots
	/// are loaded from.
	/// </summary>
	public void flush()
	{
		// Every value is written whether or not it changed since loading.
		SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), m_isFloorTrans);
		SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)m_lightPositionType);

		SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)renderQuality);
		SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), m_isUseLgeoCustom);
		SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), m_isStudLogoCustom);
		SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), m_shadowSoftnessCustom);
		SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), m_maxTraceLevelCustom);
	}
}
