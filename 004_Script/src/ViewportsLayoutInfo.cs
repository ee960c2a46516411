using System;
using System.Linq;

/// <summary>
/// How the viewport area is split (up to four panes), where each pane sits and which camera view it
/// shows, kept in the preferences as text.
/// </summary>
public class ViewportsLayoutInfo
{
    public enum ViewportLayoutT
    {
        Single,
        Left,
        Right,
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }

    public int NumOfViewport = 1;
    public ViewportLayoutT[] Positions = { ViewportLayoutT.Single };
    public CameraOrientationT[] CameraOrientations = { CameraOrientationT.Free };
    public int SplitPosX;
    public int SplitPosY;

    public ViewportsLayoutInfo()
    {
    }

    /// <summary>
    /// Reads the text ToString writes; a malformed text throws.
    /// </summary>
    public ViewportsLayoutInfo(string contents)
    {
        var items = contents.Split(';');
        NumOfViewport = int.Parse(items[0]);
        Positions = items[1].Split(',').Select(s => (ViewportLayoutT)Enum.Parse(typeof(ViewportLayoutT), s)).ToArray();
        CameraOrientations = items[2].Split(',').Select(s => (CameraOrientationT)Enum.Parse(typeof(CameraOrientationT), s)).ToArray();
        SplitPosX = int.Parse(items[3]);
        SplitPosY = int.Parse(items[4]);
        if (Positions.Length != NumOfViewport || CameraOrientations.Length != NumOfViewport)
            throw new FormatException("Viewport layout lists do not match the number of viewports");
    }

    public override string ToString()
    {
        return string.Join(";", NumOfViewport, string.Join(",", Positions), string.Join(",", CameraOrientations), SplitPosX, SplitPosY);
    }
}
