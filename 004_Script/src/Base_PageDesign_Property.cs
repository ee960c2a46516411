/*
 * Abstract base for design-page property panels that read the style data of the loaded model.
 * Zenject calls Init to inject the services before Unity runs Start. Start hooks InitComponents to
 * the model-open event, then sets up event handlers and components once. OnDestroy removes that
 * hook and calls CleanUp. Subclasses override the three empty virtual steps.
 */
using UnityEngine;
using Zenject;

public abstract class Base_PageDesign_Property : MonoBehaviour
{
    protected BelleMex _belleMex;
    protected BelleMexWrapper _belleMexWrapper;
    protected Script.Services.ILoadedFileService _loadedFileService;

    protected Ins_StyleData CurrentStyleData
    {
        get
        {
            // Any missing link from the service down to StyleData throws instead of handing a null
            // to subclasses.
            if (_loadedFileService?.LoadedFile?.InsData?.StyleData == null)
            {
                throw new System.NullReferenceException(k_MissingInsDataErrorMsg);
            }
            
            return _loadedFileService?.LoadedFile?.InsData?.StyleData;
        }
    }

    private const string k_MissingInsDataErrorMsg = "Instruction Data for loaded model has not been initialized.";

    #region Unity Methods

    [Inject]
    public void Init(BelleMex belleMex, Script.Services.ILoadedFileService  loadedFileService, BelleMexWrapper belleMexWrapper)
    {
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _belleMexWrapper = belleMexWrapper;
    }
    
    public virtual void Start()
    {
        // Subscribing here makes components rebuild each time a model finishes opening; the
        // matching removal in OnDestroy keeps a destroyed panel from being called.
        _belleMex.onCompleteOpenModel += InitComponents;
        InitEventHandlers();
        InitComponents();
    }

    public virtual void OnDestroy()
    {
        // Must mirror the subscription in Start, or the event keeps a reference to this destroyed
        // object.
        _belleMex.onCompleteOpenModel -= InitComponents;
        CleanUp();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle e.g. slider change event
    /// </summary>
    protected virtual void InitEventHandlers() { }

    /// <summary>
    /// Initialize Components
    /// </summary>
    protected virtual void InitComponents() { }
    
    protected virtual void CleanUp() { }

    #endregion
}
