/*
 * Async palette update returning a bool, two dialog calls, and a MyCollectionSynced event.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IMyCollectionPaletteService
    {
        UniTask<bool> UpdatePaletteAsync();
        void CheckAndShowInformingDialog();
        void ShowRemoveMyCollectionPartsPaletteDialog();
        event Action MyCollectionSynced;
    }
}
