using System.Collections.Generic;
using System.IO;

namespace PriviNex.Backend.Framework
{
    /// <summary>
    /// The paths of recently opened mosaics, oldest first, joined by ','.
    /// </summary>
    public class RecentlyOpenedMosaics
    {
        private readonly List<string> _paths = new List<string>();

        public RecentlyOpenedMosaics() { }

        public RecentlyOpenedMosaics(string contents)
        {
            if (!string.IsNullOrEmpty(contents))
                _paths.AddRange(contents.Split(','));
        }

        /// <summary>
        /// Drops the paths whose files are gone.
        /// </summary>
        public void Refresh() => _paths.RemoveAll(p => !File.Exists(p));

        public override string ToString() => string.Join(",", _paths);
    }
}
