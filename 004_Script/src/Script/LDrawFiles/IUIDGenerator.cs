namespace Script.LDrawFiles
{
    /// <summary>
    /// Interface for UIDGenerator to assign UIDs for the model
    /// Currently this is used by LDrawFileTextParser
    /// </summary>
    public interface IUIDGenerator
    {
        /// <summary>
        /// Assigns a UID to the model
        /// </summary>
        /// <param name="model">The model to be assigned UID</param>
        void AssignUID(LDrawModel model);

        /// <summary>
        /// Assigns a UID to the step
        /// </summary>
        /// <param name="step"> The step to be assigned UID</param>
        void AssignUID(LDrawStep step);

        /// <summary>
        /// Assigns a UID to the part
        /// </summary>
        /// <param name="part">The part to be assigned UID</param>
        void AssignUID(LDrawPart part);
    }
}
