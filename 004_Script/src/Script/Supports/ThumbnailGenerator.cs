/*
 * Renders thumbnail textures of LDraw parts and, when caching is requested, keeps them in memory
 * and as PNG files on disk. The constructor loads every file in the cache directory into the
 * memory cache, keyed by file name. GetOrGenerateThumbnail builds a key from the model name,
 * color, size, camera info and the part file's write time. With caching on, it returns a cached
 * texture or an in-flight render; otherwise it starts GenerateThumbnail, which waits frame by
 * frame until the model library reports the model optimized, renders it, then stores and writes
 * the result. Both dictionaries are guarded by locking on this instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.Supports
{
    public class ThumbnailGenerator : IThumbnailGenerator
    {
        /// <summary>
        /// Finished textures by cache key, filled from disk at construction and by each completed
        /// cached render.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _thumbnailCache = new();
        /// <summary>
        /// In-flight renders, recorded only when caching is requested; an entry is removed when its
        /// render finishes.
        /// </summary>
        private readonly Dictionary<string, Task<Texture2D>> _thumbnailsOnRendering = new();
        private LDrawPathLibrary _lDrawPathLibrary;
        private string _thumbnailCachePath;
        private IModelLibrary _modelLibrary;

        public ThumbnailGenerator(StudioPath.ThumbnailCacheDirectory thumbnailCacheDirectory,
            IModelLibrary modelLibrary)
        {
            _lDrawPathLibrary = LDrawPathLibrary.Instance;
            _thumbnailCachePath = thumbnailCacheDirectory.Path;
            _modelLibrary = modelLibrary;
            LoadCachedThumbnail();
        }

        private void LoadCachedThumbnail()
        {
            if (Directory.Exists(_thumbnailCachePath))
            {
                var filePaths = Directory.GetFiles(_thumbnailCachePath);
                foreach (var filePath in filePaths)
                {
                    var key = Path.GetFileNameWithoutExtension(filePath);
                    // The 2x2 size is only a starting size; LoadImage replaces it with the decoded
                    // image's dimensions.
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(filePath));
                    _thumbnailCache[key] = texture;
                }
            }
        }

        /// <summary>
        /// The texture must be a Texture2D, as GenerateThumbnail's result is; the directory is
        /// created first so that the first write after an empty cache succeeds.
        /// </summary>
        private async UniTaskVoid WriteCachedThumbnail(string key, Texture texture)
        {
            var bytes = ((Texture2D) texture).EncodeToPNG();
            Directory.CreateDirectory(_thumbnailCachePath);
            await File.WriteAllBytesAsync(Path.Combine(_thumbnailCachePath, $"{key}.png"), bytes);
        }

        public UniTask<Texture2D> GetOrGenerateThumbnail(string ldrawModelname, int ldrawColorCode,
            CancellationToken cancellationToken, int width = 96,
            int height = 96, bool useCache = false, CameraControlInfo cameraControlInfo = null)
        {
            // Computed outside the lock because building the key touches the file system.
            var key = GetThumbnailCacheKey(ldrawModelname, ldrawColorCode, width, height, cameraControlInfo);

            // GenerateThumbnail awaits a yield first, so the call returns a pending task at once
            // and the lock covers only the dictionary checks and the registration.
            lock (this)
            {
                if (useCache)
                {
                    if (_thumbnailCache.TryGetValue(key, out var cachedTexture))
                        return UniTask.FromResult(cachedTexture);
                    // A render already under way for this key is returned instead of starting a
                    // second one; a finished one left here was cancelled or failed, so it is replaced.
                    if (_thumbnailsOnRendering.TryGetValue(key, out var textureRendering) && !textureRendering.IsCompleted)
                        return textureRendering.AsUniTask();
                }

                var task = GenerateThumbnail(key, ldrawModelname, ldrawColorCode, cancellationToken, width, height,
                    useCache,
                    cameraControlInfo);
                if (useCache)
                {
                    // Registering the task lets later callers with the same key share this render;
                    // without caching, every call renders on its own.
                    _thumbnailsOnRendering[key] = task;
                }

                return task.AsUniTask();
            }
        }

        /// <summary>
        /// Generate thumbnail on the main thread. The invocation target should run on the main thread.
        /// </summary>
        private async Task<Texture2D> GenerateThumbnail(string key, string ldrawModelname, int ldrawColorCode,
            CancellationToken cancellationToken, int width = 96,
            int height = 96, bool useCache = false, CameraControlInfo cameraControlInfo = null)
        {
            // The first yield returns control to the caller before any work, and the polling loop
            // below resumes on later frames.
            await UniTask.Yield();
            // Cancellation is checked only inside this wait loop; if the model is already
            // optimized, the token is never checked.
            while (!_modelLibrary.IsModelOptimized(ldrawModelname))
            {
                await UniTask.Yield();
                cancellationToken.ThrowIfCancellationRequested();
            }

            var ldrawPart = new LDrawPart(ldrawModelname) {ColorCode = ldrawColorCode};
            // The renderer's own cache flag is passed as false; caching is handled only by this
            // class.
            var texture = (Texture2D) RenderTextureGenerator.makeTexture(ldrawPart, width, height,
                useCache: false, useSameScale: false, partScale: 2f, cameraControlInfo);

            if (useCache)
            {
                lock (this)
                {
                    // Storing the texture and removing the in-flight entry under one lock means a
                    // concurrent lookup finds one or the other.
                    _thumbnailCache[key] = texture;
                    _thumbnailsOnRendering.Remove(key);
                }

                WriteCachedThumbnail(key, texture).Forget();
            }

            return texture;
        }

        private string GetThumbnailCacheKey(string ldrawModelFileName, int ldrawColorCode, int width, int height,
            CameraControlInfo cameraControlInfo)
        {
            // Example: model "3001.dat", color 4, 96x96 and no camera info gives
            // "3001.dat_4_96_96__" followed by the part file's write time as yyyyMMddHHmmss, or
            // nothing if the path is unknown. A part file changed after caching therefore gets a
            // new key, and its old PNG is no longer looked up.
            var writetime = "";
            var filePath = _lDrawPathLibrary.getPartPath(ldrawModelFileName);
            if (filePath != null) writetime = File.GetLastWriteTime(filePath).ToString("yyyyMMddHHmmss");
            return
                $"{ldrawModelFileName}_{ldrawColorCode}_{width}_{height}_{(cameraControlInfo == null ? "" : cameraControlInfo.WriteToString())}_{writetime}";
        }
    }
}
