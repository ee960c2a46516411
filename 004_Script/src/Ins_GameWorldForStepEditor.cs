/*
 * Builds and keeps the scene objects that draw the step editor's active model. Each LDrawPart gets
 * a prefab instance under this transform, and its Ins_DrawableElement is tracked in a
 * part-to-element dictionary. Parts come in through AddPrimitives or the PrimitivesAdded signal
 * and wait in waitingPartToAddList. Update drains that queue once per frame, puts back parts whose
 * models are not ready yet and feeds a ProgressBox. A change of active model sets a reload flag
 * that Update turns into a full rebuild, while step changes, removals, color-map changes and
 * aborts are applied to the tracked elements.
 */
using System.Collections.Generic;
using System.Linq;
using Script.StudioZenject.Signals;
using UnityEngine;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Zenject;

public class Ins_GameWorldForStepEditor : MonoBehaviour
{
	public delegate void LDrawPartDelegate(LDrawPart part);

	public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

	/// <summary>
	/// Assigned in Awake and reset to null in OnDestroy.
	/// </summary>
	public static Ins_GameWorldForStepEditor Current;
	/// <summary>
	/// Update destroys these objects and empties the list when the progress box reports an abort
	/// during a load.
	/// </summary>
	public List<GameObject> abortGameObjectList = new List<GameObject>();
	private BelleMex _belleMex;
	private Script.Supports.IColorLibrary _colorLibrary;
	private Script.Services.ILoadedFileService _loadedFileService;
	/// <summary>
	/// The step last pushed to every element. HandleCurrentStepChanged skips a step equal to it,
	/// and setting it to null forces the next broadcast.
	/// </summary>
	private LDrawStep lastHandledCurrentStep;

	/// <summary>
	/// This is the dictionary in use. It starts as the same instance as
	/// ldrawPartToDrawableElementDicForFile, so clearing either clears both until the setter swaps
	/// in another.
	/// </summary>
	private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic;
	/// <summary>
	/// Owned instance that the active dictionary is reset to on close-all and when the active model
	/// is modified.
	/// </summary>
	private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile;
	/// <summary>
	/// Running sum of TotalBricks over parts built since the progress box appeared. It is reset to
	/// 0 whenever a box is created, the queue drains, a load completes or a load is aborted.
	/// </summary>
	private int m_loadCompletedPartsCount;

	/// <summary>
	/// Set by OnActiveModelModified and consumed once by Update, which then rebuilds the whole
	/// model.
	/// </summary>
	public bool m_isNeedOpenOrReLoadActiveModel;

	public bool m_isOnPreparingOpenLDrawFile;

	/// <summary>
	/// Starts true. It goes false when Update begins a reload and back to true once the queue is
	/// empty and no file is being prepared. While false, onAddedPart is not raised.
	/// </summary>
	private bool m_isOpenOrLoadModelIsCompleted = true;
	public LDrawPartDelegate onAddedPart;
	public LDrawStepLDrawPartDelegate onRemovedPart;
	public GameObject partPrefab;

	private SelectionManager _selectionManager;
	private Zenject.SignalBus _signalBus;
	/// <summary>
	/// Scratch snapshot of the queue, reused each frame to avoid allocation.
	/// </summary>
	private List<LDrawPart> tempList = new List<LDrawPart>();
	public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();

	/// <summary>
	/// Both dictionary fields begin as one shared instance.
	/// </summary>
	private Ins_GameWorldForStepEditor()
	{
		this.ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement>();
		this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;
	}

	public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
	{
		get { return this.ldrawPartToDrawableElementDic; }
		set { this.ldrawPartToDrawableElementDic = value; }
	}

	public bool IsOnOpenOrLoadingModel => !this.m_isOpenOrLoadModelIsCompleted;

	/// <summary>
	/// Only LDrawPart items are queued; nothing is built here, so the objects appear on a later
	/// Update.
	/// </summary>
	public void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
	{
		this.waitingPartToAddList.AddRange(primitiveList.OfType<LDrawPart>());
	}


