/*
 * Builds a VideoPlayer on a new GameObject named after the clip or URL and renders it into a new
 * RenderTexture sized by the settings. It then hands both to VideoOnRenderTexture, which owns them
 * from then on.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public class VideoOnRenderTextureFactory : IPlayingVideoFactory<RenderTexture>
    {
        public IPlayingVideo<RenderTexture> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings)
        {
            var videoPlayer = CreateVideoPlayer(videoClip.name, playbackSettings);
            videoPlayer.clip = videoClip;
            // The wrapper receives the texture through targetTexture, which CreateVideoPlayer has
            // just set.
            return new VideoOnRenderTexture(videoPlayer, videoPlayer.targetTexture);
        }

        public IPlayingVideo<RenderTexture> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings)
        {
            var videoPlayer = CreateVideoPlayer(videoURL, playbackSettings);
            videoPlayer.url = videoURL;
            return new VideoOnRenderTexture(videoPlayer, videoPlayer.targetTexture);
        }

        private static VideoPlayer CreateVideoPlayer(string name, VideoPlaybackSettings settings)
        {
            // A depth of 0 gives the texture no depth buffer.
            var renderTexture = new RenderTexture(settings.Width, settings.Height, 0);
            
            var videoHolder = new GameObject
            {
                name = "VideoPlayer-" + name
            };
            var videoPlayer = videoHolder.AddComponent<VideoPlayer>();
            videoPlayer.isLooping = settings.IsLooping;
            videoPlayer.playOnAwake = settings.PlayOnAwake;
            videoPlayer.waitForFirstFrame = true;
            videoPlayer.targetTexture = renderTexture;
            
            // When PlayOnAwake is off, the player is also stopped right after setup.
            if (!settings.PlayOnAwake)
            {
                videoPlayer.Stop();
            }

            return videoPlayer;
        }
    }
}
