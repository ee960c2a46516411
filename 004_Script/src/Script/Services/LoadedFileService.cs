/*
 * Holds the currently open LDrawFile and forwards its active-model events, so listeners need not
 * track file swaps themselves. SetLoadedFile moves both forwarding handlers from the old file to
 * the new one. ClearLoadedFile sends a final prepare/changed pair before detaching.
 */
using System;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    using ActiveModelChangedAction = System.Action;
    using PrepareActiveModelChangedAction = System.Action;
    using LoadedFileChangedAction = System.Action;

    public class LoadedFileService : ILoadedFileService, ILoadedFileServiceSetter, IDisposable
    {
        public static LoadedFileService Instance;

        /// <summary>
        /// Fires BEFORE the active model changes.
        /// </summary>
        public event PrepareActiveModelChangedAction PrepareActiveModelChanged;

        /// <summary>
        /// Raised right after PrepareActiveModelChanged, so its handlers run once every prepare
        /// handler has finished.
        /// </summary>
        public event PrepareActiveModelChangedAction PrepareActiveModelChangedComplete;

        /// <summary>
        /// Fires when the LoadedFile Changes (when opening a new file)
        /// </summary>
        public event LoadedFileChangedAction FileChanged;

        /// <summary>
        /// Fires AFTER the active model has changed.
        /// </summary>
        public ActiveModelChangedAction ActiveModelChanged { get; set; }

        /// <summary>
        /// The argument must be non-null because handlers are attached to it right away; use
        /// ClearLoadedFile to drop the file. Detaching first keeps a file that is set again from
        /// forwarding each event twice.
        /// </summary>
        public void SetLoadedFile(LDrawFile loadedFile)
        {
            if (LoadedFile != null)
            {
                LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;
                LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
            }

            LoadedFile = loadedFile;
            LoadedFile.OnPrepareActiveModelChanged += NotifyPrepareForActiveModelChanged;
            LoadedFile.OnActiveModelChanged += NotifyActiveModelChanged;

            FileChanged?.Invoke();
        }

        public void ClearLoadedFile()
        {
            if (LoadedFile == null)
                return;

            // Fires while LoadedFile still refers to the closing file, so listeners can release
            // it. FileChanged is not raised here.
            NotifyPrepareForActiveModelChanged();
            NotifyActiveModelChanged();
            LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
            LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;

            LoadedFile = null;
        }

        public void NotifyPrepareForActiveModelChanged()
        {
            PrepareActiveModelChanged?.Invoke();
            PrepareActiveModelChangedComplete?.Invoke();
        }

        public void NotifyActiveModelChanged()
        {
            ActiveModelChanged?.Invoke();
        }

        public LDrawFile LoadedFile { get; private set; }

        /// <summary>
        /// Throws when no file is loaded.
        /// </summary>
        public void SetLoadedFileDirty(bool isDirty)
        {
            if (LoadedFile == null)
                throw new Exception("LDraw File has not been loaded");
            LoadedFile.IsModified = isDirty;
        }

        public LoadedFileService()
        {
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
