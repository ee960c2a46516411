namespace Script
{
    /// <summary>
    /// Context interface for different kinds of windows, dialogs and panels.
    /// </summary>
    /// <remarks>
    /// Actual context data is typically provided by ViewModels. This interface
    /// is mainly intended to make it easier to reduce duplicated window instantiation boilerplate.
    /// </remarks>
    public interface IContext
    {
        /// <summary>
        /// Retrieves the currently held context. May be null.
        /// </summary>
        public object GetContext();
    }
}
