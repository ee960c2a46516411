/*
 * Turns text lines from the current line onward into colliders and drops any line the global
 * parser does not turn into an ICollider. Reading always succeeds.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads collider files: one collider per text line.
    /// </summary>
    public class ColliderFileReader
    {
        public bool TryReadFile(StringReaderData data, out PhysicsFile file)
        {
            var list = new List<ICollider>();
            for (var i = data.LineIndex; i < data.Lines.Length; i++)
            {
                // Left one past the last line read, so afterwards the data shows every line as
                // used.
                data.LineIndex = i + 1;
                if (global::Connectivity.parseCollider(data.Lines[i]) is ICollider collider)
                    list.Add(collider);
            }
            file = new ColliderFile { ColliderList = list };
            return true;
        }
    }
}
