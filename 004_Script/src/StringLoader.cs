using System;
using System.Threading;
using Script.Profiling;
using Script.Services;
using Unity.Profiling;
using UnityEngine;

/// <summary>
///     Asynchronously reads string in a loop in a working thread.
///     Waits for more input when loader's stack is empty.
/// </summary>
public class StringLoader<T>
{
    /// <summary>
    ///     Callback notifies the result.
    /// </summary>
    /// <param name="request">Request that result belongs to.</param>
    /// <param name="data">Results. If error occurs, the value is null.</param>
    public delegate void LoadedCallback(in T request, String data);

    private static readonly ProfilerMarker s_DoWorkMarker = new ProfilerMarker("StringLoader.DoWork");
    private static readonly ProfilerMarker s_CallbackMarker = new ProfilerMarker("Invoke Callback");

    /// <summary>
    /// A queued read: the path to read and the caller's value, which is passed back with the
    /// result.
    /// </summary>
    private struct PendingRequest
    {
        public String FilePath;
        public T Data;
    }

    private readonly object syncRoot = new();

    private FileSystemService _fileSystemService;
    private Boolean isTerminate;
    private LoadedCallback _callback;
    /// <summary>
    /// The requests are kept on a stack, so the most recently queued file is read first.
    /// </summary>
    private readonly System.Collections.Generic.Stack<PendingRequest> _requests = new();

    public StringLoader(LoadedCallback callback)
    {
        _callback = callback;
        _fileSystemService = FileSystemService.Instance;
    }

    /// <summary>
    ///     Terminate this StringLoader instance. This is irreversible.
    ///     We need another StringLoader instance if more data need to be read after this.
    /// </summary>
    public void terminate()
    {
        // The loop in doWork stops after it finishes the request it is handling.
        isTerminate = true;
    }

    /// <summary>
    /// Can be called from any thread. The request is handled the next time doWork polls.
    /// </summary>
    public void readAllLines(String path, in T data)
    {
        lock (syncRoot)
        {
            _requests.Push(new PendingRequest
                { FilePath = path, Data = data });
        }
    }

    /// <summary>
    ///     Invoked by a working thread.
    ///     Poll from pendingRequest stack. If it is not empty, read the file content.
    ///     Invoke the callback on completion.
    ///     If the stack is empty, sleep 10ms before poll next.
    /// </summary>
    public void doWork()
    {
        // Runs until terminate is called and occupies the calling thread for that whole time.
        using (s_DoWorkMarker.Auto())
        {
            while (!isTerminate)
            {
                if (_requests.Count != 0)
                {
                    PendingRequest request;
                    lock (syncRoot)
                    {
                        request = _requests.Pop();
                    }

                    try
                    {
                        string data;
                        using (SharedProfilerMarkers.FileIOMarker.Auto())
                        {
                            data = _fileSystemService.ReadAllText(request.FilePath);
                        }

                        using (s_CallbackMarker.Auto())
                        {
                            // The callback runs on the worker thread, not on Unity's main thread.
                            _callback(request.Data, data);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed read is logged and reported with null data, so every request
                        // still gets exactly one callback.
                        Debug.LogException(e);
                        using (s_CallbackMarker.Auto()) _callback(request.Data, null);
                    }
                }
                else
                {
                    // The loop polls every 10 ms when there is nothing to read, instead of
                    // spinning.
                    Thread.Sleep(10);
                }
            }
        }
    }
}
