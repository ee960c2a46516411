namespace Script.Patcher
{
    /// <summary>
    /// One new-parts update as the history lists it: "versionNo&lt;tab&gt;fileName".
    /// </summary>
    public class UpdateInfo
    {
        public int VersionNo { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Null for a line that does not hold an update.
        /// </summary>
        public static UpdateInfo FromLine(string line)
        {
            var parts = line.Split(new[] { '\t', ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !int.TryParse(parts[0], out var versionNo))
                return null;
            return new UpdateInfo { VersionNo = versionNo, FileName = parts[1] };
        }

        public string ToLine() => VersionNo + "\t" + FileName;
    }
}
