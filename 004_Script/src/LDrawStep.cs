/*
 * Holds one building step of a model: the primitives read from its LDraw lines, its description,
 * whether it is certified, and an optional rotation for the camera. getRangeOfStep finds where a
 * step's lines end inside a model's lines, and initWithLines then parses that range, giving each
 * line to a primitive class chosen by its type number and stopping at the first STEP or ROTSTEP
 * line. The add, insert and remove methods keep each primitive's ParentStep in step with the list,
 * mark the primitive numbering stale until UpdateStepIndex runs, and raise onChangedSubPrimitive.
 * writeWithStepCommand writes everything back in the order primitives, description, step
 * terminator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Script;
using Script.LDrawFiles;
using Script.Services;
using Object = System.Object;
using ProfilerMarker = Unity.Profiling.ProfilerMarker;

public partial class LDrawStep : ICollapsable
{
    /// <summary>
    /// Lines of at most this many characters are collapsed into a stack buffer by
    /// RemoveExtraSpaces; longer lines are only trimmed, so runs of spaces inside them remain and
    /// the exact meta-command matches below can miss them.
    /// </summary>
    private const int MaxStackSize = 512;
    private string m_desc;
    public VoidDelegate onChangedDesc;
    public LDrawPrimitiveDelegate onChangedSubPrimitive;
    /// <summary>
    /// -1 means the position is not known yet; the Index getter then looks it up in the parent
    /// model.
    /// </summary>
    private int                     m_index = -1;

    /// <summary>
    /// Each value picks the terminator that writeWithStepCommand emits: None gives a plain "0
    /// STEP", End gives "0 ROTSTEP END", the others give a ROTSTEP line with angles and REL, ABS or
    /// ADD.
    /// </summary>
    public enum StepRotationType
    {
        LDrawStepRotationNone, 
        LDrawStepRotationRelative, 
        LDrawStepRotationAbsolute, 
        LDrawStepRotationAdditive, 
        LDrawStepRotationEnd
    };

    /// <summary>
    /// Angles in degrees, in the x y z order of the ROTSTEP line.
    /// </summary>
    private Vector3             rotAngle;

    private StepRotationType    stepRotationT;

    /// <summary>
    /// Kept in file order; writing follows this order.
    /// </summary>
    private List<LDrawPrimitive> subPrimitives;

    public bool                 useLOD1;

    private const string        k_RotStepLine = "0 ROTSTEP";

    
    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);

    public delegate void VoidDelegate();

    private static readonly ProfilerMarker s_GetRangeOfStepMarker = new ProfilerMarker("LDrawStep.GetRangeOfStep");
    private static readonly ProfilerMarker s_InitWithLinesMarker = new ProfilerMarker("LDrawStep.InitWithLines");
    private static readonly ProfilerMarker s_CreateRangeMarker = new ProfilerMarker("Create Range");
    private static readonly ProfilerMarker s_IsEndOfStep = new ProfilerMarker("LDrawStep.IsEndOfStep");
    private static readonly ProfilerMarker s_AddSubPrimitiveMarker = new ProfilerMarker("LDrawStep.AddSubPrimitive");
    private static readonly ProfilerMarker s_CreatePrimitiveMarker = new ProfilerMarker("Create Primitive");
    private static readonly ProfilerMarker s_InitialProcessingMarker = new ProfilerMarker("Initial Line Processing");
    private static readonly ProfilerMarker s_ParseCameraMarker = new ProfilerMarker("Parse Camera");
    private static readonly ProfilerMarker s_ParseStepDescMarker = new ProfilerMarker("Parse STUDIOSTEPDESC");

    public LDrawStep()
    {
        subPrimitives = new List<LDrawPrimitive>();
        stepRotationT = StepRotationType.LDrawStepRotationNone;
    }

    /// <summary>
    /// Only LDrawPart primitives are copied, so comments, lines, triangles, quads and conditional
    /// lines of the original are dropped. CameraControlInfo and UIDGeneratorInstance are not
    /// copied, and Index is reset so the copy looks up its own position.
    /// </summary>
    public LDrawStep(LDrawStep original, bool makeANewModel = false, bool registerToLoadedFile = true)
        : this()
    {
        stepRotationT = original.stepRotationT;
        rotAngle = original.rotAngle;
        ParentModel = original.ParentModel;
        IsCertified = original.IsCertified;
        useLOD1 = original.useLOD1;
        m_desc = original.m_desc;
        Index = -1;
        foreach (LDrawPrimitive primitive in original.subPrimitives)
        {
            LDrawPrimitive newPrimitive = null;
            if (primitive is LDrawPart)
            {
                newPrimitive = new LDrawPart(primitive as LDrawPart, makeANewModel, null, registerToLoadedFile);
            }

            if (newPrimitive != null)
            {
                addSubPrimitive(newPrimitive);
            }
        }
    }

    public CameraControlInfo CameraControlInfo { get; set; }

    public bool IsValidPrimitiveIndex { get; set; }

    public int Index
    {
        // Found lazily and then cached: a step third in its model's Steps gets 2. The cached value
        // is not refreshed if steps are reordered later unless Index is set back to -1; with no
        // ParentModel the value stays -1.
        get
        {
            if (m_index == -1 && ParentModel != null)
                m_index = ParentModel.Steps.IndexOf(this);
            return m_index;
        }
        set => m_index = value;
    }
    public LDrawModel ParentModel { get; set; }
    public string Desc
    {
        get => m_desc;
        // Raises onChangedDesc; parsing writes m_desc directly, so reading a file raises no event.
        set
        {
            m_desc = value;
            if (onChangedDesc != null)
            {
                onChangedDesc();
            }
        }
    }

    public IUIDGenerator UIDGeneratorInstance { get; set; }

    public List<LDrawPrimitive> SubPrimitives => subPrimitives;

    public List<LDrawPart> SubParts
    {
        // Builds a new list on each call, so changes to it do not reach subPrimitives.
        get
        {
            List<LDrawPart> parts = new List<LDrawPart>();
            foreach (LDrawPrimitive primitive in subPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    parts.Add(primitive as LDrawPart);
                }
            }
            return parts;
        }
    }

    public bool IsCertified { get; private set; }

    /// <summary>
    /// Numbers the primitives 0, 1, 2 and so on in list order and marks the numbering valid again;
    /// every method that changes the list clears that flag.
    /// </summary>
    public void UpdateStepIndex()
    {
        int index = 0;
        foreach(LDrawPrimitive primitive in subPrimitives)
        {
            primitive.Index = index++;
        }
        IsValidPrimitiveIndex = true;
    }

    /// <summary>
    /// The previous parent step's handler is called before ParentStep is reassigned. During parsing
    /// notifyEvent is false, so no event fires for each line.
    /// </summary>
    public void addSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true)
    {
        using var _ = s_AddSubPrimitiveMarker.Auto();
        IsValidPrimitiveIndex = false;
        if(primitive.ParentStep != null && primitive.ParentStep.onChangedSubPrimitive != null)
        {
            primitive.ParentStep.onChangedSubPrimitive(primitive);
        }
        subPrimitives.Add(primitive);
        primitive.ParentStep = this;
        if (primitive is LDrawPart part)
            UIDGeneratorInstance?.AssignUID(part);
        if (notifyEvent && onChangedSubPrimitive != null)
        {
            onChangedSubPrimitive(primitive);
        }
    }

    /// <summary>
    /// Unlike addSubPrimitive this has no notifyEvent switch, so the handler always fires when a
    /// primitive is inserted.
    /// </summary>
    public void insertSubPrimitive(int index, LDrawPrimitive primitive)
    {
        IsValidPrimitiveIndex = false;
        // A primitive already in this list is not moved; only its ParentStep is set, and no event
        // fires.
        if(subPrimitives.Contains(primitive))
        {
            primitive.ParentStep = this;
            return;
        }
        if (primitive.ParentStep != null && primitive.ParentStep != this && primitive.ParentStep.onChangedSubPrimitive != null)
        {
            primitive.ParentStep.onChangedSubPrimitive(primitive);
        }
        // An index of Count or more appends, so an index of 10 in a list of 3 puts the primitive
        // last; a negative index reaches List.Insert, which throws.
        if (index >= subPrimitives.Count) //always add in the end
        {
            subPrimitives.Add(primitive);
        }
        else
        {
            subPrimitives.Insert(index, primitive);
        }
        primitive.ParentStep = this;
        if (primitive is LDrawPart part)
            UIDGeneratorInstance?.AssignUID(part);
        if (onChangedSubPrimitive != null)
        {
            onChangedSubPrimitive(primitive);
        }
    }

    /// <summary>
    /// ParentStep is cleared even when the primitive was not in this list.
    /// </summary>
    public void removeSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true)
    {
        IsValidPrimitiveIndex = false;
        subPrimitives.Remove(primitive);
        primitive.ParentStep = null;
        if (notifyEvent && onChangedSubPrimitive != null)
        {
            onChangedSubPrimitive(primitive);
        }
    }

    /// <summary>
    /// The handler gets null to mean the whole list changed; the removed primitives keep their
    /// ParentStep.
    /// </summary>
    public void clearSubPrimitives()
    {
        IsValidPrimitiveIndex = false;
        subPrimitives.Clear();
        if (onChangedSubPrimitive != null)
        {
            onChangedSubPrimitive(null);
        }
    }

    /// <summary>
    /// With the rotation set back to None, a later write emits a plain STEP line.
    /// </summary>
    public void RemoveCameraRotation()
    {
        stepRotationT = StepRotationType.LDrawStepRotationNone;
        CameraControlInfo = null;
    }

    /// <summary>
    /// orbitControl fills CameraControlInfo, and its angles are turned into an absolute rotation:
    /// fai 0.5 rad and theta 1 rad give rotAngle (-28.648, 57.296, 0). ParseRotStep does the
    /// reverse when reading.
    /// </summary>
    public void ApplyCurrentCameraRotation(OrbitControl orbitControl)
    {
        if (CameraControlInfo == null)
        {
            CameraControlInfo = new CameraControlInfo();
        }

        orbitControl.exportTo(CameraControlInfo);

        stepRotationT = StepRotationType.LDrawStepRotationAbsolute;
        rotAngle = new Vector3(-CameraControlInfo.fai * Mathf.Rad2Deg,
                                CameraControlInfo.theta * Mathf.Rad2Deg,
                                0);
        LoadedFileService.Instance.LoadedFile.IsModified = true;
    }

    public bool initWithLines(string[] strlines)
    {
        // Parses the whole array, with part models looked up from the cache.
        return initWithLines(strlines, new Range(0,strlines.Length), true);
    }

    /// <summary>
    /// Reads the lines of the range up to and including the first STEP or ROTSTEP line. withCache
    /// false leaves the parts' models to be looked up when first read.
    /// </summary>
    public bool initWithLines(string[] strlines, Range range, bool withCache)
    {
        using var _ = s_InitWithLinesMarker.Auto();
        // One buffer serves every line; RemoveExtraSpaces writes from position 0 each time and
        // returns the length, so only that slice is read.
        Span<char> buffer = stackalloc char[MaxStackSize];
        // Set by "0 BFC INVERTNEXT" and used by the next part line that parses. Comment and
        // geometry lines in between leave it set, and a part line that fails to parse also leaves
        // it set.
        bool invertNext = false;
        // Stops at the inclusive end of the range or at the end of the array, whichever comes
        // first.
        for (int i = range.StartIndex; i <= range.EndIndex && i < strlines.Length; i++)
        {
            string str = strlines[i];
            if (String.IsNullOrEmpty(str))
                continue;
            ReadOnlySpan<char> line = str.Length <= MaxStackSize ? buffer.Slice(0, RemoveExtraSpaces(str, buffer)) : str.AsSpan().Trim();
            if (line.IsEmpty)
                continue;
            // The STEP line ends the step and is not kept as a primitive; writeWithStepCommand
            // writes it again from stepRotationT.
            if (IsEndOfStep(line))
                break;
            if (IsEndOfRotStep(line))
            {
                using (s_ParseCameraMarker.Auto())
                    ParseRotStep(line.ToString());
                break;
            }
            // The first token is the line type; after collapsing, "0   BFC  INVERTNEXT" matches
            // the exact text below.
            int typeLength = line.IndexOf(' ');
            ReadOnlySpan<char> type = typeLength < 0 ? line : line.Slice(0, typeLength);
            LDrawPrimitive primitive;
            using (s_CreatePrimitiveMarker.Auto())
            {
                if (type.SequenceEqual("0"))
                {
                    ReadOnlySpan<char> meta = typeLength < 0 ? ReadOnlySpan<char>.Empty : line.Slice(typeLength + 1);
                    if (meta.StartsWith("STUDIOSTEPDESC"))
                    {
                        using (s_ParseStepDescMarker.Auto())
                            m_desc = meta.Slice("STUDIOSTEPDESC".Length).Trim().ToString();
                        continue;
                    }
                    if (meta.SequenceEqual("BFC INVERTNEXT"))
                    {
                        invertNext = true;
                        continue;
                    }
                    if (meta.StartsWith("BFC CERTIFY"))
                    {
                        IsCertified = true;
                        continue;
                    }
                    // FILE and NOFILE lines are dropped here rather than kept as comments.
                    if (meta.SequenceEqual("NOFILE") || meta.StartsWith("FILE "))
                        continue;
                    // Any other "0" line is kept as a comment and parsed through initWithLine
                    // below.
                    primitive = new LDrawComment();
                }
                else if (type.SequenceEqual("1") || type.SequenceEqual("10") || type.SequenceEqual("11"))
                {
                    // Types 1, 10 and 11 are all read as parts, and withCache decides how their
                    // models are found.
                    var part = new LDrawPart();
                    if (!part.initWithLine(line, withCache))
                        continue;
                    if (invertNext)
                        part.invert();
                    invertNext = false;
                    addSubPrimitive(part, false);
                    continue;
                }
                else if (type.SequenceEqual("2"))
                    primitive = new LDrawLine();
                else if (type.SequenceEqual("3"))
                    primitive = new LDrawTriangle();
                else if (type.SequenceEqual("4"))
                    primitive = new LDrawQuad();
                else if (type.SequenceEqual("5"))
                    primitive = new LDrawConditionalLine();
                else
                    continue;
            }
            // Primitives whose line does not parse are skipped; unknown line types never get here.
            if (primitive.initWithLine(line))
                addSubPrimitive(primitive, false);
        }
        // Returns true even when lines were skipped.
        return true;
    }

    /// <summary>
    /// "0 ROTSTEP x y z REL|ABS|ADD" or "0 ROTSTEP END". An absolute rotation also gives the step its
    /// camera, the reverse of ApplyCurrentCameraRotation.
    /// </summary>
    private void ParseRotStep(string line)
    {
        // tokens[0] is "0" and tokens[1] is "ROTSTEP". For "0 ROTSTEP 30 45 0 ABS" rotAngle
        // becomes (30, 45, 0) and the rotation absolute, and the camera gets fai = -30° = -0.5236
        // rad and theta = 45° = 0.7854 rad.
        string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length >= 3 && tokens[2] == "END")
        {
            stepRotationT = StepRotationType.LDrawStepRotationEnd;
            return;
        }
        // Without all three angles the line changes nothing and the rotation keeps its current
        // value.
        if (tokens.Length < 5)
            return;
        rotAngle = new Vector3(LDrawPrimitive.parseFloat(tokens[2]), LDrawPrimitive.parseFloat(tokens[3]), LDrawPrimitive.parseFloat(tokens[4]));
        // A missing mode means REL; any mode other than ABS or ADD is also read as REL.
        string mode = tokens.Length > 5 ? tokens[5] : "REL";
        stepRotationT = mode == "ABS" ? StepRotationType.LDrawStepRotationAbsolute
            : mode == "ADD" ? StepRotationType.LDrawStepRotationAdditive : StepRotationType.LDrawStepRotationRelative;
        if (stepRotationT == StepRotationType.LDrawStepRotationAbsolute)
            CameraControlInfo = new CameraControlInfo { fai = -rotAngle.x * Mathf.Deg2Rad, theta = rotAngle.y * Mathf.Deg2Rad };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int RemoveExtraSpaces(string inputString, Span<char> outputSpanChar)
    {
        var charCount = 0;
        {
            using var _ = s_InitialProcessingMarker.Auto();
            var inWhitespace = false;
            charCount = 0;

            for (var i = 0; i < inputString.Length; i++)
            {
                var c = inputString[i];
                if (char.IsWhiteSpace(c))
                {
                    if (charCount > 0)
                    {
                        inWhitespace = true;
                    }
                }
                else
                {
                    if (inWhitespace)
                    {
                        outputSpanChar[charCount++] = ' ';
                        inWhitespace = false;
                    }
                    outputSpanChar[charCount++] = c;
                }
            }
        }
        return charCount;
    }

    public static Range getRangeOfStep(string[] lines, Range modelRange)
    {
        using var _ = s_GetRangeOfStepMarker.Auto();

        if (modelRange.Length == 0)
        {
            return null;
        }
        
        var index1 = modelRange.StartIndex;
        var index2 = modelRange.EndIndex;
        for (var index3 = index1; index3 <= index2; ++index3)
        {
            // A null line converts to an empty span, which both checks treat as not a terminator.
            if (IsEndOfStep(lines[index3]) || IsEndOfRotStep(lines[index3]) )
            {
                index2 = index3;
                break;
            }
        }
        if (index1 == index2 && String.IsNullOrEmpty(lines[index1]))
        {
            return null;
        }

        using (s_CreateRangeMarker.Auto())
        {
            return new Range(index1, index2 - index1 + 1);
        }
    }

    public static bool IsEndOfStep(ReadOnlySpan<char> line)
    {
        using var _ = s_IsEndOfStep.Auto();

        // If the parsed line starts with a '0', and the type of the primitve starts with
        // "STEP", the line is of the form:
        //
        //  0 STEP
        //
        // which marks the end of a step. Otherwise, it is not the end of a step.

        line = line.Trim();

        if (line.IsEmpty || line[0] != '0')
            return false;

        var spaceIndex = line.IndexOf(' ');
        if (spaceIndex == -1)
            return false;

        // Only an exact "STEP" after the first token counts, so "0 STEP extra" does not end a
        // step.
        return line.Slice(spaceIndex + 1).TrimStart().SequenceEqual("STEP");
    }

    public static bool IsEndOfRotStep(ReadOnlySpan<char> line)
    {
        using (s_IsEndOfStep.Auto())
        {
            line = line.Trim();

            if (line.IsEmpty || line[0] != '0')
                return false;

            var spaceIndex = line.IndexOf(' ');
            if (spaceIndex == -1)
                return false;

            // The trailing space in the pattern means a bare "0 ROTSTEP" with nothing after it
            // does not end a step.
            return line.Slice(spaceIndex + 1).TrimStart().StartsWith("ROTSTEP ".AsSpan());
        }
    }

    public string write(bool withBLId)
    {
        return writeWithStepCommand(true, withBLId);
    }
    
    public void write(bool withBLId, StringBuilder stringBuilder)
    {
        writeWithStepCommand(true, withBLId, stringBuilder);
    }

    public string writeWithStepCommand(bool withStepCommand, bool withBLId, Dictionary<string,string> nameConversionDic = null)
    {
        var stringBuilder = new StringBuilder();
        writeWithStepCommand(withStepCommand, withBLId: withBLId, stringBuilder: stringBuilder, oldVersion: true, nameConversionDic:nameConversionDic);
        return stringBuilder.ToString();
    }
    /// <summary>
    /// Each primitive ends with "\r\n", and the description is written after all primitives.
    /// </summary>
    public void writeWithStepCommand(bool withStepCommand, bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string,string> nameConversionDic = null)
    {
        foreach (LDrawPrimitive primitive in subPrimitives)
        {
            primitive.writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
            stringBuilder.Append("\r\n");
        }
        if (!String.IsNullOrEmpty(Desc))
        {
            stringBuilder.AppendFormat ("0 " + "STUDIOSTEPDESC" + " {0}\r\n", Desc);
        }
        // withStepCommand false drops only a plain STEP; a rotation is still written, since its
        // ROTSTEP line ends the step when the file is read again.
        if (withStepCommand || stepRotationT != StepRotationType.LDrawStepRotationNone)
        {
            switch (stepRotationT)
            {
                case StepRotationType.LDrawStepRotationNone:
                    stringBuilder.AppendFormat("0 " + "STEP\r\n");
                    break;
                case StepRotationType.LDrawStepRotationRelative:
                    // Angles use three decimals in invariant culture, so 30 is written as
                    // "30.000".
                    stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", rotAngle.x, rotAngle.y, rotAngle.z, "REL");
                    break;
                case StepRotationType.LDrawStepRotationAbsolute:
                    stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", rotAngle.x, rotAngle.y, rotAngle.z, "ABS");
                    break;
                case StepRotationType.LDrawStepRotationAdditive:
                    stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", rotAngle.x, rotAngle.y, rotAngle.z, "ADD");
                    break;
                case StepRotationType.LDrawStepRotationEnd:
                    stringBuilder.AppendFormat("0 {0} {1}\r\n", "ROTSTEP", "END");
                    break;
            }
        }
    }

    public void NotifyChangedSubPrimitive(LDrawPrimitive primitive = null)
    {
        // Lets callers raise the change event after editing primitives directly; null means no
        // single primitive.
        if(onChangedSubPrimitive != null)
        {
            onChangedSubPrimitive(primitive);
        }
    }

    /// <summary>
    /// Calculates the bounds enclosing all parts in the steps of the parent model, from its first step
    /// up to and including this step.
    /// </summary>
    public Bounds CalculateBounds()
    {
        // Starts as a zero-size box at the origin, and ParentModel must be set.
        Bounds bounds = new Bounds();
        foreach (var step in ParentModel.Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                var part = prim as LDrawPart;
                if (part == null)
                {
                    continue;
                }
                var points = part.getBoundsVertices();

                // While the box still has zero size, the first point becomes its center so the
                // origin is not pulled in. Parts whose points all coincide leave the size at zero,
                // so the next part resets the center again.
                if (bounds.size == Vector3.zero)
                {
                    bounds.center = points[0];
                    for (int i = 1; i < points.Length; i++)
                    {
                        bounds.Encapsulate(points[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        bounds.Encapsulate(points[i]);
                    }
                }
            }
            // Stops after this step; if this step is not in ParentModel.Steps, every step is
            // included, and with no parts the zero box at the origin is returned.
            if (step == this)
            {
                break;
            }

        }        
        return bounds;
    }
}
