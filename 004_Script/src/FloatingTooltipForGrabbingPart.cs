/*
 * Shows a one-time hint about rotating parts while the user drags a brick, until the user
 * dismisses it. Zenject injects the preferences through Init. Initialize subscribes to key events
 * only if the hint was never dismissed, and HandleOnKey records the dismissal and unsubscribes.
 * Tick shows or hides the tooltip every frame, based on dragging and the saved flag.
 */
using Script.Preference;
using Script.Services;
using UnityEngine;
using Zenject;

public class FloatingTooltipForGrabbingPart : ITickable, IInitializable, System.IDisposable
{
  public string TooltipText = "Rotate parts using arrow keys.\nPress <b>Return</b> to dismiss this message";

  private IFloatingTooltipForGrabbingPartPreferences _floatingTooltipForGrabbingPartPreferences;

  bool _isShowingTooltip;

  [Inject]
  public void Init(IFloatingTooltipForGrabbingPartPreferences floatingTooltipForGrabbingPartPreferences)
  {
    _floatingTooltipForGrabbingPartPreferences = floatingTooltipForGrabbingPartPreferences;
  }

  public void Initialize()
  {
    if (!_floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value)
    {
      UICamera.onKey += HandleOnKey;
    }
  }

  private void HandleOnKey(GameObject obj, KeyCode keyCode)
  {
    var shortcut = KeyboardShortCutManager.current.GetShortcutItem(keyCode);
    var isCameraRotationCase =
      shortcut == KeyboardShortcutItemT.Rotate_Backward ||
      shortcut == KeyboardShortcutItemT.Rotate_Backward_45 ||
      shortcut == KeyboardShortcutItemT.Rotate_Forward ||
      shortcut == KeyboardShortcutItemT.Rotate_Forward_45 ||
      shortcut == KeyboardShortcutItemT.Rotate_Left ||
      shortcut == KeyboardShortcutItemT.Rotate_Left_45 ||
      shortcut == KeyboardShortcutItemT.Rotate_Right ||
      shortcut == KeyboardShortcutItemT.Rotate_Right_45;

    var canDismissByShortCut = isCameraRotationCase;

    // Return or any of the eight rotate shortcuts dismisses the hint for good, since the flag is
    // stored in preferences.
    if (keyCode == KeyCode.Return || canDismissByShortCut)
    {
      _floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value = true;
      UICamera.onKey -= HandleOnKey;
    }
  }

  public void Tick()
  {
    // After dismissal Tick still runs once more while the tooltip is visible, so the else branch
    // can hide it.
    if (!_isShowingTooltip && _floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value)
    {
      return;
    }

    // 파츠 잡고 있을 때 툴팁 보이기
    if (SelectionManager.Instance.IsOnDraggingBrick
        && !_floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value)
    {
      TooltipService.Instance.ShowTooltip(TooltipText ?? "");
      _isShowingTooltip = true;
    }
    else
    {
      if (_isShowingTooltip)
      {
        TooltipService.Instance.HideTooltip();
        _isShowingTooltip = false;
      }
    }
  }

  public void Dispose()
  {
    // Removing a handler that was never added, when the hint was already dismissed, is harmless.
    UICamera.onKey -= HandleOnKey;
  }
}
