/*
 * Tracks, for each active model of the loaded file, which part is being edited as a submodel, the
 * chain of parts entered to reach it, and that chain's combined transform. Setting EditingPart
 * clears the selection and updates the chain and the matrix. It then fires the two notification
 * delegates in order and tells BelleMexWrapper to start or end submodel editing. All maps are
 * keyed by LoadedFile.ActiveModel, so every lookup follows whichever model is active. The assembly
 * manager arrives through Init and must be set before the properties that read it.
 */
using System.Collections.Generic;
using Script.Services;
using UnityEngine;
using Zenject;

public class SubModelEditingManager
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Each construction overwrites this, so Instance returns the most recently built manager.
    /// </summary>
    private static SubModelEditingManager _instance;

    private static object syncRoot = new object();

    private readonly ILoadedFileService _loadedFileService;

    private Script.FlexibleElement.IAssemblyManager _assemblyManager;

    // mapping from loaded model to Part
    private Dictionary<LDrawModel, List<LDrawPart>> modelToEditingPartHMap;

    /// <summary>
    /// save the transform matrix of parts which are from parentmodel
    /// if parentmodel = null (not editing submodel)
    /// save the identity matrix
    /// </summary>
    private Dictionary<LDrawModel, Matrix4x4> modelToParentCombinedTransformMatrixMap;

    /// <summary>
    /// 表示子模型的引用对象
    /// key = 子模型内容
    /// value = part
    ///
    /// 1. 处于浏览子模型的状态时，part赋值
    /// 2. 然后进入编辑子模型状态
    /// 3. 编辑完成后，退出编辑子模型状态，part赋值为null
    /// </summary>
    private Dictionary<LDrawModel, LDrawPart> modelToPartMap;

    public VoidDelegate onEditingSubModelChanged;

    public VoidDelegate onPostEditingSubModelChanged;

    public SubModelEditingManager()
    {
        modelToPartMap = new Dictionary<LDrawModel, LDrawPart>();
        modelToParentCombinedTransformMatrixMap = new Dictionary<LDrawModel, Matrix4x4>();
        modelToEditingPartHMap = new Dictionary<LDrawModel, List<LDrawPart>>();
        // The service comes from the static LoadedFileService.Instance rather than injection, so
        // that instance must exist first.
        _loadedFileService = LoadedFileService.Instance;

        _instance = this;
    }

    public bool IsEditingPart => EditingPart != null;

    public bool IsEditingSubmodelOrAssembly => EditingPart != null || _assemblyManager.EditingPart != null;

    public LDrawPart EditingPart
    {
        get
        {
            // This returns null when no file is loaded or when the active model has no entry. An
            // entry can also hold null after editing is left.
            if (_loadedFileService.LoadedFile == null) return null;

            if (!modelToPartMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel)) return null;

            return modelToPartMap[_loadedFileService.LoadedFile.ActiveModel];
        }
        set
        {
            // Unlike the getter, the setter assumes LoadedFile is not null. Assigning the current
            // value returns before any side effect.
            LDrawPart oldValue = null;
            if (modelToPartMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
                oldValue = modelToPartMap[_loadedFileService.LoadedFile.ActiveModel];

            if (oldValue == value) return;


            SelectionManager.Instance.clearSelection();

            List<LDrawPart> partHList = null;
            if (!modelToEditingPartHMap.TryGetValue(_loadedFileService.LoadedFile.ActiveModel, out partHList))
            {
                partHList = new List<LDrawPart>();
                modelToEditingPartHMap.Add(_loadedFileService.LoadedFile.ActiveModel, partHList);
            }

            // The previous part is kept here so its model can be flagged modified after the new
            // value is stored in oldValue.
            var cachedOldValue = oldValue;

            // set new
            oldValue = value;
            // Leaving editing resets the matrix to identity and empties the chain.
            if (oldValue == null)
            {
                modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] =
                    Matrix4x4.identity;
                partHList.Clear();
            }
            else
            {
                Matrix4x4 oldParentCombinedTransformMatrix;
                // Entering right-multiplies the cached matrix by the part's transform. A cached M
                // and a part transform T give M * T.
                if (modelToParentCombinedTransformMatrixMap.TryGetValue(_loadedFileService.LoadedFile.ActiveModel,
                        out oldParentCombinedTransformMatrix))
                    modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] =
                        oldParentCombinedTransformMatrix * value.TransformMatrix;
                else
                    modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] =
                        value.TransformMatrix;

                // This avoids appending the same part twice in a row at the end of the chain.
                if (partHList.Count != 0)
                {
                    var lastPart = partHList[partHList.Count - 1];
                    if (lastPart != oldValue) partHList.Add(oldValue);
                }
                else
                {
                    partHList.Add(oldValue);
                }
            }

            modelToPartMap[_loadedFileService.LoadedFile.ActiveModel] = oldValue;

            // 通知编辑submodel和退出编辑submodel
            NotifyEditingSubModelChanged();
            if (cachedOldValue != null) cachedOldValue.Model.notifyModified();

            NotifyPostEditingSubModelChanged();

            if (oldValue == null)
                BelleMexWrapper.Instance.endEditingSubmodel();
            else
                BelleMexWrapper.Instance.editSubmodel(partHList);
        }
    }


    /// <summary>
    /// 获取当前正在编辑的Sub Model 及其 Parent
    /// </summary>
    public List<LDrawPart> EditingPartHList
    {
        get
        {
            if (_loadedFileService.LoadedFile == null)
                return null;

            if (modelToEditingPartHMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
                return modelToEditingPartHMap[_loadedFileService.LoadedFile.ActiveModel];

            return null;
        }
    }

    public Matrix4x4 ParentCombinedTransformMatrix
    {
        get
        {
            // With no editing part, this returns the assembly part's transform or identity.
            // Otherwise it returns the cached chain matrix, right-multiplied by the assembly
            // part's transform when an assembly part exists.
            if (EditingPart == null)
            {
                if (_assemblyManager.EditingPart != null) return _assemblyManager.EditingPart.TransformMatrix;

                return Matrix4x4.identity;
            }

            if (!modelToParentCombinedTransformMatrixMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
            {
                if (_assemblyManager.EditingPart != null) return _assemblyManager.EditingPart.TransformMatrix;

                return Matrix4x4.identity;
            }

            if (_assemblyManager.EditingPart != null)
                return modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] *
                       _assemblyManager.EditingPart.TransformMatrix;

            return modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel];
        }
    }

    public List<LDrawPart> AllSubBricks
    {
        get
        {
            // This is null whenever no submodel part is being edited.
            if (EditingPart == null) return null;

            return EditingPart.AllSubBricks;
        }
    }


    public static SubModelEditingManager Instance => _instance;


    /// <summary>
    /// 当EditingPart的激活状态被修改，手动调用此方法更新缓存
    /// </summary>
    public void updateParentCombinedTransfom()
    {
        // Rebuilds from scratch as identity times each chain part in order; the getter applies
        // the assembly matrix. For example, chain [P1, P2] with no assembly gives P1 * P2. Requires LoadedFile.
        var newMatrix = Matrix4x4.identity;

        if (EditingPartHList != null)
            foreach (var part in EditingPartHList)
                newMatrix *= part.TransformMatrix;

        modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] = newMatrix;
    }

    public void NotifyEditingSubModelChanged()
    {
        // The null check makes the call a no-op when there are no subscribers.
        if (onEditingSubModelChanged != null) onEditingSubModelChanged();
    }

    public void NotifyPostEditingSubModelChanged()
    {
        if (onPostEditingSubModelChanged != null) onPostEditingSubModelChanged();
    }


    [Inject]
    public void Init(Script.FlexibleElement.IAssemblyManager assemblyManager)
    {
        _assemblyManager = assemblyManager;
    }
}
