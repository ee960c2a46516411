/*
 * Turns a FeedbackNotificationDTO into a client-side feedback prompt definition, converting the
 * feature tag name to StudioFeatureTag and the cooldown to a TimeSpan. LastActivation is the one
 * field Map doesn't take from the DTO.
 */
using System;
using Script.Supports;
using Studio.BFF.Model;

namespace Script.Services
{
  public class FeedbackNotification
  {
    public string Id { get; set; }
    public string Title { get; set; }
    public StudioFeatureTag FeatureTag { get; set; }
    public int MinUses { get; set; }
    public int MaxAppearances { get; set; }
    public int ShowDelay { get; set; }
    public TimeSpan ActivationCooldown { get; set; }
    public string Prompt { get; set; }
    public string ConfirmText { get; set; }
    public string DismissText { get; set; }
    public string ConfirmationTitle { get; set; }
    public string ConfirmationText { get; set; }
    public string ConfirmationImageUrl { get; set; }

    public DateTime LastActivation { get; set; }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException for a tag name that isn't a
    /// StudioFeatureTag member. ActivationCooldown is read as seconds, so 90 becomes 1 minute 30
    /// seconds. LastActivation starts at DateTime.MinValue, meaning no activation is recorded yet.
    /// </summary>
    public static FeedbackNotification Map(FeedbackNotificationDTO dto)
    {
      return new FeedbackNotification
      {
        Id = dto.Id,
        Title = dto.Title,
        FeatureTag = Enum.Parse<StudioFeatureTag>(dto.FeatureTag),
        MinUses = dto.MinUses,
        MaxAppearances = dto.MaxAppearances,
        ShowDelay = dto.ShowDelay,
        ActivationCooldown = TimeSpan.FromSeconds(dto.ActivationCooldown),
        Prompt = dto.Prompt,
        ConfirmText = dto.ConfirmText,
        DismissText = dto.DismissText,
        ConfirmationTitle = dto.ConfirmationTitle,
        ConfirmationText = dto.ConfirmationText,
        ConfirmationImageUrl = dto.ConfirmationImage?.Url,
        LastActivation = DateTime.MinValue,
      };
    }
  }
}
