// Stand-in for the Unity engine: the player's frame loop. Unity has no such class; the start calls RunFrame once a frame.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Phases of one frame, in this order. Posted work runs first, at the start of the frame.
        public static event Action EarlyUpdate;
        public static event Action Update;
        public static event Action LateUpdate;
        public static event Action EndOfFrame;

        static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> s_Posted = new();

        public static int MainThreadId { get; private set; } = -1;
        public static bool IsRunning { get; private set; }
        public static bool QuitRequested { get; private set; }
        public static SynchronizationContext Context { get; } = new LoopContext();

        public static bool IsMainThread => IsRunning && Environment.CurrentManagedThreadId == MainThreadId;

        public static void Post(Action action) => Context.Post(_ => action(), null);

        // Runs one frame on the calling thread; returns false once the program has been asked to quit.
        public static bool RunFrame()
        {
            if (QuitRequested) {
                return false;
            }
            if (!IsRunning) {
                MainThreadId = Environment.CurrentManagedThreadId;
                IsRunning = true;
            }
            SynchronizationContext.SetSynchronizationContext(Context);
            int pending = s_Posted.Count;
            while (pending-- > 0 && s_Posted.TryDequeue(out var work)) {
                Guard(() => work.callback(work.state));
            }
            Raise(EarlyUpdate);
            Raise(Update);
            Raise(LateUpdate);
            Raise(EndOfFrame);
            return !QuitRequested;
        }

        public static void RequestQuit() => QuitRequested = true;

        static void Raise(Action phase)
        {
            if (phase == null) {
                return;
            }
            foreach (Action handler in phase.GetInvocationList()) {
                Guard(handler);
            }
        }

        static void Guard(Action action)
        {
            try {
                action();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => s_Posted.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                // Before the first frame no thread is the main one yet, so the callback runs at
                // once on the calling thread, whereas Unity's context runs a call from another
                // thread on the main thread and waits for it.
                if (IsMainThread || !IsRunning) {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
