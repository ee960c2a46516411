/*
 * Asynchronously fetches the inventory item for an item number of a given ItemType.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Script.DataModels;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Script.Services.Inventory
{
	public interface IInventoryService
	{
		UniTask<DataModels.InventoryItem> GetInventoryAsync(string itemNumber, ItemType type);

	}
}
