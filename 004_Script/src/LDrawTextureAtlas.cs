/*
 * Packs all registered textures into one atlas, maps them as UVs onto matching parts of an LDraw
 * mesh tree, and hands out materials that sample that atlas. Callers register textures with
 * AddInfo under a path of child indices. OptimizeMode then builds the atlas once, walks the
 * mesh-info tree to assign UVs along each path, and writes the flattened result back into the
 * model. GetMaterial and GetMaterialForIns keep separate per-color caches of materials copied from
 * two shared base materials. Static helpers rebuild atlas models for web output, and
 * writeAtlasModelToBuilder writes the atlas as a base64 PNG followed by triangle and edge lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class LDrawTextureAtlas
{
    /// <summary>
    /// Shared by all instances and loaded lazily. Each is an instantiated copy of a resource, and
    /// each per-color material is a further copy of it.
    /// </summary>
    private static Material s_baseMaterialOpaque;
    private static Material s_baseMaterialTransparent;
    private Texture2D m_atlasTexture;
    private Dictionary<int, Material> m_materialDic;
    private Dictionary<int, Material> m_materialDicForIns;
    /// <summary>
    /// Keys are arrays, which the dictionary compares by reference. AddInfo therefore finds
    /// existing paths by their contents with EqualPath rather than by lookup.
    /// </summary>
    private Dictionary<int[], List<LDrawTextureInfo>> m_pathToInfoDic;

    public LDrawTextureAtlas()
    {
        m_pathToInfoDic = new Dictionary<int[], List<LDrawTextureInfo>>();
        this.m_atlasTexture = (Texture2D)null;
        m_materialDic = new Dictionary<int, Material>();
        m_materialDicForIns = new Dictionary<int, Material>();
    }

    /// <summary>
    /// Atlas side limit in pixels: the smaller of 16384 and what the device reports. RearrangeAtlas
    /// uses it both as the row-wrap width and as the height cap.
    /// </summary>
    private int MaxTextureSize =>
        Mathf.Min(16384, SystemInfo.maxTextureSize);

    public Texture2D AtlasTexture => this.m_atlasTexture;

    private static Material BaseMaterialOpaque
    {
        get
        {
            // Unity's overloaded equality also treats a destroyed material as null, so a destroyed
            // base is loaded again on the next access.
            if ((UnityEngine.Object)s_baseMaterialOpaque == (UnityEngine.Object)null)
                s_baseMaterialOpaque = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Materials/TextureOpaque")) as Material;
            return s_baseMaterialOpaque;
        }
    }

    private static Material BaseMaterialTransparent
    {
        get
        {
            if ((UnityEngine.Object)s_baseMaterialTransparent == (UnityEngine.Object)null)
                s_baseMaterialTransparent = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Materials/TextureTransparent")) as Material;
            return s_baseMaterialTransparent;
        }
    }

    /// <summary>
    /// Builds the atlas on the first call only. Later calls reuse the existing texture, so infos
    /// added after the first build are not packed in. Returns whether an atlas exists afterwards.
    /// </summary>
    public bool LoadAtlas()
    {
        if ((UnityEngine.Object)this.m_atlasTexture == (UnityEngine.Object)null)
            this.RearrangeAtlas();
        return (UnityEngine.Object)this.m_atlasTexture != (UnityEngine.Object)null;
    }

    public void Initialize(LDrawModel model)
    {
    }


    /// <summary>
    /// A null path is stored as {-1}, which GetTargetMeshInfoFromPath reads as the root mesh info.
    /// Infos whose paths match element by element share one list. The new path array becomes a key
    /// only when no equal key exists yet.
    /// </summary>
    public void AddInfo(int[] newPath, LDrawTextureInfo newInfo)
    {
        if (newPath == null)
            newPath = new int[] { -1 };
        List<LDrawTextureInfo> ldrawTextureInfoList = (List<LDrawTextureInfo>)null;
        foreach (KeyValuePair<int[], List<LDrawTextureInfo>> keyValuePair in this.m_pathToInfoDic)
        {
            int[] key = keyValuePair.Key;
            if (EqualPath(newPath, key))
            {
                ldrawTextureInfoList = keyValuePair.Value;
                break;
            }
        }
        if (ldrawTextureInfoList == null)
        {
            ldrawTextureInfoList = new List<LDrawTextureInfo>();
            this.m_pathToInfoDic.Add(newPath, ldrawTextureInfoList);
        }
        ldrawTextureInfoList.Add(newInfo);
    }

    /// <summary>
    /// Both arrays must be non-null. Equal means the same length and the same values in the same
    /// order, so {1,2} and {2,1} differ.
    /// </summary>
    public static bool EqualPath(int[] pathA, int[] pathB)
    {
        if (pathA.Length != pathB.Length)
            return false;
        for (int index = 0; index < pathA.Length; ++index)
        {
            if (pathA[index] != pathB[index])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Packs every info into rows and draws them into a new texture. The placement pass must follow
    /// exactly the same wrap rule as the sizing passes, because it reads the sizes again and relies
    /// on them fitting the computed atlas dimensions.
    /// </summary>
    private void RearrangeAtlas()
    {
        List<LDrawTextureInfo> ldrawTextureInfoList = new List<LDrawTextureInfo>();
        foreach (List<LDrawTextureInfo> collection in this.m_pathToInfoDic.Values)
            ldrawTextureInfoList.AddRange(collection);
        // Sorted by ascending total height, so the last item placed in a row is its tallest. That
        // is why each pass simply sets rowHeight to the latest height instead of taking a maximum.
        ldrawTextureInfoList.Sort((infoA, infoB) =>
        {
            int totalWidth1;
            int totalHeight1;
            infoA.CalculateTotalTextureSize(out totalWidth1, out totalHeight1);
            int totalWidth2;
            int totalHeight2;
            infoB.CalculateTotalTextureSize(out totalWidth2, out totalHeight2);
            return totalHeight1.CompareTo(totalHeight2);
        });
        int rowX = 0;
        int finishedRowsHeight = 0;
        int width = 0;
        int height = 0;
        int rowHeight = 0;
        int atlasWidth = 0;
        // First pass of shelf packing. The first value moves across the row, and the row wraps
        // once adding an item would pass MaxTextureSize. finishedRowsHeight collects the heights of
        // the finished rows.
        foreach (LDrawTextureInfo ldrawTextureInfo in ldrawTextureInfoList)
        {
            ldrawTextureInfo.CalculateTotalTextureSize(out width, out height);
            // Example with a limit of 16384: widths 10000 then 8000, with heights 100 then 200.
            // The first item fills row one. 10000+8000 passes the limit, so the second item starts
            // a new row, finishedRowsHeight becomes 100 and rowHeight 200, giving totalHeight 300
            // and atlasWidth 10000.
            if (rowX + width > this.MaxTextureSize)
            {
                rowX = 0;
                finishedRowsHeight += rowHeight;
            }
            rowX += width;
            atlasWidth = Mathf.Max(atlasWidth, rowX);
            rowHeight = height;
        }
        int totalHeight = finishedRowsHeight + rowHeight;
        // When the rows stack higher than the limit, every texture is scaled by one shared ratio
        // and the rows are measured again. Example: totalHeight 20000 with a limit of 16384 gives
        // a ratio of 0.8192, so a 1000x500 texture is resized to 819x410.
        if (totalHeight > this.MaxTextureSize)
        {
            float ratio = (float)this.MaxTextureSize / totalHeight;
            totalHeight = 0;
            rowX = 0;
            rowHeight = 0;
            atlasWidth = 0;
            foreach (LDrawTextureInfo ldrawTextureInfo in ldrawTextureInfoList)
            {
                // Resize receives the scaled size of Tex, and the totals are then asked for again
                // instead of scaling the old totals.
                ldrawTextureInfo.Resize(Mathf.RoundToInt((float)ldrawTextureInfo.Tex.width * ratio), Mathf.RoundToInt((float)ldrawTextureInfo.Tex.height * ratio));
                ldrawTextureInfo.CalculateTotalTextureSize(out width, out height);
                if (rowX + width > this.MaxTextureSize)
                {
                    rowX = 0;
                    totalHeight += rowHeight;
                }
                rowX += width;
                atlasWidth = Mathf.Max(atlasWidth, rowX);
                rowHeight = height;
            }
            totalHeight += rowHeight;
        }
        this.m_atlasTexture = new Texture2D(atlasWidth, totalHeight);
        // Holds atlasWidth * totalHeight pixels. The fill loops visit each slot once, so their
        // nesting order has no effect, and any pixel not covered by a texture stays transparent.
        Color[] colors = new Color[atlasWidth * totalHeight];
        int pixelIndex = 0;
        for (int pixelX = 0; pixelX < atlasWidth; ++pixelX)
        {
            for (int pixelY = 0; pixelY < totalHeight; ++pixelY)
                colors[pixelIndex++] = Color.clear;
        }
        int x = 0;
        int y = 0;
        rowHeight = 0;
        // Third pass repeats the wrap rule to give each info its x,y offset in the buffer, and
        // ApplyToAtlas writes its pixels there.
        foreach (LDrawTextureInfo ldrawTextureInfo in ldrawTextureInfoList)
        {
            ldrawTextureInfo.CalculateTotalTextureSize(out width, out height);
            if (x + width > this.MaxTextureSize)
            {
                x = 0;
                y += rowHeight;
            }
            ldrawTextureInfo.ApplyToAtlas(colors, x, y, atlasWidth, totalHeight);
            x += width;
            rowHeight = height;
        }
        this.m_atlasTexture.SetPixels(colors);
        this.m_atlasTexture.wrapMode = TextureWrapMode.Clamp;
        // Apply(true) uploads the pixels and regenerates mipmaps. Clamp stops edge samples from
        // wrapping to the opposite side of the atlas.
        this.m_atlasTexture.Apply(true);
    }

    /// <summary>
    /// Order matters. The atlas is built, and textures possibly resized, before any UVs are
    /// computed from the infos. UVs are assigned on the collected mesh-info tree before that tree
    /// is flattened back into the model.
    /// </summary>
    public void OptimizeMode(LDrawModel model, bool useMainPool)
    {
        this.LoadAtlas();
        LDrawTextureMeshInfo rootMeshInfo = LDrawTextureMeshInfo.CollectModelMeshInfo(model, useMainPool);
        this.AssignUV(rootMeshInfo, useMainPool);
        this.AssignArrayToModel(model, rootMeshInfo);
    }

    #region AssignUV

    /// <summary>
    /// The set is filled through the AssignUVToMeshInfo calls. It is then used to clear UVs on
    /// every mesh info that has UVs but is not in the set.
    /// </summary>
    private void AssignUV(LDrawTextureMeshInfo rootMeshInfo, bool useMainPool)
    {
        HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet = new HashSet<LDrawTextureMeshInfo>();
        List<int[]> intArrayList = new List<int[]>((IEnumerable<int[]>)this.m_pathToInfoDic.Keys);
        // Longest paths first, so deeper targets get their UVs before a shorter path reaches one
        // of their ancestors. The root path {-1} has length 1 and sorts with the top-level
        // children.
        intArrayList.Sort((Comparison<int[]>)((x, y) => y.Length - x.Length));
        foreach (int[] index in intArrayList)
        {
            List<LDrawTextureInfo> ldrawTextureInfoList = this.m_pathToInfoDic[index];
            bool isInverted;
            Matrix4x4 matrix;
            // A path that points past the end of a childList yields null, and its infos are
            // skipped.
            LDrawTextureMeshInfo targetMeshInfoFromPath = this.GetTargetMeshInfoFromPath(index, rootMeshInfo, out matrix, out isInverted);
            if (targetMeshInfoFromPath != null)
            {
                foreach (LDrawTextureInfo ldrawTextureInfo in ldrawTextureInfoList)
                {
                    // Infos without m_isForUVMapped flatten the target before mapping. Each info
                    // receives the matrix and inversion parity accumulated along the path.
                    if (!ldrawTextureInfo.m_isForUVMapped)
                        targetMeshInfoFromPath.Flatten();
                    ldrawTextureInfo.InitMatrixWithTargetPartMatrix(matrix);
                    ldrawTextureInfo.AssignUVToMeshInfo(targetMeshInfoFromPath, isInverted, textureAssignedUVMappedMeshInfoSet, useMainPool);
                }
            }
        }
        this.RemoveUVMapsFromMeshInfoNotInSet(rootMeshInfo, textureAssignedUVMappedMeshInfoSet);
    }

    /// <summary>
    /// Walks the whole tree depth-first. In a mesh info that has UVs but got none from an atlas
    /// texture, each vertex with both coordinates non-negative is set to (-1,-1). Negative
    /// coordinates are the untextured marker that the writer below also checks.
    /// </summary>
    private void RemoveUVMapsFromMeshInfoNotInSet(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
    {
        if (meshInfo.hasUV && !textureAssignedUVMappedMeshInfoSet.Contains(meshInfo))
        {
            foreach (Vertex vertex in meshInfo.vertexList)
            {
                if (!((double)vertex.textureUV.x < 0.0) && !((double)vertex.textureUV.y < 0.0))
                    vertex.textureUV = -1f * Vector2.one;
            }
        }
        foreach (LDrawTextureMeshInfo child in meshInfo.childList)
            this.RemoveUVMapsFromMeshInfoNotInSet(child, textureAssignedUVMappedMeshInfoSet);
    }

    /// <summary>
    /// Follows the path as successive child indices from the root, multiplying each child's matrix
    /// on the right and flipping isInverted at each inverted node. Example: path {2,0} visits
    /// root.childList[2] and then its childList[0], giving M2 * M0. If both nodes are inverted,
    /// isInverted ends false.
    /// </summary>
    private LDrawTextureMeshInfo GetTargetMeshInfoFromPath(int[] path, LDrawTextureMeshInfo rootMeshInfo, out Matrix4x4 matrix, out bool isInverted)
    {
        matrix = Matrix4x4.identity;
        isInverted = false;
        if (path.Length == 1 && path[0] == -1)
            return rootMeshInfo;
        LDrawTextureMeshInfo ldrawTextureMeshInfo = rootMeshInfo;
        foreach (int index in path)
        {
            if (ldrawTextureMeshInfo == null || ldrawTextureMeshInfo.childList.Count <= index)
                return (LDrawTextureMeshInfo)null;
            ldrawTextureMeshInfo = ldrawTextureMeshInfo.childList[index];
            matrix = matrix * ldrawTextureMeshInfo.matrix;
        
            if (ldrawTextureMeshInfo.isInverted)
                isInverted = !isInverted;
        }
        return ldrawTextureMeshInfo;
    }
    #endregion

    #region AssignArray

    /// <summary>
    /// Transforms for the whole tree are applied from identity before flattening. The flattened
    /// main mesh info fills model itself, and each extra mesh info in subMeshInfos goes into the
    /// model of a new dividing part.
    /// </summary>
    private void AssignArrayToModel(LDrawModel model, LDrawTextureMeshInfo rootMeshInfo)
    {
        List<LDrawTextureMeshInfo> subMeshInfos = (List<LDrawTextureMeshInfo>)null;
        rootMeshInfo.ApplyMatrixAndIsInverted(Matrix4x4.identity, false);
        rootMeshInfo.Flatten(out subMeshInfos).AssignToModel(model);

        if (subMeshInfos != null)
        {
            foreach (LDrawTextureMeshInfo ldrawTextureMeshInfo in subMeshInfos)
            {
                LDrawPart dividingPart = model.CreateDividingPart();
                ldrawTextureMeshInfo.AssignToModel(dividingPart.Model);
            }
        }
    }
    #endregion

    #region GetMaterial
    /// <summary>
    /// Returns the cached material for colorCode or builds one. A _DstBlend of 10 on srcMaterial
    /// picks the transparent base; any other value picks the opaque base with its properties
    /// copied. The atlas is bound to _PrintTex at creation, so a cached material keeps whatever
    /// atlas existed at that moment.
    /// </summary>
    public Material GetMaterial(int colorCode, Material srcMaterial)
    {
        if (this.m_materialDic.TryGetValue(colorCode, out Material material))
            return material;
        if ((double)srcMaterial.GetInt("_DstBlend") == 10.0)
        {
            material = UnityEngine.Object.Instantiate<Material>(LDrawTextureAtlas.BaseMaterialTransparent);
            this.CopyMaterialTransparent(material, srcMaterial);
        }
        else
        {
            material = UnityEngine.Object.Instantiate<Material>(LDrawTextureAtlas.BaseMaterialOpaque);
            this.CopyMaterialOpaque(material, srcMaterial);
        }
        material.color = srcMaterial.color;
        material.SetTexture("_PrintTex", (Texture)this.m_atlasTexture);
        m_materialDic.Add(colorCode, material);
        return material;
    }

    /// <summary>
    /// Built the same way as in GetMaterial but cached in m_materialDicForIns, so the two methods
    /// return distinct material objects for one colorCode.
    /// </summary>
    public Material GetMaterialForIns(int colorCode, Material srcMaterial)
    {
        if (this.m_materialDicForIns.TryGetValue(colorCode, out Material material))
            return material;
        if ((double)srcMaterial.GetInt("_DstBlend") == 10.0)
        {
            material = UnityEngine.Object.Instantiate<Material>(LDrawTextureAtlas.BaseMaterialTransparent);
            this.CopyMaterialTransparent(material, srcMaterial);
        }
        else
        {
            material = UnityEngine.Object.Instantiate<Material>(LDrawTextureAtlas.BaseMaterialOpaque);
            this.CopyMaterialOpaque(material, srcMaterial);
        }
        material.color = srcMaterial.color;
        material.SetTexture("_PrintTex", (Texture)this.m_atlasTexture);
        m_materialDicForIns[colorCode] = material;
        return material;
    }

    /// <summary>
    /// Transparent copies take only the main texture with its offset and scale. The caller sets the
    /// color.
    /// </summary>
    private void CopyMaterialTransparent(Material dstMaterial, Material srcMaterial)
    {
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MainTex");
    }

    /// <summary>
    /// Copies blend state, shader keywords, scalar properties and texture slots, and forces _ZWrite
    /// to 1 whatever the source holds. Each keyword is switched on only when its related texture is
    /// present, or for _EMISSION when the brightest emission channel passes a small threshold.
    /// Otherwise it is switched off, so the copy does not keep keywords left over from the base
    /// material.
    /// </summary>
    private void CopyMaterialOpaque(Material dstMaterial, Material srcMaterial)
    {
        dstMaterial.SetFloat("_Mode", srcMaterial.GetFloat("_Mode"));
        dstMaterial.SetInt("_SrcBlend", srcMaterial.GetInt("_SrcBlend"));
        dstMaterial.SetInt("_DstBlend", srcMaterial.GetInt("_DstBlend"));
        dstMaterial.SetInt("_ZWrite", 1);
        dstMaterial.renderQueue = srcMaterial.renderQueue;
        bool state1 = (double)srcMaterial.GetInt("_DstBlend") == 10.0;
        this.SetKeyword(dstMaterial, "_ALPHABLEND_ON", state1);
        this.SetKeyword(dstMaterial, "_NORMALMAP", (UnityEngine.Object)srcMaterial.GetTexture("_BumpMap") || (UnityEngine.Object)srcMaterial.GetTexture("_DetailNormalMap"));
        this.SetKeyword(dstMaterial, "_METALLICGLOSSMAP", (UnityEngine.Object)srcMaterial.GetTexture("_MetallicGlossMap"));
        this.SetKeyword(dstMaterial, "_PARALLAXMAP", (UnityEngine.Object)srcMaterial.GetTexture("_ParallaxMap"));
        this.SetKeyword(dstMaterial, "_DETAIL_MULX2", (UnityEngine.Object)srcMaterial.GetTexture("_DetailAlbedoMap") || (UnityEngine.Object)srcMaterial.GetTexture("_DetailNormalMap"));
        bool state2 = srcMaterial.GetColor("_EmissionColor").maxColorComponent > 0.00039215686f;
        this.SetKeyword(dstMaterial, "_EMISSION", state2);
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MainTex");
        dstMaterial.SetFloat("_Cutoff", srcMaterial.GetFloat("_Cutoff"));
        dstMaterial.SetFloat("_Glossiness", srcMaterial.GetFloat("_Glossiness"));
        dstMaterial.SetFloat("_Metallic", srcMaterial.GetFloat("_Metallic"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MetallicGlossMap");
        dstMaterial.SetFloat("_BumpScale", srcMaterial.GetFloat("_BumpScale"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_BumpMap");
        dstMaterial.SetFloat("_Parallax", srcMaterial.GetFloat("_Parallax"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_ParallaxMap");
        dstMaterial.SetFloat("_OcclusionStrength", srcMaterial.GetFloat("_OcclusionStrength"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_OcclusionMap");
        dstMaterial.SetColor("_EmissionColor", srcMaterial.GetColor("_EmissionColor"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_EmissionMap");
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailMask");
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailAlbedoMap");
        dstMaterial.SetFloat("_DetailNormalMapScale", srcMaterial.GetFloat("_DetailNormalMapScale"));
        this.CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailNormalMap");
        dstMaterial.globalIlluminationFlags = srcMaterial.globalIlluminationFlags;
    }

    private void SetKeyword(Material dstMaterial, string keyword, bool state)
    {
        if (state)
            dstMaterial.EnableKeyword(keyword);
        else
            dstMaterial.DisableKeyword(keyword);
    }

    /// <summary>
    /// Copies the texture in the named slot along with its offset and scale.
    /// </summary>
    private void CopyTextureFromMaterial(Material dstMaterial, Material srcMaterial, string keyword)
    {
        dstMaterial.SetTexture(keyword, srcMaterial.GetTexture(keyword));
        dstMaterial.SetTextureOffset(keyword, srcMaterial.GetTextureOffset(keyword));
        dstMaterial.SetTextureScale(keyword, srcMaterial.GetTextureScale(keyword));
    }
    #endregion

    #region ForWeb
    /// <summary>
    /// At RenderingQuality 2 or higher, the atlas models are added unchanged. Below that, each one
    /// is rebuilt from its web version with its descendants, optimized with false, and added.
    /// nameToModel is shared across all atlas models, so a file used by several of them is cloned
    /// only once.
    /// </summary>
    public static void ReplaceModelWithAtlasForWeb(HashSet<LDrawModel> atlasModelSet, HashSet<LDrawModel> modelSet)
    {
        if (Preferences.Instance.Appearance.RenderingQuality.Value >= 2)
        {
            foreach (LDrawModel atlasModel in atlasModelSet)
                modelSet.Add(atlasModel);

            return;
        }
        Dictionary<string, LDrawModel> nameToModel = new Dictionary<string, LDrawModel>();
        foreach (LDrawModel model in atlasModelSet)
        {
            LDrawModel ins = ReloadAllDescendent(model, nameToModel);
            ins.optimize(false);
            Mesh meshForFace = ins.MeshForFace;
            Mesh meshForEdge = ins.MeshForEdge;
            Mesh forColoredFace = ins.MeshForColoredFace;
            modelSet.Add(ins);
        }
    }

    /// <summary>
    /// Copies the model's metadata and rebuilds each step with new line, triangle, quad and part
    /// objects made from the originals. Primitives of any other type are left out of the clone.
    /// </summary>
    private static LDrawModel CloneModel(LDrawModel model)
    {
        LDrawModel ldrawModel = new LDrawModel();
        ldrawModel.FileName = model.FileName;
        ldrawModel.OriginalFilename = model.OriginalFilename;
        ldrawModel.Description = model.Description;
        ldrawModel.ModelName = model.ModelName;
        ldrawModel.ModelNameWOExt = model.ModelNameWOExt;
        ldrawModel.Author = model.Author;
        ldrawModel.CustomBLItemNo = model.CustomBLItemNo;
        ldrawModel.IsCustomModelInIO = model.IsCustomModelInIO;
#pragma warning disable CS0618 // Type or member is obsolete
        ldrawModel.IsCustomModel = model.IsCustomModel;
#pragma warning restore CS0618 // Type or member is obsolete
        ldrawModel.ModelType = model.ModelType;
        ldrawModel.Atlas = model.Atlas;
        ldrawModel.PartInfo = model.PartInfo;
        ldrawModel.IsAlternative = model.IsAlternative;
        ldrawModel.IsBLItem = model.IsBLItem;
        ldrawModel.IsUsingSubBrickControl = model.IsUsingSubBrickControl;
        ldrawModel.isSubModel = model.isSubModel;
        ldrawModel.IsModelForGeneratedMesh = model.IsModelForGeneratedMesh;
        ldrawModel.IsModelForGeneratedString = model.IsModelForGeneratedString;
        ldrawModel.IsValidAssignPart = model.IsValidAssignPart;
        ldrawModel.IsParsed = model.IsParsed;

        foreach (LDrawStep step in model.Steps)
        {
            LDrawStep ldrawStep = new LDrawStep();
            ldrawModel.addStep(ldrawStep);
            foreach (LDrawPrimitive subPrimitive in step.SubPrimitives)
            {
                if (subPrimitive is LDrawLine)
                    ldrawStep.addSubPrimitive(new LDrawLine((subPrimitive as LDrawLine)), true);
                else if (subPrimitive is LDrawTriangle)
                    ldrawStep.addSubPrimitive(new LDrawTriangle((subPrimitive as LDrawTriangle)), true);
                else if (subPrimitive is LDrawQuad)
                    ldrawStep.addSubPrimitive(new LDrawQuad((subPrimitive as LDrawQuad)), true);
                else if (subPrimitive is LDrawPart)
                    ldrawStep.addSubPrimitive(new LDrawPart((subPrimitive as LDrawPart), false, (LDrawFile)null, true), true);
            }
        }
        return ldrawModel;
    }

    /// <summary>
    /// Keys are lower-cased file names with the folder removed, so matching ignores case and
    /// location. The clone is registered before its parts are visited, so a part that leads back to
    /// a model still in progress gets that instance instead of recursing again.
    /// </summary>
    private static LDrawModel ReloadAllDescendent(LDrawModel model, Dictionary<string, LDrawModel> nameToModel)
    {
        if (model == null)
            return (LDrawModel)null;
        string key = LDrawPathLibrary.extractFileNameFromPath(model.FileName).ToLower();
        if (nameToModel.TryGetValue(key, out LDrawModel ldrawModel))
            return ldrawModel;
        LDrawModel modelForWeb = LDrawFile.GetModelForWeb(model);
        LDrawModel ins = CloneModel(modelForWeb);
        nameToModel.Add(key, ins);
        foreach (LDrawStep step in ins.Steps)
        {
            foreach (LDrawPrimitive subPrimitive in step.SubPrimitives)
            {
                if (subPrimitive is LDrawPart)
                    (subPrimitive as LDrawPart).Model = ReloadAllDescendent((subPrimitive as LDrawPart).Model, nameToModel);
            }
        }
        return ins;
    }
    #endregion

    #region POETRY
    /// <summary>
    /// Does nothing without an atlas. Otherwise writes one line with the atlas as a base64 PNG,
    /// then each face triangle as a type 3 line and each edge as a type 2 line, all with color -1.
    /// </summary>
    public void writeAtlasModelToBuilder(LDrawModel model, StringBuilder stringBuilder)
    {
        if ((UnityEngine.Object)this.m_atlasTexture == (UnityEngine.Object)null)
            return;
        string base64String = Convert.ToBase64String(this.m_atlasTexture.EncodeToPNG());
        stringBuilder.AppendFormat("{0} {1}\r\n", "0 PE_TEX_INFO", base64String);

        if ((UnityEngine.Object)model.meshForFace != (UnityEngine.Object)null)
        {
            Vector3[] vertices = model.meshForFace.vertices;
            int[] triangles = model.MeshForFace.triangles;
            Vector2[] uv2 = model.MeshForFace.uv2;
            // triangles holds three indices per face, and each index is used for both vertices and
            // uv2.
            for (int index = 0; index < triangles.Length; index += 3)
            {
                int index1 = triangles[index];
                int index2 = triangles[index + 1];
                int index3 = triangles[index + 2];
                Vector3 vertex1 = vertices[index1];
                Vector3 vertex2 = vertices[index2];
                Vector3 vertex3 = vertices[index3];
                Vector3 texCoord1 = (Vector3)uv2[index1];
                Vector3 texCoord2 = (Vector3)uv2[index2];
                Vector3 texCoord3 = (Vector3)uv2[index3];
                // If any corner has a negative UV coordinate, the triangle is written without
                // texture coordinates.
                if ((double)texCoord1.x < 0.0 || (double)texCoord1.y < 0.0 || ((double)texCoord2.x < 0.0 || (double)texCoord2.y < 0.0) || ((double)texCoord3.x < 0.0 || (double)texCoord3.y < 0.0))
                {
                    // z is negated, and the vertices are written in reverse order so the mirrored
                    // triangle keeps its facing. InvariantCulture with f3 gives three decimals and
                    // a dot, so (1.23456, 2, 3) becomes 1.235 2.000 -3.000.
                    string str = string.Format(CultureInfo.InvariantCulture, "3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3}\r\n", -1, vertex3.x, vertex3.y, -vertex3.z, vertex2.x, vertex2.y, -vertex2.z, vertex1.x, vertex1.y, -vertex1.z);
                    stringBuilder.Append(str);
                }
                else
                {
                    // The UV pairs from uv2 follow in the same reversed corner order as the
                    // vertices.
                    string str = string.Format(CultureInfo.InvariantCulture, "3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3} {13:f3} {14:f3} {15:f3}\r\n", -1, vertex3.x, vertex3.y, -vertex3.z, vertex2.x, vertex2.y, -vertex2.z, vertex1.x, vertex1.y, -vertex1.z, texCoord3.x, texCoord3.y, texCoord2.x, texCoord2.y, texCoord1.x, texCoord1.y);
                    stringBuilder.Append(str);
                }
            }
        }
        if ((UnityEngine.Object)model.meshForEdge == (UnityEngine.Object)null)
            return;
        Vector3[] vertices1 = model.meshForEdge.vertices;
        // Submesh 0 is read as consecutive index pairs, one segment per pair. Edges get the same z
        // flip but keep their vertex order.
        int[] indices = model.meshForEdge.GetIndices(0);
        for (int index = 0; index < indices.Length; index += 2)
        {
            int index1 = indices[index];
            int index2 = indices[index + 1];
            Vector3 vertex1 = vertices1[index1];
            Vector3 vertex2 = vertices1[index2];
            string str = string.Format(CultureInfo.InvariantCulture, "2 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}\r\n", -1, vertex1.x, vertex1.y, -vertex1.z, vertex2.x, vertex2.y, -vertex2.z);
            stringBuilder.Append(str);
        }
    }
    #endregion
}
