namespace SFB
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    
    /// <summary>
    /// Native dialogs for choosing files or a folder to open, and a path to save to. Each panel has
    /// two forms. One returns the result directly, and the Async form hands the same result to cb
    /// instead. The open panels yield string[] because multiselect can produce several paths, while
    /// the save panel yields a single string. Check the result's length and each entry before using
    /// it as a path, because the interface declares no exception for cancellation.
    /// </summary>
    public interface IStandaloneFileBrowser
    {
        /// <summary>
        /// Native open file panel for selecting one file.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="extensions">Filter for file extension</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <returns>The file path. If the user cancels, returns an empty string.</returns>
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);

        /// <summary>
        /// Native open folder panel for selecting folder.
        /// Should be used once to get path of folder. Accessing files separately may
        /// not be possible due to restrictions on runtime access.
        /// E.g. in Windows Store apps it may not be possible to access directory
        /// after closing dialog, because of restrictions on runtime access.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="multiselect">Allow users to select multiple folders with one dialog.</param>
        /// <returns><see cref="string"/> Path to selected folder. Array length is always one if multiselect is disallowed.
        /// If the user cancels, returns an empty string.</returns>
        string[] OpenFolderPanel(string title, string directory, bool multiselect);

        /// <summary>
        /// Native save file panel for selecting path to file.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="defaultName">Default file name</param>
        /// <param name="extensions">Filter for file extension</param>
        /// <returns>Path to selected file. If the user cancels, returns an empty string.</returns>
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        /// <summary>
        /// Native open file panel for selecting one file with async callback.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="extensions">Filter for file extension</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <param name="cb">Async completion event. If the user cancels, the result will be an empty string.</param>
        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);

        /// <summary>
        /// Native open folder panel for selecting folder with async callback.
        /// Should be used once to get path of folder. Accessing files separately may
        /// not be possible due to restrictions on runtime access.
        /// E.g. in Windows Store apps it may not be possible to access directory
        /// after closing dialog, because of restrictions on runtime access.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="multiselect">Allow users to select multiple folders with one dialog.</param>
        /// <param name="cb">Async completion event. If the user cancels, the result will be an empty string.</param>
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);

        /// <summary>
        /// Native save file panel for selecting path to file with async callback.
        /// </summary>
        /// <param name="title">Dialog title. If empty title will be set automatically by native API</param>
        /// <param name="directory">Root directory. If empty root folder will be set automatically by native API</param>
        /// <param name="defaultName">Default file name</param>
        /// <param name="extensions">Filter for file extension</param>
        /// <param name="cb">Async completion event. If the user cancels, the result will be an empty string.</param>
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
