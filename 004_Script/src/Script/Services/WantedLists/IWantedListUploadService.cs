using PriviNex.Studio.Connectivity.HttpClient;
using PriviNex.Studio.Connectivity.Runtime;
using PriviNex.Studio.UI;
using Cysharp.Threading.Tasks;
using Script.DataModels;
using Script.Preference;
using Script.Settings;
using Studio.NorveVik;
using Studio.NorveVik.Models.WantedListsModels;
using UnityEngine;


namespace Script.Services.WantedLists
{
	public interface IWantedListUploadService
	{
		/// <summary>
		/// isSelectedPartsOnly defaults to false, so callers can omit it.
		/// </summary>
		UniTask UploadInteractivelyAsync(DataModels.WantedList wantedList, bool isSelectedPartsOnly = false);
	}
}
