using Cysharp.Threading.Tasks;
using Script.Services.Inventory;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Script.DataModels;
using Studio.BFF.API;
using System;
using Script.Services;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable
namespace Script.Services.Inventory
{
    /// <summary>
    /// Caches set and part inventories by number and type; concurrent requests for the same key
    /// share one fetch, and one response fills the cache for every item it contains.
    /// </summary>
    public class InventoryService : IInventoryService
    {
        private class CacheItem
        {
            /// <summary>
            /// This is the task completion source that keeps track of an actively running fetch for the
            /// inventory. When the cache is being updated it first places a task completion source in this 
            /// field and expects that all other callers will wait for the task to complete before accessing
            /// the cache.
            /// </summary>
            public UniTaskCompletionSource<InventoryItem>? TaskCompletionSource { get; set; }

            /// <summary>
            /// This is the cancellation token source that is used to kill a previously running fetch. If a new 
            /// fetch is started we always want to overwrite the inventory in the cache and always want the most
            /// current up to date positions loaded. If there is already a fetch running we kill the old fetch. 
            /// </summary>
            public CancellationTokenSource? CancellationTokenSource { get; set; }

            /// <summary>
            /// This is the fully loaded inventory. When this is set we know the fetching task has been completed. 
            /// </summary>
            public InventoryItem? InventoryItem { get; set; }
        }

        /// <summary>
        /// This is the cache of all fetched inventories. It is designed so that all access to it,
        /// is unlocked and threadsafe, but each individual item entry has a dedicated lock so that
        /// we can start multiple inventory fetches in parallel and handle all the pieces seemlessly.
        /// </summary>
        private readonly ConcurrentDictionary<string, CacheItem> _cache = new ConcurrentDictionary<string, CacheItem>();

        private readonly IItemInfoAPI _infoAPI;

        public InventoryService(IItemInfoAPI infoAPI)
        {
            _infoAPI = infoAPI;
        }

        /// <summary>
        /// Returns a finished result if one is cached, otherwise the running fetch's task, or else
        /// starts a new fetch under the entry's lock.
        /// </summary>
        public UniTask<InventoryItem> GetInventoryAsync(string itemNumber, ItemType type)
        {
            var itemKey = GetItemKey(itemNumber, type);
            var cacheItem = _cache.GetOrAdd(itemKey, _ => new CacheItem());

            // We don't want to create any timeslice (typically one frame) gaps between checking for the task 
            // completion source and setting it therefore we lock between those checks and actions. This allows 
            // us to be certain that simultaneous calls of this function from different threads will always 
            // return the same task if an inventory needs to be loaded or the same inventory if it has already 
            // been loaded.
            lock (cacheItem!)
            {
                // If the item is already completely fetched and stored just reuse it.
                if (cacheItem.InventoryItem != null)
                {
                    return UniTask.FromResult(cacheItem.InventoryItem);
                }

                // If the task is already running reuse it while it is still running.
                var taskCompletionSource = cacheItem.TaskCompletionSource;
                if (taskCompletionSource == null)
                {
                    taskCompletionSource = new UniTaskCompletionSource<InventoryItem>();
                    cacheItem.TaskCompletionSource = taskCompletionSource;
                    cacheItem.CancellationTokenSource = new CancellationTokenSource();

                    // Forget is safe because we return the task return from this function.
                    LoadItemInventoryIntoCacheAsync(itemNumber, type, cacheItem.CancellationTokenSource.Token, taskCompletionSource).Forget();
                }

                return taskCompletionSource.Task;
            }
        }

