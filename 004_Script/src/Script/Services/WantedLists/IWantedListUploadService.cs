/*
 * Uploads a wanted list asynchronously with user interaction; a flag marks lists holding only
 * selected parts.
 */
using Cysharp.Threading.Tasks;
using Script.DataModels;
using Script.Preference;
using Studio.NorveVik;
using UnityEngine;


namespace Script.Services.WantedLists
{
	public interface IWantedListUploadService
	{
		UniTask UploadInteractivelyAsync(DataModels.WantedList wantedList, bool isSelectedPartsOnly = false);
	}
}
