/*
 * Declares a disposable controller for one recent-file entry. Its Factory builds it from the
 * entry's view component, an InitializationData holding the file path, and an IFileOpener.
 * UpdateFileInfoAsync returns a UniTask and accepts a cancellation token.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IRecentFileItemController : System.IDisposable
    {
        UniTask UpdateFileInfoAsync(CancellationToken cancellationToken);

        public struct InitializationData : System.IEquatable<InitializationData>
        {
            public string FilePath { get; set; }

            #region IEquatable

            public bool Equals(InitializationData other)
            {
                return FilePath == other.FilePath;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                // A null FilePath hashes to 0, which agrees with Equals, since that treats two
                // null paths as equal.
                return FilePath != null ? FilePath.GetHashCode() : 0;
            }

            #endregion
        }

        public class Factory : PlaceholderFactory<IRecentFileItemViewComponent, InitializationData, IFileOpener, IRecentFileItemController>
        {
        }
    }
}
