/*
 * Lists the import methods available for a set and runs an interactive import with one chosen
 * method, optional part-out options and an optional async confirm callback.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.UI_Script.PopUpDialog;
using Studio.NorveVik.Models.Affiliate;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetImportService
    {
        UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetInfo setInfo);
        UniTask<bool> ImportInteractivelyAsync(LEGOSetInfo setInfo, ILEGOSetImportMethod importMethod, LEGOSetPartOutOptions? setPartOutOptions = null, Func<UniTask> confirmCallback = null);
    }
}
