// Stand-in for UniTask: UniTaskVoid (fire and forget), the completion sources and the extensions the code calls (awaiting a coroutine too).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    // An async UniTaskVoid method runs on its own; its builder logs what it throws.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public class UniTaskCompletionSource
    {
        readonly TaskCompletionSource _source = new TaskCompletionSource();

        public UniTask Task => new UniTask(_source.Task);

        public bool TrySetResult() => _source.TrySetResult();

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _source.TrySetCanceled(cancellationToken);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(_source.Task);

        public bool TrySetResult(T result) => _source.TrySetResult(result);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _source.TrySetCanceled(cancellationToken);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Observe(task.AsTask());

        public static void Forget<T>(this UniTask<T> task) => Observe(task.AsTask());

        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true) => new UniTask<T>(task);

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction)
        {
            continuationFunction(await task);
        }

        public static async UniTask<TReturn> ContinueWith<T, TReturn>(this UniTask<T> task, Func<T, TReturn> continuationFunction)
        {
            return continuationFunction(await task);
        }

        // Runs a coroutine one step a frame; a nested IEnumerator runs in place, anything else yielded waits a frame.
        public static TaskAwaiter GetAwaiter(this IEnumerator enumerator) => RunCoroutine(enumerator).AsTask().GetAwaiter();

        static async UniTask RunCoroutine(IEnumerator enumerator)
        {
            var running = new Stack<IEnumerator>();
            running.Push(enumerator);
            while (running.Count > 0) {
                IEnumerator top = running.Peek();
                if (!top.MoveNext()) {
                    running.TryPop(out _);
                }
                else if (top.Current is IEnumerator inner) {
                    running.Push(inner);
                }
                else {
                    // A WaitForSeconds or an AsyncOperation yielded here waits only one frame,
                    // whereas UniTask's coroutine await waits out the seconds or the operation.
                    await UniTask.Yield();
                }
            }
        }

        static void Observe(Task task)
        {
            if (task.IsCompleted) {
                if (task.IsFaulted) Log(task.Exception.InnerException);
                return;
            }
            task.ContinueWith(t => Log(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        // A cancellation is not an error for a forgotten task.
        internal static void Log(Exception exception)
        {
            if (exception is OperationCanceledException) return;
            UnityEngine.Debug.LogException(exception);
        }
    }
}
