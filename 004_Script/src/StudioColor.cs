/*
 * Holds one palette color: its IDs in several numbering schemes, a display RGB triple, optional
 * separate RGB and CMYK triples for Ins output, alpha, category and a set of hue families. Hex and
 * comma-separated strings are parsed into 0–1 float channels and formatted back into six-digit
 * uppercase hex. toRGBHexString falls back to the display RGB when the requested Ins array was
 * never set. Setting ColorGroupIndex fills the family list that IsInColorFamily queries, while
 * CategoryIndex and Brightness are computed on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


public class StudioColor
{
#region 属性变量

	/// <summary>
	/// Hue families for this color, filled by updateColorFamilyList from colorGroupIndex; the
	/// constructor allocates it, so it is never null.
	/// </summary>
	private List<ColorFamilyT> colorFamilyList;

	private int colorGroupIndex;

	private int colorCode;

	private string colorName;

	/// <summary>
	/// Display RGB with channels in 0–1, allocated by the constructor and written only through
	/// setRGBByHexString, since RGBValue has no setter.
	/// </summary>
	private float[] rgbValue;

	private float[] yuvValue;

	/// <summary>
	/// The Ins RGB and CMYK arrays stay null until setRGBByHexString with isForIns or
	/// setCMYKByString runs; toRGBHexString uses that null to choose its fallback.
	/// </summary>
	private float[] rgbValueForIns;

	private float[] cmykValueForIns;

	private float alpha;

	private string categoryName;

	private int blColorId;

  private int ldrawColorCode;

  private int lddColorCode;

	/// <summary>
	/// -100 and -1 mark the cached CategoryIndex and Brightness as not yet computed.
	/// </summary>
	private int m_categoryNameIndex = -100;

	private float m_brightness = -1f;

  #endregion


  #region 初始化构造
  public StudioColor()
	{
		rgbValue = new float[3];
		colorFamilyList = new List<ColorFamilyT>();
	}
  #endregion


  #region 属性

  public bool IsShowOnColorPalette { get; set; }

	public int CategoryIndex
	{
		get
		{
			if (m_categoryNameIndex == -100)
			{
				// Looked up once and cached, so a later CategoryName change is not reflected.
				m_categoryNameIndex = ColorLibrary.Instance.IndexOfCategoryName(CategoryName);
			}
			return m_categoryNameIndex;
		}
	}

	public float Brightness
	{
		get
		{
			if (m_brightness == -1f)
			{
				// Luma-style weights on the display RGB plus the reciprocal of Alpha, e.g. white
				// at alpha 1 gives 0.2127+0.7152+0.0722+1 = 2.0001. It is computed once, so later
				// RGB or Alpha changes do not alter it.
				m_brightness = RGBValue[0] * 0.2127f + RGBValue[1] * 0.7152f + RGBValue[2] * 0.0722f + 1f / Alpha;
			}
			return m_brightness;
		}
	}

	public int ColorGroupIndex
	{
		get
		{
			return colorGroupIndex;
		}
		set
		{
			colorGroupIndex = value;
			updateColorFamilyList();
		}
	}

	public int BLColorID
	{
		get
		{
			return blColorId;
		}
		set
		{
			blColorId = value;
		}
	}

	public int LDrawColorCode
	{
		get
		{
			return ldrawColorCode;
		}
		set
		{
			ldrawColorCode = value;
		}
	}

	public int LDDColorCode
	{
		get
		{
			return lddColorCode;
		}
		set
		{
			lddColorCode = value;
		}
	}

	public int ColorCode
	{
		get
		{
			return colorCode;
		}
		set
		{
			colorCode = value;
		}
	}

	public string ColorName
	{
		get
		{
			return colorName;
		}
		set
		{
			colorName = value;
		}
	}

	public float[] RGBValue
	{
		get
		{
			return rgbValue;
		}
	}

	public float[] YUVValue
	{
		get
		{
			return yuvValue;
		}
		set
		{
			yuvValue = value;
		}
	}

	public ColorUtils.rgbColor RGBColor { get; set; }

	public float[] InsRGBValue
	{
		get
		{
			return rgbValueForIns;
		}
	}

	public float[] InsCMYKValue
	{
		get
		{
			return cmykValueForIns;
		}
	}

	public float Alpha
	{
		get
		{
			return alpha;
		}
		set
		{
			alpha = value;
		}
	}

	public string CategoryName
	{
		get
		{
			return categoryName;
		}
		set
		{
			categoryName = value;
		}
	}

	public string CategoryNickName { get; set; }

	public bool IsCustomColor { get; set; }

	public List<ColorFamilyT> ColorFamilyList
	{
		get
		{
			return colorFamilyList;
		}
	}

  #endregion



	public static int CurrentColor = 16;
	public static int CustomColor = -100;

	public enum ColorFamilyT
	{
		All,
		Neutral,
		Red,
		Orange,
		Yellow,
		Green,
		Cyan,
		Blue,
		Violet,
		Magenta
	}


	public bool IsInColorFamily(ColorFamilyT colorFamily)
	{
		return colorFamilyList.Contains(colorFamily);
	}

	public void updateColorFamilyList()
	{
		// Maps group indices -1 to 21 onto one to three families, with neighboring indices sharing
		// families: 13 gives Green and Cyan, and 18 gives Blue, Violet and Magenta. Index 0 pairs
		// Magenta with Red, joining back to 21's Magenta. Any other index adds nothing, and All is
		// never added.
		switch (colorGroupIndex)
		{
			case -1:
				colorFamilyList.Add(ColorFamilyT.Neutral);
				break;
			case 0:
				colorFamilyList.Add(ColorFamilyT.Magenta);
				colorFamilyList.Add(ColorFamilyT.Red);
				break;
			case 1:
				colorFamilyList.Add(ColorFamilyT.Red);
				break;
			case 2:
			case 3:
			case 4:
				colorFamilyList.Add(ColorFamilyT.Red);
				colorFamilyList.Add(ColorFamilyT.Orange);
				break;
			case 5:
				colorFamilyList.Add(ColorFamilyT.Orange);
				break;
			case 6:
			case 7:
				colorFamilyList.Add(ColorFamilyT.Orange);
				colorFamilyList.Add(ColorFamilyT.Yellow);
				break;
			case 8:
				colorFamilyList.Add(ColorFamilyT.Yellow);
				break;
			case 9:
			case 10:
			case 11:
				colorFamilyList.Add(ColorFamilyT.Yellow);
				colorFamilyList.Add(ColorFamilyT.Green);
				break;
			case 12:
				colorFamilyList.Add(ColorFamilyT.Green);
				break;
			case 13:
				colorFamilyList.Add(ColorFamilyT.Green);
				colorFamilyList.Add(ColorFamilyT.Cyan);
				break;
			case 14:
				colorFamilyList.Add(ColorFamilyT.Cyan);
				break;
			case 15:
			case 16:
				colorFamilyList.Add(ColorFamilyT.Cyan);
				colorFamilyList.Add(ColorFamilyT.Blue);
				break;
			case 17:
				colorFamilyList.Add(ColorFamilyT.Blue);
				break;
			case 18:
			case 19:
				colorFamilyList.Add(ColorFamilyT.Blue);
				colorFamilyList.Add(ColorFamilyT.Violet);
				colorFamilyList.Add(ColorFamilyT.Magenta);
				break;
			case 20:
				colorFamilyList.Add(ColorFamilyT.Violet);
				colorFamilyList.Add(ColorFamilyT.Magenta);
				break;
			case 21:
				colorFamilyList.Add(ColorFamilyT.Magenta);
				break;
		}
	}

	public void setRGBByHexString(string rgbInHexStr, bool isForIns = false)
	{
		// Longer than six characters is read as a one-character prefix followed by six hex digits,
		// so "#FF8000" gives 1.0, 0.502, 0.0. Otherwise the digits start at index 0. Fewer than
		// six characters makes Substring throw.
		if (rgbInHexStr.Length > 6)
		{
			if (!isForIns)
			{
				rgbValue[0] = Convert.ToInt32(rgbInHexStr.Substring(1, 2), 16) / 255f;
				rgbValue[1] = Convert.ToInt32(rgbInHexStr.Substring(3, 2), 16) / 255f;
				rgbValue[2] = Convert.ToInt32(rgbInHexStr.Substring(5, 2), 16) / 255f;
			}
			else
			{
				if (rgbValueForIns == null)
				{
					rgbValueForIns = new float[3];
				}
				rgbValueForIns[0] = Convert.ToInt32(rgbInHexStr.Substring(1, 2), 16) / 255f;
				rgbValueForIns[1] = Convert.ToInt32(rgbInHexStr.Substring(3, 2), 16) / 255f;
				rgbValueForIns[2] = Convert.ToInt32(rgbInHexStr.Substring(5, 2), 16) / 255f;
			}
		}
		else if (!isForIns)
		{
			rgbValue[0] = Convert.ToInt32(rgbInHexStr.Substring(0, 2), 16) / 255f;
			rgbValue[1] = Convert.ToInt32(rgbInHexStr.Substring(2, 2), 16) / 255f;
			rgbValue[2] = Convert.ToInt32(rgbInHexStr.Substring(4, 2), 16) / 255f;
		}
		else
		{
			if (rgbValueForIns == null)
			{
				rgbValueForIns = new float[3];
			}
			rgbValueForIns[0] = Convert.ToInt32(rgbInHexStr.Substring(0, 2), 16) / 255f;
			rgbValueForIns[1] = Convert.ToInt32(rgbInHexStr.Substring(2, 2), 16) / 255f;
			rgbValueForIns[2] = Convert.ToInt32(rgbInHexStr.Substring(4, 2), 16) / 255f;
		}
	}

	public void setCMYKByString(string cmykString)
	{
		if (cmykValueForIns == null)
		{
			// The array is created before the part count is checked, so a string without exactly
			// four parts still leaves it non-null, and toRGBHexString will then use it as CMYK.
			cmykValueForIns = new float[4];
		}
		string[] array = cmykString.Split(',');
		if (array.Length != 4)
		{
			return;
		}
		// Inputs are percentages, so "100,0,50,0" becomes 1, 0, 0.5, 0; float.Parse follows the
		// current culture.
		cmykValueForIns[0] = float.Parse(array[0]) / 100f;
		cmykValueForIns[1] = float.Parse(array[1]) / 100f;
		cmykValueForIns[2] = float.Parse(array[2]) / 100f;
		cmykValueForIns[3] = float.Parse(array[3]) / 100f;
	}

	public string toRGBHexString(bool isForIns = false, bool useCMYK = false)
	{
		// The display RGB is used unless isForIns is set and the array for the chosen model
		// exists.
		if (!isForIns || (!useCMYK && rgbValueForIns == null) || (useCMYK && cmykValueForIns == null))
		{
			return string.Format(
				"{0:X2}{1:X2}{2:X2}",
				Mathf.RoundToInt(rgbValue[0] * 255f),
				Mathf.RoundToInt(rgbValue[1] * 255f),
				Mathf.RoundToInt(rgbValue[2] * 255f));
		}

		if (useCMYK)
		{
			// Each channel is (1 - ink) * (1 - K), so C 0.2 with K 0.5 gives R 0.4, which is 102,
			// or hex 66.
			float r = (1 - cmykValueForIns[0]) * (1 - cmykValueForIns[3]);
			float g = (1 - cmykValueForIns[1]) * (1 - cmykValueForIns[3]);
			float b = (1 - cmykValueForIns[2]) * (1 - cmykValueForIns[3]);

			return string.Format(
				"{0:X2}{1:X2}{2:X2}",
				Mathf.RoundToInt(r * 255f),
				Mathf.RoundToInt(g * 255f),
				Mathf.RoundToInt(b * 255f));
		}

		return string.Format(
			"{0:X2}{1:X2}{2:X2}",
			Mathf.RoundToInt(rgbValueForIns[0] * 255f),
			Mathf.RoundToInt(rgbValueForIns[1] * 255f),
			Mathf.RoundToInt(rgbValueForIns[2] * 255f));
	}

	public static int parseColorCodeFromString(string colorString)
	{
		var result = 16;
		// Contains rather than a prefix test: "0x2FF8000" hands "2FF8000" to the library and
		// "#FF8000" hands "FF8000". Anything else must be a decimal code or int.Parse throws, so
		// the initial 16 is always replaced.
		if (colorString.Contains("0x2"))
		{
			result = ColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(2));
		}
		else if (colorString.Contains("#"))
		{
			result = ColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(1));
		}
		else
		{
			result = int.Parse(colorString);
		}

		return result;
	}

	public static int[] parseColorFromString(string colorString)
	{
		if (colorString.Contains("0x2"))
		{
			// Reads three hex byte pairs after the three-character prefix, so "0x2FF8000" gives
			// 255, 128, 0; a string with neither marker returns null.
			return new int[3]
			{
				Convert.ToInt32(colorString.Substring(3, 2), 16),
				Convert.ToInt32(colorString.Substring(5, 2), 16),
				Convert.ToInt32(colorString.Substring(7, 2), 16)
			};
		}
		if (colorString.Contains("#"))
		{
			return new int[3]
			{
				Convert.ToInt32(colorString.Substring(1, 2), 16),
				Convert.ToInt32(colorString.Substring(3, 2), 16),
				Convert.ToInt32(colorString.Substring(5, 2), 16)
			};
		}

		return null;
	}
}
