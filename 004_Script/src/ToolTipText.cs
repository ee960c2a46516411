using Script.Services;
using UnityEngine;
using Zenject;

/// <summary>
/// Tooltip text of the object it sits on, shown through the tooltip service.
/// </summary>
public class ToolTipText : MonoBehaviour
{
    public string Message;
    ITooltipService _tooltipService;

    [Inject]
    public void Init(ITooltipService tooltipService)
    {
        _tooltipService = tooltipService;
    }

    public void ShowTooltip()
    {
        if (_tooltipService != null && !string.IsNullOrEmpty(Message)) _tooltipService.ShowTooltip(Message);
    }
}
