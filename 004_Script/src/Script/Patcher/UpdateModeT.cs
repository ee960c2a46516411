namespace Script.Patcher
{
    /// <summary>
    /// Silent is 0, so an unset mode means a silent update, not None.
    /// </summary>
    public enum UpdateModeT
    {
        /// <summary>
        /// Update without any UI
        /// </summary>
        Silent,

        /// <summary>
        /// No updates
        /// </summary>
        None
    }
}
