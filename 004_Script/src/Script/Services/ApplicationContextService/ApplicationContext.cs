/*
 * Immutable snapshot types for reporting application state. ApplicationContext pairs a
 * mode-specific ApplicationState with the loaded model's context. ApplicationState carries the
 * version, average frame rate and mode name, and subclasses add their own fields.
 */
using System;
using Script.Services.ModelContextService;
using Zenject;

namespace Script.Services.ApplicationContextService
{
    public class ApplicationContext
    {
        public ApplicationContext(ApplicationState applicationState, ModelContext loadedModelContext)
        {
            ApplicationState = applicationState;
            LoadedModelContext = loadedModelContext;
        }

        public ApplicationState ApplicationState { get; }
        public ModelContext LoadedModelContext { get; }
    }

    public abstract class ApplicationState
    {
        protected ApplicationState(string version, int averageFramesPerSecond, string mode)
        {
            Version = version;
            AverageFramesPerSecond = averageFramesPerSecond;
            Mode = mode;
        }

        public string Version { get; }
        public int AverageFramesPerSecond { get; }
        public string Mode { get; }
    }
}
