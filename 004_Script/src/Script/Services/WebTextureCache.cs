/*
 * Caches downloaded textures by URL. Concurrent requests for one URL share a single download task.
 * Each download is written to a temporary file off the main thread, then decoded on the main
 * thread: the first GIF frame, or a PNG or JPEG image. _sync guards both dictionaries. Removing a
 * URL while its download is still running drops its pending entry; the download code reads that as
 * cancellation and returns null instead of caching.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Script.Supports.StudioPath;
using UnityEngine;

namespace Script.Services
{
    public class WebTextureCache : IWebCache<Texture2D>, IDisposable
    {
        private readonly object _sync = new object();
        private TemporaryCacheDirectory _temporaryCacheDirectory;
        /// <summary>
        /// Finished textures, owned by the cache and destroyed when removed or cleared.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Downloads in progress; a missing entry at completion means the request was cancelled.
        /// </summary>
        private readonly Dictionary<string, Task<Texture2D>> _downloadingTextures = new Dictionary<string, Task<Texture2D>>();

        public WebTextureCache(TemporaryCacheDirectory temporaryCacheDirectory)
        {
            _temporaryCacheDirectory = temporaryCacheDirectory;
        }

        /// <summary>
        /// Returns the cached texture, the in-flight task for the URL, or a newly started download.
        /// </summary>
        public UniTask<Texture2D> GetOrDownload(string url)
        {
            lock (_sync)
            {
                if (_textures.TryGetValue(url, out var texture))
                {
                    return UniTask.FromResult(texture);
                }
            
                if (_downloadingTextures.TryGetValue(url, out var task))
                {
                    return task.AsUniTask();
                }

                // Registered under the lock so a second caller for the same URL finds and shares
                // this task.
                task = DownloadTask(url);
                _downloadingTextures.Add(url, task);
                return task.AsUniTask();
            }
        }

        public bool TryGetFromCache(string url, out Texture2D item)
        {
            lock (_sync)
            {
                return _textures.TryGetValue(url, out item);
            }
        }

        private async Task<Texture2D> DownloadTask(string url)
        {
            await UniTask.SwitchToThreadPool();
            // The temporary file name is the absolute hash code of the URL.
            var filePath = Path.Combine(_temporaryCacheDirectory.Path, Mathf.Abs(url.GetHashCode()).ToString());
            var success = await DownloadTextureToLocalFile(url, filePath);
            // Decoding creates Unity textures, so it runs back on the main thread.
            await UniTask.SwitchToMainThread();
            return await ProcessDownloadResult(url, success, filePath);
        }

        private static async Task<bool> DownloadTextureToLocalFile(string url, string filePath)
        {
            var request = WebRequest.GetRequest(url);
            request.TimeoutInSeconds = 30;
            bool success;
            // Transport errors are logged and treated like a failed status code, giving false.
            try
            {
                var response = await request.SendRequestForFileAsync(filePath);
                success = response.HadSuccessCode;
                if (!success)
                {
                    UnityEngine.Debug.LogError($"Failed image download: {request.RequestUri}\nServer Response:{response.ResponseMessage}");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                success = false;
            }
            
            return success;
        }

        private async UniTask<Texture2D> ProcessDownloadResult(string url, bool success, string filePath)
        {
            // convert buffer to texture2d and cache it internally
            Texture2D texture;
        

            lock (_sync)
            {
                // On failure or cancellation, the pending entry and temporary file are removed and
                // the caller gets null.
                if (!success || !_downloadingTextures.ContainsKey(url))
                {
                    _downloadingTextures.Remove(url);
                    File.Delete(filePath);
                    return null;
                }
            }

            // The format comes from the URL path's extension, lower-cased; LocalPath drops the
            // query, so ".../a.PNG?x=1" gives ".png".
            var extension = Path.GetExtension(new Uri(url).LocalPath).ToLower();
            var dataBuffer = await File.ReadAllBytesAsync(filePath);
            File.Delete(filePath);

            if (extension == ".gif")
            {
                texture = null;
                // Only the first decoded frame is kept as the texture.
                await UniGif.GetTextureListCoroutine(dataBuffer, (l, w, h, loop) =>
                {
                    texture = l[0].m_texture2d;
                });
                if (!texture)
                {
                    UnityEngine.Debug.LogError($"Error loading gif file {url}.");
                    return null;
                }
            }                
            else if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
            {
                // The 1×1 texture is a placeholder that LoadImage resizes; if decoding fails, it
                // is destroyed and null is returned.
                texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
                if (!texture.LoadImage(dataBuffer))
                {
                    UnityEngine.Object.DestroyImmediate(texture);
                    return null;
                }                        
            }
            else
            {
                UnityEngine.Debug.LogError($"Unsupported file extension {extension}.");
                return null;
            }            
        
            // Checks again after decoding, because the URL may have been removed while the file
            // was being read and decoded.
            lock (_sync)
            {
                var canceled = !_downloadingTextures.ContainsKey(url);
                _downloadingTextures.Remove(url);
                if (canceled)
                {
                    return null;
                }
                _textures.Add(url, texture);
            }

            return texture;
        }

        /// <summary>
        /// Finds the texture by reference with a linear scan, then removes and destroys it.
        /// </summary>
        public bool RemoveFromCache(Texture2D item)
        {
            lock (_sync)
            {
                string foundedKey = null;
                foreach (var loaded in _textures)
                {
                    if (loaded.Value != item)
                    {
                        continue;
                    }
                
                    foundedKey = loaded.Key;
                    break;
                }
            
                if (foundedKey == null)
                {
                    return false;
                }
        
                _textures.Remove(foundedKey);
                UnityEngine.Object.DestroyImmediate(item);
                return true;
            }
        }

        /// <summary>
        /// A cached texture is destroyed. Otherwise, removing a pending entry cancels the running
        /// download's result.
        /// </summary>
        public bool RemoveFromCache(string url)
        {
            lock (_sync)
            {
                if (_textures.Remove(url, out var texture))
                {
                    UnityEngine.Object.DestroyImmediate(texture);
                    return true;
                }
            
                return _downloadingTextures.Remove(url);
            }
        }

        /// <summary>
        /// Destroys every cached texture. Downloads still in progress are unaffected and are cached
        /// when they finish.
        /// </summary>
        public void ClearCache() 
        {
            lock (_sync)
            {
                foreach (var texture in _textures)
                {
                    UnityEngine.Object.DestroyImmediate(texture.Value);
                }
                _textures.Clear();
            }
        }

        public void Dispose()
        {
            ClearCache();
        }
    }
}
