/*
 * Shows a text bubble whose close button records in PlayerPrefs that the bubble with the current
 * ID should not be shown again, then raises OnClickClose. A single key holds one ID, so closing
 * one bubble overwrites the record for any other.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class ContestBubble : MonoBehaviour
{
    [SerializeField] private SBButton closeButton;
    [SerializeField] private UILabel textLabel;

    public System.Action OnClickClose;
    private string _text;
    
    private const string PlayerPrefabConfigKey = "PopupBubble_BDP";
    
    
    /// <summary>
    /// 设置文本内容
    /// </summary>
    /// <param name="text">文本内容</param>
    public void SetText(string text)
    {
        textLabel.text = text;
    }

    private string _bubbleID;

    public void SetBubbleID(string bubbleID)
    {
        _bubbleID = bubbleID;
    }

    /// <summary>
    /// Returns true only if the stored ID equals bubbleID and its flag is set. For example, after
    /// bubble B is closed, a check for bubble A returns false again.
    /// </summary>
    public static bool IsDontShowAgain(string bubbleID)
    {
        var jsonString = PlayerPrefs.GetString(PlayerPrefabConfigKey);
        if (!string.IsNullOrEmpty(jsonString))
        {
            ContestBubbleConfig playerPrefabConfig = JsonConvert.DeserializeObject<ContestBubbleConfig>(jsonString);
            return playerPrefabConfig.BubbleId == bubbleID && playerPrefabConfig.DontShowAgain;
        }
        return false;
    }

    // Start is called before the first frame update
    void Start()
    {
        // closeButton must be assigned, since it is used here without a null check.
        EventDelegate.Add(this.closeButton.onClick, this.HandleOnClickClose);
    }

    private void HandleOnClickClose()
    {
        var config = new ContestBubbleConfig()
        {
            BubbleId = _bubbleID,
            DontShowAgain = true
        };
        
        var jsonString = JsonConvert.SerializeObject(config);
        
        // SetBubbleID must have been called first; otherwise a null ID is stored.
        PlayerPrefs.SetString(PlayerPrefabConfigKey, jsonString);

        OnClickClose?.Invoke();
    }
}
