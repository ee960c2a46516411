namespace Script.ActivityTracking
{
    /// <summary>
    /// Where the user entered a feature from.
    /// </summary>
    public class EntryPoint : IActivityData
    {
        public string Feature { get; }
        public string Source { get; }

        public EntryPoint(string feature, string source)
        {
            Feature = feature;
            Source = source;
        }

        public override string ToString() => $"EntryPoint: {Feature} from {Source}";
    }
}
