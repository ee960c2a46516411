/*
 * Shows a dismissible pop-up whose buttons are wired up in Start. Closing and starting to design
 * both raise OnClosed and then destroy the dialog; the start path first stores the palette name
 * passed to Initialize as the default palette. Learn-more opens the configured URL, and the
 * checkbox saves its state. The don't-show-again flag is kept as a small JSON object in
 * PlayerPrefs under PopUpDialogID, which is how IsDontShowAgain reads back what SaveToPlayerPrefs
 * wrote.
 */
using System;
using Newtonsoft.Json.Linq;
using Script.UI_Script;
using Unity.Collections;
using UnityEngine;

public class BDPPopUpDialog: MonoBehaviour, IDontShowAgainConfig
{
    private const string strIsDontShowAgain = "IsDontShowAgain";
    
    [SerializeField] private SBButton buttonClose;
    [SerializeField] private SBButton buttonStartDesigining;
    [SerializeField] private SBButton buttonLearnMore;
    [SerializeField] private SBButton checkboxDoNotShowAgain;

    [SerializeField] private string _urlToLearnMore;

    public System.Action OnClosed;
    /// <summary>
    /// Returns false when nothing is stored under PopUpDialogID or the stored object lacks the key;
    /// a stored object such as {"IsDontShowAgain": true} makes it true.
    /// </summary>
    public bool IsDontShowAgain
    {
        get {
            var stringKVP = PlayerPrefs.GetString(PopUpDialogID);
            JToken jTokenValue;
            return !String.IsNullOrEmpty(stringKVP) 
                   && JObject.Parse(stringKVP).TryGetValue(strIsDontShowAgain, out jTokenValue) 
                   && (bool)jTokenValue;
        }
    }
    
    [ReadOnly] [SerializeField]public string PopUpDialogID;

    private string _bdpPaletteName;

    private Preferences _preferences;
    public void Initialize(Preferences preference, string bdpPaletteName)
    {
        _preferences = preference;
        _bdpPaletteName = bdpPaletteName;
    }
    

    // Start is called before the first frame update
    void Start()
    {
        // Each handler is attached only if its button is assigned, so an unassigned button is
        // skipped without error.
        if (this.buttonClose != null)
        {
            EventDelegate.Add(this.buttonClose.onClick, this.HandleClickClose);
        }
        
        if (this.buttonStartDesigining != null)
        {
            EventDelegate.Add(this.buttonStartDesigining.onClick, this.HandleClickStartDesigning);
        }
        
        if (this.buttonLearnMore != null)
        {
            EventDelegate.Add(this.buttonLearnMore.onClick, this.HandleClickLearnMore);
        }
        
        if (this.checkboxDoNotShowAgain != null)
        {
            EventDelegate.Add(this.checkboxDoNotShowAgain.onClick, this.HandleCheckBoxDoNotShowAgain);
        }
    }

    private void HandleClickStartDesigning()
    {
        // If Initialize supplied no preferences, the palette is left unchanged and the dialog
        // still closes.
        if (_preferences != null)
        {
            this._preferences.BelleMexConfig.DefaultPalette = _bdpPaletteName;
        }

        OnClosed?.Invoke();

        GameObject.Destroy(this.gameObject);
    }

    private void HandleClickClose()
    {
        OnClosed?.Invoke();
        GameObject.Destroy(this.gameObject);
    }

    private void HandleClickLearnMore()
    {
        if (!string.IsNullOrEmpty(_urlToLearnMore))
        {
            Application.OpenURL(_urlToLearnMore);
        }
    }
    

    private void HandleCheckBoxDoNotShowAgain()
    {
        // The state is flipped here rather than read from the button, and it is saved right after,
        // so the stored flag matches the checkbox shown.
        checkboxDoNotShowAgain.IsChecked = !checkboxDoNotShowAgain.IsChecked;

        this.SaveToPlayerPrefs();
    }

    private void SaveToPlayerPrefs()
    {
        JObject saveJObject = new JObject();

        saveJObject[strIsDontShowAgain] = checkboxDoNotShowAgain.IsChecked;

        PlayerPrefs.SetString(PopUpDialogID, saveJObject.ToString());
    }
}
