/*
 * Binds the Collada export service and its job factory, each only when not bound yet. The service
 * receives two path strings read from serialized DynamicPathBase fields. Validate, from Zenject's
 * IValidatable, checks both fields and throws a ZenjectException that names the active scene and
 * every unset field.
 */
using System.Text;
using Script.Services.ColladaExport;
using Script.UI_Script.Exporter;
using Studio.Common.Path;
using UnityEngine;
using Zenject;
using UnityEngine.SceneManagement;


namespace Script.StudioZenject
{

    [CreateAssetMenu(fileName = "ColladaExporterPathsScriptableObjectInstaller",
        menuName = "Installers/ColladaExporterPathsScriptableObjectInstaller")]
    public class ColladaExporterPathsScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        [Tooltip("Path to Collada Mesh files")]
        [SerializeField] private DynamicPathBase colladaMeshDirectory;
        [Tooltip("Path to Collada Mesh Info File")]
        [SerializeField] private DynamicPathBase colladaMeshInfoFilePath;
        public override void InstallBindings()
        {
            // The Path values are read once at install time, so the service gets the strings in
            // effect at that moment.
            Container.BindInterfacesToIfNotBound<IColladaExportService, ColladaExportService>()
                ?.AsSingle()
                .WithArguments(colladaMeshDirectory.Path, colladaMeshInfoFilePath.Path);
            
            Container.BindInterfacesToIfNotBound<IColladaExportJobFactory, ColladaExportJobFactory >()
                ?.AsSingle();
        }

        public void Validate()
        {
            var isMissingReference = false;
            var sb = new StringBuilder();
            // The |= keeps both checks running after a first failure, so the message lists every
            // missing field; for example, both unset gives "colladaMeshDirectory,
            // colladaMeshInfoFilePath, ".
            isMissingReference |= IsMissingReference(colladaMeshDirectory, nameof(colladaMeshDirectory), sb);
            isMissingReference |= IsMissingReference(colladaMeshInfoFilePath, nameof(colladaMeshInfoFilePath), sb);
            if (isMissingReference)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
            }
        }
        
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            // A field counts as configured only when it is non-null and its Path is neither null
            // nor empty.
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
            {
                return false;
            }

            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
