namespace Script.Supports
{
    /// <summary>
    /// One folder or file of the app, bound once per type with its path; the last one made is also
    /// reachable through Instance for the classes that are not injected.
    /// </summary>
    public abstract class StudioPathBase<T> where T : StudioPathBase<T>
    {
        public static T Instance { get; private set; }

        public string Path { get; }

        protected StudioPathBase(string path)
        {
            Path = path;
            Instance = (T)this;
        }
    }
}
