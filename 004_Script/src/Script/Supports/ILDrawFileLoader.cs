/*
 * Defines a file loader built by a Zenject factory from a path and a callback taking an LDrawFile.
 * It reports progress as text with a progress and total count, runs through DoWork and stops
 * through Terminate.
 */
using System;
using Zenject;

namespace Script.Supports
{
    public interface ILDrawFileLoader
    {
        public struct InitializationData
        {
            public string Path { get; set; }
            public Action<LDrawFile> Callback { get; set; }
        }
        
        public class Factory : PlaceholderFactory<InitializationData, ILDrawFileLoader>
        {
        }
        
        public delegate void ProgressChangedCallback(string text, long progress, long total);

        
        event ProgressChangedCallback ProgressChanged;
        void DoWork();
        void Terminate();
    }
}
