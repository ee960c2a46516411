using System;
using System.IO;
using System.Xml;

/// <summary>
/// The instruction maker's preferences: the step editor's part order, the page export settings,
/// and the custom page layouts saved as files named by their id.
/// </summary>
public class InstructionMakerPref : KeyValuePreferences
{
    private const int MaxExportSize = 8192;

    enum InstructionMakerPrefType
    {
        StepEditorPartListSortBy,
        ExportFormat,
        ExportSize,
        ExportFormatIsTransBg,
    }

    public event Action onStepEditorPartListSortBy;

    private int m_stepEditorPartListSortBy;
    public int StepEditorPartListSortBy
    {
        get { return m_stepEditorPartListSortBy; }
        set
        {
            m_stepEditorPartListSortBy = value;
            SetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), value);
            onStepEditorPartListSortBy?.Invoke();
        }
    }

    public string ExportFormat { get; set; }
    public int ExportSize { get; set; }
    public bool ExportFormatIsTransBg { get; set; }

    /// <summary>
    /// The largest size multiplier at which an exported page of the loaded file's paper (rendered
    /// at twice the multiplier) stays within MaxExportSize pixels on its longest side; at least 1.
    /// </summary>
    public int MaxExportSizeForCurrentPaperSize
    {
        get
        {
            var paper = Script.Services.LoadedFileService.Instance.LoadedFile?.InsData?.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
            return paper == null ? 1 : Math.Max(1, (int)(MaxExportSize / (2 * Math.Max(paper.Value.x, paper.Value.y))));
        }
    }

    public InstructionMakerPref()
        : base("InstructionMaker")
    {
        m_stepEditorPartListSortBy = GetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), 0);
        ExportFormat = GetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), "png");
        ExportSize = GetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), 1);
        ExportFormatIsTransBg = GetPlayerPrefBool(InstructionMakerPrefType.ExportFormatIsTransBg.ToString(), false);
    }

    /// <summary>
    /// Null when no layout of that id is saved on this machine.
    /// </summary>
    public Ins_CustomLayoutData GetCustomLayoutData(string id)
    {
        var path = Path.Combine(Script.Supports.StudioPath.CachedApplicationDataDirectory.Instance.Path, "InstructionCustomLayouts", id + ".xml");
        if (string.IsNullOrEmpty(id) || !File.Exists(path))
            return null;
        var xmlDoc = new XmlDocument();
        xmlDoc.Load(path);
        return new Ins_CustomLayoutData(xmlDoc.DocumentElement);
    }

    public void flush()
    {
        SetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), m_stepEditorPartListSortBy);
        SetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), ExportFormat);
        SetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), ExportSize);
        SetPlayerPrefBool(InstructionMakerPrefType.ExportFormatIsTransBg.ToString(), ExportFormatIsTransBg);
    }
}
