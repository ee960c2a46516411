/*
 * Maps a physics file's exact runtime type to its writer. Both file kinds share the one writer
 * passed in, and any other type, a subclass included, finds none.
 */
using System;
using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// The writer for each kind of physics file.
    /// </summary>
    public class PhysicsWriterMap
    {
        private readonly Dictionary<Type, ConnectivityFileWriter> _writers;

        public PhysicsWriterMap(ConnectivityFileWriter writer)
        {
            _writers = new Dictionary<Type, ConnectivityFileWriter>
            {
                { typeof(ConnectivityFile), writer },
                { typeof(ColliderFile), writer }
            };
        }

        public bool TryGetWriter(Type physicsFileType, out ConnectivityFileWriter writer)
        {
            return _writers.TryGetValue(physicsFileType, out writer);
        }
    }
}
