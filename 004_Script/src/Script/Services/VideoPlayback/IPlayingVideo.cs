/*
 * Plays video from a clip or a URL. A factory builds a disposable IPlayingVideo with an Output of
 * type T, and callers can await readiness and then play or stop it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public struct VideoPlaybackSettings
    {
        public int Width;
        public int Height;
        public bool IsLooping;
        public bool PlayOnAwake;
    }

    public interface IPlayingVideoFactory<T>
    {
        IPlayingVideo<T> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings);
        IPlayingVideo<T> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings);
    }

    /// <summary>
    /// T is covariant (out), so an IPlayingVideo&lt;Derived&gt; converts to
    /// IPlayingVideo&lt;Base&gt;.
    /// </summary>
    public interface IPlayingVideo<out T> : System.IDisposable
    {
        T Output { get; }

        UniTask WaitUntilReady();
        void Play();
        void Stop();
    }
}
