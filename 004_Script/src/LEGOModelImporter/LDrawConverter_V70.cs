/*
 * Converts a loaded LDraw file into an LXFML 7.0 XmlDocument. ConvertLDrawToLXFML first resets all
 * per-run state. It then rebuilds the part mapping dictionaries from the mapping XML and walks the
 * main model's steps recursively. That walk turns each visible part into Brick and Part records
 * keyed by serialized step, and collects step groups, bag groups and camera infos. Output methods
 * then walk the same step tree again to write Cameras, Bricks, group systems, the design
 * configuration and the building-instruction steps. Brick output assigns the refIds that group and
 * step output read. Part names left unmapped during parsing are reported afterwards through
 * GetErrors and GetMissingPartsInfoFromLastConversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Infohazard.Core;
using Studio.Common;
using UnityEngine;
using Script.UI_Script.Exporter;

namespace LEGOModelImporter
{ 
    /// <summary>
    /// All conversion state lives in instance fields that Clear resets at the start of
    /// ConvertLDrawToLXFML. The reporting methods therefore describe the most recent conversion run
    /// on this instance.
    /// </summary>
    public class LDrawConverter_V70 : ILDrawConverter
    {
        /// <summary>
        /// Matches the versionMajor 7 and versionMinor 0 attributes written on the root LXFML
        /// element.
        /// </summary>
        public LXFMLVersion LXFMLVersion => LXFMLVersion.Version7_0;
        
        /// <summary>
        /// File name looked up under the application's data folder and in each new-parts update
        /// folder; see LoadMappingFile for which copy wins.
        /// </summary>
        private const string LXFMLMappingFileName = "ldraw_lxfv56.xml";

        //temp object for parsing LDraw file's content and generating LXFML
        private class Brick
        {
            /// <summary>
            /// Set only when the brick's XML element is written in OutputBrickLXFML; group and step
            /// output read it afterwards, so they must run after brick output.
            /// </summary>
            public int refId;
            /// <summary>
            /// LEGO design id from the mapping, or the LDraw file id without ".dat" when no mapping
            /// was found; sub model bricks leave it unset.
            /// </summary>
            public string designID;
            /// <summary>
            /// Source part; output code reads its Model flags to decide whether this brick stands
            /// for a nested sub model that needs recursion.
            /// </summary>
            public LDrawPart ldrawPart;
            /// <summary>
            /// One entry per LXFML Part; parsing drops non-sub-model bricks whose list stays empty
            /// because no part could be mapped.
            /// </summary>
            public List<Part> parts = new List<Part>();
            /// <summary>
            /// Set only for sub model bricks: the part's LDraw matrix converted to LEGO space,
            /// later combined with the parent's transformation during brick output.
            /// </summary>
            public Matrix4x4 subModelPartTransform;//for sub model
        }

        private class Part
        {
            public int refId;
            public string designID;
            
            /// <summary>
            /// Either "colour:0" or a comma-separated list of colon-separated slots, built by one
            /// of the GetMaterialIDString overloads.
            /// </summary>
            public string materialID;
            /// <summary>
            /// Empty, or the mapped decoration value followed by ":" and the material string;
            /// written only when non-empty.
            /// </summary>
            public string decoration;
            /// <summary>
            /// A single bone marks a rigid part; more than one makes brick output write partType
            /// "flex".
            /// </summary>
            public Bone[] bones;
        }

        private class Bone
        {
            public int refId;
            /// <summary>
            /// LEGO-space transform relative to the enclosing sub model; brick output
            /// pre-multiplies the accumulated sub model transformation before writing it.
            /// </summary>
            public Matrix4x4 transformation;
        }

        private class SubModelReference
        {
            public Matrix4x4 transformation;
            public string name;
            public int referenceNumber;
        }

        private class SubModel
        {
            public int refId;
            public string name;
            public LDrawModel ldrawModel;

            public List<Brick> bricks = new List<Brick>();
            public List<SubModelReference> subModelReferences = new List<SubModelReference>();
        }

        private class Step
        {
            public int refId;
            public string name;
            public CameraControlInfo cameraControlInfo;
            public List<Brick> bricks = new List<Brick>();
            public List<SubModel> subModels = new List<SubModel>();
        }

        private class Group
        {
            /// <summary>
            /// Group ids come from one counter shared by bag groups and step groups, so the two
            /// group systems never reuse a refID within a run.
            /// </summary>
            public int refId;
            public string name;
            /// <summary>
            /// For step groups this is the same list instance registered for the step in
            /// _serializedStepToBricksDic, so bricks added to the step later also show up in the
            /// group.
            /// </summary>
            public List<Brick> bricks = new List<Brick>();
            /// <summary>
            /// Holds the step groups of sub models parsed beneath this step, which makes the
            /// written group hierarchy follow the sub model nesting.
            /// </summary>
            public List<Group> subGroups = new List<Group>();
        }

        private readonly Script.Supports.IColorLibrary _colorLibrary;
        private readonly LocalRepository _localRepository;
        private readonly Script.Supports.INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly Script.Services.IFileSystemService _fileSystemService;
        /// <summary>
        /// Root folder under which the base mapping file is read from the "data" subfolder.
        /// </summary>
        private readonly string _appFolderPath;
        
        
        /// <summary>
        /// Stores the injected services; only the path string is read out of the directory object,
        /// at construction time.
        /// </summary>
        public LDrawConverter_V70(
            Script.Supports.IColorLibrary colorLibrary,
            LocalRepository localRepository,
            Script.Supports.INewPartsUpdatePathList newPartsUpdatePathList,
            Script.Services.IFileSystemService fileSystemService,
            Script.Supports.StudioPath.AppDirectory appDirectoryPath)
        {
            _colorLibrary = colorLibrary;
            _localRepository = localRepository;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _appFolderPath = appDirectoryPath.Path;
        }

        /// <summary>
        /// Chooses the mapping file path and parses it into an XmlDocument. File.ReadAllText throws
        /// if the chosen path does not exist, and LoadXml throws on malformed XML; neither is
        /// caught here.
        /// </summary>
        System.Xml.XmlDocument LoadMappingFile()
        {
            // Start with base mapping file
            string mappingFilePath = Path.Combine(_appFolderPath, "data/" + LXFMLMappingFileName);
// Check for updated mapping file (prefer newest updates)
if (_newPartsUpdatePathList.HasUpdatesDirectory)
{
    // Each folder in the returned order that holds the file replaces the previous choice, so the
    // last such folder in that order wins. When no folder has the file, the base path stays.
    foreach (string dataPath in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
    {
        string updatedMappingFilePath = Path.Combine(dataPath, LXFMLMappingFileName);
        if (_fileSystemService.FileExists(updatedMappingFilePath))
        {
            mappingFilePath = updatedMappingFilePath; // Always use the newest
        }
    }
}
            string rawString = File.ReadAllText(mappingFilePath);
            System.Xml.XmlDocument saveBuildingXml = new System.Xml.XmlDocument();
            // With a null resolver, LoadXml does not fetch external DTDs or entities referenced by
            // the mapping document.
            saveBuildingXml.XmlResolver = null;
            saveBuildingXml.LoadXml(rawString);
            return saveBuildingXml;
        }
        
        /// <summary>
        /// Rebuilds every mapping dictionary from the root's direct children named Brick,
        /// Transformation, Assembly and Decoration, processed in that order. Each node's type
        /// attribute is lower-cased: "from_lego" nodes are skipped and "to_lego" becomes the empty
        /// key that the lookups use as a generic fallback. Any other value is kept as a key and
        /// matched against colour codes or material categories. Decoration handling reads base-mold
        /// matrices and material layouts stored by the Transformation pass, so that pass must come
        /// first.
        /// </summary>
        private void LoadAndBuildLDrawToLDDMap()
        {
            Debug.Log("BuildLDrawBrickToLEGOBrickMap");
            // 讀取檔案
            System.Xml.XmlElement saveBuildElement = LoadMappingFile().DocumentElement;
            
            // Outer key is the node type (a colour code, a lower-cased category, or empty for
            // generic); inner key is the LDraw file name; value is the LEGO design id.
            _ldrawBrickToLEGOBrickDic = new Dictionary<string, Dictionary<string, string>>();

            XmlNodeList brickNodes = saveBuildElement.SelectNodes("Brick");
            foreach (XmlNode brickNode in brickNodes)
            {
                // A node without a type, ldraw or lego attribute makes the attribute indexer
                // return null, so reading Value throws and aborts the whole load.
                string brickType = brickNode.Attributes["type"].Value.ToLower();
                string ldrawPartName = brickNode.Attributes["ldraw"].Value;

                if (brickType == "from_lego")
                {
                    continue;
                }
                else if (brickType == "to_lego")
                {
                    brickType = "";
                }

                Dictionary<string, string> ldrawBrickToLEGOBrickSubDic;
                // A duplicate Brick mapping only logs a warning; the assignment further down still
                // replaces the earlier design id.
                if (_ldrawBrickToLEGOBrickDic.TryGetValue(brickType, out ldrawBrickToLEGOBrickSubDic))
                {
                    if (ldrawBrickToLEGOBrickSubDic.ContainsKey(ldrawPartName))
                    {
                        Debug.LogWarning("Duplicated brick mapping");
                    }
                }
                
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(brickType, out ldrawBrickToLEGOBrickSubDic))
                {
                    ldrawBrickToLEGOBrickSubDic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[brickType] = ldrawBrickToLEGOBrickSubDic;
                }
                ldrawBrickToLEGOBrickSubDic[ldrawPartName] = brickNode.Attributes["lego"].Value;
            }

            // 取得 transformation的對應檔
            _ldrawBrickToTransformationDic = new Dictionary<string, Dictionary<string, Matrix4x4>>();


            _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic = new Dictionary<string, List<string[]>>();
            
            _ldrawToAssemblyInfoDic = new Dictionary<string, List<AssemblyPart>>();
            _ldrawToLDDAssemblyChildNodesInfoDic = new Dictionary<string, XmlNodeList>();
            
            _ldrawBrickToLEGOFlexibleBrickDic = new Dictionary<string, Vector3[]>();
            // Transformation nodes add entries to four tables: design id, placement matrix,
            // optional multi-colour material layout and optional flexible bone lengths.
            XmlNodeList transformationNodes = saveBuildElement.SelectNodes("Transformation");
            foreach (XmlNode transformationNode in transformationNodes)
            {
                string transformationType = transformationNode.Attributes["type"].Value.ToLower();
                

                if (transformationType == "from_lego")
                {
                    continue;

                }
                else if (transformationType == "to_lego")
                {
                    transformationType = "";
                }

                string ldrawPartName = transformationNode.Attributes["ldraw"].Value;

                // The lego attribute here also goes into the design-id table and overwrites any
                // Brick entry with the same type and file name.
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(transformationType, out var bricLEGODicTmp))
                {
                    bricLEGODicTmp = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[transformationType] = bricLEGODicTmp;
                }
                bricLEGODicTmp[ldrawPartName] = transformationNode.Attributes["lego"].Value; //for getting matertial later
                
                // Builds translation from tx, ty, tz and rotation from the axis ax, ay, az and the
                // angle attribute, which is read as radians and turned into degrees for AngleAxis.
                // For example, an angle of 1.5708 rotates about 90 degrees. Scale is always one.
                var matrix = Matrix4x4.TRS(
                    new Vector3(float.Parse(transformationNode.Attributes["tx"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ty"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["tz"].Value, System.Globalization.CultureInfo.InvariantCulture)), //position
                    Quaternion.AngleAxis(float.Parse(transformationNode.Attributes["angle"].Value, System.Globalization.CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(transformationNode.Attributes["ax"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ay"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["az"].Value, System.Globalization.CultureInfo.InvariantCulture))), //rotation
                    Vector3.one
                );

                Dictionary<string, Matrix4x4> ldrawBrickToTransformationDicSub;
                if (!_ldrawBrickToTransformationDic.TryGetValue(transformationType, out ldrawBrickToTransformationDicSub))
                {
                    ldrawBrickToTransformationDicSub = new Dictionary<string, Matrix4x4>();
                    _ldrawBrickToTransformationDic[transformationType] = ldrawBrickToTransformationDicSub;
                }

                // The first matrix for a type and file name is kept; later Transformation nodes
                // for the same key are ignored without a warning.
                if (!ldrawBrickToTransformationDicSub.ContainsKey(ldrawPartName))
                {
                    ldrawBrickToTransformationDicSub.Add(ldrawPartName, matrix);
                }

                // Splits the layout into slots, so "1:0,:0" becomes [["1","0"],["","0"]]. Empty
                // fields are filled later with the part's resolved colour. The table is keyed by
                // file name only, so the last node with materials wins whatever its type.
                if (transformationNode.Attributes["materials"] != null)
                {
                    var materialsStr = transformationNode.Attributes["materials"].Value;
                    
                    List<string[]> materials = new List<string[]>();
                    var materialStrs = materialsStr.Split(',');
                    foreach (var material in materialStrs)
                    {
                        materials.Add(material.Split(':'));
                    }

                    _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[ldrawPartName] = materials;
                    
                }

                if (transformationNode.Attributes["bones"] != null)
                {
                    var bonesStr = transformationNode.Attributes["bones"].Value;
                    // Two formats are accepted. "count:axis:first,middle,last" gives count vectors
                    // where the first uses length 0, every middle one length 1 and the last length
                    // 2. "axis:l0,l1,..." gives one vector per listed length. The axis is a
                    // Vector3 index, so 0, 1 and 2 pick x, y and z.
                    var boneStrs = bonesStr.Split(':');
                    Vector3[] lenFormulasOfBones = null;
                    if (boneStrs.Length == 3)
                    {
                        // Traced example: "4:0:1,2,3" gives (1,0,0), (2,0,0), (2,0,0), (3,0,0).
                        // With a count of 1 the last assignment overwrites the first element.
                        var numOfBone = int.Parse(boneStrs[0]);
                        var axis = int.Parse(boneStrs[1]);
                        var bonesLenStr = boneStrs[2].Split(',');
                        
                        lenFormulasOfBones = new Vector3[numOfBone];
                        lenFormulasOfBones[0] = Vector3.zero;
                        // The array element is a struct variable, so the indexer writes the
                        // component in place within the array.
                        lenFormulasOfBones[0][axis] = float.Parse(bonesLenStr[0], System.Globalization.CultureInfo.InvariantCulture);
                        for (int i = 1; i < numOfBone - 1; i++)
                        {
                            lenFormulasOfBones[i] = Vector3.zero;
                            lenFormulasOfBones[i][axis] = float.Parse(bonesLenStr[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        lenFormulasOfBones[numOfBone - 1] = Vector3.zero;
                        lenFormulasOfBones[numOfBone - 1][axis] = float.Parse(bonesLenStr[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        var axis = int.Parse(boneStrs[0]);
                        var bonesLenStr = boneStrs[1].Split(',');
                        
                        lenFormulasOfBones = new Vector3[bonesLenStr.Length];
                        for (int i = 0; i < bonesLenStr.Length; i++)
                        {
                            lenFormulasOfBones[i] = Vector3.zero;
                            lenFormulasOfBones[i][axis] = float.Parse(bonesLenStr[i], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }

                    // AddPartToBrick later creates one more bone than this array has elements and
                    // uses these vectors as cumulative offsets between bones.
                    _ldrawBrickToLEGOFlexibleBrickDic[ldrawPartName] = lenFormulasOfBones;
                    
                }
                
            }
            
            // Assembly nodes register a file name as an assembly and keep its child nodes. Each
            // child supplies a designID, a materials string and a first child with a
            // transformation attribute for the XML overload of AddPartToBrick.
            XmlNodeList assemblyNodes = saveBuildElement.SelectNodes("Assembly");
            foreach (XmlNode assemblyNode in assemblyNodes)
            {
                string assemblyType = assemblyNode.Attributes["type"].Value.ToLower();
                
                if (assemblyType == "from_lego")
                {
                    continue;

                }
                else if (assemblyType == "to_lego")
                {
                    assemblyType = "";
                }
                
                string ldrawPartName = assemblyNode.Attributes["ldraw"].Value;
                
                // The value stays null; parsing only tests whether the key is present.
                _ldrawToAssemblyInfoDic[ldrawPartName] = null;
                if (assemblyNode.ChildNodes.Count > 0)
                {
                    _ldrawToLDDAssemblyChildNodesInfoDic[ldrawPartName] = assemblyNode.ChildNodes;
                }
                
                Dictionary<string, string> ldrawBrickToLEGOBrickSubDic;
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(assemblyType, out ldrawBrickToLEGOBrickSubDic))
                {
                    ldrawBrickToLEGOBrickSubDic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[assemblyType] = ldrawBrickToLEGOBrickSubDic;
                }

                // An existing design id from a Brick or Transformation node takes precedence over
                // the assembly's lego attribute.
                if (!ldrawBrickToLEGOBrickSubDic.ContainsKey(ldrawPartName))
                {
                    ldrawBrickToLEGOBrickSubDic[ldrawPartName] = assemblyNode.Attributes["lego"].Value;
                }
            }

            // Decoration nodes map a file to a pair of (LEGO design id, decoration value). They
            // also provide a placement matrix and material layout, taken from the node itself or
            // borrowed from the part's base mold.
            _ldrawBrickToLEGODecorationBrickDic = new Dictionary<string, Dictionary<string, KeyValuePair<string, string>>>();
            XmlNodeList decoNodes = saveBuildElement.SelectNodes("Decoration");
            foreach (XmlNode decoNode in decoNodes)
            {
                string decoType = decoNode.Attributes["type"].Value.ToLower();

                if (decoType == "from_lego")
                {
                    continue;
                    
                }
                else if (decoType == "to_lego")
                {
                    decoType = "";
                }
                
                string ldrawPartName = decoNode.Attributes["ldraw"].Value;
                
                Dictionary<string, string> ldrawBrickToLEGOBrickSubDic;
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(decoType, out ldrawBrickToLEGOBrickSubDic))
                {
                    ldrawBrickToLEGOBrickSubDic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[decoType] = ldrawBrickToLEGOBrickSubDic;
                }
                
                // The design-id table is overwritten here, unlike the Assembly pass, which keeps
                // an existing entry.
                ldrawBrickToLEGOBrickSubDic[ldrawPartName] = decoNode.Attributes["lego"].Value;

                var matrix = Matrix4x4.identity;
               
                //deprecated
                if (decoNode.Attributes["tx"] != null)
                {
                    matrix = Matrix4x4.TRS(
                        new Vector3(float.Parse(decoNode.Attributes["tx"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(decoNode.Attributes["ty"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(decoNode.Attributes["tz"].Value, System.Globalization.CultureInfo.InvariantCulture)), //position
                        Quaternion.AngleAxis(float.Parse(decoNode.Attributes["angle"].Value, System.Globalization.CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(decoNode.Attributes["ax"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(decoNode.Attributes["ay"].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(decoNode.Attributes["az"].Value, System.Globalization.CultureInfo.InvariantCulture))), //rotation
                        Vector3.one
                    );    
                }
                else
                {
                    // Without explicit coordinates, the placement matrix is borrowed from the
                    // generic entry of the base mold's file id. When either lookup fails, a
                    // warning is logged and the matrix stays identity.
                    PartInfo assemblyPartInfo = PartIdInfoManager.Instance.GetBaseInfoFromLDraw(ldrawPartName);
                    if (assemblyPartInfo == null)
                    {
                        Debug.LogWarning("No base Mold info: " + ldrawPartName);
                    }
                    else
                    {
                        var ldrawItemId = assemblyPartInfo.ldrawItemNo;
                        Dictionary<string, Matrix4x4> ldrawBrickToTransformationDicSub = null;
                        // Only the empty-type table is searched, so a base mold transform stored
                        // under a colour or category key is not found here.
                        if (!_ldrawBrickToTransformationDic.TryGetValue("", out ldrawBrickToTransformationDicSub) || !ldrawBrickToTransformationDicSub.ContainsKey(ldrawItemId))
                        {
                            Debug.LogWarning("No transform for base Mold: " + ldrawItemId);
                        }
                        else
                        {
                            matrix = ldrawBrickToTransformationDicSub[ldrawItemId];
                        }
                    }
                    
                }
                
                Dictionary<string, Matrix4x4> ldrawBrickToTransformationDicSub2;
                if (!_ldrawBrickToTransformationDic.TryGetValue(decoType, out ldrawBrickToTransformationDicSub2))
                {
                    ldrawBrickToTransformationDicSub2 = new Dictionary<string, Matrix4x4>();
                    _ldrawBrickToTransformationDic[decoType] = ldrawBrickToTransformationDicSub2;
                }

                // The first matrix is kept. A second one for the same key is compared element by
                // element with Mathf.Approximately and only logged when any of the 16 entries
                // differs.
                if (!ldrawBrickToTransformationDicSub2.ContainsKey(ldrawPartName))
                {
                    ldrawBrickToTransformationDicSub2.Add(ldrawPartName, matrix);
                }
                else
                {
                    var matrixAnother = ldrawBrickToTransformationDicSub2[ldrawPartName];
                    if (!Mathf.Approximately(matrixAnother.m00, matrix.m00) ||
                        !Mathf.Approximately(matrixAnother.m10, matrix.m10) ||
                        !Mathf.Approximately(matrixAnother.m20, matrix.m20) ||
                        !Mathf.Approximately(matrixAnother.m30, matrix.m30) ||
                        !Mathf.Approximately(matrixAnother.m01, matrix.m01) ||
                        !Mathf.Approximately(matrixAnother.m11, matrix.m11) ||
                        !Mathf.Approximately(matrixAnother.m21, matrix.m21) ||
                        !Mathf.Approximately(matrixAnother.m31, matrix.m31) ||
                        !Mathf.Approximately(matrixAnother.m02, matrix.m02) ||
                        !Mathf.Approximately(matrixAnother.m12, matrix.m12) ||
                        !Mathf.Approximately(matrixAnother.m22, matrix.m22) ||
                        !Mathf.Approximately(matrixAnother.m32, matrix.m32) ||
                        !Mathf.Approximately(matrixAnother.m03, matrix.m03) ||
                        !Mathf.Approximately(matrixAnother.m13, matrix.m13) ||
                        !Mathf.Approximately(matrixAnother.m23, matrix.m23) ||
                        !Mathf.Approximately(matrixAnother.m33, matrix.m33))
                    {
                        Debug.LogWarning("Duplicated transformation");
                    }
                }

                // An explicit materials attribute wins. Otherwise the base mold's layout is reused
                // when the Transformation pass stored one under the base mold's file id.
                if (decoNode.Attributes["materials"] != null)
                {
                    var materialsStr = decoNode.Attributes["materials"].Value;
                    
                    List<string[]> materials = new List<string[]>();
                    var materialStrs = materialsStr.Split(',');
                    foreach (var material in materialStrs)
                    {
                        materials.Add(material.Split(':'));
                    }
                    _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[ldrawPartName] = materials;
                    
                }
                else
                {
                    PartInfo decoPartInfo = PartIdInfoManager.Instance.GetBaseInfoFromLDraw(ldrawPartName);
                    if (decoPartInfo != null)
                    {
                        var decoPartItemId = decoPartInfo.ldrawItemNo;
                        if (_ldrawBrickToLEGOBrickMultiColorPartMaterialsDic.ContainsKey(decoPartItemId))
                        {
                            _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[ldrawPartName] = _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[decoPartItemId];
                        }
                    }
                    
                }
                
                Dictionary<string, KeyValuePair<string,string>> legoDecoDic;
      
                // TryGetValue leaves legoDecoDic null when this type has no table yet, and the
                // following null check relies on that to create it.
                if(_ldrawBrickToLEGODecorationBrickDic.TryGetValue(decoType, out legoDecoDic) && legoDecoDic.ContainsKey(ldrawPartName))
                {
                    Debug.LogWarning("Duplicated decoration mapping info.: "+ ldrawPartName);
                }
                if (legoDecoDic == null)
                {
                    legoDecoDic = new Dictionary<string, KeyValuePair<string, string>>();
                    _ldrawBrickToLEGODecorationBrickDic[decoType] = legoDecoDic;
                }
                // Requires a decoration attribute. The pair's key later replaces the part's design
                // id and its value starts the Part decoration string.
                legoDecoDic[ldrawPartName] = new KeyValuePair<string, string>(decoNode.Attributes["lego"].Value, decoNode.Attributes["decoration"].Value);
            }
        }

        /// <summary>
        /// Group ids start at 1 while brick, part, bone, step and sub-build ids start at 0. New
        /// list instances replace the old ones, so lists returned earlier by GetErrors keep their
        /// contents. duplicatedWarningCheck and uuidToFlexDataDic are not touched here and carry
        /// over between conversions.
        /// </summary>
        private void Clear()
        {
            _currentGroupRefId = 1;
            _currentBrickRefId = 0;
            _currentPartRefId = 0;
            _currentBoneRefId = 0;
            _currentStepRefId = 0;
            _currentSubBuildRefId = 0;
            
            _serializedStepToBricksDic = new Dictionary<Ins_SerializedLDrawStep, List<Brick>>();
            _serializedStepToFlattenCameraInfo = new Dictionary<Ins_SerializedLDrawStep, CameraControlInfo>();
            _cameraInfoList = new List<CameraControlInfo>();
            _brickGroups = new List<Group>();
            _brickGroupsForBag = new List<Group>();
            _bagsDic = new Dictionary<string, Group>();
            
            _missingAssemblies = new List<string>();
            _missingDecorations = new List<string>();
            _missingStickers = new List<string>();
            _missingMaterials = new List<string>();
            _legacyMaterials = new List<string>();
            _nonExistingParts = new List<string>();
            _changedParts = new List<string>();
            _legacyParts = new List<string>();
            _missingParts = new List<string>();
            
            duplicationCheck.Clear();
        }

        /// <summary>
        /// Order matters: state reset, part info reload, mapping load, then parsing, which fills
        /// every dictionary the output reads. Cameras are written first, and Bricks must come
        /// before the group systems and Steps because writing bricks assigns the refIds those
        /// sections reference. SubModels[0] is treated as the main model, so an empty SubModels
        /// list throws.
        /// </summary>
        public XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name)
        {
            //update cache for part id info
            Clear();
            PartIdInfoManager.Instance.loadElementInfo(null, true, false);
            LoadAndBuildLDrawToLDDMap();
            
            ParseLDrawFile(ldrawfile);
        
            XmlDocument doc = new XmlDocument();
            doc.CreateXmlDeclaration("1.0", "UTF-8", "no");
            
            XmlElement lxfmlElement = doc.CreateElement("LXFML");
            // The root carries version 7.0.0 to match this converter's LXFMLVersion.
            lxfmlElement.SetAttribute("versionMajor", "7"); 
            lxfmlElement.SetAttribute("versionMinor", "0");
            lxfmlElement.SetAttribute("versionPatch", "0");
            lxfmlElement.SetAttribute("name", name);
            doc.AppendChild(lxfmlElement);
            
            XmlElement metaElement = doc.CreateElement("Meta");
            lxfmlElement.AppendChild(metaElement);

            XmlElement applicationElement = doc.CreateElement("Application");
            applicationElement.SetAttribute("name", "LDraw Converter");
            VersionInfoForClient versionInfo = _localRepository.getVersionInfo();
            // The client version is expected as "major_minor"; for example "2_5" gives major "2"
            // and minor "5". A value without an underscore makes the [1] index throw. A null
            // version info or the "Editor" value writes 1.1 instead.
            if (versionInfo != null && versionInfo.version.ToString() != "Editor")
            {
                var version = versionInfo.version.ToString();
                var minor = version.Split('_')[1];
                version = version.Split('_')[0];
                applicationElement.SetAttribute("versionMajor", version);
                applicationElement.SetAttribute("versionMinor", minor); 
            }
            else
            {
                applicationElement.SetAttribute("versionMajor", "1");
                applicationElement.SetAttribute("versionMinor", "1"); 
            }
            metaElement.AppendChild(applicationElement);

            XmlElement camerasElement = doc.CreateElement("Cameras");
            lxfmlElement.AppendChild(camerasElement);
            // Camera refIDs are indexes into _cameraInfoList, whose first entry is the viewport
            // camera when ParseLDrawFile found one.
            OutputCamerasLXFML(doc, camerasElement);
            
            XmlElement bricksElement = doc.CreateElement("Bricks");
            // cameraRef "0" points at the viewport camera added first during parsing; it is
            // omitted when no viewport was active.
            if (_hasDefaultCameraForBricks)
            {
                bricksElement.SetAttribute("cameraRef", "0");
            }
            lxfmlElement.AppendChild(bricksElement);
            //Main Model
            OutputBrickLXFML(ldrawfile.SubModels[0], Matrix4x4.identity, doc, bricksElement);
            
            XmlElement groupSystemsElement = doc.CreateElement("GroupSystems");
            lxfmlElement.AppendChild(groupSystemsElement);

            XmlElement brickGroupSystemForBagsElement = doc.CreateElement("BrickGroupSystem");
            brickGroupSystemForBagsElement.SetAttribute("name","BOMBags");
            brickGroupSystemForBagsElement.SetAttribute("isHierarchical","true");
            brickGroupSystemForBagsElement.SetAttribute("isUnique","true");
            groupSystemsElement.AppendChild(brickGroupSystemForBagsElement);
            // Bag groups are written with outputExtraInfo false, so top-level bag Group elements
            // get no transformation or pivot attributes.
            OutputGroupLXFML(_brickGroupsForBag, doc, brickGroupSystemForBagsElement, false);
            
            XmlElement brickGroupSystemElement = doc.CreateElement("BrickGroupSystem"); 
            brickGroupSystemElement.SetAttribute("isHierarchical","true");
            brickGroupSystemElement.SetAttribute("isUnique","true");
            groupSystemsElement.AppendChild(brickGroupSystemElement);
            // Step groups nest the way sub models nest, following the parentGroup links set during
            // parsing.
            OutputGroupLXFML(_brickGroups, doc, brickGroupSystemElement);

            XmlElement configurationsElement = doc.CreateElement("Configurations");
            lxfmlElement.AppendChild(configurationsElement);
            
            XmlElement configurationElement = doc.CreateElement("Configuration");
            configurationElement.SetAttribute("type","design"); 
            configurationsElement.AppendChild(configurationElement);
            OutputConfigurationOfDesignLXFML(ldrawfile.SubModels[0], doc, configurationElement);

            
            XmlElement buildingInstructionElement = doc.CreateElement("BuildingInstruction");
            lxfmlElement.AppendChild(buildingInstructionElement);

            XmlElement stepsElement = doc.CreateElement("Steps");
            // The Steps element always carries the rotation "0,-90,0".
            stepsElement.SetAttribute("rotation",string.Format("{0},{1},{2}", 0, -90, 0));
            buildingInstructionElement.AppendChild(stepsElement);
            // Steps and SubBuilds are written in the same traversal order as parsing, and step
            // refIDs come from their own counter.
            OutputStepLXFML(ldrawfile.SubModels[0], doc, stepsElement, Matrix4x4.identity);
            
            return doc;
            
        }

        /// <summary>
        /// Writes one Camera per collected info, in list order, with the list index as its refID.
        /// </summary>
        public void OutputCamerasLXFML(XmlDocument doc, XmlElement parentNode)
        {
            for (int i = 0; i < _cameraInfoList.Count; i++)
            {
                var cameraInfo = _cameraInfoList[i];
                
                XmlElement cameraElement = doc.CreateElement("Camera");
                parentNode.AppendChild(cameraElement);
                cameraElement.SetAttribute("refID", i.ToString());
                cameraElement.SetAttribute("orthographic",false.ToString());
                cameraElement.SetAttribute("fieldOfView","24.6781730652");
                //Fit to build to view
                var rotation = cameraInfo.GetRotation(0, 0, 0);
                // Fit-to-view position: scaled by 2.5, y flipped, then multiplied by 0.04. For
                // example (10, 20, 30) becomes (25, 50, 75), then (25, -50, 75), then (1, -2, 3).
                // The target point gets the same flip and 0.04 factor without the 2.5.
                var position = cameraInfo.GetCameraPosition(rotation) * 2.5f;
                position = new Vector3(position.x, -position.y, position.z) * 0.04f;
                var targetPos = new Vector3(cameraInfo.targetPos.x, -cameraInfo.targetPos.y, cameraInfo.targetPos.z) * 0.04f;
                // The rotation is rebuilt so its forward axis points from the target toward the
                // camera position. The distance is measured between the same two points.
                rotation = Quaternion.LookRotation((position - targetPos).normalized, Vector3.up);
                var distance = (targetPos - position).magnitude;
                cameraElement.SetAttribute("distance",string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", distance));

                var trs = Matrix4x4.TRS(position, rotation, Vector3.one);
                // Twelve values: the three rotation columns, then the translation, each passed
                // through LDrawPrimitive.roundFloat and printed with six decimals in the invariant
                // culture. Rotation entries use a coarser rounding argument than translation
                // entries.
                var transformationData = new[] {
                    LDrawPrimitive.roundFloat(trs.m00, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m10, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m20, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m01, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m11, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m21, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m02, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m12, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m22, 0.00001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m03, 0.00000001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m13, 0.00000001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                    LDrawPrimitive.roundFloat(trs.m23, 0.00000001f). ToString ("F6", System.Globalization.CultureInfo.InvariantCulture),
                };
                cameraElement.SetAttribute("transformation", string.Join(",", transformationData));
            }    
        }
        
        /// <summary>
        /// Walks a model's steps, building the brick list, bag membership, step group and camera
        /// for each one. Each visible part is then classified as an assembly, flexible part, plain
        /// part or sub model; sub models are parsed recursively with the combined LDraw transform
        /// and an extended access path. Output methods rebuild step keys from the same step and
        /// access path to find these lists again.
        /// </summary>
        private void ParseLDrawModel(LDrawModel model, Matrix4x4 parentCombinedTransform, List<LDrawPart> accessPath, Group parentGroup = null)
        {
            foreach (var step in model.Steps)
            {
                Ins_SerializedLDrawStep serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false);

                List<Brick> serializedStepBricks = new List<Brick>();
                // Dictionary.Add throws if an equal step key was already registered in this run.
                _serializedStepToBricksDic.Add(serializedStep, serializedStepBricks);

                
                // A bag switch happens for the very first step, or for a step whose description
                // starts with "BAG#" or "BAG " while the latest bag already holds bricks. A "BAG"
                // step that follows an empty bag keeps adding to the current bag.
                if(_brickGroupsForBag.Count == 0 ||
                    (!string.IsNullOrEmpty(step.Desc) && (step.Desc.StartsWith("BAG#") || step.Desc.StartsWith("BAG ")) && _brickGroupsForBag[_brickGroupsForBag.Count - 1].bricks.Count> 0)
                )
                {
                    // When the description names a bag seen before, TryGetValue makes that earlier
                    // bag current again and the name is logged as a duplicate. Otherwise,
                    // including empty descriptions, a new bag is appended, and it is indexed by
                    // name only when it has one.
                    if (string.IsNullOrEmpty(step.Desc) || !_bagsDic.TryGetValue(step.Desc, out _currentBag))
                    {
                        _currentBag = new Group() {refId = _currentGroupRefId++, name = step.Desc };
                        _brickGroupsForBag.Add(_currentBag);
                        if (!string.IsNullOrEmpty(step.Desc))
                        {
                            _bagsDic.Add(step.Desc, _currentBag);
                        }
                    }
                    else
                    {
                        Debug.Log("Duplicated step name: "+ step.Desc);
                    }
                }

                // The group shares serializedStepBricks, so the bricks added below also end up in
                // this group.
                Group group = new Group() {refId = _currentGroupRefId++, bricks = serializedStepBricks};
                if (parentGroup != null)
                {
                    parentGroup.subGroups.Add(group);
                }
                else
                {
                    _brickGroups.Add(group);
                }
                
                //new Camera feature
                var stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStep);
                var cameraControlInfo = stepItemData.GetUsedCameraControlInfo();
                if (cameraControlInfo == null)
                {
                    // When the step has no camera yet, a default is generated and stored back on
                    // the shared step data, so later lookups of this step see it.
                    stepItemData.DefaultCameraControlInfo = cameraControlInfo = Ins_RenderTextureWorldExtension.GetCameraControlInfo(serializedStep, 762, 515, 1, stepItemData.IsForcedTargetPosOffset, false);
                }
                
                if (cameraControlInfo != null)
                {
                    // A copy is changed, leaving the step data's own info untouched. Its target is
                    // offset and then moved into main-model space by the accumulated LDraw
                    // transform.
                    var newCameraControlInfo = new CameraControlInfo(cameraControlInfo);
                    newCameraControlInfo.isOrthographicMode = true;
                    newCameraControlInfo.targetPos += stepItemData.TargetPosOffset;
                    newCameraControlInfo.targetPos = parentCombinedTransform.MultiplyPoint3x4(newCameraControlInfo.targetPos);
                    //fit LEGO Speed Build Maker view
                    newCameraControlInfo.zoomDistance = newCameraControlInfo.orthographicScale * 2f + newCameraControlInfo.targetPos.magnitude + model.Bounds.max.magnitude;

                    _cameraInfoList.Add(newCameraControlInfo);
                    _serializedStepToFlattenCameraInfo.Add(serializedStep, newCameraControlInfo);
                }

                var subParts = step.SubParts;
                // Remembers the first part in this step that uses each sub model; later parts
                // using the same model copy camera settings from it.
                var childLdrawModelDicInfoDic = new Dictionary<LDrawModel,LDrawPart>();
                foreach (var ldrawPart in subParts)
                {
                    if (ldrawPart.IsHided)
                    {
                        continue;
                    }
                    
                    var partName = ldrawPart.PartName;
                    // OriginalFilename, when present, overrides PartName for every lookup below. A
                    // ".dat" suffix is then stripped, so "3001.dat" becomes the id "3001".
                    if (!string.IsNullOrEmpty(ldrawPart.Model.OriginalFilename))
                    {
                        partName = ldrawPart.Model.OriginalFilename;
                    }
                    string partItemIdll = partName.EndsWith(".dat") ? partName.Substring(0, partName.Length - 4) : partName;

                    // Assembly branch: taken when the model is flagged as an assembly or the
                    // mapping registered this file name as one.
                    if(ldrawPart.Model.IsAssembly || _ldrawToAssemblyInfoDic.ContainsKey(partName))
                    {
                        Brick brick = new Brick();

                        if(_ldrawToAssemblyInfoDic.ContainsKey(partName))
                        {
                            // If no design id is mapped, the file id is used instead and recorded
                            // in _missingAssemblies, while the parts are still collected.
                            if (!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), partName,
                                    out brick.designID))
                            {
                                brick.designID = partItemIdll;
                                _missingAssemblies.Add(partItemIdll);
                            }

                            XmlNodeList assemblyChildNodes;
                            if(_ldrawToLDDAssemblyChildNodesInfoDic.TryGetValue(partName, out assemblyChildNodes))
                            {
                                var transform = Matrix4x4.identity;
                                // The mapping's placement for the assembly becomes an offset
                                // applied between the assembly's own matrix and each child's
                                // matrix.
                                if (!GetTransform(ldrawPart.LDrawColor.CategoryName, ldrawPart.LDrawColor.LDDColorCode.ToString(), partName, out transform))
                                {
                                    transform = Matrix4x4.identity;
                                }

                                foreach(XmlNode xmlNode in assemblyChildNodes)
                                {
                                    AddPartToBrick(brick, xmlNode, ldrawPart.TransformMatrix, ldrawPart.ColorCode, transform);
                                }

                            }
                            else
                            {
                                foreach(var childStep in ldrawPart.Model.Steps)
                                {
                                    // For these name prefixes, the step's primitives are sorted in
                                    // place on the loaded model before their parts are added, so
                                    // the parts of these assemblies are added in that order.
                                    // Non-part primitives and parts with no mapped design id go
                                    // last. The rest are ordered by design id length, then by
                                    // string comparison, so "973" comes before "3626".
                                    if(partName.StartsWith("bl_973pb") || partName.StartsWith("973pb") || partName.StartsWith("bl_973c") || partName.StartsWith("970c")
                                    || partName.StartsWith("bl_970c") || partName.StartsWith("84133p01") || partName.StartsWith("3829c01"))
                                    {
                                        childStep.SubPrimitives.Sort((primitive_a, primitive_b) => 
                                        {
                                            var part_a = primitive_a as LDrawPart;
                                            var part_b = primitive_b as LDrawPart;
                                            if(part_a == null)
                                            {
                                                return 1;
                                            }
                                            if(part_b == null)
                                            {
                                                return -1;
                                            }
                                            if (part_a == part_b)
                                            {
                                                return 0;
                                            }

                                            var subModelChildPartloaddress_a = part_a.PartName;
                                            var subModelChildPartloaddress_b = part_b.PartName;

                                            // Exceptions during lookup are swallowed, leaving the
                                            // part name as the sort key. A failed lookup can leave
                                            // the out value null, which the checks below sort
                                            // last.
                                            try{
                                                GetDesignID(part_a.LDrawColor.CategoryName.ToLower(), part_a.LDrawColor.LDDColorCode.ToString(), part_a.PartName, out subModelChildPartloaddress_a);
                                                GetDesignID(part_b.LDrawColor.CategoryName.ToLower(), part_b.LDrawColor.LDDColorCode.ToString(), part_b.PartName, out subModelChildPartloaddress_b);
                                            }
                                            catch{}

                                            if(subModelChildPartloaddress_a == null)
                                            {
                                                return 1;
                                            }
                                            if(subModelChildPartloaddress_b == null)
                                            {
                                                return -1;
                                            }

                                            int lengthComparison = subModelChildPartloaddress_a.Length - subModelChildPartloaddress_b.Length;
                                            if (lengthComparison != 0)
                                            {
                                                return lengthComparison;
                                            }
                                            else
                                            {
                                                return subModelChildPartloaddress_a.CompareTo(subModelChildPartloaddress_b); //otherwise, we stay strictly alphanumeric
                                            }
                                        });
                                    }

                                    foreach(var subModelChildPart in childStep.SubParts)
                                    {
                                        // Each child part uses the assembly part's matrix as
                                        // parent transform and its colour as the parent colour for
                                        // code 16.
                                        AddPartToBrick(brick, subModelChildPart, ldrawPart.TransformMatrix, ldrawPart.ColorCode);
                                    }
                                }

                            }
                        }
                        else
                        {
                            brick.designID = partItemIdll;
                            _missingAssemblies.Add(partItemIdll);
                        }

                        brick.ldrawPart = ldrawPart;
                        // An assembly without any mapped child part is dropped with a warning, and
                        // the brick is added to neither the step nor the current bag.
                        if (brick.parts.Count > 0)
                        {
                            serializedStepBricks.Add(brick);
                            _currentBag.bricks.Add(brick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info. for Assembly: " + partName);
                        }
                    }
                    else if(ldrawPart.Model.IsFlexibleBrick)
                    {
                        Brick subBrick = new Brick();
                        // A flexible part whose lookup fails keeps its file id as design id and is
                        // not recorded in any missing list.
                        if(!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), partName, out subBrick.designID))
                        {
                            subBrick.designID = partItemIdll;
                        }
                        AddPartToBrick(subBrick, ldrawPart, Matrix4x4.identity, ldrawPart.ColorCode);
                        subBrick.ldrawPart = ldrawPart;
                        if (subBrick.parts.Count > 0)
                        {
                            serializedStepBricks.Add(subBrick);
                            _currentBag.bricks.Add(subBrick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info. for flexible brick: " + partName);
                        }

                    }
                    else if(!ldrawPart.Model.isSubModel) //Actual file
                    {
                        Brick brick = new Brick();
                        if (!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), partName, out brick.designID))
                        {
                            brick.designID = partItemIdll;
                        }
                        // The parent transform is identity, so the bone is placed by the part's
                        // own matrix and the mapping's transformation only.
                        AddPartToBrick(brick, ldrawPart, Matrix4x4.identity, ldrawPart.ColorCode);
                        brick.ldrawPart = ldrawPart;
                        // AddPartToBrick adds nothing when no design id is mapped; such a part is
                        // skipped and listed in _missingParts.
                        if (brick.parts.Count > 0)
                        {
                            serializedStepBricks.Add(brick);
                            _currentBag.bricks.Add(brick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info.: " + partName);
                            _missingParts.Add(partItemIdll);
                        }

                    }
                    else //sub model, parse in recursive way
                    {
                        if (childLdrawModelDicInfoDic.ContainsKey(ldrawPart.Model))
                        {
                            // A repeated use of the same sub model in this step copies the camera
                            // settings of each of the first use's steps before the repeat is
                            // parsed below.
                            CopyCameraInfoTo(accessPath, childLdrawModelDicInfoDic[ldrawPart.Model],ldrawPart);
                        }
                        else
                        {
                            childLdrawModelDicInfoDic.Add(ldrawPart.Model, ldrawPart);
                        }

                        // The sub model brick holds no parts. It goes into the step list, where
                        // output turns it into a SubBuild and recurses, but it is not added to the
                        // current bag.
                        Brick brick = new Brick();
                        brick.ldrawPart = ldrawPart;
                        brick.subModelPartTransform = GetLEGOTransformFromLDrawTransform(ldrawPart.TransformMatrix);
                        serializedStepBricks.Add(brick);
                        
                        List<LDrawPart> subModelAccessPath = new List<LDrawPart>();
                        if (accessPath != null)
                        {
                            subModelAccessPath.AddRange(accessPath);
                        }
                        subModelAccessPath.Add(ldrawPart);
                        
                        // The combined transform stays in LDraw space for camera targets, while
                        // subModelPartTransform holds the LEGO-space version used by brick output.
                        ParseLDrawModel(ldrawPart.Model, parentCombinedTransform * ldrawPart.TransformMatrix ,subModelAccessPath, group);
                    }

                    
                }
            }
        }
        

        /// <summary>
        /// Tries the colour-code table, then the lower-cased material table, then the generic
        /// empty-key table. For "3001.dat" with colour "21" and category "solid", the tables keyed
        /// "21", "solid" and "" are checked in turn. After a failed inner lookup the out value can
        /// be null rather than empty.
        /// </summary>
        private bool GetDesignID(string materialType, string colorCode, string ldrawID, out string designID)
        {//minifiguregogglesink: minifiguregoggles, color is info from attribute of "Transformation"/"Decoration"/"Assembly" node in ldraw.xml
            materialType = materialType.ToLower();
            designID = "";
            Dictionary<string, string> ldrawBrickToLEGOBrickDicSub;
            if(_ldrawBrickToLEGOBrickDic.TryGetValue(colorCode, out ldrawBrickToLEGOBrickDicSub) && ldrawBrickToLEGOBrickDicSub.TryGetValue(ldrawID, out designID))
            {
                return true;
            }
            if(_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out ldrawBrickToLEGOBrickDicSub) && ldrawBrickToLEGOBrickDicSub.TryGetValue(ldrawID, out designID))
            {
                return true;
            }
            materialType = "";
            if(_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out ldrawBrickToLEGOBrickDicSub) && ldrawBrickToLEGOBrickDicSub.TryGetValue(ldrawID, out designID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike GetDesignID, this checks the material table before the colour table and then the
        /// generic one. On failure the out pair is left with null key and value.
        /// </summary>
        private bool GetDecorationID(string materialType, string colorCode, string ldrawID, out KeyValuePair<string, string> decoInfo)
        {
            materialType = materialType.ToLower();
            
            decoInfo = new KeyValuePair<string, string>();
            Dictionary<string, KeyValuePair<string, string>> ldrawBrickToLEGODecorationBrickDicSub;
            if(_ldrawBrickToLEGODecorationBrickDic.TryGetValue(materialType, out ldrawBrickToLEGODecorationBrickDicSub) && ldrawBrickToLEGODecorationBrickDicSub.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }
            if(_ldrawBrickToLEGODecorationBrickDic.TryGetValue(colorCode, out ldrawBrickToLEGODecorationBrickDicSub) && ldrawBrickToLEGODecorationBrickDicSub.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }
            materialType = "";
            if(_ldrawBrickToLEGODecorationBrickDic.TryGetValue(materialType, out ldrawBrickToLEGODecorationBrickDicSub) && ldrawBrickToLEGODecorationBrickDicSub.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }

            
            return false;
        }
        
        /// <summary>
        /// Same lookup order as GetDecorationID. A failed inner TryGetValue resets the out matrix
        /// to all zeros rather than identity, which is why callers reassign identity when this
        /// returns false.
        /// </summary>
        private bool GetTransform(string materialType, string colorCode, string ldrawID, out Matrix4x4 transform)
        {
            materialType = materialType.ToLower();
            
            transform = Matrix4x4.identity;
            
            Dictionary<string, Matrix4x4> ldrawBrickToTransformationDicSub;
            if(_ldrawBrickToTransformationDic.TryGetValue(materialType, out ldrawBrickToTransformationDicSub) && ldrawBrickToTransformationDicSub.TryGetValue(ldrawID, out transform))
            {
                return true;
            }
            if(_ldrawBrickToTransformationDic.TryGetValue(colorCode, out ldrawBrickToTransformationDicSub) && ldrawBrickToTransformationDicSub.TryGetValue(ldrawID, out transform))
            {
                return true;
            }
            materialType = "";
            if(_ldrawBrickToTransformationDic.TryGetValue(materialType, out ldrawBrickToTransformationDicSub) && ldrawBrickToTransformationDicSub.TryGetValue(ldrawID, out transform))
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Both access paths share the parent path and differ only in the final part. Only the
        /// model's own top-level steps are copied, not the steps of sub models nested inside it.
        /// </summary>
        private void CopyCameraInfoTo(List<LDrawPart> parentAccessPath, LDrawPart fromPart, LDrawPart toPart)
        {
            LDrawModel fromModel = fromPart.Model;
            var fromAccessPath = new List<LDrawPart>();
            if (parentAccessPath != null)
            {
                fromAccessPath.AddRange(parentAccessPath);
            }
            fromAccessPath.Add(fromPart);
            
            var toAccessPath = new List<LDrawPart>();
            if (parentAccessPath != null)
            {
                toAccessPath.AddRange(parentAccessPath);
            }
            toAccessPath.Add(toPart);
            
            foreach (var fromStep in fromModel.Steps)
            {
                
                Ins_SerializedLDrawStep serializedStepFromPart = new Ins_SerializedLDrawStep(fromStep, fromAccessPath, false);

                
                Ins_SerializedLDrawStep serializedStepToPart = new Ins_SerializedLDrawStep(fromStep, toAccessPath, false);

                //new Camera feature
                var stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepFromPart);
                var cameraControlInfo = stepItemData.GetUsedCameraControlInfo();
                
                var stepItemData2 = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStepToPart);
                // The repeat's step data gets the camera info the first instance uses as its
                // default; the same object is assigned, not a copy.
                stepItemData2.DefaultCameraControlInfo = cameraControlInfo;
            }
        }
            
        /// <summary>
        /// Example: (25, 50, -75) becomes (1, -2, -3).
        /// </summary>
        private Vector3 GetLEGOPosFromStudioPos(Vector3 pos)
        {
            return new Vector3(pos.x * 0.04f,
                pos.y * -0.04f,
                pos.z * 0.04f);
        }

        /// <summary>
        /// Matrix4x4's Vector4 arguments are columns, so the 3x3 block enters transposed, with the
        /// sign flipped on the off-diagonal entries that involve the third axis. The x component of
        /// the resulting rotation is then negated. Translation is multiplied by 0.04 with y flipped
        /// and z kept, so (25, -50, 100) becomes (1, 2, 4). Scale is dropped.
        /// </summary>
        private Matrix4x4 GetLEGOTransformFromLDrawTransform(Matrix4x4 transform)
        {
            var transformMatrixSwitchNeg = new Matrix4x4(new Vector4(transform.m00, transform.m01, -transform.m02,0),
                new Vector4(transform.m10, transform.m11, -transform.m12,0),
                new Vector4(-transform.m20, -transform.m21, transform.m22,0),
                new Vector4(0,0,0,1));

            
            var legoRotation = transformMatrixSwitchNeg.rotation;
            legoRotation.x *= -1;

            var finalTrans = Matrix4x4.TRS(new Vector4(transform.m03 * 0.04f, transform.m13 * -0.04f, -transform.m23 * -0.04f, 1f),
                    legoRotation,
                    Vector3.one);

            return finalTrans;
        }
        

        /// <summary>
        /// The viewport camera is added before parsing so it takes index 0 and step cameras follow
        /// it. Step item data is rebuilt for this file before the step cameras are read during the
        /// parse.
        /// </summary>
        private void ParseLDrawFile(LDrawFile ldrawFile)
        {
            //clear duplication check
            duplicatedBricksCheckDic.Clear();
            
            //new Camera feature
            _hasDefaultCameraForBricks = false;
            if (ViewportsManager.Instance.CurrentViewport != null)//active in game mode for Unit Test
            {
                CameraControlInfo cameraControlInfo = new CameraControlInfo();
                ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
                _cameraInfoList.Add(cameraControlInfo);
                _hasDefaultCameraForBricks = true;
            }

            Ins_StepItemDataManager.Instance.Rebuild(ldrawFile, null);
            
            //enumerate LDrawModel and LDrawStep, generate LEGOModel and save it for making LXFML
            ParseLDrawModel(ldrawFile.SubModels[0], Matrix4x4.identity, null);
            
        }

        
        /// <summary>
        /// LDraw colour 16 takes the parent's colour code. The code is turned into an LDD colour id
        /// when the colour library knows it and is used raw otherwise. If the file has a
        /// multi-colour layout, its empty slots get that id: with id "21", [["","0"],["26","0"]]
        /// becomes "21:0,26:0". Without a layout the result is "21:0".
        /// </summary>
        private string GetMaterialIDString(string ldrawID, int ldrawColorCode, int parentLDrawColorCode)
        {
            

            if (ldrawColorCode == 16)
            {
                ldrawColorCode = parentLDrawColorCode;
            }
            
            string materialIDStr;
            string colorIdStr;
            if (_colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode) != null)
            {
                colorIdStr = _colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode).LDDColorCode.ToString() ?? "";
            }
            else
            {
                colorIdStr = ldrawColorCode.ToString() ?? "";
            }
            


            List<string[]> materials = null;
                
            if (_ldrawBrickToLEGOBrickMultiColorPartMaterialsDic.TryGetValue(ldrawID, out materials))
            {
                var materialsStr = new string[materials.Count];
                for (int i = 0; i < materials.Count; i++)
                {
                    var subMaterialsStr = new string[materials[i].Length];
                    for (int j = 0; j < materials[i].Length; j++)
                    {
                        if (string.IsNullOrEmpty(materials[i][j]))
                        {
                            subMaterialsStr[j] = colorIdStr;
                        }
                        else
                        {
                            subMaterialsStr[j] = materials[i][j];
                        }
                    }

                    materialsStr[i] = string.Join(":", subMaterialsStr);
                }
                materialIDStr = string.Join(",", materialsStr);
            }
            else
            {
                materialIDStr = $"{colorIdStr}:0";
            }


            return materialIDStr;
        }
        
        /// <summary>
        /// Applies the same empty-slot fill to an explicit materials string using the parent
        /// colour, without the code-16 substitution. With id "21", ":0,26:0" becomes "21:0,26:0".
        /// </summary>
        private string GetMaterialIDString(string materialsStr, int parentLDrawColorCode)
        {
            string materialIDStr;
            string colorIdStr;
            if (_colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode) != null)
            {
                var colorId = _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).LDDColorCode;
                colorIdStr = colorId.ToString() ?? "";
            }
            else
            {
                colorIdStr = parentLDrawColorCode.ToString() ?? "";
            }

            List<string[]> materials = new List<string[]>();
            var materialStrs = materialsStr.Split(',');
            foreach (var material in materialStrs)
            {
                materials.Add(material.Split(':'));
            }
        
            var materialsStr2 = new string[materials.Count];
            for (int i = 0; i < materials.Count; i++)
            {
                var subMaterialsStr = new string[materials[i].Length];
                for (int j = 0; j < materials[i].Length; j++)
                {
                    if (string.IsNullOrEmpty(materials[i][j]))
                    {
                        subMaterialsStr[j] = colorIdStr;
                    }
                    else
                    {
                        subMaterialsStr[j] = materials[i][j];
                    }
                }

                materialsStr2[i] = string.Join(":", subMaterialsStr);
            }
            materialIDStr = string.Join(",", materialsStr2);


            return materialIDStr;
        }
        
        /// <summary>
        /// Adds one Part for a mapped LDraw part and returns false without adding anything when no
        /// design id is found. Substring(0, length - 4) assumes a four-character extension and
        /// throws for names shorter than four characters. Colour 16 resolves name and category
        /// through the parent colour, which must then be known to the colour library.
        /// </summary>
        bool AddPartToBrick(Brick brick, LDrawPart ldrawPart, Matrix4x4 parentTransformation, int parentLDrawColorCode)
        {
            string partName = ldrawPart.PartName;
            if (!string.IsNullOrEmpty(ldrawPart.Model.OriginalFilename))
            {
                partName = ldrawPart.Model.OriginalFilename;
            }
            string designID = "";
            var partItemId = partName.Substring(0, partName.Length - 4);
            string lddColorCode = ldrawPart.ColorCode == 16 ? _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).LDDColorCode.ToString() : ldrawPart.LDrawColor.LDDColorCode.ToString();
            string categoryName = ldrawPart.ColorCode == 16 ? _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).CategoryName : ldrawPart.LDrawColor.CategoryName;

            if(!GetDesignID(categoryName, lddColorCode, partName, out designID))
            {
                // Splitting with a capture group keeps the matched text, so "3001p01" gives three
                // pieces and counts as a missing decoration. The sticker check runs on the first
                // piece: "3001d12" has no "p" match, and splitting it on "d" digits also gives
                // three pieces, so it counts as a missing sticker.
                var pattern = @"(p[a-z]*[0-9]*)";
                var decorationSubscriptIndex = System.Text.RegularExpressions.Regex.Split(partItemId, pattern);
                if (decorationSubscriptIndex.Length > 1)
                {
                    _missingDecorations.Add(partItemId);
                }
                
                var stickerPattern = @"(d[0-9]+)";
                var stickerSubscriptIndex = System.Text.RegularExpressions.Regex.Split(decorationSubscriptIndex[0], stickerPattern);
                if(stickerSubscriptIndex.Length > 1)
                {
                    _missingStickers.Add(partItemId);
                }
                return false;
            }

            if(!partName.EndsWith(".dat"))
            {
                partName += ".dat";
            }

            // The mapping tables are keyed with ".dat", so the name is normalised before the
            // material, decoration, transform and bone lookups.
            string materialID = GetMaterialIDString(partName, ldrawPart.ColorCode, parentLDrawColorCode);

            string decoration = "";
            KeyValuePair<string, string> decoInfo;
            // A decoration mapping replaces the design id and pairs the decoration value with the
            // material string, for example "deco:21:0".
            if(GetDecorationID(categoryName, lddColorCode, partName, out decoInfo))
            {
                designID = decoInfo.Key;
                decoration = decoInfo.Value + ":" + materialID;
            }

            Matrix4x4 transform = Matrix4x4.identity;
            if(!GetTransform(categoryName, lddColorCode, partName, out transform))
            {
                transform = Matrix4x4.identity;
            }

            int numOfBone = 0;
            Vector3[] bonesLen;
            // Parts without bone data get a single rigid bone; flexible parts get one bone more
            // than the number of stored length vectors.
            if (!_ldrawBrickToLEGOFlexibleBrickDic.TryGetValue(partName, out bonesLen))
            {
                numOfBone = 1;
            }
            else
            {
                numOfBone = bonesLen.Length + 1;
            }

            Part part = new Part()
            {
                designID = designID,
                decoration = decoration,
                materialID = materialID
            };
            part.bones = new Bone[numOfBone];

            if (numOfBone == 1)
            {
                part.bones[0] = new Bone()
                {
                    transformation = GetLEGOTransformFromLDrawTransform(parentTransformation * ldrawPart.TransformMatrix) * transform
                };
            }
            else //flex parts
            {
                // Flex bones use only the part's own matrix, not the parent transform, each
                // shifted by the running sum of earlier length vectors. With vectors (1,0,0) and
                // (2,0,0), the three bones sit at offsets 0, (1,0,0) and (3,0,0).
                var offset = Vector3.zero;
                for (int i = 0; i < numOfBone; i++)
                {
                    part.bones[i] = new Bone()
                    {
                        transformation = GetLEGOTransformFromLDrawTransform(ldrawPart.TransformMatrix) * transform * Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one)
                    };
                    if(i != numOfBone - 1)
                    {
                        offset += bonesLen[i];
                    }
                }
            }

            brick.parts.Add(part);

            return true;
        }


        /// <summary>
        /// Builds one rigid Part from an assembly child node of the mapping XML. The node's own
        /// materials string is filled with the parent colour. Its first child's transformation must
        /// hold at least twelve values, otherwise the parse throws.
        /// </summary>
        bool AddPartToBrick(Brick brick, XmlNode childNode, Matrix4x4 parentTransformation, int parentLDrawColorCode, Matrix4x4 offsetTransformation)
        {
            string designID = childNode.Attributes["designID"].Value;
            string materialID = GetMaterialIDString(childNode.Attributes["materials"].Value, parentLDrawColorCode); //根據顏色來，materials裡的顏色id直接使用

            string decoration = "";

            int numOfBone = 1;
            // The transformation is a comma separated 3x4 matrix in column order: three values per
            // rotation column, then the translation. It is parsed with the invariant culture, like
            // the mapping transforms.
            string transformationStr = childNode.FirstChild.Attributes["transformation"].Value;
            Debug.Log(transformationStr??"");
            var transform = transformationStr.Split(',');
            Matrix4x4 transformation = Matrix4x4.identity;
            transformation.m00 = float.Parse(transform[0], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m10 = float.Parse(transform[1], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m20 = float.Parse(transform[2], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m01 = float.Parse(transform[3], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m11 = float.Parse(transform[4], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m21 = float.Parse(transform[5], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m02 = float.Parse(transform[6], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m12 = float.Parse(transform[7], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m22 = float.Parse(transform[8], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m03 = float.Parse(transform[9], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m13 = float.Parse(transform[10], System.Globalization.CultureInfo.InvariantCulture);
            transformation.m23 = float.Parse(transform[11], System.Globalization.CultureInfo.InvariantCulture);

            Part part = new Part()
            {
                designID = designID,
                decoration = decoration,
                materialID = materialID
            };
            part.bones = new Bone[numOfBone];
            
            part.bones[0] = new Bone()
            {
                transformation = GetLEGOTransformFromLDrawTransform(parentTransformation) * offsetTransformation* transformation
            };
            brick.parts.Add(part);

            return true;
        }


        /// <summary>
        /// Places bones for a soft axle between two end-tip sub parts. The first end tip found
        /// becomes connector and the second smallConnector; both must be present because their
        /// positions and rotations are read without a null check.
        /// </summary>
        private Matrix4x4[] GetTransformsForFlexibleBrick_SoftAxle(LDrawPart ldrawPart, int numOfBone)
        {
            //接頭
            LDrawPart connector = null;
            LDrawPart smallConnector = null;
            foreach (var subModel in ldrawPart.Model.SubLDrawPartsList)
            {
                if (subModel.PartName.StartsWith("softaxleendtip.dat"))
                {
                    if (connector == null)
                    {
                        connector = subModel;
                    }
                    else
                    {
                        smallConnector = subModel;
                    }
                    
                }
            }
            
            //最終結果
            Matrix4x4[] result = new Matrix4x4[numOfBone];
            
            Vector3 point0 = Vector3.zero;
            Vector3 pointTemp = Vector3.zero;
            Vector3 pointResult;

            // The control point list is reversed so the middle bones follow it from the
            // smallConnector end toward the connector end.
            List<Vector3> controlPoints = new List<Vector3>(ldrawPart.Model.ControlPointPositionForFlexiblePart);
            controlPoints.Reverse();
            
            //每個軸點位置
            Vector3[] accumulatedPositions = new Vector3[numOfBone];
            Vector3 position = Vector3.zero;
            
            for (int i = 0; i < numOfBone; i++)
            {
                if(i == 0)
                {
                    //先定端的position
                    position = smallConnector.Position;
                }
                else if (i == numOfBone - 1)
                {
                    //最後應該會跟最後一個controldpoint重疊
                    position = connector.Position;
                }
                else
                {
                    //定中間的position
                    float pointPos = ((float)i / (numOfBone - 1)) * (controlPoints.Count - 1);
                    int startPoint = Mathf.FloorToInt(pointPos);
                    int endPoint = Mathf.CeilToInt(pointPos);
                    var childT = pointPos - startPoint;

                    position = Vector3.Lerp(controlPoints[startPoint], controlPoints[endPoint],childT);
                }

                //沒加進去會跟差分transformation不一樣
                position += new Vector3(-30f,0,0);
                
                if(i != 0)
                {
                    // Bones after the first are re-spaced at fixed lengths: the previous result
                    // plus the unit direction from the previous raw position. The step is 20 for
                    // the second and the last bone and 10 for the others.
                    var v = (position - point0).normalized * ((i == 1 || i == numOfBone - 1)? 20:10); //與之前差分的長度
                    pointResult = pointTemp + v;
                }
                else
                {
                    pointResult = position;
                }

                point0 = position;
                pointTemp = pointResult;
                accumulatedPositions[i] = pointResult;
            }
            
            for (int i = 0; i < numOfBone; i++)
            {
                if(i == 0)
                {
                    result[i] = Matrix4x4.TRS(accumulatedPositions[i], smallConnector.Rotation, Vector3.one);
                }
                else if (i == numOfBone - 1)
                {
                    result[i] = Matrix4x4.TRS(accumulatedPositions[i], connector.Rotation * Quaternion.Euler(0,0, 180), Vector3.one);
                }
                else
                {
                    // Each middle bone turns the previous bone's rotation by the change from the
                    // incoming segment to the outgoing one. The first and last bones take the end
                    // tips' rotations, the last one turned 180 degrees about z.
                    result[i] = Matrix4x4.TRS(accumulatedPositions[i], Quaternion.FromToRotation(accumulatedPositions[i] - accumulatedPositions[i-1],accumulatedPositions[i+1] - accumulatedPositions[i]) * result[i-1].rotation, Vector3.one);
                }
            }

            //Because of the exchanging direction between Yup and Zup
            var exchangeRot = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0,-90,0), Vector3.one);
            
            float totalLen = 0;
            
            for (int i = 0; i < numOfBone; i++)
            {
                // Every result is pre-multiplied by a -90 degree rotation about y before it is
                // returned.
                result[i] = exchangeRot * result[i];
                
                Debug.Log($"rotation_{i}: "+result[i].rotation.eulerAngles.ToString("f2"));
                if(i != 0)
                {
                    totalLen += (result[i].MultiplyPoint3x4(Vector3.zero) - result[i-1].MultiplyPoint3x4(Vector3.zero)).magnitude;
                }
            }

            return result;
        }
        
        
        
        //The back transformation is for checking duplicated place of parts.
        private Dictionary<string, List<Vector3>> duplicatedBricksCheckDic = new Dictionary<string, List<Vector3>>();
        
        /// <summary>
        /// Only logs: the part's centre is converted to LEGO space and moved by the parent
        /// transformation. Another part with the same PartName within 0.1 units of an earlier one
        /// is reported; for example, two "3001.dat" at x 1.0 and 1.05 are 0.05 apart. The position
        /// is stored in every case.
        /// </summary>
        private void DuplicationCheck(Matrix4x4 combinedParentMatrix, LDrawPart part)
        {
            var p = combinedParentMatrix.MultiplyPoint3x4(GetLEGOPosFromStudioPos(part.getCenter()));
            var designId = part.PartName;

            List<Vector3> ps;
            if (duplicatedBricksCheckDic.TryGetValue(designId, out ps))
            {
                foreach (var oldPos in ps)
                {
                    if (Vector3.Distance(p, oldPos) < 0.1f)
                    {
                        Debug.Log($"Duplicated brick: {part.PartName}, dist={(p - oldPos).magnitude}, parent Info: {part.ParentStep.ParentModel.ModelName}, stepIndex: {part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep) + 1}");
                        break;
                    }
                }
            }
            else
            {
                ps = new List<Vector3>();
                duplicatedBricksCheckDic.Add(designId, ps);
            }
            ps.Add(p);
        }
        
        /// <summary>
        /// Walks the steps in the same order as parsing and writes one Brick element per
        /// non-sub-model brick, with its parts and bones. Steps missing from the dictionary are
        /// logged and skipped. User-level sub models recurse with the combined LEGO transformation
        /// and an extended access path, so uuids and step keys match those built during parsing.
        /// </summary>
        private void OutputBrickLXFML(LDrawModel subModel, Matrix4x4 currentTransformation, XmlDocument doc, XmlElement bricks, List<LDrawPart> accessPath = null)
        {
            foreach (var step in subModel.Steps)
            {
                Ins_SerializedLDrawStep serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false);
                
                List<Brick> bricksList = null;
                if (!_serializedStepToBricksDic.TryGetValue(serializedStep, out bricksList))
                {
                    Debug.Log(subModel.ModelName+ ", " + subModel.Steps.IndexOf(step));
                    continue;
                }
                
                foreach (var brick in bricksList)
                {
                    if (brick.ldrawPart.Model.IsUserLevelSubModel)
                    {
                        List<LDrawPart> subModelAccessPath = new List<LDrawPart>();
                        if (accessPath != null)
                        {
                            subModelAccessPath.AddRange(accessPath);
                        }

                        subModelAccessPath.Add(brick.ldrawPart);
                        
                        OutputBrickLXFML(brick.ldrawPart.Model, Matrix4x4Utility.CombineMatrix(currentTransformation, brick.subModelPartTransform), doc, bricks, subModelAccessPath);
                    }
                    else
                    {
                        XmlElement brickNode = doc.CreateElement("Brick");
                        brickNode.SetAttribute("refID", _currentBrickRefId.ToString());
                        brickNode.SetAttribute("designID", brick.designID);
                        // The uuid hashes the access path plus the part, so the same part placed
                        // through different sub model instances gets distinct, repeatable ids.
                        brickNode.SetAttribute("uuid", GenerateUUID(brick.ldrawPart, accessPath));
                        DuplicationCheck(currentTransformation, brick.ldrawPart);

                        if (String.IsNullOrEmpty(brick.designID))
                        {
                            Debug.Log("ldraw part Name: " + brick.ldrawPart.PartName);
                        }
                        if(String.IsNullOrEmpty(brick.designID))
                        {
                            Debug.Log(brick.ldrawPart.PartName + "(" + brick.ldrawPart.Model.OriginalFilename + "): " + _ldrawBrickToLEGOBrickDic.ContainsKey(brick.ldrawPart.PartName));
                        }

                        if (brick.ldrawPart.Model.IsBLItem)
                        {
                            // For items with a known item number, the element id for the part's
                            // colour becomes the itemNos attribute. A missing element id logs its
                            // warning text only once per converter instance.
                            var elementInfo = PartIdInfoManager.Instance.getElementInfo(brick.ldrawPart.Model.PartInfo?.blItemNo,_colorLibrary.GetBLColorIdFromLDrawId(brick.ldrawPart.ColorCode));
                            if (elementInfo != null)
                            {
                                brickNode.SetAttribute("itemNos", elementInfo.elementId); 
                                duplicationCheck.Add(elementInfo.elementId);
                            }
                            else
                            {
                                var warning = $"No element ID info.: {brick.ldrawPart.PartName}, {brick.ldrawPart.Model.PartInfo?.blItemNo}, blColor: {_colorLibrary.GetBLColorIdFromLDrawId(brick.ldrawPart.ColorCode)}, lddColor: {_colorLibrary.GetStudioColorForLDrawCode(brick.ldrawPart.ColorCode).LDDColorCode}";
                                if(!duplicatedWarningCheck.Contains(warning))
                                {
                                    Debug.LogWarning(warning);
                                    duplicatedWarningCheck.Add(warning);
                                }
                            }
                        }
                        

                        // The refID attribute and the stored refId take the same counter value,
                        // which the group brickRefs and step In elements later reference.
                        brick.refId = _currentBrickRefId++;
                        bricks.AppendChild(brickNode);
                        
                        foreach (var part in brick.parts)
                        {
                            XmlElement partNode = doc.CreateElement("Part");
                            // Part refIDs run across all bricks of the document, not per brick.
                            partNode.SetAttribute("refID", _currentPartRefId.ToString());
                            part.refId = _currentPartRefId;
                            _currentPartRefId++;
                            partNode.SetAttribute("designID",part.designID);
                            if (part.bones.Length == 1)
                            {
                                partNode.SetAttribute("partType","rigid");
                            }
                            else
                            {
                                partNode.SetAttribute("partType","flex");
                            }
                            partNode.SetAttribute("materials",part.materialID);
                            if (!String.IsNullOrEmpty(part.decoration))
                            {
                                partNode.SetAttribute("decoration",part.decoration);
                            }
                            brickNode.AppendChild(partNode);

                            List<string> flexData;
                            // When flex data is stored for this brick's lower-cased uuid, each
                            // entry's transformation value becomes a Bone. The value is cut from
                            // just after `transformation="` to just before the entry's last quote.
                            // The part's own bones are then skipped, and every part of that brick
                            // gets the same replacement bones.
                            if(uuidToFlexDataDic.TryGetValue(brickNode.GetAttribute("uuid").ToLower(), out flexData))
                            {
                                Debug.Log("Replace Flex elemeent: uuid="+brickNode.GetAttribute("uuid"));
                                foreach(var data in flexData)
                                {
                                    XmlElement boneNode = doc.CreateElement("Bone");
                                    boneNode.SetAttribute("refID", _currentBoneRefId.ToString());

                                    int startIndex = data.IndexOf("transformation") + "transformation=\"".Length;
                                    int endIndex = data.LastIndexOf("\"") - 1;
                                    var transformation = data.Substring(startIndex, endIndex - startIndex + 1);
                                
                                    boneNode.SetAttribute("transformation", transformation);
                                
                                
                                    partNode.AppendChild(boneNode);
                                    _currentBoneRefId++;
                                }
                                continue;
                            }
                            
                            foreach (var bone in part.bones)
                            {
                                // Twelve values, the rotation columns then the translation, in the
                                // invariant culture and without the rounding used for cameras.
                                var boneTransformation = currentTransformation * bone.transformation;
                                XmlElement boneNode = doc.CreateElement("Bone");
                                boneNode.SetAttribute("refID", _currentBoneRefId.ToString());
                                boneNode.SetAttribute("transformation", boneTransformation.m00.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m10.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m20.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                                                               + "," + boneTransformation.m01.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m11.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m21.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                                                               + "," + boneTransformation.m02.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m12.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m22.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                                                               + "," + boneTransformation.m03.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m13.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + boneTransformation.m23.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                
                                
                                partNode.AppendChild(boneNode);
                                _currentBoneRefId++;
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Each group lists the refIds of its non-sub-model bricks, for example "3,4,7", and an
        /// empty list gives an empty brickRefs. Nested groups are written with the default
        /// outputExtraInfo of true. Brick output must already have run, or every refId would still
        /// be 0.
        /// </summary>
        private void OutputGroupLXFML(List<Group> brickGroups, XmlDocument doc, XmlElement parentGroup, bool outputExtraInfo = true)
        {
            foreach (var brickGroup in brickGroups)
            {
                List<string> bricksRefIds = new List<string>();
                for (int i = 0; i < brickGroup.bricks.Count; i++)
                {
                    if(!brickGroup.bricks[i].ldrawPart.Model.IsUserLevelSubModel)
                        bricksRefIds.Add(brickGroup.bricks[i].refId.ToString());
                }
                XmlElement groupNode = doc.CreateElement("Group");
                groupNode.SetAttribute("refID", brickGroup.refId.ToString());
                if (outputExtraInfo)
                {
                    groupNode.SetAttribute("transformation", "1,0,0,0,1,0,0,0,1,0,0,0");
                    groupNode.SetAttribute("pivot", "0,0,0");
                }

                string bricksRefIdsString = String.Join(",", bricksRefIds.ToArray());
                groupNode.SetAttribute("brickRefs", bricksRefIdsString);
                parentGroup.AppendChild(groupNode);
                
                if (brickGroup.subGroups.Count > 0)
                {
                    OutputGroupLXFML(brickGroup.subGroups, doc, groupNode);
                }

            }
        }

        /// <summary>
        /// Writes one Step per model step with a refID from a run-wide counter. Non-sub-model
        /// bricks become In references and user-level sub models become SubBuild elements holding
        /// their own steps. The dictionary is indexed directly, so every step reached here must
        /// have been registered during parsing.
        /// </summary>
        private void OutputStepLXFML(LDrawModel subModel, XmlDocument doc, XmlElement parentNode, Matrix4x4 parentCombiledMatrix, List<LDrawPart> accessPath = null)
        {
            foreach (var step in subModel.Steps)
            {
                Ins_SerializedLDrawStep serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false);

                CameraControlInfo cameraControlInfoForStep = null;

                _serializedStepToFlattenCameraInfo.TryGetValue(serializedStep, out cameraControlInfoForStep);
                
                XmlElement stepNode = doc.CreateElement("Step");

                if (!string.IsNullOrEmpty(step.Desc))
                {
                    stepNode.SetAttribute("name", step.Desc);
                }

                stepNode.SetAttribute("refID", _currentStepRefId.ToString());
                if (cameraControlInfoForStep != null)
                {
                    // The step camera's stored rotation in radians is converted to degrees and
                    // then combined with the inverse of the accumulated sub model rotation.
                    Quaternion cameraRotation = Quaternion.Euler(Mathf.Rad2Deg * cameraControlInfoForStep.rotationForModel_x, Mathf.Rad2Deg * cameraControlInfoForStep.rotationForModel_y, Mathf.Rad2Deg * cameraControlInfoForStep.rotationForModel_z) * parentCombiledMatrix.inverse.rotation;
                    var cameraRotationEulerAngle = cameraRotation.eulerAngles;

                    // Only the very first step gets cameraType "standard" when it has a camera;
                    // steps without a camera always get it.
                    if (_currentStepRefId == 0)
                    {
                        stepNode.SetAttribute("cameraType", "standard");
                    }
                    stepNode.SetAttribute("rotation", $"{-cameraRotationEulerAngle.x},{cameraRotationEulerAngle.y - 90},{-cameraRotationEulerAngle.z}");

                    Vector3 cameraTargetPos = cameraControlInfoForStep.targetPos;
                    // The pivot uses the same 0.04 factor and y flip as the camera positions, so a
                    // target of (25, 50, 0) gives "1,-2,0".
                    stepNode.SetAttribute("pivot", $"{cameraTargetPos.x * 0.04f},{-cameraTargetPos.y * 0.04f},{cameraTargetPos.z * 0.04f}");
                }
                else
                {
                    stepNode.SetAttribute("cameraType", "standard");
                }
                parentNode.AppendChild(stepNode);
                
                _currentStepRefId++;

                foreach (var brick in _serializedStepToBricksDic[serializedStep])
                {
                    if (brick.ldrawPart.Model.IsUserLevelSubModel)
                    {
                        XmlElement subBuildNode = doc.CreateElement("SubBuild");
                        subBuildNode.SetAttribute("refID", _currentSubBuildRefId.ToString());
                        stepNode.AppendChild(subBuildNode);
                        _currentSubBuildRefId++;
                        
                        List<LDrawPart> subModelAccessPath = new List<LDrawPart>();
                        if (accessPath != null)
                        {
                            subModelAccessPath.AddRange(accessPath);
                        }

                        subModelAccessPath.Add(brick.ldrawPart);
                        
                        // The child transform is combined in raw LDraw space because it only feeds
                        // the camera rotation calculation.
                        OutputStepLXFML(brick.ldrawPart.Model, doc, subBuildNode, parentCombiledMatrix * brick.ldrawPart.TransformMatrix, subModelAccessPath);
                    }
                    else
                    {
                        XmlElement inNode = doc.CreateElement("In");
                        inNode.SetAttribute("brickRef", brick.refId.ToString());
                        stepNode.AppendChild(inNode);
                    }
                }
                
            }
        }

        /// <summary>
        /// Writes the main Build element, whose uuid hashes "MainModel-" plus the model name, then
        /// nests one Build per user-level sub model part. Every other part becomes a Brick whose
        /// brickRef is the uuid built from the same kind of access path as in brick output.
        /// </summary>
        private void OutputConfigurationOfDesignLXFML(LDrawModel model, XmlDocument doc, XmlNode parentNode)
        {
            XmlElement buildNode = doc.CreateElement("Build");
            parentNode.AppendChild(buildNode);
            
            buildNode.SetAttribute("uuid", GenerateUUID("MainModel-" + model.ModelName));
            buildNode.SetAttribute("name", model.ModelName);
            
            foreach (var subModelPart in model.SubLDrawPartsList)
            {
                if (subModelPart.Model.IsUserLevelSubModel)
                {
                    List<LDrawPart> subModelAccessPath = new List<LDrawPart>();
                    subModelAccessPath.Add(subModelPart);
                    OutputConfigurationOfDesignLXFML(subModelPart, doc, buildNode, subModelAccessPath);
                }
                else
                {
                    OutputBrickToBuildLXFML(subModelPart, doc, buildNode);
                }
            }
        }
        
        /// <summary>
        /// The brickRef holds a uuid, not a numeric refID, built from the part and the access path
        /// of its enclosing sub model.
        /// </summary>
        private void OutputBrickToBuildLXFML(LDrawPart part, XmlDocument doc, XmlNode parentNode, List<LDrawPart> accessPath = null)
        {
            XmlElement brickNode = doc.CreateElement("Brick");
            parentNode.AppendChild(brickNode);
            
            brickNode.SetAttribute("brickRef", GenerateUUID(part, accessPath));
        }

        /// <summary>
        /// The access path here includes the sub model part itself, so its children's uuids match
        /// those written by brick output inside that sub model.
        /// </summary>
        private void OutputConfigurationOfDesignLXFML(LDrawPart submodelPart, XmlDocument doc, XmlNode parentNode, List<LDrawPart> accessPath)
        {
            XmlElement buildNode = doc.CreateElement("Build");
            parentNode.AppendChild(buildNode);
            
            buildNode.SetAttribute("uuid", GenerateUUID(submodelPart, accessPath));
            buildNode.SetAttribute("name", submodelPart.PartName);//model name

            foreach (var subModelPart in submodelPart.Model.SubLDrawPartsList)
            {
                if (subModelPart.Model.IsUserLevelSubModel)
                {
                    List<LDrawPart> subModelAccessPath = new List<LDrawPart>(accessPath);
                    subModelAccessPath.Add(subModelPart);
                    OutputConfigurationOfDesignLXFML(subModelPart, doc, buildNode, subModelAccessPath);
                }
                else
                {
                    OutputBrickToBuildLXFML(subModelPart, doc, buildNode, accessPath);
                }
            }
            
        }

        private readonly MD5 _md5 = MD5.Create();
        private string GenerateUUID(LDrawPart part, List<LDrawPart> accessPath = null)
        {
            // UIDs are joined with "-": an access path of UIDs 5 and 9 with part UID 12 gives
            // "5-9-12", and no path gives just "12".
            string stringForGeneratingUUID = (accessPath == null) ? $"{part.UID}" : $"{string.Join("-", accessPath.Select(p => $"{p.UID}"))}-{part.UID}";
            return GenerateUUID(stringForGeneratingUUID);
        }

        private string GenerateUUID(string stringForGeneratingUUID)
        {
            // The MD5 of the ASCII bytes gives 32 lowercase hex digits, laid out in 8-4-4-4-12
            // groups. The same input string always gives the same uuid.
            var hash = ToHex(_md5.ComputeHash(Encoding.ASCII.GetBytes(stringForGeneratingUUID)), false);
            return hash.Substring(0, 8) + "-" + hash.Substring(8, 4) + "-" + hash.Substring(12, 4) + "-" +
                                 hash.Substring(16, 4) + "-" + hash.Substring(20);
        }

        /// <summary>
        /// Two hex digits per byte, so byte 10 becomes "0a" in lowercase or "0A" in uppercase.
        /// </summary>
        private static string ToHex(byte[] bytes, bool upperCase)
        {            
            StringBuilder result = new StringBuilder(bytes.Length * 2);            
            for (int i = 0; i < bytes.Length; i++)                
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));            
            return result.ToString();
        }

        /// <summary>
        /// Each out list is built anew from the names collected in the latest conversion.
        /// </summary>
        public void GetMissingPartsInfoFromLastConversion(out List<PartInfo> nonExistingPartInfoList, out List<PartInfo> missingPartInfoList, out List<PartInfo> missingAssemblyInfoList, out List<PartInfo> missingDecorationsInfoList, out List<PartInfo> missingStickersInfoList)
        {
            nonExistingPartInfoList = NonExistingPartInfoList;
            missingPartInfoList = MissingPartInfoList;
            missingAssemblyInfoList = MissingAssemblyInfoList;
            missingDecorationsInfoList = MissingDecorationsInfoList;
            missingStickersInfoList = MissingStickersInfoList;
        }
        
        /// <summary>
        /// Each name gets ".dat" appended and a design id from lookups with empty type and colour,
        /// so only the generic table can match. The description comes from the model library when
        /// it finds the file.
        /// </summary>
        private List<PartInfo> NonExistingPartInfoList
        {
            get
            {
                List<PartInfo> nonExistingPartInfoList = new List<PartInfo>();
                foreach (var nonExistPart in _nonExistingParts)
                {
                    PartInfo partInfo = new PartInfo();
                    var ldrawPartName = string.Format("{0}.dat", nonExistPart);
                    partInfo.ldrawItemNo = ldrawPartName; 
                    GetDesignID("", "", ldrawPartName, out partInfo.lddItemNo);
                    var model = ModelLibrary.Instance.getModelForFileName(ldrawPartName, false);
                    if (model != null)
                    {
                        partInfo.description = model.Description;
                    }

                    nonExistingPartInfoList.Add(partInfo);
                }

                return nonExistingPartInfoList;
            }
        }

        private List<PartInfo> MissingPartInfoList
        {
            get
            {
                List<PartInfo> missingPartInfoList = new List<PartInfo>();
                foreach (var missingPart in _missingParts)
                {
                    PartInfo partInfo = new PartInfo();
                    var ldrawPartName = string.Format("{0}.dat", missingPart);
                    partInfo.ldrawItemNo = ldrawPartName;
                    // This lookup uses the name without ".dat", unlike the other report lists.
                    GetDesignID("", "", missingPart, out partInfo.lddItemNo);
                    var model = ModelLibrary.Instance.getModelForFileName(ldrawPartName, false);
                    if (model != null)
                    {
                        partInfo.description = model.Description;
                    }
                    missingPartInfoList.Add(partInfo);
                }

                return missingPartInfoList;
            }
        }

        private List<PartInfo> MissingAssemblyInfoList
        {
            get
            {
                List<PartInfo> missingPartInfoList = new List<PartInfo>();
                foreach (var missingPart in _missingAssemblies)
                {
                    PartInfo partInfo = new PartInfo();
                    var ldrawPartName = string.Format("{0}.dat", missingPart);
                    partInfo.ldrawItemNo = ldrawPartName;
                    GetDesignID("", "", ldrawPartName, out partInfo.lddItemNo);
                    var model = ModelLibrary.Instance.getModelForFileName(ldrawPartName, false);
                    if (model != null)
                    {
                        partInfo.description = model.Description;
                    }
                    missingPartInfoList.Add(partInfo);
                }

                return missingPartInfoList;
            }
        }

        private List<PartInfo> MissingDecorationsInfoList
        {
            get
            {
                List<PartInfo> missingDecorationsInfoList = new List<PartInfo>();
                foreach (var missingDecorations in _missingDecorations)
                {
                    PartInfo partInfo = new PartInfo();
                    var ldrawPartName = string.Format("{0}.dat", missingDecorations);
                    partInfo.ldrawItemNo = ldrawPartName;
                    GetDesignID("", "", ldrawPartName, out partInfo.lddItemNo);
                    var model = ModelLibrary.Instance.getModelForFileName(ldrawPartName, false);
                    if (model != null)
                    {
                        partInfo.description = model.Description;
                    }
                    missingDecorationsInfoList.Add(partInfo);
                }

                return missingDecorationsInfoList;
            }
        }

        private List<PartInfo> MissingStickersInfoList
        {
            get
            {
                List<PartInfo> missingStickersInfoList = new List<PartInfo>();
                foreach (var missingSticker in _missingStickers)
                {
                    PartInfo partInfo = new PartInfo();
                    var ldrawPartName = string.Format("{0}.dat", missingSticker);
                    partInfo.ldrawItemNo = ldrawPartName;
                    GetDesignID("", "", ldrawPartName, out partInfo.lddItemNo);
                    var model = ModelLibrary.Instance.getModelForFileName(ldrawPartName, false);
                    if (model != null)
                    {
                        partInfo.description = model.Description;
                    }
                    missingStickersInfoList.Add(partInfo);
                }

                return missingStickersInfoList;
            }
        }

        /// <summary>
        /// Only non-empty categories are returned, keyed by their message. The values are the live
        /// lists of the latest run, which the next Clear replaces with new instances.
        /// </summary>
        public Dictionary<string, List<string>> GetErrors()
        {
            var errors = new Dictionary<string,List<string>>();
            
            if (_missingAssemblies.Count > 0)
            {
                errors.Add("The following assemblies could not be found. Replace with individual parts if possible in Studio, or add assemblies in ldrawassembly.xml translation file.",_missingAssemblies);
            }
            if (_missingDecorations.Count > 0)
            {
                errors.Add("The following bricks contained decorations, which have been removed. Add them manually after creation.",_missingDecorations);
            }
            if (_missingStickers.Count > 0)
            {
                errors.Add("The following bricks contained stickers, which have been removed. There is no support for stickers from Studio.",_missingStickers);
            }
            if (_missingMaterials.Count > 0)
            {
                errors.Add("The following materials could not be found. Use alternative materials if possible in Studio, or add mapping to known material in ldraw.xml translation file.",_missingMaterials);
            }
            if (_legacyMaterials.Count > 0)
            {
                errors.Add("The following materials were only found as legacy materials. Use alternative materials if possible in Studio.",_legacyMaterials);
            }
            if (_nonExistingParts.Count > 0)
            {
                errors.Add("The following parts could not be found. Use alternative parts if possible in Studio, or add mapping to known part in ldraw.xml translation file.",_nonExistingParts);
            }
            if (_changedParts.Count > 0)
            {
                errors.Add("The following parts were changed to an alternative part.",_changedParts);
            }
            if (_legacyParts.Count > 0)
            {
                errors.Add("The following parts were only found as legacy parts. Colliders and connectivity information will not be available for these parts. Use alternative parts if possible in Studio.",_legacyParts);
            }
            if (_missingParts.Count > 0)
            {
                errors.Add("The following parts have no transformation in ldraw.xml translation file. Use alternative parts if possible in Studio, or add them manually.",_missingParts);
            }
            
            return errors;
        }

        /// <summary>
        /// Bag that receives each parsed non-sub-model brick; set for the first step and switched
        /// on "BAG" step descriptions.
        /// </summary>
        private Group _currentBag;
        /// <summary>
        /// Bags indexed by step description, so a repeated "BAG" name makes that earlier bag
        /// current again instead of creating a new one.
        /// </summary>
        private Dictionary<string, Group> _bagsDic;
        
        private int _currentGroupRefId;
        private int _currentBrickRefId;
        private int _currentPartRefId;
        private int _currentBoneRefId;
        private int _currentStepRefId;
        private int _currentSubBuildRefId;
        private List<Group> _brickGroups;
        /// <summary>
        /// Bag groups in creation order; these are written under the "BOMBags" group system.
        /// </summary>
        private List<Group> _brickGroupsForBag;
        
        
        /// <summary>
        /// Step key to brick list: filled during parsing and read by brick and step output.
        /// </summary>
        private Dictionary<Ins_SerializedLDrawStep, List<Brick>> _serializedStepToBricksDic;
        /// <summary>
        /// Index in this list is the camera's refID in the output.
        /// </summary>
        private List<CameraControlInfo> _cameraInfoList;
        private bool _hasDefaultCameraForBricks;
        /// <summary>
        /// Per-step camera copies already moved into main-model space; step output reads them to
        /// write rotation and pivot.
        /// </summary>
        private Dictionary<Ins_SerializedLDrawStep, CameraControlInfo> _serializedStepToFlattenCameraInfo;
        /// <summary>
        /// Collects element ids written to itemNos during the current run; cleared by Clear.
        /// </summary>
        private HashSet<string> duplicationCheck = new HashSet<string>();
        
        
        //mapping info.
        private Dictionary<string, Dictionary<string,string>> _ldrawBrickToLEGOBrickDic;
        /// <summary>
        /// Outer key is the type key as in the design-id table; the value pairs a LEGO design id
        /// with a decoration value.
        /// </summary>
        private Dictionary<string, Dictionary<string, KeyValuePair<string, string>>> _ldrawBrickToLEGODecorationBrickDic;
        private Dictionary<string, Dictionary<string, Matrix4x4>> _ldrawBrickToTransformationDic;
        private Dictionary<string, List<AssemblyPart>> _ldrawToAssemblyInfoDic;
        private Dictionary<string, XmlNodeList> _ldrawToLDDAssemblyChildNodesInfoDic;
        /// <summary>
        /// Layouts keyed by LDraw file name, each slot a colon-split string array whose empty
        /// fields take the part's colour.
        /// </summary>
        private Dictionary<string, List<string[]>> _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic;
        /// <summary>
        /// Per-file bone length vectors; each is added to the offset of the next bone.
        /// </summary>
        private Dictionary<string, Vector3[]> _ldrawBrickToLEGOFlexibleBrickDic;
        private List<string> _missingAssemblies;
        private List<string> _missingDecorations;
        private List<string> _missingStickers;
        private List<string> _missingMaterials;
        private List<string> _legacyMaterials;
        private List<string> _nonExistingParts;
        private List<string> _changedParts;
        private List<string> _legacyParts;
        private List<string> _missingParts;

        /// <summary>
        /// Warning texts already logged, so each element-id warning appears once per converter
        /// instance.
        /// </summary>
        private HashSet<string> duplicatedWarningCheck = new HashSet<string>();

        /// <summary>
        /// Keyed by lower-cased brick uuid; each string must contain a transformation attribute
        /// value, which replaces the bones computed for that brick's parts.
        /// </summary>
        private Dictionary<string,List<string>> uuidToFlexDataDic = new Dictionary<string,List<string>>();
    }
}
