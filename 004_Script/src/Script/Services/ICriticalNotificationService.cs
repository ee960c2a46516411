/*
 * Contract for loading the critical notifications the user hasn't dismissed and for recording a
 * dismissal.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Script.Services
{
  public partial interface ICriticalNotificationService
  {
    UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync();
    void DismissCriticalNotification(CriticalNotification notification);
  }
}
