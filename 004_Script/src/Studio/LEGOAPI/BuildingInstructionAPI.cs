using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Patcher;
using Studio.LEGOAPI.Models;

namespace Studio.LEGOAPI
{
    /// <summary>
    /// Reads a set's building instructions from the update server's list for that set, a JSON
    /// array of booklets.
    /// </summary>
    public class BuildingInstructionAPI : IBuildingInstructionAPI
    {
        private readonly INetworkRepository _networkRepository;

        public BuildingInstructionAPI(INetworkRepository networkRepository)
        {
            _networkRepository = networkRepository;
        }

        public async UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionFileInfo(string setNumber)
        {
            var json = await _networkRepository.GetStringFromServerAsync($"/BuildingInstructions/{Uri.EscapeDataString(setNumber)}.json", CancellationToken.None, 10);
            return JsonConvert.DeserializeObject<List<BuildingInstructionFile>>(json) ?? new List<BuildingInstructionFile>();
        }
    }
}
