/*
 * Contract for a URL-keyed cache that downloads an item of type T on a miss, allows removal by URL
 * or item, and offers a Zenject factory.
 */
using Cysharp.Threading.Tasks;
using Zenject;

namespace Script.Services
{
    public interface IWebCache<T>
    {
        public class Factory : PlaceholderFactory<IWebCache<T>>
        {
        }

        public UniTask<T> GetOrDownload(string url);

        public bool TryGetFromCache(string url, out T item);

        public bool RemoveFromCache(T item);

        public bool RemoveFromCache(string url);

        public void ClearCache();
    }
}
