/*
 * Converts a .lxf or .lxfml part list into LDraw text, and writes camera and brick data from an
 * LDrawFile into XML elements of the same kind. The constructor loads mapping tables from
 * ldraw.xml and ExceptionalLDD.txt in the application data directory, then from each new-parts
 * update folder in sorted order, with later entries replacing earlier ones. convertLxfToLdr reads
 * those tables to pick an LDraw file name and a base matrix for each part, then turns the part's
 * bone matrix into an LDraw position and rotation. writeBricksInfo uses the same transform tables
 * in the other direction. writeCamerasInfo and writeBricksInfo number objects with refIDs kept in
 * dictionary fields that are not cleared between calls.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;
using System;
using UnityEngine;
using Ionic.Zip;
using Script.Supports;
using Script.Services;

public class LDDLDrawConverter
{
    /// <summary>
    /// Progress callback: a status text, the current step and the total. convertLxfToLdr passes (0,
    /// 1) before parsing and then (i, count) after each part.
    /// </summary>
    public delegate void StringLongLongDelegate(string text, long a, long b);
    public const string LDrawMappingFileName = "ldraw.xml";
    /// <summary>
    /// Optional. It is checked for null before each call, so leaving it unset just skips progress
    /// reports.
    /// </summary>
    public StringLongLongDelegate onProgressChanged;

    private static LDDLDrawConverter _instance;
    /// <summary>
    /// Created on first access with NewPartsUpdatePathList.Instance. The constructor loads every
    /// mapping file, so that first access does all the file reading.
    /// </summary>
    public static LDDLDrawConverter Instacne
    {
        get
        {
            if (_instance == null)
            {

                _instance = new LDDLDrawConverter(NewPartsUpdatePathList.Instance);
            }
            return _instance;
        }
    }

    readonly FileSystemService _fileSystemService;
    readonly INewPartsUpdatePathList _newPartsUpdatePathList;

    /// <summary>
    /// This and bricksRefDic map an object to the refID string written to XML. An ID is the
    /// dictionary count at insertion, so IDs start at "0". Nothing here clears these dictionaries,
    /// so IDs keep counting from whatever earlier calls left.
    /// </summary>
    Dictionary<CameraControlInfo, string> cameraRefDic = new Dictionary<CameraControlInfo, string>();
    Dictionary<LDrawPart, string> bricksRefDic = new Dictionary<LDrawPart, string>();

    /// <summary>
    /// loadLdrawXml catches its own exceptions, so construction succeeds even if mapping files are
    /// missing or malformed; the tables are then empty or only partly filled.
    /// </summary>
    public LDDLDrawConverter(INewPartsUpdatePathList newPartsUpdatePathList)
    {
        _fileSystemService = FileSystemService.Instance;
        _newPartsUpdatePathList = newPartsUpdatePathList;

        loadLdrawXml();
    }

    /// <summary>
    /// Lowercased design ID to LDraw file name. Filled by Transformation entries of empty or
    /// from_lego type, and used as the third fallback when picking a part's file name.
    /// </summary>
    public Dictionary<string, string> brickMapFromLDD;
    public Dictionary<KeyValuePair<string, string>, string> decoratedBrickMapFromLDD;
    private Dictionary<string, Assembly> assemplyMapFromLDD;
    /// <summary>
    /// Base matrix keyed by LDraw file name alone. Used when transformaionMapFromLDDToLDraw has no
    /// entry for the exact design ID and file name pair.
    /// </summary>
    public Dictionary<string, Matrix4x4> transformaionMapFromLDD;
    /// <summary>
    /// Base matrix keyed by (design ID, LDraw name). This pair lookup is tried before the name-only
    /// map in both conversion directions.
    /// </summary>
    public Dictionary<KeyValuePair<string, string>, Matrix4x4> transformaionMapFromLDDToLDraw;
    /// <summary>
    /// (design ID, decoration) to LDraw file name. This is the first lookup when a part has a
    /// decoration attribute.
    /// </summary>
    public Dictionary<KeyValuePair<string, string>, string> decorationMapFromLDDToLDraw;
    /// <summary>
    /// The key is the design ID and the secondary material joined by "_". For example, "1234_5"
    /// matches a part with designID 1234 and materials "x,5". The value is the LDraw file name to
    /// use.
    /// </summary>
    public Dictionary<string, string> exceptionalLddToLdrawMappingDic;

    /// <summary>
    /// Only sets the flag. convertLxfToLdr sees it at the start of the next part and returns null.
    /// The flag is reset when a conversion starts, so a Cancel before the call has no effect.
    /// </summary>
    public void Cancel()
    {
        m_isCanceld = true;
    }
    bool m_isCanceld = false;

    public string convertLxfToLdr(string filePath)
    {
        m_isCanceld = false;
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities that the XML refers
        // to.
        xmlDoc.XmlResolver = null;
        // Only these two extensions are handled, and the match is case-sensitive. Any other path
        // returns an empty string rather than null.
        if (filePath.EndsWith(".lxf"))
        {
            // An .lxf is read as a zip and the XML is taken from its IMAGE100.LXFML entry. If the
            // archive cannot be opened, the entry is missing or its XML fails to load, the file
            // itself is loaded as XML.
            bool succeeded = false;
            try
            {
                MemoryStream memStm = new MemoryStream();
                ZipFile zip = new ZipFile(filePath);
                foreach (ZipEntry entry in zip)
                {
                    if (entry.FileName == "IMAGE100.LXFML")
                    {
                        entry.Extract(memStm);
                        try
                        {
                            // The bytes are copied into a fresh stream because Extract leaves
                            // memStm positioned at its end, where a load would find nothing to
                            // read.
                            xmlDoc.Load(new MemoryStream(memStm.ToArray()));
                            succeeded = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
                zip.Dispose();
                memStm.Close();
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex);
            }
            if (!succeeded)
            {
                try
                {
                    // If this load also fails, the error is logged and xmlDoc stays empty, so the
                    // result is just the header with no part lines.
                    xmlDoc.Load(new FileStream(filePath, FileMode.Open));
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
        else if (filePath.EndsWith(".lxfml"))
        {
            try
            {
                // A load failure here is logged without details and also yields header-only
                // output.
                xmlDoc.Load(new FileStream(filePath, FileMode.Open));
            }
            catch
            {
                Debug.Log("exception");
            }
        }
        else
        {
            return "";
        }
        if (onProgressChanged != null)
            onProgressChanged("Parsing lxf...", 0, 1);
        XmlNodeList partsNodeList = xmlDoc.GetElementsByTagName("Part");

        // These are the header lines. Every line of the result, part lines included, ends with CR
        // LF.
        string content = "";
        content += "0 FILE UntitledModel.ldr\r\n0 Untitled Model\r\n0 Name:  UntitledModel\r\n0 Author:  \r\n";
        //append bricks

        int count = partsNodeList.Count;
        try
        {
            for (int i = 0; i < count; i++)
            {
                // Checked once per part, so cancellation takes effect between parts and discards
                // all lines built so far.
                if (m_isCanceld)
                {
                    return null;
                }
                // A missing attribute or a non-numeric material throws inside Part and ends the
                // loop through the catch below.
                Part part = new Part(partsNodeList[i]);
                string legoBrickName;
                // materials[0] is the colour. The optional second entry only selects an
                // ExceptionalLDD mapping and defaults to 0.
                int materialCode = 0, colorCode = part.materials[0];

                int secondaryColorCode = 0;
                if (part.materials.Length > 1)
                    secondaryColorCode = part.materials[1];

                // The file name is chosen in this order: decoration mapping, ExceptionalLDD
                // mapping on design ID and secondary material, the brick map, then the design ID
                // plus ".dat". Each TryGetValue fills legoBrickName when it succeeds.
                if (!string.IsNullOrEmpty(part.decoration) && decorationMapFromLDDToLDraw.TryGetValue(new KeyValuePair<string, string>(part.designID, part.decoration), out legoBrickName))
                {
                    //nothing to do
                }
                else if (exceptionalLddToLdrawMappingDic.TryGetValue(part.designID + "_" + secondaryColorCode, out legoBrickName))
                {
                    //nothing to do
                }
                else
                {
                    if (brickMapFromLDD.ContainsKey(part.designID))
                    {
                        legoBrickName = brickMapFromLDD[part.designID];
                    }
                    else
                    {
                        legoBrickName = part.designID + ".dat";
                    }
                }
                materialCode = 0;
                // A -1 result is logged but still written as the colour code in the line.
                if ((materialCode = ColorLibrary.Instance.GetLDrawColorCodeFromLDDId(colorCode)) == -1)
                {
                    Debug.Log("No mapping Info. for material ID: " + colorCode);
                }

                Matrix4x4 legoBaseTransForm = Matrix4x4.identity;

                // The base matrix comes from the exact (design ID, file name) pair if present,
                // else from the file name alone, else it stays identity. A pair hit also records
                // the design ID on the first PartIdInfoManager entry for that file name.
                if (transformaionMapFromLDDToLDraw.ContainsKey(new KeyValuePair<string, string>(part.designID, legoBrickName)))
                {
                    legoBaseTransForm = transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(part.designID, legoBrickName)];
                    if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(legoBrickName) != null)
                    {
                        PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(legoBrickName).lddItemNo = part.designID;
                    }
                    else
                    {
                        Debug.Log("MissingPart: " + legoBrickName);
                    }
                }
                else if (transformaionMapFromLDD.ContainsKey(legoBrickName))
                {
                    legoBaseTransForm = transformaionMapFromLDD[legoBrickName];
                }

                Matrix4x4 legoTransform = Matrix4x4.identity;
                Matrix4x4 legoReverseTransform = Matrix4x4.identity;
                // lddTransform is the bone matrix from the input, and legoBaseTransForm is the
                // per-part matrix from the mapping tables.
                Matrix4x4 lddTransform = part.bone.transformation;
                Matrix4x4 lddTransformInverse = lddTransform.inverse;

                legoTransform *= legoBaseTransForm;
                legoReverseTransform = legoTransform.inverse;

                // Clearing the translations leaves pure rotations. For a rigid matrix [R t] the
                // inverse is [R^T, -R^T t], so these hold the inverse bone rotation and the
                // inverse base rotation.
                Matrix4x4 lddRotaionTransform = lddTransformInverse;
                lddRotaionTransform.m03 = 0;
                lddRotaionTransform.m13 = 0;
                lddRotaionTransform.m23 = 0;

                Matrix4x4 lddReverseTransform = legoReverseTransform;
                lddReverseTransform.m03 = 0;
                lddReverseTransform.m13 = 0;
                lddReverseTransform.m23 = 0;

                Vector4 legoPoint0 = legoTransform.GetColumn(3);
                Vector4 lddPoint0 = lddTransform.GetColumn(3);

                // coordinateForm negates x. Multiplying by it on both sides negates the x-row and
                // x-column entries other than m00, which gives the written rotation.
                // finalTransform skips that step and is used only to move the base offset.
                Matrix4x4 coordinateForm = Matrix4x4.identity;
                coordinateForm.m00 = -1;
                Matrix4x4 rotationTransform = coordinateForm * lddRotaionTransform * lddReverseTransform * coordinateForm;
                Matrix4x4 finalTransform = lddRotaionTransform * lddReverseTransform;

                // The base offset is rotated by both inverse rotations and subtracted from the
                // bone translation. The difference is scaled by 25, with y and z negated. Example:
                // an identity base and a bone at (1, 2, 3) with no rotation give position (25,
                // -50, -75) and an identity rotation.
                Vector4 movedLegoPoint0 = finalTransform.MultiplyPoint(legoPoint0);
                Vector4 position = new Vector4(((lddPoint0.x - movedLegoPoint0.x) * 25), (-(lddPoint0.y - movedLegoPoint0.y) * 25), -(lddPoint0.z - movedLegoPoint0.z) * 25, 1);

                // The LDraw type-1 line order is colour, x, y, z, then the 3x3 rotation row by
                // row, then the file name. "F6" uses the invariant culture, so the decimal
                // separator is always a dot.
                string line =
                    "1 " + materialCode + " " + position.x.ToString("F6", CultureInfo.InvariantCulture) + " " + position.y.ToString("F6", CultureInfo.InvariantCulture) + " " + position.z.ToString("F6", CultureInfo.InvariantCulture) + " " +
                    rotationTransform.m00.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m01.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m02.ToString("F6", CultureInfo.InvariantCulture)
                    + " " + rotationTransform.m10.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m11.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m12.ToString("F6", CultureInfo.InvariantCulture) + " "
                    + rotationTransform.m20.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m21.ToString("F6", CultureInfo.InvariantCulture) + " " + rotationTransform.m22.ToString("F6", CultureInfo.InvariantCulture) + " " +
                    legoBrickName;

                // Lines follow document order, since GetElementsByTagName returns the Part
                // elements in that order.
                content += line + "\r\n";
                if (onProgressChanged != null)
                    onProgressChanged("Parsing lxf...", i, count);
            }
        }
        catch (Exception ex)
        {
            // Any exception inside the loop is logged and the lines built so far are returned, so
            // a bad part truncates the output instead of failing the call.
            Debug.LogException(ex);
        }

        return content;
    }

    /// <summary>
    /// Existing maps are cleared rather than replaced, so references to them held elsewhere stay
    /// attached to the reloaded data.
    /// </summary>
    void loadLdrawXml()
    {
        if (brickMapFromLDD == null)
        {
            brickMapFromLDD = new Dictionary<string, string>();
        }
        else
        {
            brickMapFromLDD.Clear();
        }
        if (assemplyMapFromLDD == null)
        {
            assemplyMapFromLDD = new Dictionary<string, Assembly>();
        }
        else
        {
            assemplyMapFromLDD.Clear();
        }

        if (transformaionMapFromLDD == null)
        {
            transformaionMapFromLDD = new Dictionary<string, Matrix4x4>();
        }
        else
        {
            transformaionMapFromLDD.Clear();
        }

        if (decorationMapFromLDDToLDraw == null)
        {
            decorationMapFromLDDToLDraw = new Dictionary<KeyValuePair<string, string>, string>();
        }
        else
        {
            decorationMapFromLDDToLDraw.Clear();
        }

        if (transformaionMapFromLDDToLDraw == null)
        {
            transformaionMapFromLDDToLDraw = new Dictionary<KeyValuePair<string, string>, Matrix4x4>();
        }
        else
        {
            transformaionMapFromLDDToLDraw.Clear();
        }

        if (exceptionalLddToLdrawMappingDic == null)
        {
            exceptionalLddToLdrawMappingDic = new Dictionary<string, string>();
        }
        else
        {
            exceptionalLddToLdrawMappingDic.Clear();
        }
        try
        {
            // Only Transformation and Decoration elements are applied here, transformations first.
            // A Decoration entry with the same key therefore overwrites a Transformation matrix.
            var xmlFilePath = StudioPathInfoManager.Instance.ApplicationDataDirectory + LDrawMappingFileName;
            XmlDocument xmlDoc = new XmlDocument();
            var stream = _fileSystemService.GetFileStream(xmlFilePath);
            xmlDoc.Load(stream);
            XmlNodeList brickNodeList = xmlDoc.GetElementsByTagName("Brick");
            XmlNodeList transformationNodeList = xmlDoc.GetElementsByTagName("Transformation");
            XmlNodeList decorationNodeList = xmlDoc.GetElementsByTagName("Decoration");
            XmlNodeList assemblyNodeList = xmlDoc.GetElementsByTagName("Assembly");

            insertTransformMapping(transformationNodeList);
            insertDecorationMapping(decorationNodeList);
            stream.Close();

            // The first line is skipped as a header. Each later line needs at least three
            // tab-separated columns, and a shorter one, such as a blank line, throws and ends all
            // loading through the outer catch. A missing base file ends loading the same way,
            // before any update folder is read.
            var exceptionalLddFilePath = StudioPathInfoManager.Instance.ApplicationDataDirectory + "ExceptionalLDD.txt";
            var exceptionalLdds = File.ReadAllLines(exceptionalLddFilePath);
            for (int i = 1; i < exceptionalLdds.Length; i++)
            {
                var exceptionalLddInfo = exceptionalLdds[i].Split('\t');
                exceptionalLddToLdrawMappingDic[exceptionalLddInfo[0] + "_" + exceptionalLddInfo[1]] = exceptionalLddInfo[2];
            }

            // Update folders are applied in the order GetSortedNewPartsSubFolders returns them.
            // Indexer assignment lets each later folder override keys from the base files and from
            // earlier folders. A folder with neither file is skipped.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                foreach (var newPartFolderName in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    xmlFilePath = Path.Combine(newPartFolderName, LDrawMappingFileName);
                    if (_fileSystemService.FileExists(xmlFilePath))
                    {
                        xmlDoc = new XmlDocument();
                        stream = _fileSystemService.GetFileStream(xmlFilePath);
                        xmlDoc.Load(stream);
                        brickNodeList = xmlDoc.GetElementsByTagName("Brick");
                        transformationNodeList = xmlDoc.GetElementsByTagName("Transformation");
                        decorationNodeList = xmlDoc.GetElementsByTagName("Decoration");
                        assemblyNodeList = xmlDoc.GetElementsByTagName("Assembly");

                        insertTransformMapping(transformationNodeList);
                        insertDecorationMapping(decorationNodeList);
                        stream.Close();
                    }

                    exceptionalLddFilePath = newPartFolderName + Path.DirectorySeparatorChar + "ExceptionalLDD.txt";
                    if (_fileSystemService.FileExists(exceptionalLddFilePath))
                    {
                        exceptionalLdds = File.ReadAllLines(exceptionalLddFilePath);
                        for (int i = 1; i < exceptionalLdds.Length; i++)
                        {
                            var exceptionalLddInfo = exceptionalLdds[i].Split('\t');
                            exceptionalLddToLdrawMappingDic[exceptionalLddInfo[0] + "_" + exceptionalLddInfo[1]] = exceptionalLddInfo[2];
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // One failure stops the rest of loading, and the maps keep whatever was inserted
            // before it.
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// Parses the ldraw and lego attributes of each element as integers. With no catch here, a
    /// missing attribute or non-integer text throws out of the loop.
    /// </summary>
    void insertMaterialMapping(XmlNodeList nodeList)
    {
        for (int i = 0; i < nodeList.Count; i++)
        {
            XmlNode n = nodeList[i];
            if (n.NodeType == XmlNodeType.Element)
            {
                int ldrawCode = int.Parse(n.Attributes.GetNamedItem("ldraw").InnerText);
                int legoCode = int.Parse(n.Attributes.GetNamedItem("lego").InnerText);
            }
        }
    }
    /// <summary>
    /// Keys and values are lowercased, and Add throws on a repeated lego name, uncaught here. The
    /// map keeps the ldraw name as written, while the PartIdInfoManager lookup uses it with ".dat"
    /// appended if missing.
    /// </summary>
    void insertBrickMapping(XmlNodeList nodeList)
    {
        for (int i = 0; i < nodeList.Count; i++)
        {
            XmlNode n = nodeList[i];
            if (n.NodeType == XmlNodeType.Element)
            {
                string ldrawName = n.Attributes.GetNamedItem("ldraw").InnerText.ToLower();
                string legoName = n.Attributes.GetNamedItem("lego").InnerText.ToLower();
                brickMapFromLDD.Add(legoName, ldrawName);

                if (!ldrawName.EndsWith(".dat"))
                {
                    ldrawName += ".dat";
                }
                var info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawName);
                if (info != null)
                {
                    info.lddItemNo = legoName;
                }
            }
        }
    }

    /// <summary>
    /// Each Transformation element needs ldraw, lego, type and the seven numeric attributes. A
    /// missing one or a bad number is caught per element: the element's XML is logged and that
    /// element is skipped.
    /// </summary>
    void insertTransformMapping(XmlNodeList nodeList)
    {
        for (int i = 0; i < nodeList.Count; i++)
        {
            XmlNode n = nodeList[i];
            if (n.NodeType == XmlNodeType.Element)
            {
                try
                {
                    string ldrawName = n.Attributes["ldraw"].Value.ToLower();
                    string legoName = n.Attributes["lego"].Value.ToLower();

                    string type = n.Attributes["type"].Value.ToLower();

                    string tx = n.Attributes.GetNamedItem("tx").InnerText;
                    string ty = n.Attributes.GetNamedItem("ty").InnerText;
                    string tz = n.Attributes.GetNamedItem("tz").InnerText;
                    string ax = n.Attributes.GetNamedItem("ax").InnerText;
                    string ay = n.Attributes.GetNamedItem("ay").InnerText;
                    string az = n.Attributes.GetNamedItem("az").InnerText;
                    string angle = n.Attributes.GetNamedItem("angle").InnerText;

                    // float.Parse uses the invariant culture, so values written with "." are read
                    // the same under any locale.
                    Vector3 position = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                    // angle is read in radians and converted because AngleAxis takes degrees. For
                    // example, angle 1.5708 about (0, 1, 0) is a 90 degree turn around y.
                    Quaternion rotation = Quaternion.AngleAxis(float.Parse(angle, CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));

                    Matrix4x4 stdMatrix = Matrix4x4.TRS(position, rotation, Vector3.one);

                    // type decides what is stored. Empty fills both matrix maps, the brick map and
                    // the design ID on PartIdInfoManager. to_lego only records the design ID.
                    // from_lego fills the pair map and the brick map. Any other type stores
                    // nothing.
                    if (string.IsNullOrEmpty(type))
                    {
                        transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(legoName, ldrawName)] = stdMatrix;
                        transformaionMapFromLDD[ldrawName] = stdMatrix;
                        brickMapFromLDD[legoName] = ldrawName;
                        var info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawName);
                        if (info != null)
                        {
                            info.lddItemNo = legoName;
                        }
                    }
                    else if (type == "to_lego")
                    {
                        var info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawName);
                        if (info != null)
                        {
                            info.lddItemNo = legoName;
                        }
                    }
                    else if (type == "from_lego")
                    {
                        transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(legoName, ldrawName)] = stdMatrix;
                        brickMapFromLDD[legoName] = ldrawName;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.Log(n.OuterXml);
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Works like insertTransformMapping, except that the decoration name map is written before the
    /// numbers are parsed, so an entry with a bad number still maps its name. Here to_lego, unlike
    /// in transformations, also stores matrices in both maps.
    /// </summary>
    void insertDecorationMapping(XmlNodeList nodeList)
    {
        for (int i = 0; i < nodeList.Count; i++)
        {
            XmlNode n = nodeList[i];
            if (n.NodeType == XmlNodeType.Element)
            {
                try
                {
                    string ldrawName = n.Attributes["ldraw"].Value.ToLower();
                    string legoName = n.Attributes["lego"].Value.ToLower();
                    string type = n.Attributes["type"].Value.ToLower();
                    string decoration = n.Attributes["decoration"].Value.ToLower();
                    if (string.IsNullOrEmpty(type) || type == "from_lego")
                    {
                        decorationMapFromLDDToLDraw[new KeyValuePair<string, string>(legoName, decoration)] = ldrawName;
                    }
                    string tx = n.Attributes.GetNamedItem("tx").InnerText;
                    string ty = n.Attributes.GetNamedItem("ty").InnerText;
                    string tz = n.Attributes.GetNamedItem("tz").InnerText;
                    string ax = n.Attributes.GetNamedItem("ax").InnerText;
                    string ay = n.Attributes.GetNamedItem("ay").InnerText;
                    string az = n.Attributes.GetNamedItem("az").InnerText;
                    string angle = n.Attributes.GetNamedItem("angle").InnerText;

                    Vector3 position = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                    Quaternion rotation = Quaternion.AngleAxis(float.Parse(angle, CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));

                    Matrix4x4 stdMatrix = Matrix4x4.TRS(position, rotation, Vector3.one);
                    if (string.IsNullOrEmpty(type) || type == "to_lego")
                    {
                        transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(legoName, ldrawName)] = stdMatrix;
                        transformaionMapFromLDD[ldrawName] = stdMatrix;
                    }
                    else if (type == "from_lego")
                    {
                        transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(legoName, ldrawName)] = stdMatrix;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.Log(n.OuterXml);
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Add throws on a repeated assembly.lego value, and there is no catch here.
    /// </summary>
    void insertAssemplyMapping(XmlNodeList nodeList)
    {
        for (int i = 0; i < nodeList.Count; i++)
        {
            XmlNode n = nodeList[i];
            if (n.NodeType == XmlNodeType.Element)
            {
                Assembly assembly = new Assembly();
                assembly.insert(n);
                assemplyMapFromLDD.Add(assembly.lego, assembly);
            }
        }
    }

    /// <summary>
    /// Returns at once without a current viewport. The current orbit state is saved into cameraInfo
    /// and gets the next refID. The camera of each instruction step that has one follows it.
    /// </summary>
    void writeCamerasInfo(LDrawFile file, XmlDocument xmlDoc, XmlElement parentElement)
    {
        if (ViewportsManager.Instance.CurrentViewport == null)
            return;
        CameraControlInfo cameraInfo = new CameraControlInfo();
        OrbitControl orbitControl = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl;
        orbitControl.exportTo(cameraInfo);
        cameraRefDic.Add(cameraInfo, cameraRefDic.Count + "");
        if (file.InsData != null)
        {
            foreach (var page in file.InsData.PageDataList)
            {
                foreach (var step in page.SlotDataList)
                {
                    if (step.StepItemData != null)
                    {
                        if (step.StepItemData.CameraControlInfo != null)
                        {
                            cameraRefDic.Add(step.StepItemData.CameraControlInfo, cameraRefDic.Count + "");
                        }
                    }
                }
            }
        }

        XmlElement camerasElement = xmlDoc.CreateElement("Cameras");
        parentElement.AppendChild(camerasElement);

        // Each camera is written by applying it to the live orbit control and reading the
        // resulting transform, which moves the view. The saved state is reapplied at the end to
        // put the view back.
        foreach (var pair in cameraRefDic)
        {
            CameraControlInfo info = pair.Key;
            orbitControl.apply(info, false, true);
            Matrix4x4 transforamtion = Matrix4x4.TRS(orbitControl.transform.position, orbitControl.transform.rotation, orbitControl.transform.localScale);
            var cameraElement = xmlDoc.CreateElement("Camera");
            camerasElement.AppendChild(cameraElement);
            cameraElement.SetAttribute("refID", pair.Value);

            cameraElement.SetAttribute("fieldOfView", "24.678173065");
            cameraElement.SetAttribute("orthographic", info.isOrthographicMode ? "true" : "false");
            cameraElement.SetAttribute("distance", info.zoomDistance + "");

            // Twelve values: the rotation row by row, then the translation m03, m13, m23.
            // writeBricksInfo writes bones in the same layout.
            cameraElement.SetAttribute("transformation", string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", transforamtion.m00, transforamtion.m01, transforamtion.m02, transforamtion.m10, transforamtion.m11, transforamtion.m12, transforamtion.m20, transforamtion.m21, transforamtion.m22, transforamtion.m03, transforamtion.m13, transforamtion.m23));
        }
        orbitControl.apply(cameraInfo, false, true);
    }

    /// <summary>
    /// Flattens the model tree. User-level submodels are recursed into with their transform
    /// composed onto the parent's. Every other part's composed transform is set on a copy, and an
    /// LDrawPart built from that copy is added. Example: a part at A inside a submodel placed at B
    /// gets B * A.
    /// </summary>
    void collectParts(List<LDrawPart> partList, LDrawModel model, Matrix4x4 parentTransform)
    {

        foreach (LDrawPart part in model.SubLDrawPartsList)
        {
            if (part.Model.IsUserLevelSubModel)
            {
                collectParts(partList, part.Model, parentTransform * part.TransformMatrix);
            }
            else
            {
                var newPart = new LDrawPart(part, false, null, true);
                newPart.TransformMatrix = (parentTransform * part.TransformMatrix);
                partList.Add(new LDrawPart(newPart, false, null, true));
            }
        }

    }
    /// <summary>
    /// Bricks come only from the first submodel, flattened through collectParts. Each brick gets a
    /// refID from bricksRefDic's count.
    /// </summary>
    void writeBricksInfo(LDrawFile file, XmlDocument xmlDoc, XmlElement parentElement)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        collectParts(partList, file.SubModels[0], Matrix4x4.identity);

        foreach (LDrawPart part in partList)
        {
            if (!part.Model.IsUserLevelSubModel)
                bricksRefDic.Add(part, bricksRefDic.Count + "");
        }

        XmlElement bricksElement = xmlDoc.CreateElement("Bricks");
        parentElement.AppendChild(bricksElement);
        bricksElement.SetAttribute("cameraRef", "1");
        foreach (var pair in bricksRefDic)
        {
            LDrawPart part = pair.Key;
            PartInfo partInfo = part.Model.PartInfo;
            // A part without PartInfo gets an empty PartInfo, so its Brick element's designID
            // comes out empty.
            if (partInfo == null)
                partInfo = new PartInfo();

            var brickElement = xmlDoc.CreateElement("Brick");
            bricksElement.AppendChild(brickElement);
            brickElement.SetAttribute("refID", pair.Value);
            brickElement.SetAttribute("ldrawID", part.PartName ?? "");
            brickElement.SetAttribute("designID", partInfo.lddItemNo ?? "");

            var elementInfo = PartIdInfoManager.Instance.getElementInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode));
            brickElement.SetAttribute("itemNos", elementInfo == null ? "" : elementInfo.elementId ?? "");

            var partElement = xmlDoc.CreateElement("Part");
            brickElement.AppendChild(partElement);
            partElement.SetAttribute("refID", pair.Value);
            partElement.SetAttribute("designID", partInfo.lddItemNo);
            partElement.SetAttribute("partType", "rigid");
            // Written as the mapped colour code followed by a fixed second value of 0.
            partElement.SetAttribute("materials", $"{ColorLibrary.Instance.GetStudioColorForLDrawCode(part.ColorCode).LDDColorCode},0");

            Matrix4x4 boneTransforamtion = part.TransformMatrix;

            // Negating m02, m12, m20, m21 and m23 equals conjugating by a z-axis flip. It mirrors
            // rotation and translation along z and leaves m22 unchanged.
            boneTransforamtion.m23 *= -1;
            boneTransforamtion.m02 *= -1;
            boneTransforamtion.m12 *= -1;
            boneTransforamtion.m20 *= -1;
            boneTransforamtion.m21 *= -1;

            Matrix4x4 legoBaseTransForm = Matrix4x4.identity;
            // The base matrix lookup matches convertLxfToLdr: the exact (design ID, part name)
            // pair, then the part name alone, else identity.
            if (transformaionMapFromLDDToLDraw.ContainsKey(new KeyValuePair<string, string>(partInfo.lddItemNo, part.PartName)))
            {
                legoBaseTransForm = transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(partInfo.lddItemNo, part.PartName)];
            }
            else if (transformaionMapFromLDD.ContainsKey(part.PartName))
            {
                legoBaseTransForm = transformaionMapFromLDD[part.PartName];
            }

            Matrix4x4 legoTransform = Matrix4x4.identity;
            Matrix4x4 legoReverseTransform = Matrix4x4.identity;
            Matrix4x4 lddTransform = boneTransforamtion;

            legoTransform *= legoBaseTransForm;
            legoReverseTransform = legoTransform.inverse;

            Matrix4x4 legoRotationTransform = legoTransform;
            legoRotationTransform.m03 = 0;
            legoRotationTransform.m13 = 0;
            legoRotationTransform.m23 = 0;

            Vector4 legoPoint0 = legoTransform.GetColumn(3);

            Matrix4x4 lddRotaionTransform = lddTransform;
            lddRotaionTransform.m03 = 0;
            lddRotaionTransform.m13 = 0;
            lddRotaionTransform.m23 = 0;

            Matrix4x4 lddReverseTransform = legoReverseTransform;
            lddReverseTransform.m03 = 0;
            lddReverseTransform.m13 = 0;
            lddReverseTransform.m23 = 0;

            // coordinateForm negates x and is its own inverse. combinedRotation is the mirrored
            // bone rotation conjugated by it, times the base rotation. Its inverse is written as
            // the rotation, and combinedRotation times the inverse base rotation moves the base
            // offset.
            Matrix4x4 coordinateForm = Matrix4x4.identity;
            coordinateForm.m00 = -1;
            Matrix4x4 coordinateFormInverse = coordinateForm.inverse;
            Matrix4x4 combinedRotation = coordinateFormInverse * lddRotaionTransform * coordinateFormInverse * legoRotationTransform;
            combinedRotation.m03 = 0;
            combinedRotation.m13 = 0;
            combinedRotation.m23 = 0;
            Matrix4x4 rotationTransform = combinedRotation.inverse;
            Matrix4x4 finalTransform = combinedRotation * lddReverseTransform;
            Vector4 movedLegoPoint0 = finalTransform.MultiplyPoint(legoPoint0);

            // The bone translation is divided by 25 with y and z negated, then the moved base
            // offset is added. Example: an identity base and a part at (25, -50, 75) with no
            // rotation give (1, 2, 3), because m23 was already negated above, and an identity
            // rotation.
            Vector3 thePosition = new Vector3(boneTransforamtion.m03 / 25, (-boneTransforamtion.m13 / 25), (-boneTransforamtion.m23 / 25)) + (Vector3)movedLegoPoint0;

            var boneElement = xmlDoc.CreateElement("Bone");
            partElement.AppendChild(boneElement);
            boneElement.SetAttribute("refID", pair.Value);

            boneElement.SetAttribute("transformation", string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}",
                rotationTransform.m00, rotationTransform.m01, rotationTransform.m02, rotationTransform.m10, rotationTransform.m11, rotationTransform.m12, rotationTransform.m20, rotationTransform.m21, rotationTransform.m22,
                thePosition.x, thePosition.y, thePosition.z));
        }
    }
    /// <summary>
    /// Appends an empty RigidSystems element, as the next two methods do for their elements. Its
    /// position among the parent's children depends on when it is called relative to the other
    /// write methods.
    /// </summary>
    void writeRigidSystems(LDrawFile file, XmlDocument xmlDoc, XmlElement parentElement)
    {
        XmlElement bricksElement = xmlDoc.CreateElement("RigidSystems");
        parentElement.AppendChild(bricksElement);
    }
    void writeGroupSystems(LDrawFile file, XmlDocument xmlDoc, XmlElement parentElement)
    {
        XmlElement bricksElement = xmlDoc.CreateElement("GroupSystems");
        parentElement.AppendChild(bricksElement);

    }
    void writeBuildingInstruction(LDrawFile file, XmlDocument xmlDoc, XmlElement parentElement)
    {
        XmlElement buildingInstructionElement = xmlDoc.CreateElement("BuildingInstruction");
        parentElement.AppendChild(buildingInstructionElement);

    }
}
