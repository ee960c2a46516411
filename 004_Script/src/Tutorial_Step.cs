using System.Collections.Generic;
using Script.Services;
using System.Linq;
using UnityEngine;

/// <summary>
/// A building step of the snail tutorial. The scene is cleared before each step, so a step lays
/// out the snail as far as the earlier steps built it, hooks what it watches, and reports when its
/// mission is done; RestoreConfig takes the hooks off again.
/// </summary>
public abstract class Tutorial_Step
{
    public const string Plate2x3 = "3021.dat";
    public const string Brick1x2 = "3004.dat";
    public const string Inverted45_2x2 = "3660.dat";
    public const string Brick1x3 = "3622.dat";
    public const string Slope33_3x2 = "3298.dat";
    public const string FeelerBase = "4592.dat";
    public const string FeelerLever = "4593.dat";

    public const int Black = 0;
    public const int Green = 2;
    public const int Red = 4;
    public const int Yellow = 14;
    public const int White = 15;

    public static readonly string[] AllParts = { Plate2x3, Brick1x2, Inverted45_2x2, Brick1x3, Slope33_3x2, FeelerBase, FeelerLever };
    public static readonly string[] ShellParts = { Inverted45_2x2, Brick1x3, Slope33_3x2 };
    public static readonly string[] FeelerParts = { FeelerBase, FeelerLever };

    protected Tutorial_Step()
    {
        // The building steps are done in the scene with the pointer and keys; the menu stays blocked.
        KeyboardShortCutManager.current.IgnoreEvent = false;
        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
        ConfigureInitialState();
    }

    public abstract bool CheckMissionIsCompleted();

    public virtual void RestoreConfig()
    {
    }

    protected abstract void ConfigureInitialState();

    /// <summary>
    /// The snail up to a stage: 1 the foot, 2 the body, 3 the shell's base, 4 the shell's top,
    /// 5 the feelers. Returns the parts added.
    /// </summary>
    protected static List<LDrawPart> BuildSnail(int stage, int shellColor = Yellow, int feelerColor = White)
    {
        var parts = new List<LDrawPart>();
        if (stage >= 1) parts.Add(CreatePart(Plate2x3, Green, new Vector3(0, 0, 0), 90));
        if (stage >= 2) parts.Add(CreatePart(Brick1x2, Red, new Vector3(0, -8, 20)));
        if (stage >= 3)
        {
            parts.Add(CreatePart(Inverted45_2x2, shellColor, new Vector3(0, -8, -10)));
            parts.Add(CreatePart(Brick1x3, shellColor, new Vector3(-10, -32, 0), 90));
            parts.Add(CreatePart(Brick1x3, shellColor, new Vector3(10, -32, 0), 90));
        }
        if (stage >= 4)
        {
            parts.Add(CreatePart(Brick1x2, Red, new Vector3(0, -32, 20)));
            parts.Add(CreatePart(Slope33_3x2, shellColor, new Vector3(0, -56, -10), 90));
        }
        if (stage >= 5)
        {
            parts.Add(CreatePart(FeelerBase, feelerColor, new Vector3(-10, -56, 20)));
            parts.Add(CreatePart(FeelerBase, feelerColor, new Vector3(10, -56, 20)));
            parts.Add(CreatePart(FeelerLever, feelerColor, new Vector3(-10, -58, 20)));
            parts.Add(CreatePart(FeelerLever, feelerColor, new Vector3(10, -58, 20)));
        }
        AddParts(parts);
        return parts;
    }

    protected static LDrawPart CreatePart(string partName, int colorCode, Vector3 position, float yRotation = 0f)
    {
        var part = new LDrawPart(partName);
        part.ColorCode = colorCode;
        part.TransformMatrix = Matrix4x4.TRS(position, Quaternion.Euler(0f, yRotation, 0f), Vector3.one);
        return part;
    }

    /// <summary>
    /// Added without undo, so the user cannot undo the step's layout.
    /// </summary>
    protected static void AddParts(List<LDrawPart> parts)
    {
        if (parts.Count > 0)
            BelleMexWrapper.Instance.addBricks(parts, false);
    }

    /// <summary>
    /// The parts of the active model with any of the names.
    /// </summary>
    protected static List<LDrawPart> FindParts(params string[] partNames)
    {
        var model = LoadedFileService.Instance.LoadedFile?.ActiveModel;
        if (model == null)
            return new List<LDrawPart>();
        return model.SubLDrawPartsList.Where(part => partNames.Any(name => string.Equals(part.PartName, name, System.StringComparison.OrdinalIgnoreCase))).ToList();
    }

    protected static bool IsRotated(LDrawPart part, Quaternion initialRotation)
    {
        return Quaternion.Angle(part.Rotation, initialRotation) > 1f;
    }
}
