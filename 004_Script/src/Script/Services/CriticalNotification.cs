/*
 * Flattens an AppNotificationDTO into a plain notification for display: nested image, button,
 * toggle and link objects become top-level strings and flags, copied field by field in Map with no
 * other logic.
 */
using Studio.BFF.Model;

namespace Script.Services
{
  public class CriticalNotification
  {
    public string Id { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public string ImageUrl { get; set; }
    public string ConfirmText { get; set; }
    public bool EnableDismiss { get; set; }
    public string DismissText { get; set; }
    public bool EnableUpdate { get; set; }
    public string UpdateText { get; set; }
    public string LinkTitle { get; set; }
    public string LinkUrl { get; set; }

    /// <summary>
    /// A missing nested object gives null text and a false flag. For example, a DTO without
    /// DismissToggle maps to EnableDismiss false and DismissText null, and
    /// DismissCriticalNotification then refuses that notification.
    /// </summary>
    public static CriticalNotification Map(AppNotificationDTO dto)
    {
      return new CriticalNotification
      {
        Id = dto.Id,
        Title = dto.Title,
        Content = dto.Content,
        ImageUrl = dto.Image?.Url,
        ConfirmText = dto.ConfirmButton?.Text,
        EnableDismiss = dto.DismissToggle?.Enabled ?? false,
        DismissText = dto.DismissToggle?.Text,
        EnableUpdate = dto.UpdateButton?.Enabled ?? false,
        UpdateText = dto.UpdateButton?.Text,
        LinkTitle = dto.LearnMoreLink?.Text,
        LinkUrl = dto.LearnMoreLink?.Href,
      };
    }
  }
}
