/*
 * Asynchronously and cancellably fetches replacement option lists for missing set parts, returned
 * as an array.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.Services.LEGOSetImport
{
    public interface IPartReplacementService
    {
        UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(IReadOnlyList<LEGOSetPartInfo> missingItems, CancellationToken cancellationToken);
    }
}
