using System.IO;
using PriviNex.Studio.Connectivity.HttpClient;
using PriviNex.Studio.Connectivity.Runtime;
using PriviNex.Studio.LEGOAPI.Common.Services;
using PriviNex.Studio.LEGOAPI.PartConversion.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Script.DataModels;
using UnityEngine;
using SPath = Script.Supports.Path;
using Script.Settings;
using Studio.Async.Tasks;
using Script.Interface;
using Script.Load.LeagacyLDrawFile;
using Cysharp.Threading.Tasks;

namespace Script.Services.Inventory
{
	public interface IInventoryService
	{
		/// <summary>
		/// Both itemNumber and type are passed, so the lookup uses the number and the type
		/// together.
		/// </summary>
		UniTask<DataModels.InventoryItem> GetInventoryAsync(string itemNumber, ItemType type);

	}
}
