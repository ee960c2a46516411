using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The area settings of a mosaic: the whole image or a crop rect (x, y, width, height) in the
/// adjusted texture's pixels. Its string form is what undo keeps.
/// </summary>
public class MosaicConfig
{
    public enum BrickTypeT
    {
        Plate,
        Tile,
        Brick
    }

    public enum ColorPaletteT
    {
        None,
        Grayscale
    }

    public bool IsCrop;
    public bool IsCustomRatio;
    public Vector4 CropRect;

    /// <summary>
    /// The flag says whether the mosaic is to be rebuilt now; a drag in progress passes false.
    /// </summary>
    public event Action<bool> onChanged;

    public string WriteToString()
    {
        return string.Join(",", IsCrop, IsCustomRatio,
            CropRect.x.ToString(CultureInfo.InvariantCulture), CropRect.y.ToString(CultureInfo.InvariantCulture),
            CropRect.z.ToString(CultureInfo.InvariantCulture), CropRect.w.ToString(CultureInfo.InvariantCulture));
    }

    public void InitByString(string contents)
    {
        string[] tokens = contents.Split(',');
        IsCrop = bool.Parse(tokens[0]);
        IsCustomRatio = bool.Parse(tokens[1]);
        CropRect = new Vector4(float.Parse(tokens[2], CultureInfo.InvariantCulture), float.Parse(tokens[3], CultureInfo.InvariantCulture),
            float.Parse(tokens[4], CultureInfo.InvariantCulture), float.Parse(tokens[5], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// With the settings as they were before the change, the change is recorded for undo; undo and
    /// redo pass null.
    /// </summary>
    public void NotifyChanged(bool isUpdateMosaic, string oldValueString)
    {
        string newValueString = WriteToString();
        if (oldValueString != null && oldValueString != newValueString)
        {
            UndoRedoManager.Instance.addAction(new ChangeMosaicConfigAction(this, oldValueString, newValueString));
        }
        onChanged?.Invoke(isUpdateMosaic);
    }
}
