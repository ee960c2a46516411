/*
 * Runs enqueued actions one at a time, in order, on a background task that the constructor starts.
 * Once Terminate or the finalizer completes the channel, jobs already queued still run and the
 * loop ends.
 */
using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Studio.Common.Jobs {
    public class AsyncJobQueue : IJobQueue<Action> {
        private readonly ChannelWriter<Action> _writer;
        private readonly ChannelReader<Action> _reader;

        public AsyncJobQueue() {
            var channel = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions() {
                SingleReader = true,
            });
            _reader = channel.Reader;
            _writer = channel.Writer;
            _ = Task.Run(async () => await Process());
        }

        ~AsyncJobQueue() {
            _writer.TryComplete();
        }

        private async Task Process() {
            // This returns false only after completion and once the channel is empty.
            while (await _reader.WaitToReadAsync()) {
                while (_reader.TryRead(out var job)) {
                    try {
                        job.Invoke();
                    }
                    catch (Exception) {
                        
                    }
                }
            }
        }

        public void Enqueue(Action job) {
            // After completion, TryWrite returns false and the job is dropped.
            _writer.TryWrite(job);
        }

        public void Terminate() {
            _writer.Complete();
        }
    }
}
