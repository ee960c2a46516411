/*
 * Fetches set info, physical info and building instruction files by set number, each asynchronous
 * and cancellable, and synchronously lists or counts the parts of a Subset under part-out options.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Affiliate;
using Studio.LEGOAPI.Models;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetInfoService
    {
        /// <summary>
        /// Takes and returns arrays, so one call can cover several set numbers.
        /// </summary>
        UniTask<LEGOSetInfo[]> GetSetInfoAsync(string[] setNumbers, CancellationToken cancellationToken);
        UniTask<ItemPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken);
        UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken);

        IReadOnlyList<LEGOSetPartInfo> GetPartsForSubset(Subset subset, LEGOSetPartOutOptions options);
        int GetPartCountForSubset(Subset subset, LEGOSetPartOutOptions options);
    }
}
