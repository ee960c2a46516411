/*
 * Keeps CurrentColors, the distinct repaintable color codes of the loaded file's main model, up to
 * date. Initialize subscribes to part, load and color-change signals, and each of them only marks
 * the set dirty. LateTick then recomputes at most once per frame, and only a changed list fires
 * LoadedModelColorsChangedSignal. Dispose removes the subscriptions.
 */
using Script.StudioZenject.Signals.FileState;
using Zenject;
using Script.StudioZenject.Signals.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Script.Services
{
    public class LoadedModelColorService : ILoadedModelColorService, IInitializable, IDisposable, ILateTickable
    {
        /// <summary>
        /// Replaced with a new list on each change rather than mutated; the signal carries that
        /// same list.
        /// </summary>
        public List<int> CurrentColors { get; private set; } = new();
        public static readonly string MainModelIsNullExceptionMessage = "Main model could not be found.  Cannot get the model's current colors.";
        
        private readonly ILoadedFileService _loadedFileService;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Set by any subscribed signal and cleared by LateTick, so several signals in one frame
        /// cost a single recompute.
        /// </summary>
        private bool _isDirty;
        
        public LoadedModelColorService(
            ILoadedFileService loadedFileService, 
            SignalBus signalBus)
        {
            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
        }
        
        public void Initialize()
        {
            _signalBus.Subscribe<PartAddedSignal>(OnModelChanged);
            _signalBus.Subscribe<PartRemovedSignal>(OnModelChanged);
            _signalBus.Subscribe<FileFullyLoadedSignal>(OnModelChanged);
            _signalBus.Subscribe<PrimitivesColorChangedSignal>(OnModelChanged);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<PartAddedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<PartRemovedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnModelChanged);
        }

        private void OnModelChanged() => _isDirty = true;

        /// <summary>
        /// Collects each color code once in first-seen order, skipping code 16 and parts whose
        /// model is a user-level sub-model. For example, part colors 4, 4, 1, 16 give [4, 1].
        /// </summary>
        private void UpdateColors()
        {
            // A missing loaded file leaves mainModel null, which throws ApplicationException.
            var mainModel = _loadedFileService.LoadedFile?.SubModels[0];
            if (mainModel == null)
            {
                throw new ApplicationException(MainModelIsNullExceptionMessage);
            }
            
            List<int> currentColorsInModel = new();

            foreach (var part in mainModel.RecursiveSubLDrawPartsInUserLevelSubModelSet)
            {
                if (currentColorsInModel.Contains(part.ColorCode))
                {
                    continue;
                }
                
                if (part.ColorCode == 16)
                {
                    // Color code not supported for repainting
                    continue;
                }
                
                var model = part.Model;
                if (model is {IsUserLevelSubModel: true})
                {
                    // !!!Do NOT add colors from the building steps in user sub-models!!!
                    // Need to avoid repainting building steps that are part of a user level model.
                    continue;
                }
            
                currentColorsInModel.Add(part.ColorCode);
            }

            // SequenceEqual also compares order, so the same colors found in a different order
            // count as a change and fire the signal.
            if (currentColorsInModel.SequenceEqual(CurrentColors))
            {
                return;
            }
            
            CurrentColors = currentColorsInModel;
            _signalBus.TryFire(new LoadedModelColorsChangedSignal(CurrentColors));
        }

        public void LateTick()
        {
            if (_isDirty)
            {
                UpdateColors();
                // Cleared only after UpdateColors returns, so if it throws, the flag stays set and
                // the next LateTick tries again.
                _isDirty = false;
            }
        }
    }
}
