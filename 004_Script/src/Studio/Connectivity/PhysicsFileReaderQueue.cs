/*
 * Chains each queued read onto the previous task, so reads run one at a time in the order queued.
 * A read's exception is logged instead of breaking the chain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Studio.Connectivity
{
    /// <summary>
    /// Runs physics file reads one after another on a worker thread.
    /// </summary>
    public class PhysicsFileReaderQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;
        private int _pending;

        public bool IsBusy => Volatile.Read(ref _pending) > 0;

        public void Enqueue(Action read)
        {
            // Counted before chaining, so IsBusy is already true when Enqueue returns.
            Interlocked.Increment(ref _pending);
            lock (_lock)
            {
                _last = _last.ContinueWith(_ =>
                {
                    try { read(); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    finally { Interlocked.Decrement(ref _pending); }
                }, TaskScheduler.Default);
            }
        }
    }
}
