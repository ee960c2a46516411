/*
 * Checks that both serialized dynamic paths are assigned and non-empty, then hands their resolved
 * paths to RenderManagerInstaller to set up the render bindings.
 */
using Studio.Common.Path;
using System.Text;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.MonoInstallers
{
    public class RenderManagerMonoInstaller : MonoInstaller
    {
        private const string k_MissingConfigurationMessage =
            "The following dynamic paths are not configrued or empty paths in the RenderMonoInstaller. \n Missing Configrations: ";

        [Tooltip("Temp Path where render presets are saved.")]
        [SerializeField] private DynamicPathBase renderPresetDirectory = default;

        [Tooltip("Temp Path where data for queued renders are saved.")]
        [SerializeField] private DynamicPathBase renderQueueCacheDataDirectory = default;

        public override void InstallBindings()
        {
            // Runs first so that a missing field raises a ZenjectException naming it, rather than
            // Install dereferencing a null path object.
            Validate();
            RenderManagerInstaller.Install(Container, renderPresetDirectory.Path, renderQueueCacheDataDirectory.Path);
        }

        private void Validate()
        {
            var isAnyPathFieldMissing = false;
            var sb = new StringBuilder();
            // The |= operator (not a short-circuit ||) makes both checks run, so every missing
            // field name is appended to the message.
            isAnyPathFieldMissing |= IsMissReference(renderPresetDirectory, nameof(renderPresetDirectory), sb);
            isAnyPathFieldMissing |= IsMissReference(renderQueueCacheDataDirectory, nameof(renderQueueCacheDataDirectory), sb);

            if (isAnyPathFieldMissing)
                throw new ZenjectException($"{k_MissingConfigurationMessage}{sb}");
        }

        private bool IsMissReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;

            // With both fields missing, the message ends in "renderPresetDirectory,
            // renderQueueCacheDataDirectory, ", including the trailing separator.
            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
