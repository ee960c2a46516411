using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.LEGOAPI.Models;

namespace Studio.LEGOAPI
{
    public interface IBuildingInstructionAPI
    {
        /// <summary>
        /// The booklets of a set by its base number; empty when there are none.
        /// </summary>
        UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionFileInfo(string setNumber);
    }
}
