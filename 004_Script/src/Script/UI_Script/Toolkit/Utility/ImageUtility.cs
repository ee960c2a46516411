/*
 * Fetches the preview texture for a gallery model through a web cache, preferring the thumbnail
 * over the main image and returning null when neither has a URL.
 */
using System.Threading;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using Script.DataModels;
using Script.Services;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Utility
{
    public static class ImageUtility
    {
        public static async UniTask<Texture2D> FetchTextureForModel(this IWebCache<Texture2D> cache, UserModel model, CancellationToken token)
        {
            var imageFile = model.MainThumbnail ?? model.MainImage;
            if (string.IsNullOrEmpty(imageFile?.Url))
                return null;

            var url = !imageFile.Url.StartsWith("https:") ? $"https:{imageFile.Url}" : imageFile.Url;
            var texture = await cache.GetOrDownload(url);

            // The token is not passed to the download and is only checked afterwards, so a
            // cancelled request ends in TaskCanceledException instead of returning a result.
            if (token.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            return texture;
        }

        public static async UniTask<Texture2D> FetchTextureForModel(this IWebCache<Texture2D> cache, UploadedModelAdapter model, CancellationToken token)
        {
            var imageFile = model.MainThumbnail ?? model.MainImage;
            if (string.IsNullOrEmpty(imageFile?.Url))
                return null;

            var texture = await cache.GetOrDownload(imageFile.Url);

            if (token.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            return texture;
        }
    }
}