        /// <summary>
        /// Fills the cache for every item in the response, not only the requested one, and
        /// completes any waiters on those items.
        /// </summary>
        private async UniTask LoadItemInventoryIntoCacheAsync(string itemNumber, 
            ItemType type, 
            CancellationToken cancellationToken, 
            UniTaskCompletionSource<InventoryItem> taskCompletionSource)
        {
            var key = GetItemKey(itemNumber, type);
            try
            {
                // When cancelled, this task never completes the tcs it was given; a fetch that
                // cancels it has already set a result on that tcs first.
                var response = await _infoAPI.GetInventoryAsync(
                    type.ToBFFItemType(),
                    itemNumber,
                    true,
                    true,
                    true,
                    true,
                    cancellationToken
                );
                response.EnsureSuccessStatusCode();

                var allItems = new Dictionary<string, InventoryItem>();

                var foundRequestedItem = false;
                // First pass parses the inventory items without subinventory item references.
                foreach (var item in response.Data.Items)
                {
                    // The first pass builds every item before any links are made, so entries can
                    // refer to items that appear later in the response.
                    var itemType = item.ItemType!.Value.ToItemType();
                    var allItemsKey = GetItemKey(item.ItemNumber, itemType);
                    allItems[allItemsKey] = MapInventoryWithoutItems(item);

                    if(item.ItemNumber == itemNumber && itemType == type)
                    {
                        foundRequestedItem = true;
                    }
                }

                // If the requested item is missing from the response, the error goes to its
                // waiters and the entry is cleared so a later call can fetch again.
                if(!foundRequestedItem)
                {
                    throw new StudioWebServiceException($"{type} {itemNumber} not found.");
                }

                // Second pass now parses all the subinventory item references.
                foreach (var item in response.Data.Items)
                {
                    var allItemsKey = GetItemKey(item.ItemNumber, item.ItemType!.Value.ToItemType());
                    // Every key was added in the first pass, so this lookup cannot miss.
                    var mappedItem = allItems[allItemsKey];

                    if (item.Entries != null && item.Entries.Count > 0)
                    {
                        mappedItem.SubItems = new List<InventoryEntry>(item.Entries.Count);
                        foreach (var subItem in item.Entries)
                        {
                            mappedItem.SubItems.Add(MapInventoryEntry(subItem, allItems));
                        }
                    }
                }

                // Each entry is updated under its own lock, and already loaded entries are left
                // unchanged so references handed out earlier stay valid.
                foreach (var pair in allItems)
                {
                    var key2 = pair.Key;
                    var cacheItem = _cache.GetOrAdd(key2, _ => new CacheItem());

                    lock (cacheItem!)
                    {
                        // If the inventory item was already fully loaded by another task skip it. 
                        // We don't modify the cache because we don't want to stomp the other reference
                        // which can be being loaded from.
                        if (cacheItem.InventoryItem != null)
                        {
                            continue;
                        }

                        // If the inventory item was being fetched/loaded by another task mark that 
                        // task as completed.
                        //
                        // It is very critical that we load this into the cache before we mark the task
                        // as completed otherwise we can get a deadlock while waiting for this item.
                        if (cacheItem.TaskCompletionSource != null)
                        {
                            // The other fetch for this key is cancelled once its waiters have the
                            // result, because its data is no longer needed.
                            cacheItem.InventoryItem = pair.Value;
                            cacheItem.TaskCompletionSource.TrySetResult(pair.Value);
                            cacheItem.CancellationTokenSource!.Cancel();
                            cacheItem.CancellationTokenSource.Dispose();
                            cacheItem.TaskCompletionSource = null;
                            cacheItem.CancellationTokenSource = null;
                            continue;
                        }

                        cacheItem.InventoryItem = pair.Value;
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Killing an existing fetch intentionally causes an exception. We don't want to propagate 
                // the exception out nor apply any fixups because we expect the code that made a new fetch 
                // call to fixup all the tasks.
            }
            catch (Exception exception)
            {
                // Clears the entry only if it still holds this fetch's tcs, so a newer fetch for
                // the same key is not disturbed.
                taskCompletionSource.TrySetException(exception);

                // If the task completion source was populated by us, we need to clean it out.
                if (_cache.TryGetValue(key, out var cacheItem))
                {
                    lock (cacheItem!)
                    {
                        if (cacheItem.TaskCompletionSource == taskCompletionSource)
                        {
                            cacheItem.TaskCompletionSource = null;
                            cacheItem.CancellationTokenSource!.Dispose();
                            cacheItem.CancellationTokenSource = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The key joins the item number and the type letter, so the same number with different
        /// types is cached separately.
        /// </summary>
        private static string GetItemKey(string itemNumber, ItemType type)
        {
            return $"{itemNumber}:{type.Letter()}";
        }

        private static InventoryItem MapInventoryWithoutItems(ItemInventoryDTO item)
        {
            return new InventoryItem
            {
                ItemNumber = item.ItemNumber,
                ItemName = item.Name,
                ItemType = item.ItemType!.Value.ToItemType(),
            };
        }

        private static InventoryEntry MapInventoryEntry(ItemInventoryEntryDTO item, Dictionary<string, InventoryItem> allItems)
        {
            return new InventoryEntry
            {
                Item = MapInventoryEntryVariant(item.Item, allItems),
                StickerVariants = item.StickerVariants?.ConvertAll(i => MapInventoryEntryVariant(i, allItems)),
            };
        }

        /// <summary>
        /// An entry whose item is not in the response gets a placeholder built from the entry
        /// itself, added to allItems so later references share it.
        /// </summary>
        private static InventoryEntryVariant MapInventoryEntryVariant(ItemInventoryEntryVariantDTO item, Dictionary<string, InventoryItem> allItems)
        {
            var itemKey = GetItemKey(item.ItemNumber, item.ItemType!.Value.ToItemType());

            if(!allItems.TryGetValue(itemKey, out var mappedItem))
            {
                // The BFF sometimes can't find an item to reference in the subinventory for example if a part
                // was deleted after creating a set. The BFF still provides a reference columns and other details
                // and we want to utilize those.

                mappedItem = new InventoryItem
                {
                    ItemNumber = item.ItemNumber,
                    ItemName = item.Name,
                    ItemType = item.ItemType!.Value.ToItemType(),
                };

                allItems[itemKey] = mappedItem;
            }

            return new InventoryEntryVariant
            {
                Item = mappedItem,
                Quantity = item.Quantity,
                ExtraQuantity = item.ExtraQuantity,
                ColorId = item.ColorId,
            };
        }
    }
}
#nullable restore
