/*
 * Declares a named LEGO set category that answers paged, parameterized set queries and exposes a
 * RequiresRefresh flag with a Refreshed event. Also declares enums for handling part-out and
 * counterparts.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Affiliate;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetCategory
    {
        string Name { get; }
        bool RequiresRefresh { get; }

        event Action Refreshed;

        UniTask<LEGOSetQueryResult> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param);
    }

    public enum LEGOSetPartOutHandling
    {
        PartOut,
        Include,
        Exclude
    }

    public enum LEGOSetCounterpartHandling
    {
        UseMain,
        UseCounterpart,
        UseBoth,
    }
}
