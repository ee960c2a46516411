/*
 * Builds a ConnectivityFile in one of two ways: from text lines, parsing one connectivity per line
 * from the current line onward, or from a binary stream parsed in a single call. Either way,
 * results that are not IConnectivity are dropped.
 */
using System.Collections.Generic;
using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads connectivity files: one connectivity per text line, or the binary records of a ".conn" file.
    /// </summary>
    public class ConnectivityFileReader
    {
        public bool TryReadFile(StringReaderData data, out PhysicsFile file)
        {
            var list = new List<IConnectivity>();
            for (var i = data.LineIndex; i < data.Lines.Length; i++)
            {
                data.LineIndex = i + 1;
                if (global::Connectivity.parseConnectivity(data.Lines[i]) is IConnectivity conn)
                    list.Add(conn);
            }
            file = new ConnectivityFile { ConnectivityList = list };
            return true;
        }

        public bool TryReadFile(BinaryReader reader, out PhysicsFile file)
        {
            var physics = global::Connectivity.parseConnectivities(reader);
            var list = new List<IConnectivity>();
            if (physics != null)
                foreach (var item in physics)
                    if (item is IConnectivity conn)
                        list.Add(conn);
            // A null parse result counts as failure, so file is null and false is returned. An
            // empty but non-null result still succeeds with an empty list.
            file = physics == null ? null : new ConnectivityFile { ConnectivityList = list };
            return file != null;
        }
    }
}
