using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using static PovExporter;

/// <summary>
/// The statistics that POV processes accumulated.
/// </summary>
public class PovStat
{
    /// <summary>
    /// Is execute the "Render for Pov" action?
    /// </summary>
    public bool isPov;
    /// <summary>
    /// Number of parts in this model.
    /// </summary>
    public int numParts;

    /// <summary>
    /// The start of time
    /// </summary>
    public DateTime startedAt;

    /// <summary>
    /// The end of time
    /// </summary>
    public DateTime finishedAt;

    /// <summary>
    /// The status of POV accumulation.
    /// </summary>
    public PovExporter.PovStatus status;

    /// <summary>
    /// The config is read every time GetInfoStr is called, so the output shows its state at that
    /// moment, not at construction.
    /// </summary>
    private readonly PovConfig conf;

    public PovStat(PovConfig conf)
    {
        this.conf = conf;
    }

    /// <summary>
    /// Returns two JSON strings: run statistics first, then render parameters.
    /// </summary>
    public string[] GetInfoStr()
    {
        var statsObj = new JObject();
        statsObj["Activity"] = isPov ? "pov export" : "render image";
        statsObj["Renderer"] = "POV-Ray";
        statsObj["Status"] = status.ToString();
        // If finishedAt has not been set, it is DateTime's default value, so the elapsed time
        // comes out negative.
        statsObj["Elapsed time"] = finishedAt.Subtract(startedAt).ToString();
        statsObj["NumParts"] = numParts;

        var paramObj = new JObject();
        paramObj["Format"] = conf.ImageFormat.ToString();
        // ImageHeight is the derived height whenever an aspect-ratio preset is selected.
        paramObj["Size"] = conf.ImageWidth.ToString() + "x" + conf.ImageHeight.ToString();
        paramObj["Quality"] = conf.RenderQuality.ToString();
        // The detail values are only listed for Custom quality, the mode that SetDetails
        // configures.
        if (conf.RenderQuality == PovrayPref.RenderQualityT.Custom)
        {
            var qualityObj = new JObject();
            qualityObj["UseLgeo"] = conf.m_useLgeo.ToString();
            qualityObj["StudLogo"] = conf.m_quality.ToString();
            qualityObj["ShadowSoftness"] = conf.m_shadowSoftness.ToString();
            qualityObj["MaxTraceLv"] = conf.m_maxTraceLevel.ToString();
            paramObj["QualityDetail"] = qualityObj;
        }
        paramObj["Ground"] = conf.m_floor.ToString();
        paramObj["Light"] = conf.LightPositionType.ToString();

        return new[] { statsObj.ToString(), paramObj.ToString() };
    }
}
