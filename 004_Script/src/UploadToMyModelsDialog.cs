/*
 * Asks for a model name and uploads the currently loaded file to the user's account, reporting the
 * result through events and signals. Zenject injects the services through Init. Awake then records
 * the instance in current, parents it under the overlay and raises the input-blocking shadow, and
 * Start prefills the name and wires the buttons. The upload runs asynchronously behind a progress
 * indicator, fires a success or failure signal and destroys the dialog; for some failures it opens
 * a follow-up dialog before raising OnFail.
 */
using System;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.UI_Script;
using Studio.NorveVik;
using Studio.NorveVik.Models.Account;
using UnityEngine;
using Zenject;

public class UploadToMyModelsDialog : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; with several dialogs open, destroying any one of them
    /// clears it.
    /// </summary>
    public static UploadToMyModelsDialog current;

    private AccountAPI _accountAPI;
    private BelleMex   _belleMex;
    [SerializeField] private UIButton _cancelButton;

    [SerializeField] private UIEventListener   _eventListenerClose;
    private                  ILoadedFileService _loadedFileService;
    [SerializeField] private UIInput            _nameTextInput;

    private  IShadowRoot _shadowRoot;
    private  SignalBus   _signalBus;
    [SerializeField]
    private UIDragObject _uidragObject;
    [SerializeField] private UIButton _uploadButton;
    [SerializeField] private UIWidget _widgetMain;

    /// <summary>
    /// OnCancel fires from Cancel or close, OnFail fires after a failed upload once any follow-up
    /// dialog is answered, and OnSuccessUpload carries the entered name.
    /// </summary>
    [CanBeNull]
    public event Action        OnCancel;
    [CanBeNull]
    public event Action        OnFail;
    [CanBeNull]
    public event Action<string> OnSuccessUpload;


    /// <summary>
    /// Awake already uses _shadowRoot, so injection must happen before Awake.
    /// </summary>
    [Inject]
    public void Init(
        AccountAPI accountAPI,
        BelleMex belleMex,
        ILoadedFileService loadedFileService,
        SignalBus signalBus,
        IShadowRoot shadowRoot)
    {
        _accountAPI = accountAPI;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _shadowRoot = shadowRoot;
    }


    /// <summary>
    /// Starts the upload without awaiting it; button clicks and the field's submit both land here.
    /// </summary>
    private void HandleUpload()
    {
        OnUploadAsync().Forget();
    }

    private async UniTask OnUploadAsync()
    {
        ProgressCircular.Show("Uploading...");
        // The stream is disposed asynchronously when the method ends.
        await using var stream = _belleMex.GetStreamForLDrawFile(_loadedFileService.LoadedFile);

        PriviNexManager.ReturnCodeT returnCode;
        // Any exception from the upload is logged and treated as a Fail code, which leads to the
        // failure dialog.
        try
        {
            var response = await _accountAPI.UploadFileAsync(stream, _nameTextInput.value, null);
            returnCode = (PriviNexManager.ReturnCodeT)response.ReturnCode;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            returnCode = PriviNexManager.ReturnCodeT.Fail;
        }

        // UnknownPartsDetected still counts as a successful upload.
        if (returnCode == PriviNexManager.ReturnCodeT.Success
            || returnCode == PriviNexManager.ReturnCodeT.UnknownPartsDetected)
        {
            // A throwing signal subscriber is only logged, so the dialog still closes and callers
            // are still notified.
            try
            {
                _signalBus.Fire<UploadToMyModelsSucceededSignal>();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Unity defers the destruction, so the name field can still be read on the next line.
            Destroy(gameObject);
            OnSuccessUpload?.Invoke(_nameTextInput.value);
        }
        else
        {
            try
            {
                _signalBus.Fire<UploadToMyModelsFailedSignal>();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Destroy(gameObject);

            // For an unverified email, "Go to verify" opens the account notification page in the
            // browser; OnFail fires once the user answers or cancels.
            if (returnCode == PriviNexManager.ReturnCodeT.UnverifiedEmailUser)
            {
                var dialog = YesNoWindow.Instantiate(
                    "Failed to upload model. Please verify your account email address.",
                    "Upload to My Studio",
                    "Go to verify",
                    "Cancel");
                dialog.OnSubmit += isSuccess =>
                {
                    if (isSuccess)
                        Application.OpenURL("https://www.modelhub.example/r3/user/notifications.page");
                    OnFail?.Invoke();
                };
                dialog.OnCancel += () => OnFail?.Invoke();
            }
            else if (returnCode == PriviNexManager.ReturnCodeT.Fail)
            {
                // For Fail, OnFail fires when the message is acknowledged; any other code raises
                // it at once.
                var dialog = OkayWindow.Instantiate(
                    "Failed to upload this model to My Studio",
                    "Upload to My Studio");
                dialog.OnSubmit += isSuccess => { OnFail?.Invoke(); };
            }
            else
            {
                OnFail?.Invoke();
            }
        }

        // Reached on every result path once the upload call has returned or thrown.
        ProgressCircular.Hide();
    }

    /// <summary>
    /// Shared by the Cancel button and the title-bar close listener.
    /// </summary>
    private void HandleCancel()
    {
        OnCancel?.Invoke();
        Destroy(gameObject);
    }


    private void OnDestroy()
    {
        current = null;
        _shadowRoot.Hide();
    }

    // Pre-settings
    private void InitParent()
    {
        // Called from Awake, so the dialog is in place before its first frame; without an overlay
        // panel it stays where it is but is still reset to unit scale at the origin.
        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
            transform.SetParent(gameObjectForOverlay.transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        BlockUIInput(gameObjectForOverlay);
    }

    private void InitComponents()
    {
        _uidragObject.restrictWithinPanel = true;
        _uidragObject.contentRect = _widgetMain;
        _uidragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        // Init with model name
        _nameTextInput.value = _loadedFileService.LoadedFile.SubModels[0].ModelName;
    }

    /// <summary>
    /// Run once from Start; a second call would add duplicate handlers.
    /// </summary>
    private void InitEventHandler()
    {
        EventDelegate.Add(_uploadButton.onClick, HandleUpload);
        EventDelegate.Add(_cancelButton.onClick, HandleCancel);
        EventDelegate.Add(_nameTextInput.onSubmit, HandleUpload);

        _eventListenerClose.onClick += obj => { HandleCancel(); };
    }

    #region << Life Cycle >>

    private void Awake()
    {
        current = this;

        InitParent();
    }

    private void Start()
    {
        InitComponents();
        InitEventHandler();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Places the shadow wall one depth below the dialog's main widget, offset by the overlay
    /// panel's depth. For example, widget depth 10 under an overlay of depth 5 gives 14, and
    /// without an overlay the widget depth minus one is used.
    /// </summary>
    private void BlockUIInput(GameObject gameObjectForOverlay)
    {
        var overlayDepth = 0;
        if (gameObjectForOverlay != null)
            overlayDepth = gameObjectForOverlay.GetComponent<UIPanel>().depth;

        var wallDepth = _widgetMain.depth + overlayDepth - 1;
        _shadowRoot.Show(wallDepth, tag, true);
    }

    #endregion
}
