namespace Studio.UI.Handler
{
    public interface ICursorHandler<TCursor>
    {
        void UpdateState(TCursor state);
        /// <summary>
        /// Goes back to the cursor the handler picks by itself.
        /// </summary>
        void ResetState();
    }
}
