/*
 * Describes one way to import a LEGO set: a display name, an async check that the set can be
 * imported, and a cancellable import that returns a list of parts and may report progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Supports;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetImportMethod
    {
        string DisplayName { get; }
        UniTask<bool> CanImportSetAsync(LEGOSetInfo setInfo);
        UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetInfo info, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null);
    }
}
