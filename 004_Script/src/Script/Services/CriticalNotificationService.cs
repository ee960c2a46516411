/*
 * Fetches critical notifications for the running app from the content API and hides the ones the
 * user has dismissed. LoadCriticalNotificationsAsync describes the client by release channel,
 * version, OS and OS version, throws on a non-OK reply, then drops dismissed IDs and maps the
 * rest. DismissCriticalNotification records a dismissal in the preferences store, which Filter
 * reads on the next load. A dismissed notification therefore disappears from later loads, not from
 * a list already returned.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services.Info;
using Studio.BFF.Model;
using Studio.BFF.API;

namespace Script.Services
{
  public class CriticalNotificationService : ICriticalNotificationService
  {
    private readonly ICriticalNotificationPreferences _preferences;
    private readonly IContentAPI _contentAPI;
    private readonly IAppVersionService _appVersionService;
    private readonly ISystemInfoService _systemInfoService;

    public CriticalNotificationService(
      ICriticalNotificationPreferences preferences,
      IContentAPI contentAPI,
      IAppVersionService appVersionService,
      ISystemInfoService systemInfoService)
    {
      _preferences = preferences;
      _contentAPI = contentAPI;
      _appVersionService = appVersionService;
      _systemInfoService = systemInfoService;
    }

    public async UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync()
    {
      var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Production;
      var appVersion = _appVersionService.AppVersion.ToString();
      // Only the three listed OS types are mapped; any other throws NotSupportedException before a
      // request is sent.
      var platform = _systemInfoService.OSType switch
      {
        OSType.MacOS => OSTypeDTO.MacOS,
        OSType.Win32 => OSTypeDTO.Win32,
        OSType.Win64 => OSTypeDTO.Win64,
        _ => throw new System.NotSupportedException("Unsupported OS"),
      };
      var osVersion = _systemInfoService.OSVersion;
      var result = await _contentAPI.GetCriticalNotificationsAsync(appType, appVersion, platform, osVersion, "en");
      if (result.StatusCode != System.Net.HttpStatusCode.OK)
      {
        throw new StudioWebServiceException("Failed to load critical notifications.", result.StatusCode, result.ErrorText);
      }
      var notifications = new List<CriticalNotification>();
      // A null Data, a null list or an empty list all yield an empty result rather than an
      // exception.
      if (result.Data?.Notifications is { Count: > 0 })
      {
        notifications.AddRange(result.Data.Notifications
          .Where(Filter)
          .Select(CriticalNotification.Map));
      }
      return notifications;
    }

    /// <summary>
    /// Runs on the DTO before mapping, so dismissed notifications are never mapped.
    /// </summary>
    private bool Filter(AppNotificationDTO notification)
    {
      return !_preferences.IsCriticalNotificationDismissed(notification.Id);
    }

    public void DismissCriticalNotification(CriticalNotification notification)
    {
      // Only notifications whose DismissToggle was enabled can be dismissed; others throw and
      // leave the preferences unchanged.
      if (!notification.EnableDismiss)
      {
        throw new System.InvalidOperationException($"Notification {notification.Id} does not support dismiss.");
      }
      _preferences.SetCriticalNotificationDismissed(notification.Id, true);
    }
  }
}