	/// <summary>
	/// Returns the new GameObject, or null when the part is skipped or deferred. Callers such as
	/// Update treat null as "not built this frame".
	/// </summary>
	public GameObject addPart(LDrawPart part)
	{
		if (part.ParentStep == null)
		{
			return null;
		}

		// A part whose model, or the model's original file, is not optimized or not fully loaded
		// goes back into the queue. Update retries it on the next frame.
		if (!ModelLibrary.Instance.IsModelOptimized(part.PartName) ||
		    part.Model?.IsFullyLoadedWithPhysicalInfo == false ||
		    (!string.IsNullOrEmpty(part.Model?.OriginalFilename) && !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename)))
		{
			this.waitingPartToAddList.Add(part);
			return null;
		}

		// Parts of a separately saved submodel that is not the one being edited get no scene
		// object. Listeners are still told, but only outside a bulk load.
		if (part.ParentStep.ParentModel.IsSavedAsSubModel &&
		    part.ParentStep.ParentModel != Ins_StepEditor.Current.ActiveModel)
		{
			if ((this.onAddedPart != null) && this.m_isOpenOrLoadModelIsCompleted)
			{
				this.onAddedPart(part);
			}

			return null;
		}

		// A part with no model gets an empty model marked as parsed, so the drawing code has one
		// to read.
		if (part.Model == null)
		{
			part.Model = new LDrawModel();
			part.Model.IsParsed = true;
		}

		var gameObject = (GameObject)null;

		gameObject = Instantiate(this.partPrefab);
		// For example, a PartName of "3001.dat" with ColorCode 4 gives the name "3001.dat_4".
		gameObject.name = part.PartName + "_" + part.ColorCode;
		gameObject.transform.SetParent(transform);
		var ldrawPart = gameObject.GetComponent(typeof(Ins_DrawableElement)) as Ins_DrawableElement;
		ldrawPart.IsForStepEditor = true;

		// Elements start disabled; the step broadcast after loading sets each one's real state.
		ldrawPart.State = DrawableElement.DrawableElementStateT.DisableWOGhost;
		ldrawPart.draw(part, gameObject.transform.Find("face"), gameObject.transform.Find("coloredFace"),
			gameObject.transform.Find("edge"));

		ldrawPart.OnUpdatePartTransform();

		// Dictionary.Add throws on a key that is already present, so a part must not be built
		// twice without being removed first.
		this.ldrawPartToDrawableElementDic.Add(part, ldrawPart);

		if ((this.onAddedPart != null) && this.m_isOpenOrLoadModelIsCompleted)
		{
			this.onAddedPart(part);
		}

		// Re-raises the selection event so a part that was already selected shows as selected on
		// its new element.
		if (part.IsSelected)
			if (part.onSelectionStateChanged != null)
				part.onSelectionStateChanged(part);

