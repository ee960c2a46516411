/*
 * Wraps a VideoPlayer that renders into a RenderTexture and exposes that texture as Output. It
 * owns both, and Dispose destroys the texture and the player's GameObject.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public class VideoOnRenderTexture : IPlayingVideo<RenderTexture>, IDisposable
    {
        private readonly VideoPlayer _videoPlayer;
        private readonly RenderTexture _renderTexture;

        public RenderTexture Output { get; }

        public VideoOnRenderTexture(VideoPlayer videoPlayer, RenderTexture renderTexture)
        {
            _videoPlayer = videoPlayer;
            _renderTexture = renderTexture;
            Output = _renderTexture;
        }

        public UniTask WaitUntilReady()
        {
            if (_videoPlayer.isPrepared)
            {
                return UniTask.CompletedTask;
            }

            var tcs = new UniTaskCompletionSource();
            // The handler is attached before Prepare so a completion is not missed. It stays
            // attached, and TrySetResult ignores any later firing.
            _videoPlayer.prepareCompleted += _ => tcs.TrySetResult();
            _videoPlayer.Prepare();
            return tcs.Task;
        }

        public void Play()
        {
            _videoPlayer.Play();
        }

        public void Stop()
        {
            _videoPlayer.Stop();
        }

        public void Dispose()
        {
            _videoPlayer.Stop();
            // Detaches the texture from the player before destroying it.
            _videoPlayer.targetTexture = null;

            UnityEngine.Object.Destroy(_renderTexture);
            UnityEngine.Object.Destroy(_videoPlayer.gameObject);
        }
    }
}
