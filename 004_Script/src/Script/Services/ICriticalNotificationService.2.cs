using System.Collections.Generic;
using System.Threading;
using PriviNex.Studio.Connectivity.HttpClient;
using PriviNex.Studio.UI;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Supports;
using Studio.BFF;
using UnityEngine;
using Zenject;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Script.Services
{
	public interface ICriticalNotificationService
	{
		/// <summary>
		/// Async, with no cancellation token, so callers cannot cancel the load.
		/// </summary>
		UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync();
		/// <summary>
		/// Takes the notification object rather than its id.
		/// </summary>
		void DismissCriticalNotification(CriticalNotification notification);
	}
}
