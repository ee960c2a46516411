// Stand-in for UniTask: UniTask and UniTask<T> wrap a System.Threading.Tasks.Task; frame waits run on UnityEngine.EngineLoop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending, Succeeded, Faulted, Canceled }

    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task _task;

        internal UniTask(Task task) { _task = task; }

        internal Task AsTask() => _task ?? Task.CompletedTask;

        public UniTaskStatus Status => StatusOf(_task);

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        internal static UniTaskStatus StatusOf(Task task)
        {
            if (task == null || task.Status == TaskStatus.RanToCompletion) return UniTaskStatus.Succeeded;
            if (task.IsFaulted) return UniTaskStatus.Faulted;
            return task.IsCanceled ? UniTaskStatus.Canceled : UniTaskStatus.Pending;
        }

        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>
        /// Runs on wall-clock time through Task.Delay and ignores ignoreTimeScale and delayTiming,
        /// so Time.timeScale never slows it, unlike UniTask, which by default counts scaled game
        /// time frame by frame.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => new UniTask(Task.Delay(delayTimeSpan, cancellationToken));

        /// <summary>
        /// Always waits for the next frame here, whereas UniTask's Yield can continue later in the
        /// same frame at the next loop timing.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => NextFrame();

        public static UniTask Yield(CancellationToken cancellationToken) => NextFrame(cancellationToken);

        public static async UniTask NextFrame(CancellationToken cancellationToken = default)
        {
            await new SwitchAwaitable(SwitchAwaitable.NextFrame);
            cancellationToken.ThrowIfCancellationRequested();
        }

        public static async UniTask WaitForEndOfFrame()
        {
            await new SwitchAwaitable(SwitchAwaitable.EndOfFrame);
        }

        // With no frame loop running the predicate is polled on the thread pool, so nothing hangs.
        public static async UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            while (!predicate()) {
                cancellationToken.ThrowIfCancellationRequested();
                await (EngineLoop.IsRunning ? NextFrame() : Delay(1));
            }
        }

        public static SwitchAwaitable SwitchToMainThread() => new SwitchAwaitable(SwitchAwaitable.MainThread);

        public static SwitchAwaitable SwitchToThreadPool() => new SwitchAwaitable(SwitchAwaitable.ThreadPool);

        /// <summary>
        /// configureAwait is ignored here, while in UniTask true brings the caller back to the main
        /// thread afterwards.
        /// </summary>
        public static UniTask RunOnThreadPool(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default)
            => new UniTask(Task.Run(() => action().AsTask(), cancellationToken));

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> _task;

        internal UniTask(Task<T> task) { _task = task; }

        internal Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public UniTaskStatus Status => UniTask.StatusOf(_task);

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    // Awaited for a thread or frame switch; with no frame loop running, the frame waits continue at once.
    public readonly struct SwitchAwaitable : INotifyCompletion
    {
        internal const int NextFrame = 0, EndOfFrame = 1, MainThread = 2, ThreadPool = 3;
        readonly int _mode;

        internal SwitchAwaitable(int mode) { _mode = mode; }

        public SwitchAwaitable GetAwaiter() => this;

        public bool IsCompleted => _mode == ThreadPool ? false
            : !EngineLoop.IsRunning || (_mode == MainThread && EngineLoop.IsMainThread);

        public void GetResult() { }

        public void OnCompleted(Action continuation)
        {
            if (_mode == ThreadPool) {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => continuation());
            }
            else if (_mode == EndOfFrame) {
                Action handler = null;
                handler = () => { EngineLoop.EndOfFrame -= handler; continuation(); };
                EngineLoop.EndOfFrame += handler;
            }
            else {
                EngineLoop.Post(continuation);
            }
        }
    }
}
