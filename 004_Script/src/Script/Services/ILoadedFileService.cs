using System;

namespace Script.Services
{
    public interface ILoadedFileService
    {
        event Action PrepareActiveModelChanged;
        event Action PrepareActiveModelChangedComplete;
        
        /// <summary>
        /// Loaded file has been changed by a file operation: new, load, or import
        /// </summary>
        event Action FileChanged;
        
        /// <summary>
        /// A property, not an event, so assigning replaces every existing handler; combine with +=
        /// instead.
        /// </summary>
        Action ActiveModelChanged { get; set; }
        LDrawFile LoadedFile { get; }
    }
}
