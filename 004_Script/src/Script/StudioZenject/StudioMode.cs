/*
 * Lists the three studio modes: initialization, build and instruction.
 */
using Zenject;

namespace Script.StudioZenject
{
    public enum StudioMode
    {
        Initialization,
        Build,
        Instruction
    }
}
