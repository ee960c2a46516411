using System.Xml;
using UnityEngine;
using Ins_StyleHelper;

/// <summary>
/// Paper of the instruction document: a standard size or a custom one, its orientation and margins
/// (x top, y bottom, z left, w right), all kept in LengthUnit, and the colour table for the parts.
/// </summary>
public class Ins_PageSetupData
{
    public enum PaperT
    {
        A3,
        A4,
        A5,
        B4,
        B5,
        Letter,
        Legal,
        Tabloid,
        Custom
    }

    /// <summary>
    /// Largest side of a custom page, in pixels at the paper resolution.
    /// </summary>
    public const int MaxPageSizeInPixel = 4096;

    public PaperT PaperType { get; set; } = PaperT.A4;
    public bool IsPortrait { get; set; }
    public LengthUnitT LengthUnit { get; set; } = LengthUnitT.Millimeters;
    public Vector2 CustomSize { get; set; } = new Vector2(210f, 297f);
    public Vector4 Margins { get; set; } = new Vector4(10f, 10f, 10f, 10f);
    public bool UseCMYKColorTable { get; set; }

    public Ins_PageSetupData()
    {
    }

    public Ins_PageSetupData(XmlElement xmlElement)
    {
        PaperType = xmlElement.GetEnum("PaperType", PaperType);
        IsPortrait = xmlElement.GetBool("IsPortrait", IsPortrait);
        LengthUnit = xmlElement.GetEnum("LengthUnit", LengthUnit);
        CustomSize = xmlElement.GetVector("CustomSize", CustomSize);
        Margins = xmlElement.GetVector("Margins", Margins);
        UseCMYKColorTable = xmlElement.GetBool("UseCMYKColorTable", UseCMYKColorTable);
    }

    /// <summary>
    /// Paper size (portrait sizes in millimetres; a custom size is given in customSizeUnit, in
    /// portrait order) turned to the orientation and converted to the unit.
    /// </summary>
    public static Vector2 GetPageSize(PaperT paperType, LengthUnitT unit, bool isPortrait, Vector2 customSize, LengthUnitT customSizeUnit)
    {
        Vector2 size;
        switch (paperType)
        {
            case PaperT.A3: size = new Vector2(297f, 420f); break;
            case PaperT.A5: size = new Vector2(148f, 210f); break;
            case PaperT.B4: size = new Vector2(250f, 353f); break;
            case PaperT.B5: size = new Vector2(176f, 250f); break;
            case PaperT.Letter: size = new Vector2(215.9f, 279.4f); break;
            case PaperT.Legal: size = new Vector2(215.9f, 355.6f); break;
            case PaperT.Tabloid: size = new Vector2(279.4f, 431.8f); break;
            case PaperT.Custom: size = Ins_StyleHelper.LengthUnit.ConvertUnits(customSize, customSizeUnit, LengthUnitT.Millimeters); break;
            default: size = new Vector2(210f, 297f); break;
        }
        if (!isPortrait)
            size = new Vector2(size.y, size.x);
        return Ins_StyleHelper.LengthUnit.ConvertUnits(size, LengthUnitT.Millimeters, unit);
    }

    public Vector2 GetPaperSize(LengthUnitT unit)
    {
        return GetPageSize(PaperType, unit, IsPortrait, CustomSize, LengthUnit);
    }

    public Vector4 GetMargins(LengthUnitT unit)
    {
        return Ins_StyleHelper.LengthUnit.ConvertUnits(Margins, LengthUnit, unit);
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlElement element)
    {
        element.SetAttribute("PaperType", PaperType.ToString());
        element.SetAttribute("IsPortrait", IsPortrait.ToString());
        element.SetAttribute("LengthUnit", LengthUnit.ToString());
        element.SetAttribute("CustomSize", Ins_StyleHelper.StringFormatter.Vector2(CustomSize));
        element.SetAttribute("Margins", Ins_StyleHelper.StringFormatter.Vector4(Margins));
        element.SetAttribute("UseCMYKColorTable", UseCMYKColorTable.ToString());
    }
}
