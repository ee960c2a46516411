namespace Script.InstructionMaker
{
    /// <summary>
    /// UI layers overlap each other
    /// it would be tricky to set the depth each time a new UI added to the scene or deleted
    /// Instead of setting the depth manually while editing the scene, use this interface only
    /// available while a prefab isn't loaded
    /// Script would go over the UI hierarchy in the prefab set all the panel depth's according to the order of execution
    /// </summary>
    public interface IDepthSetter
    {
        /// <summary>
        /// Write-only: implementers receive a depth but expose no getter to read it back.
        /// </summary>
        int Depth { set; }
    }
}
