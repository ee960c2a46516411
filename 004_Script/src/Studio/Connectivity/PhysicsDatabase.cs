/*
 * Caches a physics list per key. SetPath records where a key's file lies, EnsureLoaded queues one
 * background read of it, and the read stores the resulting list for TryGetPhysics. Subclasses
 * decide how a stream becomes a file and which list it yields: binary for connectivities, text
 * lines for colliders. The dictionaries are concurrent because queued reads write to them from a
 * worker thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Physics files known by key (lowercase file name with the physics extension): where each file
    /// lies, and the lists read from them. Files are read through the reader queue on first request.
    /// </summary>
    public abstract class PhysicsDatabase<TPhysics, TPhysicsFile> where TPhysicsFile : PhysicsFile
    {
        private readonly PhysicsFileReaderQueue _readerQueue;
        private readonly ConcurrentDictionary<string, string> _pathMap = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, List<TPhysics>> _loaded = new ConcurrentDictionary<string, List<TPhysics>>();
        /// <summary>
        /// Keys whose read is queued, so repeated EnsureLoaded calls queue it only once. A read
        /// that finishes after its key's mark was removed stores nothing.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _requested = new ConcurrentDictionary<string, bool>();

        protected PhysicsDatabase(PhysicsFileReaderQueue readerQueue)
        {
            _readerQueue = readerQueue;
        }

        public bool IsLoading => _readerQueue.IsBusy;

        /// <summary>
        /// A key with only a stored list, even a null one, also counts as known.
        /// </summary>
        public bool Contains(string key) => _pathMap.ContainsKey(key) || _loaded.ContainsKey(key);

        public void SetPath(string key, string path)
        {
            // Repointing a key drops its stored list and its request mark, so the next
            // EnsureLoaded queues a read of the new path.
            _pathMap[key] = path;
            _loaded.TryRemove(key, out _);
            _requested.TryRemove(key, out _);
        }

        public void SetPhysics(string key, TPhysicsFile file) => _loaded[key] = file == null ? null : GetList(file);

        public bool TryGetPhysics(string key, out List<TPhysics> list) => _loaded.TryGetValue(key, out list);

        /// <summary>
        /// True once the key's list is read; otherwise starts the read and returns false.
        /// </summary>
        public bool EnsureLoaded(string key)
        {
            // A stored null counts as loaded too, so a failed read is not retried until SetPath or
            // Clear removes it.
            if (_loaded.ContainsKey(key))
                return true;
            if (!_pathMap.TryGetValue(key, out var path))
                return false;
            if (_requested.TryAdd(key, true))
                _readerQueue.Enqueue(() =>
                {
                    TPhysicsFile file = null;
                    try
                    {
                        using (var stream = File.OpenRead(path))
                            file = ReadFile(stream);
                    }
                    finally
                    {
                        // Runs even when opening or parsing throws, so the key gets null and stops
                        // looking pending. The exception still goes on to the queue, which logs
                        // it.
                        if (_requested.ContainsKey(key))
                            _loaded[key] = file == null ? null : GetList(file);
                    }
                });
            // False while the read is queued or still running.
            return false;
        }

        public void Clear()
        {
            _pathMap.Clear();
            _loaded.Clear();
            _requested.Clear();
        }

        protected abstract TPhysicsFile ReadFile(Stream stream);
        protected abstract List<TPhysics> GetList(TPhysicsFile file);
    }

    public class ConnectivityDatabase : PhysicsDatabase<IConnectivity, ConnectivityFile>
    {
        private readonly ConnectivityFileReader _reader = new ConnectivityFileReader();

        public ConnectivityDatabase(PhysicsFileReaderQueue readerQueue) : base(readerQueue)
        {
        }

        protected override ConnectivityFile ReadFile(Stream stream)
        {
            using (var reader = new BinaryReader(stream))
                return _reader.TryReadFile(reader, out var file) ? file as ConnectivityFile : null;
        }

        protected override List<IConnectivity> GetList(ConnectivityFile file) => file.ConnectivityList;
    }

    public class ColliderDatabase : PhysicsDatabase<ICollider, ColliderFile>
    {
        private readonly ColliderFileReader _reader = new ColliderFileReader();

        public ColliderDatabase(PhysicsFileReaderQueue readerQueue) : base(readerQueue)
        {
        }

        protected override ColliderFile ReadFile(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                var lines = reader.ReadToEnd().Split('\n');
                // Splitting on '\n' alone passes any trailing '\r' of each line on to the collider
                // parser.
                return _reader.TryReadFile(new StringReaderData(1, lines, 0), out var file) ? file as ColliderFile : null;
            }
        }

        protected override List<ICollider> GetList(ColliderFile file) => file.ColliderList;
    }
}
