/*
 * Returns a cached or newly generated thumbnail texture for a part and color; the size defaults to
 * 96x96 and caching is off by default.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.Supports
{
    public interface IThumbnailGenerator
    {
        UniTask<Texture2D> GetOrGenerateThumbnail(string ldrawModelname, int ldrawColorCode, CancellationToken cancellationToken, int width = 96, int height = 96, bool useCache = false, CameraControlInfo cameraControlInfo = null);
    }
}
