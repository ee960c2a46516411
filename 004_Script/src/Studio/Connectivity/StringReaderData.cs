namespace Studio.Connectivity
{
    /// <summary>
    /// Text lines of a physics file and the line reading starts at.
    /// </summary>
    public class StringReaderData
    {
        public int Version { get; }
        public string[] Lines { get; }
        public int LineIndex { get; set; }

        public StringReaderData(int version, string[] lines, int lineIndex)
        {
            Version = version;
            Lines = lines;
            LineIndex = lineIndex;
        }
    }
}
