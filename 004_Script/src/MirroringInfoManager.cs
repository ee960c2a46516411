/*
 * Builds a table of part-substitution rules for mirroring and uses it to produce the mirror image
 * of an LDraw part across a plane perpendicular to X. The constructor reads the tab-separated
 * definition file from the application data directory and then from each sorted parts-update
 * subfolder. Later rows overwrite earlier ones for the same part name. GetMirroredPart reads that
 * table as it mirrors each kind of part. It recurses through submodels and modified assemblies,
 * rebuilds flexed flexible parts with reflected meshes, and swaps ordinary parts for their listed
 * counterparts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Script.Services;
using Script.Supports;
using Studio.Common;
using UnityEngine;

public class MirroringInfoManager
{
    #region ========== Data ==========

    /// <summary>
    /// Name of the definition file looked for both in the application data directory and in each
    /// parts-update subfolder.
    /// </summary>
    public const string MirroredPartDefinitionFileName = "StudioMirroredPartDefinition.txt";

    /// <summary>
    /// Backing field for the lazily created shared instance.
    /// </summary>
    private static MirroringInfoManager _instance;

    private readonly FileSystemService _fileSystemService;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    /// <summary>
    /// Keyed by trimmed, lowercased part name. Each row adds its forward entry and, unless both
    /// names match, a reverse entry, so the last row or file to write a key wins.
    /// </summary>
    public Dictionary<string, MirroringInfo> partNameToMirroringInfo;

    /// <summary>
    /// Looked up by source model in GetMirroredPart; a hit skips building a new model and mirroring
    /// its children.
    /// </summary>
    private Dictionary<LDrawModel, LDrawModel> ldrawModelToMirroredModelDic = new Dictionary<LDrawModel, LDrawModel>();

    #endregion

    #region ========== Accessors ==========

    /// <summary>
    /// Created on first access with NewPartsUpdatePathList.Instance, so the first read triggers all
    /// the file loading done in the constructor.
    /// </summary>
    public static MirroringInfoManager Instacne
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MirroringInfoManager(NewPartsUpdatePathList.Instance);
            }
            return _instance;
        }
    }

    #endregion

    #region ========== Public Methods ==========

    /// <summary>
    /// Returns null for a name with no entry. Names are stored trimmed and lowercased, so a lookup
    /// only matches in that form.
    /// </summary>
    public MirroringInfo GetMirroringInfo(string ldrawFileName)
    {
        MirroringInfo info;
        if (partNameToMirroringInfo.TryGetValue(ldrawFileName, out info))
        {
            return info;
        }
        return null;
    }
    #endregion

    #region ========== Private Methods ==========

    /// <summary>
    /// Loads the base file first and then the update subfolders in the order
    /// GetSortedNewPartsSubFolders gives. A row in a later folder replaces any earlier entry with
    /// the same from-name.
    /// </summary>
    public MirroringInfoManager(INewPartsUpdatePathList newPartsUpdatePathList)
    {
        this.partNameToMirroringInfo = new Dictionary<string, MirroringInfo>();
        _fileSystemService = FileSystemService.Instance;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        
        this.loadMirroredPartInfoFromLocal(Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory, MirroredPartDefinitionFileName));

        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            var partUpdatesSubFoldersWithMirroringInfo = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
            foreach (var eachSubFolder in partUpdatesSubFoldersWithMirroringInfo)
            {
                var mappingFilePath = Path.Combine(eachSubFolder, MirroredPartDefinitionFileName);
                if (_fileSystemService.FileExists(mappingFilePath))
                {
                    this.loadMirroredPartInfoFromLocal(mappingFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Parses one definition file into partNameToMirroringInfo, skipping the first line as a
    /// header. Every other row needs at least eight tab-separated columns: from-name, to-name,
    /// three position offsets and three Euler angles in degrees, with an optional ninth column.
    /// Shorter rows are skipped, and a row whose numbers fail to parse is logged and skipped
    /// without stopping the rest.
    /// </summary>
    public void loadMirroredPartInfoFromLocal(string mappingFilePath = null)
    {
        if (mappingFilePath == null)
        {
            mappingFilePath = Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory, MirroredPartDefinitionFileName);
        }

        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist");
            return;
        }
        
        Debug.Log("Load Mirrored Part Info");

        MirroringInfo mirroringInfo;
        MirroringInfo mirroringInfo2;
        
        var mappingInfoLines = _fileSystemService.ReadAllLines(mappingFilePath);
        // A file that is empty or has only a header line holds no rules.
        if (mappingInfoLines.Length <= 1)
        {
            Debug.Log("There are no Mirrored parts in the Mapping File");
            return;
        }

        for (int t = 1; t < mappingInfoLines.Length; t++)
        {
            
            string[] s = mappingInfoLines[t].Split('\t');
            if (s.Length < 8)
                continue;

            try
            {
                mirroringInfo = new MirroringInfo();

                mirroringInfo.fromPartName = s[0].Trim().ToLower();
                mirroringInfo.toPartName = s[1].Trim().ToLower();
                // Numbers are parsed with the invariant culture, so "0.5" is read as one half
                // whatever the system's decimal separator is.
                mirroringInfo.posDelta =  new Vector3(float.Parse(s[2], CultureInfo.InvariantCulture), float.Parse(s[3], CultureInfo.InvariantCulture), float.Parse(s[4], CultureInfo.InvariantCulture));
                mirroringInfo.quaternion = Quaternion.Euler(float.Parse(s[5], CultureInfo.InvariantCulture), float.Parse(s[6], CultureInfo.InvariantCulture), float.Parse(s[7], CultureInfo.InvariantCulture));
                // Only a ninth column equal to exactly "None Symetric" marks the entry; a missing
                // ninth column leaves it false.
                mirroringInfo.isNonSymetric = s.Length > 8 && s[8].Equals("None Symetric");
                this.partNameToMirroringInfo[mirroringInfo.fromPartName] = mirroringInfo;

                // A part that mirrors to itself gets no reverse entry, since one would overwrite
                // the forward entry under the same key.
                if (mirroringInfo.fromPartName.ToLower().Equals(mirroringInfo.toPartName.ToLower()))
                {
                    continue;
                }

                // The reverse rule maps the to-part back to the from-part with offset and Euler
                // angles negated. For example, an offset of (2,0,-1) becomes (-2,0,1) and angles
                // (0,90,0) become (0,-90,0).
                mirroringInfo2 = new MirroringInfo();
                mirroringInfo2.fromPartName = mirroringInfo.toPartName;
                mirroringInfo2.toPartName = mirroringInfo.fromPartName;

                mirroringInfo2.posDelta = -1f * mirroringInfo.posDelta;
                mirroringInfo2.quaternion.eulerAngles = -1f * mirroringInfo.quaternion.eulerAngles;
                this.partNameToMirroringInfo[mirroringInfo2.fromPartName] = mirroringInfo2;
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>
    /// Returns a new part that mirrors part across the plane x = planeXValue in world space.
    /// parentTransformMatrix carries part's space into world space. At the end the result's
    /// transform is expressed relative to mirroredParentTransformMatrix, so it can sit under the
    /// mirrored parent. Recursive calls pass down the accumulated source transform and the mirrored
    /// transform of each level.
    /// </summary>
    public LDrawPart GetMirroredPart(LDrawPart part, float planeXValue, Matrix4x4 parentTransformMatrix, Matrix4x4 mirroredParentTransformMatrix)
    {
		LDrawPart mirroredPart = null;

        // Position and center are taken into world space; the center, not the origin, is what gets
        // reflected.
        Vector3 pos = parentTransformMatrix.MultiplyPoint3x4(part.Position);
        Vector3 ptCenter = parentTransformMatrix.MultiplyPoint3x4(part.getCenter());
        Quaternion temp_quaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentTransformMatrix * part.TransformMatrix);
        // Negating y and z of the world rotation gives that rotation reflected across a plane
        // normal to X; a turn about Y becomes the same turn in the opposite sense.
        Quaternion quaternion = new Quaternion(temp_quaternion.x, temp_quaternion.y * -1, temp_quaternion.z * -1, temp_quaternion.w);

        // Submodels and modified assemblies become a new model whose child parts are each mirrored
        // by a recursive call.
        if (part.Model.IsUserLevelSubModel || part.Model.IsModifiedAssemblyBrick)    //IsModifiedAssemblyBrick 是指StudioMod后的组装件
        {
            mirroredPart = new LDrawPart();

            mirroredPart.ColorCode = part.ColorCode;
            mirroredPart.TransformMatrix = Matrix4x4.TRS(pos, quaternion, Vector3.one);

            Vector3 originalCenter = mirroredPart.getCenter();
            if(mirroredPart.Model == null)
            {
                //最外面的一层LDrawPart是没有mesh的，所以返回的中心是LDrawPart的Position，所以找这层的part的非mf的中心
                originalCenter = part.getCenter();
            }
            // Puts the center at its reflection 2·planeXValue − center.x, then adds pos −
            // originalCenter to turn that center back into an origin. For example, plane 10 and
            // center x 14 give a mirrored center x of 6.
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - ptCenter.x), ptCenter.y, ptCenter.z) + pos - originalCenter;

            LDrawModel newModel;
            // A model found in ldrawModelToMirroredModelDic is reused as is; otherwise a new model
            // is built and each child part is mirrored into it.
            if (!this.ldrawModelToMirroredModelDic.TryGetValue(part.Model, out newModel))
            {

				newModel = new LDrawModel();

                newModel.IsSubModel = true;
                newModel.isNullModel = false;
                newModel.IsParsed = true;
				newModel.IsBLItem = part.Model.IsBLItem;
                newModel.OriginalFilename = part.Model.OriginalFilename;
                newModel.PartInfo = part.Model.PartInfo;

                // Modified assemblies keep their description and model names, and only the file
                // name gets the suffix; user submodels get the suffix on every name.
                if (part.Model.IsModifiedAssemblyBrick)    //IsModifiedAssemblyBrick 包含StudioMod后的组装件
                {
                    newModel.Description = part.Model.Description;
                    newModel.ModelNameWOExt = part.Model.ModelNameWOExt;
                    newModel.ModelName = part.Model.ModelName;

                    newModel.ldrawModelName = newModel.FileName = part.Model.FileName + "_Mirrored";
                }
                else
                {
                    newModel.Description = part.Model.Description + "_Mirrored";
                    newModel.ModelNameWOExt = newModel.ldrawModelName = newModel.FileName = newModel.ModelName = part.Model.FileName + "_Mirrored";
                }

				LDrawStep ldrawStep;
                // Children receive this part's world transform as their source parent and, as
                // their mirrored parent, the mirrored part's transform taken after its position is
                // set.
                Matrix4x4 parent_transformMatrix = parentTransformMatrix * part.TransformMatrix, mirrored_parent_transformMatrix = mirroredPart.TransformMatrix;
				foreach(LDrawStep toBeMirroredStep  in part.Model.Steps)
				{
                    ldrawStep = new LDrawStep();
					newModel.addStep(ldrawStep);
					
					foreach(LDrawPrimitive toBeMirroredSubPrimitive in toBeMirroredStep.SubPrimitives)
					{
						// Only LDrawPart children are mirrored; other primitives in the step are
						// left out of the new model.
						if(toBeMirroredSubPrimitive is LDrawPart)
						{
							ldrawStep.addSubPrimitive(this.GetMirroredPart(toBeMirroredSubPrimitive as LDrawPart, planeXValue, parent_transformMatrix, mirrored_parent_transformMatrix), true);
						}
					}
				}
            }
            // The part name points at the new model's file name, which carries the _Mirrored
            // suffix.
            mirroredPart.PartName = newModel.FileName;
            mirroredPart.Model = newModel;
		}
        else if (part.Model.IsFlexedFlexibleBrick)
        {
            LDrawModel temp = null;
            // The flexed part is rebuilt from the source and passed to FlexibleBrickManager to
            // generate a new model. Its pieces are then reflected in place about that model's
            // bounds center on X.
            mirroredPart = new LDrawPart(part, false, null, true);
            mirroredPart = FlexibleBrickManager.Instance.generateNewFlexibleLDrawPart(mirroredPart);

            //删除这个柔性组件单独生成的连接关系，不然这些连接关系会单独显示在3DView中
            GlobalConnectivityManager.Instance.removePart(null, part);
            
            temp = mirroredPart.Model;

            mirroredPart.TransformMatrix = Matrix4x4.TRS(pos, quaternion, Vector3.one);
            Vector3 originalCenter = mirroredPart.getCenter();
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - ptCenter.x), ptCenter.y, ptCenter.z) + pos - originalCenter;

            // Every flip in this branch reflects x about this center as x' = 2·c − x; e.g. c = 5
            // and x = 7 give 3.
            Vector3 mFModelCenter = temp.Bounds.center;

            foreach (var eachStep in temp.Steps)
            {
                foreach (var eachSubPrimitive in eachStep.SubPrimitives)
                {
                    if (eachSubPrimitive is LDrawPart)
                    {
                        var eachSubPart = eachSubPrimitive as LDrawPart;
                        // Each piece drops its connectivity, stud and hole lists, as does the
                        // whole part at the end of this branch.
                        eachSubPart.ConnectivityList = null;
                        eachSubPart.StudMatrixItemList = null;
                        eachSubPart.HoleMatrixItemList = null;

                        // Generated-mesh pieces are reflected vertex by vertex on a copy of the
                        // mesh, so the source model's mesh stays unchanged.
                        if (eachSubPart.Model.IsModelForGeneratedMesh)
                        {
                            var newMesh = UnityEngine.Object.Instantiate(eachSubPart.Model.MeshForFace);
                            var newMeshVertices = newMesh.vertices;
                            for (int t=0;t< newMeshVertices.Length;t++)
                            {
                                newMeshVertices[t] = new Vector3(newMeshVertices[t].x+(mFModelCenter.x- newMeshVertices[t].x)*2, newMeshVertices[t].y, newMeshVertices[t].z);
                            }
                            newMesh.vertices = newMeshVertices;
                            var newMeshNormals = newMesh.normals;
                            // Reflecting along X flips normals by negating their x component.
                            for (int t = 0; t < newMeshNormals.Length; t++)
                            {
                                newMeshNormals[t].x = -newMeshNormals[t].x;
                            }
                            newMesh.normals = newMeshNormals;
                            // A reflection reverses triangle winding, so the last two indices of
                            // every triangle are swapped, e.g. (0,1,2) becomes (0,2,1). Without
                            // this, front faces would be treated as back faces.
                            for (int sub = 0; sub < newMesh.subMeshCount; sub++)
                            {
                                var tris = newMesh.GetTriangles(sub);
                                for (int t = 0; t + 2 < tris.Length; t += 3)
                                {
                                    var swap = tris[t + 1];
                                    tris[t + 1] = tris[t + 2];
                                    tris[t + 2] = swap;
                                }
                                newMesh.SetTriangles(tris, sub);
                            }
                            eachSubPart.Model.meshForFace = newMesh;
                            continue;
                        }

                        // Get the quaternion of the current transform.
                        Quaternion curQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(eachSubPart.TransformMatrix);
                        // Other pieces get the same y/z-negated rotation as the top part, followed
                        // by any table rotation for their file name.
                        curQuaternion = new Quaternion(curQuaternion.x, -curQuaternion.y, -curQuaternion.z, curQuaternion.w);

                        string fileName;
                        // The model's original file name is preferred over PartName as the table
                        // key.
                        if (eachSubPart.Model != null && !String.IsNullOrEmpty(eachSubPart.Model.OriginalFilename))
                            fileName = eachSubPart.Model.OriginalFilename;
                        else
                            fileName = eachSubPart.PartName;

                        MirroringInfo mirroringInfo;
                        if (this.partNameToMirroringInfo.TryGetValue(fileName, out mirroringInfo))
                        {
                            curQuaternion *= mirroringInfo.quaternion;
                        }

                        var oldPos = eachSubPart.Position;
                        var oldCenter = eachSubPart.getCenter();
                        // The transform is rebuilt at the old position with the new rotation,
                        // keeping the piece's scale. The center is read before and after, so the
                        // shift the rotation causes can be undone.
                        eachSubPart.TransformMatrix = Matrix4x4.TRS(oldPos, curQuaternion, eachSubPart.Scale);

                        var newCenter = eachSubPart.getCenter();
                        // Moves the piece so its old center lands at its reflection about the
                        // bounds center, then corrects by oldCenter − newCenter. For example, c =
                        // 5 and an old center x of 7 shift the position by −4 in x.
                        eachSubPart.Position = new Vector3(oldPos.x + (mFModelCenter.x - oldCenter.x) * 2, oldPos.y, oldPos.z)+ (oldCenter - newCenter);
                    }
                }
            }
            // The control-point spacing is taken from the source model.
            temp.ControlPointUnitLength = part.Model.ControlPointUnitLength;
            //获取其控制点
            if (mirroredPart.Model.ControlPointPositionForFlexiblePart != null)
            {
                // Each control point is reflected about the same center, so the flexible part's
                // curve follows its mirrored pieces.
                for (int t2 = 0; t2 < mirroredPart.Model.ControlPointPositionForFlexiblePart.Count; t2++)
                {
                    Vector3 oldPositon = mirroredPart.Model.ControlPointPositionForFlexiblePart[t2];
                    mirroredPart.Model.ControlPointPositionForFlexiblePart[t2] = new Vector3( oldPositon.x+ (mFModelCenter.x- oldPositon.x)*2, oldPositon.y, oldPositon.z);
                }
            }

            mirroredPart.ConnectivityList = null;
            mirroredPart.StudMatrixItemList = null;
            mirroredPart.HoleMatrixItemList = null;
        }
        else
        {
            // Ordinary parts: a table entry for the part name swaps in the counterpart part,
            // applies the entry's rotation after the mirrored rotation and contributes its offset.
            // Without an entry, the part is rebuilt from the source with only the mirrored
            // transform.
            MirroringInfo mirroringInfo;
            Vector3 posDelta = Vector3.zero;

            //该part有镜像后发生的替换LDraw addPart.dat
            if (this.partNameToMirroringInfo.TryGetValue(part.PartName, out mirroringInfo))
            {
                mirroredPart = new LDrawPart(mirroringInfo.toPartName);
                mirroredPart.ColorCode = part.ColorCode;
                posDelta = mirroringInfo.posDelta;
                quaternion = quaternion * mirroringInfo.quaternion;
            }
            else
            {
                mirroredPart = new LDrawPart(part, false, null, true);
            }

            mirroredPart.TransformMatrix = Matrix4x4.TRS(pos, quaternion, Vector3.one);

            // Offset from the part's center to its origin, which the final position adds to the
            // reflected center.
            Vector3 mirroredBrickPos;
            if (mirroredPart.Model == null)
            {
                // 最外面一层LDrawPart没有Mesh，返回的中心为LDrawPart的Position，因此需要根据镜像后的矩阵变换得到镜像前的中心
                mirroredBrickPos = pos - part.getCenter(mirroredPart.TransformMatrix);
                mirroredBrickPos.x *= -1;
            }
            else
            {
                // 镜像后的积木取其中心进行镜像计算得到新的Transform
                mirroredBrickPos = pos - mirroredPart.getCenter();
            }

            // The table offset is turned by the inverse of the source world rotation before being
            // added. With no entry, posDelta stays zero and only the reflected center and offset
            // count.
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - ptCenter.x), ptCenter.y, ptCenter.z) + mirroredBrickPos + Quaternion.Inverse(temp_quaternion) * posDelta;
        }
		
        // Converts the mirrored world transform into the space of the mirrored parent; for
        // example, an identity parent leaves the world transform as is.
        Matrix4x4 temp1 = mirroredParentTransformMatrix.inverse;
		mirroredPart.TransformMatrix = temp1 * mirroredPart.TransformMatrix;
		return mirroredPart;
	}
    #endregion
}