		return gameObject;
	}

	private void HandleCloseAll()
	{
		if (this.transform.childCount != 0)
		{
			// Destroy is deferred to the end of the frame, so childCount does not shrink inside
			// this loop and every child is visited.
			for (var i = 0; i < this.transform.childCount; ++i)
			{
				Destroy(this.transform.GetChild(i).gameObject);
			}

			this.LDrawPartToDrawableElementDic.Clear();
		}

		this.ldrawPartToDrawableElementDicForFile.Clear();
		this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;
		this.m_loadCompletedPartsCount = 0;
		this.m_isOnPreparingOpenLDrawFile = false;
	}

	private void HandleCurrentStepChanged()
	{
		// Skips the broadcast when the step has not really changed.
		if (this.lastHandledCurrentStep == Ins_StepEditor.Current.CurrentStep)
		{
			return;
		}

		this.lastHandledCurrentStep = Ins_StepEditor.Current.CurrentStep;

		foreach (var kv in this.ldrawPartToDrawableElementDic)
		{
			var de = kv.Value;
			de.HandleCurrentStepChanged(Ins_StepEditor.Current.CurrentStep);
		}
	}

	/// <summary>
	/// Unlike HandleCurrentStepChanged, this always re-broadcasts, because the same step's contents
	/// changed.
	/// </summary>
	private void HandleCurrentStepModified()
	{
		this.lastHandledCurrentStep = Ins_StepEditor.Current.CurrentStep;

		foreach (var kv in this.ldrawPartToDrawableElementDic)
		{
			var de = kv.Value;
			de.HandleCurrentStepChanged(Ins_StepEditor.Current.CurrentStep);
		}
	}

	/// <summary>
	/// Uses _belleMex, so the injected Init must have run before Start calls this.
	/// </summary>
	private void initEventHandler()
	{
		this._belleMex.onCloseAll += this.HandleCloseAll;
		this._belleMex.onProgressChanged += this.OnStudioProgressChanged;
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, this.HandleCurrentStepChanged);
		EventDelegate.Add(Ins_StepEditor.onCurrentStepModified, this.HandleCurrentStepModified);
		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
	}

	private void OnDestroy()
	{
		if (this._belleMex != null)
		{
			_loadedFileService.FileChanged -= OnActiveModelModified;
			this._belleMex.onCloseAll -= this.HandleCloseAll;
			this._belleMex.onProgressChanged -= this.OnStudioProgressChanged;
		}

		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, this.HandleCurrentStepChanged);
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepModified, this.HandleCurrentStepModified);
		
		_signalBus.TryUnsubscribe<ColorMapChangedSignal>(OnColorMapChanged);
		_signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
		_signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);

		Current = null;
	}

	private void OnStudioProgressChanged(string text, long currentCount, long totalCount)
	{
		if (ProgressBox.current != null)
		{
			ProgressBox.current.CurrentCount = currentCount;
			ProgressBox.current.TotalCount = totalCount;
			ProgressBox.current.Text = text;
		}
	}

	/// <summary>
	/// Only marks the model for rebuilding; Update does the actual teardown and re-queue on its
	/// next frame.
	/// </summary>
	private void OnActiveModelModified()
	{
		this.ldrawPartToDrawableElementDicForFile.Clear();

		this.LDrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;

		this.m_isNeedOpenOrReLoadActiveModel = true;

		this.waitingPartToAddList.Clear();
	}

	private void Awake()
	{
		Current = this;
	}

	private void Start()
	{
		this.initEventHandler();

		this.OnOutlineEdgeChanged();
	}

	/// <summary>
	/// Runs in a fixed order each frame: drain the queue, settle the completion flag, handle an
	/// abort, then start a pending reload. Nothing happens while no file is loaded.
	/// </summary>
	private void Update()
	{
		if (_loadedFileService.LoadedFile == null)
		{
			return;
		}

		if (this.waitingPartToAddList.Count != 0)
		{
			if (ProgressBox.current == null)
			{
				ProgressBox.Instance(false, false, 13);
				this.m_loadCompletedPartsCount = 0;
			}

			var newCurrentCount = this.m_loadCompletedPartsCount;
			var newTotalCount = this.m_loadCompletedPartsCount;
			var loadedCurrentCount = this.m_loadCompletedPartsCount;
			var loadedTotalCount = this.m_loadCompletedPartsCount;
			// The queue is snapshotted and emptied first, because addPart appends deferred parts
			// back to waitingPartToAddList while this loop runs.
			this.tempList.Clear();
			this.tempList.AddRange(this.waitingPartToAddList);
			this.waitingPartToAddList.Clear();

			for (var i = 0; i < this.tempList.Count; ++i)
			{
				var gameObject = this.addPart(this.tempList[i]);

				if (gameObject != null)
				{
					if (ProgressBox.current != null)
					{
						// Only built parts add to the persistent counter. For example, built parts
						// of 1 and 12 bricks raise it by 13.
						this.m_loadCompletedPartsCount += this.tempList[i].Model.TotalBricks;
						newTotalCount += this.tempList[i].Model.TotalBricks;
						newCurrentCount += this.tempList[i].Model.TotalBricks;
						loadedCurrentCount += this.tempList[i].Model.TotalBricks;
						loadedTotalCount += this.tempList[i].Model.TotalBricks;
					}
				}
				else
				{
					if (ProgressBox.current != null)
					{
						if (ModelLibrary.Instance.isModelLoaded(this.tempList[i].PartName, false))
						{
							int currentCount = 0;
							int totalCount = 0;
							this.tempList[i].Model.GetLoadProgress(out currentCount, out totalCount);
							newCurrentCount += currentCount;
							newTotalCount += totalCount;
							loadedCurrentCount += currentCount;
						}
						else
						{
							++newCurrentCount;
							++loadedCurrentCount;
						}
					}
				}
			}

			// An empty queue after this pass means every part was built. The forced step refresh
			// then sets each element's state and the progress box closes.
			if (this.waitingPartToAddList.Count == 0)
			{
				this.lastHandledCurrentStep = null;
				this.HandleCurrentStepModified();
				this.m_loadCompletedPartsCount = 0;
				this.m_isOnPreparingOpenLDrawFile = false;

				if (ProgressBox.current != null)
				{
					ProgressBox.current.Complete();
				}
			}
		}

		// A load counts as finished only when nothing is queued and no file is still being
		// prepared.
		if (!this.m_isOpenOrLoadModelIsCompleted && this.waitingPartToAddList.Count == 0 &&
		    this.m_isOnPreparingOpenLDrawFile == false)
		{
			this.m_isOpenOrLoadModelIsCompleted = true;
			this.m_loadCompletedPartsCount = 0;
		}

		if (ProgressBox.current != null && ProgressBox.current.IsAborted)
		{
			if (this.m_isOnPreparingOpenLDrawFile || !this.m_isOpenOrLoadModelIsCompleted)
			{
				this.m_isOpenOrLoadModelIsCompleted = true;
				this.waitingPartToAddList.Clear();

				try
				{
					// Closes the tab of the last file in OpenedLDrawFileList. Any exception, such
					// as index -1 on an empty list, is logged so the flags below still reset.
					var item = Tabbar.Current.OpenedTabMap[
						TabbarManager.Instance.OpenedLDrawFileList[TabbarManager.Instance.OpenedLDrawFileList.Count - 1]];

					for (var i = 0; i < this.abortGameObjectList.Count; ++i)
					{
						Destroy(this.abortGameObjectList[i]);
					}

					this.abortGameObjectList.Clear();

					item.close(true);
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}

				this.m_loadCompletedPartsCount = 0;
				this.m_isOnPreparingOpenLDrawFile = false;
			}
		}


		if (!this.m_isNeedOpenOrReLoadActiveModel)
		{
			return;
		}

		// Marks a load in progress, so onAddedPart stays silent until the queue drains.
		this.m_isOpenOrLoadModelIsCompleted = false;
		this.m_isNeedOpenOrReLoadActiveModel = false;
		this.m_isOnPreparingOpenLDrawFile = false;

		this._selectionManager.clearSelection();

		if (this.transform.childCount != 0)
		{
			for (var i = 0; i < this.transform.childCount; ++i)
			{
				Destroy(this.transform.GetChild(i).gameObject);
			}

			this.LDrawPartToDrawableElementDic.Clear();
		}

		// Every part of the active model is queued and built over the following frames.
		if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != null)
			foreach (var step in Ins_StepEditor.Current.ActiveModel.Steps)
			{
				this.AddPrimitives(step.SubPrimitives);
			}

		if (this.waitingPartToAddList.Count != 0 && ProgressBox.current == null)
		{
			ProgressBox.Instance(false, false, 13);
			this.m_loadCompletedPartsCount = 0;
		}
	}

	/// <summary>
	/// Unlike the reload path in Update, this rebuilds at once. It uses DestroyImmediate and calls
	/// addPart directly, and parts that are not ready still land in the queue.
	/// </summary>
	private void OnActiveModelChanged()
	{
		this._selectionManager.clearSelection();

		if (this.transform.childCount != 0)
		{
			foreach (var kv in this.LDrawPartToDrawableElementDic)
			{
				DestroyImmediate(kv.Value.gameObject);
			}
			this.LDrawPartToDrawableElementDic.Clear();
		}

		this.m_isNeedOpenOrReLoadActiveModel = false;

		this.waitingPartToAddList.Clear();
		foreach (var ste in LoadedFileService.Instance.LoadedFile.ActiveModel.Steps)
		{
			foreach (var pri in ste.SubPrimitives)
			{
				if (pri is LDrawPart)
				{
					this.addPart(pri as LDrawPart);
				}
			}
		}
	}

	/// <summary>
	/// Non-part primitives are ignored. Parts of another saved submodel have no scene object, so
	/// listeners hear about them only while a submodel part is being edited.
	/// </summary>
	private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
	{
		if (primitive is LDrawPart == false)
		{
			return;
		}

		var part = primitive as LDrawPart;

		if (step.ParentModel.IsSavedAsSubModel && step.ParentModel != Ins_StepEditor.Current.ActiveModel)
		{
			if (this.onRemovedPart != null && this.m_isOpenOrLoadModelIsCompleted &&
			    SubModelEditingManager.Instance.IsEditingPart)
			{
				this.onRemovedPart(step, primitive as LDrawPart);
			}

			return;
		}

		// A part that was never built, such as one still waiting in the queue, has no entry; only
		// listeners are told.
		if (this.ldrawPartToDrawableElementDic.TryGetValue(part, out var doe))
		{
			Destroy(doe.gameObject);
			this.ldrawPartToDrawableElementDic.Remove(part);
		}

		if (this.onRemovedPart != null)
		{
			this.onRemovedPart(step, part);
		}
	}

	/// <summary>
	/// Sets the default edge colors and puts the shared transparent edge material in
	/// premultiplied-alpha mode. Start calls it once, and it affects every element using these
	/// static materials.
	/// </summary>
	private void OnOutlineEdgeChanged()
	{
		_colorLibrary.DefaultEdgeColor = Color.black;
		_colorLibrary.DefaultEdgeColorForBlack = new Color(0.7f, 0.7f, 0.7f, 1);
		_colorLibrary.DefaultInsTransparentEdgeColor = new Color(0 / 255f, 0 / 255f, 0 / 255f, 0.6f);

		Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3f);
		Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
		Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultTransparentEdgeColor;
		Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");


		Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.DefaultEdgeColor);
		Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.DefaultEdgeColorForBlack);
	}

	/// <summary>
	/// Each visible element is switched to Disable and back to its saved state, so that state is
	/// applied afresh after a color-map change; inactive objects are skipped.
	/// </summary>
	private void OnColorMapChanged(ColorMapChangedSignal signal)
	{
		foreach (var kv in this.LDrawPartToDrawableElementDic)
		{
			if (kv.Value.gameObject.activeSelf)
			{
				var state = kv.Value.State;
				kv.Value.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
				kv.Value.UpdateEnableState(state);
			}
		}
	}

	private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
	{
		this.AddPrimitives(signal.Items);
	}

	private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
	{
		foreach (var item in signal.Items)
		{
			this.RemovePrimitive(signal.Step, item);
		}
	}
	
	
	
	/// <summary>
	/// Zenject injection. It stores the services and subscribes to the add, remove and color-map
	/// signals, which OnDestroy unsubscribes.
	/// </summary>
	[Inject]
	public void Init(BelleMex belleMex, SelectionManager selectionManager, 
		Script.Supports.IColorLibrary colorLibrary, Script.Services.ILoadedFileService loadedFileService, 
		SignalBus signalBus)
	{
		_belleMex = belleMex;
		_selectionManager = selectionManager;
		_colorLibrary = colorLibrary;
		_loadedFileService = loadedFileService;
		_signalBus = signalBus;

		_signalBus.Subscribe<ColorMapChangedSignal>(OnColorMapChanged);
		_signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
		_signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
	}
}
