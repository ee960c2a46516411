// Stand-in for the Unity engine's UnityEngine.Video: VideoClip and VideoPlayer keep what is set; nothing is decoded or played.
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine.Video
{
    // A clip loads through Resources from <path>.mp4 as a blank clip (nothing is decoded).
    public class VideoClip : Object
    {
        [ModuleInitializer]
        internal static void RegisterLoader() => Resources.FileLoaders[typeof(VideoClip)] = path => File.Exists(path + ".mp4") ? new VideoClip() : null;

        public uint width { get; internal set; }
        public uint height { get; internal set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        // Never raised: a player without a source is never prepared.
        public event EventHandler prepareCompleted { add { } remove { } }

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        // With nothing to decode, a player is prepared as soon as it has a source.
        public bool isPrepared => clip != null || !string.IsNullOrEmpty(url);

        // A player without a source has nothing to prepare, so prepareCompleted stays unraised.
        public void Prepare() { }

        public void Play() { }

        public void Stop() { }
    }
}
